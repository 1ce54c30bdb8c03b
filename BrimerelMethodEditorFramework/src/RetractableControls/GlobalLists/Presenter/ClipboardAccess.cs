using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Globalization;
using Brimerel.MethodEditor.Framework.Implementation.Tables;
using System.IO;
using Brimerel.MethodEditor.Link.Views;
using Brimerel.MethodEditor.Framework.Helper;

namespace Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Presenter
{
    /// <summary>
    /// A helper class for pasting. This looks into the clipboard and provides three interpretations:
    /// 1) Tab-delimited, 2) semicolon-delimited, 3) comma-delimited.
    /// We'll try several options and dismiss the ones that produce only 1 column of data.
    /// </summary>
    internal class ClipboardAccess
    {
        /// <summary>
        /// Null when nothing usable could be read from the clipboard.
        /// </summary>
        TableDataContainer m_data;
        TableColumnInfo[] m_visibleColumns;

        /// <summary>
        /// Caches each clipboard format's text by format name, a null value meaning absent, so the
        /// many parsing tries read the clipboard only once each. It is emptied at the end of the
        /// constructor.
        /// </summary>
        private Dictionary<string, string> m_formatData = new Dictionary<string, string>();

        /// <summary>
        /// Creates a ClipboardAccess that is empty
        /// </summary>
        protected ClipboardAccess()
        {
            // empty
        }
        
        /// <summary>
        /// Gets the data array from the current <see cref="IDataObject"/>.
        /// Fills up <see cref="Data"/> partially with the best results of the access.
        /// </summary>
        internal ClipboardAccess(IEnumerable<ITableColumnInfo> visibleColumns)
        {
            // The visible columns are passed into every TableDataContainer built from the parsed
            // data.
            VisibleColumns = TableColumnInfo.CreateFrom(visibleColumns).ToArray();

            IDataObject ido = null;


            try
            {
                // sometimes you might have the data but the clipboard has collapsed - thus we wrap in try-catch
                ido = Clipboard.GetDataObject();
            }
            catch
            {
                // nothing, Data will remain null
            }

            if (ido != null)
            {
                // The first passes parse at most about 50 rows to choose a delimiter cheaply; the
                // winner is parsed again in full further down.
                MaximumLines = 50;
                // ok, check every possible format now - we're going for the highest number of columns, not according to priority
                Data = this.GetTabbedData(ido, DataFormats.UnicodeText, System.Globalization.CultureInfo.CurrentCulture);
                // Each format is tried with both the current and the invariant culture, and
                // BetterOf keeps the richer result.
                Data = this.BetterOf(Data, GetTabbedData(ido, DataFormats.UnicodeText, System.Globalization.CultureInfo.InvariantCulture));

                // The plain text formats fall back in order: Text is read only when UnicodeText is
                // missing, StringFormat only when both are missing.
                if (!m_formatData.ContainsKey(DataFormats.UnicodeText) || m_formatData[DataFormats.UnicodeText] == null)
                {
                    Data = this.GetTabbedData(ido, DataFormats.Text, System.Globalization.CultureInfo.CurrentCulture);
                    Data = this.BetterOf(Data, GetTabbedData(ido, DataFormats.Text, System.Globalization.CultureInfo.InvariantCulture));

                    if (!m_formatData.ContainsKey(DataFormats.Text) || m_formatData[DataFormats.Text] == null)
                    {
                        Data = this.GetTabbedData(ido, DataFormats.StringFormat, System.Globalization.CultureInfo.CurrentCulture);
                        Data = this.BetterOf(Data, GetTabbedData(ido, DataFormats.StringFormat, System.Globalization.CultureInfo.InvariantCulture));
                    }
                }

                TableDataContainer result = this.GetCsvData(ido, DataFormats.CommaSeparatedValue, System.Globalization.CultureInfo.CurrentCulture);
                result = this.BetterOf(result, GetCsvData(ido, DataFormats.CommaSeparatedValue, System.Globalization.CultureInfo.InvariantCulture));

                // Real CSV clipboard data competes with the tab-split text by content, not by
                // format priority.
                Data = this.BetterOf(Data, result);

                string csvData;
                m_formatData.TryGetValue(DataFormats.CommaSeparatedValue, out csvData);

                // but if formatted data has only one column, retry with systems with unknown delimiters

                if (Data != null && (Data.VaryingTokens || Data.Quality <= Data.DataSize.Height || Data.DataSize.Width == 1) && string.IsNullOrEmpty(csvData))
                {
                    if (m_formatData.ContainsKey(DataFormats.UnicodeText) && m_formatData[DataFormats.UnicodeText] != null)
                    {
                        result = this.GetCsvData(ido, DataFormats.UnicodeText, System.Globalization.CultureInfo.CurrentCulture);
                        result = this.BetterOf(result, GetCsvData(ido, DataFormats.UnicodeText, System.Globalization.CultureInfo.InvariantCulture));

                        Data = this.BetterOf(Data, result);
                    }
                    else if (m_formatData.ContainsKey(DataFormats.Text) && m_formatData[DataFormats.Text] != null)
                    {
                        result = this.GetCsvData(ido, DataFormats.Text, System.Globalization.CultureInfo.CurrentCulture);
                        result = this.BetterOf(result, GetCsvData(ido, DataFormats.Text, System.Globalization.CultureInfo.InvariantCulture));

                        Data = this.BetterOf(Data, result);
                    }
                    else if (m_formatData.ContainsKey(DataFormats.StringFormat) && m_formatData[DataFormats.StringFormat] != null)
                    {
                        result = this.GetCsvData(ido, DataFormats.StringFormat, System.Globalization.CultureInfo.CurrentCulture);
                        result = this.BetterOf(result, GetCsvData(ido, DataFormats.StringFormat, System.Globalization.CultureInfo.InvariantCulture));

                        Data = this.BetterOf(Data, result);
                    }
                }

                // if we ran into the maximum for string parsing, our format was probably not that well chosen anyway
                if (Data != null && Data.RanIntoMaximum)
                {
                    // The chosen format, culture and mode are parsed again with no row limit so
                    // none of the pasted rows are lost.
                    MaximumLines = int.MaxValue;

                    if (Data.AccessMode == AccessMode.Csv)
                    {
                         // A Csv result is parsed again through the delimiter search, not with the
                         // delimiter it first used.
                         Data = GetCsvData(ido, Data.DataFormat, Data.Culture);
                    }
                    else
                    {
                        Data = GetTabbedData(ido, Data.DataFormat, Data.Culture);
                    }
                }

                // The cached strings are dropped so clipboard text is not kept alive with this
                // object.
                m_formatData.Clear();
            }
        }

