namespace Brimerel.MethodEditor.Deukalion.NlTrigger {
    using Brimerel.MethodEditor.Generic;
    using Brimerel.MethodEditor.Link.Toolbox;

    /// <summary>
    /// NlTriggerMsMs.3
    /// </summary>
    internal class NlTriggerMsMs3 : NlTriggerMsMs {
        /// <summary>
        /// Initializes a new instance of the NlTriggerMsMs3 class.
        /// This is declared internal because it is only created
        /// by code in this namespace.
        /// </summary>
        internal NlTriggerMsMs3(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues) {
            // no-op
        }

        /// <summary>
        /// Gets the name of the XML element for this object.
        /// </summary>
        protected override string XmlName {
            // This string is the element name in the saved method XML. It is the only thing this
            // class changes from NlTriggerMsMs, so it must stay unique.
            get { return "NlTriggerMsMs.3"; }
        }
    }
}
