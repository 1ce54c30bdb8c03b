namespace Brimerel.MethodEditor.Deukalion.NlTrigger {
    using Brimerel.MethodEditor.Generic;
    using Brimerel.MethodEditor.Link.Toolbox;

    /// <summary>
    /// Represents the NL Trigger MS/MS.1 PrometheusAction,
    /// which is used to trigger one or more scans in response to a
    /// neutral loss observed in an earlier scan.
    /// </summary>
    internal class NlTriggerMsMs1 : NlTriggerMsMs2 {
        /// <summary>
        /// Initializes a new instance of the NlTriggerMsMs1 class.
        /// </summary>
        internal NlTriggerMsMs1(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues) {
            // no-op
        }

        /// <summary>
        /// Creates a new instance of this object.
        /// </summary>
        protected override PrometheusAction CreateNewInstance() {
            // Overridden so a copy keeps this derived type, and with it the ".1" element name,
            // instead of the type the base class would create. The copy gets this instance's
            // toolbox and instrument values.
            return new NlTriggerMsMs1(this.Toolbox, this.InstrumentValues);
        }

        /// <summary>
        /// Gets the name of the XML element for this object.
        /// </summary>
        protected override string XmlName {
            // Written as the element name in the saved method, so it must differ from every other
            // version's name.
            get { return "NlTriggerMsMs.1"; }
        }
    }
}
