/*
 * Implements an editor node for a two-state timed switch. The node holds a used flag, a start
 * state and a list of switch times in minutes, all in an abstract Model, with ModelBackup serving
 * as the snapshot that changes are measured against. Values move between Model and an
 * ITimedSwitchView through SyncToView and SyncToModel, each batched inside a delayed-update scope.
 * GetStorageState and QuickIsModified compare Model with ModelBackup, and a reset copies Model
 * into the backup. Serialize and Deserialize round-trip the node through XML, while Summarize and
 * Get render text in which each switch time flips the state between Labels[0] and Labels[1].
 */
using System;
using System.Collections.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Axis;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.MethodEditor.Link.View;
using System.Xml;
using System.Text;
using System.Globalization;
using System.Linq;
using System.Diagnostics;

namespace Brimerel.MethodEditor.Framework.Implementation.Nodes
{
    /// <summary>
    /// Derived classes supply the Model and ModelBackup instances and the element kind; this class
    /// supplies the editing, auditing, summary and XML behaviour on top of them.
    /// </summary>
    internal abstract class TimedSwitchTime : TimedSwitch, ITimedSwitch, IAxisPresenter, ITimedSwitchData
    {
        /// <summary>
        /// Owned by this node: the View setter moves the ContentChanged subscription, and Dispose
        /// releases it.
        /// </summary>
        private ITimedSwitchView m_view;

        public abstract TimedSwitchData Model { get; }
        /// <summary>
        /// Snapshot of the last stored state; the audit and modified checks diff Model against it.
        /// </summary>
        public abstract TimedSwitchData ModelBackup { get; }
        public abstract EditorElements Element { get; }

        internal TimedSwitchTime(IToolbox toolbox)
            : base(toolbox)
        {
        }

        protected override void Dispose(bool disposeAlsoManagedStuff)
        {
            // The view is disposed only on the managed path and then cleared, so a repeated
            // Dispose does not touch it again.
            if (disposeAlsoManagedStuff && m_view != null)
            {
                m_view.Dispose();
                m_view = null;
            }
            base.Dispose(disposeAlsoManagedStuff);
        }

        protected virtual void CopyTo(TimedSwitchTime target)
        {
            // Batches the target's change notifications so the model copy and view refresh appear
            // as one update.
            using (target.GetDelayedUpdate())
            {
                Model.CopyTo(target.Model);
                // The view is refreshed only when a UI exists; without one, only the model is
                // copied.
                if (Toolbox.UiAvailable)
                    target.SyncToView();
            }
        }

        protected override void CopyTo(TimedSwitch target)
        {
            // Narrows the base-class overload; passing a TimedSwitch of another kind throws an
            // InvalidCastException.
            CopyTo((TimedSwitchTime)target);
        }

        public override void New()
        {
            using (GetDelayedUpdate())
            {
                base.New();
                // A new node starts unused, in the low state (Labels[0]), with no switch times.
                Model.Controlled = false;
                Model.StartInLow = true;
                Model.SwitchPoints.Clear();
                if (Toolbox.UiAvailable)
                    SyncToView();
            }
        }

        protected override void SyncToView()
        {
            // The view may be absent, for example when no UI is attached, so the model is then
            // left unsynchronised.
            if (View != null)
            {
                using (View.GetDelayedUpdate())
                {
                    View.Controlled = Model.Controlled;
                    View.StartInLow = Model.StartInLow;
                    // Copy's first argument is the destination, so the view list receives the
                    // model's switch times.
                    Copy(View.SwitchPoints, Model.SwitchPoints);
                }
            }
        }

        protected override void SyncToModel()
        {
            // Reads the view unconditionally, so a view must be attached before this is called.
            using (GetDelayedUpdate())
            {
                Model.Controlled = View.Controlled;
                Model.StartInLow = View.StartInLow;
                Copy(Model.SwitchPoints, View.SwitchPoints);
            }
        }

