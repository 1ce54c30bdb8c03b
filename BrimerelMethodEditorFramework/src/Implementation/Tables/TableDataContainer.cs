/*
 * Holds one candidate reading of a grid of cell strings and turns it into typed objects for a
 * fixed set of target columns. It also scores how well the data fits, so several candidate
 * readings can be ranked against each other. Grid columns are mapped to target sub-columns in one
 * of two ways: by matching the first row against header names, or, when nothing matches, by
 * position. Each row's cells then flow through Column mappings into one MultiColumnCollector per
 * target, which merges the sub-column pieces and converts them with the column's TypeConverter.
 * Header detection, object conversion and the content-column count are each computed on first
 * access and cached. TableColumnInfo describes a target column, and its collision-energy subclass
 * splits one value into a number sub-column and a type sub-column.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Brimerel.MethodEditor.Framework.Helper;
using Brimerel.MethodEditor.Framework.PropertyGrids;
using Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Presenter;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Views;

namespace Brimerel.MethodEditor.Framework.Implementation.Tables
{
    /// <summary>
    /// CompareTo ranks instances by plausibility: a positive result means this instance is the
    /// better reading of the data.
    /// </summary>
    internal class TableDataContainer : IComparable<TableDataContainer>
    {
        /// <summary>
        /// Indexed as [row, column]. It is never null after construction, because a missing grid
        /// becomes a 0x0 array.
        /// </summary>
        readonly string[,] m_data;
        /// <summary>
        /// Holds one entry per grid column: the target sub-column that column feeds, or null when
        /// it is unmapped. It stays null until header detection has run.
        /// </summary>
        Column[] m_dataColumns;
        bool m_converted;
        /// <summary>
        /// Converted rows, indexed as [row, target column] in the order of m_columns. It stays null
        /// when the grid has no rows or no columns.
        /// </summary>
        object[,] m_objects;
        readonly bool m_varyingTokens;
        readonly TableColumnInfo[] m_columns;
        readonly CultureInfo m_culture;
        /// <summary>
        /// Null until ComputeColumnRedirection runs. It becomes true only when at least one
        /// first-row cell matched a column name.
        /// </summary>
        bool? m_hasHeaderLine;
        /// <summary>
        /// Count of target sub-columns, refreshed every time GetPossibleColumnList runs. CompareTo
        /// reads it only after HasHeaderLine has forced that call.
        /// </summary>
        int m_addressableColumns;
        int? m_contentColumns;
        double? m_quality;
        /// <summary>
        /// Holds one collector per entry of m_columns, at the same index. Each collector is reused
        /// row after row.
        /// </summary>
        readonly MultiColumnCollector[] m_collectors;

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="data">full data for all requested columns</param>
        /// <param name="culture">the culture information for the data</param>
        /// <param name="varyingTokens">flag specifying if the acquisition data allows varying number of tokens per line</param>
        /// <param name="columns">information for each of the requested columns</param>
        /// <param name="delimiter">the cell delimiter used</param>
        /// <param name="dataFormat">the unabridged format of the data</param>
        /// <param name="ranIntoMaximum">flag specifying if the data collection was limited by the maximum value of the host</param>
        internal TableDataContainer(string[,] data, CultureInfo culture, bool varyingTokens, TableColumnInfo[] columns, char delimiter, string dataFormat, bool ranIntoMaximum)
        {
            m_data = data ?? new string[0, 0];
            m_culture = culture;
            m_varyingTokens = varyingTokens;
            m_columns = columns;
            Delimiter = delimiter;
            DataFormat = dataFormat;
            AccessMode = AccessMode.Other;
            RanIntoMaximum = ranIntoMaximum;
            // The columns argument must not be null, because its Length sizes the collector array.
            m_collectors = new MultiColumnCollector[m_columns.Length];
            for (var i = 0; i < m_columns.Length; i++)
            {
                m_collectors[i] = new MultiColumnCollector(m_columns[i], i, culture);
            }
        }

        /// <summary>
        /// Gets the char used to delimit the various columns.
        /// </summary>
        internal char Delimiter
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the format of the data.
        /// </summary>
        internal string DataFormat
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the access mode used when reading the data.
        /// </summary>
        internal AccessMode AccessMode
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a mask of the columns, providing information about non-empty cells within the columns' data.
        /// </summary>
        internal TableField NonEmpty
        {
            get
            {
                // Bits are set only while GetObjects routes cells, so the mask stays None until
                // Objects or Quality has been read. Each bit is the TableField of the target
                // column that owns a sub-column which received text.
                var result = TableField.None;
                if (m_dataColumns != null)
                {
                    foreach (var c in m_dataColumns)
                    {
                        if (c != null && c.NonEmpty)
                        {
                            result |= c.Parent.Column.Column;
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Gets a mask of the columns, providing information which columns have an associated row in the underlying data sheet.
        /// </summary>
        internal TableField Addressed
        {
            get
            {
                // Reflects the current mapping. After header detection with a header row that
                // names two of three targets, only those two fields are set. Before HasHeaderLine
                // has been read, the mask is None.
                var result = TableField.None;
                if (m_dataColumns != null)
                {
                    foreach (var c in m_dataColumns)
                    {
                        if (c != null)
                        {
                            result |= c.Parent.Column.Column;
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Gets the count of rows and columns of the underlying data sheet.
        /// </summary>
        internal Size DataSize => new Size(m_data.GetLength(1), m_data.GetLength(0));

        /// <summary>
        /// Returns the first column of the first data row, skipping the header row when one is
        /// detected.
        /// </summary>
        internal string FirstDataCell
        {
            get
            {
                var size = DataSize;
                var count = size.Height;
                // A grid with a single row that is recognised as a header has no data rows, so the
                // result is null.
                if (count == 0 || (count == 1 && HasHeaderLine))
                {
                    return null;
                }

                return HasHeaderLine ? m_data[1, 0] : m_data[0, 0];
            }
        }

        /// <summary>
        /// Gets a flag indicating if the entire data could be read or if reading reached technical system data limits.
        /// </summary>
        internal bool RanIntoMaximum
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the underlying data as objects.
        /// </summary>
        internal object[,] Objects
        {
            get
            {
                // Conversion runs once. For an empty grid the result stays null.
                if (!m_converted)
                {
                    GetObjects();
                }

                return m_objects;
            }
        }

        /// <summary>
        /// Gets a flag indicating if the number of tokens in the underlying data varies from line to line.
        /// </summary>
        internal bool VaryingTokens => m_varyingTokens;

        /// <summary>
        /// Gets an array containing information about the various columns.
        /// </summary>
        internal TableColumnInfo[] Columns => m_columns;

        /// <summary>
        /// Gets an array of collectors used to collect content of composite columns.
        /// </summary>
        MultiColumnCollector[] Collectors => m_collectors;

        /// <summary>
        /// The culture information used when converting the data into objects.
        /// </summary>
        internal CultureInfo Culture => m_culture;

        /// <summary>
        /// The quality of the underlying data as objects.
        /// </summary>
        internal double Quality
        {
            get
            {
                if (!m_converted)
                {
                    GetObjects();
                }

                // GetObjects assigns double.MinValue before any early return, so the nullable
                // always has a value here, and an empty grid scores MinValue.
                return m_quality.Value;
            }
        }

        /// <summary>
        /// Gets the number of columns in the underlying data, that actually have content in any of the available rows.
        /// </summary>
        int ContentColumns
        {
            get
            {
                // Counts columns up to the right-most non-empty cell of any row, ignoring trailing
                // empty cells. The result is cached.
                if (!m_contentColumns.HasValue)
                {
                    var size = DataSize;
                    var columns = 0;
                    if (m_data != null)
                    {
                        int w = size.Width;
                        for (var i = 0; i < size.Height; i++)
                        {
                            var j = w;
                            // Scans each row from the right. For a row of width 5 holding "a", "b"
                            // and three empty cells, j stops at 2.
                            for (; j > 0; j--)
                            {
                                if (!string.IsNullOrEmpty(m_data[i, j - 1]))
                                {
                                    break;
                                }
                            }
                            columns = Math.Max(columns, j);
                            // Once some row reaches full width no larger value is possible, so the
                            // scan stops early.
                            if (columns == w)
                            {
                                break;
                            }
                        }
                    }
                    m_contentColumns = columns;
                }

                return m_contentColumns.Value;
            }
        }

        /// <summary>
        /// Sorts the data columns by the column's visible index.
        /// </summary>
        /// <returns>a list of possible columns to connect data columns to</returns>
        private List<Column> GetPossibleColumnList()
        {
            // Targets are taken in visible order, and each one expands to its sub-columns in
            // SubColumns order. Each call builds fresh Column objects with cleared NonEmpty flags.
            var columns = new List<MultiColumnCollector>(from n in m_collectors orderby n.Column.VisibleIndex select n);
            var possibleColumns = new List<Column>(columns.Count + 1);
            foreach (var column in columns)
            {
                foreach (var subColumn in column.Column.SubColumns)
                {
                    possibleColumns.Add(new Column(column, subColumn));
                }
            }
            // CompareTo checks ContentColumns against this count.
            m_addressableColumns = possibleColumns.Count;
            return possibleColumns;
        }

        /// <summary>
        /// Connects acquired data columns to the specified target columns in the given order.
        /// </summary>
        private void SetTrivialColumnRedirection()
        {
            // The positional mapping always means no header row. ComputeColumnRedirection
            // overrides this only when a name matches.
            m_hasHeaderLine = false;
            var possibleColumns = GetPossibleColumnList();
            var size = DataSize;
            m_dataColumns = new Column[size.Width];
            for (var i = 0; i < m_dataColumns.Length; i++)
            {
                // Grid columns beyond the number of sub-columns stay unmapped. With 3 sub-columns
                // and 5 grid columns, columns 3 and 4 get null.
                if (i >= possibleColumns.Count)
                {
                    m_dataColumns[i] = null;
                    continue;
                }

                m_dataColumns[i] = possibleColumns[i];
            }
        }

        /// <summary>
        /// Connects acquired data columns to the specified target columns by identifying names in the header line of the data.
        /// </summary>
        private void ComputeColumnRedirection()
        {
            // The positional mapping is installed first, so it remains in place, with
            // m_hasHeaderLine false, when no header cell matches or the grid is empty.
            SetTrivialColumnRedirection();
            var size = DataSize;
            if (m_data == null || size.Height == 0 || size.Width == 0)
            {
                // pointless
                return;
            }

            var converter = new SingleLineTextConverter();

            var possibleColumns = GetPossibleColumnList();
            var dataColumns = new Column[size.Width];

            for (var i = 0; i < dataColumns.Length; i++)
            {
                // Header cells pass through SingleLineTextConverter, the same converter that
                // Column applies to its own names, before they are compared.
                var columnName = converter.ConvertFromString(m_data[0, i]).ToString();
                Column bestFit = null;
                foreach (var possible in possibleColumns)
                {
                    // The first sub-column whose names match wins.
                    if (possible.NameMatches(columnName, Culture))
                    {
                        bestFit = possible;
                        m_hasHeaderLine = true;
                        break;
                    }
                }

                if (bestFit != null)
                {
                    // Removing the match stops a second header cell from claiming the same target.
                    // A duplicated header name therefore leaves the second cell unmapped.
                    possibleColumns.Remove(bestFit);
                }
                dataColumns[i] = bestFit;
            }

            // The header mapping replaces the positional one only when something matched. Header
            // cells that matched nothing map to null, and their data later costs quality.
            if (m_hasHeaderLine.Value)
            {
                m_dataColumns = dataColumns;
            }
        }

        /// <summary>
        /// Gets a flag indicating if there seems to be some sort of standard columns header line.
        /// </summary>
        internal bool HasHeaderLine
        {
            get
            {
                if (!m_hasHeaderLine.HasValue)
                {
                    // Also builds m_dataColumns, which GetObjects and the masks depend on.
                    ComputeColumnRedirection();
                }

                return m_hasHeaderLine.Value;
            }
        }

        /// <summary>
        /// Turns the underlying data into objects as required and gathers information about data quality.
        /// </summary>
        private void GetObjects()
        {
            if (m_converted) // derived object(s) ready yet?
            {
                return;
            }

            // The flag is set before converting, so conversion runs at most once, even if it
            // returns early.
            m_converted = true;
            m_quality = double.MinValue;

            int i;
            var size = DataSize;
            if (m_data == null || size.Height == 0 || size.Width == 0)
            {
                // pointless
                return;
            }

            double quality = 0;
            i = 0;
            // Reading HasHeaderLine here also guarantees that m_dataColumns exists before the row
            // loop indexes it.
            if (HasHeaderLine)
            {
                i = 1;
                // A recognised header earns a bonus of one point per grid column, and the header
                // row itself is skipped.
                quality = size.Width;
            }

            var rowData = new List<object[]>(size.Height);

            for (; i < size.Height; i++)
            {
                var anyOfLine = false;
                for (var j = 0; j < size.Width; j++)
                {
                    var data = m_data[i, j];
                    if (string.IsNullOrEmpty(data))
                    {
                        continue;
                    }

                    // A filled cell with no target costs 2 points and is not routed anywhere.
                    var column = j < m_dataColumns.Length ? m_dataColumns[j] : null;
                    if (column == null)
                    {
                        // missing column reference, lay a stigma...
                        quality -= 2;
                        continue;
                    }

                    // Each mapped filled cell pushes its text into its target's collector and
                    // earns 1 point.
                    column.GatheringData(data);
                    quality++;
                    anyOfLine = true;
                }

                // A row with no routed cell costs 0.9 points and is left out of the result, so
                // blank lines do not produce empty objects.
                if (!anyOfLine)
                {
                    quality -= 0.9;
                    continue;
                }

                var line = new object[m_columns.Length];
                // Gather resets each collector, so every row starts fresh. Collectors that
                // received nothing in this row yield null.
                for (var j = 0; j < m_columns.Length; j++)
                {
                    object outcome;
                    try
                    {
                        // Merge may throw, for example for a duplicated collision-energy
                        // sub-column. That costs 1 point and leaves the cell null.
                        outcome = m_collectors[j].Gather();
                    }
                    catch
                    {
                        quality--;
                        continue;
                    }

                    if (outcome == null)
                    {
                        // A missing value costs 0.2 points, but only for required columns.
                        if (m_columns[j].Required)
                        {
                            quality -= 0.2;
                        }
                        continue;
                    }

                    try
                    {
                        string gatheredString;
                        // A merged cell that already carries a typed object is used as is, with no
                        // string conversion.
                        if (outcome is ICellData cell)
                        {
                            if (cell.Data != null)
                            {
                                line[j] = cell.Data;
                                continue;
                            }

                            // Text is preferred over InvariantText. A null result here makes
                            // TryGetObject fall back to the column default.
                            gatheredString = cell.Text ?? cell.InvariantText;
                        }
                        else
                        {
                            gatheredString = outcome.ToString();
                        }

                        // retrieve object as wanted by FW...
                        var exception = m_collectors[j].TryGetObject(gatheredString, out line[j]);
                        // A reported conversion failure costs 1 point. Exceptions thrown by the
                        // converter are caught below at the same cost.
                        if (exception != null)
                        {
                            quality--;
                        }
                    }
                    catch
                    {
                        quality--;
                    }
                }

                rowData.Add(line);
            }
            // Kept rows are packed into a rectangular array. Dropped blank rows do not leave gaps.
            m_objects = new object[rowData.Count, m_columns.Length];
            for (i = 0; i < rowData.Count; i++)
            {
                var line = rowData[i];
                for (var j = 0; j < m_columns.Length; j++)
                {
                    m_objects[i, j] = line[j];
                }
            }

            // Header matches double the score. For example, a header over 3 columns plus 2 fully
            // mapped, cleanly converted rows gives 3 + 6 = 9, which becomes 18.
            quality *= HasHeaderLine ? 2 : 1;
            m_quality = quality;
        }

        /// <summary>
        /// Collector of subsequent sub columns.
        /// </summary>
        class MultiColumnCollector
        {
            readonly CultureInfo m_culture;
            readonly TableColumnInfo m_column;
            readonly int m_objectIndex;
            /// <summary>
            /// Copied from the column. When true, sub-column pieces are listed and merged;
            /// otherwise only a single string is held.
            /// </summary>
            readonly bool m_needsTranslation;
            /// <summary>
            /// Holds the last string added in the current row. Because each target sub-column is
            /// mapped to at most one grid column, there is no earlier value to lose.
            /// </summary>
            string m_objectSource;
            bool m_defaultIsValueType;
            /// <summary>
            /// The object a required column converts an empty string into. It stays null for
            /// optional columns or when that conversion fails.
            /// </summary>
            object m_default;
            ICloneable m_defaultCloneSource;
            readonly List<KeyValuePair<ITableColumnHeaderInfo, string>> m_list;

            internal MultiColumnCollector(TableColumnInfo tableColumnInfo, int objectIndex, CultureInfo culture)
            {
                m_culture = culture;
                m_column = tableColumnInfo;
                m_needsTranslation = m_column.NeedsTranslation;
                if (m_needsTranslation)
                {
                    // The list exists only for merged columns. Add and Gather touch it only under
                    // the same flag.
                    m_list = new List<KeyValuePair<ITableColumnHeaderInfo, string>>(tableColumnInfo.SubColumns.Length);
                }
                m_objectIndex = objectIndex;
                m_objectSource = null;
                SetDefault(m_culture);
            }

            private void SetDefault(CultureInfo culture)
            {
                // Works out the fallback that TryGetObject uses for rows whose gathered text is
                // null.
                m_defaultIsValueType = false;
                m_defaultCloneSource = null;
                try
                {
                    if (m_column.Required)
                    {
                        try
                        {
                            // Converts an empty string with the column converter. A failure simply
                            // leaves m_default null.
                            m_default = m_column.Converter.ConvertFromString(null, culture, String.Empty);
                        }
                        catch
                        {
                            //ignore, because we did not find the object, because we had no chance to do so
                        }
                    }
                }
                catch
                {
                    //ignore, because we did not find the object, because we had no chance to do so
                }

                if (m_default != null)
                {
                    // A cloneable default can be handed out as a fresh copy each time. A
                    // value-type default is recomputed instead of being shared.
                    m_defaultCloneSource = m_default as ICloneable;
                    m_defaultIsValueType = m_default.GetType().IsValueType;
                }
                else
                {
                    m_defaultCloneSource = null;
                    m_defaultIsValueType = false;
                }
            }

            /// <summary>
            /// Gathers the content of the subcolumns and merges them (if applicable) to gain a single value.
            /// </summary>
            /// <returns>the gathered and merged object</returns>
            internal object Gather()
            {
                object outcome;
                if (m_needsTranslation)
                {
                    // Merge receives every piece gathered for this row. Clearing the list
                    // afterwards readies it for the next row, even when Merge returns null.
                    outcome = m_column.Merge(m_culture, m_list);
                    m_list.Clear();
                }
                else
                {
                    // Hands out and clears the single held string, so a row that fills nothing
                    // yields null.
                    outcome = m_objectSource;
                    m_objectSource = null;
                }

                return outcome;
            }

            /// <summary>
            /// Accepts data for a particular subcolumn.
            /// </summary>
            /// <param name="data">data for the subcolumn</param>
            /// <param name="subColumn">subcolumn information</param>
            internal void Add(string data, ITableColumnHeaderInfo subColumn)
            {
                if (m_needsTranslation)
                {
                    // Pieces stay in arrival order, paired with the sub-column they came from.
                    m_list.Add(new KeyValuePair<ITableColumnHeaderInfo, string>(subColumn, data));
                }
                else
                {
                    m_objectSource = data;
                }
            }

            /// <summary>
            /// Tries to convert a given string of text into an (final) object by using the column's value conversion rules.
            /// </summary>
            /// <param name="gatheredString">the string to convert, may be null</param>
            /// <param name="outcome">returns the converted object or the default value if the string is null or parsing fails unrecoverably</param>
            /// <returns>null on success, otherwise an exception object containing details</returns>
            internal Exception TryGetObject(string gatheredString, out object outcome)
            {
                // Non-null text is converted directly. When the column converter implements
                // ITestValue, its TryConvertFrom reports failure as a returned exception instead
                // of throwing.
                if (gatheredString != null)
                {
                    if (m_column.TestValue != null)
                    {
                        if (!(m_column.TestValue.TryConvertFrom(null, m_culture, gatheredString, out outcome) is Exception thrownWhileConverting))
                        {
                            return null;
                        }
                        return thrownWhileConverting;
                    }
                    // Without ITestValue, a failing conversion throws here, and GetObjects catches
                    // it.
                    outcome = m_column.Converter.ConvertFromString(null, m_culture, gatheredString);
                    return null;
                }
                // Null text falls back in stages: first a clone of a cloneable default, then a
                // fresh conversion of an empty string, then, for value-type defaults, another
                // conversion, and finally the stored default itself.
                if (m_defaultCloneSource != null)
                {
                    try
                    {
                        // A clone gives each row its own instance, so rows never share one mutable
                        // default.
                        outcome = m_defaultCloneSource.Clone();
                        return null;
                    }
                    catch
                    {
                        //fallthrough intended
                    }
                    try
                    {
                        if (m_column.TestValue != null)
                        {
                            if (!(m_column.TestValue.TryConvertFrom(null, m_culture, String.Empty, out outcome) is Exception thrownWhileConverting))
                            {
                                return null;
                            }
                            return thrownWhileConverting;
                        }
                        outcome = m_column.Converter.ConvertFromString(null, m_culture, String.Empty);
                        return null;
                    }
                    catch
                    {
                        //fallthrough intended
                    }
                }
                if (m_defaultIsValueType)
                {
                    try
                    {
                        if (m_column.TestValue != null)
                        {
                            if (!(m_column.TestValue.TryConvertFrom(null, m_culture, String.Empty, out outcome) is Exception thrownWhileConverting))
                            {
                                return null;
                            }
                            return thrownWhileConverting;
                        }
                        outcome = m_column.Converter.ConvertFromString(null, m_culture, String.Empty);
                        return null;
                    }
                    catch
                    {
                        //fallthrough intended
                    }
                    // If a value-type default can no longer be rebuilt, the cell stays null
                    // instead of reusing the stored value.
                    outcome = null;
                    return null;
                }
                // Non-cloneable reference defaults return the same stored instance for every row.
                // For optional columns this is null.
                outcome = m_default;
                return null;
            }

            internal TableColumnInfo Column => m_column;
        }

        /// <summary>
        /// Mapping between data columns and column header columns.
        /// </summary>
        class Column
        {
            private readonly MultiColumnCollector m_parent;
            /// <summary>
            /// The target sub-column this grid column feeds. It is passed along with every piece,
            /// so merged columns know which part they received.
            /// </summary>
            private readonly ITableColumnHeaderInfo m_column;
            readonly string[] m_names;
            private bool m_nonEmpty;

            internal Column(MultiColumnCollector parent, ITableColumnHeaderInfo column)
            {
                m_parent = parent;
                m_column = column;
                m_nonEmpty = false;

                // The recognised names are the header plus any accepted alternatives, normalised
                // the same way as header cells. Empty results are dropped, so an empty header can
                // never match.
                var converter = new SingleLineTextConverter();
                var list = new List<string>();
                var name = converter.ConvertFromString(column.Header).ToString() ?? "";
                if (name.Length > 0)
                {
                    list.Add(name);
                }

                if (column.AcceptedHeaderNames != null)
                {
                    foreach (var assumedName in column.AcceptedHeaderNames)
                    {
                        name = converter.ConvertFromString(assumedName).ToString() ?? "";
                        if (name.Length > 0)
                        {
                            list.Add(name);
                        }
                    }
                }

                m_names = list.ToArray();
            }

            internal void GatheringData(string content)
            {
                // Becomes true once any row delivers text. GetObjects passes only non-empty cells,
                // so the first routed cell sets it.
                m_nonEmpty |= !string.IsNullOrEmpty(content);

                m_parent.Add(content, m_column);
            }

            internal bool NonEmpty => m_nonEmpty;

            internal ITableColumnHeaderInfo ColumnHeader => m_column;

            internal MultiColumnCollector Parent => m_parent;

            internal bool NameMatches(string candidate, CultureInfo culture)
            {
                foreach (var name in m_names)
                {
                    // Names are compared case-insensitively under the given culture.
                    if (string.Compare(name, candidate, true, culture) == 0)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Compares this container with another one to determine which interpretation of the data is more plausible.
        /// </summary>
        public int CompareTo(TableDataContainer other)
        {
            // Any instance outranks null.
            if (other == null)
            {
                return 1;
            }

            // first check for compatibility of column layout...
            var identical = Columns.Length == other.Columns.Length;
            if (identical)
            {
                for (var i = 0; i < Columns.Length; i++)
                {
                    // Columns are compared pairwise by field, converter instance, header, required
                    // and visible flags, and visible index.
                    if (m_columns[i].Column != other.m_columns[i].Column
                        || m_columns[i].Converter != other.m_columns[i].Converter
                        || m_columns[i].Header != other.m_columns[i].Header
                        || m_columns[i].Required != other.m_columns[i].Required
                        || m_columns[i].Visible != other.m_columns[i].Visible
                        || m_columns[i].VisibleIndex != other.m_columns[i].VisibleIndex)
                    {
                        identical = false;
                    }
                }
            }
            if (!identical)
            {
                // Instances built from different column layouts cannot be ranked.
                throw new ArgumentException("Other table has to base on same column layout.");
            }

            // proceed with decision...

            if (m_data == null)
            {
                if (other.m_data != null)
                {
                    return -1;
                }
                return 0;
            }
            if (other.m_data == null)
            {
                return 1;
            }

            // A grid whose lines have a varying number of tokens loses to one with a uniform
            // count.
            if (VaryingTokens && !other.VaryingTokens)
            {
                return -1;
            }
            if (!VaryingTokens && other.VaryingTokens)
            {
                return 1;
            }
            if (VaryingTokens && other.VaryingTokens)
            {
                // When both vary, the grid with more content columns wins. For example, 4 against
                // 3 gives +1.
                var temp = Math.Sign(ContentColumns - other.ContentColumns);
                if (temp != 0)
                {
                    return temp;
                }
            }

            // A detected header row outranks its absence. This read also runs
            // GetPossibleColumnList, which fills m_addressableColumns for the next test.
            if (HasHeaderLine && !other.HasHeaderLine)
            {
                return 1;
            }
            if (!HasHeaderLine && other.HasHeaderLine)
            {
                return -1;
            }

            // A grid whose content fits within the number of addressable sub-columns beats one
            // that overflows it. Both sides are measured against this instance's count.
            if (ContentColumns <= m_addressableColumns && other.ContentColumns > m_addressableColumns)
            {
                return 1;
            }
            if (ContentColumns > m_addressableColumns && other.ContentColumns <= m_addressableColumns)
            {
                return -1;
            }

            // As the last criterion, the higher conversion score wins. Reading Quality may trigger
            // the full conversion.
            var q = Math.Sign(Quality - other.Quality);
            if (q != 0)
            {
                return q;
            }

            return 0;
        }
    }

    /// <summary>
    /// Defines a table's columns.
    /// </summary>
    public class TableColumnInfo : ITableColumnInfo, ITableColumnHeaderInfo, ITableSplitColumnInfo
    {
        private readonly TableField m_column;
        private readonly bool m_visible;
        private readonly bool m_required;
        private readonly string m_name;
        private readonly string m_unit;
        private readonly string m_header;
        private readonly string m_tooltip;
        private readonly string[] m_acceptedHeaderNames;
        private readonly int m_coreIndex;
        private readonly TypeConverter m_converter;
        /// <summary>
        /// Non-null only when the converter also implements ITestValue. TryGetObject then uses the
        /// non-throwing conversion path.
        /// </summary>
        private readonly ITestValue m_testValue;
        private IToolbox m_toolbox;

        internal TableColumnInfo(TableField column, bool visible, bool required, string name, string unit, string header, string tooltip, string[] acceptedHeaderNames, int coreIndex, int visibleIndex, TypeConverter converter)
        {
            m_column = column;
            m_visible = visible;
            m_required = required;
            m_name = name;
            m_unit = unit;
            m_header = header;
            m_tooltip = tooltip;
            m_acceptedHeaderNames = acceptedHeaderNames;
            m_coreIndex = coreIndex;
            VisibleIndex = visibleIndex;
            m_converter = converter;
            m_testValue = converter as ITestValue;
            NeedsTranslation = false;
            // A plain column is its own single sub-column and is never merged.
            SubColumns = new ITableColumnHeaderInfo[1] { this };
            // Numeric fields start with an empty format specifier, which the Toolbox setter later
            // refines. All other fields get null.
            if ((column & (TableField.Mass | TableField.RetentionStart | TableField.RetentionEnd | TableField.NormalizedCollisionEnergy | TableField.DeltaMz | TableField.SourceCid | TableField.HighEnergyColliosionDissociation)) != 0)
            {
                HtmlNumericFormatSpecifier = "";
            }
            else
            {
                HtmlNumericFormatSpecifier = null;
            }
        }

        /// <summary>
        /// Provides a clone of this instance.
        /// </summary>
        internal virtual TableColumnInfo Clone()
        {
            // The object initializer assigns HtmlNumericFormatSpecifier before Toolbox, so a
            // non-null toolbox recomputes the specifier afterwards.
            return new TableColumnInfo(Column, Visible, Required, Name, Unit, Header, Tooltip, AcceptedHeaderNames, CoreIndex, VisibleIndex, Converter)
            {
                HtmlNumericFormatSpecifier = HtmlNumericFormatSpecifier,
                Toolbox = Toolbox
            };
        }

        internal static TableColumnInfo CreateFrom(ITableColumnInfo source)
        {
            // TableColumnInfo instances clone through the virtual Clone, which keeps derived types
            // and their settings.
            if (source is TableColumnInfo info)
            {
                return info.Clone();
            }

            // Any other ITableColumnInfo implementation is copied into a plain TableColumnInfo,
            // without a toolbox.
            return new TableColumnInfo(source.Column, source.Visible, source.Required, source.Name, source.Unit, source.Header, source.Tooltip, source.AcceptedHeaderNames, source.CoreIndex, source.VisibleIndex, source.Converter);
        }

        internal static List<TableColumnInfo> CreateFrom(IEnumerable<ITableColumnInfo> source)
        {
            var result = new List<TableColumnInfo>();

            foreach (var column in source)
            {
                result.Add(CreateFrom(column));
            }
            return result;
        }

        public TableField Column => m_column;

        public bool Visible => m_visible;

        public bool Required => m_required;

        public string Name => m_name;

        public string Unit => m_unit;

        public string Header => m_header;

        public string Tooltip => m_tooltip;

        public string[] AcceptedHeaderNames => m_acceptedHeaderNames;

        public int CoreIndex => m_coreIndex;

        public int VisibleIndex { get; internal set; }

        public TypeConverter Converter => m_converter;

        public string HtmlNumericFormatSpecifier { get; protected set; }

        public virtual IToolbox Toolbox
        {
            get => m_toolbox;
            set
            {
                m_toolbox = value;
                // Assigning null stores it but leaves the format specifier unchanged.
                if (Toolbox != null)
                {
                    var instrumentValues = Toolbox.InstrumentValues;
                    // Stays -1 for fields not listed below, which leaves their specifier as it is.
                    var fractions = -1;
                    switch (Column)
                    {
                        case TableField.Mass:
                            fractions = instrumentValues.MassRangeFractionsValue;
                            break;
                        case TableField.DeltaMz:
                            fractions = instrumentValues.DeltaMzFractions;
                            break;
                        case TableField.RetentionStart:
                        case TableField.RetentionEnd:
                        {
                            // not directly possible to access the value for retention time per table column - but it will be in-line...
                            fractions = 2;
                            break;
                        }
                        case TableField.NormalizedCollisionEnergy:
                        case TableField.HighEnergyColliosionDissociation:
                        {
                            // there is no divided direct access for collision energy fractions - but we can determine them as mixed access will never be supported
                            fractions = 0;
                            break;
                        }
                        case TableField.SourceCid:
                            fractions = instrumentValues.SourceCidFractions;
                            break;
                    }
                    if (fractions == 0)
                    {
                        HtmlNumericFormatSpecifier = "0";
                    }
                    else if (fractions > 0)
                    {
                        // Builds a fixed-decimal pattern. For example, 3 fractions give @"0\.000",
                        // where the escaped dot is a literal point.
                        HtmlNumericFormatSpecifier = @"0\." + new string('0', fractions);
                    }
                    // The new toolbox is passed on to the other sub-columns. A plain column lists
                    // only itself, so this matters only for split columns.
                    foreach (var ch in SubColumns)
                    {
                        if (ch != this)
                        {
                            ch.Toolbox = value;
                        }
                    }
                }
            }
        }

        public TableColumnInfo Master => this;

        public bool NeedsTranslation { get; protected set; }

        public ITableColumnHeaderInfo[] SubColumns { get; protected set; }

        public virtual string GetPiece(CultureInfo culture, ICellData item, ITableColumnHeaderInfo subColumn)
        {
            // Only the column itself is a valid sub-column here. Typed data is formatted with the
            // converter; otherwise Text is preferred over InvariantText.
            if (subColumn == this)
            {
                if (item == null)
                {
                    return null;
                }
                var foundFromCell = item.Data;
                if (foundFromCell != null)
                {
                    return Converter.ConvertToString(foundFromCell);
                }
                return item.Text ?? item.InvariantText;
            }
            throw new ArgumentException("unknown sub-column");
        }

        public virtual ICellData Merge(CultureInfo culture, List<KeyValuePair<ITableColumnHeaderInfo, string>> set)
        {
            // No pieces means no value. Otherwise exactly one piece, keyed by this column, is
            // required.
            if (set == null || set.Count == 0)
            {
                return null;
            }
            if (set.Count != 1 || set[0].Key != this)
            {
                throw new ArgumentException("unknown sub-column or invalid count of sub-columns");
            }

            // The raw string is wrapped without converting it. GetObjects converts it later
            // through TryGetObject.
            return new SimpleCellData(set[0].Value, null, null);
        }

        internal ITestValue TestValue => m_testValue;
    }

    /// <summary>
    /// A collision-energy column whose value is split across a number sub-column and a type
    /// sub-column.
    /// </summary>
    internal class TableFragmentationEnergyColumnInfo : TableColumnInfo
    {
        private readonly FragmentationEnergyCore m_core;
        private readonly FragmentationEnergyType m_type;

        internal TableFragmentationEnergyColumnInfo(bool visible, bool required, string name, string unit, string header, string tooltip, string[] acceptedHeaderNames, int coreIndex, int visibleIndex, TypeConverter converter)
            : base(TableField.CollisionEnergy, visible, required, name, unit, header, tooltip, acceptedHeaderNames, coreIndex, visibleIndex, converter)
        {
            m_core = new FragmentationEnergyCore(this);
            m_type = new FragmentationEnergyType(this);
            // The number sub-column comes before the type sub-column, so positional mapping
            // assigns the number to the earlier grid column.
            SubColumns = new ITableColumnHeaderInfo[2] { m_core, m_type };
            // Tells the collector to list pieces and call Merge, instead of keeping a single
            // string.
            NeedsTranslation = true;
        }

        internal override TableColumnInfo Clone()
        {
            var clone = new TableFragmentationEnergyColumnInfo(Visible, Required, Name, Unit, Header, Tooltip, AcceptedHeaderNames, CoreIndex, VisibleIndex, Converter)
            {
                FractionalDigits = FractionalDigits,
                DefaultMode = DefaultMode,
                HtmlNumericFormatSpecifier = HtmlNumericFormatSpecifier
            };
            // The overriding setter reads value.InstrumentValues without a null check, so a null
            // toolbox is not passed on.
            if (Toolbox != null)
            {
                clone.Toolbox = Toolbox;
            }
            return clone;
        }

        public override string GetPiece(CultureInfo culture, ICellData item, ITableColumnHeaderInfo subColumn)
        {
            if (item == null)
            {
                return null;
            }

            // Uses typed data directly when present. Otherwise it parses invariant text, and
            // returns null when no INumberWithUnit results.
            var foundFromCell = item.Data as INumberWithUnit;

            if (foundFromCell == null)
            {
                string gatheredString = null;

                var got = item.Data;
                if (got != null)
                {
                    gatheredString = Converter.ConvertToInvariantString(got);
                }
                else
                {
                    gatheredString = item.InvariantText ?? item.Text;
                    if (gatheredString == null)
                    {
                        return null;
                    }
                }

                foundFromCell = Converter.ConvertFrom(null, CultureInfo.InvariantCulture, gatheredString) as INumberWithUnit;
                if (foundFromCell == null)
                {
                    return null;
                }
            }

            var value = CollisionEnergyHelper.Convert(foundFromCell);
            var core = CollisionEnergyHelper.Format(value, culture, out var appliedMode);

            // The number sub-column gets the formatted value.
            if (subColumn == m_core)
            {
                return core;
            }

            if (subColumn == m_type)
            {
                // The type sub-column gets "NCE" or "CE", depending on the mode Format actually
                // applied. Other modes give null.
                switch (appliedMode)
                {
                    case CollisionEnergyMode.Normalized:
                        return "NCE";
                    case CollisionEnergyMode.Unnormalized:
                        return "CE";
                }
            }

            return null;
        }

        public override ICellData Merge(CultureInfo culture, List<KeyValuePair<ITableColumnHeaderInfo, string>> set)
        {
            if (set == null || set.Count == 0)
            {
                return null;
            }

            var core = (string)null;
            var type = DefaultMode;
            var foundCore = false;
            var foundType = false;
            // Each sub-column may appear at most once per row. A repeat throws, and GetObjects
            // counts that as a failure.
            foreach (var pair in set)
            {
                if (pair.Key == m_core)
                {
                    if (foundCore)
                    {
                        throw new ArgumentException("sub-column \"" + m_core.Header + "\" found twice");
                    }
                    foundCore = true;
                    core = pair.Value;
                }
                else if (pair.Key == m_type)
                {
                    if (foundType)
                    {
                        throw new ArgumentException("sub-column \"" + m_type.Header + "\" found twice");
                    }
                    foundType = true;
                    // Type text is trimmed and upper-cased. For example, " nce " selects
                    // Normalized, and an empty cell keeps DefaultMode.
                    switch ((pair.Value ?? "").Trim().ToUpperInvariant())
                    {
                        case "":
                            // empty text means use default - which we have already...
                            break;
                        case "CE":
                            type = CollisionEnergyMode.Unnormalized;
                            break;
                        case "NCE":
                            type = CollisionEnergyMode.Normalized;
                            break;
                        default:
                            // An unrecognised type word makes the whole value null, instead of
                            // guessing a mode.
                            return null;
                    }
                }
            }
            if (!foundCore)
            {
                // A row that supplies only the type sub-column yields no value.
                return null;
            }

            // Parses with the column's FractionalDigits and the selected mode. For example, "25"
            // with type "NCE" parses as a normalized energy.
            if (!CollisionEnergyHelper.TryParse(core, out var value, culture, FractionalDigits, type))
            {
                return null;
            }

            return new RichTableCell(CollisionEnergyHelper.Convert(value), Converter);
        }

        internal int FractionalDigits { get; set; }

        internal CollisionEnergyMode DefaultMode { get; set; }

        public override IToolbox Toolbox
        {
            set
            {
                // Uses the instrument's default mode when it names one of the two modes. Otherwise
                // Normalized is preferred, then Unnormalized, depending on which the instrument
                // supports.
                DefaultMode = value.InstrumentValues.CollisionEnergyModeDefault;
                switch (DefaultMode)
                {
                    case CollisionEnergyMode.Normalized:       // fall through intentional
                    case CollisionEnergyMode.Unnormalized:
                        FractionalDigits = value.InstrumentValues.GetCollisionEnergyFractions(DefaultMode);
                        break;
                    default:
                        if ((value.InstrumentValues.CollisionEnergyMode & CollisionEnergyMode.Normalized) != 0)
                        {
                            DefaultMode = CollisionEnergyMode.Normalized;
                            FractionalDigits = value.InstrumentValues.GetCollisionEnergyFractions(CollisionEnergyMode.Normalized);
                            break;
                        }
                        if ((value.InstrumentValues.CollisionEnergyMode & CollisionEnergyMode.Unnormalized) != 0)
                        {
                            DefaultMode = CollisionEnergyMode.Unnormalized;
                            FractionalDigits = value.InstrumentValues.GetCollisionEnergyFractions(CollisionEnergyMode.Unnormalized);
                            break;
                        }
                        // A collision-energy column cannot work without at least one supported
                        // mode.
                        throw new InvalidOperationException("Collision energy column active, but no collision energy mode supported.");
                }
                HtmlNumericFormatSpecifier = "";
                // The base setter leaves this empty specifier as is, because CollisionEnergy is
                // not in its switch. It then passes the toolbox to both sub-columns, which derive
                // their own specifiers.
                base.Toolbox = value;
            }
        }

        /// <summary>
        /// The type sub-column carries words, not numbers, so it has a null specifier and ignores
        /// toolbox changes.
        /// </summary>
        private class FragmentationEnergyType : FragmentationEnergyCore
        {
            internal FragmentationEnergyType(TableFragmentationEnergyColumnInfo master)
                : base(master)
            {
                AcceptedHeaderNames = new string[0];
                // Matches only the master header followed by " type"; for example, "X" becomes "X
                // type". It accepts no alternative names.
                Header += " type";
                HtmlNumericFormatSpecifier = null;
            }

            /// <summary>
            /// An empty setter keeps the null specifier that the constructor set.
            /// </summary>
            public override IToolbox Toolbox { set { } }
        }

        private class FragmentationEnergyCore : ITableColumnHeaderInfo
        {
            internal FragmentationEnergyCore(TableFragmentationEnergyColumnInfo master)
            {
                // The number sub-column shares the master's header and accepted names, so header
                // matching routes the master's own header text to it.
                AcceptedHeaderNames = master.AcceptedHeaderNames;
                Column = master.Column;
                Header = master.Header;
                Visible = master.Visible;
                Master = master;
                HtmlNumericFormatSpecifier = "";
            }

            public string[] AcceptedHeaderNames { get; protected set; }

            public TableField Column { get; private set; }

            public string Header { get; protected set; }

            public bool Visible { get; private set; }

            public TableColumnInfo Master { get; private set; }

            public string HtmlNumericFormatSpecifier { get; protected set; }

            public virtual IToolbox Toolbox
            {
                set
                {
                    // The constructor only accepts a TableFragmentationEnergyColumnInfo, so this
                    // cast holds. The specifier follows the digits that the master's setter has
                    // just chosen.
                    var f = ((TableFragmentationEnergyColumnInfo)Master).FractionalDigits;
                    if (f == 0)
                    {
                        HtmlNumericFormatSpecifier = "0";
                        return;
                    }
                    HtmlNumericFormatSpecifier = @"0\." + new string('0', f);
                }
            }
        }
    }
}