        /// <summary>
        /// The array of visible columns that'll determine the maximum width
        /// </summary>
        protected TableColumnInfo[] VisibleColumns
        {
            get { return m_visibleColumns; }
            set { m_visibleColumns = value; }
        }

        /// <summary>
        /// the maximum of lines searched for
        /// </summary>
        protected int MaximumLines
        {
            get;
            set;
        }

        /// <summary>
        /// The resulting data matrix, if successful
        /// </summary>
        protected internal TableDataContainer Data
        {
            get { return m_data; }
            protected set { m_data = value; }
        }

        /// <summary>
        /// gets the data from the data source specified
        /// <param name="ido">IDataObject type</param>
        /// <param name="format">data format</param>
        private string GetDataString(IDataObject ido, string format)
        {
            string str;
            if (!m_formatData.TryGetValue(format, out str))
            {
                str = null;

                // The true argument allows converted formats, so one that Windows can derive from
                // another is read as well.
                if (ido.GetDataPresent(format, true))
                {
                    object raw = ido.GetData(format);
                    object src = raw;

                    try
                    {
                        // Some formats, such as CSV, come as a MemoryStream and not a string; it
                        // is read into text with the encoding taken from its byte order mark.
                        if (src is MemoryStream)
                        {
                            src = this.StreamToString((MemoryStream)src);
                        }
                        str = src as string;
                    }
                    finally
                    {
                        // The raw clipboard object is disposed even when reading it fails.
                        var d = raw as IDisposable;
                        if (d != null) d.Dispose();
                    }
                }

                // cache this
                m_formatData[format] = str;
            }

            return str;
        }

