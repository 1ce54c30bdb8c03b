// QuantFullMS_FullscanComponent: an extra scan range of the quantification Full MS, held as a compound child.
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Deukalion.Quant.FullMS
{
    /// <summary>
    /// A scan range component of a <see cref="QuantFullMS_Fullscan"/>; the head and its polarity copy
    /// create one per scan range beyond the first (SetCompoundChildren).
    /// </summary>
    internal class QuantFullMS_FullscanComponent : QuantFullMS_Fullscan
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QuantFullMS_FullscanComponent"/> class.
        /// </summary>
        /// <param name="toolbox">The toolbox that is responsible for loading the action.</param>
        /// <param name="instrumentValues">The values on the instrument.</param>
        internal QuantFullMS_FullscanComponent(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
        }

        /// <summary>
        /// The name to be used as nodename in XML files in the report.
        /// </summary>
        protected override string XmlName
        {
            get { return "Quant.FullMS.FullscanComponent.1"; }
        }

        /// <summary>
        /// A component always takes its master's MasterScanId, even when newly created.
        /// </summary>
        protected override bool InheritParentsMasterId
        {
            get { return true; }
        }

        /// <summary>
        /// A component has no qualities of its own to check; its master carries them.
        /// </summary>
        public override PrometheusElements Check
        {
            get { return 0; }
        }

        protected override PrometheusAction CreateNewInstance()
        {
            return new QuantFullMS_FullscanComponent(Toolbox, InstrumentValues);
        }

        /// <summary>
        /// A component never accepts nested actions.
        /// </summary>
        public override bool AcceptsInCompound(IAction orphan)
        {
            return false;
        }

        /// <summary>
        /// A component hangs only under a Full MS scan (head or polarity copy) that is not itself a component.
        /// </summary>
        public override bool CanLinkTo(IAction parentCandidate)
        {
            if (parentCandidate == null)
            {
                return false;
            }

            if (parentCandidate is QuantFullMS_Fullscan && !(parentCandidate is QuantFullMS_FullscanComponent))
            {
                return true;
            }

            return false;
        }

        public override string PublicName
        {
            get
            {
                return ExperimentName + " component";
            }
        }
    }
}
