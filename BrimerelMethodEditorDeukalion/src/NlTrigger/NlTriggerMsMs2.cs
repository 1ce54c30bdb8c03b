/*
 * Reads the older "NlTriggerMsMs.2" form of the MS² part: it drops SpectrumDataType from the
 * relevant elements, converts the stored collision energies to NCE, and after reading turns itself
 * into a current NlTriggerMsMs through its copy constructor, which disposes this instance.
 */
using System.Xml;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Deukalion.NlTrigger
{
    internal class NlTriggerMsMs2 : NlTriggerMsMs3
    {
        #region Constructors
        internal NlTriggerMsMs2(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
            // Reset the relevant mask => possibly the mask is set even before the work is really done
            Relevant = Relevant & ~PrometheusElements.SpectrumDataType;
        }
        #endregion

        #region Deserialization and prepare (serialization)
        public override INode Deserialize(XmlNode node)
        {
            // Deserialization is finished here before conversion, so the copy receives fully
            // settled values.
            base.Deserialize(node);

            FinishDeserialization();

            return new NlTriggerMsMs(this);
        }


        /// <summary>
        /// Deserializes all values.
        /// </summary>
        /// <param name="values">Storage holding all values as pure strings.</param>
        protected override void DeserializeValues(ISerializationDictionary values)
        {
            base.DeserializeValues(values);

            if (HcdEnergies != null)
            {
                // Rebuilt as NCE-type energies so that the converted component treats these values
                // as normalized energies.
                HcdEnergies = new CollisionEnergies(HcdEnergies, CollisionEnergies.EnergyType.Nce);
            }
        }


        protected override PrometheusAction CreateNewInstance()
        {
            return new NlTriggerMsMs2(this.Toolbox, this.InstrumentValues);
        }
        #endregion
        #region Serialization
        protected override string XmlName
        {
            get
            {
                return "NlTriggerMsMs.2";
            }
        }
        #endregion
    }
}
