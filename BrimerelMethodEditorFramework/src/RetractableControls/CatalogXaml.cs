// CatalogXaml: the WPF control of the "Experiment Setup" tab, which hosts the sketch, the time axis views and the global lists' button bar.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms.Integration;
using Brimerel.MethodEditor.Framework.Editor;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Framework.RetractableControls.Chromatogram;
using Brimerel.MethodEditor.Framework.RetractableControls.ContactClosure;
using Brimerel.MethodEditor.Framework.RetractableControls.Gantt;
using Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists;
using Brimerel.MethodEditor.Framework.RetractableControls.Syringe;
using Brimerel.MethodEditor.Framework.RetractableControls.Tunefiles;
using Brimerel.MethodEditor.Framework.RetractableControls.Valves;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Axis;
using Brimerel.MethodEditor.Link.View;
using Control = System.Windows.Forms.Control;

namespace Brimerel.MethodEditor.Framework.RetractableControls
{
    /// <summary>
    /// Stacks the Windows Forms views of the experiment setup, each in its own WindowsFormsHost:
    /// the method sketch, the global lists' button bar, the event Gantt view, the timed-switch
    /// views, the tune-file view and the chromatogram. It owns the method-wide time ranges that
    /// all time axes share, and the indent at which their axes start.
    /// </summary>
    public class CatalogXaml : System.Windows.Controls.UserControl, IDisposable
    {
        /// <summary>
        /// The room that TimedSwitchView and TunefilesView take left of the axis for their 40
        /// pixel window image and its 4 pixel gap.
        /// </summary>
        private const int WindowImageRoom = 44;
        /// <summary>
        /// The widest tick label that the chromatogram writes left of its axis (100 %).
        /// </summary>
        private const string WidestScaleLabel = "100";
        /// <summary>
        /// The global lists that the button bar offers, as GlobalButtonBar shows them.
        /// </summary>
        private const EditorElements GlobalListElements = EditorElements.LockMassesList | EditorElements.InclusionList |
            EditorElements.ExclusionList | EditorElements.NeutralLoss | EditorElements.TagMasses;

        #region Fields
        private System.Windows.Controls.StackPanel m_panel = new System.Windows.Controls.StackPanel();
        private List<WindowsFormsHost> m_hosts = new List<WindowsFormsHost>();
        private EditorUi m_editorUi;
        private IEmbeddingControl m_embeddingControl;
        private Toolbox m_toolbox;
        private IMethod m_method;
        private ISegment m_segment;
        private IRange m_timeVisible = new Implementation.Range(0M, 0M);
        private IRange m_timeTotal = new Implementation.Range(0M, 0M);
        private IAxisPresenter m_ganttPresenter;
        private IAxisPresenter m_chromatogramPresenter;
        private bool m_disposed;
        #endregion Fields

        #region ctor
        public CatalogXaml()
        {
            this.Content = this.m_panel;

            EditorSketch sketch = new EditorSketch();
            sketch.LayoutNeeded += this.Sketch_LayoutNeeded;
            this.Host(sketch);

            GlobalButtonBar buttonBar = new GlobalButtonBar();
            buttonBar.OuterParent = this;
            this.Host(buttonBar);

            EventGanttView gantt = new EventGanttView();
            this.HostAxis(gantt);
            this.HostAxis(new ValveViewA());
            this.HostAxis(new ValveViewB());
            this.HostAxis(new SyringeView());
            this.HostAxis(new ContactClosureView());
            this.HostAxis(new TunefilesView());
            ChromatogramView chromatogram = new ChromatogramView();
            this.HostAxis(chromatogram);

            // The Gantt and the chromatogram have no node that presents them, so they follow the
            // shared time ranges through presenters of their own, set up as TimedSwitch does.
            this.m_ganttPresenter = this.CreateTimePresenter(gantt);
            this.m_chromatogramPresenter = this.CreateTimePresenter(chromatogram);

            this.Loaded += this.Catalog_Loaded;
        }
        #endregion ctor

