/*
 * Reads an action stored under the element name "TopN_MsMs.2". It reuses the inherited
 * deserialization, converts any collision energies to the Nce type, finishes deserialization, and
 * then returns a TopN_MsMs built from this object.
 */
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using System.Xml;

namespace Brimerel.MethodEditor.Deukalion.TopN
{
    internal class TopN_MsMs2 : TopN_MsMs3
    {
        internal TopN_MsMs2(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {       
        }

        override public INode Deserialize(XmlNode node)
        {            
            base.Deserialize(node);

            FinishDeserialization();

            // The caller receives a TopN_MsMs constructed from this object, not the TopN_MsMs2
            // itself, and the result of base.Deserialize is discarded.
            return new TopN_MsMs(this);
        }

        override protected void DeserializeValues(ISerializationDictionary values)
        {
            base.DeserializeValues(values);            

            //Collision energies must be of type "Nce"
            if (HcdEnergies != null)
            {
                // Existing energies are rebuilt with the Nce type, and a null value stays null.
                HcdEnergies = new CollisionEnergies(HcdEnergies, CollisionEnergies.EnergyType.Nce);
            }           
        }

        override protected PrometheusAction CreateNewInstance()
        {
            return new TopN_MsMs2(this.Toolbox, this.InstrumentValues);
        }   

        protected override string XmlName
        {
            get { return "TopN_MsMs.2"; }
        }
    }
}
