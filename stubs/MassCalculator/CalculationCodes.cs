// Stand-in for Brimerel.MassCalculator: the summary codes that an analysis result reports to table code.
namespace Brimerel.MassCalculator
{
    using System;

    /// <summary>
    /// What was missing or wrong in a calculation's input; zero when complete and valid.
    /// </summary>
    [Flags]
    public enum CalculationCodes
    {
        /// <summary>No formula was given.</summary>
        NoFormula = 1,

        /// <summary>The formula does not parse.</summary>
        InvalidFormula = 2,

        /// <summary>No species was given.</summary>
        NoSpecies = 4,

        /// <summary>The species does not parse, or its default could not be resolved.</summary>
        InvalidSpecies = 8,

        /// <summary>No charge state (zero) was given.</summary>
        NoChargeState = 16
    }
}
