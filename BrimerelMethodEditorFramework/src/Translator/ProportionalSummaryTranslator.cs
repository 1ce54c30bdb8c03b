/*
 * Lays out a summary as a fresh empty cell list each time, whatever charactersPerLine is given.
 */
using System.Collections.Generic;

namespace Brimerel.MethodEditor.Framework.Translator
{
    internal class ProportionalSummaryTranslator : SummaryTranslator
    {
        protected List<Cell> Layout(int charactersPerLine)
        {
            return new List<Cell>();
        }
    }
}
