/*
 * Gives PlainFullscanComponent the "FullscanComponent.3" XML name and nothing else. Because its
 * type differs from the base, its objects and those of PlainFullscanComponent2 pass the copy
 * constructor's type check.
 */
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Deukalion.FS
{
    internal class PlainFullscanComponent3 : PlainFullscanComponent
    {
        internal PlainFullscanComponent3(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
        }

        protected override string XmlName
        {
            get { return "FullscanComponent.3"; }
        }
    }
}
