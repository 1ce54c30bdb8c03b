/*
 * Hosts a scrollable node sketch beside a collapsible tools-and-templates panel and lets actions
 * be dropped onto sketch nodes. Initialize binds a Toolbox, reads the method model and the core
 * selection list from it, and subscribes to their change events so that each change runs a grid
 * layout of the primary display node. The layout resizes the sketch by its scale factor and raises
 * LayoutNeeded so the host can resize this control. Drag handlers hit-test the sketch, check with
 * MayDrop whether the dragged action (or a template's children) may be linked, and link clones of
 * them. Cleanup removes the event subscriptions and disposes the child controls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Framework.Implementation.Nodes;
using Brimerel.MethodEditor.Framework.Editor.Helper;
using Brimerel.MethodEditor.Link.Toolbox;
using System.ComponentModel;
using Subframe = Brimerel.MethodEditor.Framework.Helper.Subframe;


namespace Brimerel.MethodEditor.Framework.Editor
   {
   /// <summary>
   /// Makes the node display scrollable and accepts drop for Brimerel.MethodEditor.Link.Nodes.
   /// </summary>
   public class EditorSketch : UserControl
      {
      /// <summary>
      /// Node currently marked as hovered during a drag; HoverOnDrag sets it and UnhoverAfterDrag
      /// clears both its Hovered flag and this field.
      /// </summary>
      private IActivityNode m_hovering;
      /// <summary>
      /// True while PerformGridLayout is running its loop, so a call made during it only sets
      /// m_layoutAgain instead of starting a second layout.
      /// </summary>
      private bool m_performingLayout;
      /// <summary>
      /// Set by a call to PerformGridLayout made during a layout; the running loop then runs
      /// another pass.
      /// </summary>
      private bool m_layoutAgain;
      private Toolbox m_toolbox;
      /// <summary>
      /// Core selection list taken from the toolbox; its Changed event is subscribed only while
      /// this field holds it.
      /// </summary>
      private SignallingList<ITimedAction> m_coreItems;
      /// <summary>
      /// Last scaled sketch size; SetNodeSketchSize raises a layout request only when the new size
      /// differs from this one.
      /// </summary>
      private Size m_nodeSketchSize = Size.Empty;
      /// <summary>
      /// Last preferred size of the tools panel, compared in ToolsAndTemplatesMain_LayoutNeeded so
      /// that only real size changes are passed on.
      /// </summary>
      private Size m_toolsAndTemplatesSize = Size.Empty;
      /// <summary>
      /// Method model read from the toolbox; its LayoutNeeded event is subscribed while this field
      /// is set.
      /// </summary>
      private IMethod m_method;

      /// <summary>
      /// <c>EditorSketch</c> <c>Constructor</c>.
      /// </summary>
      public EditorSketch()
         {
         // Child controls are built here only in the designer; at run time they are built later by
         // AutoInitializeComponent, on the first call to Initialize or on the first read of
         // Templates.
         if(Designer.IsDesigning(this))
            {
            this.InitializeComponent();

            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            }
         }

      /// <summary>
      /// Release the current resources.
      /// </summary>
      /// <param name="disposeAlsoManagedStuff">Dispose all managed objects</param>
      private void Cleanup(bool disposeAlsoManagedStuff)
         {
         // Event subscriptions are removed before the references are dropped, so the list and the
         // method no longer call into a disposed control.
         if(this.m_coreItems != null)
            {
            this.m_coreItems.Changed -= this.CoreSelection_Changed;
            this.m_coreItems = null;
            }

         if(this.m_method != null)
            {
            this.m_method.LayoutNeeded -= this.Method_LayoutNeeded;
            this.m_method = null;
            }

         this.m_toolbox = null;

         // The child controls are disposed only when they were created, which is checked through
         // NodeSketchMain; all fields are then set to null either way.
         if(this.NodeSketchMain != null)
            {
            this.NodeSketchMain.Dispose();
            this.TableLayoutPanelMain.Dispose();
            this.LabelScale.Dispose();
            this.SplitterTools.Dispose();
            this.SubframeExperiments.Dispose();
            this.ToolsAndTemplatesMain.Dispose();
            this.ToolTipMain.Dispose();
            }

         this.NodeSketchMain = null;
         this.TableLayoutPanelMain = null;
         this.LabelScale = null;
         this.SplitterTools = null;
         this.SubframeExperiments = null;
         this.ToolsAndTemplatesMain = null;
         this.ToolTipMain = null;

         this.EditorUi = null;
         }

      /// <summary>
      /// Builds the child controls once, using ToolsAndTemplatesMain as the marker that they exist,
      /// and turns on double buffering to reduce flicker while the sketch repaints.
      /// </summary>
      private void AutoInitializeComponent()
         {
         if(this.ToolsAndTemplatesMain == null)
            {
            this.InitializeComponent();
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.SplitterTools.AutoSize = true;
            this.DoubleBuffered = true;
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            }
         }

      /// <summary>
      /// Binds this control to a toolbox and can be called again with another toolbox or null. Any
      /// earlier list and method subscriptions are removed first, so repeated calls don't subscribe
      /// twice.
      /// </summary>
      internal void Initialize(Toolbox toolbox)
         {
         // Must run first, because every later step uses the child controls.
         this.AutoInitializeComponent();
         
         if(this.m_coreItems != null)
            { 
            this.m_coreItems.Changed -= this.CoreSelection_Changed;
            this.m_coreItems = null;
            }

         if(this.m_method != null)
            {
            this.m_method.LayoutNeeded -= this.Method_LayoutNeeded;
            this.m_method = null;
            }

         this.m_toolbox = toolbox;
         
         if(this.m_toolbox != null)
            {
            // The method model comes from the toolbox; with a null toolbox it stays null and no
            // layout is done.
            this.m_method = this.m_toolbox.GetMethod();
            }
         this.ToolsAndTemplatesMain.Toolbox = toolbox;
         this.ToolsAndTemplatesMain.Initialize();

         this.NodeSketchMain.Method = this.m_method;
         this.NodeSketchMain.Toolbox = toolbox;
         this.NodeSketchMain.Tooltip = this.ToolTipMain;
         
         if(this.Toolbox != null)
            {
            this.m_coreItems = this.m_toolbox.CoreEventSelectionList;
            this.m_coreItems.Changed += this.CoreSelection_Changed;

            // Panels are collapsed from the toolbox's visible element flags: the tools panel is
            // collapsed when neither ExperimentsList nor ExperimentsParameters is set, and the
            // sketch panel when NodeSketch is not set.
            if(this.Toolbox.UiAvailable)
               {
               EditorElements p = this.Toolbox.UiAvailable
                  ? this.Toolbox.InstrumentValues.Visible
                  : 0;
               this.SplitterTools.Panel1Collapsed = (p & (EditorElements.ExperimentsList | EditorElements.ExperimentsParameters)) == 0;
               this.SplitterTools.Panel2Collapsed = (p & EditorElements.NodeSketch) == 0;

               // Keeps the sketch sized to its panel whenever that panel lays out.
               this.SplitterTools.Panel2.Layout += this.Panel2_Layout;
               }
            }

         if(this.m_method != null)
            {
            this.m_method.LayoutNeeded += this.Method_LayoutNeeded;
            // Runs an initial layout so the sketch has a size before the first change event
            // arrives.
            this.Method_PerformLayout();
            }
         }

      /// <summary>
      /// Sizes the sketch to its preferred size within the room left in the panel: the panel size
      /// minus padding, plus margin, and, for the height, minus the height of a horizontal scroll
      /// bar. Both results are clamped at zero so that a tiny panel never yields a negative size.
      /// </summary>
      private void Panel2_Layout(object sender, LayoutEventArgs e)
         {
         Size size = this.SplitterTools.Panel2.Size;
         size.Height = Math.Max(0, size.Height - this.SplitterTools.Panel2.Padding.Vertical + this.SplitterTools.Panel2.Margin.Vertical - SystemInformation.HorizontalScrollBarHeight);
         size.Width = Math.Max(0, size.Width - this.SplitterTools.Panel2.Padding.Horizontal + this.SplitterTools.Panel2.Margin.Horizontal);
         this.NodeSketchMain.Size = this.NodeSketchMain.GetPreferredSize(size);
         }

      /// <summary>
      /// Ignore silly sizes, a huge height there
      /// causes an infinite loop.
      /// </summary>
      protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
         {
         // Any bounds request taller than 32000 is dropped as a whole, so position and width keep
         // their old values too.
         if(height > 32000) { return; }
         base.SetBoundsCore(x, y, width, height, specified);
         }


      /// <summary>
      /// Builds the preferred height from the table overhead, the scale label, and the taller of
      /// the two splitter panels; the width comes from the base class. Example: with zero padding
      /// and margins, a Single border gives 2, a visible label 11 pixels high adds 12 for 14, and
      /// if the sketch wants 350 and the tools want 300, the result is 14 + 350 = 364.
      /// </summary>
      public override Size GetPreferredSize(Size proposedSize)
         {
         Size ps = base.GetPreferredSize(proposedSize);

         if(this.SplitterTools != null)
            {
            // Determine the overhead of the table layout
            int cellBorderWidth = 0;
            // Border width per cell style, counted once above and once below the table, and once
            // more between the label row and the splitter row.
            switch(this.TableLayoutPanelMain.CellBorderStyle)
               {
               case TableLayoutPanelCellBorderStyle.Single:
                  cellBorderWidth = 1;
                  break;

               case TableLayoutPanelCellBorderStyle.Outset:
               case TableLayoutPanelCellBorderStyle.Inset:
                  cellBorderWidth = 2;
                  break;

               case TableLayoutPanelCellBorderStyle.OutsetPartial:
               case TableLayoutPanelCellBorderStyle.OutsetDouble:
               case TableLayoutPanelCellBorderStyle.InsetDouble:
                  cellBorderWidth = 4;
                  break;
               }

            // The height is rebuilt from scratch; the base class height is not used.
            ps.Height = this.Padding.Vertical;
            ps.Height += this.TableLayoutPanelMain.Margin.Vertical + this.TableLayoutPanelMain.Padding.Vertical;
            ps.Height += (cellBorderWidth * 2);

            if(this.LabelScale.Visible)
               {
               ps.Height += this.LabelScale.Height;
               ps.Height += cellBorderWidth;
               }

            ps.Height += this.SplitterTools.Margin.Vertical + this.SplitterTools.Padding.Vertical;

            // Each panel is offered the proposed height minus the fixed overhead and its own
            // padding and margin. The sketch panel also loses the height of a horizontal scroll
            // bar.
            Size proposedTopSize = proposedSize;
            Size proposedBottomSize = proposedSize;

            int overhead0 = this.SplitterTools.Panel1.Padding.Vertical + this.SplitterTools.Panel1.Margin.Vertical;
            int overhead1 = this.SplitterTools.Panel2.Padding.Vertical + this.SplitterTools.Panel2.Margin.Vertical + SystemInformation.HorizontalScrollBarHeight;

            proposedTopSize.Height -= ps.Height + overhead0;
            proposedBottomSize.Height -= ps.Height + overhead1;

            int ps0 = 0;
            int ps1 = 0;
            // A child that throws while measuring counts as zero height, so measuring never fails
            // this control's layout.
            try 
               { ps0 = this.SubframeExperiments.GetPreferredSize(proposedTopSize).Height + overhead0; }
            catch 
               { }
            try 
               { ps1 = this.NodeSketchMain.GetPreferredSize(proposedBottomSize).Height + overhead1; }
            catch 
               { }

            // The panels sit side by side, so only the taller one adds to the height.
            ps.Height += Math.Max(ps0, ps1);
            }

         return ps;
         }

      [Browsable(false)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      internal EditorUi EditorUi
         {
         // Editor form that supplies the window handle for help calls and the Gantt view used when
         // dropping.
         get;
         set;
         }

      /// <summary>
      /// Get the model.
      /// </summary>
      [Browsable(false)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      private IMethod Method
         {
         get
            {
            return this.m_method;
            }
         }

      /// <summary>
      /// Get the toolbox.
      /// </summary>
      [Browsable(false)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      internal Toolbox Toolbox
         {
         get
            {
            return this.m_toolbox;
            }
         }

      [Browsable(false)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public ToolsAndTemplates Templates
         {
         get
            {
            // Builds the child controls on demand, so the templates panel can be reached before
            // Initialize is called.
            this.AutoInitializeComponent();
            return this.ToolsAndTemplatesMain;
            }
         }

      /// <summary>
      /// Returns true if the control or any control nested in it has focus; the search is
      /// depth-first and stops at the first focused control.
      /// </summary>
      private bool FocusIn(Control c)
         {
         if(c.Focused)
            {
            return true;
            }

         foreach(Control child in c.Controls)
            {
            if(FocusIn(child))
               {
               return true;
               }
            }

         return false;
         }

      /// <summary>
      /// Fires help for each region that holds focus, the templates tree and then the node sketch,
      /// so both can fire in one call.
      /// </summary>
      internal void FindHelpTarget(Point mousePos, IntPtr itemHandle, ref IntPtr handle, ref EditorElements elements, ref INode hovered)
         {
         if(this.FocusIn(this.ToolsAndTemplatesMain))
            {
            Hlp.Fire(this.Toolbox, this.EditorUi.Handle, EditorElements.TemplatesTree, null);
            }

         if(this.FocusIn(this.NodeSketchMain))
            {
            this.NodeSketchMain.HitTest(mousePos);
            Hlp.Fire(this.Toolbox, this.EditorUi.Handle, EditorElements.NodeSketch, null);
            }
         }

      /// <summary>
      /// The default node for retargeting.
      /// </summary>
      [Browsable(false)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public IActivityNode DefaultSelection
         {
         get
            {
            return this.NodeSketchMain.PrimaryDisplayNode;
            }
         }

      /// <summary>
      /// Clears the hover highlight set by HoverOnDrag. Nodes without state are skipped, but the
      /// field is still reset.
      /// </summary>
      private void UnhoverAfterDrag()
         {
         if(this.m_hovering != null)
            {
            if(this.m_hovering.State != null)
               {
               this.m_hovering.State.Hovered = false;
               }
            this.m_hovering = null;
            }
         }

      /// <summary>
      /// Walks compound children first, then ordinary children, and then the action itself. Every
      /// action found in the toolbox scan selection is collected into toBeRemoved and deselected,
      /// so removing a parent also removes its selected descendants.
      /// </summary>
      private void RemoveFromSelectionRecursively(IAction action, List<object> toBeRemoved)
         {
         if(action == null)
            {
            return;
            }

         ICompoundMaster cm = action as ICompoundMaster;
         if(cm != null)
            {
            foreach(IAction o in cm.CompoundChildren)
               {
               this.RemoveFromSelectionRecursively(o, toBeRemoved);
               }
            }

         foreach(IAction o in action.Children)
            {
            this.RemoveFromSelectionRecursively(o, toBeRemoved);
            }

         if(this.m_toolbox.ScanEventSelectionList.Contains(action))
            {
            toBeRemoved.Add(action);
            ((IActivityNode)action).State.Selected = false;
            }
         }

      /// <summary>
      /// Mirrors changes in the core list into the scan selection. Removed items and their
      /// descendants are deselected and removed from the scan selection in a single batch. Added
      /// items are marked selected and added unless already present. A layout then follows. Nothing
      /// is done while the toolbox is missing, disposed or without a UI.
      /// </summary>
      private void CoreSelection_Changed(object sender, ISignallingListEventArgs<ITimedAction> e)
         {
         if(this.Toolbox != null && !this.Toolbox.IsDisposed && this.Toolbox.UiAvailable)
            {
            List<object> removing = new List<object>();

            foreach(ITimedAction v in e.Removed)
               {
               this.RemoveFromSelectionRecursively(v, removing);
               }

            this.m_toolbox.ScanEventSelectionList.RemoveRange(removing);

            removing = new List<object>();

            foreach(ITimedAction v in e.Added)
               {
               ((IActivityNode)v).State.Selected = true;
               if(!this.m_toolbox.ScanEventSelectionList.Contains(v))
                  {
                  removing.Add(v);
                  }
               }
            this.m_toolbox.ScanEventSelectionList.AddRange(removing);
            this.Method_PerformLayout();

            // Changing the splitter width and setting it back leaves no net change, but makes the
            // splitter lay out its panels again for the new sketch content.
            int splitterWidth0 = this.SplitterTools.SplitterWidth;
            this.SplitterTools.SplitterWidth = splitterWidth0+1;
            this.SplitterTools.SplitterWidth = splitterWidth0;
            }
         }

      /// <summary>
      /// Moves the hover highlight to the new node, clearing the old one first when the node has
      /// changed.
      /// </summary>
      private void HoverOnDrag(IActivityNode node)
         {
         if(this.m_hovering != null && node != this.m_hovering)
            {
            this.UnhoverAfterDrag();
            }

         this.m_hovering = node;
         if(this.m_hovering.State != null)
            {
            this.m_hovering.State.Hovered = true;
            }
         }

      /// <summary>
      /// Links the child only when the parent takes it, either as a compound member or, failing
      /// that, as a normal child, and the child allows linking to that parent. Null arguments do
      /// nothing.
      /// </summary>
      protected void EstablishLink(IAction parent, IAction child)
         {
         if(child != null && parent != null)
            {
            ICompoundMaster cmp = parent as ICompoundMaster;
            bool accepted = false;
            if(cmp != null)
               {
               accepted = cmp.AcceptsInCompound(child);
               }
            if(!accepted)
               {
               accepted = parent.Accepts(child);
               }

            if(child.CanLinkTo(parent) && accepted)
               {
               child.LinkTo(parent);
               }
            }
         }

      /// <summary>
      /// Decides whether a drop is allowed and whether the template's children should be copied
      /// instead of the action itself. A template with a TemplateType passes only if a clone of
      /// every child can be linked and accepted; the clones are disposed after the test. A template
      /// with no children therefore passes. Any other action must have no parent, and must be
      /// accepted either as a normal child or as a compound member.
      /// </summary>
      private bool MayDrop(IAction parent, IAction child, out bool copyChildElements)
         {
         copyChildElements = false;
         if(child != null && parent != null)
            {
            bool result;

            ITemplate t = child as ITemplate;
            if(t != null && t.TemplateType != null)
               {
               result = true;
               copyChildElements = true;

               foreach(IAction o in child.Children)
                  {
                  using(IAction clone = (IAction)o.Clone())
                     {
                     result &= clone.CanLinkTo(parent) && parent.Accepts(clone);
                     }
                  }
               }

            else
               {
               result = 
                  child.Parent == null && 
                  child.CanLinkTo(parent) && 
                  parent.Accepts(child);

               if(!result && parent is ICompoundMaster)
                  {
                  ICompoundMaster cm = parent as ICompoundMaster;
                  result = 
                     child.Parent == null && 
                     child.CanLinkTo(parent) && 
                     cm.AcceptsInCompound(child);
                  }
               }

            return result;
            }
         return false;
         }

      /// <summary>
      /// Drops only on a node found by the hit test. The data is read as an action, or else as
      /// Unicode text converted to UTF-8 bytes and deserialized by the toolbox. If reading fails,
      /// dropped stays null and nothing happens.
      /// </summary>
      protected virtual void ScrollContainerMain_DragDrop(object sender, DragEventArgs e)
         {
         if(this.NodeSketchMain == null)
            {
            return;
            }

         IActivityNode dropTarget = this.NodeSketchMain.HitTest(new Point(e.X, e.Y));
         this.UnhoverAfterDrag();

         if(dropTarget != null)
            {
            IAction dropped = null;
            try
               {
               dropped = e.Data.GetData(typeof(IAction)) as IAction;
               if(dropped == null)
                  {
                  string text = e.Data.GetData(DataFormats.UnicodeText) as string;
                  dropped = Toolbox.SerializeToolbox.Deserialize(System.Text.Encoding.UTF8.GetBytes(text)) as IAction;
                  }
               }
            catch { }

            IAction target = dropTarget as IAction;

            if(target != null && dropped != null)
               {
               bool copyChildElements;
               if(this.MayDrop(target, dropped, out copyChildElements))
                  {
                  // When the Gantt view has no time lock, which is a negative value here, every
                  // scan event is deselected before the new items are linked.
                  if(this.EditorUi.GanttView.TimeLock < 0)
                     {
                     this.Toolbox.DeselectAllScanEvents();
                     }

                  // Clones are linked, never the dragged object itself, so the drag source keeps
                  // its own instance.
                  if(copyChildElements)
                     {
                     foreach(IAction o in dropped.Children)
                        {
                        this.EstablishLink(target, (IAction)o.Clone());
                        }
                     }
                  else
                     {
                     this.EstablishLink(target, (IAction)dropped.Clone());
                     }

                  // Focus moves to the sketch so that keyboard input goes to the new content.
                  this.NodeSketchMain.Focus();
                  }
               }
            }
         }

      protected virtual void ScrollContainerMain_DragLeave(object sender, EventArgs e)
         {
         this.UnhoverAfterDrag();
         }

      /// <summary>
      /// Clears any hover left over from an earlier drag before this one starts.
      /// </summary>
      protected virtual void ScrollContainerMain_DragEnter(object sender, DragEventArgs e)
         {
         this.UnhoverAfterDrag();
         }

      /// <summary>
      /// Runs the same hit test and the same data reading as the drop handler, so the cursor
      /// feedback matches what a drop would do.
      /// </summary>
      protected virtual void ScrollContainerMain_DragOver(object sender, DragEventArgs e)
         {
         if(this.NodeSketchMain == null)
            {
            base.OnDragOver(e);
            return;
            }

         IActivityNode dropTarget = this.NodeSketchMain.HitTest(new Point(e.X, e.Y));
         bool mayDrop = false;

         if(dropTarget != null)
            {
            IAction dropped = null;
            try
               {
               dropped = e.Data.GetData(typeof(IAction)) as IAction;
               if(dropped == null)
                  {
                  string text = e.Data.GetData(DataFormats.UnicodeText) as string;
                  dropped = Toolbox.SerializeToolbox.Deserialize(System.Text.Encoding.UTF8.GetBytes(text)) as IAction;
                  }
               }
            catch { }

            bool copyChildElements;
            mayDrop = this.MayDrop(dropTarget as IAction, dropped, out copyChildElements);
            }

         if(mayDrop)
            {
            this.HoverOnDrag(dropTarget);
            // Copy is offered only if the source allows it; otherwise the AND yields None.
            e.Effect = DragDropEffects.Copy & e.AllowedEffect;
            }
         else
            {
            this.UnhoverAfterDrag();
            e.Effect = DragDropEffects.None;
            }
         }

      internal Span SketchSize
         {
         get
            {
            return new Span(this.NodeSketchMain.ClientSize);
            }
         }

      internal Area SketchDisplayRectangle
         {
         get
            {
            return (Area)this.NodeSketchMain.DisplayRectangle;
            }
         }

      /// <summary>
      /// Layout is skipped unless a live toolbox with a UI and a method with a children collection
      /// are present. The whole control is then invalidated, including child controls.
      /// </summary>
      private void Method_PerformLayout()
         {
         if(this.Toolbox == null || this.Toolbox.IsDisposed || !this.Toolbox.UiAvailable || 
            this.Method == null	|| this.Method.Children == null)
            {
            return;
            }

         this.PerformGridLayout();

         this.Invalidate(true);
         }

      internal void MakeVisible()
         {
         this.ToolsAndTemplatesMain.MakeVisible();
         }

      private void Method_LayoutNeeded(object sender, EventArgs e)
         {
         this.Method_PerformLayout();
         }

      /// <summary>
      /// Computes the displayed sketch size from the primary node's bounds plus one item size,
      /// multiplied by the scale factor. Example: if that sum is 440 by 320 and ScaleFactor is 1.5,
      /// the result is 660 by 480 after rounding. The scale label and a layout request are updated
      /// only when this differs from the stored size.
      /// </summary>
      private void SetNodeSketchSize()
         {
         IAction action = this.NodeSketchMain.PrimaryDisplayNode;
         Size nodeSketchSize = Size.Empty;

         if(action != null)
            {
            Span sketchSize = Span.Add(action.Bounds.Span, this.Toolbox.ItemSize);
            sketchSize = new Span(sketchSize.Width * this.NodeSketchMain.ScaleFactor, sketchSize.Height * this.NodeSketchMain.ScaleFactor);
            nodeSketchSize = sketchSize.Round();
            }
         if(this.m_nodeSketchSize != nodeSketchSize)
            {
            this.m_nodeSketchSize = nodeSketchSize;
            // The label shows the scale with two decimals, for example × 1.50.
            this.LabelScale.Text = string.Format("× {0:F2}", this.NodeSketchMain.ScaleFactor);
            this.RequestLayoutNeeded(true);
            }
         }

      /// <summary>
      /// Lays out the primary display node from an origin of half an item size. Example: an item
      /// size of 40 by 20 starts the layout at (20, 10) and then widens the bounds by 20 and
      /// heightens them by 5. A call made during a pass, for example from a LayoutNeeded handler,
      /// only sets m_layoutAgain, and the loop runs again until no such call is made.
      /// </summary>
      private void PerformGridLayout()
         {
         if(this.Method == null)
            {
            return;
            }

         if(this.m_performingLayout)
            {
            this.m_layoutAgain = true;
            return;
            }

         this.m_layoutAgain = false;

         do
            {
            this.m_performingLayout = true;
            this.m_layoutAgain = false;
            Toolbox tb = this.Toolbox;
            if(tb != null)
               {
               tb.FireBeforeLayout();
               }
            IAction displayNode = this.NodeSketchMain.PrimaryDisplayNode;
            if(displayNode != null)
               {
               // A Segment also receives the core list in its layout, which other nodes do not.
               Segment segment = displayNode as Segment;
               if(segment != null && this.m_toolbox != null)
                  {
                  segment.Layout(new Position(
                     this.Toolbox.ItemSize.Width / 2,
                     this.Toolbox.ItemSize.Height / 2), 
                     this.m_coreItems);

                  segment.Bounds.Width += this.Toolbox.ItemSize.Width / 2;
                  segment.Bounds.Height += this.Toolbox.ItemSize.Height / 4;
                  }
               else
                  {
                  displayNode.Layout(new Position(
                     this.Toolbox.ItemSize.Width / 2,
                     this.Toolbox.ItemSize.Height / 2));

                  displayNode.Bounds.Width += this.Toolbox.ItemSize.Width / 2;
                  displayNode.Bounds.Height += this.Toolbox.ItemSize.Height / 4;
                  }
               }

            this.SetNodeSketchSize();

            this.m_performingLayout = false;
            } while(this.m_layoutAgain);
         }

      /// <summary>
      /// Marks the wheel event as handled, so the parent does not scroll as well, and passes it to
      /// the sketch with the position converted through screen coordinates into sketch client
      /// coordinates.
      /// </summary>
      internal void HandleMouseWheel(MouseEventArgs e)
         {
         HandledMouseEventArgs he = e as HandledMouseEventArgs;
         if(he != null)
            {
            he.Handled = true;
            }
         if(this.NodeSketchMain != null)
            {
            Point sketchMousePosition = this.PointToScreen(e.Location);
            sketchMousePosition = this.NodeSketchMain.PointToClient(sketchMousePosition);
            MouseEventArgs sketchMouseEvent = new MouseEventArgs(e.Button, e.Clicks, sketchMousePosition.X, sketchMousePosition.Y, e.Delta);
            this.NodeSketchMain.HandleMouseWheel(sketchMouseEvent);
            }
         }

      private void NodeSketchMain_ScaleChanged(object sender, EventArgs e)
         {
         this.SetNodeSketchSize();
         }

      /// <summary>
      /// The sketch is told it has focus both on entering and on getting focus, so either path
      /// reaches it.
      /// </summary>
      protected override void OnEnter(EventArgs e)
         {
         if(this.NodeSketchMain != null)
            {
            this.NodeSketchMain.OnFocusGotten();
            }
         base.OnEnter(e);
         }

      protected override void OnGotFocus(EventArgs e)
         {
         if(this.NodeSketchMain != null)
            {
            this.NodeSketchMain.OnFocusGotten();
            }
         base.OnGotFocus(e);
         }

      /// <summary>
      /// Passes the click to the sketch with its position converted from this control's coordinates
      /// into the sketch's coordinates, after the normal click handling.
      /// </summary>
      protected override void OnMouseClick(MouseEventArgs e)
         {
         base.OnMouseClick(e);
         if(this.NodeSketchMain != null)
            {
            Point sketchMousePosition = this.PointToScreen(e.Location);
            sketchMousePosition = this.NodeSketchMain.PointToClient(sketchMousePosition);
            MouseEventArgs sketchMouseEvent = new MouseEventArgs(e.Button, e.Clicks, sketchMousePosition.X, sketchMousePosition.Y, e.Delta);
            this.NodeSketchMain.HandleMouseClick(sketchMouseEvent);
            }
         }

      /// <summary>
      /// Help is reported as handled only when an editor form is present to supply a window handle.
      /// </summary>
      private void ToolsAndTemplatesMain_HelpRequested(object sender, HelpEventArgs hlpevent)
         {
         if(this.EditorUi != null)
            {
            Hlp.Fire(this.Toolbox, this.EditorUi.Handle, EditorElements.TemplatesTree, null);
            hlpevent.Handled = true;
            }
         }

      /// <summary>
      /// Passes the node under the mouse, if any, so the help can refer to that node.
      /// </summary>
      private void NodeSketchMain_HelpRequested(object sender, HelpEventArgs hlpevent)
         {
         if(this.EditorUi != null)
            {
            INode hovered = this.NodeSketchMain.HitTest(hlpevent.MousePos);
            Hlp.Fire(this.Toolbox, this.EditorUi.Handle, EditorElements.NodeSketch, hovered);
            hlpevent.Handled = true;
            }
         }

      /// <summary>
      /// A moved splitter changes the space for each panel, so the host is asked to lay out again.
      /// </summary>
      private void SplitterTools_SplitterMoved(object sender, SplitterEventArgs e)
         {
         this.RequestLayoutNeeded(false);
         }

      /// <summary>
      /// Always marked handled, so the tools panel leaves layout to this control. A layout request
      /// is passed on only when the panel's preferred size has changed.
      /// </summary>
      private void ToolsAndTemplatesMain_LayoutNeeded(object sender, HandledEventArgs e)
         {
         e.Handled = true;
         Size size = this.ToolsAndTemplatesMain.GetPreferredSize(Size.Empty);
         if(size != this.m_toolsAndTemplatesSize)
            {
            this.m_toolsAndTemplatesSize = size;
            this.RequestLayoutNeeded(true);
            }
         }

      /// <summary>
      /// Raised when the surrounding layout should be recalculated.
      /// </summary>
      public event HandledEventHandler LayoutNeeded;

      /// <summary>
      /// Raises LayoutNeeded. If no handler sets Handled, this control performs its own layout.
      /// </summary>
      private void RequestLayoutNeeded(bool assignHeights)
         {
         HandledEventArgs args = new HandledEventArgs(false);
         if(this.LayoutNeeded != null)
            {
            this.LayoutNeeded(this, args);
            }
         if(!args.Handled)
            {
            this.PerformLayout();
            }
         }


      #region designer

      #region Component Designer generated code

      /// <summary>
      /// Cleanup runs first, removing the subscriptions and disposing the child controls, before
      /// the designer container is disposed.
      /// </summary>
      protected override void Dispose(bool disposing)
         {
         this.Cleanup(disposing);
         if(disposing && (this.components != null))
            {
            this.components.Dispose();
            }
         base.Dispose(disposing);
         }

      /// <summary>
      /// Builds the table with the scale label in row 0 and the splitter in row 1. The tools panel
      /// sits on the left, fixed in width, and the scrolling sketch on the right. Drag, help, scale
      /// and layout events are wired to the handlers above. Drops are enabled on every layer so
      /// that drags pass through to the sketch.
      /// </summary>
      private void InitializeComponent()
         {
         this.components = new System.ComponentModel.Container();
         this.TableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
         this.SplitterTools = new DecoratedSplitter();
         this.SubframeExperiments = new Subframe();
         this.ToolsAndTemplatesMain = new ToolsAndTemplates();
         this.NodeSketchMain = new NodeSketch();
         this.LabelScale = new FocusFreeLabel();
         this.ToolTipMain = new System.Windows.Forms.ToolTip(this.components);
         this.TableLayoutPanelMain.SuspendLayout();
         this.SplitterTools.Panel1.SuspendLayout();
         this.SplitterTools.Panel2.SuspendLayout();
         this.SplitterTools.SuspendLayout();
         this.SubframeExperiments.SuspendLayout();
         this.SuspendLayout();
         // 
         // TableLayoutPanelMain
         // 
         this.TableLayoutPanelMain.AllowDrop = true;
         this.TableLayoutPanelMain.AutoSize = true;
         this.TableLayoutPanelMain.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.TableLayoutPanelMain.ColumnCount = 1;
         this.TableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
         this.TableLayoutPanelMain.Controls.Add(this.SplitterTools, 0, 1);
         this.TableLayoutPanelMain.Controls.Add(this.LabelScale, 0, 0);
         this.TableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
         this.TableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
         this.TableLayoutPanelMain.Margin = new System.Windows.Forms.Padding(0);
         this.TableLayoutPanelMain.Name = "TableLayoutPanelMain";
         this.TableLayoutPanelMain.RowCount = 2;
         this.TableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
         this.TableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
         this.TableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
         this.TableLayoutPanelMain.Size = new System.Drawing.Size(398, 389);
         this.TableLayoutPanelMain.TabIndex = 4;
         // 
         // SplitterTools
         // 
         this.SplitterTools.AllowDrop = true;
         this.SplitterTools.Cursor = System.Windows.Forms.Cursors.Default;
         this.SplitterTools.Dock = System.Windows.Forms.DockStyle.Fill;
         this.SplitterTools.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
         this.SplitterTools.Location = new System.Drawing.Point(0, 11);
         this.SplitterTools.Margin = new System.Windows.Forms.Padding(0);
         this.SplitterTools.Name = "SplitterTools";
         // 
         // SplitterTools.Panel1
         // 
         this.SplitterTools.Panel1.AllowDrop = true;
         this.SplitterTools.Panel1.Controls.Add(this.SubframeExperiments);
         // 
         // SplitterTools.Panel2
         // 
         this.SplitterTools.Panel2.AllowDrop = true;
         this.SplitterTools.Panel2.AutoScroll = true;
         this.SplitterTools.Panel2.Controls.Add(this.NodeSketchMain);
         this.SplitterTools.Panel2SpareScrollbar = true;
         this.SplitterTools.Size = new System.Drawing.Size(398, 378);
         this.SplitterTools.SplitterDistance = 181;
         this.SplitterTools.TabIndex = 4;
         this.SplitterTools.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.SplitterTools_SplitterMoved);
         // 
         // SubframeExperiments
         // 
         this.SubframeExperiments.AllowDrop = true;
         this.SubframeExperiments.AutoSize = true;
         this.SubframeExperiments.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.SubframeExperiments.Controls.Add(this.ToolsAndTemplatesMain);
         this.SubframeExperiments.Dock = System.Windows.Forms.DockStyle.Fill;
         this.SubframeExperiments.Location = new System.Drawing.Point(0, 0);
         this.SubframeExperiments.Margin = new System.Windows.Forms.Padding(0);
         this.SubframeExperiments.Name = "SubframeExperiments";
         this.SubframeExperiments.Size = new System.Drawing.Size(181, 378);
         this.SubframeExperiments.TabIndex = 0;
         this.SubframeExperiments.Text = "Experiments";
         this.SubframeExperiments.TitleFont = new System.Drawing.Font("Tahoma", 16F);
         // 
         // ToolsAndTemplatesMain
         // 
         this.ToolsAndTemplatesMain.AllowDrop = true;
         this.ToolsAndTemplatesMain.AutoSize = true;
         this.ToolsAndTemplatesMain.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.ToolsAndTemplatesMain.Dock = System.Windows.Forms.DockStyle.Fill;
         this.ToolsAndTemplatesMain.Location = new System.Drawing.Point(0, 0);
         this.ToolsAndTemplatesMain.Margin = new System.Windows.Forms.Padding(0);
         this.ToolsAndTemplatesMain.MinimumSize = new System.Drawing.Size(0, 100);
         this.ToolsAndTemplatesMain.Name = "ToolsAndTemplatesMain";
         this.ToolsAndTemplatesMain.Size = new System.Drawing.Size(181, 378);
         this.ToolsAndTemplatesMain.TabIndex = 4;
         this.ToolsAndTemplatesMain.LayoutNeeded += new System.ComponentModel.HandledEventHandler(this.ToolsAndTemplatesMain_LayoutNeeded);
         this.ToolsAndTemplatesMain.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.ToolsAndTemplatesMain_HelpRequested);
         // 
         // NodeSketchMain
         // 
         this.NodeSketchMain.AllowDrop = true;
         this.NodeSketchMain.Location = new System.Drawing.Point(0, 0);
         this.NodeSketchMain.Margin = new System.Windows.Forms.Padding(0);
         this.NodeSketchMain.Name = "NodeSketchMain";
         this.NodeSketchMain.ScaleFactor = 1M;
         this.NodeSketchMain.Size = new System.Drawing.Size(213, 378);
         this.NodeSketchMain.TabIndex = 3;
         this.NodeSketchMain.Text = "nodeSketch1";
         this.NodeSketchMain.DragOver += new System.Windows.Forms.DragEventHandler(this.ScrollContainerMain_DragOver);
         this.NodeSketchMain.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.NodeSketchMain_HelpRequested);
         this.NodeSketchMain.DragDrop += new System.Windows.Forms.DragEventHandler(this.ScrollContainerMain_DragDrop);
         this.NodeSketchMain.ScaleChanged += new System.EventHandler(this.NodeSketchMain_ScaleChanged);
         this.NodeSketchMain.DragLeave += new System.EventHandler(this.ScrollContainerMain_DragLeave);
         this.NodeSketchMain.DragEnter += new System.Windows.Forms.DragEventHandler(this.ScrollContainerMain_DragEnter);
         // 
         // LabelScale
         // 
         this.LabelScale.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
         this.LabelScale.AutoSize = true;
         this.LabelScale.Font = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
         this.LabelScale.Location = new System.Drawing.Point(364, 0);
         this.LabelScale.Margin = new System.Windows.Forms.Padding(0, 0, 1, 0);
         this.LabelScale.Name = "LabelScale";
         this.LabelScale.Size = new System.Drawing.Size(33, 11);
         this.LabelScale.TabIndex = 4;
         this.LabelScale.Text = "× 1.00";
         this.LabelScale.TextAlign = System.Drawing.ContentAlignment.TopRight;
         // 
         // EditorSketch
         // 
         this.AllowDrop = true;
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.Controls.Add(this.TableLayoutPanelMain);
         this.DoubleBuffered = true;
         this.Name = "EditorSketch";
         this.Size = new System.Drawing.Size(398, 389);
         this.TableLayoutPanelMain.ResumeLayout(false);
         this.TableLayoutPanelMain.PerformLayout();
         this.SplitterTools.Panel1.ResumeLayout(false);
         this.SplitterTools.Panel1.PerformLayout();
         this.SplitterTools.Panel2.ResumeLayout(false);
         this.SplitterTools.ResumeLayout(false);
         this.SubframeExperiments.ResumeLayout(false);
         this.SubframeExperiments.PerformLayout();
         this.ResumeLayout(false);
         this.PerformLayout();
         }
      
      /// <summary>
      /// Child controls created by InitializeComponent, set to null by Cleanup, and checked for
      /// null in several handlers.
      /// </summary>
      private System.Windows.Forms.TableLayoutPanel TableLayoutPanelMain;
      private NodeSketch NodeSketchMain;
      private FocusFreeLabel LabelScale;
      private DecoratedSplitter SplitterTools;
      private Subframe SubframeExperiments;
      private ToolsAndTemplates ToolsAndTemplatesMain;
      private System.Windows.Forms.ToolTip ToolTipMain;

      /// <summary> 
      /// Required designer variable.
      /// </summary>
      private IContainer components;

#endregion
#endregion
      }
   }
