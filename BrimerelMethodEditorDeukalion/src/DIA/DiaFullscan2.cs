/*
 * Reads the older "DiaFullscan.1" XML form of a DIA full scan. It reuses the DiaFullscan2 reading
 * path, gives any loaded HCD energies the NCE energy type, and returns a new DiaFullscan built
 * from itself.
 */
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Deukalion.DIA
{
    internal class DiaFullscan2 : DiaFullscan
    {
        internal DiaFullscan2(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
            // Empty constructor
        }

        protected override string XmlName
        {
            get
            {
                // DiaFullscan1 overrides this again with its own name.
                return "DiaFullscan.2";
            }
        }
    }
}
