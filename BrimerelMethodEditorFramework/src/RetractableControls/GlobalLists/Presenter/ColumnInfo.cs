/*
 * Holds the description of one table column (its field, value type, converters, editor, default
 * value and texts) and derives from it the header names the column may be recognized by and a help
 * text. Texts come from FieldTable, and DefaultsTable and AlternateColumnHeaderNames add more
 * header spellings. GetAcceptedHeaderNames builds the name list once through
 * ComputeAcceptedHeaderNames and caches it. GetHelp starts from Help and, on request, appends
 * lines that the Dump helpers produce from the numeric, selection or range converter set as
 * GuiConverter. FieldTable and DefaultsTable are read without null checks, so both must be set
 * before any text or header name is requested.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;
using System.Text;
using Brimerel.MethodEditor.Framework.PropertyGrids;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Presenter
{
    internal class ColumnInfo : IColumnInfo
    {
        public TableField Field { get; internal set; }
        public bool Optional { get; internal set; }
        public Type ValueType { get; internal set; }
        public TypeConverter GuiConverter { get; internal set; }
        public TypeConverter XmlConverter { get; internal set; }
        public UITypeEditor FormsEditor { get; internal set; }
        public string Selection { get; internal set; }
        public object DefaultValue { get; internal set; }
        /// <summary>
        /// Texts of this column keyed by portion (title, short title, unit, short unit, XML name);
        /// the source for GetTableColumnText and the first source of accepted header names.
        /// </summary>
        internal Dictionary<TableColumnText, string> FieldTable { get; set; }
        /// <summary>
        /// Fallback texts for the same portions; only read when header names are collected, where
        /// its non-empty entries are added next to those of FieldTable.
        /// </summary>
        internal Dictionary<TableColumnText, string> DefaultsTable { get; set; }
        /// <summary>
        /// culture is not used; returns the FieldTable entry for the portion, or null when the
        /// portion has no entry.
        /// </summary>
        public string GetTableColumnText(CultureInfo culture, TableColumnText portion)
        {
            string result;

            FieldTable.TryGetValue(portion, out result);

            return result;
        }
        /// <summary>
        /// Extra header spellings merged into the accepted names; may be null.
        /// </summary>
        internal string[] AlternateColumnHeaderNames { get; set; }
        /// <summary>
        /// Cache for GetAcceptedHeaderNames; null until the first call.
        /// </summary>
        private string[] AcceptedHeaderNames { get; set; }
        /// <summary>
        /// Collects the spellings under which a column header is matched to this column, in a set
        /// that ignores case, so 'mass' and 'Mass' count once; returns an empty array, not null,
        /// when nothing is left.
        /// </summary>
        private string[] ComputeAcceptedHeaderNames()
        {
            HashSet<string> result = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            string header;
            string text;

            // header stays null when there is no title, which skips the field-specific aliases and
            // the final removal.
            if (FieldTable.TryGetValue(TableColumnText.Title, out header))
            {
                result.Add(header);

                switch (Field)
                {
                    case TableField.XicCount:
                        // A title that begins with a delta sign gets a spelled-out twin, e.g.
                        // '∆XIC' also yields 'DeltaXIC', and header now holds that twin.
                        switch (header[0])
                        {
                            case '\u0394':
                            case '\u2206':
                            case '\u25b3':
                                // "Δ" and "∆" are U+0394 and U+2206 and designate the same character,
                                // depending on what font is used. "△" is U+25B3.
                                header = "Delta" + header.Substring(1);
                                result.Add(header);
                                break;
                        }
                        // A title spelled with 'Delta' in any case gains all three sign spellings,
                        // e.g. 'deltaXIC' gives tail 'XIC' and adds '∆XIC', 'ΔXIC' and '△XIC';
                        // after the branch above this also runs for sign titles.
                        if (header.StartsWith("delta", StringComparison.InvariantCultureIgnoreCase))
                        {
                            string tail = header.Substring(5);

                            foreach (string candidate in new string[] { "∆", "Δ", "△" })
                            {
                                result.Add(candidate + tail);
                            }
                        }
                        break;
                    // Fixed aliases for known fields, added next to the title rather than in place
                    // of it.
                    case TableField.Charge:
                        result.Add("Charge");
                        break;
                    case TableField.GroupId:
                        result.Add("MSX Group ID");
                        result.Add("Group ID");
                        break;
                    case TableField.Energy:
                        result.Add("CE");
                        result.Add("NCE");
                        result.Add("CollisionEnergy");
                        result.Add("NormalizedCollisionEnergy");
                        result.Add("Collision Energy");
                        result.Add("Normalized Collision Energy");
                        result.Add("FragmentationEnergy");
                        result.Add("Fragmentation Energy");
                        break;
                }
            }

            // Adds every non-empty text of the five portions from both tables; repeats of the
            // title collapse in the set.
            foreach (TableColumnText candidate in new TableColumnText[] {TableColumnText.Title, TableColumnText.ShortTitle, TableColumnText.Unit, TableColumnText.ShortUnit, TableColumnText.Xml})
            {
                if (FieldTable.TryGetValue(candidate, out text) && ! String.IsNullOrEmpty(text))
                {
                    result.Add(text);
                }
                if (DefaultsTable.TryGetValue(candidate, out text) && !String.IsNullOrEmpty(text))
                {
                    result.Add(text);
                }
            }
            if (AlternateColumnHeaderNames != null)
            {
                foreach (string candidate in AlternateColumnHeaderNames)
                {
                    result.Add(candidate);
                }
            }

            // Iterates over a snapshot because adding to the HashSet while enumerating it would
            // throw.
            foreach (string candidate in result.ToArray())
            {
                // Also add a variant without the unit information.
                int index = candidate.IndexOf('[');

                // index > 0 skips names starting with '['; e.g. 'Start Time [min]' also yields
                // 'Start Time'.
                if (index > 0)
                {
                    string head = candidate.Substring(0, index).Trim();

                    if (head.Length > 0)
                    {
                        result.Add(head);
                    }
                }
            }

            // Drops the string header holds now: the title, or for an XicCount title starting with
            // a delta sign its 'Delta' spelling.
            if (header != null)
            {
                result.Remove(header);
            }
            if (result.Count > 0)
            {
                return result.ToArray();
            }
            else
            {
                return new string[0];
            }
        }
        /// <summary>
        /// culture is not used; the names are computed once and the same array is returned
        /// afterwards, so later changes to the tables or alternate names are not seen.
        /// </summary>
        public string[] GetAcceptedHeaderNames(CultureInfo culture)
        {
            if (AcceptedHeaderNames == null)
            {
                AcceptedHeaderNames = ComputeAcceptedHeaderNames();
            }

            return AcceptedHeaderNames;
        }
        /// <summary>
        /// Base text of GetHelp; null counts as empty.
        /// </summary>
        internal string Help { get; set; }
        /// <summary>
        /// A unit with an empty name prints nothing but makes the next named unit read as default,
        /// e.g. units '' and 'V' with value 1000 give 'default unit is V with a factor of 1000'.
        /// </summary>
        private void DumpUnits(CultureInfo culture, StringBuilder sb, IList<IUnit> units)
        {
            if (units == null)
            {
                return;
            }

            string prefix = "";

            foreach (IUnit unit in units)
            {
                if (String.IsNullOrEmpty(unit.Name))
                {
                    prefix = "default ";
                }
                else
                {
                    sb.AppendFormat(culture, "{0}unit is {1}", prefix, unit.Name);
                    if (unit.Value != 1) {
                        sb.AppendFormat(culture, " with a factor of {0}", unit.Value);
                    }
                    prefix = "";

                    sb.AppendLine();
                }
            }

        }
        /// <summary>
        /// Writes one line per replacement name; a non-null value is printed instead of each
        /// replacement's own value.
        /// </summary>
        private void DumpSubstitutes(CultureInfo culture, StringBuilder sb, string prefix, decimal? value, IList<IValueReplacement> replacements)
        {
            if (replacements == null)
            {
                return;
            }

            foreach (IValueReplacement replacement in replacements)
            {
                sb.Append(prefix);
                if (String.IsNullOrEmpty(replacement.Name))
                {
                    // Capital 'T' only when no prefix precedes, so 'As minimum, the empty
                    // string...' stays one sentence.
                    sb.Append(prefix.Length == 0 ? 'T' : 't');
                    sb.Append("he empty string");
                }
                else
                {
                    sb.Append('\'');
                    sb.Append(replacement.Name);
                    sb.Append('\'');
                }
                // E.g. name 'max', value null, replacement value 2, not absolute gives ''max' will
                // be replaced by 2 as a factor'.
                sb.AppendFormat(culture, " will be replaced by {0}{1}", value ?? replacement.Value, replacement.IsAbsoluteValue ? "" : " as a factor");
                sb.AppendLine();
            }
        }
        /// <summary>
        /// Writes one line per named range, e.g. ''low' will be replaced by 100-200'.
        /// </summary>
        private void DumpSubstitutes(CultureInfo culture, StringBuilder sb, IList<IRangeReplacement> replacements)
        {
            if (replacements == null)
            {
                return;
            }

            foreach (IRangeReplacement replacement in replacements)
            {
                if (String.IsNullOrEmpty(replacement.Name))
                {
                    sb.Append("The empty string");
                }
                else
                {
                    sb.Append('\'');
                    sb.Append(replacement.Name);
                    sb.Append('\'');
                }
                // When MatchDistance is false the note says other ranges of the same width are
                // replaced too.
                sb.AppendFormat(culture, " will be replaced by {0}-{1}{2}", replacement.Start, replacement.End, replacement.MatchDistance ? "" : " as well as any other range with the same width");
                sb.AppendLine();
            }
        }
        /// <summary>
        /// Writes one line for a selection entry: its name, the list-box text if different, and the
        /// number it stands for.
        /// </summary>
        private void DumpSelectionInfo(CultureInfo culture, StringBuilder sb, NumericSelectionAttributeBroker info)
        {
            if (String.IsNullOrEmpty(info.PropertyDescription))
            {
                sb.Append("The empty string");
            }
            else
            {
                sb.Append('\'');
                sb.Append(info.PropertyDescription);
                sb.Append('\'');
            }
            // Description is only mentioned when it is non-empty and differs from
            // PropertyDescription.
            if (!String.IsNullOrEmpty(info.Description) && info.Description != info.PropertyDescription)
            {
                sb.AppendFormat(culture, " shown as '{0}' in list boxes", info.Description);
            }
            sb.Append(" will be replaced by ");
            // The numeric-acceptance and unit notes only follow a present value; a missing value
            // prints '<null>'.
            if (info.Value.HasValue)
            {
                sb.AppendFormat(culture, "{0}", info.Value.Value);
                if (info.AcceptedNumerically)
                {
                    sb.Append(" and is also accepted numerically");
                }
                if (!String.IsNullOrEmpty(info.Unit))
                {
                    sb.AppendFormat(culture, " and has '{0}' as optional unit", info.Unit);
                }
            }
            else
            {
                sb.Append("<null>");
            }
            sb.AppendLine();
        }
        /// <summary>
        /// Returns Help alone, or with provideExtraInformation adds lines describing units,
        /// replacement names and selections taken from the converter.
        /// </summary>
        public string GetHelp(CultureInfo culture, bool provideExtraInformation)
        {
            StringBuilder sb = new StringBuilder(Help ?? "");

            if (provideExtraInformation)
            {
                // The blank-line separator is added only when Help has text.
                if (sb.Length > 0)
                {
                    sb.Append(Environment.NewLine + Environment.NewLine);
                }


                // Only the first matching branch below runs, tested in the order numeric,
                // selection, range.
                NumericTypeConverter numericConverter = GuiConverter as NumericTypeConverter;
                NumericSelectionTypeConverter listConverter = GuiConverter as NumericSelectionTypeConverter;
                RangeTypeConverter rangeConverter = GuiConverter as RangeTypeConverter;

                if (numericConverter != null)
                {
                    NumericCheckAttributeBroker broker = numericConverter.Broker;

                    DumpUnits(culture, sb, broker.Units);
                    DumpSubstitutes(culture, sb, "", null, broker.Substitutes);
                    // For the maximum and minimum lists the broker's Maximum or Minimum is printed
                    // in place of each replacement's value when set.
                    DumpSubstitutes(culture, sb, "", broker.Maximum, broker.MaximumSubstitutes);
                    DumpSubstitutes(culture, sb, "", broker.Minimum, broker.MinimumSubstitutes);
                }
                else if (listConverter != null)
                {
                    foreach (NumericSelectionAttributeBroker info in listConverter.Items)
                    {
                        DumpSelectionInfo(culture, sb, info);
                    }
                }
                else if (rangeConverter != null) 
                {
                    IUiRange broker = rangeConverter.Range;

                    if (broker.ShowCenterWidth)
                    {
                        sb.AppendLine("A center/width input pair should be shown in a GUI.");
                    }
                    DumpUnits(culture, sb, broker.Units);
                    // Each range input box gets its own prefix so every sentence names the input
                    // it applies to.
                    DumpSubstitutes(culture, sb, "As minimum, ", null, broker.GetValueNames(RangeEditBox.Minimum));
                    DumpSubstitutes(culture, sb, "As maximum, ", null, broker.GetValueNames(RangeEditBox.Maximum));
                    DumpSubstitutes(culture, sb, "As center, ", null, broker.GetValueNames(RangeEditBox.Center));
                    DumpSubstitutes(culture, sb, "As width, ", null, broker.GetValueNames(RangeEditBox.Width));
                    DumpSubstitutes(culture, sb, broker.GetRangeNames());
                }
                // Appended for Energy columns whatever the converter, still only when extra
                // information is requested.
                if (Field == TableField.Energy)
                {
                    sb.AppendLine("Enter a collision energy optionally prepended by a valid type indicator followed by a colon.");
                }
            }

            return sb.ToString();
        }
    }
}
