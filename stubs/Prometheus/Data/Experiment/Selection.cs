// Stand-in for the instrument software (Brimerel.Prometheus.Data.Experiment): the choice of experiments an instrument
// offers.
namespace Brimerel.Prometheus.Data.Experiment
{
    /// <summary>
    /// Sets of experiments.
    /// </summary>
    public enum Selection
    {
        /// <summary>The general experiments.</summary>
        Standard,

        /// <summary>The quantification experiments.</summary>
        Quant,

        /// <summary>The experiments of a calibration.</summary>
        Calibration
    }
}
