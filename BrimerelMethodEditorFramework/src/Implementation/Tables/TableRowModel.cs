/*
 * Holds one editable row of a table whose cells are m/z values, a mass delta, formula, species,
 * polarity, a time window, collision energy, group id, charge state, source CID and a comment,
 * each compared against an optional defaults row. Every property setter captures the old value,
 * stores the new one and hands old, new and default to Modified. Modified invokes the shared
 * callback only when the effective value, with null falling back to the default, really changed
 * and the field is in the essential mask. That callback sets or clears the field's bit in Present
 * and raises Changed, and IsValid, IsEmpty and ReportMissing read those bits against the required
 * and essential masks. ReportChanges reuses Modified with a different callback to list edits
 * relative to another row instead of raising events.
 */
using System.Collections.Generic;
using System;
using Brimerel.MethodEditor.Framework.Editor.Helper;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Framework.Helper;

namespace Brimerel.MethodEditor.Framework.Implementation.Tables
{
    class TableRowModel : IChanged, IComparable<TableRowModel>, ICopyTo<TableRowModel>, IComparable
    {
        /// <summary>
        /// Placeholder text that the private ToString overloads return for a null value.
        /// </summary>
        const string Empty = "(empty)";

        /// <summary>
        /// Callback signature: flag names the single field that changed, and nonDefault is true
        /// when the new value is set and differs from the default. Both the cached FireChanged
        /// delegate and the anonymous reporters in ReportChanges match it.
        /// </summary>
        protected delegate void ItemModified(TableField flag, bool nonDefault);
        /// <summary>
        /// Row supplying fallback values; when null, every default passed to Modified is null, so
        /// any non-null value counts as non-default.
        /// </summary>
        readonly TableRowModel m_defaults;

        /// <summary>
        /// Fields that must have their Present bit set for IsValid to hold.
        /// </summary>
        TableField m_required;
        /// <summary>
        /// Fields whose changes are tracked; Modified and the collision energy setter ignore
        /// changes to fields outside this mask, so only these bits of Present can ever change.
        /// </summary>
        TableField m_essential;
        /// <summary>
        /// Bit set of fields currently holding a non-default value, kept up to date solely by
        /// FireChanged(TableField, bool).
        /// </summary>
        TableField m_present;
        long m_uniqueId;

        /// <summary>
        /// Shared counter that hands each new row the next id, starting at 1.
        /// </summary>
        static long m_uniqueIdSource = 1;

        decimal? m_valueMz;
        Polarity? m_polarity;
        decimal? m_timeStart;
        decimal? m_timeEnd;
        /// <summary>
        /// Collision energy is kept as a plain decimal rather than a nullable; whether it counts as
        /// empty is decided by CollisionEnergyHelper.IsNull, not by null.
        /// </summary>
        decimal m_collisionEnergy = decimal.MinValue;
        int? m_groupId;
        int? m_chargeState;
        decimal? m_deltaMz;
        decimal? m_soureCid;
        string m_comment;
        string m_formula;
        string m_species;
        InstanceData m_instanceData;
        /// <summary>
        /// Cached delegate bound to FireChanged(TableField, bool), passed by every property setter
        /// to Modified.
        /// </summary>
        ItemModified m_fireChanged;

        /// <summary>
        /// Present starts at zero, so a new row is empty, and it is valid only when required is
        /// zero.
        /// </summary>
        internal TableRowModel(TableField required, TableField essential, TableRowModel defaults, InstanceData instanceData)
        {
            m_required = required;
            m_essential = essential;
            m_instanceData = instanceData;
            // Post-increment: the first row built gets id 1 and the counter moves to 2.
            m_uniqueId = m_uniqueIdSource++;
            m_fireChanged = FireChanged;
            m_defaults = defaults;
        }

        #region helper methods for modification detection

        /// <summary>
        /// Fires callback when the effective value changes. Example with default 5: old null, new 5
        /// gives 5 to 5, no call; old null, new 7 gives 5 to 7 and calls with nonDefault true; old
        /// 7, new null gives 7 to 5 and calls with nonDefault false, which clears the field's
        /// Present bit.
        /// </summary>
        protected void Modified(TableField flag, int? oldValue, int? newValue, int? defaultValue, ItemModified callback)
        {
            // is there a new value?
            bool nonDefault = newValue != null && newValue != defaultValue;

            // fire changed event?
            int? oldNonDefault = oldValue ?? defaultValue;
            int? newNonDefault = newValue ?? defaultValue;
            // Lifted != on nullables treats two nulls as equal and null against a value as
            // different, so a change from null to null never fires.
            if (oldNonDefault != newNonDefault && (m_essential & flag) != 0)
            {
                callback(flag, nonDefault);
            }
        }

