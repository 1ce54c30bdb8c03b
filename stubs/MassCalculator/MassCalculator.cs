// Stand-in for Brimerel.MassCalculator: the calculator of ion m/z from a formula, a species, a charge and a polarity.
namespace Brimerel.MassCalculator
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Computes the monoisotopic m/z of an ion: (M + z * species) / z, M the neutral formula's mass, the species
    /// applied once per charge with one electron less (positive) or more (negative) each; negative for negative
    /// polarity. Without a species the formula's mass per charge is given, as for a neutral loss.
    /// </summary>
    public class MassCalculator : IDisposable
    {
        private static readonly string[] g_standardPositive = { "+H", "+NH4", "+Na", "+K" };
        private static readonly string[] g_standardNegative = { "-H", "+Cl", "+HCOO", "+CH3COO" };

        private string[] m_addedPositive = new string[0];
        private string[] m_removedPositive = new string[0];
        private string[] m_addedNegative = new string[0];
        private string[] m_removedNegative = new string[0];
        private string m_defaultPositive;
        private string m_defaultNegative;

        private string m_formula;
        private string m_species;
        private int m_charge;
        private Polarity? m_polarity;
        private string m_defaultSpecies;
        private CultureInfo m_culture = CultureInfo.CurrentCulture;
        private decimal m_chargeStateMaximum = 1;

        private CalculatorControl m_control;

        /// <summary>
        /// A calculator with the standard species and no input.
        /// </summary>
        public MassCalculator()
        {
            Result = new AnalysisResult();
        }

        /// <summary>
        /// The result of the last <see cref="Setup"/>, or of the control's last edit.
        /// </summary>
        public AnalysisResult Result { get; private set; }

        /// <summary>
        /// Calculates the result for the given input. formula may carry a domain prefix ("Peptide:PEPTIDE");
        /// species may be empty, and is then defaultSpecies if that is given; charge 0 means no charge state.
        /// </summary>
        public void Setup(string formula, string species, int charge, Polarity? polarity, string defaultSpecies, CultureInfo culture, decimal chargeStateMaximum)
        {
            m_formula = formula;
            m_species = species;
            m_charge = charge;
            m_polarity = polarity;
            m_defaultSpecies = defaultSpecies;
            m_culture = culture ?? CultureInfo.CurrentCulture;
            m_chargeStateMaximum = chargeStateMaximum;
            Calculate();
        }

        /// <summary>
        /// Sets the species lists: per polarity the species added to and taken from the standard ones
        /// (null for none), and the default species, which must be in the resulting list.
        /// </summary>
        public void SetAdductsAndDefaults(string[] addedPositive, string[] removedPositive, string[] addedNegative, string[] removedNegative,
                                          string defaultPositive, string defaultNegative)
        {
            m_addedPositive = Normalize(addedPositive);
            m_removedPositive = Normalize(removedPositive);
            m_addedNegative = Normalize(addedNegative);
            m_removedNegative = Normalize(removedNegative);
            m_defaultPositive = ResolveDefault(defaultPositive, Polarity.Positive);
            m_defaultNegative = ResolveDefault(defaultNegative, Polarity.Negative);
        }

        /// <summary>
        /// Returns the species lists as set, normalized, and the resolved default species: the given one when it
        /// is in the polarity's list, otherwise the list's first.
        /// </summary>
        public void GetAdductsAndDefaults(ref string[] addedPositive, ref string[] removedPositive, ref string[] addedNegative, ref string[] removedNegative,
                                          ref string defaultPositive, ref string defaultNegative)
        {
            addedPositive = (string[])m_addedPositive.Clone();
            removedPositive = (string[])m_removedPositive.Clone();
            addedNegative = (string[])m_addedNegative.Clone();
            removedNegative = (string[])m_removedNegative.Clone();
            defaultPositive = m_defaultPositive ?? ResolveDefault(null, Polarity.Positive);
            defaultNegative = m_defaultNegative ?? ResolveDefault(null, Polarity.Negative);
        }

        /// <summary>
        /// The species offered for each polarity: the standard ones with the added and without the removed ones.
        /// </summary>
        public void GetStandardSpeciesStrings(out string[] positive, out string[] negative)
        {
            positive = GetSpecies(Polarity.Positive);
            negative = GetSpecies(Polarity.Negative);
        }

        /// <summary>
        /// Where the species starts in a text of formula and species ("C6H12O6 +H", "C6H12O6[M+H]+"):
        /// at the first bracket, plus or minus after any domain prefix; the text's length when there is none.
        /// </summary>
        public static int GetSpeciesPosition(string text, CultureInfo culture)
        {
            if (text == null)
            {
                return 0;
            }
            int start = text.IndexOf(':') + 1;
            int position = text.IndexOfAny(new[] { '+', '-', '[' }, start);
            return position < 0 ? text.Length : position;
        }

        /// <summary>
        /// Creates the calculator's control over the current input; edits in it recalculate <see cref="Result"/>.
        /// autoSize makes it take its preferred size instead of bounds. The calculator owns and disposes it.
        /// </summary>
        public IWindowAccess CreateControl(Changeable changeable, Rectangle bounds, bool autoSize, Color backColor)
        {
            if (m_control != null)
            {
                m_control.Dispose();
            }
            string[] positive, negative;
            GetStandardSpeciesStrings(out positive, out negative);
            string formula = Result.GetFormulaWithDomain(m_culture) ?? m_formula;
            string species = Result.GetReducedSpecies(m_culture) ?? m_species;
            m_control = new CalculatorControl(this, changeable, positive, negative, formula, species, m_charge, m_polarity ?? Polarity.Positive,
                                              (int)Math.Max(1, m_chargeStateMaximum));
            m_control.BackColor = backColor;
            m_control.Bounds = bounds;
            if (autoSize)
            {
                m_control.Size = m_control.PreferredSize;
            }
            m_control.CreateControl();
            return m_control;
        }

        /// <summary>
        /// Frees the control, if one was created.
        /// </summary>
        public void Dispose()
        {
            if (m_control != null)
            {
                m_control.Dispose();
                m_control = null;
            }
        }

        /// <summary>
        /// Recalculates with the control's values and the remaining input of the last Setup.
        /// </summary>
        internal void Update(string formula, string species, int charge, Polarity polarity)
        {
            m_formula = formula;
            m_species = species;
            m_charge = charge;
            m_polarity = polarity;
            Calculate();
        }

        private void Calculate()
        {
            var code = (FormulaCalculationResultCodes)0;
            var calculation = (CalculationCodes)0;

            // the formula and its domain
            string text = (m_formula ?? "").Trim();
            FormulaDomain? domain = null;
            Composition composition = null;
            string sequence = null;
            if (text.Length == 0)
            {
                calculation |= CalculationCodes.NoFormula;
            }
            else
            {
                int error;
                if (!FormulaDomainParser.DetectDomain(ref text, ref domain) || text.Length == 0 ||
                    !FormulaDomainParser.TryRead(domain ?? FormulaDomain.Molecule, text, out composition, out sequence, out error))
                {
                    composition = null;
                    code |= FormulaCalculationResultCodes.InvalidFormulaAtPosition;
                    calculation |= CalculationCodes.InvalidFormula;
                }
            }

            // the species, or the default asked for
            Species species = null;
            if (string.IsNullOrWhiteSpace(m_species))
            {
                calculation |= CalculationCodes.NoSpecies;
                if (m_defaultSpecies != null)
                {
                    species = Species.Parse(m_defaultSpecies);
                    if (species == null)
                    {
                        code |= FormulaCalculationResultCodes.FailedToFindDefaultSpecies;
                        calculation |= CalculationCodes.InvalidSpecies;
                    }
                }
            }
            else
            {
                species = Species.Parse(m_species);
                if (species == null)
                {
                    code |= FormulaCalculationResultCodes.InvalidSpeciesAtPosition;
                    calculation |= CalculationCodes.InvalidSpecies;
                }
            }

            // the charge
            int? charge = null;
            if (m_charge == 0)
            {
                calculation |= CalculationCodes.NoChargeState;
            }
            else
            {
                charge = m_polarity == Polarity.Negative ? -m_charge : m_charge;
                if (m_charge < 0 || m_charge > m_chargeStateMaximum)
                {
                    code |= FormulaCalculationResultCodes.InvalidChargeAtPosition;
                }
            }
            if (string.IsNullOrWhiteSpace(m_formula) && string.IsNullOrWhiteSpace(m_species) && m_charge == 0)
            {
                code |= FormulaCalculationResultCodes.InvalidEmptyData;
            }

            double? massOverZ = null;
            bool speciesUsable = (code & (FormulaCalculationResultCodes.InvalidSpeciesAtPosition | FormulaCalculationResultCodes.FailedToFindDefaultSpecies)) == 0;
            if (composition != null && speciesUsable && m_polarity.HasValue && m_charge > 0 &&
                (code & FormulaCalculationResultCodes.InvalidChargeAtPosition) == 0)
            {
                double mass = composition.Mass;
                if (species != null)
                {
                    mass += m_charge * species.MassPerCharge(m_polarity.Value);
                }
                massOverZ = mass / charge.Value;
            }

            Result = new AnalysisResult(code, calculation, domain, composition, sequence, species, charge, m_polarity, massOverZ);
        }

        /// <summary>
        /// The species offered for a polarity.
        /// </summary>
        private string[] GetSpecies(Polarity polarity)
        {
            bool positive = polarity == Polarity.Positive;
            var list = Normalize(positive ? g_standardPositive : g_standardNegative).ToList();
            list.RemoveAll((positive ? m_removedPositive : m_removedNegative).Contains);
            list.AddRange((positive ? m_addedPositive : m_addedNegative).Where(s => !list.Contains(s)));
            return list.ToArray();
        }

        /// <summary>
        /// The given species when it is offered for the polarity, otherwise the first offered; null when none is.
        /// </summary>
        private string ResolveDefault(string species, Polarity polarity)
        {
            string[] offered = GetSpecies(polarity);
            var parsed = Species.Parse(species);
            string normalized = parsed == null ? null : parsed.ToString(CultureInfo.InvariantCulture);
            if (normalized != null && offered.Contains(normalized))
            {
                return normalized;
            }
            return offered.Length > 0 ? offered[0] : null;
        }

        /// <summary>
        /// The valid species of a list in normalized form, without repeats.
        /// </summary>
        private static string[] Normalize(IEnumerable<string> species)
        {
            if (species == null)
            {
                return new string[0];
            }
            return species.Select(Species.Parse).Where(s => s != null).Select(s => s.ToString(CultureInfo.InvariantCulture)).Distinct().ToArray();
        }
    }
}
