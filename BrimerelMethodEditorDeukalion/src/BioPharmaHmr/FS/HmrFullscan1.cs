/*
 * Specializes HmrFullscan only by its XML name, passing the toolbox and instrument values straight
 * to the base constructor.
 */
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Deukalion.BioPharmaHmr.FS
{
    internal class HmrFullscan1 : HmrFullscan
    {
        internal HmrFullscan1(IToolbox toolbox, InstrumentValues instrumentValues) : base(toolbox, instrumentValues) { }

        /// <summary>
        /// This override is the sole difference from HmrFullscan.
        /// </summary>
        protected override string XmlName { get { return "HmrFullscan.1"; } }
    }
}