        /// <summary>
        /// Gets data from a <see cref="IDataObject"/> stream in tab-delimited form
        /// <param name="ido">data source</param>
        /// <param name="format">data format</param>
        /// <param name="culture">the source data's culture info</param>        
        /// </summary>
        private TableDataContainer GetTabbedData(IDataObject ido, string format, CultureInfo culture)
        {
            try
            {
                string str = GetDataString(ido, format);
                if (str != null)
                {
                    return GetTabbedString(str, culture, format);   
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Gets data from a <see cref="IDataObject"/> stream in comma-delimited form
        /// </summary>
        /// <param name="ido">data source</param>
        /// <param name="format">data format</param>
        /// <param name="culture">the source data's culture info</param>
        private TableDataContainer GetCsvData(IDataObject ido, string format, CultureInfo culture)
        {
            try
            {
                string str = GetDataString(ido, format);

                if (str != null)
                {
                    return GetCsvString(str, culture, format);
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Converts a <see cref="MemoryStream"/> to a string
        /// </summary>
        /// <param name="stream">the memory stream</param>
        private string StreamToString(MemoryStream stream)
        {
            using (var streamReader = new StreamReader(stream, true))
            {
                return streamReader.ReadToEnd();
            }
        }

        /// <summary>
        /// Converts a data string in tab-delimited format into a <see cref="TableDataContainer"/>
        /// </summary>
        /// <param name="input">the data string</param>
        /// <param name="culture">the source data's culture info</param>
        /// <param name="dataFormat">the data format</param>
        protected TableDataContainer GetTabbedString(string input, CultureInfo culture, string dataFormat)
        {
            try
            {
                bool varyingTokens, ranIntoMaximum;
                return new TableDataContainer(ChopClipboardData(input, '\t', out varyingTokens, out ranIntoMaximum), culture, varyingTokens, VisibleColumns, '\t', dataFormat, ranIntoMaximum)
                {
                    AccessMode = AccessMode.Tab
                };
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Converts a data string in comma-delimited format into a <see cref="TableDataContainer"/>
        /// </summary>
        /// <param name="input">the data string</param>
        /// <param name="culture">the source data's culture info</param>
        /// <param name="delim">the delimiter that's used</param>
        /// <param name="dataFormat">the data format</param>
        protected TableDataContainer GetCsvString(string input, CultureInfo culture, char delim, string dataFormat)
        {
            try
            {
                bool varyingTokens, ranIntoMaximum;
                return new TableDataContainer(ChopClipboardData(input, delim, out varyingTokens, out ranIntoMaximum), culture, varyingTokens, VisibleColumns, delim, dataFormat, ranIntoMaximum)
                {
                    AccessMode = AccessMode.Csv
                };
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets a delimiter for tables in CSV format from the <see cref="CultureInfo"/>
        /// <param name="culture">the culture info</param>
        /// </summary>
        internal static char GetListSeparator(CultureInfo culture)
        {
            // Only the first character of the culture's list separator is used; an empty separator
            // gives ';'.
            string source = culture.TextInfo.ListSeparator;
            for (int i = 0; i < source.Length; i++)
            {
                return source[i];
            }
            return ';';
        }

        /// <summary>
        /// Convert a string into a <see cref="TableDataContainer"/> by trying out all variations of delimiters and only using the best one.
        /// </summary>
        /// <param name="input">the original string</param>
        /// <param name="culture">the source data's culture info</param>
        /// <param name="dataFormat">the data format</param>
        protected TableDataContainer GetCsvString(string input, CultureInfo culture, string dataFormat)
        {
            List<char> delims = new List<char>();

            // The culture's separator characters come first, then tab, comma and semicolon, with
            // no doubles. On equal results the earlier delimiter wins, as BetterOf keeps the
            // current favorite.
            string listseparators = culture.TextInfo.ListSeparator;

            for (int i = 0; i < listseparators.Length; i++)
            {
                char c = listseparators[i];
                if (!delims.Contains(c)) delims.Add(c);
            }

            if (!delims.Contains('\t')) delims.Add('\t');
            if (!delims.Contains(','))  delims.Add(',');
            if (!delims.Contains(';'))  delims.Add(';');

            TableDataContainer result = null;
            
            foreach (char c in delims)
            {
                    result = BetterOf(result, GetCsvString(input, culture, c, dataFormat));
            }

            return result;
        }

        /// <summary>
        /// Assess whether two data results are comparable and which one has more valuable contents.
        /// </summary>
        /// <param name="favorite">first candidate</param>
        /// <param name="candidate">second candidate</param>
        /// <returns></returns>
        protected TableDataContainer BetterOf(TableDataContainer favorite, TableDataContainer candidate)
        {
            if (favorite == null)
                return candidate;
            if (candidate == null)
                return favorite;

            // counter intuitive - the favorite compares >0 if it contains less data...
            if (favorite.CompareTo(candidate) < 0)
                return candidate;

            return favorite;
        }
        
        /// <summary>
        /// Chops a string source up using a given token into a matrix, also supporting the CRLF format end-of-rows.
        /// </summary>
        /// <param name="source">the source string</param>
        /// <param name="delim">the delimiter char</param>
        /// <param name="varyingLineTokens">out - result of the opearation - whether the lines varied in size,
        /// causing jagged space which is more or less unsupported in USE</param>
        /// <param name="ranIntoMaximum">out - whether we ran into <see cref="MaximumLines"/></param>
        /// <returns>
        /// a 2-dimensional matrix of size r x c containing all data that could be fit in, 
        /// null if something went wrong badly (i.e. invalid format)
        /// </returns>
        private string[,] ChopClipboardData(string source, char delim, out bool varyingLineTokens, out bool ranIntoMaximum)
        {
            varyingLineTokens = false;
            int maxLength = -1;
            string strDelim = new string(delim, 1);
            // White space other than the delimiter and the newline is skipped; those two end a field.
            string rowEnd = new string(new char[]{delim, '\n' });

            ranIntoMaximum = false;
            // we are in very careful mode.
            try
            {
                CharTokenStream stream = new CharTokenStream(source);
                StringBuilder buffer = new StringBuilder(80);
                List<string> columns = new List<string>();
                List<string[]> rows = new List<string[]>();

                stream.JumpOverWhite(strDelim);
                while(true)
                {
                    // The check runs before each new row, so up to MaximumLines + 1 rows are taken
                    // before it stops.
                    if (rows.Count > MaximumLines)
                    {
                        // break and accept what you have - give up on the rest
                        ranIntoMaximum = true;
                        break;
                    }
                    stream.JumpOverWhite(rowEnd);

                    // At end of input a row still being built (one ending in a delimiter) is kept.
                    if (stream.Peek == '\0')
                    {
                        if (columns.Count > 0)
                        {
                            if (maxLength == -1)
                            {
                                maxLength = columns.Count;
                            }
                            else if (maxLength != columns.Count)
                            {
                                varyingLineTokens = true;
                                maxLength = Math.Max(maxLength, columns.Count);
                            }
                            rows.Add(columns.ToArray());
                        }
                        break;
                    }

                    bool withinString = false;
                    char cur = '\0';
                    while ((cur = stream.Next) != '\0')
                    {
                        if (withinString)
                        {
                            if (cur == '\"')
                            {
                                // Inside quotes, a doubled quote stands for one literal quote.
                                if (stream.Peek == '\"')
                                {
                                    // ""
                                    buffer.Append(stream.Next); // das is' ok
                                }
                                else
                                {
                                    // find END QUOTE and stop appending
                                    stream.JumpOverWhite(rowEnd);

                                    cur = stream.Next;
                                    if (cur == delim || cur == '\n' || cur == '\0') break;

                                    // something else??
                                    return null;
                                }
                            }
                            else
                            {
                                // append normally
                                buffer.Append(cur);
                            }
                        }
                        else if (cur == '\"' && buffer.Length == 0 && !withinString)
                        {
                            // start the fun
                            withinString = true;
                        }
                        else if (cur == delim || cur == '\n' || cur == '\0')
                        {
                            // end this token.
                            break;
                        }
                        else
                        {
                            buffer.Append(cur);
                        }
                    }

                    columns.Add(buffer.ToString());
                    buffer.Length = 0;
                    withinString = false;

                    // EOL found? if not, blank buffer
                    if (cur != delim)
                    {
                        // add END LINE
                        if(cur == '\n' || cur == '\0')
                        {
                            // maxLength is the widest row; any difference in row width sets
                            // varyingLineTokens.
                            if (maxLength == -1)
                            {
                                maxLength = columns.Count;
                            }
                            else if (maxLength != columns.Count)
                            {
                                varyingLineTokens = true;
                                maxLength = Math.Max(maxLength, columns.Count);
                            }
                            rows.Add(columns.ToArray());
                            columns.Clear();
                            // White space other than the delimiter is skipped at the start of the next row.
                            stream.JumpOverWhite(strDelim);
                        }
                        else
                        {
                            // unexpected end of a token - the format is invalid
                            return null;
                        }
                    }
                }

                // I ran into end of stream - that's fine.
                
                if (rows.Count == 0)
                    return null;
                
                // build 'real' array now
                string[,] result = new string[rows.Count, maxLength];
                for (int row = 0; row < rows.Count; row++)
                {
                    var fields = rows[row];
                    
                    int i = 0;
                    for (; i<fields.Length; i++) 
                        result[row, i] = fields[i];
                    
                    for (; i<maxLength; i++)
                        result[row, i] = null;
                }

                return result;

            }
            catch
            {
                // if something goes wrong, you don't know the state of your strings...
            }
            return null;
        }

    }
}