        /// <summary>
        /// Same rule as the int overload, applied to decimal values.
        /// </summary>
        protected void Modified(TableField flag, decimal? oldValue, decimal? newValue, decimal? defaultValue, ItemModified callback)
        {
            // is there a new value?
            bool nonDefault = newValue != null && newValue != defaultValue;

            // fire changed event?
            decimal? oldNonDefault = oldValue ?? defaultValue;
            decimal? newNonDefault = newValue ?? defaultValue;
            if (oldNonDefault != newNonDefault && (m_essential & flag) != 0)
            {
                callback(flag, nonDefault);
            }
        }

        /// <summary>
        /// Same rule as the int overload, applied to polarity values.
        /// </summary>
        protected void Modified(TableField flag, Polarity? oldValue, Polarity? newValue, Polarity? defaultValue, ItemModified callback)
        {
            // is there a new value?
            bool nonDefault = newValue != null && newValue != defaultValue;

            // fire changed event?
            Polarity? oldNonDefault = oldValue ?? defaultValue;
            Polarity? newNonDefault = newValue ?? defaultValue;
            if (oldNonDefault != newNonDefault && (m_essential & flag) != 0)
            {
                callback(flag, nonDefault);
            }
        }

        /// <summary>
        /// Same rule for strings; == compares content, so assigning an equal but separate string
        /// instance fires nothing.
        /// </summary>
        protected void Modified(TableField flag, string oldValue, string newValue, string defaultValue, ItemModified callback)
        {
            // is there a new value?
            bool nonDefault = newValue != null && newValue != defaultValue;

            // fire changed event?
            string oldNonDefault = oldValue ?? defaultValue;
            string newNonDefault = newValue ?? defaultValue;
            if (oldNonDefault != newNonDefault && (m_essential & flag) != 0)
            {
                callback(flag, nonDefault);
            }
        }

        #endregion

        #region internal properties
        /// <summary>
        /// True when every required bit is present. Example: required ValueMz|Polarity with present
        /// ValueMz gives ValueMz after the AND, which differs from required, so false.
        /// </summary>
        internal bool IsValid
        {
            get { return (m_required & m_present) == m_required; }
        }

        /// <summary>
        /// True when no essential field holds a non-default value.
        /// </summary>
        internal bool IsEmpty
        {
            get { return (m_essential & m_present) == 0; }
        }

        internal TableField Present
        {
            get
            {
                return m_present;
            }
            // Written only by FireChanged as bits are set or cleared.
            private set
            {
                m_present = value;
            }
        }

        internal TableField Essential
        {
            get
            {
                return m_essential;
            }
        }
        #endregion

        #region Formatting
        /// <summary>
        /// The format keeps fractional digits but drops trailing zeros, using invariant formatting:
        /// 1.2500m becomes "1.25" and 3.0m becomes "3".
        /// </summary>
        private string ToString(decimal? value)
        {
            if (value == null)
                return Empty;
            else
                return value.Value.ToString("0.#############################", System.Globalization.NumberFormatInfo.InvariantInfo);
        }
        private string ToString(int? value)
        {
            if (value == null)
                return Empty;
            else
                return value.Value.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
        }
        private string ToString(string value)
        {
            if (value == null)
                return Empty;
            else
                return value;
        }
        /// <summary>
        /// Any value other than Positive is shown as "Negative".
        /// </summary>
        private string ToString(Polarity? value)
        {
            if (value == null)
                return Empty;
            else
            {
                if (value.Value != Brimerel.MethodEditor.Link.Data.Polarity.Positive)
                    return "Negative";
                else
                    return "Positive";
            }
        }
        #endregion
        #region Input and Output
        internal decimal? ValueMz
        {
            get
            {
                return m_valueMz;
            }
            set
            {
                // The old value must be read before the assignment; reading after it would make
                // old and new equal and suppress the event.
                decimal? originalValue = ValueMz;
                m_valueMz = value;
                // The default is read from the defaults row on each set, so later edits to that
                // row shift what counts as non-default here.
                Modified(TableField.ValueMz, originalValue, ValueMz,
                    m_defaults == null ? null : m_defaults.ValueMz, m_fireChanged);
            }
        }

