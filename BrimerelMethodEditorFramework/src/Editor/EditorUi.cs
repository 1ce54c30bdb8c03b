using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Framework.Editor.Helper;
using Brimerel.MethodEditor.Link.Toolbox;
using System.ComponentModel;
using System.Windows.Forms.Integration;
using Brimerel.MethodEditor.Link.Data;
using Subframe = Brimerel.MethodEditor.Framework.Helper.Subframe;
using Control = System.Windows.Forms.Control;
using Point = System.Drawing.Point;
using ListView = Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Views.ListView;
using System.Windows.Controls;
using System.Windows;
using Brimerel.MethodEditor.Link.View;
using Brimerel.MethodEditor.Link.Views;
using System.Runtime.InteropServices;
using Brimerel.MethodEditor.DataProcessing.Engine;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Framework.Implementation.Tables;
using Brimerel.MethodEditor.Framework.Editor.Internal;
using System.Globalization;
using Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Views;
using Brimerel.MethodEditor.Link.Management;
using Brimerel.MethodEditor.Framework.RetractableControls;
using Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists;
using Brimerel.MethodEditor.Framework.RetractableControls.Gantt;
using Brimerel.MethodEditor.Framework.Helper;
using Brimerel.MethodEditor.Framework.PropertyGrids;

namespace Brimerel.MethodEditor.Framework.Editor {
	/// <summary>
	/// This class represents the editor's user interface.
	/// It encapsulates the Control filling the main shell.
	/// </summary>
	public partial class EditorUi : System.Windows.Forms.UserControl, IEditorImplementation, IEmbeddingControl {
		const int WM_SETFOCUS = 0x0007;
		const int WM_SHOWWINDOW = 0x0018;
		const int WM_HELP = 0x0053;
		const int WM_MOUSEWHEEL = 0x020a;

		[System.Runtime.InteropServices.DllImport("user32.dll")]
		static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndParent);
		private NativeWindow m_parent = null;
		private ISegment m_segment;
		private Link.Toolbox.ISignallingList<Object> m_selectionList;
		private Dictionary<Brimerel.MethodEditor.Link.View.ITimedSwitchView, ITimedSwitch> m_timedSwitches = new Dictionary<ITimedSwitchView, ITimedSwitch>();
		private ControlCarrier m_carrier;
		private Implementation.Toolbox m_toolbox;

		private Brimerel.MethodEditor.DataProcessing.Engine.IDataProcessorEngine m_dataProcessor;
		private Brimerel.MethodEditor.DataProcessing.Engine.IDataProcessorState m_oldest;
		private Brimerel.MethodEditor.DataProcessing.Engine.IDataProcessorState m_recent;
		bool m_firstView = true;

		Editor m_parentEditor;
		object m_lock = new object();



		public EditorUi() {
			InitializeComponent();
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			AutoSize = true;
			Dock = DockStyle.Fill;
		}

		internal EditorUi(Implementation.Toolbox toolbox, Editor editor) {
			m_toolbox = toolbox;
			m_parentEditor = editor;
			InitializeComponent();
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			AutoSize = true;
			Dock = DockStyle.Fill;
			Method.ContentChanged += new System.EventHandler(this.Method_ContentChanged);
			if (Toolbox.UiAvailable) {
				AutoRelinkActiveSegment();
				this.PropertyGridMethod.Toolbox = toolbox;
				this.PropertyGridScanEvent.Toolbox = toolbox;
				Toolbox.SelectionListChanged += new EventHandler(this.SelectionListChanged);
				m_toolbox.UseScanEventSelectionList();
				m_dataProcessor = Brimerel.MethodEditor.DataProcessing.DataProcessorEngineFactory.CreateEngine();
				m_dataProcessor.Register(new TextSummaryDataProcessor());
			}
		}

		#region Dispose

