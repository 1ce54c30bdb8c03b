// TargetedSimFullscan1: reads targeted SIM experiments saved in version 1, which had no spectrum data type.
using System.Xml;

using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;

using Brimerel.MethodEditor.Generic;

namespace Brimerel.MethodEditor.MindTheGap.TargetedSim
{
  /// <summary>
  /// The version-1 reader: it loads the stored values and hands back the current experiment built
  /// from them.
  /// </summary>
  internal class TargetedSimFullscan1 : TargetedSimFullscan
  {
    internal TargetedSimFullscan1(IToolbox toolbox, InstrumentValues instrumentValues)
      : base(toolbox, instrumentValues)
    {
      // Version 1 did not store the spectrum data type.
      Relevant &= ~PrometheusElements.SpectrumDataType;
    }

    /// <summary>
    /// Callers get the current experiment, which takes over this one's values and identity.
    /// </summary>
    public override INode Deserialize(XmlNode node)
    {
      base.Deserialize(node);
      FinishDeserialization();
      return new TargetedSimFullscan(this);
    }

    /// <summary>
    /// A copy stays version 1, with this XmlName and without the spectrum data type.
    /// </summary>
    protected override PrometheusAction CreateNewInstance()
    {
      return new TargetedSimFullscan1(Toolbox, InstrumentValues);
    }

    protected override string XmlName
    {
      get { return "TargetedSimFullscan.1"; }
    }
  }
}
