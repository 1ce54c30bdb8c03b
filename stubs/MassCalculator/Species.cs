// Stand-in for Brimerel.MassCalculator: a species (adduct) text such as "+H", "+NH4" or "-H", read and normalized.
namespace Brimerel.MassCalculator
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// What one charge adds to or takes from the neutral molecule: signed terms of formulas, e.g. "+Na" or "-H2O+H".
    /// For charge z the change is applied z times, so "+H" with charge 2 gives [M+2H]2+.
    /// </summary>
    internal class Species
    {
        private readonly List<KeyValuePair<Composition, int>> m_terms;
        private readonly List<string> m_spellings;

        private Species(List<KeyValuePair<Composition, int>> terms, List<string> spellings)
        {
            m_terms = terms;
            m_spellings = spellings;
        }

        /// <summary>
        /// Reads a species. Accepted forms are "+H", "H" (a plus is assumed), "M+H", "[M+H]+" and chains
        /// such as "-H2O+H"; terms of equal composition are merged, and each keeps its first spelling
        /// ("NH4" stays "NH4"). Null when the text is empty or does not parse.
        /// </summary>
        internal static Species Parse(string text)
        {
            text = (text ?? "").Trim();
            if (text.StartsWith("["))
            {
                int close = text.IndexOf(']');
                if (close < 0)
                {
                    return null;
                }
                // what follows the bracket is the charge annotation, which the charge field gives
                text = text.Substring(1, close - 1).Trim();
            }
            if (text.Length > 1 && text[0] == 'M' && (text[1] == '+' || text[1] == '-'))
            {
                text = text.Substring(1);
            }
            if (text.Length == 0)
            {
                return null;
            }
            if (text[0] != '+' && text[0] != '-')
            {
                text = "+" + text;
            }

            var terms = new List<KeyValuePair<Composition, int>>();
            var keys = new List<string>();
            var spellings = new List<string>();
            int position = 0;
            while (position < text.Length)
            {
                int sign = text[position] == '-' ? -1 : 1;
                ++position;
                int count = Composition.ReadCount(text, ref position);
                int end = text.IndexOfAny(new[] { '+', '-' }, position);
                if (end < 0)
                {
                    end = text.Length;
                }
                Composition part;
                int error;
                string spelling = text.Substring(position, end - position).Replace(" ", "");
                if (count <= 0 || !Composition.TryParseMolecule(spelling, out part, out error))
                {
                    return null;
                }
                position = end;

                string key = part.ToString(CultureInfo.InvariantCulture);
                int index = keys.IndexOf(key);
                if (index < 0)
                {
                    keys.Add(key);
                    spellings.Add(spelling);
                    terms.Add(new KeyValuePair<Composition, int>(part, sign * count));
                }
                else
                {
                    terms[index] = new KeyValuePair<Composition, int>(part, terms[index].Value + sign * count);
                }
            }
            for (int i = terms.Count - 1; i >= 0; --i)
            {
                if (terms[i].Value == 0)
                {
                    terms.RemoveAt(i);
                    spellings.RemoveAt(i);
                }
            }
            return terms.Count == 0 ? null : new Species(terms, spellings);
        }

        /// <summary>
        /// The mass that one charge of the given polarity adds: the terms' mass less one electron
        /// for a positive ion, plus one electron for a negative ion.
        /// </summary>
        internal double MassPerCharge(Polarity polarity)
        {
            double mass = m_terms.Sum(t => t.Key.Mass * t.Value);
            return polarity == Polarity.Positive ? mass - Composition.ElectronMass : mass + Composition.ElectronMass;
        }

        /// <summary>
        /// The normalized text, e.g. "+H", "+NH4", "-H2O+H", "+2Na".
        /// </summary>
        internal string ToString(CultureInfo culture)
        {
            var text = new StringBuilder();
            for (int i = 0; i < m_terms.Count; ++i)
            {
                int count = m_terms[i].Value;
                text.Append(count < 0 ? '-' : '+');
                if (count != 1 && count != -1)
                {
                    text.Append((count < 0 ? -count : count).ToString(culture));
                }
                text.Append(m_spellings[i]);
            }
            return text.ToString();
        }
    }
}
