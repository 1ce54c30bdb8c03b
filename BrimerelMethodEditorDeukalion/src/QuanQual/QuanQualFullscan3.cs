/*
 * Handles the same action as QuanQualFullscan but under the XML name "QuanQualFullscan.3". Its
 * constructor only forwards to the base, so that name is its one change.
 */
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Deukalion.QuanQual
{
  internal class QuanQualFullscan3 : QuanQualFullscan
  {
    internal QuanQualFullscan3(IToolbox toolbox, InstrumentValues instrumentValues)
      : base(toolbox, instrumentValues)
    {
    }

    protected override string XmlName
    {
      get { return "QuanQualFullscan.3"; }
    }
  }
}
