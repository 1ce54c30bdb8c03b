// Stand-in for the instrument software's stored settings (Brimerel.Prometheus.Data): reads the plain "key = value"
// files that hold an instrument's configuration and a tune file's data.
//
// File format (UTF-8 text): one "key = value" entry per line; '#' starts a comment that runs to the end of the line;
// blank lines are skipped. Keys are case-sensitive and appear at most once. Numbers use a dot as decimal separator,
// flags are "true" or "false", kinds are written by their names (e.g. "Exactive").
namespace Brimerel.Prometheus.Data
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;

    /// <summary>
    /// The entries of one settings file.
    /// </summary>
    internal class SettingsFile
    {
        private readonly Dictionary<string, string> m_values = new Dictionary<string, string>();
        private readonly string m_path;

        /// <summary>
        /// Reads the file at path; a line that is not "key = value" or repeats a key throws a FormatException.
        /// </summary>
        public SettingsFile(string path)
        {
            m_path = path;
            string[] lines = File.ReadAllLines(path);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                int comment = line.IndexOf('#');
                if (comment >= 0)
                {
                    line = line.Substring(0, comment);
                }
                if (line.Trim().Length == 0)
                {
                    continue;
                }

                int equals = line.IndexOf('=');
                string key = equals < 0 ? "" : line.Substring(0, equals).Trim();
                if (key.Length == 0)
                {
                    throw new FormatException(string.Format("{0}, line {1}: \"key = value\" expected.", path, i + 1));
                }
                if (m_values.ContainsKey(key))
                {
                    throw new FormatException(string.Format("{0}, line {1}: \"{2}\" is set twice.", path, i + 1, key));
                }
                m_values.Add(key, line.Substring(equals + 1).Trim());
            }
        }

        /// <summary>
        /// Whether the file sets key.
        /// </summary>
        public bool Contains(string key)
        {
            return m_values.ContainsKey(key);
        }

        /// <summary>
        /// The flag set for key.
        /// </summary>
        public bool GetBool(string key)
        {
            return Get(key, bool.Parse);
        }

        /// <summary>
        /// The number set for key.
        /// </summary>
        public decimal GetDecimal(string key)
        {
            return Get(key, s => decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The member of enumeration T named for key.
        /// </summary>
        public T GetEnum<T>(string key) where T : struct
        {
            return Get(key, s =>
            {
                T value;
                if (!Enum.TryParse(s, out value) || !Enum.IsDefined(typeof(T), value))
                {
                    throw new FormatException("one of " + string.Join(", ", Enum.GetNames(typeof(T))) + " expected.");
                }
                return value;
            });
        }

        /// <summary>
        /// The value set for key, converted by parse; a missing key or a value that doesn't convert throws a
        /// FormatException that names the file and the key.
        /// </summary>
        private T Get<T>(string key, Func<string, T> parse)
        {
            string text;
            if (!m_values.TryGetValue(key, out text))
            {
                throw new FormatException(string.Format("{0}: \"{1}\" is not set.", m_path, key));
            }
            try
            {
                return parse(text);
            }
            catch (FormatException e)
            {
                throw new FormatException(string.Format("{0}: \"{1} = {2}\": {3}", m_path, key, text, e.Message));
            }
        }
    }
}
