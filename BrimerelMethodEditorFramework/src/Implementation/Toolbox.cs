// Toolbox: the framework's IToolbox, which owns the editor's services, selections and layout helpers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Brimerel.MethodEditor.Framework.Editor;
using Brimerel.MethodEditor.Framework.Editor.Helper;
using Brimerel.MethodEditor.Framework.Implementation.Nodes;
using Brimerel.MethodEditor.Framework.Implementation.Tables;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Axis;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Framework.Implementation
{
	/// <summary>
	/// The services of one editor: instrument values, the method, the selections, serialization,
	/// painting and layout of the sketch. The Editor creates it, hands it the method it created
	/// with it and, when there is a user interface, the editor UI.
	/// </summary>
	public class Toolbox : IToolbox, IDisposable
	{
		/// <summary>
		/// Carries a help request; a handler that shows help sets Handled.
		/// </summary>
		public class HelpRequestEventArgs : HandledEventArgs
		{
			internal HelpRequestEventArgs(HelpInfo info)
			{
				Info = info;
			}

			public HelpInfo Info { get; private set; }
		}

		private static readonly string[] m_upperInfinityNames = { "Infinity", "\u221E" };
		private static readonly string[] m_lowerInfinityNames = { "-Infinity", "-\u221E" };
		private const string ScanEventSingleDescription = "{2}";
		private const string ScanEventMultipleDescription = "{1} scan events";

		private IInstrumentValues m_instrumentValues;
		private bool m_uiAvailable;
		private IEditorImplementation m_editorUi;
		private IMethod m_method;
		private ScanEventDeletionObserver m_deletionObserver;
		private Dictionary<string, INode> m_knownTypes = new Dictionary<string, INode>();
		private ISerializeToolbox m_serializeToolbox;
		private ChromeleonToolbox m_chromeleon = new ChromeleonToolbox();
		private PaintToolbox m_paintToolbox;
		private InstanceData m_instanceData;
		private SignallingList<object> m_scanEventSelectionList = new SignallingList<object>();
		private SignallingList<ITimedAction> m_coreEventSelectionList = new SignallingList<ITimedAction>();
		private ISignallingList<object> m_selectionList;
		private string m_singleSelectionDescription = ScanEventSingleDescription;
		private string m_multipleSelectionDescription = ScanEventMultipleDescription;
		private IRange m_timeVisible;
		private IRange m_timeTotal;
		private bool m_disposed;

		/// <summary>
		/// uiAvailable tells whether the editor runs with a user interface; the editor UI itself
		/// is handed in later through SetEditorUi, because it is built with this toolbox.
		/// </summary>
		internal Toolbox(IInstrumentValues instrumentValues, bool uiAvailable)
		{
			m_instrumentValues = instrumentValues;
			m_uiAvailable = uiAvailable;
			m_paintToolbox = new PaintToolbox(this);
			m_instanceData = new InstanceData(instrumentValues);
			m_serializeToolbox = new SerializeToolbox(this);
		}

		#region Setup

		/// <summary>
		/// Hands the toolbox the method that the Editor created with it. From then on, nodes that
		/// leave the method also leave the selections.
		/// </summary>
		internal void SetMethod(IMethod method)
		{
			if (m_deletionObserver != null)
				m_deletionObserver.Dispose();
			m_method = method;
			m_deletionObserver = method == null ? null : new ScanEventDeletionObserver(this);
		}

		/// <summary>
		/// Hands the toolbox the editor UI; null when the editor has none.
		/// </summary>
		internal void SetEditorUi(IEditorImplementation editorUi)
		{
			m_editorUi = editorUi;
		}

		#endregion

		#region Services

		public event EventHandler SelectionListChanged;

		/// <summary>
		/// Raised before the sketch lays out the method.
		/// </summary>
		public event EventHandler BeforeLayout;

		/// <summary>
		/// Raised when the user asks for help; when no handler handles it, the instrument's help
		/// is asked.
		/// </summary>
		public event EventHandler<HelpRequestEventArgs> HelpRequest;

		public IInstrumentValues InstrumentValues
		{
			get { return m_instrumentValues; }
		}

		public bool UiAvailable
		{
			get { return m_uiAvailable; }
		}

		public bool IsDisposed
		{
			get { return m_disposed; }
		}

		public Dictionary<string, INode> KnownTypes
		{
			get { return m_knownTypes; }
		}

		public ISerializeToolbox SerializeToolbox
		{
			get { return m_serializeToolbox; }
		}

		public IChromeleonToolbox Chromeleon
		{
			get { return m_chromeleon; }
		}

		internal PaintToolbox PaintToolbox
		{
			get { return m_paintToolbox; }
		}

		IPaintToolboxForms IToolbox.PaintToolbox
		{
			get { return m_paintToolbox; }
		}

		internal InstanceData InstanceData
		{
			get { return m_instanceData; }
		}

		/// <summary>
		/// A node of the sketch is 40 by 40; every call returns a new copy, which the caller may
		/// change.
		/// </summary>
		public ISpan ItemSize
		{
			get { return new Span(40, 40); }
		}

		/// <summary>
		/// The time at which the event Gantt view locks new events, or null when no time is
		/// locked or there is no user interface.
		/// </summary>
		internal decimal? TimeLock
		{
			get { return m_editorUi == null ? (decimal?)null : GanttTimeLock(); }
		}

		/// <summary>
		/// Kept apart so that EditorUi, a WPF-bound class, is touched only when there is an editor
		/// UI.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private decimal? GanttTimeLock()
		{
			EditorUi editorUi = m_editorUi as EditorUi;
			if (editorUi == null || editorUi.GanttView == null)
				return null;
			return editorUi.GanttView.TimeLock;
		}

		public IMethod GetMethod()
		{
			return m_method;
		}

		public T FindUp<T>(INode node)
		{
			while (node != null)
			{
				if (node is T)
					return (T)node;
				IAction action = node as IAction;
				node = node.Parent ?? (action != null ? (INode)action.CompoundMaster : null);
			}
			return default(T);
		}

		#endregion

		#region Selection

		/// <summary>
		/// The nodes selected in the sketch.
		/// </summary>
		internal SignallingList<object> ScanEventSelectionList
		{
			get { return m_scanEventSelectionList; }
		}

		/// <summary>
		/// The timed actions selected in the event Gantt view.
		/// </summary>
		internal SignallingList<ITimedAction> CoreEventSelectionList
		{
			get { return m_coreEventSelectionList; }
		}

		public ISignallingList<object> SelectionList
		{
			get { return m_selectionList; }
		}

		public string SingleSelectionDescription
		{
			get { return m_singleSelectionDescription; }
		}

		public string MultipleSelectionDescription
		{
			get { return m_multipleSelectionDescription; }
		}

		/// <summary>
		/// Makes the list the selection whose properties the editor shows. SelectionListChanged is
		/// raised only when something changed.
		/// </summary>
		internal void SetSelectionList(ISignallingList<object> selectionList, string singleDescription, string multipleDescription)
		{
			if (selectionList == m_selectionList
				&& singleDescription == m_singleSelectionDescription
				&& multipleDescription == m_multipleSelectionDescription)
				return;

			m_selectionList = selectionList;
			m_singleSelectionDescription = singleDescription;
			m_multipleSelectionDescription = multipleDescription;
			if (SelectionListChanged != null)
				SelectionListChanged(this, EventArgs.Empty);
		}

		internal void UseScanEventSelectionList()
		{
			SetSelectionList(m_scanEventSelectionList, ScanEventSingleDescription, ScanEventMultipleDescription);
		}

		/// <summary>
		/// Clears the scan event selection and the selected state of its nodes.
		/// </summary>
		internal void DeselectAllScanEvents()
		{
			using (m_scanEventSelectionList.GetDelayedUpdate())
			{
				foreach (object item in m_scanEventSelectionList)
				{
					IActivityNode node = item as IActivityNode;
					if (node != null && !node.Disposed && node.State != null)
						node.State.Selected = false;
				}
				m_scanEventSelectionList.Clear();
			}
		}

		/// <summary>
		/// Tells the editor UI that the selected objects changed.
		/// </summary>
		public void SelectionUpdated(bool layoutChanged)
		{
			if (m_editorUi != null && !m_editorUi.InShutdown)
				m_editorUi.SelectionUpdated(layoutChanged);
		}

		#endregion

		#region Editor UI

		public void SetPrimaryWindowContent(ICloseRequestControl presenter, string title)
		{
			if (m_editorUi == null)
				throw new InvalidOperationException("The editor has no user interface to show the window in.");
			m_editorUi.SetPrimaryWindowContent(presenter, title);
		}

		/// <summary>
		/// Without an editor UI the toolbox keeps one pair of ranges from 0 to the longest method
		/// time, so that every time axis still shares them.
		/// </summary>
		public void GetMethodTimeCoreRanges(out IRange timeVisible, out IRange timeTotal)
		{
			if (m_editorUi != null)
			{
				m_editorUi.GetMethodTimeCoreRanges(out timeVisible, out timeTotal);
				return;
			}
			if (m_timeTotal == null)
			{
				m_timeVisible = new Range(0M, m_instrumentValues.MethodTimeMaximum);
				m_timeTotal = new Range(0M, m_instrumentValues.MethodTimeMaximum);
			}
			timeVisible = m_timeVisible;
			timeTotal = m_timeTotal;
		}

		internal void FireBeforeLayout()
		{
			if (BeforeLayout != null)
				BeforeLayout(this, EventArgs.Empty);
		}

		/// <summary>
		/// Returns true when a handler showed the help.
		/// </summary>
		internal bool FireHelpRequest(HelpInfo info)
		{
			HelpRequestEventArgs args = new HelpRequestEventArgs(info);
			if (HelpRequest != null)
				HelpRequest(this, args);
			return args.Handled;
		}

		#endregion

		#region Links

		public bool EstablishLink(IActivityNode parent, INode child, bool? compound = null)
		{
			if (parent == null || child == null || parent.Disposed || child.Disposed)
				return false;

			IAction action = child as IAction;
			ICompoundMaster master = parent as ICompoundMaster;
			bool asCompound = compound ?? (master != null && action != null && master.AcceptsInCompound(action));
			if (asCompound)
			{
				if (master == null || action == null || !master.AcceptsInCompound(action))
					return false;
				Unlink(child);
				action.CompoundMaster = master;
				// The parent's events wait until the list change is over, so that no handler lays
				// out or selects the child while the list is still changing.
				using (parent.GetDelayedUpdate())
					master.CompoundChildren.Add(action);
				return true;
			}

			IAction parentAction = parent as IAction;
			if (parentAction != null && !parentAction.Accepts(child))
				return false;
			Unlink(child);
			child.Parent = parent;
			using (parent.GetDelayedUpdate())
			{
				if (action != null && parentAction != null)
					parentAction.Children.Add(action);
				else if (child is IActivityNode)
					parent.Children.Add((IActivityNode)child);
				else
					parent.Leaves.Add(child);
			}
			return true;
		}

		public void Destroy(INode node)
		{
			if (node == null || node.Disposed)
				return;
			Unlink(node);
			node.Dispose();
		}

		/// <summary>
		/// Removes the node from the lists of its compound master and its parent and clears both
		/// links. The parent link is cleared after the node left the list, so that the segment's
		/// audit baseline clones a removed experiment while it is still in the method, with its Guid.
		/// </summary>
		private static void Unlink(INode node)
		{
			IAction action = node as IAction;
			if (action != null && action.CompoundMaster != null)
			{
				ICompoundMaster master = action.CompoundMaster;
				action.CompoundMaster = null;
				master.CompoundChildren.Remove(action);
			}

			IActivityNode parent = node.Parent;
			if (parent == null)
				return;
			IAction parentAction = parent as IAction;
			if (action != null && parentAction != null)
				parentAction.Children.Remove(action);
			else if (node is IActivityNode)
				parent.Children.Remove((IActivityNode)node);
			else
				parent.Leaves.Remove(node);
			node.Parent = null;
		}

		#endregion

		#region Factories

		public INodeVisualState CreateVisualState(IActivityNode node)
		{
			return new NodeVisualState(node);
		}

		internal IMenuItem CreateMenuItem(Image image, string header, IList<IMenuItem> items, bool hasCheckbox, bool isChecked, object tag, EventHandler itemHit)
		{
			return new MenuItemImplementation(image, header, items, hasCheckbox, isChecked, tag, itemHit);
		}

		public IDelayedUpdateAdapter CreateDelayedUpdateAdapter(object owner)
		{
			return new DelayedUpdateAdapter(owner);
		}

		public ISignallingList<T> CreateList<T>()
		{
			return new SignallingList<T>();
		}

		public IArea CreateArea()
		{
			return new Area();
		}

		public IArea CreateArea(IPosition start, IPosition end)
		{
			return new Area(start, end);
		}

		public IArea CreateArea(IPosition start, ISpan span)
		{
			return new Area(start, span);
		}

		public IRange CreateRange(IRange reference)
		{
			return new Range(reference);
		}

		public IRange CreateRange(decimal start, decimal end)
		{
			return new Range(start, end);
		}

		public IImageManager CreateImageManager()
		{
			return new ImageManager(m_instanceData);
		}

		/// <summary>
		/// A template is a segment, which holds the actions of the template.
		/// </summary>
		public ITemplate CreateTemplate()
		{
			return new Segment(this);
		}

		public INumberWithUnit CreateNumberWithUnit(decimal number, string unit)
		{
			return new NumberWithUnit(number, unit);
		}

		public IUnit CreateUnit(string name, decimal value, StringComparison nameComparer)
		{
			return new Unit(name, nameComparer, value);
		}

		public IList<IUnit> CreateUnitList(string units)
		{
			return Framework.PropertyGrids.NumericCheckAttributeBroker.ParseUnits(units);
		}

		/// <summary>
		/// The time range presenter shows start and end only; with center and width the general
		/// range presenter takes the same time units and names.
		/// </summary>
		public IUiRange CreateTimeRangePresenter(decimal minimum, decimal maximum, int displayDigits, decimal minimumDistance, bool supportCenterWidth = false,
		                                         string baseUnit = "min", string never = null, string always = null)
		{
			if (supportCenterWidth)
				return new RangePresenter(minimum, maximum, displayDigits, minimumDistance, true, TimeRangePresenter.BaseUnitToUnits(baseUnit),
				                          null, null, never, always);
			return new TimeRangePresenter(minimum, maximum, displayDigits, minimumDistance, null, baseUnit, never, always);
		}

		public IUiRange CreateRangePresenter(decimal minimum, decimal maximum, int fractionalDigits, decimal minimumDistance, bool supportCenterWidth,
		                                     IList<IUnit> units, IList<IValueReplacement> minimumReplacements, IList<IValueReplacement> maximumReplacements,
		                                     string never = null, string always = null)
		{
			return new RangePresenter(minimum, maximum, fractionalDigits, minimumDistance, supportCenterWidth, units,
			                          minimumReplacements, maximumReplacements, never, always);
		}

		public IUiNumberWithUnitDefinition CreateNumberWithUnitDefinition(string name, decimal increment, decimal minimumIncrement, int fractionalDigits,
		                                                                  decimal minimum, decimal maximum, IEnumerable<IValueReplacement> substitutes,
		                                                                  IEnumerable<IFactor> translations, string format)
		{
			return new UiNumberWithUnitDefinition(name, increment, minimumIncrement, fractionalDigits, minimum, maximum, substitutes, translations, format);
		}

		public IUiNumberWithUnit CreateNumberWithUnitPresenter(IEnumerable<IUiNumberWithUnitDefinition> unitDefinitions, IEnumerable<string> preferredUnits)
		{
			return new UiNumberWithUnitPresenter(unitDefinitions, preferredUnits);
		}

		public IAxisModel CreateAxisModel(IRange guiVisible, IRange guiAccess, IRange dataVisible, IRange dataTotal)
		{
			return new AxisModel(guiVisible, guiAccess, dataVisible, dataTotal);
		}

		public IRowData CreateRow()
		{
			return new SimpleRow();
		}

		public void GetInfinityLists(decimal maximum, string[] maximumNames, decimal minimum, string[] minimumNames, out IList<IValueReplacement> maxima, out IList<IValueReplacement> minima)
		{
			maxima = ValueReplacement.From(maximum, maximumNames, m_upperInfinityNames);
			minima = ValueReplacement.From(minimum, minimumNames, m_lowerInfinityNames);
		}

		#endregion

		#region Layout and painting

		public IArea Scale(IArea area, decimal scale)
		{
			return new Area(area.X * scale, area.Y * scale, area.Width * scale, area.Height * scale);
		}

		/// <summary>
		/// The first node starts gap inside the core bounds' upper left corner. With Left the
		/// nodes follow each other to the right and the core bounds grow in width; with topDown
		/// they follow each other downwards and the core bounds grow in height. The next node
		/// starts gap after the bounds of the one before.
		/// </summary>
		public IArea Layout<T>(IEnumerable<T> nodes, ref IArea coreBounds, ISpan gap, ISpan itemSize, Orientation orientation, Arrangement arrangement) where T : IActivityNode
		{
			IArea bounds = coreBounds.Clone();
			decimal x = coreBounds.X + gap.Width;
			decimal y = coreBounds.Y + gap.Height;
			foreach (T node in nodes)
			{
				if (node == null || node.Disposed)
					continue;
				IArea area = LayoutTree(node, new Position(x, y), gap, itemSize, orientation);
				bounds = Area.Union(bounds, area);
				if (arrangement == Arrangement.topDown)
				{
					y = area.Bottom + gap.Height;
					if (area.Bottom > coreBounds.Bottom)
						coreBounds = new Area(coreBounds.X, coreBounds.Y, coreBounds.Width, area.Bottom - coreBounds.Y);
				}
				else
				{
					x = area.Right + gap.Width;
					if (area.Right > coreBounds.Right)
						coreBounds = new Area(coreBounds.X, coreBounds.Y, area.Right - coreBounds.X, coreBounds.Height);
				}
			}
			return bounds;
		}

		/// <summary>
		/// Lays out one node and what hangs at it. Expanded compound children follow the master's
		/// core directly, to its right for Horizontal and below it for Vertical. The framework's
		/// method and segment lay out their own children; the children of other nodes follow the
		/// node and its compound the same way, one below the other for Horizontal and side by side
		/// for Vertical. Returns the bounds of the whole tree.
		/// </summary>
		private IArea LayoutTree(IActivityNode node, IPosition upperLeft, ISpan gap, ISpan itemSize, Orientation orientation)
		{
			node.Layout(upperLeft);
			IArea core = node.CoreBounds;
			IArea bounds = Area.Union(node.Bounds, core);

			ICompoundMaster master = node as ICompoundMaster;
			if (master != null && master.Expanded && master.CompoundChildren.Count > 0)
			{
				IArea compoundCore = orientation == Orientation.Horizontal
					? new Area(core.Right, core.Y, 0, 0)
					: new Area(core.X, core.Bottom, 0, 0);
				IArea area = Layout(master.CompoundChildren, ref compoundCore, new Span(0, 0),
					itemSize, orientation, orientation == Orientation.Horizontal ? Arrangement.Left : Arrangement.topDown);
				bounds = Area.Union(bounds, area);
			}

			if (!(node is Method) && !(node is Segment) && node.Children.Count > 0)
			{
				IArea childCore = orientation == Orientation.Horizontal
					? new Area(bounds.Right, core.Y, 0, 0)
					: new Area(core.X, bounds.Bottom, 0, 0);
				ISpan childGap = orientation == Orientation.Horizontal
					? new Span(itemSize.Width / 2, itemSize.Height / 4)
					: new Span(itemSize.Width / 4, itemSize.Height / 2);
				IArea area = Layout(node.Children, ref childCore, childGap, itemSize, orientation,
					orientation == Orientation.Horizontal ? Arrangement.topDown : Arrangement.Left);
				bounds = Area.Union(bounds, area);
			}
			return bounds;
		}

		/// <summary>
		/// Expanded compound children are painted over their master, the master over its
		/// children; the hit test looks in the same order.
		/// </summary>
		public IActivityNode HitTest(IActivityNode node, IPosition position)
		{
			if (node == null || position == null || node.Disposed)
				return null;

			IActivityNode hit;
			ICompoundMaster master = node as ICompoundMaster;
			if (master != null && master.Expanded)
			{
				foreach (IAction child in master.CompoundChildren)
				{
					hit = child.HitTest(position);
					if (hit != null)
						return hit;
				}
			}
			if (node.CoreBounds.Contains(position))
				return node;
			foreach (IActivityNode child in node.Children)
			{
				hit = child.HitTest(position);
				if (hit != null)
					return hit;
			}
			return null;
		}

		/// <summary>
		/// Draws the link from parent to child inside the region. A child below the parent is
		/// joined by a vertical line from the parent's lower edge; otherwise, in the Horizontal
		/// orientation, an elbow runs from the parent's right edge to the child's left edge, and
		/// in the Vertical one from the parent's lower edge to the child's upper edge.
		/// </summary>
		public void PaintStandardLink(Graphics g, IActivityNode parent, IActivityNode child, Orientation orientation, Region region, decimal scale)
		{
			if (parent == null || child == null || parent.CoreBounds.IsEmpty || child.CoreBounds.IsEmpty)
				return;

			IArea from = Scale(parent.CoreBounds, scale);
			IArea to = Scale(child.CoreBounds, scale);
			PointF[] points;
			if (to.Top >= from.Bottom && to.X + to.Width / 2 >= from.Left && to.X + to.Width / 2 <= from.Right)
			{
				float x = (float)(to.X + to.Width / 2);
				points = new PointF[] { new PointF(x, (float)from.Bottom), new PointF(x, (float)to.Top) };
			}
			else if (orientation == Orientation.Horizontal)
			{
				PointF start = new PointF((float)from.Right, (float)(from.Y + from.Height / 2));
				PointF end = new PointF((float)to.Left, (float)(to.Y + to.Height / 2));
				float middle = (start.X + end.X) / 2;
				points = new PointF[] { start, new PointF(middle, start.Y), new PointF(middle, end.Y), end };
			}
			else
			{
				PointF start = new PointF((float)(from.X + from.Width / 2), (float)from.Bottom);
				PointF end = new PointF((float)(to.X + to.Width / 2), (float)to.Top);
				float middle = (start.Y + end.Y) / 2;
				points = new PointF[] { start, new PointF(start.X, middle), new PointF(end.X, middle), end };
			}

			Region oldClip = g.Clip;
			try
			{
				if (region != null)
					g.SetClip(region, CombineMode.Intersect);
				using (Pen pen = new Pen(Color.Gray, Math.Max(1f, (float)scale * m_paintToolbox.FramePenWidth / 2)))
					g.DrawLines(pen, points);
			}
			finally
			{
				g.Clip = oldClip;
			}
		}

		#endregion

		#region IDisposable

		public void Dispose()
		{
			if (m_disposed)
				return;
			m_disposed = true;
			if (m_deletionObserver != null)
				m_deletionObserver.Dispose();
			m_deletionObserver = null;
			DeselectAllScanEvents();
			m_coreEventSelectionList.Clear();
			m_paintToolbox.Dispose();
			m_instanceData.Dispose();
			m_editorUi = null;
			m_method = null;
		}

		#endregion
	}
}
