using System.Xml;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.MethodEditor.Generic;

namespace Brimerel.MethodEditor.Deukalion.FS_AIF
{
    /// <summary>
    /// Loader for version-2 saves. It reads like version 3, but also marks stored collision
    /// energies as the HCD type.
    /// </summary>
    class FsAifFragmentation2 : FsAifFragmentation3
    {
        internal FsAifFragmentation2(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
        }

        public override INode Deserialize(XmlNode node)
        {
            // The base result is discarded. After finishing, this object is converted into the
            // current FsAifFragmentation, and that is returned.
            base.Deserialize(node);
            FinishDeserialization();
            return new FsAifFragmentation(this);
        }

        /// <summary>
        /// Sets all field variables based on the provided serialization dictionary.
        /// </summary>
        /// 
        protected override void DeserializeValues(ISerializationDictionary values)
        {
            base.DeserializeValues(values);

            // Null means no energies were stored, so the value stays null.
            if (this.HcdEnergies != null)
            {
                this.HcdEnergies = new CollisionEnergies(this.HcdEnergies, CollisionEnergies.EnergyType.Nce);
            }
        }

        protected override PrometheusAction CreateNewInstance()
        {
            return new FsAifFragmentation2(this.Toolbox, this.InstrumentValues);
        }

        /// <summary>
        /// Gets the serialization node name used to identify the recorded data that corresponds to this method object.
        /// </summary>
        /// 
        protected override string XmlName
        {
            get
            {
                return "FsAifFragmentation.2";
            }
        }
    }

    /// <summary>
    /// Version-3 loader. Only the save-format name differs from the current class.
    /// </summary>
    class FsAifFragmentation3 : FsAifFragmentation
    {
        internal FsAifFragmentation3(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
        }

        /// <summary>
        /// Gets the serialization node name used to identify the recorded data that corresponds to this method object.
        /// </summary>
        /// 
        protected override string XmlName
        {
            get
            {
                return "FsAifFragmentation.3";
            }
        }
    }
}
