// Stand-in for the instrument software (Brimerel.Prometheus): which parts of a tune file's data are present.
namespace Brimerel.Prometheus
{
    using System;

    /// <summary>
    /// Parts of tune data.
    /// </summary>
    [Flags]
    public enum TuneDataPresence
    {
        /// <summary>None.</summary>
        Nothing = 0,

        /// <summary>The data are those of a tune file.</summary>
        File = 1,

        /// <summary>The mass spectrometer's scan timing.</summary>
        Mass = 2,

        /// <summary>The protein mode.</summary>
        Protein = 4,

        /// <summary>The BioPharma (high mass range) mode.</summary>
        BioPharma = 8
    }
}
