// Stand-in for Brimerel.MassCalculator: peptide and amino acid texts in one-letter codes turned into compositions.
namespace Brimerel.MassCalculator
{
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Compositions of the 20 standard amino acid residues (the amino acid less one water).
    /// </summary>
    internal static class AminoAcids
    {
        private static readonly Dictionary<char, string> g_residues = new Dictionary<char, string>
        {
            { 'G', "C2H3NO" }, { 'A', "C3H5NO" }, { 'S', "C3H5NO2" }, { 'P', "C5H7NO" }, { 'V', "C5H9NO" },
            { 'T', "C4H7NO2" }, { 'C', "C3H5NOS" }, { 'L', "C6H11NO" }, { 'I', "C6H11NO" }, { 'N', "C4H6N2O2" },
            { 'D', "C4H5NO3" }, { 'Q', "C5H8N2O2" }, { 'K', "C6H12N2O" }, { 'E', "C5H7NO3" }, { 'M', "C5H9NOS" },
            { 'H', "C6H7N3O" }, { 'F', "C9H9NO" }, { 'R', "C6H12N4O" }, { 'Y', "C9H9NO2" }, { 'W', "C11H10N2O" }
        };

        /// <summary>
        /// Reads a sequence of one-letter codes (any case, blanks ignored) into the composition of the
        /// chain with its terminal water; sequence gets the codes in upper case. False on an unknown
        /// letter or an empty text; errorPosition then points at it.
        /// </summary>
        internal static bool TryParse(string text, out Composition composition, out string sequence, out int errorPosition)
        {
            composition = new Composition();
            var codes = new StringBuilder();
            for (int i = 0; i < text.Length; ++i)
            {
                if (char.IsWhiteSpace(text[i]))
                {
                    continue;
                }
                char code = char.ToUpperInvariant(text[i]);
                string residue;
                Composition part;
                int error;
                if (!g_residues.TryGetValue(code, out residue) || !Composition.TryParseMolecule(residue, out part, out error))
                {
                    composition = null;
                    sequence = null;
                    errorPosition = i;
                    return false;
                }
                composition.Add(part, 1);
                codes.Append(code);
            }
            if (codes.Length == 0)
            {
                composition = null;
                sequence = null;
                errorPosition = 0;
                return false;
            }
            composition.Add("H", 2);
            composition.Add("O", 1);
            sequence = codes.ToString();
            errorPosition = -1;
            return true;
        }
    }
}
