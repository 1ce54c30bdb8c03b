// Stand-in for the maker's raw-file reader (Brimerel.MethodEditor.Framework.Platform): a mass range of a chromatogram trace.
namespace Brimerel.MethodEditor.Framework.Platform
{
    /// <summary>
    /// A closed range of m/z values.
    /// </summary>
    public class Range
    {
        /// <summary>
        /// The range from low to high.
        /// </summary>
        public Range(double low, double high)
        {
            Low = low;
            High = high;
        }

        /// <summary>
        /// Lower end.
        /// </summary>
        public double Low { get; private set; }

        /// <summary>
        /// Upper end.
        /// </summary>
        public double High { get; private set; }

        /// <summary>
        /// Whether value lies in the range, ends included.
        /// </summary>
        internal bool Contains(double value)
        {
            return value >= Low && value <= High;
        }
    }
}
