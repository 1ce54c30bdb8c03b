/*
 * Holds the root node of an editor tree: it has no parent and owns two lists, children that are
 * actions (segments) and leaves that are other nodes such as timed switches and tables. Named
 * events (ContentChanged, RefreshNeeded, LayoutNeeded) are routed through a DelayedUpdateAdapter,
 * and CopyTo and New run inside its delayed-update scope. CopyTo copies content into another
 * method, reusing target nodes that match by internal name and id before cloning the rest. Layout,
 * Summarize, Serialize and Deserialize each walk the children first and then the leaves, passing
 * the work to the toolbox and to each node. The start delay is compared with a backup to report
 * and detect edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Brimerel.MethodEditor.Framework.Helper;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Framework.Implementation.Nodes
{
	/// <summary>
	/// Root node: Parent is always null, linking is refused, and disposing it disposes every child
	/// and leaf it owns.
	/// </summary>
	public class Method : IMethod, IAction, IActivityNode, INode, IDisposable, ICloneable, ISerialization, IDelayedUpdate, IPaintForms, IQuickModificationDetection
	{
		/// <summary>
		/// Returned by PropertyContent so that only the owning method's StartDelay is shown for
		/// editing; each read and write goes straight to the parent.
		/// </summary>
		[DefaultProperty("Duration")]
		public class MethodView : IParentNode
		{
			private Method m_parent;

			/// <summary>
			/// Created once by the Method constructor and cleared again by Dispose.
			/// </summary>
			internal MethodView(Method parent)
			{
				m_parent = parent;
			}

			/// <summary>
			/// Returns the owning Method; Browsable(false) keeps it out of property grids.
			/// </summary>
			[Browsable(false)]
			// hide this attribute (from the instrumentation) since the parent node has to be hidden
			public object Node
			{
				get
				{
					return m_parent;
				}
			}

			/// <summary>
			/// Writes go through Method.StartDelay, so a real change still fires ContentChanged.
			/// </summary>
			[Browsable(false)]
			public decimal StartDelay
			{
				get
				{
					return m_parent.StartDelay;
				}

				set
				{
					m_parent.StartDelay = value;
				}
			}
		}

		/// <summary>
		/// An int rather than a bool so that Interlocked.Exchange can set it atomically; any
		/// nonzero value means disposed.
		/// </summary>
		private int m_disposed;
		/// <summary>
		/// Null whenever the user name equals PublicName or is empty; UserName then falls back to
		/// PublicName.
		/// </summary>
		private string m_name;
		private INodeVisualState m_state;
		private MethodView m_view;
		private object m_tag;
		/// <summary>
		/// Holds event registrations by name and hands out delayed-update scopes; Dispose sets it
		/// to null.
		/// </summary>
		private DelayedUpdateAdapter m_events;
		/// <summary>
		/// Nodes that are not actions, such as timed switches and tables (see Accepts(INode)).
		/// </summary>
		private SignallingList<INode> m_leaves = new SignallingList<INode>();
		/// <summary>
		/// Overall area, including children; Layout replaces it.
		/// </summary>
		private IArea m_bounds = new Area();
		/// <summary>
		/// The method's own area; Layout replaces it and the toolbox may change it through ref.
		/// </summary>
		private IArea m_coreBounds = new Area();
		private Guid m_guid = Guid.NewGuid();

		#region Construction / destruction

		/// <summary>
		/// m_toolbox must be assigned before Toolbox.CreateVisualState runs, because the Toolbox
		/// property only reads that field. Subscribing to Children_Changed keeps the LayoutNeeded
		/// handlers in step with every child added later.
		/// </summary>
		public Method(IToolbox toolbox)
		{
			m_events		= new DelayedUpdateAdapter(this);
			m_toolbox		= toolbox;
			m_view			= new MethodView(this);
			m_state			= Toolbox.CreateVisualState(this);
			m_children.Changed	+= Children_Changed;
		}

		#region Dispose pattern

		/// <summary>
		/// Disposes the instance
		/// </summary>
		public virtual void Dispose()
		{
			// Exchange returns the previous value, so only the first call sees 0 and does the
			// cleanup; later or concurrent calls do nothing.
			if (Interlocked.Exchange(ref m_disposed, 1) == 0)
			{	// following code is executed once only 

				// remove the leaves

				if (m_leaves != null)
				{
					// The nodes are disposed from a snapshot taken after the list is cleared and
					// nulled, so the loop never enumerates m_leaves itself.
					List<INode> temp = new List<INode>(m_leaves);
					m_leaves.Clear();
					m_leaves = null;

					foreach (INode node in temp)
					{
						node.Dispose();
					}
				}

				// remove the children

				if (m_children != null)
				{
					// Unsubscribing before Clear means the Clear below does not reach
					// Children_Changed, so no layout request is fired during teardown.
					m_children.Changed	-= Children_Changed;
					List<IAction> temp	= new List<IAction>(m_children);
					m_children.Clear();
					m_children = null;

					foreach (IAction node in temp)
					{
						node.Dispose();
					}
				}

				// clean other fields

				m_name			= null;
				// After these fields are null, Register skips new handlers because Disposed is
				// already true.
				m_state			= null;
				m_tag			= null;
				m_view			= null;

				m_events		= null;
				m_toolbox		= null;
			}
		}

		/// <summary>
		/// Gets a value indicating if this instance has been disposed
		/// </summary>		
		public bool Disposed { get { return m_disposed != 0; } }

		#endregion

		#region Clone

		/// <summary>
		/// Both explicit CreateNewInstance implementations forward to the typed overload.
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
		/// Returns an empty Method that shares this toolbox; content is copied in afterwards by
		/// CopyTo.
		/// </summary>
		public Method CreateNewInstance()
		{
			return new Method(Toolbox);
		}

		/// <summary>
		/// The cast throws InvalidCastException when the target is not a Method.
		/// </summary>
		void INode.CopyTo(INode target)
		{
			CopyTo((Method)target);
		}
		void IActivityNode.CopyTo(IActivityNode target)
		{
			CopyTo((Method)target);
		}

		/// <summary>
		/// Merges this method into an existing target instead of replacing its nodes, so references
		/// held elsewhere to target nodes stay valid. All of it runs inside the target's
		/// delayed-update scope.
		/// </summary>
		protected virtual void CopyTo(Method target)
		{
			using (target.GetDelayedUpdate())
			{
				target.m_name		= m_name;
				target.m_coreBounds = m_coreBounds.Clone();
				target.m_bounds		= m_bounds.Clone();

				target.StartDelay = StartDelay;
				// Copies the visual state value; the target keeps its own state object.
				target.State.State		= State.State;

				// make a copy of the leaves and put them into the destination
				// try to find equals first to keep mapping in tables with table rows correct

				// by finding equals
				List<INode> leavesLeft = new List<INode>();
				// Target leaves already used, so the second pass never maps two source leaves onto
				// the same target leaf.
				HashSet<INode> leavesDone = new HashSet<INode>();
				// First pass: exact match on both FullInternalName and Id.
				foreach (INode leaf in m_leaves)
				{
					bool resolved = false;
					foreach (INode testTarget in target.Leaves)
					{
						if (testTarget.FullInternalName == leaf.FullInternalName
							&& testTarget.Id == leaf.Id)
						{
							resolved = true;
							leaf.CopyTo(testTarget);
							leavesDone.Add(testTarget);
							break;
						}
					}
					if (!resolved) leavesLeft.Add(leaf);
				}
				// if no equal was found make a new instance.
				// now also the internal name must NOT be equal! 
				foreach (INode leaf in leavesLeft)
				{
					bool resolved = false;
					foreach (INode testTarget in target.Leaves)
					{
						if (testTarget.FullInternalName == leaf.FullInternalName
							&& !leavesDone.Contains(testTarget))
						{
							resolved = true;
							leaf.CopyTo(testTarget);
							leavesDone.Add(testTarget);
							break;
						}
					}
					if (!resolved)
					{
						// The clone is reparented to the target before it is added, so its Parent
						// never points at the source.
						INode newLeaf = (INode)leaf.Clone();
						newLeaf.Parent = target;
						target.m_leaves.Add(newLeaf);
					}
				}

				// make a copy of the children and put them into the destination
				List<IAction> childrenLeft = new List<IAction>();
				HashSet<INode> childrenDone = new HashSet<INode>();
				// Children go through the same two-pass matching as the leaves.
				foreach (IAction child in Children)
				{
					bool resolved = false;
					foreach (IAction testTarget in target.Children)
					{
						if (testTarget.FullInternalName == child.FullInternalName
							&& testTarget.Id == child.Id)
						{
							resolved = true;
							((IActivityNode)child).CopyTo((IActivityNode)testTarget);
							childrenDone.Add(testTarget);
							break;
						}
					}
					if (!resolved) childrenLeft.Add(child);
				}
				foreach (IAction child in childrenLeft)
				{
					bool resolved = false;
					foreach (IAction testTarget in target.Children)
					{
						if (testTarget.FullInternalName == child.FullInternalName	
							&& !childrenDone.Contains(testTarget))
						{
							resolved = true;
							((IActivityNode)child).CopyTo((IActivityNode)testTarget);
							childrenDone.Add(testTarget);
							break;
						}
					}
					if (!resolved)
					{
						// Adding to m_children raises Changed, so Children_Changed hooks the new
						// child's LayoutNeeded.
						IAction newChild = (IAction)child.Clone();
						newChild.Parent = target;
						target.m_children.Add(newChild);
					}
				}

				// Fires only when at least one node was matched by name alone or newly cloned; a
				// copy where every node matched exactly does not fire ContentChanged here.
				if (childrenLeft.Count > 0 || leavesLeft.Count > 0)
				{
					target.FireContentChanged();
				}
			}
		}

		#region Clone method

		/// <summary>
		/// The new instance is empty, so CopyTo clones every leaf and child into it.
		/// </summary>
		public virtual object Clone()
		{
			Method newInstance = CreateNewInstance();
			CopyTo(newInstance);
			return newInstance;
		}

		#endregion

		/// <summary>
		/// Resets the method to its defaults: the first child is kept and reset, the other children
		/// are destroyed through the toolbox, and each leaf is reset. Assumes there is at least one
		/// child.
		/// </summary>
		public void New()
		{
			using (GetDelayedUpdate())
			{
				List<INode> temp = new List<INode>();
				if (Children.Count > 1)
				{
					temp.AddRange(Children.OfType<INode>());
					// Drops the first child from the destruction list because that child is reset
					// and kept.
					temp.RemoveAt(0);
				}
				((INode)Children[0]).New();

				// Destroys from a snapshot, so Children is not being enumerated while nodes are
				// destroyed.
				foreach (INode node in temp)
				{
					Toolbox.Destroy(node);
				}

				foreach (INode leaf in Leaves)
				{
					leaf.New();
				}

				StartDelay = 0;
				UserName = null;
				Tag = null;

				// Reset database ID.
				Id = null;

				// A fresh counter numbers the remaining children again from the start.
				SerializationPrepare(new Counter(Toolbox));
				FireContentChanged();
			}
		}

		#endregion

		#endregion

		#region Properties

		/// <summary>
		/// Gives the method a name that is more expressive than simply "method"
		/// </summary>
		/// <remarks>
		/// The name is a user defined name. Null or an empty string denote absence of name. In the 
		/// absence of a user defined name the public name should be used.
		/// </remarks>
		public virtual string UserName
		{
			get
			{
				return m_name ?? PublicName;
			}

			set
			{
				// Normalizes the name: setting "Method" or "" stores null, and the getter then
				// returns "Method". RefreshNeeded fires even if the value did not change.
				string name = value;

				if (name == PublicName || name == "")
				{
					name = null;
				}
				m_name = name;
				FireRefreshNeeded();
			}
		}

		public IToolbox Toolbox
		{
			get
			{
				return m_toolbox;
			}
		}

		SignallingList<IAction> m_children = new SignallingList<IAction>();

		// method (synchronization does not apply therefore no guarding)

		private static readonly SignallingList<IAction> m_emptyActionList = new SignallingList<IAction>();

		/// <summary>
		/// Passes a child's LayoutNeeded on as this method's LayoutNeeded.
		/// </summary>
		protected virtual void ChildrenNeedLayout(object sender, System.EventArgs e)
		{
			FireLayoutNeeded();
		}

		protected void AddedChildren(System.Collections.Generic.IList<IAction> added)
		{
			foreach (var child in added)
			{
				child.LayoutNeeded += ChildrenNeedLayout;
			}
		}
		protected void RemovedChildren(System.Collections.Generic.IList<IAction> removed)
		{
			foreach (var child in removed)
			{
				child.LayoutNeeded -= ChildrenNeedLayout;
			}
		}

		/// <summary>
		/// Reacts to all changes in the method.
		/// </summary>
		/// <param name="sender">ignored.</param>
		/// <param name="e">
		/// Changes to the children that cause changes to the contents are identified by new items and registered as events.
		/// </param>
		protected virtual void Children_Changed(
			object	sender, 
			ISignallingListEventArgs<IAction> e)
		{
			// add the children that are new
			RemovedChildren(e.Removed);
			AddedChildren(e.Added);
			// tell all
			FireLayoutNeeded();
		}

		private decimal m_startDelay;
		/// <summary>
		/// The value at the last reset in GetStorageState; GetStorageState and QuickIsModified
		/// compare it with m_startDelay.
		/// </summary>
		private decimal m_startDelayBackup;

		[Browsable(false)]
		public decimal StartDelay
		{
			get
			{
				return m_startDelay;
			}

			set
			{
				// Fires only on an actual change; for example, setting 0.5 twice fires once.
				var before = StartDelay;
				m_startDelay = value;
				if (before != StartDelay)
				{
					FireContentChanged();
				}
			}
		}

		private IToolbox m_toolbox;

		/// <summary>
		/// The method draws nothing itself; these painting methods are intentionally empty.
		/// </summary>
		public void PaintLink(
			Graphics g,
			IActivityNode parent,
			IActivityNode child,
			Region region,
			decimal scale)
		{
		}

		public void PaintItem(
			System.Drawing.Graphics g,
			IActivityNode node,
			System.Drawing.Region region,
			decimal scale)
		{
		}

		public void PaintIcon(
			Graphics g, 
			IActivityNode node, 
			IArea position,
			INodeVisualState state,
			decimal scale)
		{
		}

		/// <summary>
		/// The method cannot link to anything.
		/// </summary>
		/// <returns>
		/// false
		/// </returns>
		public virtual bool CanLinkTo(IAction parentCandidate)
		{
			return false;
		}

		/// <summary>
		/// throws exception
		/// </summary>
		/// <param name="parentCandidate"></param>
		public virtual void LinkTo(IAction parentCandidate)
		{
			throw new ArgumentException(@"Cannot link to anything");
		}

		/// <summary>
		/// Actions go to Accepts(IAction); any other node is accepted only if it is one of the
		/// listed timed switch types or a table.
		/// </summary>
		public bool Accepts(INode orphan)
		{
			var action = orphan as IAction;
			if (action != null)
			{
				return Accepts(action);
			}
			//switch valves etc are also accepted under the method
			bool segmentOrSwitch = orphan is ITimedSwitchValve ||
								   orphan is ITimedSwitchSyringe ||
								   orphan is ITimedSwitchTunefiles ||
								   orphan is ITimedSwitchContactClosure ||
								   orphan is ITable;
			return segmentOrSwitch;
		}

		/// <summary>
		/// Accepts a segment, or a null orphan.
		/// </summary>
		public virtual bool Accepts(IAction orphan)
		{
			//a segment is accepted anytime
			//also if user wants do drag a switch
			bool segment = orphan is ISegment;
			bool parentIsNull = orphan == null;
			return segment || parentIsNull;
		}

		/// <summary>
		/// The getter always returns null and the setter rejects every value.
		/// </summary>
		public virtual IAction Parent
		{
			get
			{
				return null;
			}
			set
			{
				throw new ArgumentException(@"Parent to method must not exist");
			}
		}

		public virtual ISignallingList<IAction> Children
		{
			get { return (this.m_children); }
		}

		/// <summary>
		/// The first child of type T, e.g. the first segment.
		/// </summary>
		public T FindChild<T>()
		{
			return Children.OfType<T>().FirstOrDefault();
		}

		public T FindLeaf<T>()
		{
			return Leaves.OfType<T>().FirstOrDefault();
		}

		/// <summary>
		/// Always null; the setter ignores its value.
		/// </summary>
		public virtual ICompoundMaster CompoundMaster
		{
			get
			{
				return null;
			}

			set
			{
			}
		}

		#region Events

		#region Internal helper methods for events

		/// <summary>
		/// Handlers added after disposal are ignored.
		/// </summary>
		private void Register(string eventName, EventHandler handler)
		{
			if (!Disposed)
			{
				m_events.Register(eventName, handler);
			}
		}
		/// <summary>
		/// After disposal m_events has been cleared, so the call in the disposed branch does
		/// nothing, and any exception there is swallowed.
		/// </summary>
		private void Unregister(string eventName, EventHandler handler)
		{
			if (!Disposed)
			{
				if (m_events == null)
				{
					return;
				}
				m_events.Unregister(eventName, handler);
			}
			else
			{
				try
				{
					// code fragment copied from "Disposed" case
					if (m_events != null && m_events != null) m_events.Unregister(eventName, handler);
				}
				catch
				{
				}
			}
		}

		#endregion

		#region ContentChanged

		/// <summary>
		/// Handlers are stored by name in m_events instead of a delegate field, so firing goes
		/// through the adapter that also provides GetDelayedUpdate scopes.
		/// </summary>
		public event System.EventHandler ContentChanged
		{
			add
			{
				Register("ContentChanged", value);
			}
			remove
			{
				Unregister("ContentChanged", value);
			}
		}

		#endregion

		#region RefreshNeeded

		public event System.EventHandler RefreshNeeded
		{
			add
			{
				Register("RefreshNeeded", value);
			}
			remove
			{
				Unregister("RefreshNeeded", value);
			}
		}

		#endregion

		#region LayoutNeeded

		public event System.EventHandler LayoutNeeded
		{
			add
			{
				Register("LayoutNeeded", value);
			}
			remove
			{
				Unregister("LayoutNeeded", value);
			}
		}

		#endregion

		#endregion

		#endregion

		#region Methods

		#region Link-related

		/// <summary>
		/// Non-IAction candidates give false; the others go to the virtual overload, which returns
		/// false by default.
		/// </summary>
		public bool CanLinkTo(IActivityNode parentCandidate)
		{
			IAction action = parentCandidate as IAction;
			return action != null && this.CanLinkTo(action);
		}
		/// <summary>
		/// A non-IAction candidate raises ArgumentException; an IAction goes to the virtual
		/// overload, which throws by default.
		/// </summary>
		public void LinkTo(IActivityNode parentCandidate)
		{
			IAction parent = parentCandidate as IAction;
			if (parent != null)
			{
				LinkTo(parent);
			}
			throw new ArgumentException(@"parent candidate must be an IAction");
		}

		#endregion

		#region Context menu

		public event PrepareContextMenuEventHandler PrepareContextMenu;

		/// <summary>
		/// Subscribers may add entries to menu or set cancel.
		/// </summary>
		public virtual void OnPrepareContextMenu(IPosition position, IList<IMenuItem> menu, ref bool cancel)
		{
			if (PrepareContextMenu != null)
			{
				PrepareContextMenu(this, position, menu, ref cancel);
			}
		}

		#endregion

		#region Name

		public virtual string	PublicName
		{
			get
			{
				return "Method";
			}
		}

		#region Events related methods (public)

		/// <summary>
		/// A content change also triggers a refresh.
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

		#endregion

		/// <summary>
		/// Gets strings about the node with various properties
		/// </summary>
		/// <param name="description">Determines the contents of the resulting text</param>
		/// <returns>A string that varies in context to the node</returns>
		public virtual string Get(DescriptionType description)
		{
			switch (description)
			{
				case DescriptionType.toolTipText:
					{
						var result	= new System.Text.StringBuilder();

						decimal duration = 0;
						foreach (ISegment seg in Children.OfType<ISegment>())
						{
							duration += seg.Duration;
						}
						result.AppendFormat("The method lasts {0:F2} minutes.", duration);
						return result.ToString();
					}
				case DescriptionType.headerText:
				case DescriptionType.imageText:
				case DescriptionType.parenthesesText:
					{
						return "";
					}
				case DescriptionType.keyword:
					{
						return PublicName;
					}
				default:
					return "";
			}
		}

		/// <summary>
		/// Null is accepted and a non-null non-action throws; either way the value is then passed
		/// to the Parent setter, which by default rejects every value.
		/// </summary>
		IActivityNode INode.Parent
		{
			get
			{
				return Parent;
			}

			set
			{
				IAction action = value as IAction;
				if (action == null && value != null)
				{
					throw new ArgumentException("Parent to method must not exist");
				}
				Parent = action;
			}
		}

		/// <summary>
		/// Exposes the children as IActivityNode through ToType.
		/// </summary>
		ISignallingList<IActivityNode> IActivityNode.Children
		{
			get
			{
				return Children.ToType<IActivityNode>();
			}
		}
		public ISignallingList<INode>  Leaves
		{
			get
			{
				return m_leaves;
			}
		}

		public IArea CoreBounds
		{
			get
			{
				return m_coreBounds;
			}
		}

		public IArea Bounds
		{
			get
			{
				return m_bounds;
			}
		}
		/// <summary>
		/// The core area starts with zero size at upperLeft. The toolbox arranges the children
		/// top-down and may grow the core area through ref, and the final bounds are the union of
		/// both areas.
		/// </summary>
		public void Layout(IPosition upperLeft)
		{
			m_coreBounds = Toolbox.CreateArea(upperLeft, upperLeft);
			m_bounds = Toolbox.Layout<IActivityNode>((ISignallingList<IActivityNode>)((IActivityNode)this).Children, ref m_coreBounds, new Span(), Toolbox.ItemSize, Orientation.Horizontal, Arrangement.topDown);
			m_bounds = Area.Union(m_bounds, m_coreBounds);
		}

		public IActivityNode HitTest(IPosition position)
		{
			return Toolbox.HitTest(this, position);
		}		

		#endregion

		/// <summary>
		/// Paint requests are served by this instance; its paint methods draw nothing.
		/// </summary>
		public IPaintForms Painter
		{
			get { return this; }
		}

		#region State

		public INodeVisualState State { get { return m_state; } }

		#endregion

		/// <summary>
		/// Dispose the returned object to end the scope; CopyTo and New wrap their work in a using
		/// block for this.
		/// </summary>
		public IDisposable GetDelayedUpdate()
		{
			return m_events.GetDelayedUpdate();
		}

		public virtual IParentNode PropertyContent
		{
			get { return m_view; }
		}

		public object Tag
		{
			get
			{
				return m_tag;
			}
			set
			{
				m_tag = value;
			}
		}

		/// <summary>
		/// Reports a StartDelay edit when desired includes Changes, then asks each child and leaf
		/// to do the same. With backup 0 and delay 1.5, the entry records "1.5" as new and "0" as
		/// old. If reset includes Changes, the backup becomes 1.5 afterwards, so the next call
		/// reports nothing.
		/// </summary>
		public void GetStorageState(Cfr21Entry.Type desired, IList<Cfr21Entry> items, Cfr21Entry.Type reset)
		{
			var culture = CultureInfo.InvariantCulture;
			//only need to check method object, not childrens
			//for the case that that child is deleted, we need to check method anyway
			if ((desired & Cfr21Entry.Type.Changes) != 0 && m_startDelay != m_startDelayBackup)
			{
				items.Add(new Cfr21Entry(Cfr21Entry.CauseEdited, "Method.StartDelay",
					m_startDelay.ToString(culture), m_startDelayBackup.ToString(culture)));
			}

			foreach (var child in Children)
			{
				child.GetStorageState(desired, items, reset);
			}
			foreach (var leaf in Leaves)
			{
				leaf.GetStorageState(desired, items, reset);
			}

			if ((reset & Cfr21Entry.Type.Changes) != 0)
			{
				m_startDelayBackup = m_startDelay;
			}
		}

		#region Summary
		//summary is calles through its children, so we dont need to check all children's ischecked
		public void Summarize(StringBuilder builder, CultureInfo culture, SummaryMode summaryMode, int indentionLevel)
		{
			switch (summaryMode)
			{
				case SummaryMode.humanReadable:
					{
						builder.AppendLine(@"\T{\b\i 1c}");
						builder.AppendLine("Method of " + this.Toolbox.InstrumentValues.InstrumentNameUi);
						builder.AppendLine();
                        builder.AppendLine();
						break;
					}
				case SummaryMode.ChromeleonEncoded:
					{
						builder.AppendLine(@"<?xml version=""1.0"" encoding=""UTF-16""?>");
						builder.AppendLine(@"<CmFormattedData>");
						Toolbox.Chromeleon.StartObject(culture, builder, FullInternalName, this.Toolbox.InstrumentValues.InstrumentNameUi,
							"Method portion of " + this.Toolbox.InstrumentValues.InstrumentNameUi, UserName,
							this.Toolbox.InstrumentValues.InstrumentNameMethod, indentionLevel + 1);
						// The start delay is written only when it is nonzero.
						if (StartDelay != 0)
						{
							this.Toolbox.Chromeleon.Property(culture, builder, "StartDelay", StartDelay, "min",
								"Extra delay between method start and the beginning of the time scale of the scan groups", indentionLevel + 2);
							builder.AppendLine();
						}
						break;
					}
			}
			foreach (IAction child in Children)
			{
				child.Summarize(builder, culture, summaryMode, indentionLevel + 2);
			}
			if (summaryMode == SummaryMode.ChromeleonEncoded)
			{
				Toolbox.Chromeleon.StartObject(culture, builder, "Setup", "Setup", indentionLevel + 2);
			}
			foreach (INode leaf in Leaves)
			{
				leaf.Summarize(builder, culture, summaryMode, indentionLevel + 3);
			}
			if (summaryMode == SummaryMode.ChromeleonEncoded)
			{
				Toolbox.Chromeleon.EndObject(culture, builder, "Setup", "Setup", indentionLevel + 2);
				Toolbox.Chromeleon.EndObject(culture, builder, FullInternalName, this.Toolbox.InstrumentValues.InstrumentNameMethod, indentionLevel + 1);
				builder.AppendLine(@"</CmFormattedData>");
			}
		}

		#endregion

		#region Serialization

		// prepare valve numbering
		public void SerializationPrepare(ICounter counter)
		{
			foreach (IAction child in Children)
			{
				child.SerializationPrepare(counter);
			}
		}

		// saving
		public XmlNode Serialize(XmlNode parent)
		{
			XmlDocument doc = parent as XmlDocument;
			if (doc == null)
			{
				doc = parent.OwnerDocument;
			}
			if (doc == null)
			{
				throw new ArgumentException(
					"parent is not an XmlDocument and parent is not under control of an XmlDocument");
			}

			// create the attributes of the node
			ISerializationAttributes attrs = Toolbox.SerializeToolbox.CreateEmptyAttributes();
			// Must match the "1.1" check in Deserialize.
			attrs.Add("version", "1.1");
			// Each call writes the current time and a fresh guid, so two saves of an unchanged
			// method differ; m_guid is not used here.
			attrs.Add("date", DateTime.Now.ToString("u", System.Globalization.DateTimeFormatInfo.InvariantInfo));
			attrs.Add("guid", Guid.NewGuid().ToString("D", System.Globalization.NumberFormatInfo.InvariantInfo));
			attrs.Add("FullInternalName", FullInternalName);
			attrs.Add("TargetInstrument", Toolbox.InstrumentValues.InstrumentNameMethod);
			XmlElement result = doc.CreateElement("InstrumentSetupMethod");
			parent.AppendChild(result);
			Serializer.AttachAttributes(result, attrs);
			
			// write user description
			Serializer.WriteElement(doc, new SerializationObject("Description", UserName, null), result);

			// write start delay - only when non-null
			if (StartDelay != 0)
			{
				Serializer.WriteElement(doc, new SerializationObject("StartDelay", StartDelay, SerializationAttributes.Minutes), result);
			}

			//write stream branch elements
			XmlElement streamBranch = doc.CreateElement("Segments");
			result.AppendChild(streamBranch);

			// A child that is not a segment aborts the save with SerializationException, after the
			// earlier segments have already been appended.
			foreach (var iAction in Children)
			{
				// write children; which are segments
				var child = (ISerialization)iAction;
				if (!(child is ISegment))
				{
					throw new SerializationException("All children of a method are expected to be a segment.");
				}
				child.Serialize(streamBranch);
			}

			//write lone stream branch e.g. table not bound to segment
			//separate tables and valves
			var diverts = new List<INode>();
			// Leaves of the concrete TimedSwitchValve type are set aside; every other leaf is
			// written directly under the method element.
			foreach (var leaf in Leaves)
			{
				if (leaf is TimedSwitchValve)
				{
					diverts.Add(leaf);
				}
				else
				{
					((ISerialization)leaf).Serialize(result);
				}
			}

			//write Divert valves (if supported)
			if ((Toolbox.InstrumentValues.Serialized &
				(EditorElements.DivertValvePair | EditorElements.DivertValve)) != 0)
			{
				// output element to avoid null referenced exceptions
				XmlElement divertValves = doc.CreateElement("Divert_valves");
				result.AppendChild(divertValves);
				foreach (var leaf in diverts)
				{
					// write children which are valves
					var timedSwitchValve = leaf as ITimedSwitchValve;

					//timed switch valves contain a 6-port and 10-port valve, this part write only 1 of it
					if (timedSwitchValve != null &&
						((timedSwitchValve.Element == EditorElements.DivertValve && 
						(Toolbox.InstrumentValues.Serialized & EditorElements.DivertValve) == 0) ||
						(timedSwitchValve.Element == EditorElements.DivertValvePair &&
						(Toolbox.InstrumentValues.Serialized & EditorElements.DivertValvePair) == 0)))
					{
						//skip
						continue;
					}
					
					((ISerialization)leaf).Serialize(divertValves);
				}
			}
			return result;
		}

		/// <summary>
		/// Built from the runtime type, so a subclass named Foo gives "Framework.Foo". CopyTo
		/// matching and the serialized attribute both use this value.
		/// </summary>
		public string FullInternalName
		{
			get
			{
				return "Framework." + this.GetType().Name;
			}
		}

		/// <summary>
		/// Always null, and the setter ignores its value, so matching on Id for this node compares
		/// null with null.
		/// </summary>
		public string Id
		{
			get
			{
				return null;
			}

			set
			{
			}
		}

		/// <summary>
		/// The toolbox parses the known elements into chemElements and returns the rest in
		/// remainingElements. The version and target instrument are checked before any value is
		/// applied.
		/// </summary>
		public INode Deserialize(XmlNode node)
		{
			IList<XmlNode> remainingElements; // stream branch leaf elements (no segment)
			ISerializationDictionary chemElements = Toolbox.SerializeToolbox.Deserialize(this, node, out remainingElements);
			ISerializationAttributes attrs = Serializer.GetAttributes(node);

			if (attrs["version"] != "1.1")
			{
				throw new InvalidOperationException("The method is not of the desired version 1.1");
			}

			// check target instrument
			if (attrs["TargetInstrument"] != Toolbox.InstrumentValues.InstrumentNameMethod)
			{
				string suffix = "";
				// For a file made for another instrument type, the message names that type after
				// the expected one.
				if (attrs["TargetInstrument"] != null) suffix = ", but for the instrument type " + attrs["TargetInstrument"];
				throw new InvalidOperationException("The method is not designed for the instrument type \"" + Toolbox.InstrumentValues.InstrumentNameMethod + "\"" + suffix);
			}

			UserName = chemElements.RetrieveString("Description", out attrs);
            var startDelay = chemElements.OptRetrieveDecimal("StartDelay", out attrs, Unit.Minutes);
            // A missing StartDelay element gives 0.
            StartDelay = startDelay == null ? 0 : startDelay.Value;

            // Unbox takes the child nodes out of the named wrapper element.
            IList<XmlNode> siblings = Toolbox.SerializeToolbox.Unbox(remainingElements, "Segments", out attrs);

            //all stand-alone valves, tables etc
            IList<XmlNode> divertValves = Toolbox.SerializeToolbox.Unbox(remainingElements, "Divert_valves", out attrs);

			Toolbox.SerializeToolbox.LinkChildren(this, node, remainingElements, siblings, null);

			//link diverts, but only if supported by the model
			if ((Toolbox.InstrumentValues.Serialized & (EditorElements.DivertValvePair | EditorElements.DivertValve)) != 0)
			{
				Toolbox.SerializeToolbox.LinkChildren(this, node, divertValves, null, null);
			}

			return this;
		}

		/// <summary>
		/// Nothing is deferred, so the method reports that it is finished.
		/// </summary>
		public bool FinishDeserialization()
		{
			return true;
		}

		#endregion

		#endregion

		#region Implementation of IQuickModificationDetection

		/// <summary>
		/// Checks the start delay against its backup first, then asks QuickModificationChecker
		/// about the children.
		/// </summary>
		public bool QuickIsModified
		{
			get
			{
				if (m_startDelay != m_startDelayBackup)
				{
					return true;
				}
				return QuickModificationChecker.AreChildrenModified(this);
			}
		}

		#endregion
	}
}
