// InstrumentValues: the names under which the framework tests the instrument's property flags.
using Brimerel.MethodEditor.Link;

namespace Brimerel.MethodEditor.Framework.Implementation
{
    /// <summary>
    /// The flags of IInstrumentValues.Properties that the framework tests.
    /// </summary>
    internal static class InstrumentValues
    {
        /// <summary>
        /// The flags of IInstrumentValues.Properties.
        /// </summary>
        internal static class ValueProperties
        {
            /// <summary>
            /// The chromatogram's mass ranges are parsed and checked against their limits.
            /// </summary>
            internal const EditorProperties AllowChromatogramRealRange = EditorProperties.AllowChromatogramRealRange;
        }
    }
}
