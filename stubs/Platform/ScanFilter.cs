// Stand-in for the maker's raw-file reader (Brimerel.MethodEditor.Framework.Platform): a scan filter, read from and written to its text.
namespace Brimerel.MethodEditor.Framework.Platform
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// A scan filter such as "FTMS + p ESI Full ms [150.00-2000.00]" or "FTMS + c ESI Full ms2 500.25@hcd35.00 [100.00-1000.00]".
    /// Its parts, each optional but in this order, separated by blanks and read without regard to case:
    /// analyzer (FTMS, ITMS, TQMS, SQMS, TOFMS), polarity (+, -), data type (p profile, c centroid),
    /// ion source (ESI, NSI, APCI, APPI, EI, CI, MALDI), scan mode (Full, SIM, SRM), order (ms, ms2 ... ms10),
    /// the precursors of an msN scan (up to N-1 of mass[@activation energy], e.g. 500.25@hcd35.00), and the
    /// mass ranges in brackets ([150-2000] or [100-200, 300-400]). At least one part is required.
    /// A filter matches a scan's filter when every part it has is the scan's too; masses count to two decimals.
    /// </summary>
    public class ScanFilter
    {
        private static readonly string[] g_analyzers = { "FTMS", "ITMS", "TQMS", "SQMS", "TOFMS" };
        private static readonly string[] g_sources = { "ESI", "NSI", "APCI", "APPI", "EI", "CI", "MALDI" };
        private static readonly string[] g_modes = { "Full", "SIM", "SRM" };
        private static readonly Regex g_order = new Regex(@"^ms(\d*)$", RegexOptions.IgnoreCase);
        private static readonly Regex g_precursor = new Regex(@"^(\d+(?:\.\d+)?)(?:@([a-z]+)(\d+(?:\.\d+)?))?$", RegexOptions.IgnoreCase);
        private static readonly Regex g_range = new Regex(@"^\s*(\d+(?:\.\d+)?)\s*-\s*(\d+(?:\.\d+)?)\s*$");

        private string m_analyzer;
        private string m_polarity;
        private string m_dataType;
        private string m_source;
        private string m_mode;
        private int m_order;
        private readonly List<Precursor> m_precursors = new List<Precursor>();
        private readonly List<Range> m_ranges = new List<Range>();

        private ScanFilter()
        {
        }

        /// <summary>
        /// A precursor of an msN scan: its m/z and, when given, the activation type and energy.
        /// </summary>
        private class Precursor
        {
            internal double Mass;
            internal string Activation;
            internal double Energy;
        }

        /// <summary>
        /// Reads a filter text; throws a FormatException when it is not a valid filter.
        /// </summary>
        public static ScanFilter FromString(string filter)
        {
            ScanFilter result = Parse(filter);
            if (result == null)
            {
                throw new FormatException("Invalid scan filter: \"" + filter + "\"");
            }
            return result;
        }

        /// <summary>
        /// Whether the text is a valid filter.
        /// </summary>
        public static bool ValidateFilterString(string filter)
        {
            return Parse(filter) != null;
        }

        /// <summary>
        /// The precursor m/z of an msN scan (the last one given), or null.
        /// </summary>
        internal double? PrecursorMass
        {
            get { return m_precursors.Count == 0 ? (double?)null : m_precursors[m_precursors.Count - 1].Mass; }
        }

        /// <summary>
        /// The mass ranges of the filter.
        /// </summary>
        internal IList<Range> MassRanges
        {
            get { return m_ranges; }
        }

        /// <summary>
        /// Whether a scan with the given filter passes this filter: every part that this filter has, the scan's has too.
        /// </summary>
        internal bool Matches(ScanFilter scan)
        {
            if ((m_analyzer != null && m_analyzer != scan.m_analyzer) ||
                (m_polarity != null && m_polarity != scan.m_polarity) ||
                (m_dataType != null && m_dataType != scan.m_dataType) ||
                (m_source != null && m_source != scan.m_source) ||
                (m_mode != null && m_mode != scan.m_mode) ||
                (m_order != 0 && m_order != scan.m_order))
            {
                return false;
            }
            if (m_precursors.Count > 0)
            {
                if (m_precursors.Count != scan.m_precursors.Count)
                {
                    return false;
                }
                for (int i = 0; i < m_precursors.Count; ++i)
                {
                    Precursor mine = m_precursors[i], theirs = scan.m_precursors[i];
                    if (Round(mine.Mass) != Round(theirs.Mass) ||
                        (mine.Activation != null && (mine.Activation != theirs.Activation || Round(mine.Energy) != Round(theirs.Energy))))
                    {
                        return false;
                    }
                }
            }
            if (m_ranges.Count > 0)
            {
                if (m_ranges.Count != scan.m_ranges.Count)
                {
                    return false;
                }
                for (int i = 0; i < m_ranges.Count; ++i)
                {
                    if (Round(m_ranges[i].Low) != Round(scan.m_ranges[i].Low) || Round(m_ranges[i].High) != Round(scan.m_ranges[i].High))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The filter in its normal form: parts in order and spelling as documented above, masses with two decimals.
        /// </summary>
        public override string ToString()
        {
            var parts = new List<string> { m_analyzer, m_polarity, m_dataType, m_source, m_mode };
            if (m_order == 1)
            {
                parts.Add("ms");
            }
            else if (m_order > 1)
            {
                parts.Add("ms" + m_order.ToString(CultureInfo.InvariantCulture));
            }
            foreach (var precursor in m_precursors)
            {
                parts.Add(Format(precursor.Mass) + (precursor.Activation == null ? "" : "@" + precursor.Activation + Format(precursor.Energy)));
            }
            if (m_ranges.Count > 0)
            {
                parts.Add("[" + string.Join(", ", m_ranges.Select(r => Format(r.Low) + "-" + Format(r.High))) + "]");
            }
            return string.Join(" ", parts.Where(p => p != null));
        }

        /// <summary>
        /// Reads a filter text; null when it is not valid.
        /// </summary>
        private static ScanFilter Parse(string text)
        {
            if (text == null)
            {
                return null;
            }
            var filter = new ScanFilter();
            text = text.Trim();

            // the mass ranges close the text
            int open = text.IndexOf('[');
            if (open >= 0)
            {
                if (!text.EndsWith("]") || text.IndexOf('[', open + 1) >= 0)
                {
                    return null;
                }
                foreach (string item in text.Substring(open + 1, text.Length - open - 2).Split(','))
                {
                    Match range = g_range.Match(item);
                    if (!range.Success)
                    {
                        return null;
                    }
                    double low = double.Parse(range.Groups[1].Value, CultureInfo.InvariantCulture);
                    double high = double.Parse(range.Groups[2].Value, CultureInfo.InvariantCulture);
                    if (high < low)
                    {
                        return null;
                    }
                    filter.m_ranges.Add(new Range(low, high));
                }
                text = text.Substring(0, open);
            }

            // the other parts, each after the ones before it
            string[] tokens = text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            int stage = 0;
            foreach (string token in tokens)
            {
                int next = filter.ReadToken(token, stage);
                if (next < 0)
                {
                    return null;
                }
                stage = next;
            }
            if (tokens.Length == 0 && filter.m_ranges.Count == 0)
            {
                return null;
            }
            return filter;
        }

        /// <summary>
        /// Reads one part that may come at stage or later; returns the stage after it, or -1.
        /// </summary>
        private int ReadToken(string token, int stage)
        {
            string found;
            if (stage <= 0 && (found = Find(g_analyzers, token)) != null)
            {
                m_analyzer = found;
                return 1;
            }
            if (stage <= 1 && (token == "+" || token == "-"))
            {
                m_polarity = token;
                return 2;
            }
            if (stage <= 2 && (token == "p" || token == "c" || token == "P" || token == "C"))
            {
                m_dataType = token.ToLowerInvariant();
                return 3;
            }
            if (stage <= 3 && (found = Find(g_sources, token)) != null)
            {
                m_source = found;
                return 4;
            }
            if (stage <= 4 && (found = Find(g_modes, token)) != null)
            {
                m_mode = found;
                return 5;
            }
            Match order = g_order.Match(token);
            if (stage <= 5 && order.Success)
            {
                int value = order.Groups[1].Value.Length == 0 ? 1 : int.Parse(order.Groups[1].Value, CultureInfo.InvariantCulture);
                if (value < 1 || value > 10)
                {
                    return -1;
                }
                m_order = value;
                return 6;
            }
            Match precursor = g_precursor.Match(token);
            if (stage == 6 && precursor.Success && m_precursors.Count < m_order - 1)
            {
                m_precursors.Add(new Precursor
                {
                    Mass = double.Parse(precursor.Groups[1].Value, CultureInfo.InvariantCulture),
                    Activation = precursor.Groups[2].Success ? precursor.Groups[2].Value.ToLowerInvariant() : null,
                    Energy = precursor.Groups[3].Success ? double.Parse(precursor.Groups[3].Value, CultureInfo.InvariantCulture) : 0
                });
                return 6;
            }
            return -1;
        }

        private static string Find(string[] names, string token)
        {
            return names.FirstOrDefault(n => string.Equals(n, token, StringComparison.OrdinalIgnoreCase));
        }

        private static double Round(double mass)
        {
            return Math.Round(mass, 2);
        }

        private static string Format(double mass)
        {
            return mass.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
