/*
 * Defines a fullscan variant that keeps FsAifFullscan2 behaviour. It drops the MS1-or-MS2 choice
 * from its relevant elements and is stored under its own XML name.
 */
using Brimerel.MethodEditor.Deukalion;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Deukalion.FS_AIF
{
    internal class FsAifFullscan1 : FsAifFullscan2
    {
        internal FsAifFullscan1(IToolbox toolbox, InstrumentValues instrumentValues) : base(toolbox, instrumentValues)
        {
            // Clears only the Choose_MS1_Or_MS2 flag and leaves every other relevant flag as the
            // base set it.
            Relevant &= ~PrometheusElements.Choose_MS1_Or_MS2;
        }

        protected override PrometheusAction CreateNewInstance() {
            // A copy shares this instance's toolbox and instrument values.
            return new FsAifFullscan1(Toolbox, InstrumentValues);
        }

        protected override string XmlName {
            get { return "FsAifFullscan.1"; }
        }
    }
}
