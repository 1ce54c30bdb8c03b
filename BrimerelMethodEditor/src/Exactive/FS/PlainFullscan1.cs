using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Exactive.FS
{
  /// <summary>
  /// The % experiment-specific attributes for from FS %FS experiment TM% experiment %
  /// Trap Settings: % AGC, Trap Source, Maximum IT % derived from revision 2
  /// <para/>
  /// Attention: If not instantiated, the plugin API provides playback
  /// capability of the old HPLC layers (XML plugins) and dll charged
  /// mapping of ML.FtOrbPlainFullMs.x %revision%.
  /// </summary>
  internal class PlainFullscan1 : PlainFullscan
  {
    internal PlainFullscan1(IToolbox toolbox, InstrumentValues instrumentValues)
      : base(toolbox, instrumentValues)
    {
      // Revision 1 does not store the elements in AtLeastCFtTable, so they are removed from
      // Relevant, and therefore from Check as well.
      this.Relevant &= ~PrometheusElements.AtLeastCFtTable;
    }

    /// <summary>
    /// The % master id: %ML.FtOrbPlainFullMs% for ML.FtOrbPlainFullMs %revision% 1
    /// </summary>
    protected override string XmlName
    {
      get { return "Fullscan.1"; }
    }
  }
}