        public bool Controlled { get { return Model.Controlled; } set { Model.Controlled = value; } }
        public bool StartInLow { get { return Model.StartInLow; } set { Model.StartInLow = value; } }
        public ISignallingList<decimal> SwitchPoints { get { return Model.SwitchPoints; } }

        public virtual ITimedSwitchView View
        {
            get
            {
                return m_view;
            }
            set
            {
                // Unsubscribes from the old view before replacing it, so an old view cannot keep
                // raising edits into this node and a re-assigned view is not subscribed twice.
                if (m_view != null)
                    m_view.ContentChanged -= View_ContentChanged;
                m_view = value;
                // Keeps the axis presenter bound to the same view as this node.
                AxisPresenter.View = value;
                if (m_view != null)
                    m_view.ContentChanged += View_ContentChanged;
            }
        }

        /// <summary>
        /// Explicit interface setter casts, so assigning an IAxisView that is not an
        /// ITimedSwitchView throws.
        /// </summary>
        IAxisView IAxisPresenter.View { get { return m_view; } set { View = (ITimedSwitchView)value; } }

        public override IParentNode PropertyContent { get { return null; } }

        /// <summary>
        /// Builds the 1-based audit label for a switch time, e.g. index 0 gives PublicName followed
        /// by ".Element 1.At".
        /// </summary>
        string NameOfIndex(int index)
        {
            StringBuilder result = new StringBuilder(80);
            result.Append(PublicName);
            result.Append(".Element ");
            result.Append((index + 1).ToString(NumberFormatInfo.CurrentInfo));
            result.Append(".At");
            return result.ToString();
        }

        /// <summary>
        /// Appends audit entries for edits when desired includes Edits, then, when reset includes
        /// Edits, commits the current state as the new backup.
        /// </summary>
        public override void GetStorageState(Cfr21Entry.Type desired, IList<Cfr21Entry> items, Cfr21Entry.Type reset)
        {
            if ((desired & Cfr21Entry.Type.Edits) > 0)
            {
                string act;
                string old;
                if (Model.Controlled != ModelBackup.Controlled)
                {
                    act = Model.Controlled.ToString(CultureInfo.InvariantCulture);
                    old = ModelBackup.Controlled.ToString(CultureInfo.InvariantCulture);
                    items.Add(new Cfr21Entry(Cfr21Entry.CauseEdited, PublicName + ".General.Used", act, old));
                }
                if (Model.StartInLow != ModelBackup.StartInLow)
                {
                    act = Model.StartInLow.ToString(CultureInfo.InvariantCulture);
                    old = ModelBackup.StartInLow.ToString(CultureInfo.InvariantCulture);
                    items.Add(new Cfr21Entry(Cfr21Entry.CauseEdited, PublicName + ".General.Start in " + Labels[0], act, old));
                }
                int loop;
                // Only positions present in both lists are compared pairwise; a change in length
                // is reported separately below.
                int count = Math.Min(Model.SwitchPoints.Count, ModelBackup.SwitchPoints.Count);
                // Example: model [1, 2, 5] and backup [1, 3] give count 2, so index 1 is logged as
                // "2.00" against "3.00".
                for (loop = 0; loop < count; loop++)
                {
                    if (Model.SwitchPoints[loop] != ModelBackup.SwitchPoints[loop])
                    {
                        act = Model.SwitchPoints[loop].ToString("F2", CultureInfo.InvariantCulture);
                        old = ModelBackup.SwitchPoints[loop].ToString("F2", CultureInfo.InvariantCulture);
                        items.Add(new Cfr21Entry(Cfr21Entry.CauseEdited, NameOfIndex(loop), act, old));
                    }
                }
                if (Model.SwitchPoints.Count != ModelBackup.SwitchPoints.Count)
                {
                    act = Model.SwitchPoints.Count.ToString(CultureInfo.InvariantCulture);
                    old = ModelBackup.SwitchPoints.Count.ToString(CultureInfo.InvariantCulture);
                    items.Add(new Cfr21Entry(Cfr21Entry.CauseEdited, PublicName + ".General.Switch Count", act, old));
                }
                // Entries beyond the shorter list are logged as CauseReset with only the current
                // value, so for the example above index 2 is logged as "5.00"; times removed from
                // the model get no per-index entry, only the count change.
                for (loop = count; loop < Model.SwitchPoints.Count; loop++)
                    items.Add(new Cfr21Entry(Cfr21Entry.CauseReset, NameOfIndex(loop), Model.SwitchPoints[loop].ToString("F2", CultureInfo.InvariantCulture)));
            }
            if ((reset & Cfr21Entry.Type.Edits) > 0)
            {
                // An unused switch drops its switch times before the snapshot, so the backup never
                // keeps times for an unused element.
                if (!Model.Controlled)
                    Model.SwitchPoints.Clear();
                Model.CopyTo(ModelBackup);
            }
        }