        #region Hosting
        private WindowsFormsHost Host(Control view)
        {
            WindowsFormsHost host = new WindowsFormsHost();
            host.Child = view;
            this.m_hosts.Add(host);
            this.m_panel.Children.Add(host);
            return host;
        }
        /// <summary>
        /// An axis view is as high as its PreferredHeight; its host is fixed to that height.
        /// </summary>
        private void HostAxis(XScale axis)
        {
            axis.OuterParent = this;
            axis.Height = axis.PreferredHeight;
            this.Host(axis).Height = axis.PreferredHeight;
        }
        private IAxisPresenter CreateTimePresenter(XScale axis)
        {
            IAxisModel model = new AxisModel(new Implementation.Range(0M, 0M), new Implementation.Range(0M, 0M), this.m_timeVisible, this.m_timeTotal);
            IAxisPresenter presenter = new AxisPresenter(AxisOrientation.Horizontal, axis, model);
            presenter.AllowPanning = true;
            presenter.AllowZooming = true;
            presenter.PanningKeys = System.Windows.Input.ModifierKeys.Shift;
            presenter.Tick = 0.001M;
            return presenter;
        }
        private WindowsFormsHost HostOf(Control view)
        {
            return this.m_hosts.FirstOrDefault(h => h.Child == view);
        }
        #endregion Hosting

        #region Properties
        /// <summary>
        /// The editor UI that holds this catalog; the sketch fires its help with it.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public EditorUi EditorUi
        {
            get { return this.m_editorUi; }
            set
            {
                this.m_editorUi = value;
                EditorSketch sketch = this.Get<EditorSketch>();
                if (sketch != null)
                    sketch.EditorUi = value;
            }
        }
        /// <summary>
        /// The Windows Forms side that lays this catalog out again when its content changes size.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEmbeddingControl EmbeddingControl
        {
            get { return this.m_embeddingControl; }
            set { this.m_embeddingControl = value; }
        }
        /// <summary>
        /// The toolbox, handed on to the time axis views and the button bar. The sketch gets it
        /// through EditorSketch.Initialize.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Toolbox Toolbox
        {
            get { return this.m_toolbox; }
            set
            {
                this.m_toolbox = value;
                foreach (XScale axis in this.GetAll<XScale>())
                    axis.Toolbox = value;
                // The button bar reads the instrument's visible lists at once, so it only takes
                // a toolbox.
                GlobalButtonBar buttonBar = this.Get<GlobalButtonBar>();
                if (value != null && buttonBar != null)
                    buttonBar.Toolbox = value;
            }
        }
        /// <summary>
        /// The method, handed on to the time axis views and the button bar. Its first segment
        /// sets the total time range.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IMethod Method
        {
            get { return this.m_method; }
            set
            {
                if (this.m_method != null)
                    this.m_method.ContentChanged -= this.Method_ContentChanged;
                this.m_method = value;
                if (this.m_method != null)
                    this.m_method.ContentChanged += this.Method_ContentChanged;

                foreach (XScale axis in this.GetAll<XScale>())
                    axis.Method = value;
                GlobalButtonBar buttonBar = this.Get<GlobalButtonBar>();
                if (buttonBar != null)
                    buttonBar.Method = value;

                this.Method_ContentChanged(this.m_method, EventArgs.Empty);
            }
        }
        /// <summary>
        /// The left indent, in pixels from the catalog's left edge, at which every time axis
        /// starts, so that equal times line up in all views. It leaves room for the widest thing
        /// that a view paints left of its axis: the window image, or the chromatogram's tick
        /// labels with its rotated title and the Gantt's selection markers, which both scale
        /// with the label font.
        /// </summary>
        public int CoreIndent
        {
            get
            {
                int indent = WindowImageRoom;
                foreach (XScale axis in this.GetAll<XScale>())
                {
                    System.Drawing.Font font = axis.LabelFont;
                    int labelRoom = System.Windows.Forms.TextRenderer.MeasureText(WidestScaleLabel, font).Width + 2 * font.Height;
                    indent = Math.Max(indent, labelRoom);
                }
                return indent;
            }
        }
        #endregion Properties

