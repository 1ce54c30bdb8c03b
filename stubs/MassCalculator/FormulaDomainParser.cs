// Stand-in for Brimerel.MassCalculator: finds the domain prefix of a formula text and checks the formula against it.
namespace Brimerel.MassCalculator
{
    using System;

    /// <summary>
    /// Reads the domain prefix ("Peptide:", "Amino acid:", "Chemical formula:") of formula texts.
    /// </summary>
    public static class FormulaDomainParser
    {
        /// <summary>
        /// Detects the domain of a formula text. A known prefix is taken off formula and sets domain;
        /// without a prefix domain is left as it is. Returns whether the rest is empty or a valid
        /// formula of the domain (a chemical formula when no domain is known); false for an unknown
        /// prefix, and formula is then left unchanged.
        /// </summary>
        public static bool DetectDomain(ref string formula, ref FormulaDomain? domain)
        {
            string text = (formula ?? "").Trim();
            FormulaDomain? found = domain;
            int colon = text.IndexOf(':');
            if (colon >= 0)
            {
                string name = text.Substring(0, colon).Trim();
                text = text.Substring(colon + 1).Trim();
                if (name.Length > 0)
                {
                    FormulaDomain named;
                    if (!TryGetDomain(name, out named))
                    {
                        return false;
                    }
                    found = named;
                }
            }
            if (text.Length > 0)
            {
                Composition composition;
                string sequence;
                int error;
                if (!TryRead(found ?? FormulaDomain.Molecule, text, out composition, out sequence, out error))
                {
                    return false;
                }
            }
            formula = text;
            domain = found;
            return true;
        }

        /// <summary>
        /// The prefix name shown for a domain.
        /// </summary>
        internal static string GetName(FormulaDomain domain)
        {
            switch (domain)
            {
                case FormulaDomain.Peptide:
                    return "Peptide";
                case FormulaDomain.AminoAcid:
                    return "Amino acid";
                default:
                    return "Chemical formula";
            }
        }

        /// <summary>
        /// Reads the formula text of a domain. Peptides and amino acids also give their upper-case sequence.
        /// </summary>
        internal static bool TryRead(FormulaDomain domain, string text, out Composition composition, out string sequence, out int errorPosition)
        {
            sequence = null;
            switch (domain)
            {
                case FormulaDomain.Peptide:
                    return AminoAcids.TryParse(text, out composition, out sequence, out errorPosition);
                case FormulaDomain.AminoAcid:
                    if (AminoAcids.TryParse(text, out composition, out sequence, out errorPosition) && sequence.Length != 1)
                    {
                        // a free amino acid is a single code
                        composition = null;
                        sequence = null;
                        errorPosition = 1;
                        return false;
                    }
                    return composition != null;
                default:
                    return Composition.TryParseMolecule(text, out composition, out errorPosition);
            }
        }

        /// <summary>
        /// Matches a prefix name, shown or enum name, without regard to case or blanks.
        /// </summary>
        private static bool TryGetDomain(string name, out FormulaDomain domain)
        {
            string key = name.Replace(" ", "");
            foreach (FormulaDomain candidate in Enum.GetValues(typeof(FormulaDomain)))
            {
                if (string.Equals(key, candidate.ToString(), StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(key, GetName(candidate).Replace(" ", ""), StringComparison.OrdinalIgnoreCase))
                {
                    domain = candidate;
                    return true;
                }
            }
            domain = FormulaDomain.Molecule;
            return false;
        }
    }
}
