/*
 * Gives PlainFullscan the "Fullscan.3" XML name and changes nothing else. PlainFullscan2 derives
 * from it, so anything added here also reaches that reader.
 */
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Deukalion.FS
{
    internal class PlainFullscan3 : PlainFullscan
    {
        internal PlainFullscan3(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
        }

        protected override string XmlName
        {
            get { return "Fullscan.3"; }
        }
    }
}
