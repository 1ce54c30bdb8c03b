/*
 * Handles the TargetedHcdFullscan.4 tag, reusing all parsing from the .5 type and changing only
 * the XML name and the type of new instance made.
 */
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Deukalion.TargetedHcd
{
  internal class TargetedHcdFullscan4 : TargetedHcdFullscan5
  {
    internal TargetedHcdFullscan4(IToolbox toolbox, InstrumentValues instrumentValues)
      : base(toolbox, instrumentValues)
    {
    }

    /// <summary>
    /// New instances stay of this type, so they keep the .4 name.
    /// </summary>
    protected override PrometheusAction CreateNewInstance()
    {
      return new TargetedHcdFullscan4(Toolbox, InstrumentValues);
    }

    protected override string XmlName { get { return "TargetedHcdFullscan.4"; } }
  }
}
