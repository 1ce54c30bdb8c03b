using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Deukalion.NlTrigger
{
    /// <summary>
    /// NlTriggerAif3 class is used to store the AIF trigger ( from version 3.0) parameters.
    /// </summary>
    internal class NlTriggerAif3 : NlTriggerAif
    {
        /// <summary>
        /// Only the XML element name differs from NlTriggerAif, so saved version 3 steps are read
        /// under their own name while sharing all parameters.
        /// </summary>
        internal NlTriggerAif3(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
        }

        /// <summary>
        ///     This method should return the name of the action.
        ///     it is used when serializing back the action to the popear file.
        /// </summary>
        protected override string XmlName => "NlTriggerAif.3";
    }
}
