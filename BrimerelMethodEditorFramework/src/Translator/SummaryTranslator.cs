using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Brimerel.MethodEditor.Framework.Translator
{
    /// <summary>
    /// Base class of the summary translators; parses the formatted summary text into a chain of cells and tables.
    /// </summary>
    internal class SummaryTranslator
    {
        /// <summary>
        /// Horizontal alignment of a column, set from a trailing l, c or r in its descriptor and
        /// handed to row cells through CopyFormatInfo.
        /// </summary>
        protected enum Alignment
        {
            Left,
            Right,
            Centered
        }

        /// <summary>
        /// Flags combine when braces nest: in {\b{\i x}} the cell for x gets Bold | Italic because
        /// each opening brace ORs onto the current cell's format.
        /// </summary>
        [Flags]
        protected enum Format
        {
            Normal = 0,
            Bold = 1,
            Italic = 2,
            Underlined = 4,
            NEXT = 8
        }

        /// <summary>
        /// Value expressing whether the width of a column is fill, a fixed amount (in characters), or
        /// pixel-dependent (in pixels).
        /// </summary>
        protected enum WidthSpecifier
        {
            Fill,
            Fixed,
            Pixel,
            ColumnContinuation
        }

        /// <summary>
        /// Formats of the open brace groups; the first entry is the root cell's format and is never
        /// removed, so a stray '}' falls back to it instead of emptying the list.
        /// </summary>
        private List<Format> m_formatStack = new List<Format>();
        private bool m_warnExtraCells = true;
        /// <summary>
        /// Culture handed to the last Parse call; it is only stored here and read through Culture.
        /// </summary>
        private CultureInfo m_culture;
        /// <summary>
        /// Head of the parsed chain; after Parse it is the first non-empty cell, or null when the
        /// input yields no content, e.g. an empty string.
        /// </summary>
        private Cell m_parent;

        protected Cell MasterCell
        {
            get { return m_parent; }
        }

        internal CultureInfo Culture
        {
            get { return m_culture; }
        }

        /// <summary>
        /// Each call replaces the previous tree and clears the format stack, so MasterCell and
        /// Culture always reflect the latest input only.
        /// </summary>
        internal void Parse(StringBuilder input, CultureInfo culture)
        {
            m_culture = culture;
            m_parent = new Cell();
            m_warnExtraCells = true;

            m_formatStack.Clear();
            m_formatStack.Add(m_parent.Format);

            int inputPosition = 0;
            // The parser will bring a controlled but high damage level in case if any formatting commands are wrong.
            // Please test all changes with control strings distorted in different ways
            Parse(input, m_parent, ref inputPosition, false);

            // Move the outermost wrapper to skip any default formats we may have at the top
            m_parent = Reduce(m_parent);
        }

        /// <summary>
        /// Finds the end of a control word starting at the given position and whether a single
        /// whitespace separator follows it.
        /// </summary>
        private static int FindCommandEnd(StringBuilder input, int start, out int separatorLength)
        {
            // For "\b text" with start just after the backslash, the loop stops at the space,
            // giving command "b" and separatorLength 1; for "\b{" separatorLength is 0 and the
            // brace stays for the caller.
            int end = start;
            while (end < input.Length
                    && input[end] != '{'
                    && input[end] != '}'
                    && input[end] != '\\'
                    && !char.IsWhiteSpace(input[end]))
            {
                end++;
            }
            separatorLength = (end < input.Length && char.IsWhiteSpace(input[end])) ? 1 : 0;
            return end;
        }

        /// <summary>
        /// The new cell takes parent's width, alignment and width specifier but the given format,
        /// and becomes the cell that receives further text.
        /// </summary>
        private Cell StartNextCell(Cell parent, Format format)
        {
            parent.Next = new Cell();
            parent.CopyFormatInfo(parent.Next);
            parent = parent.Next;
            parent.Format = format;
            return parent;
        }

        /// <summary>
        /// Reads characters into a buffer until the input ends or, in table mode, a cell ends;
        /// buffered text is stored in the current cell whenever a format change starts a new one.
        /// Returns the separator that ended the cell: '\t' for the next cell in the row, '\n' for
        /// the end of the row (also when table input runs out), or '\0' at the end of non-table
        /// input. inputPosition is left just past the consumed separator.
        /// </summary>
        protected char Parse(StringBuilder input, Cell parent, ref int inputPosition, bool inTable)
        {
            var text = new StringBuilder(100);

            while (inputPosition < input.Length)
            {
                char current = input[inputPosition++];
                switch (current)
                {
                    case '\r':
                        // A lone carriage return inside a table counts as a line break.
                        if (inTable && !(inputPosition < input.Length && input[inputPosition] == '\n'))
                        {
                            // A CR followed by LF is dropped so that the LF alone ends the row;
                            // outside tables every CR is dropped.
                            text.Append('\n');
                        }
                        break;

                    // Outside tables newlines stay in the text; inside they end the row and are
                    // consumed.
                    case '\n':
                        if (inTable)
                        {
                            parent.Content = text.ToString();
                            return current;
                        }
                        text.Append(current);
                        break;

                    // Tabs end a cell inside tables and become a single space elsewhere.
                    case '\t':
                        if (inTable)
                        {
                            parent.Content = text.ToString();
                            return current;
                        }
                        text.Append(' ');
                        break;

                    case '}':
                        // Keeps the base entry, so unmatched closing braces never empty the stack.
                        if (m_formatStack.Count > 1)
                        {
                            m_formatStack.RemoveAt(m_formatStack.Count - 1);
                        }
                        if (text.Length > 0)
                        {
                            parent.Content = text.ToString();
                            text.Length = 0;
                        }
                        // Text after the brace continues in a fresh cell with the enclosing
                        // format; a group that held no text leaves its cell without content, and
                        // Reduce removes such cells later.
                        parent = StartNextCell(parent, m_formatStack[m_formatStack.Count - 1]);
                        break;

                    case '\\':
                        {
                            int separatorLength;
                            int commandEnd = FindCommandEnd(input, inputPosition, out separatorLength);
                            string command = input.ToString(inputPosition, commandEnd - inputPosition);

                            // \T starts a table only outside one; inside a table the break leaves
                            // inputPosition on the T, so the backslash is dropped and T is read as
                            // ordinary text.
                            if (command == "T")
                            {
                                if (inTable)
                                    break;

                                if (text.Length > 0)
                                {
                                    parent.Content = text.ToString();
                                    text.Length = 0;
                                }
                                var table = new Table();
                                parent.Next = table;
                                parent.CopyFormatInfo(parent.Next);
                                parent = table;
                                inputPosition = commandEnd + separatorLength;
                                // The table parser consumes the header, the rows and the
                                // terminating empty line, leaving inputPosition on the text after
                                // the table.
                                Parse(input, table, ref inputPosition);

                                // Moves to the chain's end before adding the cell that takes the
                                // text following the table.
                                while (parent.Next != null)
                                    parent = parent.Next;
                                parent = StartNextCell(parent, m_formatStack[m_formatStack.Count - 1]);
                                break;
                            }

                            // The escapes \t and \n act like real tabs and newlines inside tables;
                            // outside tables they, like every other unknown word, are skipped
                            // below.
                            if (inTable && command == "t")
                            {
                                inputPosition = commandEnd + separatorLength;
                                parent.Content = text.ToString();
                                return '\t';
                            }

                            if (inTable && command == "n")
                            {
                                inputPosition = commandEnd + separatorLength;
                                parent.Content = text.ToString();
                                return '\n';
                            }

                            // \f puts a form feed into the cell text; a cell holding only that is
                            // turned into a column continuation by ParseRow.
                            if (inTable && command == "f")
                            {
                                inputPosition = commandEnd + separatorLength;
                                text.Append('\f');
                                break;
                            }

                            // An empty command means the backslash was followed by a brace,
                            // backslash, whitespace or the end of input, e.g. "\{" yields "{" and
                            // "\ " yields U+00A0.
                            if (command == "")
                            {
                                // Escaped special character, or a non-breaking space for anything else.
                                if (inputPosition >= input.Length)
                                    break;
                                current = input[inputPosition++];
                                if (current == '{' || current == '\\' || current == '}')
                                    text.Append(current);
                                else
                                    text.Append('\u00A0');
                                break;
                            }

                            // Unicode character; any other unknown command is skipped.
                            short unicodeValue;
                            inputPosition = commandEnd + separatorLength;
                            if (command.StartsWith("u", StringComparison.InvariantCulture)
                                    && short.TryParse(command.Substring(1), NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out unicodeValue))
                            {
                                text.Append((char)unicodeValue);
                            }
                            break;
                        }

                    case '{':
                        {
                            Format format = parent.Format;
                            bool formatCommand = true;
                            while (formatCommand && inputPosition < input.Length && input[inputPosition] == '\\')
                            {
                                int separatorLength;
                                int commandEnd = FindCommandEnd(input, inputPosition + 1, out separatorLength);
                                string command = input.ToString(inputPosition + 1, commandEnd - inputPosition - 1);

                                switch (command)
                                {
                                    case "b":
                                        format |= Format.Bold;
                                        break;
                                    case "i":
                                        format |= Format.Italic;
                                        break;
                                    case "ul":
                                        format |= Format.Underlined;
                                        break;
                                    default:
                                        formatCommand = false;
                                        break;
                                }
                                if (formatCommand)
                                    inputPosition = commandEnd + separatorLength;
                            }

                            if (text.Length > 0)
                            {
                                parent.Content = text.ToString();
                                text.Length = 0;
                            }
                            parent = StartNextCell(parent, format);
                            // Pushed so the matching '}' can pop it and return to the enclosing
                            // format.
                            m_formatStack.Add(format);
                            break;
                        }

                    // NUL and byte order marks are dropped wherever they appear.
                    case '\0':
                    case '\uFEFF':
                    case '\uFFFE':
                        break;

                    default:
                        text.Append(current);
                        break;
                }
            }

            parent.Content = text.ToString();
            // In table mode the end of input acts like a newline, so the last row ends normally.
            return inTable ? '\n' : '\0';
        }

        /// <summary>
        /// Parses the table body from just after \T: the header line of column descriptors, then
        /// one row per line until an empty line or the end of input. For "1\t3\na\tb\n\n" the
        /// columns get fill widths 0.25 and 0.75 and there is one row holding a and b.
        /// </summary>
        protected void Parse(StringBuilder input, Table parent, ref int inputPosition)
        {
            ParseColumns(parent, input, ref inputPosition);
            parent.InterpretColumnHeads();

            // Each row consumes its own newline, so a newline at the start of a row means an empty
            // line; the increment after the loop skips it.
            while (inputPosition < input.Length && input[inputPosition] != '\n')
            {
                if (inputPosition + 1 < input.Length)
                {
                    // An empty line ends the table.
                    if (input[inputPosition] == '\\' && input[inputPosition + 1] == 'n')
                    {
                        // For the two-character forms (escaped \n or CRLF) this step plus the
                        // increment after the loop skips both characters.
                        inputPosition++;
                        break;
                    }
                    if (input[inputPosition] == '\r' && input[inputPosition + 1] == '\n')
                    {
                        inputPosition++;
                        break;
                    }
                }
                parent.Rows.Add(ParseRow(parent.Columns, input, ref inputPosition));
            }

            // Skips the newline that ended the table, unless the input has run out.
            if (inputPosition < input.Length)
            {
                inputPosition++;
            }
        }

        /// <summary>
        /// Every tab on the header line adds a column, so a header with N tabs gives N + 1 columns,
        /// each starting with the table's format info.
        /// </summary>
        private void ParseColumns(Table table, StringBuilder input, ref int inputPosition)
        {
            Cell column;
            do
            {
                column = new Cell();
                table.CopyFormatInfo(column);
                table.Columns.Add(column);
            }
            while (Parse(input, column, ref inputPosition, true) == '\t');
        }

        /// <summary>
        /// Row cells inherit alignment, width and width specifier from their columns. A row ending
        /// early holds fewer cells than there are columns; surplus cells are parsed into throwaway
        /// cells so the input position still ends after the row's newline.
        /// </summary>
        private List<Cell> ParseRow(List<Cell> columnDefinitions, StringBuilder input, ref int inputPosition)
        {
            var row = new List<Cell>();
            char separator;

            for (int i = 0; i < columnDefinitions.Count; i++)
            {
                var cell = new Cell();
                columnDefinitions[i].CopyFormatInfo(cell);
                row.Add(cell);
                separator = Parse(input, cell, ref inputPosition, true);

                // A cell holding only a form feed continues the previous column.
                if (cell.Content == "\f" && cell.Next == null)
                {
                    cell.Content = null;
                    cell.WidthSpecifier = WidthSpecifier.ColumnContinuation;
                }

                // Any separator other than a tab, including the '\n' returned at end of input,
                // ends the row here.
                if (separator != '\t')
                {
                    return row;
                }
            }

            if (m_warnExtraCells)
            {
                m_warnExtraCells = false;
            }

            // Skip the cells beyond the defined columns.
            do
            {
                var extraCell = new Cell();
                separator = Parse(input, extraCell, ref inputPosition, true);
            }
            while (separator == '\t');

            return row;
        }

        /// <summary>
        /// Skips leading empty cells (null or empty content, or tables without rows) and merges the
        /// rest of the chain; returns null when every cell is empty.
        /// </summary>
        protected static Cell Reduce(Cell cell)
        {
            while (cell != null && cell.IsEmpty)
            {
                cell = cell.Next;
            }
            if (cell != null)
            {
                cell.Reduce();
            }
            return cell;
        }

        /// <summary>
        /// One run of text with one format and layout; cells form a singly linked list through
        /// Next.
        /// </summary>
        protected class Cell : ICloneable
        {
            private string m_content;
            public WidthSpecifier WidthSpecifier { get; set; }
            public FontInfo Font { get; set; }
            public float Width { get; set; }
            public Format Format { get; set; }
            public Alignment Alignment { get; set; }
            /// <summary>
            /// The setter recomputes IsBlank: true for null, empty or all-space content; only ' '
            /// counts, so a form feed or non-breaking space makes the cell non-blank.
            /// </summary>
            public string Content
            {
                get { return m_content; }
                set
                {
                    m_content = value;
                    IsBlank = true;
                    if (m_content != null)
                    {
                        foreach (char c in m_content)
                        {
                            if (c != ' ')
                            {
                                IsBlank = false;
                                break;
                            }
                        }
                    }
                }
            }
            public bool IsBlank { get; private set; }
            public Cell Next { get; set; }

            public Cell()
            {
                // This default of 1 travels through CopyFormatInfo, so a column whose descriptor
                // is neither empty nor a number counts as one fill share.
                Width = 1.0f;
            }

            /// <summary>
            /// Table overrides this, so a table counts as empty only when it has no rows.
            /// </summary>
            internal virtual bool IsEmpty
            {
                get
                {
                    var c = Content;
                    return c == null || c == "";
                }
            }

            /// <summary>
            /// Reduces the rest of the chain first, recursing from the tail, then tries to merge
            /// the successor into this cell.
            /// </summary>
            internal virtual void Reduce()
            {
                var next = Next;
                if (next == null)
                    return;
                next.Reduce();
                if (next.IsEmpty)
                {
                    Next = next.Next;
                    return;
                }
                    
                // Merging needs equal alignment, width and width specifier and a non-table
                // successor. A blank cell takes the successor's format, a blank successor joins
                // under this cell's format, and otherwise the formats must match. E.g. "a {\b b} "
                // ends as "a " Normal followed by "b " Bold, because the trailing space joins the
                // bold cell.
                if (IsBlank
                        && !(next is Table)
                        && Alignment == next.Alignment
                        && Width == next.Width
                        && WidthSpecifier == next.WidthSpecifier)
                {
                    Format = next.Format;
                    Content = Content == null ? next.Content : (Content + next.Content);
                    Next = next.Next;
                }
                else if (next.IsBlank
                        && !(next is Table)
                        && Alignment == next.Alignment
                        && Width == next.Width
                        && WidthSpecifier == next.WidthSpecifier)
                {
                    Content = Content == null ? next.Content : (Content + next.Content);
                    Next = next.Next;
                }
                else if (Format == next.Format
                        && !(next is Table)
                        && Alignment == next.Alignment
                        && Width == next.Width
                        && WidthSpecifier == next.WidthSpecifier)
                {
                    Content = Content == null ? next.Content : (Content + next.Content);
                    Next = next.Next;
                }
            }

            /// <summary>
            /// Like Reduce but merges only when the formats match, never because a cell is blank;
            /// the successor chain is still reduced with Reduce.
            /// </summary>
            internal virtual void ForceReduce()
            {
                var next = Next;
                if (next == null)
                    return;
                next.Reduce();
                if (next.IsEmpty)
                {
                    Next = next.Next;
                    return;
                }

                if (Format == next.Format
                        && !(next is Table)
                        && Alignment == next.Alignment
                        && Width == next.Width
                        && WidthSpecifier == next.WidthSpecifier)
                {
                    Content += next.Content;
                    Next = next.Next;
                }
            }

            /// <summary>
            /// Copies only the layout and format fields; Font, Content and Next of other are left
            /// unchanged.
            /// </summary>
            public void CopyFormatInfo(Cell other)
            {
                other.WidthSpecifier = WidthSpecifier;
                other.Width = Width;
                other.Format = Format;
                other.Alignment = Alignment;
            }

            /// <summary>
            /// Deep copy: the rest of the chain is cloned recursively through Clone.
            /// </summary>
            public virtual void CopyTo(Cell other)
            {
                CopyFormatInfo(other);
                other.Content = Content;
                other.Next = Next == null ? null : Next.Clone();
            }

            public virtual Cell CreateEmbryo()
            {
                return new Cell();
            }

            /// <summary>
            /// CreateEmbryo supplies an instance of the runtime type, so cloning a Table yields a
            /// Table whose rows and columns Table.CopyTo fills.
            /// </summary>
            public Cell Clone()
            {
                var clone = CreateEmbryo();
                CopyTo(clone);
                return clone;
            }

            object ICloneable.Clone()
            {
                return Clone();
            }
        }

        /// <summary>
        /// A chain cell that holds a grid instead of text: Columns has one descriptor cell per
        /// column and Rows one list per row whose entries are heads of cell chains.
        /// </summary>
        protected class Table : Cell
        {
            public List<List<Cell>> Rows { get; private set; }
            public List<Cell> Columns { get; private set; }

            public Table()
            {
                Rows = new List<List<Cell>>();
                Columns = new List<Cell>();
            }

            /// <summary>
            /// An optional trailing l, c or r sets the alignment, an empty rest means a fixed-width
            /// column and a number a fill column with that relative width. E.g. "2r" gives a
            /// right-aligned Fill 2, "c" a centered Fixed column and "0" Fill with Single.Epsilon;
            /// other text leaves width and specifier as they were.
            /// </summary>
            private static void ApplyDescriptor(String descriptor, Cell cell)
            {
                descriptor = descriptor.TrimEnd();
                float value;

                // Assume that a trailing l, c, or r is alignment.
                if(descriptor.Length > 0)
                {
                    switch (descriptor[descriptor.Length - 1])
                    {
                        case 'l':
                            cell.Alignment = Alignment.Left;
                            descriptor = descriptor.Substring(0, descriptor.Length - 1);
                            break;
                        case 'c':
                            cell.Alignment = Alignment.Centered;
                            descriptor = descriptor.Substring(0, descriptor.Length - 1);
                            break;
                        case 'r':
                            cell.Alignment = Alignment.Right;
                            descriptor = descriptor.Substring(0, descriptor.Length - 1);
                            break;
                    }
                }

                // Trim off any whitespace leftover.
                descriptor = descriptor.Trim();

                // Empty descriptor is considered a fixed-width column.
                if(descriptor == "")
                {
                    cell.WidthSpecifier = WidthSpecifier.Fixed;
                    return;
                }

                // Valid width value?
                if (Single.TryParse(descriptor, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out value))
                {
                    // Valid descriptor value.
                    cell.WidthSpecifier = WidthSpecifier.Fill;
                    // The lower bound keeps zero and negative widths positive, so every fill
                    // column keeps a share and the normalising sum stays above zero whenever a
                    // fill column exists.
                    cell.Width = Math.Max(Single.Epsilon, value);
                }
            }

            /// <summary>
            /// Turns each header chain into one descriptor cell, then scales fill widths to sum to
            /// 1: headers "1", "3" and "r" give 0.25, 0.75 and a right-aligned Fixed column, whose
            /// width is neither counted nor changed.
            /// </summary>
            internal void InterpretColumnHeads()
            {
                float sum = 0;

                for (int i = 0; i < Columns.Count; i++)
                {
                    // The reduced chain's first cell supplies the descriptor text; a header that
                    // was empty or held only formatting becomes a fresh cell with the table's
                    // format info.
                    Cell columnCell = SummaryTranslator.Reduce(Columns[i]);
                    if (columnCell == null)
                    {
                        columnCell = new Cell();
                        CopyFormatInfo(columnCell);
                    }
                    ApplyDescriptor(columnCell.Content ?? "", columnCell);
                    if (columnCell.WidthSpecifier == WidthSpecifier.Fill)
                        sum += columnCell.Width;
                    Columns[i] = columnCell;
                }

                for (int i = 0; i < Columns.Count; i++)
                {
                    var column = Columns[i];
                    if(column.WidthSpecifier == WidthSpecifier.Fill)
                        column.Width /= sum;
                }
            }

            internal override bool IsEmpty
            {
                get { return Rows.Count == 0; }
            }

            /// <summary>
            /// Reduces the chain after the table and every row cell; continuation cells are skipped
            /// because their null content would make Reduce return null, while any other cell whose
            /// chain is all empty becomes null in its row.
            /// </summary>
            internal override void Reduce()
            {
                var next = Next;
                if (next != null)
                {
                    next.Reduce();
                    if (next.IsEmpty)
                        Next = next.Next;
                }
                foreach (var row in Rows)
                {
                    for (int i = 0; i < row.Count; i++ )
                    {
                        if (row[i].WidthSpecifier != WidthSpecifier.ColumnContinuation)
                        {
                            row[i] = SummaryTranslator.Reduce(row[i]);
                        }
                    }
                }
            }

            public override Cell CreateEmbryo()
            {
                return new Table();
            }

            /// <summary>
            /// Row entries may be null after Reduce, hence the null checks; copied rows and columns
            /// are appended to what the target already holds, and base.CopyTo then copies format,
            /// content and the following chain.
            /// </summary>
            public override void CopyTo(Cell other)
            {
                Table t = other as Table;
                if (t != null)
                {
                    foreach (IEnumerable<Cell> row in Rows)
                    {
                        var newRow = new List<Cell>();

                        foreach (Cell cell in row)
                        {
                            newRow.Add(cell == null ? null : cell.Clone());
                        }

                        t.Rows.Add(newRow);
                    }
                    foreach (Cell cell in Columns)
                    {
                        t.Columns.Add(cell == null ? null : cell.Clone());
                    }
                }
                base.CopyTo(other);
            }
        }
    }
}
