/*
 * Reads a targeted HCD fullscan saved under the .3 tag. The .4 reader does the parsing, the
 * energies are re-tagged as NCE, and the result comes back as a new TargetedHcdFullscan built from
 * this instance.
 */
using System.Xml;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Deukalion.TargetedHcd
{
  internal class TargetedHcdFullscan3 : TargetedHcdFullscan4
  {
    internal TargetedHcdFullscan3(IToolbox toolbox, InstrumentValues instrumentValues)
      : base(toolbox, instrumentValues)
    {
    }

    public override INode Deserialize(XmlNode node)
    {
      // The return value is ignored; the parsed values stay on this instance, which the
      // constructor call below reads.
      base.Deserialize(node);
      FinishDeserialization();
      return new TargetedHcdFullscan(this);
    }

    protected override void DeserializeValues(ISerializationDictionary values)
    {
      base.DeserializeValues(values);
      // Only energies that were read are re-tagged as Nce; a missing entry stays null.
      if (HcdEnergies != null)
        HcdEnergies = new CollisionEnergies(HcdEnergies, CollisionEnergies.EnergyType.Nce);
    }

    protected override PrometheusAction CreateNewInstance()
    {
      return new TargetedHcdFullscan3(Toolbox, InstrumentValues);
    }

    protected override string XmlName { get { return "TargetedHcdFullscan.3"; } }
  }
}
