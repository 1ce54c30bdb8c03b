// Stand-in for Brimerel.MassCalculator: element counts with monoisotopic masses, and the readers of formula and species texts.
namespace Brimerel.MassCalculator
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Counts of elements (negative counts allowed, for losses) and their monoisotopic mass.
    /// </summary>
    internal class Composition
    {
        /// <summary>
        /// Mass of the electron in u.
        /// </summary>
        internal const double ElectronMass = 0.000548579909;

        /// <summary>
        /// Monoisotopic masses (most abundant isotope) of the elements that formulas may hold; D is deuterium.
        /// </summary>
        private static readonly Dictionary<string, double> g_masses = new Dictionary<string, double>
        {
            { "H", 1.00782503207 }, { "D", 2.01410177785 }, { "He", 4.00260325415 }, { "Li", 7.01600455 },
            { "B", 11.0093054 }, { "C", 12.0 }, { "N", 14.0030740048 }, { "O", 15.99491461956 },
            { "F", 18.99840322 }, { "Na", 22.9897692809 }, { "Mg", 23.985041700 }, { "Al", 26.98153863 },
            { "Si", 27.9769265325 }, { "P", 30.97376163 }, { "S", 31.97207100 }, { "Cl", 34.96885268 },
            { "Ar", 39.9623831225 }, { "K", 38.96370668 }, { "Ca", 39.96259098 }, { "Cr", 51.9405075 },
            { "Mn", 54.9380451 }, { "Fe", 55.9349375 }, { "Co", 58.9331950 }, { "Ni", 57.9353429 },
            { "Cu", 62.9295975 }, { "Zn", 63.9291422 }, { "Se", 79.9165213 }, { "Br", 78.9183371 },
            { "Rb", 84.911789738 }, { "Sr", 87.9056121 }, { "Mo", 97.9054082 }, { "Ag", 106.905097 },
            { "Sn", 119.9021947 }, { "I", 126.904473 }, { "Cs", 132.905451933 }, { "Ba", 137.9052472 },
            { "Pt", 194.9647911 }, { "Au", 196.9665687 }, { "Hg", 201.970643 }
        };

        private readonly Dictionary<string, int> m_counts = new Dictionary<string, int>();

        /// <summary>
        /// Adds count atoms of element.
        /// </summary>
        internal void Add(string element, int count)
        {
            int old;
            m_counts.TryGetValue(element, out old);
            m_counts[element] = old + count;
        }

        /// <summary>
        /// Adds factor times the other composition.
        /// </summary>
        internal void Add(Composition other, int factor)
        {
            foreach (var pair in other.m_counts)
            {
                Add(pair.Key, pair.Value * factor);
            }
        }

        /// <summary>
        /// True when no element has a count other than zero.
        /// </summary>
        internal bool IsEmpty
        {
            get { return m_counts.Values.All(c => c == 0); }
        }

        /// <summary>
        /// Monoisotopic mass of the composition.
        /// </summary>
        internal double Mass
        {
            get { return m_counts.Sum(pair => g_masses[pair.Key] * pair.Value); }
        }

        /// <summary>
        /// The formula in Hill order (C, H, then alphabetical; alphabetical without carbon), counts of one left out.
        /// </summary>
        internal string ToString(CultureInfo culture)
        {
            var order = m_counts.Keys.Where(k => m_counts[k] != 0).OrderBy(k => k, StringComparer.Ordinal).ToList();
            if (order.Contains("C"))
            {
                order.Remove("C");
                bool hydrogen = order.Remove("H");
                if (hydrogen)
                {
                    order.Insert(0, "H");
                }
                order.Insert(0, "C");
            }
            var text = new StringBuilder();
            foreach (var element in order)
            {
                text.Append(element);
                if (m_counts[element] != 1)
                {
                    text.Append(m_counts[element].ToString(culture));
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// Reads a chemical formula: element symbols with optional counts and parenthesised groups with counts,
        /// e.g. "C6H12O6" or "(CH3)2CO"; blanks are ignored. On failure, errorPosition is the index of the first bad character.
        /// </summary>
        internal static bool TryParseMolecule(string text, out Composition composition, out int errorPosition)
        {
            int position = 0;
            composition = ReadGroup(text, ref position, false);
            if (composition == null || position < text.Length || composition.IsEmpty)
            {
                errorPosition = Math.Min(position, text.Length);
                composition = null;
                return false;
            }
            errorPosition = -1;
            return true;
        }

        /// <summary>
        /// Reads items up to the end of the text, or up to the closing parenthesis of a group.
        /// </summary>
        private static Composition ReadGroup(string text, ref int position, bool inner)
        {
            var result = new Composition();
            while (true)
            {
                SkipBlanks(text, ref position);
                if (position >= text.Length)
                {
                    return inner ? null : result;
                }
                char c = text[position];
                if (c == ')')
                {
                    return inner ? result : null;
                }
                if (c == '(')
                {
                    ++position;
                    var group = ReadGroup(text, ref position, true);
                    if (group == null)
                    {
                        return null;
                    }
                    ++position;
                    int count = ReadCount(text, ref position);
                    if (count < 0)
                    {
                        return null;
                    }
                    result.Add(group, count);
                }
                else if (char.IsUpper(c))
                {
                    int start = position++;
                    while (position < text.Length && char.IsLower(text[position]))
                    {
                        ++position;
                    }
                    string symbol = text.Substring(start, position - start);
                    if (!g_masses.ContainsKey(symbol))
                    {
                        position = start;
                        return null;
                    }
                    int count = ReadCount(text, ref position);
                    if (count < 0)
                    {
                        return null;
                    }
                    result.Add(symbol, count);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Reads the digits after an item; one when there are none, -1 when the number is too large.
        /// </summary>
        internal static int ReadCount(string text, ref int position)
        {
            int start = position;
            while (position < text.Length && text[position] >= '0' && text[position] <= '9')
            {
                ++position;
            }
            int count;
            if (position == start)
            {
                return 1;
            }
            return int.TryParse(text.Substring(start, position - start), NumberStyles.None, CultureInfo.InvariantCulture, out count) ? count : -1;
        }

        private static void SkipBlanks(string text, ref int position)
        {
            while (position < text.Length && char.IsWhiteSpace(text[position]))
            {
                ++position;
            }
        }
    }
}
