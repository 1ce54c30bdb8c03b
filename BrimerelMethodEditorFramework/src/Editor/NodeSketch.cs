/*
 * A Windows Forms control that draws a method's tree of activity nodes at an adjustable zoom and
 * lets the user hover over, select, drag, expand, zoom and delete nodes. Setting Method subscribes
 * to its LayoutNeeded event and walks the node tree, hooking each node's RefreshNeeded event so
 * that a node change repaints only that node's scaled rectangle. Painting, hit-testing and
 * preferred size all start from the method's first ISegment child. Mouse handlers turn client
 * points into screen points, and HitTest turns them back and divides by the scale. Selection lives
 * in the Toolbox's ScanEventSelectionList and is mirrored onto each node's State.Selected flag.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Brimerel.MethodEditor.Link;
using System.Drawing;
using Brimerel.MethodEditor.Framework.Editor.Helper;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Link.Toolbox;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Drawing2D;

namespace Brimerel.MethodEditor.Framework.Editor
{
    /// <summary>
    /// The public Handle* methods carry the mouse logic for IMouseEventSink, and the control's own
    /// On* overrides call them as well.
    /// </summary>
    public class NodeSketch : Control, IMouseEventSink
    {
        #region LIBRARY

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ResumeLayout(false);
        }
        #endregion
        #region INITIALISATION

        /// <summary>
        /// ScaleMin and ScaleMax bound the zoom only in HandleMouseWheel; the ScaleFactor setter
        /// itself accepts any value.
        /// </summary>
        private const decimal ScaleMin = 0.25m;
        private const decimal ScaleMax = 2.0m;

        public NodeSketch()
        {
            InitializeComponent();

            // Double buffering matters because OnPaintBackground does nothing and OnPaint paints
            // every pixel, background included.
            DoubleBuffered = true;

            // Being selectable lets Select and Focus in the mouse handlers give this control
            // keyboard focus, which ProcessDialogKey needs for Ctrl+A and Shift+F10.
            SetStyle(ControlStyles.Selectable, true);
        }

        protected override void Dispose(bool disposing)
        {
            // Cleanup runs before base.Dispose so that event subscriptions are removed while the
            // method and nodes are still reachable.
            Cleanup(disposing);
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Managed state is released only when disposing is true; drag cursors and the drag payload
        /// are released in both cases.
        /// </summary>
        private void Cleanup(bool disposeAlsoManagedStuff)
        {
            if (disposeAlsoManagedStuff)
            {
                // Closing the open menu moves it into m_forDisposal, so the next block disposes it
                // too.
                CloseContextMenu();

                if (m_forDisposal != null)
                {
                    m_forDisposal.Dispose();
                    m_forDisposal = null;
                }

                if (m_nodes != null)
                {
                    // Each node is unhooked so that later refreshes of that node no longer call
                    // back into this control.
                    foreach (IActivityNode node in m_nodes) node.RefreshNeeded -= NodeRefreshNeeded;
                    m_nodes.Clear();
                    m_nodes = null;
                }

                if (m_tooltip != null)
                {
                    m_tooltip.Dispose();
                    m_tooltip = null;
                }

                m_hoveredItem = null;
                if (m_method != null) m_method.LayoutNeeded -= Method_LayoutNeeded;
                m_method = null;
                m_toolbox = null;
            }

            DestroyDragCursor();
            DisposeDragItem();
        }

        private void DisposeDragItem()
        {
            if (m_dragCursorItem != null)
            {
                m_dragCursorItem.Dispose();
                m_dragCursorItem = null;
            }
        }

        /// <summary>
        /// The result is at least large enough to reach the primary node's right and bottom edges,
        /// using its unscaled Bounds; e.g. a proposed size of 100x50 with node bounds ending at
        /// (300,40) gives 300x50.
        /// </summary>
        public override System.Drawing.Size GetPreferredSize(System.Drawing.Size proposedSize)
        {
            System.Drawing.Size sizePrimary = System.Drawing.Size.Empty;
            if ((PrimaryDisplayNode != null) && (!PrimaryDisplayNode.Disposed) && (!IsDisposed) && (!Disposing))
            {
                // Any exception while reading the bounds is swallowed, and sizePrimary stays empty
                // so the proposed size wins.
                try
                {
                    System.Drawing.Rectangle r = PrimaryDisplayNode.Bounds.ToRectangle();
                    sizePrimary = new Size(r.Right, r.Bottom);
                }
                catch
                {
                }
            }

            return new System.Drawing.Size(Math.Max(proposedSize.Width, sizePrimary.Width),
                Math.Max(proposedSize.Height, sizePrimary.Height));
        }
        #endregion

        #region SPECIFIC PROPERTIES

        /// <summary>
        /// Returns the first child of the method that is an ISegment, or null when there is no
        /// method or no segment child; this node is the root for painting, hit-testing and
        /// preferred size.
        /// </summary>
        internal IAction PrimaryDisplayNode
        {
            get
            {
                if (m_method != null)
                    foreach (IAction child in Method.Children)
                        if (child is ISegment)
                            return child;
                return null;
            }
        }

        private IMethod m_method;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IMethod Method
        {
            get { return m_method; }
            set
            {
                // Assigning the same instance is a no-op and skips the tree walk.
                if (m_method == value) return;
                // The LayoutNeeded subscription moves from the old method to the new one, so only
                // the current method can trigger a node rebuild.
                if (m_method != null) m_method.LayoutNeeded -= Method_LayoutNeeded;
                m_method = value;
                if (m_method != null) m_method.LayoutNeeded += Method_LayoutNeeded;
                // With a null method, TraverseNode returns at once, so every old node is unhooked
                // and the set becomes empty.
                DetermineNodesInMethod();
                Invalidate();
            }
        }

        private ToolTip m_tooltip;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public ToolTip Tooltip
        {
            get { return m_tooltip; }
            set { m_tooltip = value; }
        }

        /// <summary>
        /// m_dragItem is the node hit at a plain left mouse-down and becomes the drag source once
        /// the pointer leaves m_dragArea.
        /// </summary>
        private IActivityNode m_dragItem;
        /// <summary>
        /// m_hoveredItem is the node whose State.Hovered this control has set to true.
        /// </summary>
        private IActivityNode m_hoveredItem;
        /// <summary>
        /// m_dragCursorItem is the payload handed to DoDragDrop and exists only while a drag runs.
        /// </summary>
        private DraggingNode m_dragCursorItem;

        /// <summary>
        /// m_contextMenu is the menu currently shown; m_forDisposal holds the previously closed
        /// menu until the next close or until disposal.
        /// </summary>
        private ContextMenuPlayer m_contextMenu;
        private ContextMenuPlayer m_forDisposal;

        /// <summary>
        /// When this is false, OnLeave clears the nodes' Selected flags but keeps the selection
        /// list, and OnFocusGotten sets the flags again.
        /// </summary>
        private bool m_showSelectionAlways = true;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [DefaultValue(true)]
        public bool ShowSelectionAlways
        {
            get { return m_showSelectionAlways; }
            set { m_showSelectionAlways = value; }
        }

        /// <summary>
        /// Both cursors are built lazily in OnGiveFeedback from an image of the dragged node and
        /// are destroyed after each drag.
        /// </summary>
        private Cursor m_dragCursorOk;
        private Cursor m_dragCursorFail;

        private Toolbox m_toolbox;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [DefaultValue(null)]
        internal Toolbox Toolbox
        {
            get { return m_toolbox; }
            set { m_toolbox = value; }
        }
        #endregion

        /// <summary>
        /// The location must be in screen coordinates; it is turned into client coordinates and
        /// divided by the scale, e.g. client (200,100) at scale 2 tests model point (100,50).
        /// </summary>
        public IActivityNode HitTest(Point location)
        {
            if (Method == null || PrimaryDisplayNode == null)
                return null;
            else
            {
                Position p = new Position(PointToClient(location));
                return PrimaryDisplayNode.HitTest(new Position(p.X / ScaleFactor, p.Y / ScaleFactor));
            }
        }

        /// <summary>
        /// Raised only when ScaleFactor actually changes value.
        /// </summary>
        public event EventHandler ScaleChanged;

        private decimal m_scale = 1.0m;
        public decimal ScaleFactor
        {
            get { return m_scale; }
            set
            {
                if (value != m_scale)
                {
                    m_scale = value;
                    if (ScaleChanged != null) ScaleChanged(this, EventArgs.Empty);
                    // Refresh repaints at once, so the new zoom shows before the setter returns.
                    Refresh();
                }
            }
        }

        #region UI MOUSE HOVER

        /// <summary>
        /// Clears the hover flag of the current hovered node, if any.
        /// </summary>
        private void Unhover()
        {
            if (m_hoveredItem != null)
            {
                if (m_hoveredItem.State != null) m_hoveredItem.State.Hovered = false;
                m_hoveredItem = null;
            }
        }
        /// <summary>
        /// The location is in screen coordinates; the tooltip shows the hit node's long
        /// description, is only reset when the text differs, and is set to an empty string when
        /// nothing is hit.
        /// </summary>
        protected void SetHovered(Point location)
        {
            IActivityNode h = HitTest(location);
            if (Tooltip != null)
            {
                if (h != null)
                {
                    string tt = h.Get(DescriptionType.LongDescription);
                    if (Tooltip.GetToolTip(this) != tt)
                        Tooltip.SetToolTip(this, tt);
                }
                else
                    Tooltip.SetToolTip(this, "");

            }

            // The old node's flag is cleared before the new one is set, so at most one node
            // tracked here has Hovered true.
            if (h != m_hoveredItem && m_hoveredItem != null)
            {
                if (m_hoveredItem.State != null) 
                    m_hoveredItem.State.Hovered = false;
                m_hoveredItem = null;
            }
            if (h != m_hoveredItem && h != null)
            {
                m_hoveredItem = h;
                if (m_hoveredItem.State != null) 
                    m_hoveredItem.State.Hovered = true;
            }
        }
        #endregion

        #region UI MOUSE SELECTION

        /// <summary>
        /// Misses, segments and disposed nodes are ignored, so a click on empty space or on a
        /// segment leaves the selection unchanged.
        /// </summary>
        protected void SetSelected(Point location, bool controlPressed)
        {
            IActivityNode s = HitTest(location);
            if (s == null || s is ISegment || s.Disposed) return;

            // With Control held, Remove returning false means the node was not selected, so it is
            // added; otherwise its removal already deselected it.
            if (controlPressed)
            {
                // IF THE CONTROL IS PRESSED, TOGGLE SELECTION OF THIS ONE ITEM
                if (!m_toolbox.ScanEventSelectionList.Remove(s))
                {
                    m_toolbox.ScanEventSelectionList.Add(s);
                    s.State.Selected = true;
                }
                else s.State.Selected = false;
            }
            else
            {
                // OTHERWISE, CLEAR THE SELECTION AND MAKE THIS SELECTION
                bool wasSelected = m_toolbox.ScanEventSelectionList.Contains(s);
                // A plain click on the only selected node clears the selection; otherwise the node
                // becomes the sole selection, e.g. {A} clicking A gives {}, {A,B} clicking A gives
                // {A}, and {B} clicking A gives {A}.
                bool wasNotOnlySelected = m_toolbox.ScanEventSelectionList.Count > 1;
                // The clear and the add both run inside the list's delayed-update scope, which
                // ends when the using block disposes it.
                using (m_toolbox.ScanEventSelectionList.GetDelayedUpdate())
                {
                    m_toolbox.DeselectAllScanEvents();
                    if (wasNotOnlySelected || !wasSelected)
                    {
                        m_toolbox.ScanEventSelectionList.Add(s);
                        s.State.Selected = true;
                    }
                }
            }
        }

        #endregion

        #region PAINTING

        /// <summary>
        /// Only the node's CoreBounds, scaled through the Toolbox by ScaleFactor, is invalidated;
        /// without a Toolbox nothing is invalidated.
        /// </summary>
        private void NodeRefreshNeeded(Object sender, EventArgs e)
        {
            IActivityNode n = sender as IActivityNode;
            if (n != null && Toolbox != null)
                Invalidate(Toolbox.Scale(n.CoreBounds, ScaleFactor).ToRectangle());
        }


        /// <summary>
        /// Walks the tree depth-first, visiting children and, for compound masters, their compound
        /// children whether expanded or not, before the node itself. A node found in oldSet is
        /// moved to newSet with its existing subscription; any other node is subscribed and added.
        /// Whatever stays in oldSet afterwards is no longer reachable.
        /// </summary>
        private void TraverseNode(
            IActivityNode node,
            HashSet<IActivityNode> oldSet, 
            HashSet<IActivityNode> newSet)
        {
            if (node == null) return;
            foreach (IActivityNode child in node.Children) 
                TraverseNode(child, oldSet, newSet);

            ICompoundMaster cm = node as ICompoundMaster;
            if (cm != null)
                foreach (IActivityNode child in cm.CompoundChildren) 
                    TraverseNode(child, oldSet, newSet);

            if (oldSet.Remove(node)) newSet.Add(node);
            else
            {
                node.RefreshNeeded += NodeRefreshNeeded;
                newSet.Add(node);
            }
        }

        /// <summary>
        /// Every node currently subscribed to; Ctrl+A also draws on this set.
        /// </summary>
        private HashSet<IActivityNode> m_nodes = new HashSet<IActivityNode>();

        /// <summary>
        /// Traversal must run before the unsubscribe loop so that surviving nodes have already left
        /// m_nodes and keep their subscription; only the leftovers are unhooked.
        /// </summary>
        private void DetermineNodesInMethod()
        {
            HashSet<IActivityNode> newNodes = new HashSet<IActivityNode>();
            TraverseNode(m_method, m_nodes, newNodes);
            foreach (IActivityNode n in m_nodes) n.RefreshNeeded -= NodeRefreshNeeded;
            m_nodes.Clear();
            m_nodes = newNodes;
        }
        /// <summary>
        /// A layout change can add or remove nodes, so the subscribed set is rebuilt.
        /// </summary>
        private void Method_LayoutNeeded(Object sender, EventArgs e)
        {
            DetermineNodesInMethod();
        }

        /// <summary>
        /// Paints a node subtree in model coordinates multiplied by scale. The subtree is skipped
        /// when the scaled Bounds miss the clip, though the link to the parent is still drawn. The
        /// order is children, then a background fill of the core area, then the node itself, then
        /// expanded compound children, then the link. childrenList filters only this node's direct
        /// timed-action children; children that are not ITimedAction always paint, and a null list
        /// filters nothing.
        /// </summary>
        internal static void PerformPaint(
            RectangleF clip,
            Graphics g,
            IActivityNode node, Region region, Brush backgroundBrush,
            decimal scale,
            bool paintLink, 
            IEnumerable<ITimedAction> childrenList)
        {
            if (node == null) return;
            IArea nb = node.Bounds;
            // e.g. Bounds (10,20,30,40) at scale 1.5 gives (15,30,45,60).
            Area sb = new Area(nb.X * scale, nb.Y * scale, nb.Width * scale, nb.Height * scale);
            if (clip.IntersectsWith((RectangleF)sb))
            {
                // PAINT THE CHILDREN FIRST
                foreach (IActivityNode child in node.Children)
                {
                    ITimedAction childTimed = child as ITimedAction;
                    if (childrenList == null || childTimed == null || childrenList.Contains(childTimed))
                        PerformPaint(clip, g, child, region, backgroundBrush, scale, true);
                }

                IAction nodeAsAction = node as IAction;
                // Nodes inside a compound master skip the background fill and paint directly over
                // what is already drawn.
                if (nodeAsAction == null || nodeAsAction.CompoundMaster == null)
                {
                    nb = node.CoreBounds;
                    sb = new Area(nb.X * scale, nb.Y * scale, nb.Width * scale, nb.Height * scale);
                    g.FillRectangle(backgroundBrush, (Rectangle)sb);
                }

                // A node with empty core bounds is not painted itself, although its children
                // already were.
                if (!node.CoreBounds.IsEmpty)
                    node.Painter.PaintItem(g, node, region, scale);

                ICompoundMaster nodeAsCompoundMaster = node as ICompoundMaster;
                if (nodeAsCompoundMaster != null && nodeAsCompoundMaster.Expanded)
                {
                    // Compound children paint only while expanded, and with paintLink true so each
                    // draws its link to its parent.
                    foreach (IAction child in nodeAsCompoundMaster.CompoundChildren)
                    {
                        PerformPaint(clip, g, child, region, backgroundBrush, scale, true);
                    }
                }
            }

            // This runs outside the clip test, so the link is drawn even when the node's own
            // bounds lie outside the clip.
            if (paintLink && node.Parent != null)
                node.Painter.PaintLink(g, node.Parent, node, region, scale);
        }


        /// <summary>
        /// The same as the full overload with no filtering of children.
        /// </summary>
        internal static void PerformPaint(
            RectangleF clip,
            Graphics g,
            IActivityNode node, Region region, Brush backgroundBrush,
            decimal scale,
            bool paintLink)
        {
            PerformPaint(clip, g, node, region, backgroundBrush, scale, paintLink, null);
        }

        #endregion

        #region MOUSE INTERACTIONS

        /// <summary>
        /// Releases both drag cursors through ImageManager and nulls them so the next drag builds
        /// new ones.
        /// </summary>
        protected virtual void DestroyDragCursor()
        {
            if (m_dragCursorOk != null)
            {
                ImageManager.Destroy(m_dragCursorOk);
                m_dragCursorOk = null;
            }

            if (m_dragCursorFail != null)
            {
                ImageManager.Destroy(m_dragCursorFail);
                m_dragCursorFail = null;
            }
        }

        #endregion

        #region CONTEXT MENU

        /// <summary>
        /// m_contextMenu is cleared before Close is called, so the Closed handler's sender
        /// comparison fails and it does not re-enter. The menu replaced in m_forDisposal is
        /// disposed, and the one just closed waits there. Exceptions from Close are swallowed.
        /// </summary>
        private void CloseContextMenu()
        {
            if (m_contextMenu != null)
            {
                if (m_forDisposal != null)
                    m_forDisposal.Dispose();
                m_forDisposal = m_contextMenu;

                ContextMenuPlayer cpm = m_contextMenu;
                m_contextMenu = null;
                try
                {
                    if (cpm.Visible) cpm.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Only the menu currently shown is handled; a user-dismissed menu is moved into
        /// m_forDisposal through CloseContextMenu.
        /// </summary>
        private void ContextMenuClosed_Closed(object sender, EventArgs e)
        {
            if (Object.Equals(sender, m_contextMenu))
            {
                CloseContextMenu();
            }
        }

        /// <summary>
        /// The position is in screen coordinates. The menu may hold a delete entry for the hit
        /// node, a separator, and a delete entry for the selection, after which the hit node may
        /// add entries or suppress the menu. The return value reports only whether a node was hit,
        /// even when no menu is shown.
        /// </summary>
        private bool OpenContextMenu(Point position)
        {
            CloseContextMenu();
            if (Toolbox == null) return false;

            bool hasActivityNode;
            List<IMenuItem> lMenuItems = new List<IMenuItem>();
            IActivityNode item = HitTest(position);
            IActivityNode peek = item;
            hasActivityNode = (item != null);
            // Segments and the method itself are never offered for single deletion.
            if (item is ISegment || item is IMethod) peek = null;
            if (peek != null)
            {
                // The delegate checks Disposed when clicked because the node may have been
                // destroyed after the menu opened.
                IActivityNode item1 = item;
                lMenuItems.Add(
                    Toolbox.CreateMenuItem(null,
                                           "Delete this " + item.UserName,
                                           null, false, false, null,
                                           delegate(Object c, EventArgs e)
                                               {
                                                   if (!item1.Disposed) Toolbox.Destroy(item1);
                                               }
                        ));
            }

            // GET A LIST OF ALL SELECTED NODES
            List<INode> selected = new List<INode>();
            if (Toolbox.ScanEventSelectionList != null)
                foreach (var a in Toolbox.ScanEventSelectionList)
                    if (a is INode && !(a is ISegment || a is IMethod))
                        selected.Add((INode) a);
            if (selected.Count > 0)
            {
                // The selection entry is left out when it would only repeat the first entry, e.g.
                // selection {A} with a right-click on A gives one entry, while a right-click on B
                // gives both.
                if (selected.Count != 1 || selected[0] != peek)
                {
                    // An entry with an empty caption and no handler serves as the separator, added
                    // only after an existing entry.
                    if (lMenuItems.Count > 0) lMenuItems.Add(Toolbox.CreateMenuItem(null, "", null, false, false, null, null));
                    string t;
                    if (selected.Count == 1)
                    {
                        IActivityNode sa = selected[0] as IActivityNode;
                        // A single selected item is named by UserName if it is an IActivityNode,
                        // otherwise by PublicName.
                        t = "Delete the selected " + ((sa != null) ? sa.UserName : selected[0].PublicName);
                    }
                    else t = "Delete the selected items";
                    lMenuItems.Add(Toolbox.CreateMenuItem(null,
                                           t, null, false, false, null,
                                           delegate(Object c, EventArgs e)
                                               {
                                                   foreach (INode check in selected)
                                                       if (!check.Disposed) Toolbox.Destroy(check);
                                               }
                        ));
                }
            }
            // DON'T ADD ANY MORE OPTIONS BELOW THIS LINE


            bool suppress = false;
            // The hit node gets the final say: it may change the entries, and setting suppress
            // hides the menu even when entries exist.
            if (item != null) item.OnPrepareContextMenu(new Position(position), lMenuItems, ref suppress);
            if (lMenuItems.Count > 0 && !suppress)
            {
                m_contextMenu = new ContextMenuPlayer(this, lMenuItems, position);
                // Subscribing to Closed routes a user dismissal through CloseContextMenu, so the
                // menu gets disposed later.
                m_contextMenu.Closed += ContextMenuClosed_Closed;
                try
                {
                    // Exceptions from Show are swallowed; the menu stays in m_contextMenu and is
                    // cleaned up by the next close.
                    m_contextMenu.Show();
                }
                catch
                {
                }
            }
            return hasActivityNode;
        }

        #endregion

        #region CONTEXT MENU ACTIONS

        private void UndefinedAction(object sender, EventArgs e)
        {
            System.Windows.Forms.MessageBox.Show("Hello Team!\n\nWould you please define if this is wanted and under which circumstances?", "Request");
        }
        #endregion

        #region NODE DROPS ON TREE

        /// <summary>
        /// True when a drag payload exists, unless its node is a segment with no children.
        /// </summary>
        private bool ValidDragItemSource
        {
            get
            {
                if (m_dragCursorItem != null)
                {
                    if (m_dragCursorItem.Node is ISegment && m_dragCursorItem.Node.Children.Count == 0)
                        return false;
                    return true;
                }
                else
                    return false;
            }
        }
        /// <summary>
        /// On the first feedback of a drag, the dragged node is laid out at the origin and painted
        /// at scale 1 onto a transparent bitmap without its parent link. Two 96x96 cursors are then
        /// made from that image, one on the arrow and one on the no-entry cursor. Each feedback
        /// picks one by whether Copy is allowed.
        /// </summary>
        protected override void OnGiveFeedback(GiveFeedbackEventArgs gfbevent)
        {
            if (ValidDragItemSource)
            {
                if (m_dragCursorOk == null || m_dragCursorFail == null)
                {
                    DestroyDragCursor();
                    IActivityNode root = m_dragCursorItem.Node;

                    if (root != null)
                    {
                        // Laying out at (0,0) makes Bounds.Right and Bottom equal the bitmap size
                        // needed.
                        root.Layout(new Position(0, 0));

                        // Adding 0.5 before the int cast rounds positive sizes to nearest, e.g.
                        // Right 120.4 gives 120 and 120.6 gives 121.
                        using (Bitmap image = new Bitmap(
                                   (int)(root.Bounds.Right + (decimal)0.5),
                                   (int)(root.Bounds.Bottom + (decimal)0.5)))
                        {
                            using (Graphics g = Graphics.FromImage(image))
                            {
                                g.Clear(Color.Transparent);

                                g.CompositingMode = CompositingMode.SourceOver;
                                g.TextRenderingHint = PaintToolbox.ResolveHint(g.TextRenderingHint);
                                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                                g.SmoothingMode = SmoothingMode.HighQuality;
                                g.CompositingQuality = CompositingQuality.HighQuality;

                                using (Brush backgroundBrush = new SolidBrush(Color.Transparent))
                                {
                                    var r = new Rectangle(Point.Empty, image.Size);
                                    // The clip and region cover the whole bitmap, so the entire
                                    // subtree is drawn.
                                    using (Region region = new Region(r))
                                        PerformPaint(r, g, root, region, backgroundBrush, 1.0m, false);
                                }

                            }
                            m_dragCursorOk = ImageManager.CursorFrom(Cursors.Arrow, image, new Size(96, 96));
                            m_dragCursorFail = ImageManager.CursorFrom(Cursors.No, image, new Size(96, 96));
                        }
                    }
                }
            }
            // When Copy is not allowed, or a cursor could not be built, the fallback is the
            // default cursors.
            if ((gfbevent.Effect & DragDropEffects.Copy) != 0)
            {
                if (m_dragCursorOk != null)
                {
                    gfbevent.UseDefaultCursors = false;
                    Cursor.Current = m_dragCursorOk;
                }
            }
            else
            {
                if (m_dragCursorFail != null)
                {
                    gfbevent.UseDefaultCursors = false;
                    Cursor.Current = m_dragCursorFail;
                }
            }
            base.OnGiveFeedback(gfbevent);
        }

        #endregion

        #region PAINTING

        /// <summary>
        /// Left empty because OnPaint fills the background itself, through per-node fills and the
        /// leftover region.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }
        protected override void OnPaint(PaintEventArgs pe)
        {
            if (Method == null)
            {
                base.OnPaint(pe);
            }
            
            // save
            Graphics g = pe.Graphics;
            // Saving and restoring the state keeps the quality settings below from leaking into
            // other painting on the same Graphics.
            GraphicsState hPreviousState = g.Save();

            try
            {
                #region INITIALISATION

                g.CompositingMode = CompositingMode.SourceOver;
                g.TextRenderingHint = PaintToolbox.ResolveHint(g.TextRenderingHint);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.CompositingQuality = CompositingQuality.HighQuality;
                #endregion

                using (Brush backgroundBrush = new SolidBrush(BackColor))
                {
                    // The region starts as the clip rectangle and goes to every painter; whatever
                    // it still covers afterwards is filled with BackColor unless that is
                    // transparent.
                    using (Region region = new Region(pe.ClipRectangle))
                    {
                        // The Toolbox's CoreEventSelectionList decides which timed children of the
                        // primary node are painted; without a Toolbox all are painted.
                        PerformPaint(pe.ClipRectangle, g, PrimaryDisplayNode, region, backgroundBrush, ScaleFactor, false, m_toolbox == null ? null : m_toolbox.CoreEventSelectionList);
                        if (BackColor != Color.Transparent) g.FillRegion(backgroundBrush, region);
                    }
                }
            }
            finally
            {
                // restore
                g.Restore(hPreviousState);
            }
        }

        #endregion

        /// <summary>
        /// The point is converted to screen coordinates because SetSelected and OpenContextMenu
        /// hit-test through HitTest. Shift or Alt suppresses both actions, and Control switches
        /// selection into toggle mode.
        /// </summary>
        public void HandleMouseClick(MouseEventArgs e)
        {
            Select(); Focus();
            var p = PointToScreen(e.Location);
            if (e.Button == MouseButtons.Left)
                {
                    if ((ModifierKeys & (Keys.Shift | Keys.Alt)) == 0)
                    SetSelected(p, (ModifierKeys & Keys.Control) != Keys.None);
                return;
            }

            if (e.Button == MouseButtons.Right)
            {
                if ((ModifierKeys & (Keys.Shift | Keys.Alt)) == 0)
                    OpenContextMenu(p);
                return;
            }
        }

        /// <summary>
        /// A double-click on a compound master makes it the sole selection (or clears it if it was
        /// the only one) and flips Expanded when CanCollapse or CanExpand allows.
        /// </summary>
        public void HandleMouseDoubleClick(MouseEventArgs e)
        {
            Select(); Focus();
            Point p = PointToScreen(e.Location);
            ICompoundMaster cm = HitTest(p) as ICompoundMaster;
            if (cm != null)
            {
                SetSelected(p, false);
                if (cm.Expanded)
                {
                    if (cm.CanCollapse()) cm.Expanded = false;
                }
                else
                {
                    if (cm.CanExpand()) cm.Expanded = true;
                }
            }
        }

        public void HandleMouseUp(MouseEventArgs e)
        {
            // Resetting to an empty rectangle ends the drag threshold from the last mouse-down.
            m_dragArea = new Rectangle();
        }

        /// <summary>
        /// A plain left press records the hit node and a threshold rectangle centred on the press
        /// and sized by SystemInformation.DragSize, e.g. a 4x4 drag size at (50,50) gives
        /// (48,48,4,4); a miss leaves the rectangle empty.
        /// </summary>
        public void HandleMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if ((ModifierKeys & (Keys.Shift | Keys.Control | Keys.Alt)) == 0)
                {
                    m_dragItem = HitTest(PointToScreen(e.Location));
                    if (m_dragItem == null)
                        m_dragArea = new Rectangle();
                    else
                    {
                        m_dragArea = new Rectangle(e.Location, System.Drawing.Size.Empty);
                        m_dragArea.Inflate(SystemInformation.DragSize.Width / 2, SystemInformation.DragSize.Height / 2);
                    }
                }
            }
        }

        Rectangle m_dragArea = Rectangle.Empty;

        /// <summary>
        /// Each wheel event zooms by 6% in its direction whatever the delta's size. Values within
        /// 0.003 of 1 snap to exactly 1, and the result is clamped to ScaleMin..ScaleMax, e.g. 2.0
        /// zoomed in gives 2.12, clamped back to 2.0, which leaves the setter a no-op.
        /// </summary>
        public void HandleMouseWheel(MouseEventArgs e)
        {
            decimal scale = ScaleFactor;

            if (e.Delta > 0) scale *= 1.06m;
            else if (e.Delta < 0) scale /= 1.06m;
            if (scale >= 0.997m && scale <= 1.003m) scale = 1.0m;
            ScaleFactor = Math.Max(ScaleMin, Math.Min(ScaleMax, scale));
        }

        /// <summary>
        /// Only the base behaviour runs here; HandleMouseWheel is not called from this override.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Hover is refreshed from the current cursor position, and the selected nodes get their
        /// Selected flags back, which OnLeave may have cleared, before the Toolbox is told to use
        /// the scan event list.
        /// </summary>
        internal void OnFocusGotten()
        {
            SetHovered(MousePosition);
            if (m_toolbox != null)
            {
                foreach (var a in m_toolbox.ScanEventSelectionList)
                {
                    IActivityNode ac = a as IActivityNode;
                    if (ac != null) ac.State.Selected = true;
                }
                m_toolbox.UseScanEventSelectionList();
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            HandleMouseDown(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            OnFocusGotten();
            base.OnGotFocus(e);
        }
        protected override void OnMouseEnter(EventArgs e)
        {
            SetHovered(MousePosition);
            base.OnMouseEnter(e);
        }
        protected override void OnEnter(EventArgs e)
        {
            OnFocusGotten();
            base.OnEnter(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            Unhover();
            base.OnLostFocus(e);
        }
        protected override void OnMouseLeave(EventArgs e)
        {
            Unhover();
            base.OnMouseLeave(e);
        }
        /// <summary>
        /// Leaving clears hover and the drag threshold, hides selection flags when
        /// ShowSelectionAlways is false, and closes any open menu.
        /// </summary>
        protected override void OnLeave(EventArgs e)
        {
            Unhover();
            m_dragArea = new Rectangle();
            if (!ShowSelectionAlways)
            {
                foreach (var a in m_toolbox.ScanEventSelectionList)
                {
                    IActivityNode ac = a as IActivityNode;
                    if (ac != null) ac.State.Selected = false;
                }
            }
            CloseContextMenu();
            base.OnLeave(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            HandleMouseUp(e);
            base.OnMouseUp(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            Select(); Focus();
            base.OnMouseClick(e);
            HandleMouseClick(e);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            Select(); Focus();
            base.OnMouseDoubleClick(e);
            HandleMouseDoubleClick(e);
        }

        /// <summary>
        /// A plain left drag that leaves the threshold rectangle starts a Copy drag of the pressed
        /// node; otherwise a move with no button updates hover.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.Button == MouseButtons.Left)
            {
                if ((ModifierKeys & (Keys.Shift | Keys.Control | Keys.Alt)) == 0)
                {
                    if (!m_dragArea.Contains(e.Location))
                    {
                        if (m_dragItem != null && !m_dragItem.Disposed)
                        {
                            m_dragCursorItem = new DraggingNode(m_dragItem, Toolbox);

                            // DoDragDrop returns only when the drag ends, so the cursors and
                            // payload are released right after, and the next drag builds fresh
                            // ones.
                            DoDragDrop(m_dragCursorItem, DragDropEffects.Copy);

                            DestroyDragCursor();
                            DisposeDragItem();
                        }
                        // Returning here skips hover updates while the left button is held outside
                        // the threshold.
                        return;
                    }
                }
            }
            else if (e.Button == MouseButtons.None)
            {
                SetHovered(PointToScreen(e.Location));
            }
        }

        #region AUTO SELECTION CONTROL

        /// <summary>
        /// True only for actions with an ISegment somewhere above them; the loop ends with a null
        /// parent when no segment ancestor exists, so segments with no segment parent and
        /// non-action nodes give false.
        /// </summary>
        protected bool IsAutoSelectable(IActivityNode node)
        {
            IAction action = node as IAction;
            if (action == null) return false;

            IAction parent = action.Parent;
            while (parent != null)
            {
                if (parent is ISegment) break;
                parent = parent.Parent;
            }

            return (parent != null);
        }

        #endregion AUTO SELECTION CONTROL

        /// <summary>
        /// Ctrl+A adds every auto-selectable node from m_nodes not yet in the selection, without
        /// clearing the existing selection. Shift+F10 opens the context menu at the screen origin,
        /// which HitTest maps into client coordinates before testing. Returning true marks either
        /// key as handled.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == (Keys.A | Keys.Control))
            {
                foreach (IActivityNode item in m_nodes)
                    if (IsAutoSelectable(item) && !m_toolbox.ScanEventSelectionList.Contains(item))
                    {
                        item.State.Selected = true;
                        m_toolbox.ScanEventSelectionList.Add(item);
                    }
                return true;
            }
            else if (keyData == (Keys.F10 | Keys.Shift))
            {
                OpenContextMenu(Point.Empty);
                return true;
            }
            else
                return base.ProcessDialogKey(keyData);
        }
    }
}