        #region Views
        /// <summary>
        /// The first hosted view of type T, or null.
        /// </summary>
        public T Get<T>()
        {
            return this.GetAll<T>().FirstOrDefault();
        }
        /// <summary>
        /// All hosted views of type T, in the order in which they are stacked.
        /// </summary>
        public IEnumerable<T> GetAll<T>()
        {
            return this.m_hosts.Select(h => h.Child).OfType<T>().ToList();
        }
        /// <summary>
        /// Called once the presenters have their views. A timed-switch or tune-file view that no
        /// presenter took belongs to a device that the instrument lacks and is hidden, as is the
        /// button bar when the instrument shows none of the global lists.
        /// </summary>
        public void SetupCompleted()
        {
            foreach (XScale view in this.GetAll<XScale>().Where(v => v is ITimedSwitchView || v is ITunefilesView))
            {
                this.HostOf(view).Visibility = view.GetAxisPresenter(AxisOrientation.Horizontal) == null
                    ? System.Windows.Visibility.Collapsed
                    : System.Windows.Visibility.Visible;
            }
            if (this.m_toolbox != null)
            {
                bool anyList = (this.m_toolbox.InstrumentValues.Visible & GlobalListElements) != 0;
                this.HostOf(this.Get<GlobalButtonBar>()).Visibility = anyList
                    ? System.Windows.Visibility.Visible
                    : System.Windows.Visibility.Collapsed;
            }
            this.UpdateTimeRanges();
            this.OuterElementResized();
        }
        /// <summary>
        /// The visible and the total method time, shared by every time axis: the models of the
        /// switches and of the Gantt and chromatogram presenters hold these very ranges.
        /// </summary>
        public void GetMethodTimeCoreRanges(out IRange visible, out IRange total)
        {
            visible = this.m_timeVisible;
            total = this.m_timeTotal;
        }
        /// <summary>
        /// The Windows Forms panel around the catalog changed size: the hosts measure again and
        /// the axes recompute their translation on the next paint.
        /// </summary>
        public void OuterElementResized()
        {
            if (this.m_disposed)
                return;
            foreach (WindowsFormsHost host in this.m_hosts)
                host.InvalidateMeasure();
            if (this.m_embeddingControl != null)
                this.m_embeddingControl.PerformXamlLayout(this);
            this.InvalidateAxes();
        }
        private void InvalidateAxes()
        {
            foreach (XScale axis in this.GetAll<XScale>())
                axis.Invalidate();
        }
        #endregion Views

        #region Time ranges
        /// <summary>
        /// The total time runs from 0 to the duration of the method's first segment, the one that
        /// the Gantt and the editor work on. An unzoomed visible range follows it; a zoomed one
        /// is clipped to it.
        /// </summary>
        private void UpdateTimeRanges()
        {
            decimal end = this.m_segment == null ? 0M : this.m_segment.Duration;
            bool unzoomed = !this.m_timeVisible.Exists || this.m_timeVisible.Equals(this.m_timeTotal);
            this.m_timeTotal.Set(0M, end);
            if (unzoomed)
            {
                this.m_timeVisible.Set(this.m_timeTotal);
            }
            else
            {
                IRange clipped = this.m_timeVisible.Intersection(this.m_timeTotal);
                this.m_timeVisible.Set(clipped.Exists ? clipped : this.m_timeTotal);
            }
        }
        /// <summary>
        /// Moves the segment handler to the method's current first segment, as EditorUi does for
        /// its active segment, and updates the time ranges.
        /// </summary>
        private void Method_ContentChanged(object sender, EventArgs e)
        {
            ISegment segment = null;
            if (this.m_method != null && !this.m_method.Disposed && this.m_method.Children != null)
                segment = this.m_method.Children.FirstOrDefault(n => n is ISegment) as ISegment;
            if (segment != this.m_segment)
            {
                if (this.m_segment != null)
                    this.m_segment.ContentChanged -= this.Segment_ContentChanged;
                this.m_segment = segment;
                if (this.m_segment != null)
                    this.m_segment.ContentChanged += this.Segment_ContentChanged;
            }
            this.UpdateTimeRanges();
        }
        private void Segment_ContentChanged(object sender, EventArgs e)
        {
            this.UpdateTimeRanges();
        }
        #endregion Time ranges

        #region Events
        /// <summary>
        /// The axes compute their translation only while the catalog is loaded.
        /// </summary>
        private void Catalog_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.InvalidateAxes();
        }
        /// <summary>
        /// The sketch's size changed: its host measures it again and the catalog is laid out anew.
        /// </summary>
        private void Sketch_LayoutNeeded(object sender, HandledEventArgs e)
        {
            if (this.m_embeddingControl == null || this.m_disposed)
                return;
            e.Handled = true;
            Control sketch = (Control)sender;
            sketch.PerformLayout();
            this.HostOf(sketch).InvalidateMeasure();
            this.m_embeddingControl.PerformXamlLayout(this);
        }
        #endregion Events