        internal decimal? DeltaMz
        {
            get
            {
                return m_deltaMz;
            }
            set
            {
                decimal? originalValue = DeltaMz;
                m_deltaMz = value;
                Modified(TableField.DeltaMz, originalValue, DeltaMz,
                    m_defaults == null ? null : m_defaults.DeltaMz, m_fireChanged);
            }
        }

        internal string Formula
        {
            get
            {
                return m_formula;
            }
            set
            {
                string originalValue = Formula;
                m_formula = value;
                Modified(TableField.Formula, originalValue, Formula,
                    m_defaults == null ? null : m_defaults.Formula, m_fireChanged);
            }
        }

        internal string Species
        {
            get
            {
                return m_species;
            }
            set
            {
                string originalValue = Species;
                m_species = value;
                Modified(TableField.Species, originalValue, Species,
                    m_defaults == null ? null : m_defaults.Species, m_fireChanged);
            }
        }

        internal Polarity? Polarity
        {
            get
            {
                return m_polarity;
            }
            set
            {
                Polarity? originalValue = Polarity;
                m_polarity = value;
                Modified(TableField.Polarity, originalValue, Polarity,
                    m_defaults == null ? null : m_defaults.Polarity, m_fireChanged);
            }
        }

        internal decimal? TimeStart
        {
            get
            {
                return m_timeStart;
            }
            set
            {
                decimal? originalValue = TimeStart;
                m_timeStart = value;
                Modified(TableField.TimeStart, originalValue, TimeStart,
                    m_defaults == null ? null : m_defaults.TimeStart, m_fireChanged);
            }
        }

        internal decimal? TimeEnd
        {
            get
            {
                return m_timeEnd;
            }
            set
            {
                decimal? originalValue = TimeEnd;
                m_timeEnd = value;
                Modified(TableField.TimeEnd, originalValue, TimeEnd,
                    m_defaults == null ? null : m_defaults.TimeEnd, m_fireChanged);
            }
        }

        /// <summary>
        /// Converts between the raw decimal and INumberWithUnit with CollisionEnergyHelper; the
        /// setter goes through CollisionEnergyInternal so change tracking still runs.
        /// </summary>
        internal INumberWithUnit CollisionEnergy
        {
            get
            {
                return CollisionEnergyHelper.Convert(m_collisionEnergy);
            }
            set
            {
                CollisionEnergyInternal = CollisionEnergyHelper.Convert(value);
            }
        }

        /// <summary>
        /// Raw collision energy; its setter does by hand what Modified does for the nullable
        /// fields, with the helper's empty value in the role of null.
        /// </summary>
        internal decimal CollisionEnergyInternal
        {
            get
            {
                return m_collisionEnergy;
            }
            set
            {
                decimal previous = m_collisionEnergy;
                m_collisionEnergy = value;
                // Cheap exit when the raw value is unchanged or the field is not essential.
                if (previous != m_collisionEnergy && (m_essential & TableField.CollisionEnergy) != 0)
                {
                    // The default is the defaults row's raw value, or the helper's empty value
                    // when there is no defaults row.
                    decimal nullXi = m_defaults == null ? CollisionEnergyHelper.Null : m_defaults.m_collisionEnergy;
                    bool nonDefault = !CollisionEnergyHelper.IsNull(value) && m_collisionEnergy != nullXi;

                    // Empty values are replaced by the default before comparing. Example with
                    // default 30: previous empty and new 30 both become 30, so no event fires and
                    // Present is left as it was.
                    previous = CollisionEnergyHelper.IsNull(previous) ? nullXi : previous;
                    decimal current = CollisionEnergyHelper.IsNull(m_collisionEnergy) ? nullXi : m_collisionEnergy;
                    if (previous != current)
                    {
                        m_fireChanged(TableField.CollisionEnergy, nonDefault);
                    }
                }
            }
        }

        /// <summary>
        /// Tracked under the MsxGroup flag.
        /// </summary>
        internal int? MsxGroupId
        {
            get
            {
                return m_groupId;
            }
            set
            {
                int? from = MsxGroupId;
                m_groupId = value;
                Modified(TableField.MsxGroup, from, MsxGroupId,
                    m_defaults == null ? null : m_defaults.MsxGroupId, m_fireChanged);
            }
        }

