/*
 * Produces an RTF document from the laid-out summary. PrepareContentChunk rewrites each cell's
 * content in place as RTF, escaping backslashes, braces and characters above U+00FF and wrapping
 * formatted text in a group that switches on bold, italic or underline. Layout then writes a
 * one-font header, joins each line's cells, ends every line with \par and closes the document
 * group. A StringBuilder field is cleared and reused for every chunk.
 */
using System.Globalization;
using System.Text;


namespace Brimerel.MethodEditor.Framework.Translator
{
	internal class RtfTextSummaryTranslator : TextSummaryTranslator
	{
		/// <summary>
		/// Scratch buffer for PrepareContentChunk; its text is copied out with ToString before the
		/// next chunk clears it.
		/// </summary>
		private StringBuilder m_stringBuilder = new StringBuilder(256);

		public void Layout(out string rtfString, int charactersPerLine, string fontname, float pointSize)
		{
			var lines = Layout(charactersPerLine);
            var s = new StringBuilder((lines.Count + 1) * charactersPerLine);
            // Header with a single font, f0, named by fontname, followed by the paragraph defaults
            // that all cells are written under.
            s.Append(@"{\rtf1\ansi\ansicpg1252\deff0\deflang1033{\fonttbl{\f0\fnil\fcharset0 ");
            s.Append(fontname);
            s.Append(@";}}");
            s.Append(@"\viewkind4\uc1\pard\f0\b0\i0\ul0\fs");
			// \fs is measured in half-points, so pointSize 10.5 is written as \fs21 and 12 as
			// \fs24.
			s.AppendFormat(CultureInfo.InvariantCulture, @"{0:F0}", pointSize * 2);

			foreach (var line in lines)
			{
				string cellContent = line.Content ?? "";
				// The preceding control word (\fsNN or \par) needs a space before plain text;
				// content opening with a backslash or brace starts its own control word or group
				// and needs none.
				if(cellContent.Length > 0 && cellContent[0] != '\\' && cellContent[0] != '{')
				{
                    s.Append(' ');
				}

				for(var textAndAttributes = line; textAndAttributes != null; textAndAttributes = textAndAttributes.Next)
				{
                    s.Append(textAndAttributes.Content);
				}

                s.Append(@"\par");
			}
            s.Append('}');
			rtfString = s.ToString();
		}

		/// <summary>
		/// Copies source into target with RTF escaping and reports whether any character was
		/// changed, so the unformatted case can keep the original string untouched.
		/// </summary>
		private bool AddRtfEscapes(StringBuilder target, string source)
		{
			bool atLeastOneEscape = false;

			foreach (char c in source)
			{
				// Check if this character needs to be escaped
				switch (c)
				{
					case '\\':
					case '{':
					case '}':
						target.Append('\\');
						target.Append(c);
						atLeastOneEscape = true;
						continue;
				}

				// Check if the unicode notation needs to be applied.  If not, just copy the character to the
				// StringBuilder.  Otherwise, perform conversion and copying.
                short unicodeValue = (short)c;
				if(unicodeValue >= 0 && unicodeValue < 256)
				{
					target.Append(c);
				}
				else
				{
					target.Append("{\\u");
					target.Append(unicodeValue.ToString(CultureInfo.InvariantCulture));
					target.Append(" }");
					atLeastOneEscape = true;
				}
			}

			return atLeastOneEscape;
		}

		/// <summary>
		/// Each exact combination of the three flags gets its own group; any value with other bits
		/// set, such as NEXT, falls to the default branch and is only escaped.
		/// </summary>
		protected override void PrepareContentChunk(TextSummaryTranslator.Cell cell)
		{
			m_stringBuilder.Length = 0;
			
			switch (cell.Format)
			{
				case TextSummaryTranslator.Format.Bold:
					m_stringBuilder.Append(@"{\b ");
					AddRtfEscapes(m_stringBuilder, cell.Content);
					m_stringBuilder.Append("}");
					cell.Content = m_stringBuilder.ToString();
					break;
				case TextSummaryTranslator.Format.Italic:
					m_stringBuilder.Append(@"{\i ");
					AddRtfEscapes(m_stringBuilder, cell.Content);
					m_stringBuilder.Append("}");
					cell.Content = m_stringBuilder.ToString();
					break;
				case TextSummaryTranslator.Format.Underlined:
					m_stringBuilder.Append(@"{\ul ");
					AddRtfEscapes(m_stringBuilder, cell.Content);
					m_stringBuilder.Append("}");
					cell.Content = m_stringBuilder.ToString();
					break;
				case TextSummaryTranslator.Format.Bold | TextSummaryTranslator.Format.Italic:
					m_stringBuilder.Append(@"{\b\i ");
					AddRtfEscapes(m_stringBuilder, cell.Content);
					m_stringBuilder.Append("}");
					cell.Content = m_stringBuilder.ToString();
					break;
				case TextSummaryTranslator.Format.Bold | TextSummaryTranslator.Format.Underlined:
					m_stringBuilder.Append(@"{\b\ul ");
					AddRtfEscapes(m_stringBuilder, cell.Content);
					m_stringBuilder.Append("}");
					cell.Content = m_stringBuilder.ToString();
					break;
				case TextSummaryTranslator.Format.Italic | TextSummaryTranslator.Format.Underlined:
					m_stringBuilder.Append(@"{\i\ul ");
					AddRtfEscapes(m_stringBuilder, cell.Content);
					m_stringBuilder.Append("}");
					cell.Content = m_stringBuilder.ToString();
					break;
				case TextSummaryTranslator.Format.Bold | TextSummaryTranslator.Format.Italic | TextSummaryTranslator.Format.Underlined:
					m_stringBuilder.Append(@"{\b\i\ul ");
					AddRtfEscapes(m_stringBuilder, cell.Content);
					m_stringBuilder.Append("}");
					cell.Content = m_stringBuilder.ToString();
					break;
				// Unformatted text gets no group, and its content is replaced only when an escape
				// was actually added.
				default:
					if (AddRtfEscapes(m_stringBuilder, cell.Content))
					{
						cell.Content = m_stringBuilder.ToString();
					}

					break;
			}
		}
	}
}