        #region Help
        /// <summary>
        /// Finds the hosted view under the mouse, or else the one that holds the item with the
        /// help focus, and fills in its handle, its editor element and, where the view can hit
        /// test, the node under the mouse. Outside every view nothing is changed.
        /// </summary>
        public void FindHelpTarget(System.Drawing.Point mousePos, IntPtr itemHandle, ref IntPtr handle, ref EditorElements elements, ref INode hovered)
        {
            Control target = null;
            foreach (WindowsFormsHost host in this.m_hosts)
            {
                Control view = host.Child;
                if (host.IsVisible && view != null && view.Visible && view.RectangleToScreen(view.ClientRectangle).Contains(mousePos))
                {
                    target = InnerControlAt(view, mousePos);
                    break;
                }
            }
            if (target == null)
                target = Control.FromChildHandle(itemHandle);

            Control hosted = target;
            while (hosted != null && this.HostOf(hosted) == null)
                hosted = hosted.Parent;
            if (hosted == null)
                return;

            handle = hosted.Handle;
            if (hosted is EditorSketch)
            {
                NodeSketch nodeSketch = Ancestor<NodeSketch>(target);
                if (nodeSketch != null)
                {
                    elements = EditorElements.NodeSketch;
                    hovered = nodeSketch.HitTest(mousePos);
                }
                else if (Ancestor<ToolsAndTemplates>(target) != null)
                {
                    elements = EditorElements.TemplatesTree;
                }
                else
                {
                    elements = EditorElements.NodeSketch;
                }
            }
            else if (hosted is EventGanttView)
            {
                elements = EditorElements.Events;
                hovered = ((EventGanttView)hosted).HitTest(mousePos);
            }
            else if (hosted is TimedSwitchView)
            {
                elements = ((TimedSwitchView)hosted).Element;
            }
            else if (hosted is TunefilesView)
            {
                elements = EditorElements.Tunefile;
            }
            else if (hosted is ChromatogramView)
            {
                elements = EditorElements.Chromatogram;
            }
            else if (hosted is GlobalButtonBar && this.m_toolbox != null)
            {
                elements = this.m_toolbox.InstrumentValues.Visible & GlobalListElements;
            }
        }
        /// <summary>
        /// The deepest visible control below parent that contains the screen point.
        /// </summary>
        private static Control InnerControlAt(Control parent, System.Drawing.Point global)
        {
            System.Drawing.Point local = parent.PointToClient(global);
            foreach (Control child in parent.Controls)
            {
                if (child.Visible && child.Bounds.Contains(local))
                    return InnerControlAt(child, global);
            }
            return parent;
        }
        private static T Ancestor<T>(Control control) where T : Control
        {
            while (control != null && !(control is T))
                control = control.Parent;
            return (T)control;
        }
        #endregion Help

        #region Dispose
        /// <summary>
        /// Unhooks the catalog from the method, the sketch and the presenters and disposes every
        /// hosted view with its host. Later calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (this.m_disposed)
                return;
            this.m_disposed = true;
            this.Loaded -= this.Catalog_Loaded;

            if (this.m_segment != null)
            {
                this.m_segment.ContentChanged -= this.Segment_ContentChanged;
                this.m_segment = null;
            }
            if (this.m_method != null)
            {
                this.m_method.ContentChanged -= this.Method_ContentChanged;
                this.m_method = null;
            }
            foreach (IAxisPresenter presenter in new IAxisPresenter[] { this.m_ganttPresenter, this.m_chromatogramPresenter })
            {
                if (presenter != null)
                {
                    presenter.View = null;
                    presenter.Model = null;
                }
            }
            this.m_ganttPresenter = null;
            this.m_chromatogramPresenter = null;

            EditorSketch sketch = this.Get<EditorSketch>();
            if (sketch != null)
                sketch.LayoutNeeded -= this.Sketch_LayoutNeeded;

            foreach (WindowsFormsHost host in this.m_hosts)
            {
                Control view = host.Child;
                host.Child = null;
                if (view != null)
                    view.Dispose();
                host.Dispose();
            }
            this.m_hosts.Clear();
            this.m_panel.Children.Clear();

            this.m_toolbox = null;
            this.m_editorUi = null;
            this.m_embeddingControl = null;
        }
        #endregion Dispose
    }
}