        internal int? ChargeState
        {
            get
            {
                return m_chargeState;
            }
            set
            {
                int? originalValue = ChargeState;
                m_chargeState = value;
                Modified(TableField.ChargeState, originalValue, ChargeState,
                    m_defaults == null ? null : m_defaults.ChargeState, m_fireChanged);
            }
        }

        internal decimal? SourceCid
        {
            get
            {
                return m_soureCid;
            }
            set
            {
                decimal? originalValue = SourceCid;
                m_soureCid = value;
                Modified(TableField.SourceCID, originalValue, SourceCid,
                    m_defaults == null ? null : m_defaults.SourceCid, m_fireChanged);
            }
        }

        internal string Comment
        {
            get
            {
                return m_comment;
            }
            set
            {
                string originalValue = Comment;
                m_comment = value;
                Modified(TableField.Comment, originalValue, Comment,
                    m_defaults == null ? null : m_defaults.Comment, m_fireChanged);
            }
        }
        #endregion
        #region Internal
        internal long UniqueId
        {
            get
            {
                return m_uniqueId;
            }
            // Set only by CopyTo, which gives the target the source's id.
            private set
            {
                m_uniqueId = value;
            }
        }

        /// <summary>
        /// Produces "RowModel", the id and a parenthesised list of name=value pairs for each set
        /// field, with names from InstanceData. Values are appended directly, not through the
        /// private ToString helpers.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder result = new System.Text.StringBuilder(512);
            result.Append("RowModel");
            result.Append(UniqueId);
            result.Append('(');
            if (ValueMz != null)
            {
                result.Append(m_instanceData.GetFieldName(TableField.ValueMz, TableColumnText.Name));
                result.Append("=");
                result.Append(ValueMz.Value);
                result.Append(", ");
            }
            if (DeltaMz != null)
            {
                result.Append(m_instanceData.GetFieldName(TableField.DeltaMz, TableColumnText.Name));
                result.Append("=");
                result.Append(DeltaMz.Value);
                result.Append(", ");
            }
            if (Formula != null)
            {
                result.Append(m_instanceData.GetFieldName(TableField.Formula, TableColumnText.Name));
                result.Append("=");
                result.Append(Formula);
                result.Append(", ");
            }
            if (Species != null)
            {
                result.Append(m_instanceData.GetFieldName(TableField.Species, TableColumnText.Name));
                result.Append("=");
                result.Append(Species);
                result.Append(", ");
            }
            if (Polarity != null)
            {
                result.Append(m_instanceData.GetFieldName(TableField.Polarity, TableColumnText.Name));
                result.Append("=");
                // Appends the enum member name.
                result.Append(Polarity.Value);
                result.Append(", ");
            }
            if (TimeStart != null)
            {
                result.Append(m_instanceData.GetFieldName(TableField.TimeStart, TableColumnText.Name));
                result.Append("=");
                result.Append(TimeStart.Value);
                result.Append(", ");
            }
            if (TimeEnd != null)
            {
                result.Append(m_instanceData.GetFieldName(TableField.TimeEnd, TableColumnText.Name));
                result.Append("=");
                result.Append(TimeEnd.Value);
                result.Append(", ");
            }
            // Included only when the raw value is not the helper's empty value, and formatted by
            // the helper.
            if (!CollisionEnergyHelper.IsNull(m_collisionEnergy))
            {
                result.Append(m_instanceData.GetFieldName(TableField.CollisionEnergy, TableColumnText.Name));
                result.Append("=");
                result.Append(CollisionEnergyHelper.Format(m_collisionEnergy));
                result.Append(", ");
            }
            if (MsxGroupId != null)
            {
                result.Append(m_instanceData.GetFieldName(TableField.MsxGroup, TableColumnText.Name));
                result.Append("=");
                result.Append(MsxGroupId.Value);
                result.Append(", ");
            }
            if (ChargeState != null)
            {
                result.Append(m_instanceData.GetFieldName(TableField.ChargeState, TableColumnText.Name));
                result.Append("=");
                result.Append(ChargeState.Value);
                result.Append(", ");
            }
            if (SourceCid != null)
            {
                result.Append(m_instanceData.GetFieldName(TableField.SourceCID, TableColumnText.Name));
                result.Append("=");
                result.Append(SourceCid.Value);
                result.Append(", ");
            }
            if (Comment != null)
            {
                result.Append(m_instanceData.GetFieldName(TableField.Comment, TableColumnText.Name));
                // The comment is wrapped in double quotes.
                result.Append("=\"");
                result.Append(Comment);
                result.Append("\", ");
            }
            // Drops the trailing ", " left by the last pair. Example: id 3 with only ValueMz 100.5
            // set gives "RowModel3(name=100.5)"; with nothing set the last character is '(', so
            // nothing is trimmed and the result is "RowModel3()".
            if (result[result.Length - 1] == ' ' && result[result.Length - 2] == ',')
                result.Length -= 2;
            result.Append(")");

