using System.Xml;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Deukalion.NlTrigger
{
    /// <summary>
    /// NlTriggerAif2 class is used to store the AIF trigger version 2/3.0 parameters.
    /// </summary>
    internal class NlTriggerAif2 : NlTriggerAif3
    {
        internal NlTriggerAif2(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
        }

        /// <summary>
        /// Deserialize node.
        /// </summary>
        /// <param name="node">The node.</param>
        public override INode Deserialize(XmlNode node)
        {
            base.Deserialize(node);
            // This runs before the conversion below, so the current-version action is built from
            // finished state.
            FinishDeserialization();
            // Callers receive an NlTriggerAif, not this version 2 object.
            return new NlTriggerAif(this); //Convert to current action version.
        }

        /// <summary>
        /// Deserializes the values
        /// this method is called by the Deserialize function.
        /// </summary>
        /// <param name="values">the serialize dictionary</param>
        protected override void DeserializeValues(ISerializationDictionary values)
        {
            base.DeserializeValues(values);

            // Update the type of energies. 
            if (HcdEnergies != null)
            {
                // Version 2 energies are rewrapped with the Nce type. This is
                // skipped when no energies were read, so null stays null.
                HcdEnergies = new CollisionEnergies(HcdEnergies, CollisionEnergies.EnergyType.Nce);
            }
        }

        /// <summary>
        ///     This method creates a new instance of the action.
        /// </summary>
        protected override PrometheusAction CreateNewInstance()
        {
            return new NlTriggerAif2(Toolbox, InstrumentValues);
        }

        /// <summary>
        /// The XmlName
        /// </summary>
        protected override string XmlName => "NlTriggerAif.2";
    }
}
