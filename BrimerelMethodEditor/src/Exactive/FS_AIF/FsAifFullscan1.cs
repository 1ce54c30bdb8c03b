using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Exactive.FS_AIF
{
    /// <summary>
    /// Older "FsAifFullscan.1" variant of the experiment that has no maximum injection time and
    /// pairs only with FsAifFragmentation1.
    /// </summary>
    internal class FsAifFullscan1 : FsAifFullscan
    {
        #region Constructors.

        /// <summary>
        /// Constructor for Prometheus FS_AIF constructor.
        /// </summary>
        /// <param name="toolbox">The perspective toolbox</param>
        /// <param name="instrumentValues">The instrument values for constraints.</param>
        internal FsAifFullscan1(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
            // Remove max inject time
            Relevant &= ~ PrometheusElements.MaxInjectTime;
        }
    
	    #endregion
	    
        #region Methods.

        /// <summary>
        /// Keeps the ".1" name so methods saved in this layout load back into this class.
        /// </summary>
        protected override string XmlName
        {
            get { return "FsAifFullscan.1"; }
        }

        /// <summary>
        /// Whether the orphan is accepted within the compound.
        /// </summary>
        /// <param name="orphan">The orphan.</param>
        /// <returns>True if it can, otherwise false.</returns>
        public override bool AcceptsInCompound(IAction orphan)
        {
            if (orphan == null) return false;
            if (CompoundChildren.Count > 0) return false;// Only one.
            // The exact type test admits only FsAifFragmentation1 and excludes the newer
            // FsAifFragmentation child.
            if (orphan.GetType() == typeof(FsAifFragmentation1)) return true;
            return false;
        }
	
	    #endregion
    }
}
