using System;
using System.Collections.Generic;
using System.Drawing;
using Brimerel.MethodEditor.Framework;

namespace Brimerel.MethodEditor.Framework.Translator
{
    /// <summary>
    /// Translates an instrument method into a printable text format
    /// </summary>
    internal class PrintTextSummaryTranslator : TextSummaryTranslator
    {
        #region Fields
        /// <summary>
        /// Hold current printed lines
        /// </summary>
        private List<Cell> m_currentPage;
        #endregion Fields

        #region Methods

        /// <summary>
        /// From lines of cell, split them to be printed, each page contain total linesPerPage lines
        /// </summary>
        /// <remarks>
        /// the algoritm for splitting page is that preceding and trailing blank lines are trimmed
        /// </remarks>
        /// <param name="charactersPerLine">
        /// Characters Per Line
        /// </param>
        /// <param name="linesPerPage">
        /// Lines Per Page
        /// </param>
        /// <param name="output">
        /// out parameter, with all pages lines
        /// </param>
        public void Layout(out List<Page> output, int charactersPerLine, int linesPerPage)
        {
            // Pages are built in order; blank lines cut from the start of the remaining layout
            // between pages, so every page after the first begins with a non-blank line.
            output = new List<Page>();

            List<Cell> layout = Layout(charactersPerLine);
            while (layout.Count > 0)
            {
                // The last page may hold fewer than linesPerPage lines. For example, 130 lines at
                // 60 per page give pages of 60, 60 and 10 before trimming.
                int count = Math.Min(linesPerPage, layout.Count);
                // Page reads its lines from this field in its constructor, so it must be set
                // before the Page is created and cleared afterwards.
                m_currentPage = layout.GetRange(0, count);
                Page page = new Page(this);
                m_currentPage = null;
                // A chunk made only of blank lines becomes an empty page after trimming and is not
                // printed.
                if (!page.IsEmpty)
                {
                    output.Add(page);
                }

                // The lines a page uses are removed whether or not the page was kept.
                layout.RemoveRange(0, count);

                count = 0;
                for (; count < layout.Count; count++)
                {
                    if (!layout[count].IsBlank)
                    {
                        break;
                    }
                }

                // When every remaining line is blank, count equals layout.Count, the list becomes
                // empty and the loop ends.
                layout.RemoveRange(0, count);
            }
        }

        /// <summary>
        /// Prepare the content chunk with adding additional spaces or other formatting
        /// </summary>
        /// <param name="cell">
        /// The cell to be formatted
        /// </param>
        protected override void PrepareContentChunk(Cell cell)
        {
        }

        #endregion Methods

        /// <summary>
        /// Contains cells to be printed one page
        /// </summary>
        internal class Page
        {
            #region Fields
            private List<Cell> m_lines;
            #endregion Fields

            #region Constructors
            /// <summary>
            /// Create <see cref="Page"/> with its parent <see cref="T:PrintTextSummaryTranslator"/>, 
            /// trim the trailing blank lines
            /// </summary>
            /// <param name="parent">
            /// The parent PrintTextSummaryTranslator
            /// </param>
            internal Page(PrintTextSummaryTranslator parent)
            {
                // The page keeps the list given by the parent instead of copying it, so trimming
                // here changes that list.
                m_lines = parent.m_currentPage;

                int count = m_lines.Count;
                for (; count > 0; count--)
                {
                    if (!m_lines[count - 1].IsBlank)
                    {
                        break;
                    }
                }

                // This drops trailing blank lines. With five lines where the last two are blank,
                // count stops at 3 and two lines are removed. When every line is blank, count
                // reaches 0 and the page becomes empty.
                m_lines.RemoveRange(count, m_lines.Count - count);
            }

            #endregion Constructors

            #region Properties

            /// <summary>
            /// Gets a value indicating whether there is any content lines in the PrintText Page
            /// </summary>
            internal bool IsEmpty
            {
                get
                {
                    return m_lines.Count == 0;
                }
            }
            #endregion Properties

            #region Methods
            /// <summary>
            /// Draw the text into graph, composed of content and relative attributes
            /// </summary>
            /// <param name="g">
            /// The Graph to be drawn
            /// </param>
            /// <param name="margin">
            /// The Rectangle margin of the graph
            /// </param>
            /// <param name="basefont">
            /// The Font of the cell
            /// </param>
            internal void Paint(Graphics g, Rectangle margin, Font basefont)
            {
                // Each Format value is used directly as an index into this array, so Format values
                // must stay within 0 to 7. The array holds one lazily created font per combination
                // of bold, italic and underline.
                Font[] fonts = new Font[8];
                try
                {
                    fonts[0] = basefont;
                    // Measuring "MM\nM" against "M" gives the width of one character and the
                    // height of one line while leaving out the padding that both strings share.
                    SizeF size = g.MeasureString("M", basefont);
                    SizeF twoByTwoSize = g.MeasureString("MM\nM", basefont);
                    
                    float dx = twoByTwoSize.Width - size.Width;
                    float dy = twoByTwoSize.Height - size.Height;
                    float x = margin.Left, y = margin.Top;

                    foreach (Cell line in m_lines)
                    {
                        float x0 = x;
                        for (Cell cell = line; cell != null; cell = cell.Next)
                        {
                            Format format = cell.Format;
                            int index = (int)format;
                            if (fonts[index] == null)
                            {
                                FontStyle style = FontStyle.Regular;
                                if ((format & Format.Bold) != 0)
                                {
                                    style |= FontStyle.Bold;
                                }
                                if ((format & Format.Italic) != 0)
                                {
                                    style |= FontStyle.Italic;
                                }
                                if ((format & Format.Underlined) != 0)
                                {
                                    style |= FontStyle.Underline;
                                }
                                // Fonts are created the first time a format is used and reused for
                                // later cells with the same format.
                                fonts[index] = new Font(basefont, style);
                            }
                            
                            g.DrawString(cell.Content, fonts[index], Brushes.Black, x0, y, StringFormat.GenericTypographic);
                            // Every character moves the cursor by the same width, so column
                            // positions are only correct for a fixed-width base font.
                            x0 += dx * cell.Content.Length;
                        }

                        y += dy;
                    }
                }
                finally
                {
                    // The loop starts at 1 because slot 0 holds basefont, which belongs to the
                    // caller and must not be disposed here.
                    for (int i = 1; i < fonts.Length; i++)
                    {
                        if (fonts[i] != null)
                        {
                            fonts[i].Dispose();
                        }
                    }
                }
            }

            #endregion Methods
        }
    }
}
