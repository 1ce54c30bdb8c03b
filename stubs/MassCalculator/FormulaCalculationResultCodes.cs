// Stand-in for Brimerel.MassCalculator: the detailed problems that a calculation reports.
namespace Brimerel.MassCalculator
{
    using System;

    /// <summary>
    /// Problems found by <see cref="MassCalculator.Setup"/>; zero when all input was usable.
    /// </summary>
    [Flags]
    public enum FormulaCalculationResultCodes
    {
        /// <summary>Formula, species and charge were all empty.</summary>
        InvalidEmptyData = 1,

        /// <summary>The formula does not parse in its domain.</summary>
        InvalidFormulaAtPosition = 2,

        /// <summary>The species does not parse.</summary>
        InvalidSpeciesAtPosition = 4,

        /// <summary>The charge is negative or above the allowed maximum.</summary>
        InvalidChargeAtPosition = 8,

        /// <summary>The species was empty and the default species asked for could not be resolved.</summary>
        FailedToFindDefaultSpecies = 16
    }
}
