/*
 * Loads a table file as if its text had been pasted, filling the VisibleColumns and Data that
 * ClipboardAccess works with. The text is parsed as tab-separated and as comma-separated, each
 * with the current and the invariant culture, and BetterOf keeps the preferred result of each pair
 * and then of the two formats.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Brimerel.MethodEditor.Framework.Implementation.Tables;
using Brimerel.MethodEditor.Link.Views;

namespace Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Presenter
{
    internal class CsvAccess : ClipboardAccess
    {
        internal CsvAccess(IEnumerable<ITableColumnInfo> visibleColumns, string filename)
        {
            VisibleColumns = TableColumnInfo.CreateFrom(visibleColumns).ToArray();

            string content = null;

            // A file that cannot be read leaves content null, so Data stays unset and no exception
            // reaches the caller.
            try
            {
                content = File.ReadAllText(filename);
            }
            catch
            {
                // Let content be null.
            }

            if (content != null)
            {
                MaximumLines = 50; // Exact copies of the given content may be quite large.

                Data = GetTabbedString(content, System.Globalization.CultureInfo.CurrentCulture, DataFormats.UnicodeText); // Any other variant is comma separated.
                Data = BetterOf(Data, GetTabbedString(content, System.Globalization.CultureInfo.InvariantCulture, DataFormats.UnicodeText));

                TableDataContainer received;

                received = GetCsvString(content, System.Globalization.CultureInfo.CurrentCulture, DataFormats.CommaSeparatedValue);
                received = BetterOf(received, GetCsvString(content, System.Globalization.CultureInfo.InvariantCulture, DataFormats.CommaSeparatedValue));

                Data = BetterOf(Data, received);

                // If the chosen trial parse stopped at the 50-line limit, the limit is lifted and
                // only the winning culture and format are parsed again in full.
                if (Data.RanIntoMaximum)
                {
                    MaximumLines = Int32.MaxValue;
                    if (Data.DataFormat == DataFormats.CommaSeparatedValue)
                    {
                        Data = GetCsvString(content, Data.Culture, DataFormats.CommaSeparatedValue);
                    }
                    else
                    {
                        Data = GetTabbedString(content, Data.Culture, Data.DataFormat);
                    }
                }
            }
        }
    }
}
