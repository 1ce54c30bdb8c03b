// Stand-in for Brimerel.MassCalculator: the outcome of a calculation as table code reads it.
namespace Brimerel.MassCalculator
{
    using System.Globalization;

    /// <summary>
    /// Result of a mass calculation: what was missing and the normalized texts of the input.
    /// </summary>
    public interface IAnalysisResult
    {
        /// <summary>
        /// Missing or invalid parts of the input.
        /// </summary>
        CalculationCodes Code { get; }

        /// <summary>
        /// The normalized formula with its domain prefix, or null without a valid formula.
        /// </summary>
        string GetFormulaWithDomain(CultureInfo culture);

        /// <summary>
        /// Formula and species in one text ("C6H12O6 +H"), or null without a valid formula.
        /// </summary>
        string GetFormulaWithDomainWithSpecies(CultureInfo culture);

        /// <summary>
        /// The normalized species ("+H"), or null without a valid species.
        /// </summary>
        string GetReducedSpecies(CultureInfo culture);
    }
}
