/*
 * Reads an action saved under "Fullscan.2", marks any HCD energies as fixed collision energies,
 * and returns a PlainFullscan built from it. Its components are read as PlainFullscanComponent2.
 */
using System.Xml;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Deukalion.FS
{
    internal class PlainFullscan2 : PlainFullscan3
    {
        internal PlainFullscan2(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
        }

        protected override PlainFullscanComponent CreateComponent()
        {
            return new PlainFullscanComponent2(Toolbox, InstrumentValues);
        }

        public override INode Deserialize(XmlNode node)
        {
            base.Deserialize(node);
            FinishDeserialization();

            // The base result is dropped. Callers get a new PlainFullscan made from this finished
            // object, not this object itself.
            return new PlainFullscan(this);
        }

        protected override void DeserializeValues(ISerializationDictionary values)
        {
            base.DeserializeValues(values);

            // Null energies stay null. Any other value is rewrapped with the FixedCe energy type.
            if (HcdEnergies != null)
            {
                HcdEnergies = new CollisionEnergies(HcdEnergies, CollisionEnergies.EnergyType.FixedCe);
            }
        }

        protected override PrometheusAction CreateNewInstance()
        {
            return new PlainFullscan2(Toolbox, InstrumentValues);
        }

        protected override string XmlName
        {
            get { return "Fullscan.2"; }
        }

    }
}
