// INode: an element of a method, e.g. a segment, an experiment, a timed switch or a table.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// An element of a method: it is linked below a parent, copied, described, summarized and
    /// serialized.
    /// </summary>
    public interface INode : IDisposable, ICloneable, IDelayedUpdate, ISerialization
    {
        event EventHandler ContentChanged;
        event EventHandler RefreshNeeded;
        event PrepareContextMenuEventHandler PrepareContextMenu;

        bool Disposed { get; }
        string PublicName { get; }
        string FullInternalName { get; }
        string Id { get; set; }
        object Tag { get; set; }
        IActivityNode Parent { get; set; }
        IParentNode PropertyContent { get; }

        INode CreateNewInstance();
        void CopyTo(INode target);
        void New();

        bool CanLinkTo(IActivityNode parentCandidate);
        void LinkTo(IActivityNode parentCandidate);
        void OnPrepareContextMenu(IPosition position, IList<IMenuItem> menu, ref bool cancel);

        void FireContentChanged();
        void FireRefreshNeeded();

        string Get(DescriptionType description);
        void GetStorageState(Cfr21Entry.Type desired, IList<Cfr21Entry> items, Cfr21Entry.Type reset);
        void Summarize(StringBuilder builder, CultureInfo culture, SummaryMode summaryMode, int indentionLevel);

        INode Deserialize(XmlNode node);
        bool FinishDeserialization();
    }
}
