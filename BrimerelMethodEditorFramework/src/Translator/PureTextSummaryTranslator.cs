/*
 * Renders the laid-out summary as plain text: each line's cell chain is concatenated and ended
 * with a newline, and underlined cells are upper-cased with the Culture property as the only
 * visible trace of their format.
 */
using System;
using System.Text;

namespace Brimerel.MethodEditor.Framework.Translator
{
	internal class PureTextSummaryTranslator : TextSummaryTranslator
	{
		public void Layout(out string dumpString, int charactersPerLine)
		{
            var lines = this.Layout(charactersPerLine);
            StringBuilder s = new StringBuilder((lines.Count + 1) * charactersPerLine);
			foreach (TextSummaryTranslator.Cell line in lines)
			{
				for (TextSummaryTranslator.Cell textAndAttributes = line; textAndAttributes != null; textAndAttributes = textAndAttributes.Next)
				{
					s.Append(textAndAttributes.Content);
				}
				s.AppendLine();
			}
			dumpString = s.ToString();
		}

		protected override void PrepareContentChunk(TextSummaryTranslator.Cell cell)
		{
            // The flag test also matches combinations such as Bold | Underlined, while bold or
            // italic alone leave the text unchanged.
            if ((cell.Format & TextSummaryTranslator.Format.Underlined) != TextSummaryTranslator.Format.Normal)
			{
				cell.Content = cell.Content.ToUpper(Culture);
			}
		}
	}
}
