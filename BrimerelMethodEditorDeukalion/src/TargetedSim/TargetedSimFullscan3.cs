/*
 * Ties targeted SIM full scan data to the "TargetedSimFullscan.3" XML name. It adds no state to
 * TargetedSimFullscan and only overrides the name.
 */
#region Using directives


using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;

#endregion

namespace Brimerel.MethodEditor.Deukalion.TargetedSim
{
    internal class TargetedSimFullscan3 : TargetedSimFullscan
    {
        #region Construction
        internal TargetedSimFullscan3( IToolbox toolbox, Brimerel.MethodEditor.Generic.InstrumentValues instrumentValues )
            : base( toolbox, instrumentValues )
        {
        }
        #endregion

        #region XML file version
        /// <seealso cref="Brimerel.MethodEditor.Generic.DataObject.XmlName"/>
        protected override string XmlName
        {
            get
            {
                // TargetedSimFullscan2 inherits from this class and replaces this name with its
                // own.
                return "TargetedSimFullscan.3";
            }
        }
        #endregion
    }
}
