/*
 * Segment is a method-editor tree node that hangs under a method and holds timed actions as
 * children, plus separate leaves, a duration and optional template data (description, type, icon).
 * Child list changes hook or unhook each child's LayoutNeeded and bubble a layout request upward.
 * ContentChanged, RefreshNeeded and LayoutNeeded are stored by name in a DelayedUpdateAdapter, so
 * a delayed-update scope can batch them. The segment's instrument settings live in the toolbox's
 * instrument values at slot 0 while the segment's parent is the toolbox's current method;
 * otherwise they are kept in a local dictionary and swapped in and out as the parent changes.
 * Baselines of duration and children support audit entries and quick modification checks, and
 * Serialize/Deserialize write and read either a template form or a generic duration-plus-settings
 * form.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using Brimerel.MethodEditor.Framework.Editor;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using System.ComponentModel;

namespace Brimerel.MethodEditor.Framework.Implementation.Nodes
{

      /// <summary>
      /// Acts as its own painter, property-link root and serialization object; nested SegmentView
      /// and InstrumentSettingsHost expose its properties and instrument settings to the property
      /// grid.
      /// </summary>
      internal class Segment : ISegment, IAction, IActivityNode, INode, IDisposable, ICloneable, ISerialization, IDelayedUpdate, IPaintForms, ITemplate, IPropertyLinkHelper, IQuickModificationDetection
      {
            /// <summary>
            /// Set to 1 by Interlocked.Exchange in Dispose, so the teardown runs once even if
            /// Dispose is called again or from two threads.
            /// </summary>
            private int m_disposed = 0;
            /// <summary>
            /// Live child actions; Children_Changed is attached in the constructor and detached in
            /// Dispose before the list is cleared.
            /// </summary>
            private SignallingList<IAction> m_children = new SignallingList<IAction>();
            /// <summary>
            /// Baseline of the children taken at the last Modified reset in GetStorageState;
            /// comparing it with m_children yields added and deleted children.
            /// </summary>
            private SignallingList<IAction> m_childrenBackup = new SignallingList<IAction>();
            /// <summary>
            /// Starts at 1 but is overwritten in the constructor with the toolbox's
            /// MethodTimeDefault when a toolbox is given.
            /// </summary>
            private decimal m_duration = 1;                           // im minutes
            /// <summary>
            /// Baseline duration; a difference from m_duration counts as a modification in
            /// GetStorageState and QuickIsModified.
            /// </summary>
            private decimal m_durationBackup = 1;
            /// <summary>
            /// Nodes kept apart from the children: they are cloned in CopyTo, disposed in Dispose,
            /// destroyed in New and summarized after the children.
            /// </summary>
            private SignallingList<INode> m_leaves = new SignallingList<INode>();
            private IAction m_parent = null;
            /// <summary>
            /// Stays null unless CreateInstrumentSettings runs; while it is null,
            /// BackupInstrumentSettings and RestoreInstrumentSettings do nothing.
            /// </summary>
            private IList<IPropertyLinkHelper> m_instrumentSettings;     // entrypoint for the instrument settings
            private string m_name = null;
            private ImageManager m_imageManager;
            private Toolbox m_toolbox;
            private INodeVisualState m_state;
            private object m_tag = null;
            private string m_id;
            /// <summary>
            /// Local copy of the segment settings, exchanged with the toolbox's instrument values
            /// at slot 0 by the backup and restore helpers.
            /// </summary>
            private ISerializationDictionary m_instrumentSettingsContent;
            /// <summary>
            /// Whole area taken by the segment and its laid-out children, recomputed on each Layout
            /// call.
            /// </summary>
            private IArea m_bounds = new Area();
            /// <summary>
            /// Area of the painted capsule shape itself; PaintItem draws into it and Layout sizes
            /// it.
            /// </summary>
            private IArea m_coreBounds = new Area();
            private Guid m_guid = System.Guid.NewGuid();
            /// <summary>
            /// Property-grid view of this segment, returned by both PropertyContent getters.
            /// </summary>
            private SegmentView m_view;
            /// <summary>
            /// Holds the handlers for the named events; it is set to null in Dispose, which
            /// Unregister tolerates.
            /// </summary>
            private DelayedUpdateAdapter m_events;
            private Icon m_icon;
            private string m_description;
            private string[] m_templateType;
            private string m_filename;
            /// <summary>
            /// Shared by all segments for the placeholder text drawn when a segment has no
            /// children.
            /// </summary>
            private static Font m_font = new Font("Arial", 10, FontStyle.Italic);

            /// <summary>
            /// Builds the event adapter, image manager, visual state and property view. Instrument
            /// settings are created only when createInstrumentSettings is true.
            /// </summary>
            public Segment(Toolbox toolbox, bool createInstrumentSettings)
            {
                  // Must exist before Duration is assigned below, because the setter fires
                  // ContentChanged through m_events when the value changes from 1.
                  m_events = new DelayedUpdateAdapter(this);
                  m_toolbox = toolbox;

                  if (toolbox != null)
                        Duration = toolbox.InstrumentValues.MethodTimeDefault;
                  m_imageManager = new ImageManager(toolbox.InstanceData);
                  m_state        = this.Toolbox.CreateVisualState(this);
                  m_view         = new SegmentView(this);
                  m_children.Changed += Children_Changed;     // wichtig: dies nach der Erzeugung von m_view vornehmen!

                  // An empty dictionary is needed so that CopyTo, New and Serialize can use the
                  // content before any backup has replaced it.
                  m_instrumentSettingsContent = new SerializationDictionary();
                  // With false, m_instrumentSettings stays null, so IPropertyLinkHelper.Children
                  // returns null and settings are not exchanged with the toolbox until
                  // CreateInstrumentSettings is called.
                  if (createInstrumentSettings)
                        CreateInstrumentSettings();
            }

            /// <summary>
            /// The usual constructor; it always creates the instrument settings host.
            /// </summary>
            public Segment(Toolbox toolbox) : this(toolbox, true)
            {
            }

            /// <summary>
            /// Replaces the settings list with a single host whose UI content comes from the
            /// toolbox for slot 0; being internal, it can be called after construction by the
            /// two-argument form.
            /// </summary>
            internal void CreateInstrumentSettings()
            {
                  m_instrumentSettings = new List<IPropertyLinkHelper>() { new InstrumentSettingsHost(this) };
            }

	      #region IDisposable Member

            public virtual void Dispose()
            {
                  // Exchange returns the previous value, so every call after the first sees 1 and
                  // returns at once.
                  if (Interlocked.Exchange(ref m_disposed, 1) != 0)
                        return;

                  m_imageManager = null;

                  if (m_children != null)
                  {
                        // Detaching first means that clearing the list below does not run
                        // Children_Changed, which would unhook child events and request a layout
                        // on a segment being torn down.
                        m_children.Changed -= Children_Changed;
                        // Children are copied out and the field is nulled before they are
                        // disposed, so the segment no longer lists them while each one runs its
                        // own Dispose.
                        List<IAction> children = new List<IAction>(m_children);
                        m_children.Clear();
                        m_children = null;
                        foreach (IAction child in children)
                              child.Dispose();
                  }
                  if (m_leaves != null)
                  {
                        // Same pattern as for the children: snapshot, clear, null, then dispose
                        // each leaf.
                        List<INode> leaves = new List<INode>(m_leaves);
                        m_leaves.Clear();
                        m_leaves = null;
                        foreach (INode leave in leaves)
                              leave.Dispose();
                  }
                  if (m_childrenBackup != null)       // Don't dispose them, as they are the m_children!
                  {
                        m_childrenBackup.Clear();
                        m_childrenBackup = null;
                  }
                  m_parent = null;
                  m_name = null;
                  m_state = null;
                  m_tag = null;
                  m_description = null;
                  // The icon belongs to this segment: CopyTo gives each copy its own clone, so
                  // disposing it here does not touch other segments.
                  if (m_icon != null)
                  {
                        m_icon.Dispose();
                        m_icon = null;
                  }
                  m_filename = null;
                  m_view = null;
                  if (m_instrumentSettingsContent != null)
                  {
                        m_instrumentSettingsContent.Clear();
                        m_instrumentSettingsContent = null;
                  }
                  m_events = null;
            }
            public bool Disposed
            {
                  get { return m_disposed != 0; }
            }
            #endregion

	      #region ICopy<INode> Member

            /// <summary>
            /// Explicit interface forms forward to the typed CreateNewInstance below.
            /// </summary>
            INode INode.CreateNewInstance()
            {
                  return CreateNewInstance();
            }

            IActivityNode IActivityNode.CreateNewInstance()
            {
                  return CreateNewInstance();
            }

            /// <summary>
            /// Returns a blank segment on the same toolbox with its own instrument settings host
            /// and no children; CopyTo fills it.
            /// </summary>
            public Segment CreateNewInstance()
            {
                  return new Segment(m_toolbox);
            }

            /// <summary>
            /// The cast throws InvalidCastException when the target is not a Segment.
            /// </summary>
            void INode.CopyTo(INode target)
            {
                  CopyTo((Segment) target);
            }

            void IActivityNode.CopyTo(IActivityNode target)
            {
                  CopyTo((Segment) target);
            }

            /// <summary>
            /// Copies this segment into the target inside the target's delayed-update scope. Leaves
            /// and children are deep-copied with ICloneable and re-parented to the target, bounds
            /// are cloned, the image manager is shared, and the instrument settings pass through
            /// the local dictionaries.
            /// </summary>
            protected virtual void CopyTo(Segment target)
            {
                  using (target.GetDelayedUpdate())
                  {
                        target.m_name          = m_name;
                        target.m_coreBounds    = m_coreBounds.Clone();
                        target.m_bounds        = m_bounds.Clone();
                        // Shared by reference, not cloned, so both segments paint with the same
                        // image manager.
                        target.m_imageManager  = m_imageManager;
                        target.Duration        = Duration;
                        target.State.State     = State.State;

                        List<INode> leaves = new List<INode>();
                        foreach (var leafTemplate in m_leaves)
                        {
                              // Every leaf must implement ICloneable; otherwise this cast throws.
                              INode leaf = (INode) ((ICloneable) leafTemplate).Clone();
                              leaves.Add(leaf);
                              leaf.Parent = target;
                        }
                        // Clones are collected first and added in one AddRange call after their
                        // Parent has been set.
                        target.m_leaves.AddRange(leaves);

                        List<IAction> children = new List<IAction>();
                        foreach (var childTemplate in Children)
                        {
                              IAction child = (IAction) ((ICloneable) childTemplate).Clone();
                              children.Add(child);
                              child.Parent = target;
                        }
                        // Adding to the target's list runs the target's Children_Changed, which
                        // subscribes to each clone's LayoutNeeded.
                        target.m_children.AddRange(children);

                        target.m_description        = m_description;
                        if (m_templateType == null)
                              target.m_templateType = null;
                        else
                              target.m_templateType = (string[])m_templateType.Clone();
                        if (m_icon != null)
                              target.m_icon = (Icon)m_icon.Clone();
                        target.m_filename              = m_filename;

                        // If this segment is attached to the current method, its content is first
                        // refreshed from the toolbox; the content is then copied into the target,
                        // which pushes it into the toolbox only if the target is attached to the
                        // current method itself.
                        AutoBackupInstrumentSettings();
                        m_instrumentSettingsContent.CopyTo(target.m_instrumentSettingsContent);
                        target.AutoRestoreInstrumentSettings();

                        // Raised inside the delayed-update scope opened above, together with the
                        // other changes made to the target.
                        target.FireLayoutNeeded();
                  }
            }

            /// <summary>
            /// Clone is CreateNewInstance followed by CopyTo, so it yields a detached segment with
            /// deep-copied children and leaves.
            /// </summary>
            public virtual object Clone()
            {
                  Segment target = CreateNewInstance();
                  CopyTo(target);
                  return target;
            }

            /// <summary>
            /// Resets the segment to an empty method: all children and leaves go through
            /// Toolbox.Destroy, and duration, names and template data return to their defaults.
            /// </summary>
            public virtual void New()
            {
                  using (GetDelayedUpdate())
                  {
                        List<INode> leaves = new List<INode>();
                        // Nodes are gathered into a separate list first, so the loop does not walk
                        // Children or Leaves while Toolbox.Destroy may be changing them.
                        leaves.AddRange(Children.OfType<INode>());
                        leaves.AddRange(Leaves.OfType<INode>());
                        foreach (var leaf in leaves)
                              Toolbox.Destroy(leaf);

                        Duration                = Toolbox.InstrumentValues.MethodTimeDefault;
                        UserName                = null;
                        Tag                     = null;
                        Icon                    = null;
                        TemplateDescription     = null;
                        TemplateType            = null;
                        Filename                = null;

                        // Clearing and then restoring pushes an empty settings set into the
                        // toolbox, but only while the parent is the current method.
                        m_instrumentSettingsContent.Clear();
                        AutoRestoreInstrumentSettings();
                        // A layout is requested only if something was destroyed; a segment that
                        // was already empty keeps its layout.
                        if (leaves.Count > 0)
                              FireLayoutNeeded();
                  }
            }
		#endregion

            public IToolbox Toolbox
            {
                  get { return m_toolbox; }
            }

            /// <summary>
            /// Relays a child's layout request as this segment's own LayoutNeeded, so it bubbles up
            /// the tree.
            /// </summary>
            protected virtual void ChildrenNeedLayout(object sender, EventArgs e)
            {
                  FireLayoutNeeded();
            }

            protected void AddedChildren(IList<IAction> added)
            {
                  foreach (IAction me in added)
                        me.LayoutNeeded += ChildrenNeedLayout;
            }

            /// <summary>
            /// Unhooks each removed child. A removed child that is still in the baseline is swapped
            /// there for a clone, so the baseline keeps a copy and no longer holds the live
            /// instance.
            /// </summary>
            protected void RemovedChildren(IList<IAction> removed)
            {
                  foreach (IAction me in removed)
                  {
                        me.LayoutNeeded -= ChildrenNeedLayout;
                        if (m_childrenBackup.Contains(me))      // to catch the event of "just adding a child node to an already added one", which is different to 'clone',
                        {                                       // as we don't have a ref. to back up we create a clone from the backup ref.
                              m_childrenBackup.Remove(me);
                              m_childrenBackup.Add((IAction)((ICloneable) me).Clone());
                        }
                  }
            }

            /// <summary>
            /// Removal is handled before addition, so a child that shows up in both lists ends up
            /// subscribed once to LayoutNeeded.
            /// </summary>
            protected virtual void Children_Changed(object sender, ISignallingListEventArgs<IAction> e)
            {
                  RemovedChildren(e.Removed);
                  AddedChildren(e.Added);
                  FireLayoutNeeded();
            }

            void ImageManager_Changed(object sender, EventArgs e)
            {
                  FireRefreshNeeded();
            }

	      #region ITimedNode Member

            [Browsable(false)]
            public decimal Duration
            {
                  get { return m_duration; }
                  // Fires ContentChanged, and through it RefreshNeeded, only when the value really
                  // changes; setting 1 over 1 raises nothing.
                  set
                  {
                        decimal savedDuration = Duration;
                        m_duration = value;
                        if (savedDuration != Duration)
                              FireContentChanged();
                  }
            }            
		#endregion

	      #region IPaint Member

            public void PaintLink(Graphics g, IActivityNode parent, IActivityNode child, Region region, decimal scale)
            {
            }

            /// <summary>
            /// Draws a capsule: the scaled core rectangle, shrunk by half its height on each side,
            /// plus a half-disc at each end. With width 120 and height 20, the middle rectangle
            /// starts 10 in and is 100 wide, the left half-disc spans from x to x+20, and the right
            /// one is shifted by 100. It is filled with the highlight or light gray colour, and the
            /// shape is cut out of the region.
            /// </summary>
            public void PaintItem(Graphics g, IActivityNode node, Region region, decimal scale)
            {
                  IArea globalBounds = node.CoreBounds;
                  GraphicsPath path = new GraphicsPath();
                  RectangleF rectangleF1 = Toolbox.Scale(globalBounds, scale).ToRectangeF();
                  RectangleF newBounds = rectangleF1;
                  rectangleF1.Inflate((-rectangleF1.Height / 2f), 0);
                  path.AddRectangle(rectangleF1);
                  newBounds.Width = newBounds.Height;
                  path.AddPie(newBounds.X, newBounds.Y, newBounds.Width, newBounds.Height, 90, 180);
                  newBounds.Offset(rectangleF1.Width, 0);
                  path.AddPie(newBounds.X, newBounds.Y, newBounds.Width, newBounds.Height, 270, 180);

                  Color brush = node.State.Selected ? SystemColors.Highlight : Color.LightGray;
                  if (node.State != null && node.State.Hovered)
                        brush = Color.FromArgb((brush.R + 255)/2, (brush.G + 255)/2, (brush.B + 255)/2);
                  using (var brushSolid = new SolidBrush(brush))
                        g.FillPath(brushSolid, path);
                  // Removes the capsule from the region the caller passed in, so later drawing
                  // clipped to that region leaves the segment alone.
                  region.Exclude(path);
                  // An empty segment shows a hint built from the visible toolbox parts. With tools
                  // and templates both visible it reads "Drag <tool name>s or <template name>s
                  // here to fill the method". With neither visible, an empty string is drawn.
                  if (Children.Count == 0)
                  {
                        string sTxt;
                        if ((Toolbox.InstrumentValues.Visible & (ToolboxVisible.Tools | ToolboxVisible.Templates)) != 0)
                        {
                              StringBuilder sb = new StringBuilder();
                              sb.Append("Drag ");
                              if ((Toolbox.InstrumentValues.Visible & ToolboxVisible.Tools) != 0)
                              {
                                    sTxt = Templates.ToolName(Toolbox);
                                    sb.Append(sTxt);
                                    sb.Append("s");
                              }
                              if ((Toolbox.InstrumentValues.Visible & (ToolboxVisible.Tools | ToolboxVisible.Templates)) == (ToolboxVisible.Tools | ToolboxVisible.Templates))
                                    sb.Append(" or ");
                              if ((Toolbox.InstrumentValues.Visible & ToolboxVisible.Templates) != 0)
                              {
                                    sTxt = Templates.TemplateName(Toolbox);
                                    sb.Append(sTxt);
                                    sb.Append("s");
                              }
                              sb.Append(" here to fill the method");
                              sTxt = sb.ToString();
                        }
                        else
                              sTxt = "";

                        // The text is centred in white within the unscaled core bounds; the scale
                        // is passed along for the toolbox to apply.
                        Toolbox.PaintToolbox.Draw(sTxt, m_font, g, globalBounds, scale, Color.White, StringAlignment.Center, StringAlignment.Center);
                  }
            }

            /// <summary>
            /// Falls back to the node's core bounds when no position is given, and to the node's
            /// state when no state is given; the icon is centred in that area before scaling.
            /// </summary>
            public void PaintIcon(Graphics g, IActivityNode node, IArea position, INodeVisualState state, decimal scale)
            {
                  IArea area = Toolbox.PaintToolbox.Center(m_imageManager, position ?? node.CoreBounds);

                  ImagePainter.PaintIcon(m_imageManager, g, Toolbox.Scale(area, scale), state ?? node.State);
            }
		#endregion

            /// <summary>
            /// Only a segment without a parent may link, and only to a method.
            /// </summary>
            public virtual bool CanLinkTo(IAction parentCandidate)
            {
                  return (Parent != null) ? false : parentCandidate is IMethod;
            }

            /// <summary>
            /// Does not check CanLinkTo itself; the toolbox creates the link.
            /// </summary>
            public virtual void LinkTo(IAction parentCandidate)
            {
                  Toolbox.EstablishLink(parentCandidate, this);
            }

        /// <summary>
        /// Accepts only timed actions; the null check is redundant with the is test but harmless.
        /// </summary>
        public virtual bool Accepts(INode orphan)
        {
            return (orphan != null) && orphan is ITimedAction;
        }

        /// <summary>
        /// Allows only a method or null. Before the swap, the settings are pulled from the toolbox
        /// if the old parent is the current method. After the swap, they are pushed into the
        /// toolbox if the new parent is the current method. Assigning the same parent returns early
        /// and skips both steps.
        /// </summary>
        public virtual IAction Parent
        {
            get { return m_parent; }
            set
            {
                IMethod method = value as IMethod;
                if (method == null && value != null)
                    throw new ArgumentException("Parent to segment must be a method");

                if (method == m_parent)
                    return;

                AutoBackupInstrumentSettings();
                m_parent = method;
                AutoRestoreInstrumentSettings();
            }
        }

        public virtual ISignallingList<IAction> Children
        {
            get { return m_children; }
        }

        /// <summary>
        /// A segment never has a compound master: the getter returns null and the setter ignores
        /// its value.
        /// </summary>
        public virtual ICompoundMaster CompoundMaster
        {
            get { return null; }
            set
            {
                // not to be supported for a segment
            }
        }

        /// <summary>
        /// Handlers added after disposal are dropped silently.
        /// </summary>
        private void Register(string eventName, EventHandler handler)
        {
            if (!this.Disposed)
                m_events.Register(eventName, handler);
        }

        /// <summary>
        /// A null adapter is tolerated, and after disposal any exception from the adapter is
        /// swallowed so that handlers can detach during teardown.
        /// </summary>
        private void Unregister(string eventName, EventHandler handler)
        {
            if (!this.Disposed)
            {
                if (m_events == null)
                    return;
                m_events.Unregister(eventName, handler);
            }
            else
            {
                try
                {
                    if (m_events != null)
                        m_events.Unregister(eventName, handler);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Handlers are kept by name in the adapter; these names must match the strings passed to
        /// m_events.Fire.
        /// </summary>
        public event EventHandler ContentChanged
        {
            add { this.Register("ContentChanged", value); }
            remove { this.Unregister("ContentChanged", value); }
        }

        public event EventHandler RefreshNeeded
        {
            add { this.Register("RefreshNeeded", value); }
            remove { this.Unregister("RefreshNeeded", value); }
        }

        public event EventHandler LayoutNeeded
        {
            add { this.Register("LayoutNeeded", value); }
            remove { this.Unregister("LayoutNeeded", value); }
        }

        /// <summary>
        /// An ordinary event field, unlike the three named events above, so it is not affected by
        /// delayed updates.
        /// </summary>
        public event PrepareContextMenuEventHandler PrepareContextMenu;

        /// <summary>
        /// Any candidate that is not an IAction, including null, cannot be linked.
        /// </summary>
        public bool CanLinkTo(IActivityNode parentCandidate)
        {
            IAction action = parentCandidate as IAction;
            return (action != null) && this.CanLinkTo(action);
        }

        /// <summary>
        /// Throws ArgumentException for any candidate that is not an IAction, null included.
        /// </summary>
        public void LinkTo(IActivityNode parentCandidate)
        {
            IAction action = parentCandidate as IAction;
            if (action != null)
            {
                this.LinkTo(action);
                return;
            }
            throw new ArgumentException("parent candidate must be an IAction");
        }

        /// <summary>
        /// Handlers may add menu items or set cancel to stop the menu.
        /// </summary>
        public virtual void OnPrepareContextMenu(IPosition position, IList<IMenuItem> menu, ref bool cancel)
        {
            if (this.PrepareContextMenu != null)
                this.PrepareContextMenu(this, position, menu, ref cancel);
        }

        public virtual string PublicName
        {
            get { return "Segment"; }
        }

        /// <summary>
        /// A content change also requests a repaint, so listeners of either event are informed.
        /// </summary>
        public void FireContentChanged()
        {
            m_events.Fire("ContentChanged");
            FireRefreshNeeded();
        }

        public void FireRefreshNeeded()
        {
            m_events.Fire("RefreshNeeded");
        }

        public void FireLayoutNeeded()
        {
            m_events.Fire("LayoutNeeded");
        }

        /// <summary>
        /// Without a user name, the public name is shown. Setting "" or the public name stores
        /// null; for example, setting "Segment" leaves m_name null and the getter still returns
        /// "Segment". Every set requests a repaint, even when the value does not change.
        /// </summary>
        public virtual string UserName
        {
            get { return m_name ?? PublicName; }
            set
            {
                string newValue = value;
                if (newValue == PublicName || newValue == "")
                    newValue = null;
                m_name = newValue;
                FireRefreshNeeded();
            }
        }

        /// <summary>
        /// Long and Brief use the template description when there is one; Short and Tooltip always
        /// use the fixed text; UserDefined returns the public name; anything else returns "".
        /// </summary>
        public virtual string Get(DescriptionType description)
        {
            switch (description)
            {
                case DescriptionType.Long:
                case DescriptionType.Brief:
                  return m_description ?? "Point of access for experiment elements";
                case DescriptionType.Short:
                case DescriptionType.Tooltip:
                  return "Point of access for experiment elements";
                case DescriptionType.UserDefined:
                  return PublicName;
                default:
                  return "";
            }
        }

        /// <summary>
        /// Applies the same method-or-null check as Parent before delegating, so the explicit
        /// interface path throws the same ArgumentException.
        /// </summary>
        IActivityNode INode.Parent
        {
            get { return Parent; }
            set
            {
                IMethod method = value as IMethod;
                if (method == null && value != null)
                    throw new ArgumentException("Parent to segment must be a method");
                Parent = method;
            }
        }

        /// <summary>
        /// Exposes the children as activity nodes through a typed view of the same list.
        /// </summary>
        ISignallingList<IActivityNode> IActivityNode.Children
        {
            get { return Children.ToType<IActivityNode>(); }
        }

        public ISignallingList<INode> Leaves
        {
            get { return m_leaves; }
        }

        public IArea CoreBounds
        {
            get { return m_coreBounds; }
        }

        public IArea Bounds
        {
            get { return m_bounds; }
        }

        /// <summary>
        /// Only children in coreObjects, and children that are not timed actions at all, are laid
        /// out under the segment. Other timed children are sent to half of decimal.MinValue, which
        /// keeps them far out of view and leaves room for offsets to be added without overflow. An
        /// empty segment gets a core of 6 item widths by half an item height, for example 240 by 20
        /// with 40 by 40 items.
        /// </summary>
        public void Layout(IPosition upperLeft, IEnumerable<ITimedAction> coreObjects)
        {
            List<IAction> validChildren = new List<IAction>();
            foreach (IAction child in Children)
            {
                ITimedAction action2 = child as ITimedAction;
                if (action2 == null)
                {
                    validChildren.Add(child);
                }
                else if (coreObjects.Contains(action2))
                {
                    validChildren.Add(child);
                }
                else
                {
                    child.Layout(new Position(decimal.MinValue / 2, decimal.MinValue / 2));
                }
            }
            // Bounds start from upperLeft alone; the unions below grow them to cover the core and
            // the children.
            m_bounds = new Area(upperLeft, upperLeft);
            if (Children.Count == 0)
            {
                m_coreBounds = new Area(upperLeft, new Span(6 * Toolbox.ItemSize.Width, Toolbox.ItemSize.Height / 2));
                m_bounds = Area.Union(m_bounds, m_coreBounds);
            }
            else
            {
                // With children, the core starts one item wide and a quarter item high. The
                // toolbox arranges the valid children horizontally to the left, using a span of
                // half an item width by one and a half item heights, and may adjust the core
                // through ref.
                m_coreBounds = new Area(upperLeft, new Span(Toolbox.ItemSize.Width, Toolbox.ItemSize.Height / 4));
                IActivityNode[] validChildrenArray = validChildren.ToArray();
                m_bounds = Area.Union(m_bounds, Toolbox.Layout(validChildrenArray, ref m_coreBounds, new Span(Toolbox.ItemSize.Width / 2, Toolbox.ItemSize.Height + Toolbox.ItemSize.Height / 2), Toolbox.ItemSize, System.Windows.Forms.Orientation.Horizontal, Arrangement.Left));
                // The core is stretched past the children by half an item width, so the capsule
                // spans all of them. The branch depends on Children.Count, so a segment whose
                // children were all filtered out still takes this path, with an empty array.
                m_coreBounds.Width = m_bounds.Width + (Toolbox.ItemSize.Width / 2);
                m_bounds = Area.Union(m_bounds, m_coreBounds);
            }
        }

        /// <summary>
        /// Treats every timed child as core, so this overload hides none of them.
        /// </summary>
        public void Layout(IPosition upperLeft)
        {
            List<ITimedAction> coreObjs = new List<ITimedAction>();
            foreach (IAction child in Children)
            {
                if (child is ITimedAction)
                    coreObjs.Add((ITimedAction)child);
            }
            Layout(upperLeft, coreObjs);
        }

        public IActivityNode HitTest(IPosition position)
        {
            return Toolbox.HitTest(this, position);
        }

        public IPaintForms Painter
        {
            get { return this; }
        }

        public INodeVisualState State
        {
            get { return m_state; }
        }

        /// <summary>
        /// The returned scope holds back the named events until it is disposed; CopyTo and New wrap
        /// their work in it.
        /// </summary>
        public IDisposable GetDelayedUpdate()
        {
            return m_events.GetDelayedUpdate();
        }

        public virtual IParentNode PropertyContent
        {
            get
            {   // the content for the time view is this
                return m_view;
            }
        }

        public object Tag
        {
            get { return m_tag; }
            set { m_tag = value; }
        }

        /// <summary>
        /// Reports audit entries for changes since the last reset: a changed duration as an edit
        /// with old and new values in invariant culture (for example "2.5" against "1"), baseline
        /// children no longer present as deleted, and new children as added. The toolbox settings
        /// at slot 0, the children and the leaves are then asked in turn.
        /// </summary>
        public void GetStorageState(Cfr21Entry.Type desired, IList<Cfr21Entry> items, Cfr21Entry.Type reset)
        {
            var inv = System.Globalization.CultureInfo.InvariantCulture;

            if ((desired & Cfr21Entry.Type.Modified) != 0)
            {
                if (m_duration != m_durationBackup)
                    items.Add(new Cfr21Entry(Cfr21Entry.CauseEdited, "Method.Time.Method duration", m_duration.ToString(inv), m_durationBackup.ToString(inv)));
                foreach (IAction child in m_childrenBackup)
                {
                    if (!m_children.Contains(child))
                        items.Add(new Cfr21Entry(Cfr21Entry.CauseDeleted, "Segment", child.Get(DescriptionType.UserDefined)));
                }
                foreach (IAction child in m_children)
                {
                    if (!m_childrenBackup.Contains(child))
                        items.Add(new Cfr21Entry(Cfr21Entry.CauseAdded, "Segment", child.Get(DescriptionType.UserDefined)));
                }
            }
            Toolbox.InstrumentValues.GetStorageState(0, desired, items, reset);
            foreach (IAction child in Children)
                child.GetStorageState(desired, items, reset);
            foreach (INode leaf in Leaves)
                leaf.GetStorageState(desired, items, reset);

            // A reset that includes Modified makes the current duration and children the new
            // baseline; this happens after the children and leaves have reported, so the entries
            // above reflect the old baseline.
            if ((reset & Cfr21Entry.Type.Modified) != 0)
            {
                m_durationBackup = m_duration;
                if (m_childrenBackup != null)
                    m_childrenBackup.Clear();
                m_childrenBackup = new SignallingList<IAction>(m_children);
            }
        }

        /// <summary>
        /// Normal mode writes the instrument settings summary two levels deeper, then an Experiment
        /// heading (singular for one child), or a note when there are none, then each child, then a
        /// Setup heading followed by the leaves. Any other mode writes the settings, then the
        /// children and leaves one level deeper inside an object scope named for the experiments.
        /// </summary>
        public void Summarize(StringBuilder builder, System.Globalization.CultureInfo culture, SummaryMode summaryMode, int indentionLevel)
        {
            // as a segment is not explicitly shown in the 'normal' summary, we only span the children to indent stuff
            if (summaryMode == SummaryMode.Normal)
            {
                Toolbox.InstrumentValues.Summarize(0, builder, culture, summaryMode, indentionLevel + 2);
                if (Children.Count > 0)
                {
                    builder.AppendLine("\\T{\\b\\i 1c}");
                    builder.AppendLine("Experiment" + (Children.Count == 1 ? "" : "s"));
                    builder.AppendLine();
                }
                else
                {
                    builder.AppendLine("{\\b There are still no experiments defined.}");
                }
                foreach (IAction child in Children)
                    child.Summarize(builder, culture, summaryMode, indentionLevel);
                builder.AppendLine();
                builder.AppendLine("\\T{\\b\\i 1c}");
                builder.AppendLine("Setup");
                builder.AppendLine();
                builder.AppendLine();
                foreach (INode leave in Leaves)
                    leave.Summarize(builder, culture, summaryMode, indentionLevel);
                return;
            }
            Toolbox.InstrumentValues.Summarize(0, builder, culture, summaryMode, indentionLevel + 2);
            using (Toolbox.Chromeleon.Object(culture, builder, "Experiments", (Children.Count ==1? "Experiment" : "Experiments"), indentionLevel))
            {
                foreach (IAction child in Children)
                    child.Summarize(builder, culture, summaryMode, indentionLevel + 1);
                foreach (INode node in Leaves)
                    node.Summarize(builder, culture, summaryMode, indentionLevel + 1);
            }
        }

        /// <summary>
        /// The segment takes the next number from the caller's counter. Its children are numbered
        /// with a fresh counter from the toolbox, so their ids do not depend on the outer
        /// numbering. Leaves are not prepared here.
        /// </summary>
        public void SerializationPrepare(ICounter counter)
        {
            Id = counter.GetNext().ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
            ICounter cloneCounter = Toolbox.SerializeToolbox.NewCounter();
            foreach (IAction child in Children)
                ((ISerialization)child).SerializationPrepare(cloneCounter);
        }

        public System.Xml.XmlNode Serialize(System.Xml.XmlNode parent)
        {
            System.Xml.XmlNode result = Toolbox.SerializeToolbox.Serialize(parent, this);

            List<ISerializationObject> items = new List<ISerializationObject>();
            // for a template, the content is different from the normal situation. Because with every release
            // the content becomes more and more complex we need a special treatment to support both forms.
            // So when a template has been detected, the normalized form should look like as follows:
            //        <Segment Guid="32f8ffc4-8d8c-403c-8429-92d82f1965ff" Id="120376409">
            //          <Description>Point of access for experiment elements</Description>
            //          <TemplateType>method;uv</TemplateType>
            //          <Icon>serialized icon</Icon>
            //        </Segment>
            // The generic result is as follows:
            //        <Segment Guid="32f8ffc4-8d8c-403c-8429-92d82f1965ff" Id="120376409">
            //          <Length Value="1.0" Units="Minutes" />
            //          <Settings />
            //        </Segment>

            if (TemplateDescription != null || TemplateType != null)
            {
                  // A null description is written as "", so a template always carries a
                  // Description element and is recognised as a template on reading.
                  string description = TemplateDescription ?? "";                  
                  items.Add(Toolbox.SerializeToolbox.Encapsulate("Description", description));

                  string[] tt = TemplateType ?? new string[0];
                  items.Add(Toolbox.SerializeToolbox.Encapsulate("TemplateType", Helper.TemplateConverter.ToString(tt)));

                  string iAsString = null;
                  // IconToString returns null on failure, in which case the Icon element is
                  // written with no value.
                  if (Icon != null)
                        iAsString = IconToString(Icon);
                  items.Add(Toolbox.SerializeToolbox.Encapsulate("Icon", iAsString));
            }
            else
            {
                  items.Add(Toolbox.SerializeToolbox.Encapsulate("Length", Duration, SerializationAttributes.Minutes));
                  var xmlSettings = result.OwnerDocument.CreateElement("Settings");
                  result.AppendChild(xmlSettings);
                  // The settings are pulled from the toolbox first, when attached to the current
                  // method, so the file gets the live values rather than a stale local copy.
                  AutoBackupInstrumentSettings();
                  Toolbox.SerializeToolbox.Serialize(xmlSettings, m_instrumentSettingsContent.Values);
            }
            Toolbox.SerializeToolbox.Serialize(result, items);
            return result;
        }

        /// <summary>
        /// Replaces the local content object with the one the toolbox returns for slot 0; nothing
        /// happens when no settings host exists.
        /// </summary>
        private void BackupInstrumentSettings()
        {
            if (m_instrumentSettings != null)
                m_instrumentSettingsContent = Toolbox.InstrumentValues.GetSegmentSettings(0);
        }

        /// <summary>
        /// Acts only while this segment's parent is the toolbox's current method, so a segment
        /// elsewhere keeps its local content untouched.
        /// </summary>
        private void AutoBackupInstrumentSettings()
        {
            if (m_parent != null && m_parent == Toolbox.GetMethod())
                BackupInstrumentSettings();
        }

        /// <summary>
        /// Pushes the local content into the toolbox at slot 0, only when a settings host exists.
        /// </summary>
        private void RestoreInstrumentSettings()
        {
            if (m_instrumentSettings != null)
                Toolbox.InstrumentValues.SetSegmentSettings(0, m_instrumentSettingsContent);
        }

        /// <summary>
        /// Same guard as the backup, so only the segment of the current method writes into the
        /// toolbox.
        /// </summary>
        private void AutoRestoreInstrumentSettings()
        {
            if (m_parent != null && m_parent == Toolbox.GetMethod())
                RestoreInstrumentSettings();
        }

        /// <summary>
        /// Built from the runtime type, so a derived class reports its own name.
        /// </summary>
        public string FullInternalName
        {
            get { return "Framework." + GetType().Name; }
        }

        public string Id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        /// <summary>
        /// Reverses Serialize. A Description or TemplateType value selects the template form, which
        /// also restores the icon when present. Otherwise the Length is read in minutes, and the
        /// Settings element, or an empty list when it is absent, is prepared by the toolbox and
        /// pushed to slot 0 right away, without the parent check used by the automatic restore.
        /// Returns this same instance.
        /// </summary>
        public INode Deserialize(System.Xml.XmlNode node)
        {
            IList<System.Xml.XmlNode> implicitParameters;
            ISerializationAttributes attributes;
            var values = Toolbox.SerializeToolbox.Deserialize(this, node, out implicitParameters);
            string description=  values.OptRetrieveString("Description", out attributes);
// expected values: 'method' and/or 'uv' etc
            string templateType = values.OptRetrieveString("TemplateType", out attributes);
            string icon = values.OptRetrieveString("Icon", out attributes);

            if (description != null || templateType != null)
            {
                  TemplateDescription = description;
                  // expected values: 'method' and/or 'uv' etc
                  TemplateType = Helper.TemplateConverter.FromString(templateType);
                  if (icon != null)
                        Icon = IconFromString(icon);
            }
            else
            {   // generic case
                  // Uses RetrieveDecimal rather than an Opt variant, so the Length value is read
                  // as a required field.
                  Duration = values.RetrieveDecimal("Length", out attributes, Unit.Minutes);
                  IList<System.Xml.XmlNode> settings = null;
                  if (implicitParameters != null)
                  {
                        settings = Toolbox.SerializeToolbox.Unbox(implicitParameters, "Settings", out attributes);
                  }
                  if (settings == null)
                        settings = new List<System.Xml.XmlNode>();
                  m_instrumentSettingsContent = Toolbox.InstrumentValues.SetSegmentSettingsPrepare(settings);
                  Toolbox.InstrumentValues.SetSegmentSettings(0, m_instrumentSettingsContent);
            }

            return this;
      }

        public bool FinishDeserialization()
        {
            return true;
        }

        /// <summary>
        /// Saves the icon to memory and returns the bytes as Base64, or null if saving fails.
        /// </summary>
        private string IconToString(Icon icon)
        {
            string result = null;
            try
            {
                  using (var mStream = new System.IO.MemoryStream(2000))
                  {
                        icon.Save(mStream);
                        var bytes = mStream.GetBuffer();
                        result = Convert.ToBase64String(bytes);
                  }
            }
            catch
            {
                  // do NOT show a problem during copy operations etc.
                  return null;
            }

            return result;
        }

        /// <summary>
        /// Returns null for invalid Base64 or icon data instead of throwing, so a damaged Icon
        /// element yields no icon.
        /// </summary>
        private Icon IconFromString(string icon)
        {
            Icon result = null;
            try
            {
                  using (System.IO.MemoryStream mStream = new System.IO.MemoryStream(Convert.FromBase64String(icon)))
                        result = new Icon(mStream);
            }
            catch
            {
                  // do NOT show a problem during copy operations etc.
                  return null;
            }

            return result;
        }

        /// <summary>
        /// Hidden from the property grid and designer; written to and read from files only in the
        /// template form, and disposed with the segment.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Icon Icon
        {
            get { return m_icon; }
            set { m_icon = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public string TemplateDescription
        {
            get { return m_description; }
            set { m_description = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public string[] TemplateType
        {
            get { return m_templateType; }
            set { m_templateType = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public string Filename
        {
            get { return m_filename; }
            set { m_filename = value; }
        }

      /// <summary>
      /// Checks for a change without building the full audit list: first the duration, then
      /// children removed or added against the baseline, then toolbox entries for slot 0 asked
      /// without a reset, and finally the children through the helper. It returns at the first sign
      /// of change.
      /// </summary>
      public bool QuickIsModified
      {
            get
            {
                  if (m_duration != m_durationBackup)
                        return true;

                  foreach (IAction child in m_childrenBackup)
                  {
                        if (!m_children.Contains(child))
                              return true;
                  }
                  foreach (IAction child in m_children)
                  {
                        if (!m_childrenBackup.Contains(child))
                              return true;
                  }
                  List<Cfr21Entry> list = new List<Cfr21Entry>(1000);
                  Toolbox.InstrumentValues.GetStorageState(0, Cfr21Entry.Type.Modified, list, Cfr21Entry.Type.None);
                  if (list.Count > 0)
                        return true;

                  // Reached only when the list is still empty, since any entry returned true
                  // above.
                  return Helper.QuickModificationChecker.AreChildrenModified(this, list);
            }
      }

        /// <summary>
        /// Null when the segment was built without instrument settings; otherwise the single
        /// settings host.
        /// </summary>
        IList<IPropertyLinkHelper> IPropertyLinkHelper.Children
        {
            get { return m_instrumentSettings; }
        }

        /// <summary>
        /// The segment is the root of its property-link tree, so it has no parent there.
        /// </summary>
        IPropertyLinkHelper IPropertyLinkHelper.Parent
        {
            get { return null; }
        }

        IParentNode IPropertyLinkHelper.PropertyContent
        {
            get { return m_view; }
        }

        // as the name implies it is the content of the list which is exposed to the property grid. It contains
        // ALL properties to be exposed for this node.
        [CategorySortAttribute("Global Settings,Time", Collapsed = "Data dependent settings")]
        public class SegmentView : ISegmentView, IParentNode
        {
            /// <summary>
            /// Every property of the view reads or writes through this back reference, so grid
            /// edits change the segment directly.
            /// </summary>
            private Segment m_parent;

            internal SegmentView(Segment parent)
            {
                m_parent = parent;
            }

            [Browsable(false)]
            public object Node
            {
                get { return m_parent; }
            }

            /// <summary>
            /// Edits go through Segment.Duration, so changes fire ContentChanged. The unit list
            /// expresses seconds and hours in minutes, as factors of 1/60 and 60.
            /// </summary>
            [Category("Time")]
            [Description("Duration of the method")]
            [DisplayName("Method duration")]
            [NumericCheck("MinimumAcquisitionTime", "MaximumAcquisitionTime", 2, Units = "min;s=0.01666666666666666666666666666666;h=60")]
            public decimal Duration
            {
                get { return m_parent.Duration; }
                set { m_parent.Duration = value; }
            }

            /// <summary>
            /// Named in the NumericCheck attribute above, so renaming either bound breaks that
            /// link; both read the limits from the toolbox instrument values.
            /// </summary>
            [Browsable(false)]
            private decimal MinimumAcquisitionTime
            {
                get { return m_parent.Toolbox.InstrumentValues.MethodTimeMinimum; }
            }

            [Browsable(false)]
            private decimal MaximumAcquisitionTime
            {
                get { return m_parent.Toolbox.InstrumentValues.MethodTimeMaximum; }
            }
        }

        /// <summary>
        /// Child node in the property-link tree that shows the toolbox's segment settings UI for
        /// slot 0; its parent is the owning segment, and it has no children.
        /// </summary>
        private class InstrumentSettingsHost : IPropertyLinkHelper
        {
            private Segment m_segment;
            private IParentNode m_content;

            internal InstrumentSettingsHost(Segment parent)
            {
                m_segment = parent;
                // The UI content is fetched once at construction and then reused for the life of
                // the host.
                m_content = parent.Toolbox.InstrumentValues.GetSegmentSettingsUi(0, this);
            }

            [Browsable(false)]
            public IList<IPropertyLinkHelper> Children
            {
                get { return null; }
            }

            [Browsable(false)]
            public IPropertyLinkHelper Parent
            {
                get { return m_segment; }
            }

            [Browsable(false)]
            public IParentNode PropertyContent
            {
                get { return m_content; }
            }
        }
      }
}
