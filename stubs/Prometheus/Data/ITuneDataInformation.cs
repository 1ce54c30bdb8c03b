// Stand-in for the instrument software (Brimerel.Prometheus.Data): the data of a tune file that a method depends on.
namespace Brimerel.Prometheus.Data
{
    /// <summary>
    /// Tune data; a member is meaningful only when Present holds its part.
    /// </summary>
    public interface ITuneDataInformation
    {
        /// <summary>
        /// The parts of the data that are present.
        /// </summary>
        TuneDataPresence Present { get; }

        /// <summary>
        /// The kind of instrument the data were made for (part File).
        /// </summary>
        InstrumentType InstrumentType { get; }

        /// <summary>
        /// Whether the ion source is APCI (part File).
        /// </summary>
        bool Apci { get; }

        /// <summary>
        /// Whether the ion source is APPI (part File).
        /// </summary>
        bool Appi { get; }

        /// <summary>
        /// Whether protein mode is on (part Protein).
        /// </summary>
        bool ProteinMode { get; }

        /// <summary>
        /// Whether BioPharma (high mass range) mode is on (part BioPharma).
        /// </summary>
        bool BioPharmaMode { get; }

        /// <summary>
        /// Scan time per unit of resolution setting (part Mass).
        /// </summary>
        decimal ResolutionSettingCoefficient { get; }

        /// <summary>
        /// Overhead of each scan (part Mass).
        /// </summary>
        decimal PerScanOverhead { get; }

        /// <summary>
        /// Overhead of each injection (part Mass).
        /// </summary>
        decimal PerInjectionOverhead { get; }

        /// <summary>
        /// Time of an AGC prescan (part Mass).
        /// </summary>
        decimal AgcPrescanOverhead { get; }

        /// <summary>
        /// The AGC target limit of the AGC prescan (part Mass).
        /// </summary>
        decimal AgcPrescanTargetLimit { get; }

        /// <summary>
        /// Time to switch the polarity (part Mass).
        /// </summary>
        decimal PolaritySwitchingTime { get; }
    }
}
