// Stand-in for Brimerel.MassCalculator: the kinds of formula text that the calculator reads.
namespace Brimerel.MassCalculator
{
    /// <summary>
    /// What a formula text describes. A text names its domain with a prefix such as "Peptide:";
    /// without one it is a chemical formula.
    /// </summary>
    public enum FormulaDomain
    {
        /// <summary>A chemical formula of element symbols and counts, e.g. C6H12O6. Shown as "Chemical formula".</summary>
        Molecule,

        /// <summary>A peptide in one-letter amino acid codes, e.g. "Peptide:SAMPLER".</summary>
        Peptide,

        /// <summary>A single free amino acid in its one-letter code, e.g. "Amino acid:W".</summary>
        AminoAcid
    }
}
