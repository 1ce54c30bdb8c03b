// Stand-in for the maker's raw-file reader (Brimerel.MethodEditor.Framework.Platform): the computed chromatogram traces.
namespace Brimerel.MethodEditor.Framework.Platform
{
    using System;
    using System.Linq;

    /// <summary>
    /// Traces of <see cref="RawFile.GetChromatogramData"/>, one per settings object, as retention times with intensities.
    /// </summary>
    public class ChromatogramData
    {
        internal ChromatogramData(double[][] positions, double[][] intensities)
        {
            PositionsArray = positions;
            IntensitiesArray = intensities;
        }

        /// <summary>
        /// Retention times in minutes, per trace.
        /// </summary>
        public double[][] PositionsArray { get; private set; }

        /// <summary>
        /// Intensities, per trace, at the same index as their retention time.
        /// </summary>
        public double[][] IntensitiesArray { get; private set; }

        /// <summary>
        /// Number of points of the longest trace; zero when no scan was used.
        /// </summary>
        public int Length
        {
            get { return PositionsArray.Length == 0 ? 0 : PositionsArray.Max(p => p.Length); }
        }
    }
}
