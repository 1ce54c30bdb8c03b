// TextUtils: text helpers for XML output: masking of the markup characters and the encoding named by an XML declaration.
using System.Text;
using System.Text.RegularExpressions;

namespace Brimerel.MethodEditor.Framework.Editor.Helper
{
    /// <summary>
    /// Text helpers for XML and HTML output.
    /// </summary>
    internal static class TextUtils
    {
        /// <summary>
        /// The XML declaration at the start of a text, up to the quote that opens its encoding.
        /// </summary>
        private static readonly Regex m_declarationEncoding = new Regex("^(\uFEFF?\\s*<\\?xml[^>]*?\\sencoding\\s*=\\s*)(['\"])[^'\"]*\\2");

        /// <summary>
        /// Appends text with the characters that markup and double-quoted attribute values reserve
        /// (&amp;, &lt;, &gt; and &quot;) written as entities; null appends nothing.
        /// </summary>
        internal static void MaskXml(StringBuilder sb, string text)
        {
            if (text == null)
            {
                return;
            }
            foreach (char c in text)
            {
                switch (c)
                {
                    case '&':
                        sb.Append("&amp;");
                        break;
                    case '<':
                        sb.Append("&lt;");
                        break;
                    case '>':
                        sb.Append("&gt;");
                        break;
                    case '"':
                        sb.Append("&quot;");
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
        }

        /// <summary>
        /// Makes the XML declaration of a decoded text name the encoding it was decoded with, e.g.
        /// encoding="utf-8" becomes encoding="utf-16". A text without a declaration or without an
        /// encoding in it is returned unchanged.
        /// </summary>
        internal static string Recode(string text, string encodingName)
        {
            Match match = m_declarationEncoding.Match(text);
            if (!match.Success)
            {
                return text;
            }
            string quote = match.Groups[2].Value;
            return match.Groups[1].Value + quote + encodingName + quote + text.Substring(match.Length);
        }
    }
}
