using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Framework.Editor.Helper;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Framework.Editor
{
  /// <summary>
  /// Provides a toolbox that shows all nodes that can be used to construct an instrument method.
  /// </summary>
  public class ToolsBox : UserControl
  {
    #region constructors, destructors, initializers and cleanup

    /// <summary>
    /// Initializes a new instance of the <see cref="Brimerel.MethodEditor.Framework.Editor.ToolsBox"/> class.
    /// </summary>
    public ToolsBox()
    {
      InitializeComponent();
      AutoSize = true;
      // This runs on a designer sample item before Initialize clears the list, so it only affects
      // the look at design time.
      ListViewMain.Items[0].ImageIndex = 0;

      DoubleBuffered = true;
      // Together with the empty paint overrides, this lets the list view do all drawing itself and
      // avoids flicker.
      SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

      m_nodes.Changed += Nodes_Changed;
      SetPreferredSize();
    }

    /// <summary>
    /// Releases the resources held by this control.
    /// </summary>
    /// <param name="disposeAlsoManagedStuff"><c>true</c> to dispose of managed objects.</param>
    private void Cleanup(Boolean disposeAlsoManagedStuff)
    {
      // The event is detached before clearing, so Clear does not call back into a control that is
      // being disposed.
      if (disposeAlsoManagedStuff && (m_nodes != null))
      {
        m_nodes.Changed -= Nodes_Changed;
        m_nodes.Clear();
      }
      DestroyDragCursor();
      DisposeDragItem();
    }

    protected ListView GetListView()
    {
      return ListViewMain;
    }

    ///<summary>
    /// Destroys the drag cursor.
    ///</summary>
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

    ///<summary>
    /// Clean up whatever was used while dragging
    ///</summary>
    private void DisposeDragItem()
    {
      if (m_dragCursorItem != null)
      {
        m_dragCursorItem.Dispose();
        m_dragCursorItem = null;
      }
    }

    /// <summary>
    /// Gets a reference to the parent.
    /// </summary>
    /// <value>The master.</value>
    internal ToolsAndTemplates ToolsAndTemplatesMaster
    {
      get
      {
        return m_parent;
      }
    }

    /// <summary>
    /// Initializes the specified parent.
    /// </summary>
    /// <param name="parent">The parent.</param>
    internal void Initialize(ToolsAndTemplates parent)
    {
      m_parent = parent;
      // The designer sample items and images are dropped. Only the default image stays, under the
      // DefaultImage key.
      ListViewMain.Items.Clear();
      ImageListMain.Images.Clear();
      ImageListMain.Images.Add(DefaultImage, Properties.Resources.component);
      m_initialized = true;
      SetPreferredSize();
      // The column takes the list's client width, with a minimum of 1.
      ColumnHeaderMain.Width = Math.Max(1, ListViewMain.ClientSize.Width);
    }

    /// <summary>
    /// Handles the <see cref="E:PaintBackground"/> event.
    /// </summary>
    /// <param name="e">The <see cref="T:System.Windows.Forms.PaintEventArgs"/> instance containing the event data.</param>
    protected override void OnPaintBackground(PaintEventArgs e)
    {
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      // no painting, results in areas not properly filled with background
    }

    /// <summary>
    /// Handles the MouseDown event of the ListViewMain control.
    /// </summary>
    /// <remarks>Selects the item.</remarks>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Windows.Forms.MouseEventArgs" /> instance containing the event data.</param>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "DoubleClick semantics are complex")]
    private void ListViewMain_MouseDown(Object sender, MouseEventArgs e)
    {
      m_dragItem = null;

      var hitTest = ListViewMain.HitTest(e.Location);
      NodeInfo nodeInfo = null;
      if (hitTest.Item != null)
      {
        nodeInfo = hitTest.Item.Tag as NodeInfo;
      }

      // Only a plain left press arms drag and double-click. Any modifier leaves m_dragItem null.
      if (e.Button == MouseButtons.Left && (ModifierKeys & (Keys.Shift | Keys.Control | Keys.Alt)) == 0)
      {
        ListViewMain.SelectedIndices.Clear();
        if (nodeInfo != null)
        {
          ListViewMain.SelectedIndices.Add(hitTest.Item.Index);
          //DoubleClicks is ignored on additive selection
          m_mouseDownTime = DateTime.Now;
          m_mouseDownPoint = e.Location;
          m_dragItem = nodeInfo.Node;
        }
      }
      if (e.Button == MouseButtons.Right)
      {
        // A right press selects the item under the pointer unless Shift or Alt is held.
        if ((ModifierKeys & (Keys.Shift | Keys.Alt)) == 0)
        {
          ListViewMain.SelectedIndices.Clear();
          if (nodeInfo != null)
          {
            ListViewMain.SelectedIndices.Add(hitTest.Item.Index);
          }
        }
      }
    }

    /// <summary>
    /// Handles the Leave event of the ListViewMain control.
    /// </summary>
    /// <remarks>Cancels visible drag.</remarks>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
    private void ListViewMain_Leave(Object sender, EventArgs e)
    {
      m_dragItem = null;
    }

    /// <summary>
    /// Handles the MouseUp event of the ListViewMain control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Windows.Forms.MouseEventArgs" /> instance containing the event data.</param>
    private void ListViewMain_MouseUp(Object sender, MouseEventArgs e)
    {
      m_dragItem = null;
    }

    /// <summary>
    /// Handles the DoubleClick event of the ListViewMain control.
    /// </summary>
    /// <remarks>Double clicking the node will add it to the first segment.</remarks>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
    private void ListViewMain_DoubleClick(object sender, EventArgs e)
    {
      // m_dragItem is set only by a plain left press on an item, so a double-click after a
      // modified press or on empty space adds nothing. The handler clears it again at the end.
      INode newPart = m_dragItem;

      ITemplate template = newPart as ITemplate;
      if (template != null)
      {
        if (template.Children.Count > 0)
        {
          // A template is resolved to a single insertable node. That is its only child when it has
          // no leaves, or its only leaf when it has no children. Any other shape yields null, and
          // nothing is added.
          newPart = (template.Leaves.Count == 0 && template.Children.Count == 1) ? template.Children[0] : null;
        }
        else if (template.Leaves.Count > 0)
        {
          newPart = (template.Leaves.Count == 1) ? template.Leaves[0] : null;
        }
      }

      if ((ToolsAndTemplatesMaster != null) && (newPart != null))
      {
        try
        {
          Toolbox toolbox = ToolsAndTemplatesMaster.Toolbox;
          // Only the first child of the method is used as the target. When it is not a segment,
          // the double-click does nothing.
          ISegment target = toolbox.GetMethod().Children[0] as ISegment;
          if (target != null)
          {
            // A clone is always inserted, so the toolbox entry itself is never linked into the
            // method.
            INode copy = (INode)((ICloneable)newPart).Clone();
            try
            {
              // connect item if allowed by system
              if (target.Accepts(copy) && copy.CanLinkTo(target))
              {
                // ensure property item visibility
                decimal? timeLock = Toolbox.TimeLock;
                // A null time lock is treated as negative, so scan events are also deselected when
                // no time lock is set.
                if ((timeLock ?? -1) < 0)
                {
                  Toolbox.DeselectAllScanEvents();
                }
                // connect item and don't report failure
                if (toolbox.EstablishLink(target, copy, false))
                {
                  // Once the link succeeds, the method owns the copy. Clearing the reference stops
                  // the finally block from disposing it. On every other path, including a refused
                  // link or an exception, the copy is disposed.
                  copy = null;
                }
              }
            }
            finally
            {
              if (copy != null)
              {
                copy.Dispose();
              }
            }
          }
        }
        catch
        {
          // < exception trapped building tree and handling double-click action >
        }
      }
      m_dragItem = null;
    }

    /// <summary>
    /// Handles the MouseMove event of the ListViewMain control.
    /// </summary>
    /// <remarks>Defines drag detection and drop effects.</remarks>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Windows.Forms.MouseEventArgs" /> instance containing the event data.</param>
    private void ListViewMain_MouseMove(Object sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Left && (ModifierKeys & (Keys.Shift | Keys.Control | Keys.Alt)) == 0 && m_dragItem != null)
      {
        Size doubleClickDistance = SystemInformation.DoubleClickSize;
        // Dragging only starts once the pointer has left the system double-click rectangle or the
        // double-click time has elapsed since the press. This keeps a double-click from being
        // swallowed by a drag. For example, with a 4x4 double-click size, a move of 3 pixels
        // within the time starts no drag, while a move of 5 pixels does.
        if (DateTime.Now >= m_mouseDownTime.AddMilliseconds(SystemInformation.DoubleClickTime) ||
          Math.Abs(e.X - m_mouseDownPoint.X) > doubleClickDistance.Width ||
          Math.Abs(e.Y - m_mouseDownPoint.Y) > doubleClickDistance.Height)
        {
          m_dragCursorItem = new DraggingNode(m_dragItem, this.Toolbox);
          // DoDragDrop blocks until the drop finishes or is cancelled. The cursors and the drag
          // item are released right after it, so each drag builds fresh cursors in OnGiveFeedback.
          DoDragDrop(m_dragCursorItem, DragDropEffects.Copy);
          DestroyDragCursor();
          DisposeDragItem();
        }
      }
    }

    /// <summary>
    /// Paints the diagrammatic representation of this INode.
    /// </summary>
    /// <param name="node">The node.</param>
    /// <param name="bm">The graphics object.</param>
    private void PaintToBitmap(IActivityNode node, Bitmap bm)
    {
      using (Graphics g = Graphics.FromImage(bm))
      {
        g.Clear(System.Drawing.Color.Transparent);

        Decimal h = Toolbox.ItemSize.Height;
        // The icon is laid out as two item widths by one item height, matching the bitmap built in
        // PaintForDragging.
        Decimal w = Toolbox.ItemSize.Width * 2;

        // proper side square
        Decimal scaleX = (Decimal)bm.Width / w;
        Decimal scaleY = (Decimal)bm.Height / h;
        Decimal scale = Math.Min(scaleX, scaleY);

        Area area = new Area(0, 0, w, h);
        // The area is offset by half the slack left on the axis whose scale was not used, in the
        // unscaled units that the painter scales. This keeps the icon centred when the bitmap's
        // aspect differs from the double-wide item shape.
        area.Move((scaleX - scale) * w / (2 * scale), (scaleY - scale) * h / (2 * scale));

        node.Painter.PaintIcon(g, node, area, Toolbox.CreateVisualState(null), scale);
      }
    }

    protected virtual Bitmap PaintForDragging(IActivityNode node)
    {
      // build double wide icon
      Decimal w = Toolbox.ItemSize.Width * 2;
      Decimal h = Toolbox.ItemSize.Height;
      Bitmap bm = new Bitmap((Int32)w, (Int32)h);
      PaintToBitmap(node, bm);
      return bm;
    }

    /// <summary>
    /// Raises the <see cref="E:GiveFeedback"/> event.
    /// </summary>
    /// <param name="gfbevent">The <see cref="System.Windows.Forms.GiveFeedbackEventArgs"/> instance containing the event data.</param>
    protected override void OnGiveFeedback(GiveFeedbackEventArgs gfbevent)
    {
      // create cursor bitmaps if required
      if (m_dragCursorOk == null || m_dragCursorFail == null)
      {
        // The pair is rebuilt as a unit, so a half-created pair never lingers. This relies on
        // m_dragCursorItem having been set in MouseMove before the drag started.
        DestroyDragCursor();
        Size defaultCursorSize = Cursors.Arrow.Size;
        Toolbox.CreateVisualState(null);

        IActivityNode part = m_dragCursorItem.Node;
        if (part != null)
        {
          using (Bitmap icon = PaintForDragging(part))
          {
            // use arrow cursor as basis, resize to fit item cursor, and overlay item icon
            m_dragCursorOk = ImageManager.CursorFrom(Cursors.Arrow, icon, new Size(96, 96));
            m_dragCursorFail = ImageManager.CursorFrom(Cursors.No, icon, new Size(96, 96));
          }
        }
      }

      // apply cursors when required
      if ((gfbevent.Effect & DragDropEffects.Copy) != 0 && m_dragCursorOk != null)
      {
        // The custom cursor is used only when one exists for the current effect. Otherwise the
        // default drag cursors stay.
        gfbevent.UseDefaultCursors = false;
        Cursor.Current = m_dragCursorOk;
      }
      else if ((gfbevent.Effect & DragDropEffects.Copy) == 0 && m_dragCursorFail != null)
      {
        gfbevent.UseDefaultCursors = false;
        Cursor.Current = m_dragCursorFail;
      }
    }

    /// <summary>
    /// Gets or sets the current toolbox.
    /// </summary>
    /// <value>The toolbox.</value>
    internal virtual Toolbox Toolbox
    {
      get
      {
        return m_toolbox;
      }
      set
      {
        m_toolbox = value;
        if(m_toolbox != null)
        {
          // The group headers take the plural of the toolbox's template name, for example "System
          // " plus the name plus "s".
          var templateName = Templates.TemplateName(this.Toolbox) + "s";

          ListViewMain.Groups["ListViewGroupSystem"].Header = "System " + templateName;
          ListViewMain.Groups["ListViewGroupUser"].Header = "User " + templateName;
        }
      }
    }

    /// <summary>
    /// Composite items in the <see cref="Nodes"/> list has changed.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="eventArgs">The <see cref="Brimerel.MethodEditor.Link.Toolbox.ISignallingListEventArgs&lt;NodeInfo&gt;"/> instance containing the event data.</param>
    [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Generic event handler sender is poorly documented")]
    private void Nodes_Changed(object sender, ISignallingListEventArgs<NodeInfo> eventArgs)
    {
      Boolean itemsChanged = false;
      if (eventArgs.Removed != null)
      {
        foreach (NodeInfo nodeInfo in eventArgs.Removed)
        {
          foreach (ListViewItem item in ListViewMain.Items)
          {
            if (item.Tag as NodeInfo == nodeInfo)
            {
              // The shared default image must never be removed from the image list. Only images
              // keyed per item are released.
              if ((item.ImageKey != null) && (item.ImageKey != DefaultImage))
              {
                ImageListMain.Images.RemoveByKey(item.ImageKey);
              }
              ListViewMain.Items.Remove(item);
              itemsChanged = true;
              // Each removed NodeInfo matches at most one list item. Breaking out also avoids
              // changing the collection further while enumerating it.
              break;
            }
          }
        }
      }
      if (eventArgs.Added != null)
      {
        foreach (NodeInfo nodeInfo in eventArgs.Added)
        {
          ListViewMain.Items.Add(NodeInfoToListViewItem(nodeInfo));
          itemsChanged = true;
        }
      }
      if (itemsChanged)
      {
        SetPreferredSize();
      }
    }

    /// <summary>
    /// Raises the FontChanged event and recalculates the preferred size.
    /// </summary>
    /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
    protected override void OnFontChanged(System.EventArgs e)
    {
      base.OnFontChanged(e);
      SetPreferredSize();
    }

    /// <summary>
    /// Occurs when [layout needed].
    /// </summary>
    public event HandledEventHandler LayoutNeeded;

    #endregion

    #region Private and internal and protected methods

    /// <summary>
    /// Converts a <see cref="NodeInfo"/> to a <see cref="ListViewItem"/>.
    /// </summary>
    private ListViewItem NodeInfoToListViewItem(NodeInfo node)
    {
      ListViewItem item = new ListViewItem(); 
      item.Tag = node;
      Update(item);
      return item;
    }

    protected void RemoveItemImage(ListViewItem item)
    {
      if ((item.ImageKey != null) && (item.ImageKey != DefaultImage))
      {
        ImageListMain.Images.RemoveByKey(item.ImageKey);
      }
    }

    protected void AddItemImage(ListViewItem item, Icon icon)
    {
      if (icon != null)
      {
        // A fresh GUID key gives each item its own image entry, so removing one item's image never
        // affects another item.
        String key = Guid.NewGuid().ToString();
        ImageListMain.Images.Add(key, icon);
        item.ImageKey = key;
      }
      else
      {
        item.ImageKey = DefaultImage;
      }
    }

    protected void AddItemImage(ListViewItem item, Image image)
    {
      if (image != null)
      {
        String key = Guid.NewGuid().ToString();
        ImageListMain.Images.Add(key, image);
        item.ImageKey = key;
      }
      else
      {
        item.ImageKey = DefaultImage;
      }
    }

    /// <summary>
    /// Updates the text, tooltip and image of a <see cref="ListViewItem"/> from its <see cref="NodeInfo"/>.
    /// </summary>
    protected virtual void Update(ListViewItem item)
    {
      NodeInfo node = item.Tag as NodeInfo;
      // The old per-item image is released before a new one is added. This stops the image list
      // from growing on repeated updates.
      RemoveItemImage(item);
      if (node != null)
      {
        item.Text = node.ResolvedName;
        item.ToolTipText = node.ResolvedDescription;

        Icon icon = node.ResolvedIcon;
        if (icon != null)
        {
          AddItemImage(item, icon);
        }
        else
        {
          Int32 width = ImageListMain.ImageSize.Width;
          Int32 height = ImageListMain.ImageSize.Height;
          // With no icon, the node is painted into a bitmap the size of the image list, 24x24
          // here. The image list takes its own copy on Add, which lets the bitmap be disposed
          // straight away.
          using (Bitmap bitmap = new Bitmap(width, height))
          {
            PaintToBitmap(node.Node, bitmap);
            AddItemImage(item, bitmap);
          }
        }
      }
      else
      {
        // Without a NodeInfo the item shows no image, and SetPreferredSize then leaves it out of
        // the size.
        item.ImageKey = null;
      }
    }

    /// <summary>
    /// Gets the preferred size.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "3", Justification = "No strategy available")]
    public override Size GetPreferredSize(Size proposedSize)
    {
      // The size never shrinks below what the host proposes. It grows to the measured content when
      // that is larger.
      return new Size(Math.Max(proposedSize.Width, m_preferredSize.Width), Math.Max(proposedSize.Height, m_preferredSize.Height));
    }

    /// <summary>
    /// Optimize the size of the list.
    /// </summary>
    internal void SetPreferredSize()
    {

      Int32 h = 0;
      Int32 w = 0;

      // Columns are sized to their content first, so item bounds reflect the full text width. They
      // are set back to header size after measuring.
      ListViewMain.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);

      try
      {
        foreach (ListViewItem item in ListViewMain.Items)
        {
          // Only items with an image key count toward the size, so placeholder or untagged items
          // do not stretch the panel.
          if ((item.ImageKey ?? "") != "")
          {
            h = Math.Max(h, item.Bounds.Bottom);
            // Right is exclusive, so one pixel is added to include the last column of the item.
            w = Math.Max(w, item.Bounds.Right + 1);
          }
        }
      }
      catch
      {
        // < no sizes, use best guess >
        Size size = ListViewMain.PreferredSize;
        w = size.Width;
        h = size.Height;
      }

      // The border and non-client sizes of both the list and this control are added, so the client
      // area can show every measured item.
      h += ListViewMain.Size.Height - ListViewMain.ClientSize.Height;
      h += Size.Height - ClientSize.Height;

      w += ListViewMain.Size.Width - ListViewMain.ClientSize.Width;
      w += Size.Width - ClientSize.Width;

      Size oldSize = m_preferredSize;
      // There is a floor of 30x12, so an empty list still has a visible, clickable area.
      m_preferredSize = new Size(Math.Max(30, w), Math.Max(12, h));
      ListViewMain.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);

      // notify if size changed
      if (m_preferredSize != oldSize && LayoutNeeded != null)
      {
        LayoutNeeded(this, new HandledEventArgs(false));
      }
    }

    #endregion

    #region Protected and private Properties

    /// <summary>
    /// Gets the objects available as items.
    /// </summary>
    internal SignallingList<NodeInfo> Nodes
    {
      get
      {
        return m_nodes;
      }
    }

    #endregion

    #region Event handlers

    /// <summary>
    /// Handles the <see cref="E:System.Windows.Forms.Control.SizeChanged" /> event.
    /// </summary>
    /// <param name="e">The <see cref="T:System.EventArgs" /> instance containing the event data.</param>
    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);
      try
      {
        // Before Initialize runs, the list still holds designer sample items, so column sizing is
        // skipped.
        if (m_initialized)
        {
          ListViewMain.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
          // The single column fills the width left after padding and margins, with a minimum of 1
          // so the width never becomes zero or negative.
          ColumnHeaderMain.Width = Math.Max(1, ClientSize.Width - Padding.Horizontal - ListViewMain.Margin.Horizontal);
        }
      }
      catch
      {
        // < no resize, try again later >
      }
    }

    /// <summary>
    /// Returns the text which identifies this element.
    /// </summary>
    /// <returns>Element text.</returns>
    public override String ToString()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append(GetType().Name);
      sb.Append("(");
      sb.Append(Tag);
      sb.Append(")");
      return sb.ToString();
    }

    #endregion

    #region Components

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources;
    /// <c>false</c> to releases only unmanaged resources.</param>
    protected override void Dispose(Boolean disposing)
    {
      Cleanup(disposing);
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      var listViewGroup1 = new ListViewGroup("System templates", HorizontalAlignment.Left);
      var listViewGroup2 = new ListViewGroup("User templates", HorizontalAlignment.Left);
      var listViewItem1 = new ListViewItem(new[] { "Temp1", "Datum1", "Datum2", "Datum3" }, -1, Color.Empty, Color.Fuchsia, null);
      var listViewItem2 = new ListViewItem("Test2");
      components = new Container();
      ImageListMain = new ImageList(components);
      ListViewMain = new ListViewFlickerFree();
      ColumnHeaderMain = new ColumnHeader();
      SuspendLayout();
      // 
      // ImageListMain
      // 
      ImageListMain.ColorDepth = ColorDepth.Depth32Bit;
      ImageListMain.ImageSize = new Size(24, 24);
      ImageListMain.TransparentColor = Color.Transparent;
      // 
      // ListViewMain
      // 
      ListViewMain.Activation = ItemActivation.OneClick;
      ListViewMain.Alignment = ListViewAlignment.SnapToGrid;
      ListViewMain.BackColor = Color.White;
      ListViewMain.BorderStyle = BorderStyle.None;
      ListViewMain.Columns.AddRange(new[] { ColumnHeaderMain });
      ListViewMain.Dock = DockStyle.Fill;
      ListViewMain.FullRowSelect = true;
      listViewGroup1.Header = "System templates";
      listViewGroup1.Name = "ListViewGroupSystem";
      listViewGroup1.Tag = "System";
      listViewGroup2.Header = "User templates";
      listViewGroup2.Name = "ListViewGroupUser";
      listViewGroup2.Tag = "User";
      ListViewMain.Groups.AddRange(new[] { listViewGroup1, listViewGroup2 });
      ListViewMain.HeaderStyle = ColumnHeaderStyle.None;
      listViewItem1.ToolTipText = "TooltipMain";
      ListViewMain.Items.AddRange(new[] { listViewItem1, listViewItem2 });
      ListViewMain.LargeImageList = ImageListMain;
      ListViewMain.Location = new Point(0, 0);
      ListViewMain.Margin = new Padding(0);
      ListViewMain.MultiSelect = false;
      ListViewMain.Name = "ListViewMain";
      ListViewMain.Scrollable = false;
      ListViewMain.ShowGroups = false;
      ListViewMain.ShowItemToolTips = true;
      ListViewMain.Size = new Size(0, 0);
      ListViewMain.SmallImageList = ImageListMain;
      ListViewMain.TabIndex = 0;
      ListViewMain.TileSize = new Size(16, 16);
      ListViewMain.UseCompatibleStateImageBehavior = false;
      ListViewMain.View = View.Details;
      ListViewMain.DoubleClick += ListViewMain_DoubleClick;
      ListViewMain.MouseUp += ListViewMain_MouseUp;
      ListViewMain.Leave += ListViewMain_Leave;
      ListViewMain.MouseMove += ListViewMain_MouseMove;
      ListViewMain.MouseDown += ListViewMain_MouseDown;
      // 
      // ColumnHeaderMain
      // 
      ColumnHeaderMain.Width = 100;
      // 
      // ToolsBox
      //
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      AutoSize = true;
      AutoSizeMode = AutoSizeMode.GrowAndShrink;
      Controls.Add(ListViewMain);
      DoubleBuffered = true;
      Margin = new Padding(0);
      Name = "ToolsBox";
      Size = new Size(0, 0);
      ResumeLayout(false);
    }

    #endregion
    #region instance fields

    /// <summary>
    /// Default image name.
    /// </summary>
    protected const String DefaultImage = "component";

    /// <summary>
    /// The objects hat will appear in the toolbox.
    /// </summary>
    private SignallingList<NodeInfo> m_nodes = new SignallingList<NodeInfo>();

    /// <summary>
    /// The preferred size.
    /// </summary>
    private Size m_preferredSize = new Size(80, 20);

    /// <summary>
    /// The item that should be dropped.
    /// </summary>
    private DraggingNode m_dragCursorItem;

    /// <summary>
    /// The item used while dragging in progress.
    /// </summary>
    private IActivityNode m_dragItem;

    /// <summary>
    /// Cursor used for dragging.
    /// </summary>
    private Cursor m_dragCursorOk;

    /// <summary>
    /// Cursor used for dragging.
    /// </summary>
    private Cursor m_dragCursorFail;

    /// <summary>
    /// Double click detection.
    /// </summary>
    private DateTime m_mouseDownTime = DateTime.MinValue;

    /// <summary>
    /// Double click detection.
    /// </summary>
    private Point m_mouseDownPoint = new Point(-1, -1);

    /// <summary>
    /// The toolbox base object.
    /// </summary>
    private Toolbox m_toolbox;

    /// <summary>
    /// Records whether initialization has finished.
    /// </summary>
    private Boolean m_initialized;

    /// <summary>
    /// Reference to the parent.
    /// </summary>
    private ToolsAndTemplates m_parent;

    #endregion

    #region component references

    /// <summary>
    /// Holds component references.
    /// </summary>
    private IContainer components;

    /// <summary>
    /// List view available template nodes.
    /// </summary>
    private ListViewFlickerFree ListViewMain;

    /// <summary>
    /// Images for the list view.
    /// </summary>
    private ImageList ImageListMain;

    /// <summary>
    /// Header in the list view.
    /// </summary>
    private ColumnHeader ColumnHeaderMain;

    #endregion
  }
}