            return result.ToString();
        }

        /// <summary>
        /// Adds one "Value not set" entry per required field whose Present bit is clear, in a fixed
        /// field order. The row number is index + 1, so index 0 is reported as row 1.
        /// </summary>
        internal void ReportMissing(IList<Cfr21Entry> list, string tableName, int index)
        {
            // A valid row reports nothing.
            if ((m_required & Present) == m_required)
                return;
            // Required bits that are not present; each check below tests one bit of it.
            TableField missing = m_required & ~Present;
            if ((missing & TableField.ValueMz) != 0)
                list.Add(new Cfr21Entry(Cfr21Entry.MissingCause, "Value not set", tableName + "." + m_instanceData.GetFieldName(TableField.ValueMz, TableColumnText.Name), index + 1));
            if ((missing & TableField.DeltaMz) != 0)
                list.Add(new Cfr21Entry(Cfr21Entry.MissingCause, "Value not set", tableName + "." + m_instanceData.GetFieldName(TableField.DeltaMz, TableColumnText.Name), index + 1));
            if ((missing & TableField.Formula) != 0)
                list.Add(new Cfr21Entry(Cfr21Entry.MissingCause, "Value not set", tableName + "." + m_instanceData.GetFieldName(TableField.Formula, TableColumnText.Name), index + 1));
            if ((missing & TableField.Species) != 0)
                list.Add(new Cfr21Entry(Cfr21Entry.MissingCause, "Value not set", tableName + "." + m_instanceData.GetFieldName(TableField.Species, TableColumnText.Name), index + 1));
            if ((missing & TableField.Polarity) != 0)
                list.Add(new Cfr21Entry(Cfr21Entry.MissingCause, "Value not set", tableName + "." + m_instanceData.GetFieldName(TableField.Polarity, TableColumnText.Name), index + 1));
            if ((missing & TableField.TimeStart) != 0)
                list.Add(new Cfr21Entry(Cfr21Entry.MissingCause, "Value not set", tableName + "." + m_instanceData.GetFieldName(TableField.TimeStart, TableColumnText.Name), index + 1));
            if ((missing & TableField.TimeEnd) != 0)
                list.Add(new Cfr21Entry(Cfr21Entry.MissingCause, "Value not set", tableName + "." + m_instanceData.GetFieldName(TableField.TimeEnd, TableColumnText.Name), index + 1));
            if ((missing & TableField.CollisionEnergy) != 0)
                list.Add(new Cfr21Entry(Cfr21Entry.MissingCause, "Value not set", tableName + "." + m_instanceData.GetFieldName(TableField.CollisionEnergy, TableColumnText.Name), index + 1));
            if ((missing & TableField.MsxGroup) != 0)
                list.Add(new Cfr21Entry(Cfr21Entry.MissingCause, "Value not set", tableName + "." + m_instanceData.GetFieldName(TableField.MsxGroup, TableColumnText.Name), index + 1));
            if ((missing & TableField.ChargeState) != 0)
                list.Add(new Cfr21Entry(Cfr21Entry.MissingCause, "Value not set", tableName + "." + m_instanceData.GetFieldName(TableField.ChargeState, TableColumnText.Name), index + 1));
            if ((missing & TableField.SourceCID) != 0)
                list.Add(new Cfr21Entry(Cfr21Entry.MissingCause, "Value not set", tableName + "." + m_instanceData.GetFieldName(TableField.SourceCID, TableColumnText.Name), index + 1));
            if ((missing & TableField.Comment) != 0)
                list.Add(new Cfr21Entry(Cfr21Entry.MissingCause, "Value not set", tableName + "." + m_instanceData.GetFieldName(TableField.Comment, TableColumnText.Name), index + 1));
        }

