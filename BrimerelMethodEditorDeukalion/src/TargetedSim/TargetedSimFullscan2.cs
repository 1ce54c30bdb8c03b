/*
 * Reads targeted SIM full scan data stored under the "TargetedSimFullscan.2" XML name. It relies
 * on TargetedSimFullscan3 for reading, re-marks any loaded HCD energies as NCE, and hands back a
 * TargetedSimFullscan built from the loaded object.
 */
#region Using directives

using System.Xml;

using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.MethodEditor.Generic;

#endregion

namespace Brimerel.MethodEditor.Deukalion.TargetedSim
{
    internal class TargetedSimFullscan2 : TargetedSimFullscan3
    {
        #region Construction
        internal TargetedSimFullscan2( IToolbox toolbox, InstrumentValues instrumentValues )
            : base( toolbox, instrumentValues )
        {
        }

        /// <seealso cref="Brimerel.MethodEditor.Link.ILinkItem.Deserialize(XmlNode)"/>
        public override INode Deserialize( XmlNode node )
        {
            // Fills this object from the node first, so the finishing step and the copy below work
            // on loaded values.
            base.Deserialize( node );

            FinishDeserialization();

            // The caller gets a new TargetedSimFullscan constructed from this object, not this
            // instance itself.
            return new TargetedSimFullscan( this );
        }
        #endregion

        #region Values

        /// <seealso cref="DataObject.DeserializeValues"/>
        protected override void DeserializeValues( ISerializationDictionary values )
        {
            base.DeserializeValues( values );
            // A null value means no HCD energies were loaded, so nothing is wrapped.
            if ( HcdEnergies != null )
            {
                // Rebuilds the loaded energies as a CollisionEnergies tagged with the Nce energy
                // type.
                HcdEnergies = new CollisionEnergies( HcdEnergies, CollisionEnergies.EnergyType.Nce );
            }
        }

        /// <seealso cref="DataObject.CreateNewInstance()"/>
        protected override PrometheusAction CreateNewInstance()
        {
            return new TargetedSimFullscan2( Toolbox, InstrumentValues );
        }
        #endregion

        #region XML file version

        /// <seealso cref="Brimerel.MethodEditor.Generic.DataObject.XmlName"/>
        protected override string XmlName
        {
            get
            {
                return "TargetedSimFullscan.2";
            }
        }
        #endregion
    }
}
