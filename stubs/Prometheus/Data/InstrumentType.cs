// Stand-in for the instrument software (Brimerel.Prometheus.Data): the kinds of instrument.
namespace Brimerel.Prometheus.Data
{
    using System.ComponentModel;

    /// <summary>
    /// Kinds of instrument; the description is the name shown to the user.
    /// </summary>
    public enum InstrumentType
    {
        /// <summary>An Exactive.</summary>
        [Description("Exactive")]
        Exactive,

        /// <summary>A triple quadrupole.</summary>
        [Description("TSQ")]
        Tsq
    }
}
