// Cfr21Entry: an entry of the audit trail (21 CFR Part 11) or of a check of the method.
using System;

namespace Brimerel.MethodEditor.Link.Data
{
    /// <summary>
    /// One reported item: its kind, a cause or message, the location (a dotted path such as
    /// "Method.StartDelay"), the new and the previous value and a one-based line of a table.
    /// </summary>
    public class Cfr21Entry
    {
        /// <summary>
        /// Kinds of entries, used as flags to ask nodes what to report or reset. The names for
        /// changes since the last baseline are one flag, so that a reset of any of them takes a
        /// new baseline in every node.
        /// </summary>
        [Flags]
        public enum Type
        {
            None = 0,
            Information = 0x01,
            Warning = 0x02,
            Error = 0x04,
            MissingFields = 0x08,
            Document = 0x10,
            Changed = 0x20,
            /// <summary>Errors from software features or hardware capabilities that a method
            /// needs or must not use.</summary>
            FeatureErrorCondition = 0x40,
            LockedExcept = 0x80,
            ReadOnly = 0x100,
            /// <summary>Nothing to report.</summary>
            Valid = None,
            /// <summary>Something required is missing.</summary>
            Missing = MissingFields,
            Modification = Changed,
            Changes = Changed,
            Edits = Changed,
            Modified = Changed,
            NewState = Changed,
            Trail = Changed,
            Audit = Changed,
            ParametersChanged = Changed,
            FeaturesChanged = FeatureErrorCondition,
            /// <summary>A note, such as a tune file option that the method runs with.</summary>
            Notify = Information,
            /// <summary>The kinds of the warnings that the experiments give about their lists, e.g.
            /// an empty inclusion list, and the masks they are asked with.</summary>
            Verification = Warning,
            Attention = Warning,
            Notice = Warning,
            CanManipulateAndShow = Warning,
            RisksDataGeneration = Warning,
            Entity = Warning,
            INCOMPLETE_SETTING = Warning,
            Approved = Warning,
            InterpretationImpossible = Warning,
            HistoricRequirementsRulemodMask = Warning,
            HistoricRequirementsConfigMask = Warning
        }

        public const string CauseAdded = "Added";
        public const string CauseDeleted = "Deleted";
        public const string CauseEdited = "Edited";
        public const string CauseReset = "Reset";
        public const string CauseSorted = "Sorted";

        /// <summary>
        /// The kind of an entry about a required value that is not set.
        /// </summary>
        public const Type MissingCause = Type.MissingFields;

        /// <summary>
        /// An entry of the given kind with a message about the item at location.
        /// </summary>
        public Cfr21Entry(Type kind, string message, string location)
            : this(kind, message, location, null, null, 0)
        {
        }

        /// <summary>
        /// An entry of the given kind with a message about the item at location in a table line.
        /// </summary>
        public Cfr21Entry(Type kind, string message, string location, int line)
            : this(kind, message, location, null, null, line)
        {
        }

        /// <summary>
        /// A change with its cause, e.g. CauseReset, of the item at location.
        /// </summary>
        public Cfr21Entry(string cause, string location)
            : this(Type.Changed, cause, location, null, null, 0)
        {
        }

        /// <summary>
        /// A change with its cause of the item at location, which now has value.
        /// </summary>
        public Cfr21Entry(string cause, string location, string value)
            : this(Type.Changed, cause, location, value, null, 0)
        {
        }

        /// <summary>
        /// A change with its cause of the item at location from previousValue to value.
        /// </summary>
        public Cfr21Entry(string cause, string location, string value, string previousValue)
            : this(Type.Changed, cause, location, value, previousValue, 0)
        {
        }

        /// <summary>
        /// A change with its cause of the item at location in a table line, from previousValue
        /// to value.
        /// </summary>
        public Cfr21Entry(string cause, string location, string value, string previousValue, int line)
            : this(Type.Changed, cause, location, value, previousValue, line)
        {
        }

        private Cfr21Entry(Type kind, string message, string location, string value, string previousValue, int line)
        {
            Kind = kind;
            Message = message;
            Location = location;
            Value = value;
            PreviousValue = previousValue;
            Line = line;
        }

        /// <summary>
        /// The kind of the entry; changes are Type.Changed.
        /// </summary>
        public Type Kind { get; private set; }

        /// <summary>
        /// The cause of a change (CauseAdded, ...) or the message of a check.
        /// </summary>
        public string Message { get; private set; }

        public string Location { get; private set; }

        public string Value { get; private set; }

        public string PreviousValue { get; private set; }

        /// <summary>
        /// The one-based table line, or 0 when the entry is not about a table line.
        /// </summary>
        public int Line { get; private set; }
    }
}
