using System.Xml;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.MethodEditor.Generic;

namespace Brimerel.MethodEditor.Deukalion.FS_AIF
{
    /// <summary>
    /// Loader for version-2 full-scan saves. On top of version 3, it tags stored collision energies
    /// with the HCD type.
    /// </summary>
    class FsAifFullscan2 : FsAifFullscan3
    {
        internal FsAifFullscan2(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
        }

        public override INode Deserialize(XmlNode node)
        {
            // The base result is ignored. Once finished, this object is converted into the current
            // FsAifFullscan, which is returned.
            base.Deserialize(node);
            FinishDeserialization();
            return new FsAifFullscan(this);
        }

        /// <summary>
        /// Sets all field variables based on the provided serialization dictionary.
        /// </summary>
        /// 
        protected override void DeserializeValues(ISerializationDictionary values)
        {
            base.DeserializeValues(values);

            // Absent energies stay null rather than being wrapped.
            if (this.HcdEnergies != null)
            {
                this.HcdEnergies = new CollisionEnergies(this.HcdEnergies, CollisionEnergies.EnergyType.Nce);
            }
        }

        protected override PrometheusAction CreateNewInstance()
        {
            return new FsAifFullscan2(this.Toolbox, this.InstrumentValues);
        }

        /// <summary>
        /// Gets the serialization node name used to identify the recorded data that corresponds to this method object.
        /// </summary>
        /// 
        protected override string XmlName
        {
            get
            {
                return "FsAifFullscan.2";
            }
        }
    }

    /// <summary>
    /// Version-3 loader. It differs from the current class only in its save-format name.
    /// </summary>
    class FsAifFullscan3 : FsAifFullscan
    {
        internal FsAifFullscan3(IToolbox toolbox, InstrumentValues instrumentValues)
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
                return "FsAifFullscan.3";
            }
        }
    }
}
