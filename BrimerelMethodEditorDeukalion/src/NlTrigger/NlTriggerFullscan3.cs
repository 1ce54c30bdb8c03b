/*
 * Marks a full-scan trigger node as the version-3 XML form. It adds nothing to NlTriggerFullscan
 * except its element name, and NlTriggerFullscan2 builds on it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using ME = Brimerel.MethodEditor;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Deukalion.NlTrigger
{
    internal class NlTriggerFullscan3 : NlTriggerFullscan
    {
        #region Construction/Destruction

        internal NlTriggerFullscan3(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
        }

        #endregion

        #region NodeBase

        protected override string XmlName
        {
            // NlTriggerFullscan2 overrides this again with its own name.
            get { return "NlTriggerFullscan.3"; }
        }

        #endregion
    }
}
