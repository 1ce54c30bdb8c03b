namespace Brimerel.MethodEditor.Deukalion.BioPharmaHmr.Aif
{
  using Brimerel.MethodEditor.Link.Toolbox;
  using Brimerel.MethodEditor.Generic;

  /// <summary>
  /// HmrAif model class overrides the default HmrAif model 
  /// </summary>
  internal class HmrAif1 : Brimerel.MethodEditor.Deukalion.BioPharmaHmr.Aif.HmrAif
  {
    internal HmrAif1(IToolbox toolbox, InstrumentValues instrumentValues) : base(toolbox, instrumentValues) { }

    /// <summary>
    /// Only difference from the base model: settings are saved and loaded under this name.
    /// </summary>
    protected override string XmlName
    {
      get { return "HmrAif.1"; }
    }
  }
}