        protected virtual void AddSummaryTableContent(StringBuilder builder, CultureInfo culture)
        {
            // Summary text uses RTF control words (\b for bold, \t for tab) inside a tab-separated
            // table layout.
            builder.AppendLine(@"{\b General}\t \f\t \f");
            builder.AppendFormat(culture, "Used\t{0}\t\n", Model.Controlled);
            builder.AppendFormat(culture, "Start in {0}\t{1}\t\n", Labels[0], Model.StartInLow);
            builder.AppendFormat(culture, "Switch Count\t{0}\t\n", Model.SwitchPoints.Count);
            for (int loop = 0; loop < Model.SwitchPoints.Count; loop++)
            {
                builder.AppendFormat(culture, "{{\\b Element {0}}}\t\u000C\t\u000C\r\n", loop + 1);
                builder.AppendFormat(culture, "At\t{0:F2}\tmin\n", Model.SwitchPoints[loop]);
                // Switch points alternate the state starting from the start state, e.g. with a low
                // start Element 1 goes to Labels[1] and Element 2 back to Labels[0].
                builder.AppendFormat(culture, "Switches to\t{0}\t\n", Labels[(loop + (Model.StartInLow ? 1 : 0)) % 2]);
            }
        }

        /// <summary>
        /// Writes the same information as AddSummaryTableContent, but as nested object and property
        /// blocks through the toolbox writer, each property one indent level below its object.
        /// </summary>
        protected virtual void AddCmTableContent(StringBuilder builder, CultureInfo culture, int indentionLevel)
        {
            using (Toolbox.Chromeleon.Object(culture, builder, "General", "General", indentionLevel))
            {
                Toolbox.Chromeleon.Property(culture, builder, "Used", Model.Controlled.ToString(), null, "Determines whether this hardware element is used at all.", "Controlled", null, indentionLevel + 1);
                Toolbox.Chromeleon.Property(culture, builder, "Start in " + Labels[0], Model.StartInLow.ToString(), null, "Determines the start mode of the hardware element.", "StartMode", null, indentionLevel + 1);
                Toolbox.Chromeleon.Property(culture, builder, "Switch Count", Model.SwitchPoints.Count, indentionLevel + 1);
            }
            for (int loop = 0; loop < Model.SwitchPoints.Count; loop++)
            {
                using (Toolbox.Chromeleon.Object(culture, builder, "Element", "Element " + (loop + 1).ToString(culture), (loop + 1).ToString(CultureInfo.InvariantCulture), indentionLevel))
                {
                    Toolbox.Chromeleon.Property(culture, builder, "At", Model.SwitchPoints[loop], "min", "Switching time to a different state", "SwitchingTime", (loop + 1).ToString(CultureInfo.InvariantCulture), indentionLevel + 1);
                    // Same alternation as the summary, e.g. with StartInLow false the first
                    // element switches to Labels[(0 + 0) % 2], which is Labels[0].
                    Toolbox.Chromeleon.Property(culture, builder, "Switches to", Labels[(loop + (Model.StartInLow ? 1 : 0)) % 2], null, "New state", "State", (loop + 1).ToString(CultureInfo.InvariantCulture), indentionLevel + 1);
                }
            }
        }

