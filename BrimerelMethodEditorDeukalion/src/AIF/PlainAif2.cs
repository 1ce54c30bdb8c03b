using System.Xml;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Deukalion.AIF
{
    /// <summary>
    /// Plain-AIF for B68 (compatible versions only).
    /// </summary>
    /// <remarks>
    /// Introduces added different type of collision energies (NCE instead CE).
    /// </remarks>
    internal class PlainAif2 : PlainAif3
    {
        #region Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="PlainAif2"/> class.
        /// </summary>
        /// <param name="toolbox">The toolbox.</param>
        /// <param name="instrumentValues">The instrument values.</param>
        internal PlainAif2(IToolbox toolbox, InstrumentValues instrumentValues) : base(toolbox, instrumentValues)
        {
        }

        #endregion

        #region BrimerelPrometheusAction Members

        /// <summary>
        /// Deserializes the settings from the specified xml node and prepares everything for serialization.
        /// </summary>
        /// <param name="node">The xml node which contains the serialized action data.</param>
        /// <returns>A <see cref="PlainAif"/> instance which contains the updated values of the old <see cref="PlainAif"/> instance.</returns>
        public override INode Deserialize(XmlNode node)
        {
            base.Deserialize(node);
            FinishDeserialization();
            // Callers get the current PlainAif type built from the loaded settings, not this older
            // reader.
            return new PlainAif(this);
        }

        #endregion

        #region PlainAif3 Overrides

        protected override void DeserializeValues(ISerializationDictionary values)
        {
            // The base values are read first, so the conversion below works on the loaded
            // energies.
            base.DeserializeValues(values);

            if (HcdEnergies != null)
            {
                // Converts the stored energies to the HCD energy type used by newer formats. When
                // no energies were stored, HcdEnergies stays null.
                HcdEnergies = new CollisionEnergies(HcdEnergies, CollisionEnergies.EnergyType.Nce);
            }
        }

        /// <summary>
        /// Creates a instance for later use by the deserialization call of a different instance. It need only to prepare the new instance for deserialization.
        /// </summary>
        /// <returns>A unsubscribed <see cref="PrometheusAction"/> instance.</returns>
        protected override PrometheusAction CreateNewInstance()
        {
            // Returns a PlainAif2 so that a fresh instance keeps this format's energy conversion
            // and version tag.
            return new PlainAif2(Toolbox, InstrumentValues);
        }

        protected override string XmlName => "PlainAif.2";

        #endregion
    }
}
