/*
 * Reads the version-2 XML form of a full-scan trigger node. The base classes fill in its values,
 * then any HCD energies are rewrapped as NCE-typed collision energies, and the caller gets an
 * NlTriggerFullscan built from this object.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using ME = Brimerel.MethodEditor;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Deukalion.NlTrigger
{
    internal class NlTriggerFullscan2 : NlTriggerFullscan3
    {
        #region Construction/Destruction

        internal NlTriggerFullscan2(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
        }

        #endregion

        #region INode

        public override INode Deserialize(XmlNode node)
        {
            base.Deserialize(node);
            // This runs only after base.Deserialize has filled in this object's values.
            FinishDeserialization();

            // The caller gets an NlTriggerFullscan constructed from this object, not the version-2
            // object itself.
            return new NlTriggerFullscan(this);
        }

        #endregion

        #region AbstractFullscan

        protected override void DeserializeValues(ISerializationDictionary values)
        {
            base.DeserializeValues(values);
            if (HcdEnergies != null)
            {
                // The loaded energies are cast to decimals and wrapped with EnergyType.Nce. This
                // step is skipped when HcdEnergies is null.
                HcdEnergies = new CollisionEnergies((IEnumerable<decimal>)HcdEnergies, CollisionEnergies.EnergyType.Nce);
            }
        }

        #endregion

        #region NodeBase

        protected override PrometheusAction CreateNewInstance()
        {
            // Clones keep the same Toolbox and InstrumentValues as this node.
            return new NlTriggerFullscan2(Toolbox, InstrumentValues);
        }

        protected override string XmlName
        {
            get { return "NlTriggerFullscan.2"; }
        }
        #endregion
    }
}