        public override void Summarize(StringBuilder builder, CultureInfo culture, SummaryMode summaryMode, int indentionLevel)
        {
            // Nothing is written unless the instrument's Visible flags include this node's
            // SerializableFlag.
            if ((Toolbox.InstrumentValues.Visible & SerializableFlag) == 0)
                return;

            // Electronic mode writes an underlined heading, a table definition line and the table
            // rows, followed by two blank lines; any other mode writes a nested block keyed by
            // XmlName, PublicName and Id.
            if (summaryMode == SummaryMode.Electronic)
            {
                builder.AppendLine(@"{\b\ul " + PublicName + "}");
                builder.AppendLine(@"\T l\t r\t 1l");
                AddSummaryTableContent(builder, culture);
                builder.AppendLine();
                builder.AppendLine();
            }
            else
            {
                using (Toolbox.Chromeleon.Object(culture, builder, XmlName, PublicName, Id, indentionLevel))
                {
                    AddCmTableContent(builder, culture, indentionLevel + 1);
                }
            }
        }

        public override string Get(DescriptionType description)
        {
            switch (description)
            {
                case DescriptionType.Verbose:
                    StringBuilder result = new StringBuilder();
                    result.AppendLine(PublicName + ":");
                    // Index 0 is the low state; each switch time toggles it with 1 - active, so a
                    // low start with times [2, 5] reads low, then Labels[1] at 2.00, then
                    // Labels[0] at 5.00.
                    int active = Model.StartInLow ? 0 : 1;
                    result.AppendLine("starts in " + Labels[active]);
                    foreach (decimal loop in Model.SwitchPoints)
                    {
                        active = 1 - active;
                        // Formats with the current culture, unlike the invariant formatting used
                        // for the audit entries.
                        result.AppendLine("switches to " + Labels[active] + " at " + loop.ToString("F2"));
                    }
                    return result.ToString();
                case DescriptionType.Short:
                case DescriptionType.Normal:
                case DescriptionType.Electronic:
                case DescriptionType.Technical:
                    return PublicName;
                default:
                    // Unhandled description types yield an empty string rather than throwing.
                    return "";
            }
        }

        public override XmlNode Serialize(XmlNode parent)
        {
            // Returns null without creating any element when serialization is not allowed.
            if (!CanSerialize)
                return null;

            XmlNode dataParent = Toolbox.SerializeToolbox.Serialize(parent, this, XmlName);
            // An unused switch is written as the bare element only; Deserialize reads an element
            // without content back as unused.
            if (Model.Controlled)
            {
                XmlDocument owner = dataParent.OwnerDocument;

                // start state
                List<ISerializationObject> items = new List<ISerializationObject>();
                // The stored flag is the inverse of StartInLow, so true means the switch starts in
                // the high state; DeserializeValues and Deserialize invert it back.
                items.Add(new SerializationObject(StartStateOnName, !Model.StartInLow, null));
                Toolbox.SerializeToolbox.Serialize(dataParent, items);

                // insert switch points
                XmlElement switchEvents = owner.CreateElement("Switch_events");
                dataParent.AppendChild(switchEvents);
                // copy switch points to a list
                List<decimal> switchPoints = new List<decimal>(Model.SwitchPoints);
                // ensure chronological sort order
                switchPoints.Sort();
                // The sort applies only to the copy, so the model keeps its own order while the
                // XML lists events in ascending time.
                foreach (decimal loop in switchPoints)
                {
                    // add a switch child
                    XmlElement singleEvent = owner.CreateElement("Switch_event");
                    switchEvents.AppendChild(singleEvent);
                    // The same list is reused for each event, so it is cleared before each event's
                    // Start value is added.
                    items.Clear();
                    items.Add(new SerializationObject("Start", loop, SerializationAttributes.Minutes));
                    Toolbox.SerializeToolbox.Serialize(singleEvent, items);
                }
            }
            return dataParent;
        }

