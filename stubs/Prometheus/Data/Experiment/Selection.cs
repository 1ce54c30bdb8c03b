// Stand-in for the instrument software (Brimerel.Prometheus.Data.Experiment): the choice of experiments an instrument
// offers. No member is used yet.
namespace Brimerel.Prometheus.Data.Experiment
{
    /// <summary>
    /// Sets of experiments.
    /// </summary>
    public enum Selection
    {
    }
}
