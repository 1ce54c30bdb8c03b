// Stand-in for the maker's raw-file reader (Brimerel.MethodEditor.Framework.Platform): what one chromatogram trace is made of.
namespace Brimerel.MethodEditor.Framework.Platform
{
    using System;

    /// <summary>
    /// Settings of one trace for <see cref="RawFile.GetChromatogramData"/>.
    /// </summary>
    public class ChromatogramSettings
    {
        /// <summary>
        /// Kinds of trace.
        /// </summary>
        public enum TraceType
        {
            /// <summary>Sum of all intensities of a scan.</summary>
            Tic,

            /// <summary>Sum of the intensities of the fragments that lost FragmentMass from an ion in the mass ranges
            /// (without ranges, from the scan's precursor).</summary>
            NeutralFragment,

            /// <summary>Sum of the intensities in the mass ranges.</summary>
            MassRange,

            /// <summary>Highest intensity in the mass ranges.</summary>
            BasePeak
        }

        private Range[] m_massRanges = new Range[0];

        /// <summary>
        /// The kind of trace.
        /// </summary>
        public TraceType Trace { get; set; }

        /// <summary>
        /// The neutral loss of a NeutralFragment trace, in u.
        /// </summary>
        public double FragmentMass { get; set; }

        /// <summary>
        /// Only scans that match this filter count; null for all scans.
        /// </summary>
        public ScanFilter Filter { get; set; }

        /// <summary>
        /// Number of mass ranges; setting it resizes <see cref="MassRanges"/>, keeping the ranges set before.
        /// </summary>
        public int MassRangeCount
        {
            get { return m_massRanges.Length; }
            set { Array.Resize(ref m_massRanges, value); }
        }

        /// <summary>
        /// The mass ranges; none for the whole scan.
        /// </summary>
        public Range[] MassRanges
        {
            get { return m_massRanges; }
        }
    }
}