        /// <summary>
        /// Overloadable hook for the deserialization routine. This allows
        /// derived classes expand deserialization seamlessly.
        /// </summary>
        protected virtual void DeserializeValues(ISerializationDictionary values)
        {
            ISerializationAttributes attributed;
            // Missing-value behaviour depends on RetrieveBool; the result is inverted to match
            // what Serialize writes.
            Model.StartInLow = !values.RetrieveBool(StartStateOnName, out attributed);
        }

        public override INode Deserialize(XmlNode node)
        {
            IList<XmlNode> namespaces = null;
            // All model changes below are batched into one update notification.
            using (GetDelayedUpdate())
            {
                ISerializationDictionary unboxed = null;

                if (CanSerialize)
                {
                    unboxed = Toolbox.SerializeToolbox.Deserialize(this, node, out namespaces);
                }

                // now clean preferencely the non serialzed stuff
                Model.SwitchPoints.Clear();
                // Resetting before reading ensures that values missing from the XML fall back to
                // the New() defaults rather than keeping earlier state.
                Model.StartInLow = true;
                Model.Controlled = false;
                // Any deserialized value or child container marks the switch as used; an empty
                // element leaves it unused with no times.
                if (CanSerialize && ((unboxed.Count > 0) || (namespaces.Count > 0)))
                {
                    Model.Controlled = true;

                    // hook for derived classes
                    DeserializeValues(unboxed);

                    ISerializationAttributes attributes;
                    // Re-reads the start state after the hook, so this assignment is the final
                    // value of StartInLow.
                    Model.StartInLow = !unboxed.RetrieveBool(StartStateOnName, out attributes);

                    IList<XmlNode> switchEvents = Toolbox.SerializeToolbox.Unbox(namespaces, "Switch_events", out attributes);
                    if (switchEvents == null)
                    {
                        // Without a Switch_events container, loading succeeds only when the
                        // dictionary has a Switch_events entry whose string is null or empty;
                        // otherwise it throws.
                        if (!unboxed.ContainsKey("Switch_events") || (unboxed.RetrieveString("Switch_events", out attributes) ?? "") != "")
                            throw new System.Runtime.Serialization.SerializationException(XmlName + " is expected to contain a container called Switch_events");
                    }
                    else
                    {
                        foreach (XmlNode loop in switchEvents)
                        {
                            if (loop.Name != "Switch_event")
                                throw new System.Runtime.Serialization.SerializationException(XmlName + ".Switch_events is expected to contain only containers called Switch_event");

                            // Each Switch_event's child nodes form their own dictionary, whose
                            // Start value is read in minutes and appended in document order.
                            unboxed = Toolbox.SerializeToolbox.DeserializeDictionary(new List<XmlNode>(loop.ChildNodes.OfType<XmlNode>()));
                            Model.SwitchPoints.Add(unboxed.RetrieveDecimal("Start", out attributes, Unit.Minutes));
                        }
                    }
                }
            }
            return this;
        }

        public override bool QuickIsModified
        {
            get
            {
                // Comparison is order-sensitive, so the same switch times in a different order
                // count as modified.
                if (Model.Controlled != ModelBackup.Controlled || Model.StartInLow != ModelBackup.StartInLow)
                    return true;

                // Checking the counts first keeps the indexed loop within both lists.
                if (Model.SwitchPoints.Count != ModelBackup.SwitchPoints.Count)
                    return true;

                for (int loop = 0; loop < Model.SwitchPoints.Count; loop++)
                {
                    if (Model.SwitchPoints[loop] != ModelBackup.SwitchPoints[loop])
                        return true;
                }
                return false;
            }
        }
    }
}
