// Stand-in for the instrument software (Brimerel.Prometheus.Data): names of the kinds of instrument.
namespace Brimerel.Prometheus.Data
{
    using System.ComponentModel;

    /// <summary>
    /// Facts about kinds of instrument.
    /// </summary>
    public static class SpecificInstrument
    {
        /// <summary>
        /// The name shown to the user for an instrument of the given kind.
        /// </summary>
        public static string GetName(InstrumentType type)
        {
            DescriptionAttribute description = (DescriptionAttribute)typeof(InstrumentType).GetField(type.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false)[0];
            return description.Description;
        }
    }
}