		/// <summary>
		/// This method allows to exactly define which controls, references etc. have
		/// to be deleted in which way so that the throw-away of the method editor can
		/// happen savely and without any memory leak.
		/// </summary>
		/// <param name="disposeAlsoManagedStuff">
		/// - false if the method is called from the finalizer and only unmanaged 
		///	  stuff has to be discarded
		/// - true if the method is called from the normal Dispose() call
		/// </param>
		private void Cleanup(bool disposeAlsoManagedStuff) {
			// Every step is guarded on its own so that one failure does not stop the later
			// unhooking. Managed objects are touched only when disposeAlsoManagedStuff is true.
			try {
				// Make sure that the window cannot be accessed anymore
				try {
					Hide();
				} catch { }

				// De-parent the window
				try {
					// The window is detached from its native parent before disposal, so the
					// foreign parent does not keep a child window that is being destroyed.
					IntPtr handle = this.Handle;
					if (handle != IntPtr.Zero) {
						SetParent(handle, IntPtr.Zero);
					}
				} catch { }

				// Unregister callbacks of the control carrier and close/destroy the control carrier
				if ((m_carrier != null) & disposeAlsoManagedStuff) {
					try {
						// The field is cleared before the carrier closes, so its VisibleChanged
						// handler sees null and does not refocus this control during teardown.
						ControlCarrier carrier = m_carrier;
						m_carrier = null;
						carrier.WindowContentChanged -= new EventHandler(ControlCarrierWindow_ContentChanged);
						carrier.VisibleChanged -= new EventHandler(ControlCarrierWindow_VisibleChanged);
						carrier.Hide();
						carrier.Close();
						carrier.Dispose();
					} catch { }
				}

				// Remove system event listeners
				try {
					SystemEvents.DisplaySettingsChanged -= new EventHandler(this.SystemEvents_DisplaySettingsChanged);
					SystemEvents.UserPreferenceChanged -= new UserPreferenceChangedEventHandler(this.SystemEvents_UserPreferenceChanged);
				} catch { }

				// Remove notification event for the active segment
				if (m_segment != null & disposeAlsoManagedStuff) {
					m_segment.ContentChanged -= new EventHandler(this.ActiveSegment_ContentChanged);
				}

				// Cleanup toolbox
				if (m_toolbox != null & disposeAlsoManagedStuff) {
					IMethod method = m_toolbox.GetMethod();
					if (method != null) {
						try {
							method.ContentChanged -= new EventHandler(this.Method_ContentChanged);
						} catch { }
					}

					m_toolbox.SelectionListChanged -= new EventHandler(this.SelectionListChanged);
					m_toolbox = null;
				}
				if (disposeAlsoManagedStuff) {
					// Clear the control list and all embedded controls from the control tree
					CatalogXaml catalog = ElementHostTimeTables.Child as CatalogXaml;
					RecursiveDestroyControls(this);

					// In the SL1 a catalog has to be disposed explicitly
					if (catalog != null & disposeAlsoManagedStuff) {
						catalog.Dispose();
					}

					// And now master engine
					if (m_dataProcessor != null) {
						m_dataProcessor.Dispose();
						m_dataProcessor = null;
					}
					if (m_recent != null) {
						m_recent.Finished -= this.SummaryDataProcessorFinished;
						m_recent = null;
					}
					if (m_oldest != null) {
						m_oldest.Finished -= this.SummaryDataProcessorFinished;
						m_oldest = null;
					}
					if(m_selectionList != null) {
						m_selectionList.Changed -= new SignallingListEventHandler<object>(SelectionList_Changed);
						m_selectionList = null;
					}

					PresenterToView = null;
				}
				// Clearing the lock tells pending summary completions and new refresh requests to
				// stop.
				m_lock = null;
			} catch {
			}
		}
		/// <summary>
		/// Recursively removes all Controls starting at the given c.
		/// </summary>
		/// <param name="c">
		/// The Control where the search for Controls should start that then should be removed from the Controls collection of a control.
		/// </param>
		private void RecursiveDestroyControls(Control c) {
			try {
				Control[] array = new Control[c.Controls.Count];
				c.Controls.CopyTo(array, 0);
				foreach (Control cc in array) {
					RecursiveDestroyControls((Control)cc);
					if (!(cc is SplitterPanel)) {
						try {
							cc.Parent = null;
						} catch {
						}
						try {
							cc.Dispose();
						} catch {
						}
					}
				}
				try {
					if (!(c is DecoratedSplitter) && !(c is ToolStrip)) {
						c.Controls.Clear();
					}
				} catch {
				}
			} catch {
			}
		}
		#endregion

		/// <summary>
		/// This member tells whether the current element's user interface is available.
		/// </summary>
		public bool InShutdown {
			get {
				// Once the toolbox is gone, the control counts as shutting down, even if it is not
				// disposed yet.
				return Disposing || IsDisposed || m_toolbox == null || m_toolbox.IsDisposed;
			}
		}
		/// <summary>
		/// Reparents this window under a native host handle. A zero handle is ignored.
		/// </summary>
		internal void SetParent(IntPtr parentHandle) {
			if (parentHandle != IntPtr.Zero) {
				// Our Windows.Forms-based client control might call GetNativeWindow in its Load-event which then results in an NullReferenceException.
				// To prevent any exceptions here we ignore all exceptions while wrapping the handle into NativeWindow and setting the parent.
				// This will possibly trigger all NullReferenceException (...'s) that are normally thrown later on earlier...
				try {
					m_parent = NativeWindow.FromHandle(parentHandle);
					SetParent(this.Handle, parentHandle);
				} catch {
					// Ignore all exceptions here; generally, this should never happen anyway...
				}
			}
		}
		/// <summary>
		/// Tells the parent (native) window of this class.
		/// If this is not available yet, this will return the current parent form.
		/// </summary>
		internal IWin32Window NativeParent {
			// Falls back from the native host to the parent form, and then to whichever form is
			// active.
			get {
				if (m_parent != null) {
					return m_parent;
				}
				if (ParentForm != null) {
					return ParentForm;
				}
				return Form.ActiveForm;
			}
		}


		private void ControlCarrierWindow_ContentChanged(object sender, System.EventArgs e) {
			AutoRefreshSummary();
		}
		private void ControlCarrierWindow_VisibleChanged(object sender, System.EventArgs e) {
			if (m_carrier != null && !InShutdown) {
				// Workaround: InDesign seems to capture the LostFocus of a floating editor window
				// Thus, re-focus the 'this' on the very end of the forms window time control.
				if (!m_carrier.Visible) {
					try {
						this.Focus();
					} catch {
					}
				}
			}
		}
		/// <summary>
		/// Sets the content of the primary window of this element.
		/// The element gained ownership of the Control and will automatically discard it one the element is closed.
		/// </summary>
		public void SetPrimaryWindowContent(ICloseRequestControl presenter, string title) {
			// The carrier is created on the first non-null presenter. After that, every call,
			// including one with a null presenter, is passed to the existing carrier.
			if (m_carrier == null) {
				if (presenter != null) {
					// Create a carrier control
					m_carrier = new ControlCarrier();
					m_carrier.Toolbox = m_toolbox;
					m_carrier.WindowContentChanged += new EventHandler(ControlCarrierWindow_ContentChanged);
					m_carrier.VisibleChanged += new EventHandler(ControlCarrierWindow_VisibleChanged);
					m_carrier.SetPrimaryWindowContent(presenter, title);
					m_carrier.Enabled = true;
					m_carrier.Show(this);
				}
			} else {
				m_carrier.SetPrimaryWindowContent(presenter, title);
			}
		}
		/// <summary>
		/// This function is don't supported anymore
		/// </summary>
		public IntPtr CreateVisual(System.IntPtr parent) { throw new NotSupportedException("The method editor itself doesn't support the call to CreateVisual"); }

