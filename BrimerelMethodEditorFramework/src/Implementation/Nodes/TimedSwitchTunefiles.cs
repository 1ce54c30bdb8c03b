/*
 * Models a method node that switches between tunefiles over time: the first list entry is the base
 * tunefile in effect from the start, and each later entry names a new tunefile and the time in
 * minutes at which it takes over. The live model and a backup copy are separate TunefilesData
 * objects. The model's Changed event is forwarded as a content change, and SyncToView and
 * SyncToModel copy the list between node and view. GetStorageState reports validation messages and
 * compares model with backup for trail entries, refreshing the backup only when asked. The node
 * also writes RTF or structured summaries and converts to and from XML holding InitialTuneFile
 * plus a Switch_events container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Runtime.Serialization;
using System.Globalization;
using System.Text;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Axis;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.MethodEditor.Link.View;

namespace Brimerel.MethodEditor.Framework.Implementation.Nodes
{
    internal class TimedSwitchTunefiles : TimedSwitch, ITimedSwitchTunefiles
    {
        #region Fields

        /// <summary>
        /// Chooses the suffix NameOfIndex appends: Name adds ".New Tunefile", Time adds ".At",
        /// General adds nothing. Inside this class the name hides System.Type.
        /// </summary>
        private enum Type
        {
            General,
            Name,
            Time
        }
        private string m_name;
        private ITunefilesView m_view;
        private TunefilesData m_model;
        /// <summary>
        /// Snapshot used by GetStorageState for trail entries and by QuickIsModified; it starts
        /// empty and is refreshed only when GetStorageState is called with Trail in its reset
        /// flags, so until then every model entry counts as added.
        /// </summary>
        private TunefilesData m_modelBackup;

        private readonly Guid m_guid = Guid.NewGuid();

        #endregion

        internal TimedSwitchTunefiles(IToolbox toolbox)
            : base(toolbox)
        {
            m_name = "Tunefiles";
            m_model = new TunefilesData();
            m_modelBackup = new TunefilesData();
            // The subscription is removed again in Dispose before the model is disposed.
            m_model.Changed += Model_Changed;

            // Assigned through base because this class's own Id setter ignores every write.
            base.Id = null;
        }

        /// <summary>
        /// Managed parts are released only when disposeAlsoManagedStuff is true, and each field is
        /// nulled so a second call skips it here before the base class disposes its own state.
        /// </summary>
        protected override void Dispose(bool disposeAlsoManagedStuff)
        {
            if (disposeAlsoManagedStuff)
            {
                if (m_view != null)
                {
                    m_view.Dispose();
                    m_view = null;
                }
                if (m_model != null)
                {
                    m_model.Changed -= Model_Changed;
                    m_model.Dispose();
                    m_model = null;
                }
                if (m_modelBackup != null)
                {
                    m_modelBackup.Dispose();
                    m_modelBackup = null;
                }
            }
            base.Dispose(disposeAlsoManagedStuff);
        }

        private void Model_Changed(object sender, EventArgs e)
        {
            FireContentChanged();
        }

        /// <summary>
        /// Yields null when either the reference or, in the overload below, the data is null, so
        /// callers see a missing tunefile as a null name.
        /// </summary>
        private string NameOf(ITuneInformationReference reference)
        {
            return reference == null ? null : reference.Filename;
        }

        private string NameOf(ITunefileData data)
        {
            return data == null ? null : NameOf(data.Reference);
        }

        /// <summary>
        /// Only the switch list is copied, inside the target's delayed update so its notifications
        /// are grouped; the target's backup snapshot is left as it was.
        /// </summary>
        protected void CopyTo(TimedSwitchTunefiles target)
        {
            using (target.GetDelayedUpdate())
            {
                // NOT base.Copy(target) !

                m_model.CopyTo(target.m_model);
            }
        }

        protected override void CopyTo(TimedSwitch target)
        {
            // The cast throws InvalidCastException when the target is a different kind of
            // TimedSwitch.
            CopyTo((TimedSwitchTunefiles)target);
        }

        /// <summary>
        /// Leaves exactly one entry, the base tunefile with no reference and time 0; this needs
        /// base.New to leave at least one entry, since Switches[0] is indexed directly.
        /// </summary>
        public override void New()
        {
            using (GetDelayedUpdate())
            {
                base.New();

                while (Switches.Count > 1)
                {
                    Switches.RemoveAt(1);
                }
                Switches[0].Reference = null;
                Switches[0].SwitchingTime = 0M;
            }
        }

        #region ITimedSwitchTunefiles Members

        /// <summary>
        /// Returns the model's own list rather than a copy, so edits through it change the model
        /// directly.
        /// </summary>
        public ISignallingList<ITunefileData> Switches
        {
            get { return m_model.Switches; }
        }

        /// <summary>
        /// Handlers attach straight to the model's event instead of to this node.
        /// </summary>
        public event EventHandler Changed
        {
            add { m_model.Changed += value; }
            remove { m_model.Changed -= value; }
        }

        #endregion

        /// <summary>
        /// Wrapped in the view's delayed update so the copy into the view raises change
        /// notifications once rather than per item.
        /// </summary>
        protected override void SyncToView()
        {
            // With no view attached there is nothing to copy into.
            if (View != null)
            {
                using (View.GetDelayedUpdate())
                {
                    Copy<ITunefileData>(View.Switches, Switches);
                }
            }
        }

        /// <summary>
        /// Copies the view's list into the model; View is not checked for null, so this must only
        /// run while a view is attached.
        /// </summary>
        protected override void SyncToModel()
        {
            using (GetDelayedUpdate())
            {
                Copy<ITunefileData>(Switches, View.Switches);
            }
        }

        /// <summary>
        /// Gives a fresh node with the same toolbox and a default model; the current switches are
        /// not carried over.
        /// </summary>
        public override TimedSwitch CreateNewInstance()
        {
            return new TimedSwitchTunefiles(Toolbox);
        }

        public override string PublicName
        {
            get { return m_name; }
        }

        public override string XmlName
        {
            get { return "Tunefiles"; }
        }

        public ITunefilesView View
        {
            get { return m_view; }
            // Moves the ContentChanged subscription from the old view to the new one, hands the
            // view to AxisPresenter, and pushes the model into it only when the toolbox reports a
            // UI. Assigning null just detaches.
            set
            {
                if (m_view != null)
                {
                    m_view.ContentChanged -= View_ContentChanged;
                }
                m_view = value;
                AxisPresenter.View = value;
                if (m_view != null)
                {
                    m_view.ContentChanged += View_ContentChanged;
                }
                if (value != null && Toolbox.UiAvailable)
                {
                    SyncToView();
                }
            }
        }

        /// <summary>
        /// Summarize checks this bit against the instrument's visible flags before writing
        /// anything.
        /// </summary>
        protected override EditorElements SerializableFlag
        {
            get { return EditorElements.Tunefile; }
        }

        public override IParentNode PropertyContent
        {
            get { return null; }
        }

        /// <summary>
        /// Detailed output lists every entry: for base A and B at 1.5 it gives "Tunefiles:",
        /// "Initial tune file: A", "changing to B at 1.50". The time uses the current culture, and
        /// Switches[0] requires a non-empty list. The short kinds return only PublicName, and
        /// unknown kinds return an empty string.
        /// </summary>
        public override string Get(DescriptionType description)
        {
            switch (description)
            {
                case DescriptionType.Detailed:
                    StringBuilder result = new StringBuilder();
                    result.AppendLine(PublicName + ":");
                    result.AppendLine("Initial tune file: " + NameOf(Switches[0]));
                    for (Int32 i = 1; i < Switches.Count; i++)
                    {
                        result.AppendLine("changing to " + NameOf(Switches[i]) + " at " + Switches[i].SwitchingTime.ToString("F2"));
                    }
                    return result.ToString();
                case DescriptionType.Brief:
                case DescriptionType.Label:
                case DescriptionType.Method:
                case DescriptionType.Short:
                    return PublicName;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Index 0 always maps to the base tunefile, whatever the type. Otherwise index 2 with Time
        /// gives "Tunefiles.Element 2.At" and with General gives "Tunefiles.Element 2". The number
        /// uses the current culture.
        /// </summary>
        private String NameOfIndex(Int32 index, Type type)
        {
            if (index == 0)
            {
                return PublicName + ".General.Base Tunefile";
            }
            StringBuilder result = new StringBuilder(80);
            result.Append(PublicName);
            result.Append(".Element ");
            result.Append(index.ToString(NumberFormatInfo.CurrentInfo));
            switch (type)
            {
                case Type.Name:
                    result.Append(".New Tunefile");
                    break;
                case Type.Time:
                    result.Append(".At");
                    break;
            }
            return result.ToString();
        }

        public override void GetStorageState(Cfr21Entry.Type desired, IList<Cfr21Entry> items, Cfr21Entry.Type reset)
        {
          // Each flag set in desired adds its own kind of entries to items. Validate returns a
          // message plus its type, and a message is kept only when that type matches the section,
          // so Validate runs again for every entry in each requested section.
          if ((desired & Cfr21Entry.Type.Information) != 0)
            {
                // Check for Tunefile not existing
                for (Int32 index1 = 0; index1 < Switches.Count; index1++)
                {
                    // Entries with a null or blank name are skipped here; the Warning section
                    // reports them.
                    if (NameOf(Switches[index1]) != null && NameOf(Switches[index1]).Trim() != String.Empty)
                {
                        String tuneFilenameInvalid =
                            (Toolbox.InstrumentValues.Validate(m_model, index1, out Cfr21Entry.Type type) ?? "").Trim();
                    if (tuneFilenameInvalid != String.Empty &&
                            type == Cfr21Entry.Type.Information)
                    {
                        items.Add(new Cfr21Entry(Cfr21Entry.Type.Information, tuneFilenameInvalid, NameOfIndex(index1, Type.Name)));
                    }
                }
            }
          }   
          if ((desired & Cfr21Entry.Type.Error) != 0)
            {
                for (Int32 index = 0; index < Switches.Count; index++)
                {
                    if (NameOf(Switches[index]) != null && 
                        NameOf(Switches[index]).Trim() != String.Empty)
                    {
                        String tuneFilenameError =
                            (Toolbox.InstrumentValues.Validate(m_model, index, out Cfr21Entry.Type type) ?? "").Trim();
                    if (tuneFilenameError != String.Empty &&
                            type == Cfr21Entry.Type.Error)
                    {
                        items.Add(new Cfr21Entry(Cfr21Entry.Type.Error, tuneFilenameError, NameOfIndex(index, Type.Name)));
                    }
                }
            }
          }
            if ((desired & Cfr21Entry.Type.Warning) != 0)
            {
                for (Int32 index = 0; index < Switches.Count; index++)
                {
                    if (NameOf(Switches[index]) == null ||
                        NameOf(Switches[index]).Trim() == String.Empty)
                    {
                        // Unnamed entries get a fixed warning instead of being passed to Validate.
                        items.Add(new Cfr21Entry(Cfr21Entry.Type.Warning, "Name not set", NameOfIndex(index, Type.Name)));
                    }
                    else
                    {
                        String tuneFilenameWarning =
                            (Toolbox.InstrumentValues.Validate(m_model, index, out Cfr21Entry.Type type) ?? "").Trim();
                        if (tuneFilenameWarning != String.Empty &&
                            type == Cfr21Entry.Type.Warning)
                        {
                            items.Add(new Cfr21Entry(Cfr21Entry.Type.Warning, tuneFilenameWarning, NameOfIndex(index, Type.Name)));
                        }
                    }
                }
            }
            // Only positions present in both lists are compared. The reference is compared with
            // SameReferences, while the trimmed names are what is recorded as the new and old
            // values.
            if ((desired & Cfr21Entry.Type.Trail) != 0)
            {
                String current;
                String backup;
                Int32 backupCount = Math.Min(Switches.Count, m_modelBackup.Switches.Count);
                for (Int32 index = 0; index < backupCount; index++)
                {
                    current = (NameOf(Switches[index]) ?? "").Trim();
                    backup = (NameOf(m_modelBackup.Switches[index]) ?? "").Trim();
                    if (!TunefileData.SameReferences(Switches[index].Reference, m_modelBackup.Switches[index].Reference))
                    {
                        items.Add(new Cfr21Entry(Cfr21Entry.CauseEdited, NameOfIndex(index, Type.Name),
                            current, backup));
                    }
                    // Index 0 is the base tunefile and has no meaningful time. A change from 1.5
                    // to 2 gives an entry for "Tunefiles.Element 1.At" with "2.00" and "1.50".
                    if (index > 0 && Switches[index].SwitchingTime != m_modelBackup.Switches[index].SwitchingTime)
                    {
                        current = Switches[index].SwitchingTime.ToString("F2", CultureInfo.InvariantCulture);
                        backup = m_modelBackup.Switches[index].SwitchingTime.ToString("F2", CultureInfo.InvariantCulture);
                        items.Add(new Cfr21Entry(Cfr21Entry.CauseEdited, NameOfIndex(index, Type.Time),
                            current, backup));
                    }
                }
                // Counts exclude the base entry, so 3 current entries against 2 backup entries
                // record "2" and "1". Entries present only in the backup get no entry of their
                // own, only this count change.
                if (Switches.Count != m_modelBackup.Switches.Count)
                {
                    current = (Switches.Count - 1).ToString(CultureInfo.InvariantCulture);
                    backup = (m_modelBackup.Switches.Count - 1).ToString(CultureInfo.InvariantCulture);
                    items.Add(new Cfr21Entry(Cfr21Entry.CauseEdited, PublicName + ".General.Switch Count",
                        current, backup));
                }
                // Entries beyond the backup's length are reported as newly set, by name and time,
                // with an empty name when the reference is missing.
                for (Int32 index = backupCount; index < Switches.Count; index++)
                {
                    items.Add(new Cfr21Entry(Cfr21Entry.CauseReset, NameOfIndex(index, Type.Name),
                        ((Switches[index] == null || Switches[index].Reference == null) ? "" : Switches[index].Reference.Filename)));
                    items.Add(new Cfr21Entry(Cfr21Entry.CauseReset, NameOfIndex(index, Type.Time),
                        Switches[index].SwitchingTime.ToString("F2", CultureInfo.InvariantCulture)));
                }
            }

            if ((reset & Cfr21Entry.Type.Trail) != 0)
            {
                // Runs after the reports are built, so the next call compares against the state
                // just reported.
                m_model.CopyTo(m_modelBackup);
            }
        }

        /// <summary>
        /// Puts a backslash before each backslash and brace, since these are RTF control
        /// characters: a\b{c} becomes a\\b\{c\}. A null entry or reference yields an empty string.
        /// </summary>
        private String SummaryEscaped(ITunefileData data)
        {
            StringBuilder result = new StringBuilder();
            String name = null;
            if (data != null && data.Reference != null)
            {
                name = data.Reference.Filename;
            }
            if (name != null)
            {
                foreach (Char ch in name)
                {
                    switch (ch)
                    {
                        case '\\':
                        case '{':
                        case '}':
                            result.Append('\\');
                            result.Append(ch);
                            break;
                        default:
                            result.Append(ch);
                            break;
                    }
                }
            }
            return result.ToString();
        }

        public override void Summarize(StringBuilder builder, CultureInfo culture, SummaryMode summaryMode, Int32 indentionLevel)
        {
            // Nothing is written unless the Tunefile flag is among the instrument's visible
            // elements.
            if ((Toolbox.InstrumentValues.Visible & SerializableFlag) == 0)
            {
                return;
            }

            if (summaryMode == SummaryMode.RichText)
            {
                // Create RTF summary
                builder.AppendLine(@"{\b\ul " + PublicName + @"}");
                builder.AppendLine(@"\T l\t 1l");
                builder.AppendLine(@"{\b General}\t \f");

                // The count excludes the base entry; Math.Max makes an empty list show 0 instead
                // of -1.
                builder.AppendFormat(culture, "Switch Count\t{0}\n", Math.Max(0, Switches.Count-1));
                builder.AppendFormat(culture, "Base Tunefile\t{0}\n",
                    (Switches.Count == 0) ? "" : SummaryEscaped(Switches[0]));

                // Skip 1st, since this defines the initial selection
                for (Int32 indexElement = 1; indexElement < Switches.Count; indexElement++)
                {
                    // Doubled braces in the format string produce literal braces, so element 2
                    // renders as {\b Element 2} followed by a tab.
                    builder.AppendFormat(culture, @"{{\b Element {0}}}" + "\t\f\r\n", indexElement);
                    // The F2 format follows the culture passed in, which is why a culture is
                    // supplied to every AppendFormat.
                    builder.AppendFormat(culture, "At\t{0:F2} min\n", Switches[indexElement].SwitchingTime);
                    builder.AppendFormat(culture, "New Tunefile\t{0}\n", SummaryEscaped(Switches[indexElement]));
                }

                builder.AppendLine();
                builder.AppendLine();
                return;
            }
            // Create Chromeleon Summary
            using (Toolbox.Chromeleon.Object(culture, builder, XmlName, PublicName, indentionLevel))
            {
                using (Toolbox.Chromeleon.Object(culture, builder, "General", "General", indentionLevel+1))
                {
                    // This count also excludes the base entry and is 0 for an empty list.
                    Toolbox.Chromeleon.Property(culture, builder, "Switch Count", (Switches.Count == 0) ? 0 : Switches.Count-1, indentionLevel+2);
                    if (Switches.Count == 0 || Switches[0].Reference == null)
                    {
                        Toolbox.Chromeleon.Property(culture, builder, "Base Tunefile", "", null, "", indentionLevel+2);
                    }
                    else
                    {
                        Toolbox.Chromeleon.Property(culture, builder, "Base Tunefile",
                            Switches[0].Reference.Filename, null, Switches[0].Reference.Tooltip, indentionLevel+2);
                    }
                }
                // Skip 1st, since this defines the initial selection
                for (Int32 indexElement = 1; indexElement < Switches.Count; indexElement++)
                {
                    // The display name uses the summary culture, while the key argument uses the
                    // invariant culture so it does not depend on locale.
                    using (Toolbox.Chromeleon.Object(culture, builder, "Element", "Element " + indexElement.ToString(culture),
                        indexElement.ToString(CultureInfo.InvariantCulture), indentionLevel + 1))
                    {
                        Toolbox.Chromeleon.Property(culture, builder, "At", Switches[indexElement].SwitchingTime, "min",
                                                    "Switching time to a different tunefile", "SwitchingTime",
                                                    indexElement.ToString(CultureInfo.InvariantCulture), indentionLevel + 2);
                        if (Switches[indexElement].Reference == null)
                        {
                            Toolbox.Chromeleon.Property(culture, builder, "New Tunefile", "", null, "",
                                                        "Tunefile", indexElement.ToString(CultureInfo.InvariantCulture), indentionLevel + 2);
                        }
                        else
                        {
                            Toolbox.Chromeleon.Property(culture, builder, "New Tunefile", Switches[indexElement].Reference.Filename, null,
                                                        Switches[indexElement].Reference.Tooltip, "Tunefile",
                                                        indexElement.ToString(CultureInfo.InvariantCulture), indentionLevel + 2);
                        }
                    }
                }
            }
        }

        public override XmlNode Serialize(XmlNode parent)
        {
            // Returns null and writes nothing when serialization is disabled.
            if (!CanSerialize)
            {
                return null;
            }
            XmlNode result = Toolbox.SerializeToolbox.Serialize(parent, this, XmlName);

            // The copies are sorted with TunefileData's own ordering, leaving the live list
            // untouched. After sorting, the first copy becomes InitialTuneFile and each later one
            // becomes a Switch_event.
            List<TunefileData> copy = new List<TunefileData>();
            foreach (ITunefileData data in Switches)
            {
                copy.Add(new TunefileData(data));
            }
            copy.Sort();

            XmlDocument dom = result.OwnerDocument;
            System.Collections.Generic.List<ISerializationObject> list = new System.Collections.Generic.List<ISerializationObject>();
            // With an empty list InitialTuneFile is written with a null value.
            String name = copy.Count > 0 ? NameOf(copy[0]) : null;
            list.Add(new SerializationObject("InitialTuneFile", name, null));
            Toolbox.SerializeToolbox.Serialize(result, list);
            XmlElement switchEvents = dom.CreateElement("Switch_events");
            result.AppendChild(switchEvents);
            for (Int32 index = 1; index < copy.Count; index++)
            {
                XmlElement switchEvent = dom.CreateElement("Switch_event");
                switchEvents.AppendChild(switchEvent);
                list.Clear();
                list.Add(new SerializationObject("Value", NameOf(copy[index]), null));
                // The start time is tagged as minutes, matching the Unit.Minutes that Deserialize
                // reads back.
                list.Add(new SerializationObject("Start", copy[index].SwitchingTime, SerializationAttributes.Minutes));
                Toolbox.SerializeToolbox.Serialize(switchEvent, list);
            }
            return result;
        }

        public override String Id
        {
            get { return base.Id; }
            // Writes are ignored, so the id stays whatever the base holds.
            set {}
        }

        /// <summary>
        /// Returns the first selectable reference whose filename matches under that reference's own
        /// comparison kind. When nothing matches, or no selectable list exists, the filename is
        /// wrapped in a TrivialTuneInformation.
        /// </summary>
        private ITuneInformationReference GetReference(String filename)
        {
            if (Toolbox.InstrumentValues.SelectableTunefileReferences != null)
            {
                foreach (ITuneInformationReference reference in Toolbox.InstrumentValues.SelectableTunefileReferences)
                {
                    if (String.Equals(filename, reference.Filename, reference.FilenameComparisonKind))
                    {
                        return reference;
                    }
                }
            }
            return new TrivialTuneInformation(filename);
        }

        public override INode Deserialize(XmlNode node)
        {
            IList<XmlNode> children = null;
            // With serialization disabled the node is reset to one empty base entry at time 0, and
            // the XML is ignored.
            if (!CanSerialize)
            {
                using (GetDelayedUpdate())
                {
                    Switches.Clear();
                    Switches.Add(new TunefileData(0.0M, null));
                }
                return this;
            }
            using (GetDelayedUpdate())
            {
                ISerializationAttributes transfer;

                // Deserialize
                ISerializationDictionary element = Toolbox.SerializeToolbox.Deserialize(this, node, out children);
                Switches.Clear();
                // The base entry always gets time 0; only later entries carry a Start value.
                Switches.Add(new TunefileData(0.0M, GetReference(element.RetrieveString("InitialTuneFile", out transfer))));
                IList<XmlNode> switches = Toolbox.SerializeToolbox.Unbox(children, "Switch_events", out transfer);
                if (switches == null)
                {
                    // A Switch_events key holding an empty string is accepted as having no
                    // switches. A missing container, or one with any other value, throws.
                    if (element.ContainsKey("Switch_events") &&
                        (element.RetrieveString("Switch_events", out transfer) ?? "") == "")
                    {
                        // Switch_events is unexpectedly empty => handle this case without time stamps:
                        // NOP!
                    }
                    else
                    {
                        throw new SerializationException(XmlName + " is expected to contain a container called Switch_events");
                    }
                }
                else
                {
                    foreach (XmlNode child in switches)
                    {
                        // Any child other than Switch_event throws. Entries are added in document
                        // order and are not sorted here.
                        if (child.Name != "Switch_event")
                        {
                            throw new SerializationException(XmlName + ".Switch_events is expected to contain only containers called Switch_event");
                        }
                        element = Toolbox.SerializeToolbox.DeserializeDictionary(new List<XmlNode>(child.ChildNodes.OfType<XmlNode>()));
                        // The name is read from "Value", falling back to lowercase "value" when
                        // that is null.
                        Switches.Add(new TunefileData(element.RetrieveDecimal("Start", out transfer, Unit.Minutes),
                            GetReference(element.RetrieveString("Value", out transfer) ?? element.RetrieveString("value", out transfer))));
                    }
                }
            }
            return this;
        }


        /// <summary>
        /// Gives a quick check instead of the full trail. Any count difference counts as modified.
        /// Names are compared trimmed and ignoring case, so "A.tune" and "a.tune " match, whereas
        /// the trail uses SameReferences. Times are compared only from index 1 on.
        /// </summary>
        public override bool QuickIsModified
        {
            get
            {
                if (Switches.Count != m_modelBackup.Switches.Count)
                    return true;
                
                Int32 count = Switches.Count;
                for (Int32 index = 0; index < count; index++)
                {
                    String current = (NameOf(Switches[index]) ?? "").Trim();
                    String backup = (NameOf(m_modelBackup.Switches[index]) ?? "").Trim();
                    if (!current.Equals(backup, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                    if (index > 0 && Switches[index].SwitchingTime != m_modelBackup.Switches[index].SwitchingTime)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
