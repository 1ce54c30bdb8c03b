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
        Tsq,

        /// <summary>An Orbitrap with a quadrupole.</summary>
        [Description("Orbitrap")]
        Orbitrap,

        /// <summary>An Orbitrap with a linear trap and a quadrupole.</summary>
        [Description("Linear trap quadrupole Orbitrap")]
        LinearTrapQuadOrbitrap,

        /// <summary>A Lumos.</summary>
        [Description("Lumos")]
        Lumos,

        /// <summary>A Lumos Fusion.</summary>
        [Description("Lumos Fusion")]
        LumosFusion,

        /// <summary>An Aquarius Orbi.</summary>
        [Description("Aquarius Orbi")]
        AquariusOrbi,

        /// <summary>An Aquarius Q trap.</summary>
        [Description("Aquarius QTrap")]
        AquariusQTrap,

        /// <summary>A Santa Cruz.</summary>
        [Description("Santa Cruz")]
        SantaCruz
    }
}
