/*
 * Reads action nodes saved under the name "QuanQualFullscan.2". It reuses the version-3 reading,
 * then marks any stored HCD energies as Nce type. It hands back a QuanQualFullscan built from
 * itself rather than returning itself.
 */
using System.Xml;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Deukalion.QuanQual
{
  internal class QuanQualFullscan2 : QuanQualFullscan3
  {
    internal QuanQualFullscan2(IToolbox toolbox, InstrumentValues instrumentValues)
      : base(toolbox, instrumentValues)
    {
    }

    public override INode Deserialize(XmlNode node)
    {
      base.Deserialize(node);
      FinishDeserialization();
      // The caller receives a QuanQualFullscan, not this object, and only after
      // FinishDeserialization has run on it.
      return new QuanQualFullscan(this);
    }

    protected override void DeserializeValues(ISerializationDictionary values)
    {
      base.DeserializeValues(values);

      // Null means no HCD energies were read, so only a present value is rewrapped with the Nce
      // energy type.
      if(HcdEnergies != null)
      {
        HcdEnergies = new CollisionEnergies(HcdEnergies, CollisionEnergies.EnergyType.Nce);
      }
    }


    protected override PrometheusAction CreateNewInstance()
    {
      return new QuanQualFullscan2(Toolbox, InstrumentValues);
    }
    protected override string XmlName
    {
      get { return "QuanQualFullscan.2"; }
    }
  }
}
