using System.Xml;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Deukalion.DIA
{
    internal class DiaFullscan1 : DiaFullscan2
    {
        internal DiaFullscan1(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
        }

        public override INode Deserialize(XmlNode node)
        {
            // Base reading runs first so that values are loaded before FinishDeserialization and
            // before the copy below.
            base.Deserialize(node);

            FinishDeserialization();

            // The caller gets a DiaFullscan constructed from this instance, not this DiaFullscan1
            // itself.
            return new DiaFullscan(this);
        }

        protected override void DeserializeValues(ISerializationDictionary values)
        {
            base.DeserializeValues(values);

            // be compatible with previous version can't save Collision Energies
            if (HcdEnergies != null)
            {
                // Wraps the loaded value with the Nce energy type; a null value is left as null.
                HcdEnergies = new CollisionEnergies(HcdEnergies, CollisionEnergies.EnergyType.Nce);
            }
        }

        protected override PrometheusAction CreateNewInstance()
        {
            return new DiaFullscan1(Toolbox, InstrumentValues);
        }

        protected override string XmlName
        {
            get
            {
                // Element name this reader is tied to.
                return "DiaFullscan.1";
            }
        }
    }
}
