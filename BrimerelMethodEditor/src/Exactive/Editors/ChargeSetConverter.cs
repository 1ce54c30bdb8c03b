using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Editors;
using Brimerel.MethodEditor.Link;

namespace Brimerel.MethodEditor.Exactive.Editors
{
  /// <summary>
  /// Provides conversion functions for a charge state set editor.
  /// </summary>
  class ChargeSetConverter : Generic.Editors.ChargeSetConverter
  {
    /// <summary>
    /// Ctor.
    /// Sets up instrument values for defining maximum charge state.
    /// </summary>
    public ChargeSetConverter() : base()
    {
      // The shared instrument values supply the largest charge state the converter accepts.
      InstrumentValues = PrometheusValues.Singleton;
    }
  }
}