		/// <summary>
		/// Called from the extern user after the use replaced the toolbox (in which the selectionlist lies)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void SelectionListChanged(object sender, System.EventArgs e) {
			// The handler is re-attached only when the toolbox has a different list, so a repeated
			// notification does not subscribe twice.
			if (m_selectionList == Toolbox.SelectionList) {
				return;
			}
			if (m_selectionList != null) {
				m_selectionList.Changed -= new SignallingListEventHandler<object>(SelectionList_Changed);
			}

			m_selectionList = Toolbox.SelectionList;

			if (m_selectionList != null) {
				m_selectionList.Changed += new SignallingListEventHandler<object>(SelectionList_Changed);
			}

			SelectionList_Changed();
		}
		public Dictionary<string, INode> KnownTypes {
			get {
				if (Toolbox != null) {
					return Toolbox.KnownTypes;
				} else {
					return null;
				}
			}
		}

		public ITimedSwitchView GetStandardTimedSwitchView(string name, int id) {
			foreach (ITimedSwitchView view in m_timedSwitches.Keys) {
				if (view.ClassName == name && view.Id == id) {
					return view;
				}
			}
			return null;
		}

		internal EventGanttView GanttView {
			get {
				return ((CatalogXaml)ElementHostTimeTables.Child).Get<EventGanttView>();
			}
		}

		private Dictionary<EditorElements, IFrameworkElement> PresenterToView { get; set; }
		/// <summary>
		/// Patches a new XAML view in the catalog and patches the correct references
		/// in the old specified presenters to use this view.
		/// </summary>
		/// <typeparam name="T">Specifies the XAML view that should be used</typeparam>
		/// <param name="presenterToView">Dictionary of the presenters -> old views</param>
		/// <param name="element">The presented values</param>
		private void SetView<T>(Dictionary<EditorElements, IFrameworkElement> presenterToView, EditorElements element) where T : class {
			// The cast throws if the element's placeholder does not implement
			// IElementAssignment<T>. The indexer throws if the element is missing from the
			// dictionary.
			CatalogXaml catalog = ElementHostTimeTables.Child as CatalogXaml;
			IElementAssignment<T> target = (IElementAssignment<T>)presenterToView[element];
			target.ReplaceDefaultView(catalog.Get<T>());
		}
		/// <summary>
		/// Patches a new XAML view in the catalog and patches the correct references
		/// in the old specified presenters to use this view.
		/// </summary>
		/// <param name="presenterToView">Dictionary of the presenters -> old views</param>
		/// <param name="element">The presented values</param>
		private void SetSwitchView(Dictionary<EditorElements, IFrameworkElement> presenterToView, EditorElements element, string name) {
			CatalogXaml catalog = ElementHostTimeTables.Child as CatalogXaml;
			// First throws InvalidOperationException when no switch view has this class name.
			ITimedSwitchView view = catalog.GetAll<ITimedSwitchView>().First((n) => {
				return n.ClassName == name;
			});
			if (element == EditorElements.EventSyringe) {
				// Calibration replaces also the class behind the view
				IElementAssignment<ISyringeView> wrap = (IElementAssignment<ISyringeView>)presenterToView[element];
				// Hardcoded exception: The syringe class supports a bit more because it is calibratable
				wrap.ReplaceDefaultView((ISyringeView)view);
			}
			else {
				IElementAssignment<ITimedSwitchView> wrap = (IElementAssignment<ITimedSwitchView>)presenterToView[element];
				wrap.ReplaceDefaultView(view);
			}
		}
		private void SetSwitchView(Dictionary<EditorElements, IFrameworkElement> presenterToView, EditorElements element, string name, int id) {
			CatalogXaml catalog = ElementHostTimeTables.Child as CatalogXaml;
			ITimedSwitchView view = catalog.GetAll<ITimedSwitchView>().First((n) => {
				return n.ClassName == name && n.Id == id;
			});
			IElementAssignment<ITimedSwitchView> wrap = (IElementAssignment<ITimedSwitchView>)presenterToView[element];
			wrap.ReplaceDefaultView(view);
		}
		/// <summary>
		/// Builds a fresh list view from the presenter's default row model. Only the essential
		/// columns are visible at first.
		/// </summary>
		private void SetTableView(Dictionary<EditorElements, IFrameworkElement> presenterToView, EditorElements element) {
			IFrameworkElement el = presenterToView[element];
			IElementAssignment<ITableView> target = (IElementAssignment<ITableView>)el;
			TablePresenter tp = (TablePresenter)el.Presenter;

			TableRowModel columns = tp.DefaultValues;
			ListView view = new ListView(columns);
			view.VisibleColumns = columns.Essential;
			view.Initialize(tp.GetCompleteTableInfo().Cast<IColumnInfo>().ToList());
			target.ReplaceDefaultView(view);
		}
		/// <summary>
		/// Step 1: Call this function before you setup the method editors toolbox.
		/// This step is partially contained in the constructor.
		/// </summary>
		/// <param name="presenterToView">
		/// Mapping of presenters to the dummy classes that will be replaced by real XAML views.
		/// </param>
		internal void SetupInitialize(Dictionary<EditorElements, IFrameworkElement> presenterToView) {
			PresenterToView = presenterToView;
			CatalogXaml catalog = ElementHostTimeTables.Child as CatalogXaml;
			if (catalog == null) throw new Exception("Cannot enumerate the central catalog");
			catalog.EmbeddingControl = this;
			catalog.Toolbox = m_toolbox;
			GanttView.Toolbox = m_toolbox;
			catalog.Method = Method;

			catalog.Get<GlobalButtonBar>().PresenterToView = presenterToView;

			// Do input for the templates catalog
			EditorSketch sketch = Sketch;
			sketch.Initialize(m_toolbox);
			ToolsAndTemplates l = sketch.Templates;
			l.Toolbox = m_toolbox;
			l.Initialize();

			// Prepare dictionary to allow fast views for new switches
			foreach (ITimedSwitchView view in catalog.GetAll<ITimedSwitchView>()) {
				// Every switch view starts with no switch attached. GetStandardTimedSwitchView
				// searches these keys by class name and id.
				m_timedSwitches[view] = null;
			}

			// Replace views with XAML views for all defined presenters
			SetView<ITunefilesView>(presenterToView, EditorElements.EventTunFile);
			SetSwitchView(presenterToView, EditorElements.EventSwitchCloser, "Contact Closure");
			SetSwitchView(presenterToView, EditorElements.EventSyringe, "Syringe");
			SetSwitchView(presenterToView, EditorElements.EventCustom, "Divert Valve", 0);
			SetSwitchView(presenterToView, EditorElements.EventCustomB, "Divert Valve", 1);
			SetTableView(presenterToView, EditorElements.GlobalCommands);
			SetTableView(presenterToView, EditorElements.GlobalVariables);
			SetTableView(presenterToView, EditorElements.GlobalMacroCommands);
			SetTableView(presenterToView, EditorElements.GlobalMacroVariables);

			SetTableView(presenterToView, EditorElements.EventUserLabel);
		}
		/// <summary>
		/// Link the fake views with the real views
		/// </summary>
		private void LinkViews() {
			// Each presenter takes the replaced view, or the placeholder's default view when none
			// was set. The element key selects the view interface to cast to.
			foreach (KeyValuePair<EditorElements, IFrameworkElement> pair in PresenterToView) {
				if (pair.Value != null) {
					INode presenter = pair.Value.Presenter;
					if (presenter != null) {
						switch (pair.Key) {
							case EditorElements.EventTunFile:
								((ITimedSwitchTunefiles)presenter).View = (ITunefilesView)(pair.Value.View ?? pair.Value.GetDefaultView());
								break;
							case EditorElements.EventSyringe:
								((ITimedSwitchSyringe)presenter).View = (ISyringeView)(pair.Value.View ?? pair.Value.GetDefaultView());
								break;
							case EditorElements.EventSwitchCloser:
							case EditorElements.EventCustom:
							case EditorElements.EventCustomB:
								((ITimedSwitch)presenter).View = (ITimedSwitchView)(pair.Value.View ?? pair.Value.GetDefaultView());
								break;
							default:
								((ITable)presenter).View = (ITableView)(pair.Value.View ?? pair.Value.GetDefaultView());
								break;
						}
					}
				}
			}

			// Initialize the editor sketch
			CatalogXaml catalog = ElementHostTimeTables.Child as CatalogXaml;
			if (catalog != null) {
				catalog.SetupCompleted();
			}
		}
		/// <summary>
		/// Step 2: This function is called when the whole setup is complete.
		/// Step 1 of this is done in the MethodEditor's constructor.
		/// </summary>
		internal void SetupFinished(List<INodeInfo> templates, List<INodeInfo> tools) {
			// Adds the templates and initializes the template controls
			{
				var t = Sketch.Templates;
				if (t != null) {
					foreach (INodeInfo node in templates) {
						t.AddTemplate(new Implementation.NodeInfo(node));
					}
					foreach (INodeInfo node in tools) {
						t.AddTool(new Implementation.NodeInfo(node));
					}
					t.LoadNodes();
					t.AutoSetToolsVisibility();
				}
			}
			LinkViews();
			// Bit 1 of Visible keeps the Summary tab. Without bits 2 and 4, the property side
			// panel is collapsed.
			if ((((int)Toolbox.InstrumentValues.Visible) & 1) == 0) {
				TabControlMain.Controls.Remove(TabPageSummary);
			}
			SplitContainerMain.Panel2Collapsed = (((int)Toolbox.InstrumentValues.Visible) & 6) == 0;
			PropertyContainer pc = new PropertyContainer(this, new Action(DelayedMethodUpdated), Toolbox, Method.Children[0].PropertyContent);
			PropertyGridMethod.SelectedObjects = new object[] { (object)pc };
			m_toolbox.FireBeforeLayout();
		}
		protected override void OnCreateControl() {
			CatalogXamlMain.EditorUi = this;

			base.OnCreateControl();
			SystemEvents.DisplaySettingsChanged += new EventHandler(this.SystemEvents_DisplaySettingsChanged);
			SystemEvents.UserPreferenceChanged += new UserPreferenceChangedEventHandler(this.SystemEvents_UserPreferenceChanged);
			TabControlMain.SelectedTab = this.TabPageExperiment;
			string fname = "Consolas";
			// The font is applied only if the system actually resolved the requested family.
			// Otherwise the designer's font stays.
			Font font = new Font(fname, RichTextBoxSummary.Font.Size);
			if (font != null && font.FontFamily.Name.Equals(fname, StringComparison.InvariantCultureIgnoreCase)) {
				RichTextBoxSummary.Font = font;
			}
		}
		protected override void OnVisibleChanged(EventArgs e) {
			// The sketch is made visible only on the first show while a UI is available. Any
			// failure there is ignored.
			if (m_firstView && Toolbox.UiAvailable) {
				m_firstView = false;
				try {
					CatalogXamlMain.Get<EditorSketch>().MakeVisible();
				} catch {
				}
			}
			base.OnVisibleChanged(e);
		}

		
		internal INode GetNode(EditorElements element) {
			IFrameworkElement fe;
			if (PresenterToView.TryGetValue(element, out fe)) {
				return fe.Presenter;
			} else if (element == EditorElements.Method) {
				if (Toolbox == null) {
					return null;
				} else {
					return Toolbox.GetMethod();
				}
			} else {
				return null;
			}
		}
		/// <summary>
		/// UI update necessity.
		/// </summary>
		private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e) {
			Invalidate(true);
		}
		/// <summary>
		/// UI update necessity.
		/// </summary>
		private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e) {
			if (e.Category == UserPreferenceCategory.Locale) {
				// After a locale change, cached culture data is cleared so that numbers and dates
				// are formatted for the new locale.
				CultureInfo.CurrentCulture.ClearCachedData();
			}
			Invalidate(true);
		}

		/// <summary>
		///  Reaction: Refresh the property grid
		/// </summary>
		private void ActiveSegment_ContentChanged(object sender, EventArgs e) {
			if (!InShutdown) {
				PropertyGridScanEvent.Refresh();
			}
		}
		/// <summary>
		///  Discovers the currently used segment
		/// </summary>
		private ISegment ActiveSegment() {
			// The active segment is the method's first child that is a segment. It is null while
			// the method is disposed or shutdown is in progress.
			if (Method != null && !Method.Disposed && !InShutdown) {
				return Method.Children.FirstOrDefault(n => {
					return n is ISegment;
				}) as ISegment;
			}
			return null;
		}
		/// <summary>
		///  Gets called automatically when the method content changes.
		///  The method will ensure that the link between the active segment (installed on ContentChanged)
		///  is always up to date.
		/// </summary>
		private void AutoRelinkActiveSegment() {
			ISegment active = ActiveSegment();
			{
				// The ContentChanged handler moves from the old segment to the new one, so at most
				// one segment is ever hooked.
				if (active != m_segment) {
					if (m_segment != null) {
						m_segment.ContentChanged -= new System.EventHandler(ActiveSegment_ContentChanged);
					}
					m_segment = active;
					if (m_segment != null) {
						m_segment.ContentChanged += new System.EventHandler(ActiveSegment_ContentChanged);
					}
				}
			}
		}

		/// <summary>
		/// Updates the property management when the current method changes
		/// </summary>
		private void Method_ContentChanged(object sender, System.EventArgs e) {
			// SelectedObjects is set to null and then restored so the grid rebuilds its property
			// list, which plain Refresh would not do when the layout changes.
			object[] reload = PropertyGridMethod.SelectedObjects;
			PropertyGridMethod.SelectedObjects = null;
			PropertyGridMethod.SelectedObjects = reload;
			SelectionList_Changed();
			AutoRelinkActiveSegment();
		}

		/// <summary>
		/// Informs about the current toolbox being used for the editor
		/// </summary>
		internal IToolbox Toolbox {
			get {
				return m_toolbox;
			}
		}

		/// <summary>
		/// Provides convenient access to the editor sketch
		/// </summary>
		private EditorSketch Sketch {
			get {
				return CatalogXamlMain.Get<EditorSketch>();
			}
		}

		public Span SketchSize {
			get {
				return Sketch.SketchSize;
			}
		}
		public Area SketchDisplayRectangle {
			get {
				return Sketch.SketchDisplayRectangle;
			}
		}

		#region property updates
		/// <summary>
		/// The refresh runs three times: now, after one delayed pass and after a second one. Each
		/// step schedules the next, so values that settle late are still picked up.
		/// </summary>
		private void DelayedMethodUpdated() {
			MethodUpdated(true);
			PropertyGridMethod.DelayRefresh(true, DelayedMethodUpdatedSecondPass);
		}
		private void DelayedMethodUpdatedSecondPass(bool dummy) {
			MethodUpdated(true);
			PropertyGridMethod.DelayRefresh(true, MethodUpdated);
		}
		private void DelayedSelectionUpdated() {
			SelectionList_Changed();
			PropertyGridScanEvent.DelayRefresh(true, DelayedSelectionUpdatedSecondPass);
		}
		private void DelayedSelectionUpdatedSecondPass(bool dummy) {
			SelectionList_Changed();
			PropertyGridScanEvent.DelayRefresh(true, SelectionUpdated);
		}
		/// <summary>
		/// Tells the Editor UI that the events events have to be updated.
		/// </summary>
		public void SelectionUpdated(bool layoutChanged) {
			// A refresh during a multi-object edit would disturb the edit, so it is deferred
			// through DelayRefresh and retried later.
			if (PropertyGridScanEvent.InMultiEdit) {
				PropertyGridScanEvent.DelayRefresh(layoutChanged, SelectionUpdated);
				return;
			}
			if (layoutChanged) {
				SelectionList_Changed();
			} else {
				PropertyGridScanEvent.Refresh();
			}
		}
		/// <summary>
		/// Tells the Editor UI that the method's settings have to be updated.
		/// </summary>
		public void MethodUpdated(bool layoutChanged) {
			if (PropertyGridMethod.InMultiEdit) {
				PropertyGridMethod.DelayRefresh(layoutChanged, MethodUpdated);
				return;
			}
			if (layoutChanged) {
				Method_ContentChanged(Method, System.EventArgs.Empty);
			} else {
				PropertyGridMethod.Refresh();
			}
		}
		#endregion

		#region selection & property grid related methods
		/// <summary>
		/// Gets called by the implementation methods when the selection list changes.
		/// </summary>
		private void SelectionList_Changed() {
			// The property panes are rebuilt only while this control is visible.
			if (WithoutUi) return;
			EditorElements savedElements = m_toolbox.InstrumentValues.Visible;

			// The Visible flags of the instrument values choose the panes: bit 2 shows the method
			// pane and bit 4 shows the selection pane. The Summary tab uses bit 1 in
			// SetupFinished. For example, Visible = 6 shows both panes, and Visible = 2 shows only
			// the method grid.
			SplitContainerPropertiesMain.Panel1Collapsed = ((((int)Toolbox.InstrumentValues.Visible) & 2) == 0);
			SplitContainerPropertiesMain.Panel2Collapsed = ((((int)Toolbox.InstrumentValues.Visible) & 4) == 0);

			// With no selection, or with the selection pane disabled, the event grid is emptied.
			// The whole splitter stays visible only if the method pane can be shown.
			if (m_selectionList == null || m_selectionList.Count == 0 || (((int)savedElements & 4) == 0)) {
				SplitContainerPropertiesMain.Visible = (Method != null) && ((((int)savedElements) & 2) != 0);
				SplitContainerPropertiesMain.Panel2Collapsed = true;
				PropertyGridScanEvent.SelectedObjects = new object[0];
			} else {
				SplitContainerPropertiesMain.Visible = true;
				SplitContainerPropertiesMain.Panel1Collapsed = (Method == null || ((((int)savedElements) & 2) == 0));
				SplitContainerPropertiesMain.Panel2Collapsed = false;

				object fo = m_selectionList[0];
				INode fn = fo as INode;
				// The format receives {0} = the first item's text, {1} = the count and {2} = the
				// first node's public name, or "" when it is not a node.
				string selection = string.Format(
					m_selectionList.Count == 1 ? Toolbox.SingleSelectionDescription : Toolbox.MultipleSelectionDescription,
					fo.ToString(),
					m_selectionList.Count,
					fn == null ? "" : fn.PublicName);
				SubframePropertyScanEvent.Text = "Properties of " + selection;

				List<object> pages = new List<object>(m_selectionList.Count);
				foreach (object so in m_selectionList) {
					fn = so as INode;
					Brimerel.MethodEditor.Link.PropertyGrids.IPropertyLinkHelper propertyHelper = so as Brimerel.MethodEditor.Link.PropertyGrids.IPropertyLinkHelper;
					object page = null;
					// Disposed nodes are skipped rather than shown. Helpers supply their own
					// property content, and any other object is shown directly. Each page is
					// wrapped so that edits trigger a delayed selection refresh.
					if (fn != null) {
						if (!fn.Disposed) {
							page = fn.PropertyContent;
						}
					} else if (propertyHelper != null) {
						page = propertyHelper.PropertyContent;
					} else {
						page = so;
					}
					if (page != null) {
						PropertyContainer pc = new PropertyContainer(this, new Action(DelayedSelectionUpdated), Toolbox, page);
						pages.Add(pc);
					}
				}
				PropertyGridScanEvent.SelectedObjects = pages.ToArray();
			}
		}
		/// <summary>
		/// Helper to allow a correct unregister process
		/// </summary>
		private void SelectionList_Changed(object sender, ISignallingListEventArgs<object> e) {
			SelectionList_Changed();
		}

		public IMethod Method {
			get {
				IToolbox tb = Toolbox;
				if (tb != null) {
					return tb.GetMethod();
				}
				return null;
			}
		}

		public void GetMethodTimeCoreRanges(out IRange timeVisible, out IRange timeTotal) {
			CatalogXamlMain.GetMethodTimeCoreRanges(out timeVisible, out timeTotal);
		}
		internal bool WithoutUi {
			get {
				return !Visible;
			}
		}
		#endregion
		#region summary implementation (private)

		/// <summary>
		/// This placeholder RTF is shown as the tab is being selected and on a content refresh,
		/// until the background summary replaces it.
		/// </summary>
		private void SetInitialSummary() {
			string s = "{\\rtf1\\ansi\\ansicpg1252\\deflang1033{\\colortbl ;\\red165\\green165\\blue165;}\\viewkind4\\uc1\\pard\\sl276\\slmult1\\qc\\cf1\\lang9\\i\\fs28\\par\\par Preparing view...\\par}";
			RichTextBoxSummary.Rtf = s;
		}
		/// <summary>
		/// An error shows its message and inner message as plain text. Otherwise the processor's
		/// output is loaded as RTF.
		/// </summary>
		private void ApplySummary(IDataProcessorState state) {
			if (state.ErrorResult != null) {
				string error = state.ErrorResult.Message;
				if (state.ErrorResult.InnerException != null) {
					error = error + "\n" + state.ErrorResult.InnerException.Message;
				}
				RichTextBoxSummary.Text = "Error preparing the output:\n\n" + error;
			} else {
				RichTextBoxSummary.Rtf = state.Output.ToString();
			}
		}
		private void SummaryDataProcessorFinished(object sender, EventArgs e) {
			IDataProcessorState state = sender as IDataProcessorState;
			if (state == null) {
				return;
			}
			state.Finished -= this.SummaryDataProcessorFinished;
			{
				// m_lock is copied first because Cleanup may set the field to null at the same
				// time. Locking on the copy avoids a NullReferenceException.
				object tlock = m_lock;
				if (this.Disposing || this.InShutdown || tlock == null) {
					return;
				}
				// Both the background completion and RefreshSummary change m_oldest and m_recent,
				// so they share m_lock. A null m_lock means Cleanup has already run.
				lock (tlock) {
					// At most two summary jobs are tracked. When the oldest finishes, the recent
					// one moves up to oldest. When the recent one finishes, any older job is
					// dropped because its output is stale. A state that matches neither has been
					// superseded and is ignored.
					if (state == m_oldest) {
						m_oldest = m_recent;
						m_recent = null;
					} else if (state == m_recent) {
						if (m_oldest != null) {
							m_oldest.Finished -= SummaryDataProcessorFinished;
							m_oldest = null;
						}
						m_recent.Finished -= SummaryDataProcessorFinished;
						m_recent = null;
					} else {
						return;
					}

					// The output is applied only when the event comes from a worker thread. A
					// completion raised on the UI thread leaves the text unchanged.
					if (RichTextBoxSummary.InvokeRequired) {
						RichTextBoxSummary.BeginInvoke(new Action<IDataProcessorState>((arg) => {
							ApplySummary(arg);
						}), state);
					}
				}
			}
		}
		/// <summary>
		/// Queues a background text summary of the method. The first pending job stays in m_oldest.
		/// Any further request replaces m_recent and unhooks the one it replaces, so the summary
		/// always reflects either the oldest job or the latest one.
		/// </summary>
		private void RefreshSummary() {
			object tlock = m_lock;
			if (this.Disposing || this.InShutdown || tlock == null) {
				return;
			}
			TextSummaryDataProcessorInput input = new TextSummaryDataProcessorInput();
			input.Method = Method;
			// The summary is laid out 80 characters wide, in the box's current font.
			input.LineLength = 80;
			input.Font = RichTextBoxSummary.Font;

			lock (tlock) {
				IDataProcessorState state = m_dataProcessor.Queue(m_dataProcessor[TextSummaryDataProcessor.InputDataModel, TextSummaryDataProcessor.OutputDataModel], input);
				if (m_oldest == null) {
					m_oldest = state;
				} else {
					if (m_recent != null) {
						m_recent.Finished -= SummaryDataProcessorFinished;
					}
					m_recent = state;
				}
				state.Finished += this.SummaryDataProcessorFinished;
			}
		}
		#endregion

		#region summary implementation (internal)
		internal void AutoRefreshSummary() {
			if (TabControlMain.SelectedTab == TabPageSummary) {
				RefreshSummary();
			}
		}
		internal void RefreshContentView() {
			SetInitialSummary();
			AutoRefreshSummary();
			PropertyGridMethod.Refresh();
			PropertyGridScanEvent.Refresh();
		}
		private void TabControlMain_Selected(object sender, System.Windows.Forms.TabControlEventArgs e) {
			if (!InShutdown) {
				AutoRefreshSummary();
			}
		}
		private void TabControlMain_Selecting(object sender, System.Windows.Forms.TabControlCancelEventArgs e) {
			if (!InShutdown) {
				SetInitialSummary();
			}
		}
		#endregion

		#region mouse wheel
		protected override void OnMouseWheel(MouseEventArgs e) {
			base.OnMouseWheel(e);
			HandledMouseEventArgs e2 = e as HandledMouseEventArgs;
			if (e2 != null) {
				e2.Handled = true;
			}
			Point location = this.PointToScreen(e.Location);
			// The wheel is passed to the sketch only when the cursor is over it, with the position
			// translated into the sketch's client coordinates. The event is always marked handled.
			if (Sketch.RectangleToScreen(Sketch.Bounds).Contains(location)) {
				Point sketchPoint = this.PointToScreen(e.Location);
				sketchPoint = Sketch.PointToClient(sketchPoint);
				Sketch.HandleMouseWheel(new MouseEventArgs(e.Button, e.Clicks, sketchPoint.X, sketchPoint.Y, e.Delta));
			}
		}
		/// <summary>
		/// Hit-tests a WPF subtree at a screen point and, at the first WindowsFormsHost it meets,
		/// goes back into Windows Forms through InnerChildControl. Returns null when there is no
		/// parent or no host at that point.
		/// </summary>
		private Control InnerChildUiElement(UIElement parent, Point global) {
			if (parent == null) {
				return null;
			}
			List<DependencyObject> hits = new List<DependencyObject>();

			// Every candidate offered to the filter is collected and Continue is returned, so the
			// walk covers the whole subtree under the point. The result callback only keeps the
			// test going.
			System.Windows.Media.VisualTreeHelper.HitTest(parent, candidate => {
				hits.Add(candidate);
				return System.Windows.Media.HitTestFilterBehavior.Continue;
			}, result => {
				return System.Windows.Media.HitTestResultBehavior.Continue;
			}, new System.Windows.Media.PointHitTestParameters(parent.PointFromScreen(new System.Windows.Point(global.X, global.Y))));
			foreach (DependencyObject o in hits) {
				System.Windows.Forms.Integration.WindowsFormsHost host = o as System.Windows.Forms.Integration.WindowsFormsHost;
				if (host != null) {
					return InnerChildControl(host.Child, global);
				}
			}
			return null;
		}
		/// <summary>
		/// Returns the deepest visible Windows Forms control whose bounds contain the screen point,
		/// going through ElementHost children into WPF and back. Returns null when nothing matches,
		/// so callers can fall back to the enclosing control with ??.
		/// </summary>
		private Control InnerChildControl(Control parent, Point global) {
			if (parent == null) {
				return null;
			}
			// Child Bounds are in the parent's client coordinates, so the screen point is
			// converted once per level.
			Point local = parent.PointToClient(global);
			foreach (Control c in parent.Controls) {
				if (c.Visible) {
					if (c.Bounds.Contains(local)) {
						ElementHost eh = c as ElementHost;
						if (eh == null) {
							return InnerChildControl(c, global) ?? c;
						} else {
							return InnerChildUiElement(eh.Child, global) ?? c;
						}
					}
				}
			}
			return null;
		}
		protected override void WndProc(ref System.Windows.Forms.Message m) {
			switch (m.Msg) {
				// Context help arrives as a HELPINFO structure pointed to by LParam. Any failure
				// while reading it or firing help is swallowed, and the message is always treated
				// as handled.
				case WM_HELP:
					IntPtr lparam = m.LParam;
					try {
						HelpInfo ph = (HelpInfo)Marshal.PtrToStructure(lparam, typeof(HelpInfo));
						IntPtr handle = this.Handle;
						EditorElements helpElements = 0;
						INode hovered = null;

						// Only a control context is narrowed to a specific element and node. Any
						// other context fires help with the whole control's handle and no
						// elements.
						if (ph.ContextType == HelpInfo.Context.Control) {
							FindHelpTarget(ph.MousePos, ph.ItemHandle, ref handle, ref helpElements, ref hovered);
						}
						Hlp.Fire(m_toolbox, ph, handle, helpElements, hovered);
					} catch (Exception) {
					}
					return;

				case WM_MOUSEWHEEL: {
						IntPtr param = m.LParam;
						Int64 tiLParamInt = (Int64)param;
						// WM_MOUSEWHEEL packs the cursor's screen position into LParam: the low
						// word is X and the high word is Y. Each word is cast to Int16 so that
						// coordinates on monitors left of or above the primary one stay negative.
						// For example, a low word of 0xFFF6 becomes X = -10, not 65526.
						Int32 x = (Int16)(tiLParamInt & 0xffff);

						Int32 y = (Int16)((tiLParamInt >> 16) & 0xffff);
						Point p = new Point(x, y);


						// The wheel goes to the innermost control under the cursor, not to the
						// focused one. From there the loop walks up the parents to the first
						// IWheelUser, stopping at this control. If none is found, the message
						// falls through to base.WndProc.
						Control control = InnerChildControl(this, p);
						while (control != null && control != this) {
							IWheelUser wheelUser = control as IWheelUser;
							if (wheelUser != null) {
								wheelUser.RaiseWheelEvent(m);
								// A handled wheel message returns here with Result zero, so
								// base.WndProc never sees it and the message is not processed a
								// second time.
								m.Result = IntPtr.Zero;
								return;
							}
							control = control.Parent;
						}
					}
					break;

				// Once shutdown has begun, focus and show messages are dropped so that no handler
				// reaches controls that are already disposed.
				case WM_SETFOCUS:
				case WM_SHOWWINDOW:
					if (InShutdown) {
						return;
					}
					break;
			}

			base.WndProc(ref m);
		}
		private bool FocusIn(Control c) {
			if (c.Focused) {
				return true;
			}
			foreach (Control scc in c.Controls) {
				if (FocusIn(scc)) {
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Help for the method points at the method itself. For events, it resolves the first
		/// selected object to a node, unwrapping a PropertyContainer or a parent node. An empty
		/// selection leaves hovered unchanged.
		/// </summary>
		private void FillTarget(PropertyGridMe grid, EditorElements target, ref EditorElements elements, ref INode hovered) {
			elements = target;
			if (target == EditorElements.Method) {
				hovered = Method;
				return;
			}

			object[] selectionArray = PropertyGridScanEvent.SelectedObjects;
			if (selectionArray == null || selectionArray.Length == 0) {
				return;
			}
			object o = selectionArray[0];

			if (o is INode) {
				hovered = o as INode;
			} else if (o is Link.PropertyGrids.IParentNode) {
				hovered = ((Link.PropertyGrids.IParentNode)o).Node as INode;
			} else if (o is PropertyContainer) {
				o = ((PropertyContainer)o).Container;
				if (o is INode) {
					hovered = o as INode;
				} else if (o is Link.PropertyGrids.IParentNode) {
					hovered = ((Link.PropertyGrids.IParentNode)o).Node as INode;
				}
			}
		}
		private void FindHelpTarget(Point mousePos, IntPtr itemHandle, ref IntPtr handle, ref EditorElements elements, ref INode hovered) {
			// On the Summary tab there is only one help target, so focus on the tab, the tab
			// control or the text box is enough.
			if (TabControlMain.SelectedTab == TabPageSummary) {
				// We just have one sole element here; otherwise we would need to dig deeper into the XAML's VisualTreeHelper stuff...

				if (TabPageSummary.Focused || TabControlMain.Focused || RichTextBoxSummary.Focused) {
					elements = EditorElements.Summary;
					return;
				}
			}
			Control fromHandle = Control.FromHandle(itemHandle);
			if (fromHandle == null) {
				fromHandle = Control.FromChildHandle(itemHandle);
			}
			Form parentForm = null;
			if (fromHandle != null) {
				parentForm = fromHandle.FindForm();
			}

			// Property grid drop-downs live in their own forms, so these forms are matched to the
			// grid that owns them.
			if (parentForm != null) {
				if (parentForm == PropertyGridMethod.DropDownHolder) {
					FillTarget(PropertyGridMethod, EditorElements.Method, ref elements, ref hovered);
					return;
				}
				if (parentForm == PropertyGridScanEvent.DropDownHolder) {
					FillTarget(PropertyGridScanEvent, EditorElements.Events, ref elements, ref hovered);
					return;
				}
			}

			// We cannot use FromHandle because the user may click into a combobox of a property grid cell
			if (FocusIn(SubframeProperties)) {
				elements = EditorElements.Method | EditorElements.Events;
				if (FocusIn(SubframePropertyMethod)) {
					FillTarget(PropertyGridMethod, EditorElements.Method, ref elements, ref hovered);
				} else if (FocusIn(PropertyGridScanEvent)) {
					FillTarget(PropertyGridScanEvent, EditorElements.Events, ref elements, ref hovered);
				}
			} else {
				CatalogXamlMain.FindHelpTarget(mousePos, itemHandle, ref handle, ref elements, ref hovered);
			}
		}
		#endregion
		public void PerformFullLayout() {
			PerformLayout();
		}
		public void PerformXamlLayout(System.Windows.Controls.UserControl userControl) {
			// Only the hosted catalog may request layout. Other controls are ignored during
			// shutdown and rejected otherwise.
			if (!object.ReferenceEquals(userControl, ElementHostTimeTables.Child)) {
				if (InShutdown) {
					return;
				}
				throw new ArgumentException("Unknown XAML control");
			}

			// Pinning Height to ActualHeight and then resetting it to NaN forces the WPF control
			// to measure again and size to its content.
			userControl.Height = userControl.ActualHeight;
			userControl.Height = Double.NaN;
		}

		public Control OuterEmbedder { get { return SplitContainerMain.Panel1; } }
		public ElementHost InnerEmbedder { get { return ElementHostTimeTables; } }

		private void SplitContainerMainPanel1_SizeChanged(object sender, EventArgs e) {
			if(CatalogXamlMain != null) {
				CatalogXamlMain.OuterElementResized();
			}
		}

		private void PropertyGridScanEvent_HelpRequested(object sender, HelpEventArgs hlpevent) {
			EditorElements elements = 0;
			INode hovered = null;
			FillTarget(PropertyGridScanEvent, EditorElements.Events, ref elements, ref hovered);
			Hlp.Fire(m_toolbox, Handle, elements, hovered);
			hlpevent.Handled = true;
		}
		private void PropertyGridMethod_HelpRequested(object sender, HelpEventArgs hlpevent) {
			EditorElements elements = 0;
			INode hovered = null;
			FillTarget(PropertyGridMethod, EditorElements.Method, ref elements, ref hovered);
			Hlp.Fire(m_toolbox, Handle, elements, hovered);
		}
		private void TabPageSummary_HelpRequested(object sender, HelpEventArgs hlpevent) {
			Hlp.Fire(m_toolbox, Handle, EditorElements.Summary, null);
			hlpevent.Handled = true;
		}

	}
}
