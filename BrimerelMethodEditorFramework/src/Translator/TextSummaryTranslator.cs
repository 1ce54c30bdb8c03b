/*
 * Wraps a chain of formatted cells, tables included, into a list of output lines of a target width
 * in character columns. The protected Layout entry first raises the width to what the unbreakable
 * content needs, then walks the cell chain. Plain text goes through AddContentRest, which scores
 * break points from per-character RichChar weights and cuts lines with AddContentChunk. Tables get
 * column widths from DistributeColumnsSizes, and each row's cells are laid out separately and
 * stitched side by side. The used count, lineStartCell and lineEndCell carry a partly filled line
 * from cell to cell until Flush pads or trims it by alignment, after which all three restart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Brimerel.MethodEditor.Framework.Translator
{
    internal abstract class TextSummaryTranslator : SummaryTranslator
    {
        #region rich character

        /// <summary>
        /// Per-character layout attributes derived from the Unicode category. BreakWeightBefore and
        /// BreakWeightAfter score how good a line break is on that side, from 0 for none to 3.
        /// ImmediateRemove marks characters discarded before layout.
        /// </summary>
        protected class RichChar
        {
            #region fields

            public char Char;
            public System.Globalization.UnicodeCategory Category;
            public int BreakWeightBefore;
            public int BreakWeightAfter;
            /// <summary>
            /// 1 for ordinary characters and 0 for newlines, combining marks and modifier letters;
            /// AddContentChunk sums it into the columns a line uses.
            /// </summary>
            public int UsedCounts;
            public bool RemovableOnBreak;
            public bool ImmediateRemove;
            public bool NewLine;

            #endregion

            #region misc

            public override string ToString()
            {
                StringBuilder buffer = new StringBuilder();
                if (Category == System.Globalization.UnicodeCategory.Control)
                {
                    buffer.AppendFormat(@"\u{0:X4}", (int)Char);
                }
                else
                {
                    buffer.Append(Char);
                }

                buffer.AppendFormat("{{Cat={0}, BrkWght={1},{2}, UsedCnt={3}, RmveOnBrk={4}, ImmedRmve={5}, NL={6}}}", Category, BreakWeightBefore, BreakWeightAfter, UsedCounts, RemovableOnBreak, ImmediateRemove, NewLine);
                return buffer.ToString();
            }

            #endregion

            #region constructors

            public RichChar(char c)
            {
                Char = c;
                // A no-break space is classed as a lowercase letter, so it gets no break weight
                // and is not dropped at a break, keeping the words on both sides together.
                Category = c == '\xa0' ? System.Globalization.UnicodeCategory.LowercaseLetter : char.GetUnicodeCategory(c);

                BreakWeightBefore = 0;
                BreakWeightAfter = 0;
                UsedCounts = 1;
                RemovableOnBreak = false;
                ImmediateRemove = false;
                // Of the control characters only '\n' counts as a newline here; in the Control
                // case below this keeps it, while every other control character, such as '\r' or a
                // tab, is marked for immediate removal.
                NewLine = (c == '\n');

                switch (Category)
                {
                    case System.Globalization.UnicodeCategory.LineSeparator:
                    case System.Globalization.UnicodeCategory.ParagraphSeparator:
                        NewLine = true;
                        break;
                    case System.Globalization.UnicodeCategory.ClosePunctuation:
                    case System.Globalization.UnicodeCategory.FinalQuotePunctuation:
                        // A line may break after a closing bracket or quote, but not before it.
                        BreakWeightAfter = 2;
                        break;
                    case System.Globalization.UnicodeCategory.OpenPunctuation:
                    case System.Globalization.UnicodeCategory.InitialQuotePunctuation:
                        // An opening bracket or quote invites a break before it, so it stays with
                        // the text it opens.
                        BreakWeightBefore = 2;
                        break;
                    case System.Globalization.UnicodeCategory.SpaceSeparator:
                    case System.Globalization.UnicodeCategory.Format:
                        // Spaces and format characters are the strongest break points on both
                        // sides and are dropped when a line breaks at them.
                        BreakWeightBefore = 3;
                        BreakWeightAfter = 3;
                        RemovableOnBreak = true;
                        break;
                    case System.Globalization.UnicodeCategory.Control:
                        ImmediateRemove = !NewLine;
                        break;
                    case System.Globalization.UnicodeCategory.ModifierLetter:
                    case System.Globalization.UnicodeCategory.NonSpacingMark:
                    case System.Globalization.UnicodeCategory.SpacingCombiningMark:
                        // Combining marks and modifier letters are counted as using no column of
                        // their own.
                        UsedCounts = 0;
                        break;
                }

                // Newlines, line and paragraph separators included, use no column and carry the
                // top weight before them.
                if (NewLine)
                {
                    BreakWeightBefore = 3;
                    UsedCounts = 0;
                }
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// Pairs a column index with its width factor, so flexible columns can be sorted by factor
        /// and still address their original column.
        /// </summary>
        private struct ColumnWidth
        {
            public int Index;
            public float WidthFactor;
        }

        /// <summary>
        /// Subclass hook that AddContentChunk calls on every new chunk cell, once its content and
        /// format are set and it is linked into the line.
        /// </summary>
        protected abstract void PrepareContentChunk(Cell cell);

        /// <summary>
        /// Returns the laid-out lines for MasterCell, or an empty list when it is null. The
        /// requested width is raised to the widest unbreakable text: for fixed content "ab\ncde"
        /// the open last line gives 3 and the completed line gives 2, so a request of 2 becomes 3.
        /// </summary>
        protected List<Cell> Layout(int charactersPerLine)
        {
            List<Cell> lines = new List<Cell>();

            // The passes below overwrite Width and WidthSpecifier of every cell they visit, so
            // they run on the result of Clone rather than on MasterCell.
            Cell currentCell = MasterCell == null ? null : MasterCell.Clone();
            int ccmin = 0;
            charactersPerLine = Math.Max(DetermineMinimumSize(currentCell, false, 0, ref ccmin), charactersPerLine);
            if (charactersPerLine < ccmin)
            {
                charactersPerLine = ccmin;
            }
            Layout(currentCell, lines, charactersPerLine, false);

            // Drops trailing blank lines, such as the empty line left open after a final newline.
            // A line counts as blank only if its first cell is empty and no cell follows it.
            int p = lines.Count;
            while (p > 0)
            {
                if (!lines[p - 1].IsEmpty || lines[p - 1].Next != null)
                {
                    break;
                }
                --p;
            }
            lines.RemoveRange(p, lines.Count - p);

            return lines;
        }

        /// <summary>
        /// Measures unbreakable text along a cell chain. The return value is the length of the line
        /// still open at the chain's end, and completedLinesMaximum collects the longest line
        /// already closed, so callers must combine both. Inside a table a ColumnContinuation cell
        /// ends the walk, because its space is merged into the preceding column.
        /// </summary>
        private int DetermineMinimumSize(Cell cell, bool inTable, int currentLineLength, ref int completedLinesMaximum)
        {
            if (cell == null || (inTable && cell.WidthSpecifier == WidthSpecifier.ColumnContinuation))
            {
                return 0;
            }
            else if (cell is Table)
            {
                // A table stands on its own lines, so the text before it counts as a completed
                // line and the text after it starts again at length 0.
                completedLinesMaximum = Math.Max(completedLinesMaximum, currentLineLength);
                Table table = (Table)cell;

                completedLinesMaximum = Math.Max(completedLinesMaximum, DetermineMinimumTableSize(table));

                return cell.Next == null ? 0 : DetermineMinimumSize(cell.Next, inTable, 0, ref completedLinesMaximum);
            }
            else
            {
                if (cell.WidthSpecifier == WidthSpecifier.Fixed)
                {
                    string s = cell.Content;
                    // Fixed text cannot wrap: each character adds one column to the open line and
                    // each '\n' closes it. For "abc\nd" at the chain end, 3 is recorded and 1 is
                    // returned.
                    for (int i = 0; i < s.Length; ++i)
                    {
                        if (s[i] == '\n')
                        {
                            completedLinesMaximum = Math.Max(completedLinesMaximum, currentLineLength);
                            currentLineLength = 0;
                        }
                        else
                        {
                            ++currentLineLength;
                        }
                    }

                    // The open line continues into the next cell, so fixed text split across
                    // several cells is measured as one run.
                    if (cell.Next != null)
                    {
                        currentLineLength = DetermineMinimumSize(cell.Next, inTable, currentLineLength, ref completedLinesMaximum);
                    }
                    return currentLineLength;
                }
                else
                {
                    // Wrappable text can break anywhere, so it ends the open line and needs one
                    // column itself. That single column is recorded only when nothing wider has
                    // been seen and the cell holds something other than newlines.
                    completedLinesMaximum = Math.Max(completedLinesMaximum, currentLineLength);
                    if (completedLinesMaximum < 1 && currentLineLength < 1)
                    {
                        string s = cell.Content;
                        for (int i = 0; i < s.Length; ++i)
                        {

                            if (s[i] != '\n')
                            {
                                completedLinesMaximum = 1;
                                break;
                            }
                        }
                    }

                    return cell.Next == null ? 0 : DetermineMinimumSize(cell.Next, inTable, 0, ref completedLinesMaximum);
                }
            }
        }

        /// <summary>
        /// Sums each column's widest minimum over all rows, plus one separator column between
        /// neighbours: minima of 3 and 5 give 3 + 5 + 1 = 9. Cells beyond the last column are
        /// ignored.
        /// </summary>
        private int DetermineMinimumTableSize(Table table)
        {
            int size = 0;
            int[] maxSizeInColumn = new int[table.Columns.Count];
            for (int r = 0; r < table.Rows.Count; ++r)
            {
                List<Cell> row = table.Rows[r];
                for (int c = 0; c < maxSizeInColumn.Length && c < row.Count; ++c)
                {
                    int ccmin = 0;
                    if (row[c] != null)
                    {
                        maxSizeInColumn[c] = Math.Max(maxSizeInColumn[c], DetermineMinimumSize(row[c], true, 0, ref ccmin));
                        maxSizeInColumn[c] = Math.Max(maxSizeInColumn[c], ccmin);
                    }
                }
            }
            for (int c = 0; c < maxSizeInColumn.Length; ++c)
            {
                size += maxSizeInColumn[c];
            }

            return size + (table.Columns.Count - 1);
        }

        /// <summary>
        /// Ends a line: the chunk cells linked from lineStartCell are padded to charactersPerLine
        /// by the start cell's Alignment and added to lines. used is the number of columns already
        /// taken, and a negative leftover counts as zero. A null start does nothing, and a line
        /// whose start cell is not Pixel is not added.
        /// </summary>
        protected void Flush(List<Cell> lines, int used, int charactersPerLine, Cell lineStartCell, bool fill)
        {
            if (lineStartCell == null)
            {
                return;
            }
            lineStartCell.ForceReduce();

            int leftOver = Math.Max(0, charactersPerLine - used);

            if (lineStartCell.WidthSpecifier == WidthSpecifier.Pixel)
            {
                Cell lineEndCell = lineStartCell;
                while (lineEndCell.Next != null)
                {
                    lineEndCell = lineEndCell.Next;
                }

                // With 10 columns and 7 used, leftOver is 3. Right prepends 3 spaces. Centered
                // prepends 1 and, when filling, appends 2. Left appends 3 only when filling.
                switch (lineStartCell.Alignment)
                {
                    case Alignment.Right:
                        lineStartCell.Content = new string(' ', leftOver) + lineStartCell.Content;
                        lines.Add(lineStartCell);
                        // Right-aligned lines return here, so their trailing whitespace is never
                        // trimmed.
                        return;
                    case Alignment.Centered:
                        int halfSpace = leftOver / 2;
                        lineStartCell.Content = new string(' ', halfSpace) + lineStartCell.Content;
                        if (fill)
                        {
                            lineEndCell.Content = lineEndCell.Content + new string(' ', leftOver - halfSpace);
                        }
                        break;
                    case Alignment.Left:
                        if (fill)
                        {
                            lineEndCell.Content = lineEndCell.Content + new string(' ', leftOver);
                        }
                        break;
                }

                // Without fill, trailing whitespace of the last chunk is trimmed so unpadded lines
                // carry no trailing blanks.
                if (!fill)
                {
                    StringBuilder sb = new StringBuilder(lineEndCell.Content);
                    bool changed = false;

                    while (sb.Length > 0 && char.IsWhiteSpace(sb[sb.Length - 1]))
                    {
                        changed = true;
                        --sb.Length;
                    }

                    if (changed)
                    {
                        lineEndCell.Content = sb.ToString();
                    }
                }

                lines.Add(lineStartCell);
            }
        }

        /// <summary>
        /// Moves the first count characters of chunk into a new cell that copies the format of
        /// cell, links it after lineEndCell and makes it the new lineEndCell. It returns the
        /// columns those characters use, which callers add to used. A count of 0 still creates and
        /// links an empty cell.
        /// </summary>
        protected int AddContentChunk(List<RichChar> chunk, int count, Cell cell, ref Cell lineEndCell, bool removeExtraSpace)
        {
            StringBuilder buffer = new StringBuilder(count + 1);

            // At a break, removable characters at the end of the taken part are kept out of the
            // cell and dropped, along with those leading the remainder. For "ab  cd" with count 4
            // the cell gets "ab" and chunk becomes "cd". Index 0 is never examined, so the first
            // character always stays.
            if (removeExtraSpace)
            {
                for (int j = count - 1; j > 0; --j)
                {
                    if (chunk[j].RemovableOnBreak)
                    {
                        --count;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            int usedCounts = 0;
            for (int j = 0; j < count; ++j)
            {
                buffer.Append(chunk[j].Char);
                usedCounts += chunk[j].UsedCounts;
            }

            Cell newCell = new Cell();
            cell.CopyFormatInfo(newCell);
            newCell.Content = buffer.ToString();

            if (lineEndCell != null)
            {
                lineEndCell.Next = newCell;
            }
            lineEndCell = newCell;

            PrepareContentChunk(newCell);

            chunk.RemoveRange(0, count);

            if (removeExtraSpace)
            {
                int r = 0;
                for (int j = 0; j < chunk.Count; ++j)
                {
                    if (chunk[j].RemovableOnBreak)
                    {
                        ++r;
                    }
                    else
                    {
                        break;
                    }
                }
                chunk.RemoveRange(0, r);
            }

            return usedCounts;
        }
        /// <summary>
        /// Lays out the text of one Pixel cell, continuing the partly filled line held in used,
        /// lineStartCell and lineEndCell, which earlier cells may have started. Completed lines are
        /// flushed. Text after the last break stays open in those ref parameters for the next cell
        /// or the caller's final Flush.
        /// </summary>
        protected void AddContentRest(Cell cell, List<Cell> lines, int charactersPerLine, bool fill, ref int used, ref Cell lineStartCell, ref Cell lineEndCell)
        {
            if (cell.WidthSpecifier != WidthSpecifier.Pixel)
            {
                return;
            }
            List<RichChar> chunk = new List<RichChar>(cell.Content.Length);

            string s = cell.Content;
            for (int i = 0; i < s.Length; ++i)
            {
                RichChar rc = new RichChar(s[i]);
                // Control characters other than '\n' are discarded before break weights are set,
                // so they neither take columns nor separate words.
                if (!rc.ImmediateRemove)
                {
                    chunk.Add(rc);
                }
            }

            int i1;
            for (i1 = 0; i1 < chunk.Count; ++i1)
            {
                System.Globalization.UnicodeCategory uc = chunk[i1].Category;
                if (uc == System.Globalization.UnicodeCategory.DashPunctuation)
                {
                    // A dash allows a break after it unless the character before already does, so
                    // "word-word" can split after the hyphen.
                    if (i1 > 0 && chunk[i1 - 1].BreakWeightAfter == 0)
                    {
                        chunk[i1].BreakWeightAfter = 2;
                    }
                }
                else if (uc == System.Globalization.UnicodeCategory.OtherPunctuation)
                {
                    // Other punctuation allows a weak break after it when more text follows, but
                    // not before a digit, so "3.14" or "1,000" stay whole.
                    if (i1 + 1 < chunk.Count)
                    {
                        if (!char.IsDigit(chunk[i1 + 1].Char))
                        {
                            chunk[i1].BreakWeightAfter = 1;
                        }
                    }
                }
            }

            // i1 is the position being examined and usedTest the columns taken by chunk[1..i1];
            // both restart at 0 whenever a line is flushed.
            i1 = 0;
            int usedTest = 0;

            while (chunk.Count > 0)
            {
                RichChar rcCan = chunk[i1];
                RichChar rcAfter = (i1 + 1 < chunk.Count) ? chunk[i1 + 1] : null;

                // A newline at or right after the examined position, or a line that is already
                // full, ends the current line at once.
                if (rcCan.NewLine || (rcAfter != null && rcAfter.NewLine) || used >= charactersPerLine)
                {
                    // If the examined character is the newline or the line is full, the line ends
                    // before it. If the next character is the newline, the examined character is
                    // kept on the line.
                    int charsToAdd = rcCan.NewLine || used >= charactersPerLine ? i1 : i1 + 1;
                    used += AddContentChunk(chunk, charsToAdd, cell, ref lineEndCell, false);
                    if (lineStartCell == null)
                    {
                        lineStartCell = lineEndCell;
                    }

                    Flush(lines, used, charactersPerLine, lineStartCell, fill);
                    lineStartCell = null;
                    lineEndCell = null;

                    i1 = 0;
                    used = 0;
                    usedTest = 0;

                    // The newline itself is removed after the flush. If it was the last character,
                    // an empty cell opens a new line, so text from the next cell starts on a fresh
                    // line.
                    if (chunk.Count > 0 && chunk[0].NewLine)
                    {
                        chunk.RemoveAt(0);
                        if (chunk.Count == 0)
                        {
                            AddContentChunk(chunk, 0, cell, ref lineEndCell, false);
                            lineStartCell = lineEndCell;
                        }
                    }
                }
                else
                {
                    ++i1;
                    // The last character was reached without a break, so the remainder joins the
                    // open line unflushed and the next cell can continue it.
                    if (rcAfter == null)
                    {
                        used += AddContentChunk(chunk, chunk.Count, cell, ref lineEndCell, false);
                        if (lineStartCell == null)
                        {
                            lineStartCell = lineEndCell;
                        }
                        return;
                    }
                    usedTest += chunk[i1].UsedCounts;

                    // Once the scanned text reaches the line width, the best cut among positions
                    // 0..i1 is chosen. Each candidate scores weight times position and ties go to
                    // the later one, so late breaks win. In "ab cdefg" at 5 columns the space
                    // scores 3*3=9 after it, giving the cut at 3. With no weights every score is 0
                    // and the cut falls at i1, a hard break at full width.
                    if (used + usedTest >= charactersPerLine)
                    {
                        int bestBreak = -1;
                        int breakWeight = -1;
                        for (int j = 0; j < i1; ++j)
                        {
                            int cmp = chunk[j].BreakWeightBefore * j;
                            if (cmp >= breakWeight)
                            {
                                breakWeight = cmp;
                                bestBreak = j;
                            }
                            cmp = chunk[j].BreakWeightAfter * (j + 1);
                            if (cmp >= breakWeight)
                            {
                                breakWeight = cmp;
                                bestBreak = j + 1;
                            }
                        }

                        if (rcAfter != null)
                        {
                            int cmp = rcAfter.BreakWeightBefore * i1;
                            if (cmp >= breakWeight)
                            {
                                breakWeight = cmp;
                                bestBreak = i1;
                            }
                        }

                        if (bestBreak == 0)
                        {
                            bestBreak = i1;
                        }
                        // Cutting with removeExtraSpace drops the spaces at the cut from both
                        // lines, so "ab cdefg" yields "ab" and leaves "cdefg".
                        used += AddContentChunk(chunk, bestBreak, cell, ref lineEndCell, true);
                        if (lineStartCell == null)
                        {
                            lineStartCell = lineEndCell;
                        }

                        Flush(lines, used, charactersPerLine, lineStartCell, fill);
                        lineStartCell = null;
                        lineEndCell = null;

                        i1 = 0;
                        used = 0;
                        usedTest = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Closes a partly filled line before a table. Unlike a direct Flush, a line with nothing
        /// counted in used is dropped.
        /// </summary>
        private void AutoFlush(List<Cell> lines, int used, int charactersPerLine, Cell lineStartCell, bool fill)
        {
            if (used > 0 && lineStartCell != null)
            {
                Flush(lines, used, charactersPerLine, lineStartCell, fill);
            }
        }

        /// <summary>
        /// Lays out a cell chain at the given width. Every visited cell is set to Pixel with Width
        /// charactersPerLine, which is what lets AddContentRest accept it. A table closes the
        /// running line, and the running state restarts empty after it.
        /// </summary>
        private void Layout(Cell cell, List<Cell> lines, int charactersPerLine, bool fill)
        {
            Cell lineStartCell = null;
            Cell lineEndCell = null;
            int used = 0;

            while (cell != null)
            {
                cell.Width = charactersPerLine;
                cell.WidthSpecifier = WidthSpecifier.Pixel;
                if (cell is Table)
                {
                    AutoFlush(lines, used, charactersPerLine, lineStartCell, fill);
                    used = 0;
                    lineStartCell = null;
                    lineEndCell = null;
                    Layout((Table)cell, lines, charactersPerLine, fill);
                }
                else
                {
                    AddContentRest(cell, lines, charactersPerLine, fill, ref used, ref lineStartCell, ref lineEndCell);
                }
                cell = cell.Next;
            }

            // Closes the last open line; Flush ignores a null start, so an empty chain adds
            // nothing.
            Flush(lines, used, charactersPerLine, lineStartCell, fill);
        }

        /// <summary>
        /// Gives every column a Pixel width. Fixed columns get the widest minimum of their cells.
        /// The other columns share what remains after the fixed columns and one separator per gap,
        /// each reading its Width as a fraction of that remainder.
        /// </summary>
        private void DistributeColumnsSizes(Table table, int charactersPerLine)
        {
            int[] colSize = new int[table.Columns.Count];
            for (int r = 0; r < table.Rows.Count; ++r)
            {
                List<Cell> row = table.Rows[r];
                for (int c = 0; c < colSize.Length; ++c)
                {
                    int ccmin = 0;
                    if (c < row.Count)
                    {
                        int tmp = DetermineMinimumSize(row[c], true, 0, ref ccmin);
                        colSize[c] = Math.Max(colSize[c], tmp);
                        colSize[c] = Math.Max(colSize[c], ccmin);
                    }
                }
            }

            int remainingChars = charactersPerLine - (table.Columns.Count - 1);
            List<ColumnWidth> tmpList = new List<ColumnWidth>();
            for (int c = 0; c < colSize.Length; ++c)
            {
                if (table.Columns[c].WidthSpecifier == WidthSpecifier.Fixed)
                {
                    table.Columns[c].WidthSpecifier = WidthSpecifier.Pixel;
                    table.Columns[c].Width = colSize[c];
                    remainingChars -= colSize[c];
                }
                else
                {
                    ColumnWidth tmp = new ColumnWidth();
                    tmp.Index = c;
                    tmp.WidthFactor = table.Columns[c].Width;
                    tmpList.Add(tmp);
                }
            }
            // A single flexible column takes the whole remainder regardless of its factor.
            if (tmpList.Count == 1)
            {
                table.Columns[tmpList[0].Index].Width = remainingChars;
                table.Columns[tmpList[0].Index].WidthSpecifier = WidthSpecifier.Pixel;
            }
            else if (tmpList.Count > 1)
            {
                // Columns are sorted by factor, stably for ties, and cumulative rounding keeps the
                // widths summing to remainingChars. With 10 left and factors 0.25, 0.25 and 0.5,
                // the running totals round to 2 and 5 (Math.Round takes 2.5 to even). That gives
                // widths 2, 3 and 5, the last column taking the rest.
                List<ColumnWidth> columns = new List<ColumnWidth>(tmpList.OrderBy(n => n.WidthFactor));

                int total = 0;
                float totalFactor = 0;
                for (int i = 0; i < columns.Count - 1; ++i)
                {
                    totalFactor += columns[i].WidthFactor;
                    int nextTotal = (int)Math.Round((double)(totalFactor * remainingChars));
                    table.Columns[columns[i].Index].Width = nextTotal - total;
                    table.Columns[columns[i].Index].WidthSpecifier = WidthSpecifier.Pixel;
                    total = nextTotal;
                }
                table.Columns[columns[columns.Count - 1].Index].Width = remainingChars - total;
                table.Columns[columns[columns.Count - 1].Index].WidthSpecifier = WidthSpecifier.Pixel;

                // Rounding can leave a column with a nonzero factor at width 0. The forward pass
                // gives each such column one column taken from the next in sorted order. The
                // backward pass does the same, taking from the previous one, which also covers the
                // last column.
                for (int i = 0; i < columns.Count - 1; ++i)
                {
                    int ci = columns[i].Index;
                    int mw = columns[i].WidthFactor == 0 ? 0 : 1;
                    if (table.Columns[ci].Width < mw)
                    {
                        int diff = mw - (int)table.Columns[columns[i].Index].Width;
                        table.Columns[ci].Width += diff;
                        table.Columns[columns[i + 1].Index].Width -= diff;
                    }
                }
                for (int i = columns.Count - 1; i > 0; --i)
                {
                    int ci = columns[i].Index;
                    int mw = columns[i].WidthFactor == 0 ? 0 : 1;
                    if (table.Columns[ci].Width < mw)
                    {
                        int diff = mw - (int)table.Columns[columns[i].Index].Width;
                        table.Columns[ci].Width += diff;
                        table.Columns[columns[i - 1].Index].Width -= diff;
                    }
                }
            }
        }

        /// <summary>
        /// Lays out a table row by row. Each cell is laid out into its own line list at its column
        /// width with fill on, so every fragment is padded to that width. Fragments with the same
        /// index are then chained left to right, one space apart, into one output line per line of
        /// the row's tallest cell.
        /// </summary>
        private void Layout(Table table, List<Cell> lines, int charactersPerLine, bool fill)
        {
            DistributeColumnsSizes(table, charactersPerLine);

            int[] w = new int[table.Columns.Count];
            int[] x = new int[table.Columns.Count];
            int curX = 0;
            for (int c = 0; c < table.Columns.Count; ++c)
            {
                x[c] = curX;
                w[c] = (int)table.Columns[c].Width;
                curX = x[c] + w[c] + 1;
            }

            List<Cell>[] columnLines = new List<Cell>[table.Columns.Count];
            for (int c = 0; c < columnLines.Length; ++c)
            {
                columnLines[c] = new List<Cell>();
            }
            int[] calcWidths = new int[table.Columns.Count];

            for (int r = 0; r < table.Rows.Count; ++r)
            {
                List<Cell> row = table.Rows[r];

                for (int c = 0; c < columnLines.Length; ++c)
                {
                    columnLines[c].Clear();
                }

                // A column beyond the row's last cell, or holding a ColumnContinuation cell, is
                // merged into the nearest preceding real column. That column gains its width plus
                // the separator, and the merged column is marked -1. Widths 4, 5 and 6 with a
                // continuation in column 1 give 10, -1 and 6.
                calcWidths[0] = w[0];
                int previous = 0;
                for (int c = 1; c < table.Columns.Count; ++c)
                {
                    if (row.Count <= c)
                    {
                        calcWidths[previous] += w[c] + 1;
                        calcWidths[c] = -1;
                    }
                    else if (row[c] != null && row[c].WidthSpecifier == WidthSpecifier.ColumnContinuation)
                    {
                        calcWidths[previous] += w[c] + 1;
                        calcWidths[c] = -1;
                    }
                    else
                    {
                        calcWidths[c] = w[c];
                        previous = c;
                    }
                }

                int maxRowLines = 0;
                for (int c = 0; c < row.Count; ++c)
                {
                    // Only columns with a positive width are laid out; merged and zero-width
                    // columns produce no lines.
                    if (calcWidths[c] >= 0 && calcWidths[c] > 0)
                    {
                        Layout(row[c], columnLines[c], calcWidths[c], true);
                        maxRowLines = Math.Max(maxRowLines, columnLines[c].Count);
                    }
                }

                // A row whose cells produce no lines still takes one output line, empty or filled
                // with spaces.
                if (maxRowLines == 0)
                {
                    Cell newCell = new Cell();
                    newCell.Content = fill ? new string(' ', charactersPerLine) : "";
                    lines.Add(newCell);
                }
                else
                {
                    for (int l = 0; l < maxRowLines; l++)
                    {
                        Cell lineStartCell = null;
                        Cell lineEndCell = null;

                        for (int c = 0; c < table.Columns.Count; c++)
                        {
                            if (calcWidths[c] == -1)
                            {
                                continue;
                            }

                            // Every column except the row's last cell gets one trailing space as a
                            // separator.
                            int space = c + 1 == row.Count ? 0 : 1;

                            // A cell with fewer lines than the tallest one is padded with a
                            // spaces-only cell of its width plus the separator, so later columns
                            // stay aligned.
                            if (columnLines[c].Count <= l)
                            {
                                Cell newCell = new Cell();
                                table.Columns[c].CopyFormatInfo(newCell);
                                newCell.Content = new string(' ', calcWidths[c] + space);
                                if (lineStartCell == null)
                                {
                                    lineStartCell = newCell;
                                    lineEndCell = lineStartCell;
                                }

                                else
                                {
                                    lineEndCell.Next = newCell;
                                    lineEndCell = newCell;
                                }
                            }
                            else
                            {
                                if (lineStartCell == null)
                                {
                                    lineStartCell = columnLines[c][l];
                                    lineEndCell = lineStartCell;
                                }
                                else
                                {
                                    // The fragment's own chain is appended as it is, and
                                    // lineEndCell then advances to its last cell so the separator
                                    // lands at the end.
                                    lineEndCell.Next = columnLines[c][l];
                                }

                                while (lineEndCell.Next != null)
                                {
                                    lineEndCell = lineEndCell.Next;
                                }

                                if (space > 0)
                                {
                                    lineEndCell.Content += " ";
                                }
                            }
                        }

                        if (lineStartCell != null)
                        {
                            lineStartCell.ForceReduce();
                            // Without fill, trailing whitespace of the line's last cell is
                            // trimmed, as Flush does for plain lines.
                            if (!fill)
                            {
                                lineEndCell = lineStartCell;
                                while (lineEndCell.Next != null)
                                {
                                    lineEndCell = lineEndCell.Next;
                                }

                                StringBuilder sb = new StringBuilder(lineEndCell.Content);
                                bool changed = false;
                                while (sb.Length > 0 && char.IsWhiteSpace(sb[sb.Length - 1]))
                                {
                                    changed = true;
                                    --sb.Length;
                                }
                                if (changed)
                                {
                                    lineEndCell.Content = sb.ToString();
                                }
                            }
                            lines.Add(lineStartCell);
                        }
                    }
                }
            }
        }
    }
}
