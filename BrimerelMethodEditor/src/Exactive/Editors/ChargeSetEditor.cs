using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Editors;
using Brimerel.MethodEditor.Link;

namespace Brimerel.MethodEditor.Exactive.Editors
{
  /// <summary>
  /// Provides a charge state set editor experiment-dependent values
  /// for defining maximum charge state.
  /// </summary>
  public class ChargeSetEditor : Generic.Editors.ChargeSetEditor
  {
    /// <summary>
    /// Ctor.
    /// </summary>
    public ChargeSetEditor()
      : base()
    {
      // The editor takes its highest allowed charge state from the shared instrument values, so
      // its limit matches the instrument.
      InstrumentValues = PrometheusValues.Singleton;
    }
  }
}
