// Stand-in for the instrument software (Brimerel.Prometheus.Data): what it reads of a method editor's instrument values.
namespace Brimerel.Prometheus.Data
{
    /// <summary>
    /// Instrument values as the instrument software sees them.
    /// </summary>
    public interface IPrometheusInstrumentValues
    {
        /// <summary>
        /// The text shown for a value that is not set.
        /// </summary>
        string Dash { get; }

        /// <summary>
        /// The mass tolerance in ppm used where a method sets none.
        /// </summary>
        decimal DefaultMassTolerancePpm { get; }
    }
}
