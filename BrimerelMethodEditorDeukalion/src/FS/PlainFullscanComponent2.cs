/*
 * Reads a component saved under "FullscanComponent.2", marks any HCD energies as fixed collision
 * energies, and returns a PlainFullscanComponent made from it.
 */
using System.Xml;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Deukalion.FS
{
    internal class PlainFullscanComponent2 : PlainFullscanComponent3
    {
        internal PlainFullscanComponent2(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
        }

        public override INode Deserialize(XmlNode node)
        {
            base.Deserialize(node);
            // Finishing comes before the copy, so the returned component receives the completed
            // state.
            FinishDeserialization();

            // The copy constructor disposes this object once it has been copied, so only the
            // returned component stays usable.
            return new PlainFullscanComponent(this);
        }

        protected override void DeserializeValues(ISerializationDictionary values)
        {
            base.DeserializeValues(values);

            // Null energies stay null. Other values are rewrapped with the FixedCe type.
            if (HcdEnergies != null)
            {
                HcdEnergies = new CollisionEnergies(HcdEnergies, CollisionEnergies.EnergyType.FixedCe);
            }
        }

        protected override PrometheusAction CreateNewInstance()
        {
            return new PlainFullscanComponent2(Toolbox, InstrumentValues);
        }

        protected override string XmlName
        {
            get { return "FullscanComponent.2"; }
        }

    }
}
