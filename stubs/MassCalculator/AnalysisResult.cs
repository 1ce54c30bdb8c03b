// Stand-in for Brimerel.MassCalculator: the result of one calculation, with m/z, charge, polarity and normalized texts.
namespace Brimerel.MassCalculator
{
    using System.Globalization;

    /// <summary>
    /// Result of <see cref="MassCalculator.Setup"/>. A new instance is the result of a calculation with no input.
    /// </summary>
    public class AnalysisResult : IAnalysisResult
    {
        private readonly CalculationCodes m_calculationCodes;
        private readonly FormulaDomain? m_domain;
        private readonly Composition m_composition;
        private readonly string m_sequence;
        private readonly Species m_species;

        /// <summary>
        /// A result of empty input: nothing given, no mass.
        /// </summary>
        public AnalysisResult()
        {
            Code = FormulaCalculationResultCodes.InvalidEmptyData;
            m_calculationCodes = CalculationCodes.NoFormula | CalculationCodes.NoSpecies | CalculationCodes.NoChargeState;
        }

        internal AnalysisResult(FormulaCalculationResultCodes code, CalculationCodes calculationCodes, FormulaDomain? domain,
                                Composition composition, string sequence, Species species, int? charge, Polarity? polarity, double? massOverZ)
        {
            Code = code;
            m_calculationCodes = calculationCodes;
            m_domain = domain;
            m_composition = composition;
            m_sequence = sequence;
            m_species = species;
            Charge = charge;
            Polarity = polarity;
            MassOverZ = massOverZ;
        }

        /// <summary>
        /// Problems found in the input; zero when all was usable.
        /// </summary>
        public FormulaCalculationResultCodes Code { get; private set; }

        CalculationCodes IAnalysisResult.Code
        {
            get { return m_calculationCodes; }
        }

        /// <summary>
        /// m/z of the ion, negative for negative polarity; null when formula, charge or polarity is missing or invalid.
        /// </summary>
        public double? MassOverZ { get; private set; }

        /// <summary>
        /// The charge given, negative for negative polarity; null when none was given.
        /// </summary>
        public int? Charge { get; private set; }

        /// <summary>
        /// The polarity given.
        /// </summary>
        public Polarity? Polarity { get; private set; }

        /// <summary>
        /// The normalized formula with its domain prefix, or null without a valid formula.
        /// </summary>
        public string GetFormulaWithDomain(CultureInfo culture)
        {
            if (m_composition == null)
            {
                return null;
            }
            return GetFormulaWithDomain(m_domain, m_sequence ?? m_composition.ToString(culture), culture);
        }

        /// <summary>
        /// Formula and species in one text, e.g. "C6H12O6 +H"; the formula alone without a species.
        /// </summary>
        public string GetFormulaWithDomainWithSpecies(CultureInfo culture)
        {
            string formula = GetFormulaWithDomain(culture);
            if (formula == null || m_species == null)
            {
                return formula;
            }
            return formula + " " + m_species.ToString(culture);
        }

        /// <summary>
        /// The normalized species, e.g. "+H", or null without a valid species.
        /// </summary>
        public string GetReducedSpecies(CultureInfo culture)
        {
            return m_species == null ? null : m_species.ToString(culture);
        }

        /// <summary>
        /// Puts the domain prefix in front of a formula; a chemical formula or an unknown domain gets none.
        /// </summary>
        public static string GetFormulaWithDomain(FormulaDomain? domain, string formula, CultureInfo culture)
        {
            if (formula == null || !domain.HasValue || domain.Value == FormulaDomain.Molecule)
            {
                return formula;
            }
            return FormulaDomainParser.GetName(domain.Value) + ":" + formula;
        }
    }
}