        /// <summary>
        /// Turns the current and previous values to text with the column's converter in invariant
        /// culture, then records an edited entry with current text before previous.
        /// </summary>
        private void ReportChanges(IList<Cfr21Entry> list, object current, object previous, System.ComponentModel.TypeConverter converter, string itemName, int index)
        {
            string curr = converter.ConvertToString(null, System.Globalization.CultureInfo.InvariantCulture,
                current);
            string curr2 = converter.ConvertToString(null, System.Globalization.CultureInfo.InvariantCulture,
                previous);
            list.Add(new Cfr21Entry(Cfr21Entry.CauseEdited, itemName, curr, curr2, index + 1));
        }

        /// <summary>
        /// Compares this row against other, field by field, treating other as the old state and
        /// this row as the new one. It passes anonymous callbacks instead of m_fireChanged, so it
        /// adds entries without touching Present or raising Changed. Only essential fields whose
        /// effective values differ are reported. converter must hold an entry for each such field,
        /// or the dictionary indexer throws.
        /// </summary>
        internal void ReportChanges(IList<Cfr21Entry> list, Dictionary<TableField, System.ComponentModel.TypeConverter> converter, string tableName, TableRowModel other, int index)
        {
            Modified(TableField.ValueMz, other.ValueMz, ValueMz, m_defaults == null ? null : m_defaults.ValueMz,
                delegate(TableField column, bool nonDefault)
            {
                ReportChanges(list, ValueMz, other.ValueMz, converter[column], tableName + "." + m_instanceData.GetFieldName(TableField.ValueMz, TableColumnText.Name), index);
            }
            );
            Modified(TableField.DeltaMz, other.DeltaMz, DeltaMz, m_defaults == null ? null : m_defaults.DeltaMz,
                delegate(TableField column, bool nonDefault)
                {
                    ReportChanges(list, DeltaMz, other.DeltaMz, converter[column], tableName + "." + m_instanceData.GetFieldName(TableField.DeltaMz, TableColumnText.Name), index);
                }
            );
            Modified(TableField.Formula, other.Formula, Formula, m_defaults == null ? null : m_defaults.Formula,
                delegate(TableField column, bool nonDefault)
                {
                    ReportChanges(list, Formula, other.Formula, converter[column], tableName + "." + m_instanceData.GetFieldName(TableField.Formula, TableColumnText.Name), index);
                }
            );
            Modified(TableField.Species, other.Species, Species, m_defaults == null ? null : m_defaults.Species,
                delegate(TableField column, bool nonDefault)
                {
                    ReportChanges(list, Species, other.Species, converter[column], tableName + "." + m_instanceData.GetFieldName(TableField.Species, TableColumnText.Name), index);
                }
            );
            Modified(TableField.Polarity, other.Polarity, Polarity, m_defaults == null ? null : m_defaults.Polarity,
                delegate(TableField column, bool nonDefault)
                {
                    ReportChanges(list, Polarity, other.Polarity, converter[column], tableName + "." + m_instanceData.GetFieldName(TableField.Polarity, TableColumnText.Name), index);
                }
            );
            Modified(TableField.TimeStart, other.TimeStart, TimeStart, m_defaults == null ? null : m_defaults.TimeStart,
                delegate(TableField column, bool nonDefault)
                {
                    ReportChanges(list, TimeStart, other.TimeStart, converter[column], tableName + "." + m_instanceData.GetFieldName(TableField.TimeStart, TableColumnText.Name), index);
                }
            );
            Modified(TableField.TimeEnd, other.TimeEnd, TimeEnd, m_defaults == null ? null : m_defaults.TimeEnd,
                delegate(TableField column, bool nonDefault)
                {
                    ReportChanges(list, TimeEnd, other.TimeEnd, converter[column], tableName + "." + m_instanceData.GetFieldName(TableField.TimeEnd, TableColumnText.Name), index);
                }
            );
            // The raw values are cast to decimal? to use the decimal overload; here the empty
            // value is compared as an ordinary number and is not mapped to the default as the
            // setter does.
            Modified(TableField.CollisionEnergy, (decimal?)other.m_collisionEnergy, (decimal?)m_collisionEnergy, m_defaults == null ? null : (decimal?)m_defaults.m_collisionEnergy,
                delegate(TableField column, bool nonDefault)
                {
                    // Both raw values are converted to INumberWithUnit first, so the converter
                    // gets the same type the public property exposes.
                    ReportChanges(list, CollisionEnergyHelper.Convert(m_collisionEnergy), CollisionEnergyHelper.Convert(other.m_collisionEnergy), converter[column], tableName + "." + m_instanceData.GetFieldName(TableField.CollisionEnergy, TableColumnText.Name), index);
                }
            );
            Modified(TableField.MsxGroup, other.MsxGroupId, MsxGroupId, m_defaults == null ? null : m_defaults.MsxGroupId,
                delegate(TableField column, bool nonDefault)
                {
                    ReportChanges(list, MsxGroupId, other.MsxGroupId, converter[column], tableName + "." + m_instanceData.GetFieldName(TableField.MsxGroup, TableColumnText.Name), index);
                }
            );
            Modified(TableField.ChargeState, other.ChargeState, ChargeState, m_defaults == null ? null : m_defaults.ChargeState,
                delegate(TableField column, bool nonDefault)
                {
                    ReportChanges(list, ChargeState, other.ChargeState, converter[column], tableName + "." + m_instanceData.GetFieldName(TableField.ChargeState, TableColumnText.Name), index);
                }
            );
            Modified(TableField.SourceCID, other.SourceCid, SourceCid, m_defaults == null ? null : m_defaults.SourceCid,
                delegate(TableField column, bool nonDefault)
                {
                    ReportChanges(list, SourceCid, other.SourceCid, converter[column], tableName + "." + m_instanceData.GetFieldName(TableField.SourceCID, TableColumnText.Name), index);
                }
            );
            Modified(TableField.Comment, other.Comment, Comment, m_defaults == null ? null : m_defaults.Comment,
                delegate(TableField column, bool nonDefault)
                {
                    ReportChanges(list, Comment, other.Comment, converter[column], tableName + "." + m_instanceData.GetFieldName(TableField.Comment, TableColumnText.Name), index);
                }
            );
        }
        #endregion
        #region IChanged, IComparable and ICopyable
        /// <summary>
        /// Raised after a tracked field's effective value changes, whether its Present bit was set
        /// or cleared.
        /// </summary>
        public event EventHandler Changed;
        private void FireChanged()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Updates the field's Present bit before raising Changed, so handlers already see the new
        /// IsValid and IsEmpty.
        /// </summary>
        private void FireChanged(TableField flag, bool nonDefault)
        {
            if (nonDefault)
                Present |= flag;
            else
                Present &= ~flag;
            FireChanged();
        }

