/*
 * Derives from TopN_MsMs and changes only the XML element name to "TopN_MsMs.3". TopN_MsMs2
 * derives from this class and inherits its behaviour.
 */
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Deukalion.TopN
{        
    internal class TopN_MsMs3 : TopN_MsMs
    {
        internal TopN_MsMs3(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
        }

        protected override string XmlName
        {
            get { return "TopN_MsMs.3"; }
        }
    }
}