        /// <summary>
        /// Compares raw collision energies through the helper; its signature fits where a
        /// Comparison&lt;TableRowModel&gt; is needed.
        /// </summary>
        internal static int CollisionEnergyCompare(TableRowModel x, TableRowModel y)
        {
            return CollisionEnergyHelper.Compare(x.m_collisionEnergy, y.m_collisionEnergy);
        }

        public int CompareTo(TableRowModel other)
        {
            return TableRowComparer.CommonComparer(this, other);
        }
        int IComparable.CompareTo(object obj)
        {
            // An argument that is not a TableRowModel is passed on as null.
            return TableRowComparer.CommonComparer(this, obj as TableRowModel);       
        }

        /// <summary>
        /// Copies through the target's setters, so each field runs the target's own change tracking
        /// against its own defaults and masks and may raise its Changed event once per field.
        /// </summary>
        public virtual void CopyTo(TableRowModel o)
        {
            o.ValueMz = this.ValueMz;
            o.Polarity = this.Polarity;
            o.TimeStart = this.TimeStart;
            o.TimeEnd = this.TimeEnd;
            // Collision energy is copied by way of INumberWithUnit, through the conversion helpers
            // in both directions.
            o.CollisionEnergy = this.CollisionEnergy;
            o.MsxGroupId = this.MsxGroupId;
            o.ChargeState = this.ChargeState;
            o.DeltaMz = this.DeltaMz;
            o.Formula = this.Formula;
            o.Species = this.Species;
            o.SourceCid = this.SourceCid;
            o.Comment = this.Comment;
            // Copied last, so afterwards the target shares the source's id.
            o.UniqueId = this.UniqueId;
        }
        #endregion
    }
}
