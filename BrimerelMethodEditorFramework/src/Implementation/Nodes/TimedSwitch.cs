using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Windows.Input;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Axis;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Framework.Implementation.Nodes
{
    /// <summary>
    /// Base class for the TimedEvent (Digital output switch) and Startup (digital input switch)
    /// </summary>
    abstract class TimedSwitch : INode, IDisposable, ICloneable, ISerialization, IDelayedUpdate, IAxisPresenter, IQuickModificationDetection
    {
        //Fields
        #region Fields & Initialization/Disposal
        private int m_disposed = 0;
        private IMethod m_parent;
        private IToolbox m_toolbox;
        private IAxisPresenter m_axisPresenter;
        private Object m_tag;
        private string m_id;
        private DelayedUpdateAdapter m_events;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimedSwitch"></see> class.
        /// </summary>
        internal TimedSwitch(IToolbox toolbox)
        {
            // The adapter is created before anything else, so the events exist even if a later
            // step of construction throws.
            m_events = new DelayedUpdateAdapter(this);
            // This must be set before the next lines, because the Toolbox property only returns
            // this field.
            m_toolbox = toolbox;
            IRange tCore, iCore;
            Toolbox.GetMethodTimeCoreRanges(out tCore, out iCore);
            // The local time and intensity ranges start empty (0 to 0), and the core ranges come
            // from the toolbox, so each new switch starts on the same method-wide time core.
            IAxisModel m = Toolbox.CreateAxisModel(new Range(0M, 0M), new Range(0M, 0M), tCore, iCore);
            AxisPresenter = new AxisPresenter(AxisOrientation.Horizontal, null, m);
            AxisPresenter.AllowPanning = true;
            AxisPresenter.AllowZooming = true;
            AxisPresenter.PanningKeys = ModifierKeys.Shift;
            // One tick is 0.001 on the time axis, and switch points are kept in milliseconds.
            AxisPresenter.Tick = 0.001M;
        }

        /// <summary>
        /// The finalizer touches no managed references, because Dispose(false) only cleans managed
        /// objects when the flag is true.
        /// </summary>
        ~TimedSwitch()
        {
            Dispose(false);
        }

        /// <summary>
        /// Occurs before the node is disposed 
        /// (still in "IsZero" state - all other properties can be accessed).
        /// </summary>
        /// <seealso cref="Disposed"/>
        public event EventHandler Disposing;

        /// <summary>
        /// Destroys all referenced objects. It doesn't throw any exception and can be called multiple times.
        /// </summary>
        /// <param name="disposeAlsoManagedStuff">Flag whether even managed objects should be cleaned. When called from finalizer, it should not (unsafe) be used (because everything is finalized by GC).</param>
        protected virtual void Dispose(bool disposeAlsoManagedStuff)
        {
            if (disposeAlsoManagedStuff)
            {
                // View and Model are detached before the presenter is dropped, so the presenter
                // keeps no view or model alive after disposal. From here on, the axis properties
                // of this class have no presenter to delegate to.
                if (m_axisPresenter != null)
                {
                    m_axisPresenter.View = null;
                    m_axisPresenter.Model = null;
                    m_axisPresenter = null;
                }
                m_parent = null;
                m_tag = null;
                m_toolbox = null;
                // Once this is null, any later Fire on the adapter has no target. Register and
                // Unregister check for disposal first.
                m_events = null;
            }
        }
        /// <summary>
        /// Destroys all referenced objects. It doesn't throw any exception and can be called multiple times.
        /// </summary>
        public void Dispose()
        {
            // Only the first caller gets past this line, even when two threads call Dispose at the
            // same time. Every later call returns at once.
            if (System.Threading.Interlocked.Exchange(ref m_disposed, 1) != 0)
                return;
            // Disposing is raised before any field is cleared, so handlers can still read every
            // property of the node.
            if (Disposing != null)
                Disposing(this, EventArgs.Empty);
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns a value indicating whether current instance was disposed.
        /// </summary>
        /// <value>Value indicating whether current instance was disposed.</value>
        /// <seealso cref="Dispose"/>
        /// <seealso cref="Disposing"/>
        public bool Disposed
        {
            get { return m_disposed != 0; }
        }

        INode INode.CreateNewInstance()
        {
            return CreateNewInstance();
        }

        void INode.CopyTo(INode target)
        {
            // A target that is not a TimedSwitch fails this cast with InvalidCastException.
            CopyTo((TimedSwitch)target);
        }

        /// <summary>
        /// Descendant should copy all fields from current to given TimedSwitch.
        /// </summary>
        /// <param name="target">Target object into which this instance should be copied.</param>
        /// <seealso cref="CreateNewInstance"/>
        protected virtual void CopyTo(TimedSwitch target)
        {
        }

        /// <summary>
        /// Descendant should create full copy of this <see cref="TimedSwitch"/>. It is expected that the 
        /// copy will be equal to current instance. This also copies also data (in contrast to <see cref="CreateNewInstance"/>).
        /// </summary>
        /// <returns>A new <see cref="TimedSwitch"/>.</returns>
        public virtual Object Clone()
        {
            // The base CopyTo copies nothing, so a descendant that does not override it gets an
            // empty new instance as its clone.
            TimedSwitch copy = CreateNewInstance();
            CopyTo(copy);
            return copy;
        }

        /// <summary>
        /// All Toolbox activity nodes are expected to be able to create a new instance of themselves.
        /// </summary>
        /// <returns>Newly created Toolbox activity node instance.</returns>
        /// <remarks>Recommended implementation: <code>return new ThisActivityNode();</code></remarks>
        public abstract TimedSwitch CreateNewInstance();

        /// <summary>
        /// Resets all internal values of this node.
        /// </summary>	
        public virtual void New()
        {
            // The base only resets the tag. Descendants reset their own data.
            this.Tag = null;
        }

        /// <summary>
        /// Returns the axis presenter for the axes with local ranges.
        /// </summary>
        /// <value>The axis presenter.</value>
        protected IAxisPresenter AxisPresenter
        {
            get { return m_axisPresenter; }
            private set { m_axisPresenter = value; }
        }

        /// <summary>
        /// Rule how to decide whether serialize to given instrument (usually same instrument type, simulated instrument).
        /// </summary>
        /// <value>Flag set of instrument types.</value>
        protected abstract EditorElements SerializableFlag
        {
            get;
        }

        /// <summary>
        /// <para>True when the node can be serialized for the current instrument.</para>
        /// </summary>
        protected bool CanSerialize
        {
            // Serialization is allowed when at least one flag is shared by this node and the
            // current instrument. Having all flags in common is not required.
            get { return (SerializableFlag & Toolbox.InstrumentValues.Serialized) != 0; }
        }

        /// <summary>
        /// Returns public name of this switch.
        /// </summary>
        public abstract string PublicName
        {
            get;
        }

        /// <summary>
        /// Returns name used for xml file (including namespaces.
        /// </summary>
        public abstract string XmlName
        {
            get;
        }


        /// <summary>
        /// Returns Description of this activity node instance.
        /// </summary>
        /// <param name="description">Requested type of description.</param>
        /// <returns>Description of this activity node instance.</returns>
        /// <seealso cref="DescriptionType"/>
        public abstract string Get(DescriptionType description);

        /// <summary>
        /// All descendand must implement the way how to create the proper UI using text boxes, radio buttons etc.
        /// </summary>
        /// <value>Property content for the switch.</value>
        public abstract IParentNode PropertyContent { get; }

        /// <summary>
        /// Collects the storage state entries of this node.
        /// </summary>
        /// <param name="desired">The desired entry type.</param>
        /// <param name="items">The list the entries are added to.</param>
        /// <param name="reset">The entry type to reset.</param>
        public abstract void GetStorageState(Cfr21Entry.Type desired, IList<Cfr21Entry> items, Cfr21Entry.Type reset);

        /// <summary>
        /// Writes the summary of this node.
        /// </summary>
        /// <param name="builder">The builder the summary is written to.</param>
        /// <param name="culture">The culture used for formatting.</param>
        /// <param name="summaryMode">The summary mode.</param>
        /// <param name="indentionLevel">The indention level.</param>
        public abstract void Summarize(StringBuilder builder, CultureInfo culture, SummaryMode summaryMode, int indentionLevel);

        /// <summary>
        /// Serializes this node under the given parent xml node.
        /// </summary>
        /// <param name="parent">The parent xml node.</param>
        /// <returns>The created xml node.</returns>
        public abstract XmlNode Serialize(XmlNode parent);

        /// <summary>
        /// Deserializes this node from the given xml node.
        /// </summary>
        /// <param name="node">The xml node.</param>
        /// <returns>The deserialized node.</returns>
        public abstract INode Deserialize(XmlNode node);

        /// <summary>
        /// Gets a value indicating whether the node was modified.
        /// </summary>
        public abstract bool QuickIsModified { get; }
        #endregion

        #region Synchronization with data
        /// <summary>
        /// Provide fields from the data into the view.
        /// </summary>
        protected abstract void SyncToView();

        /// <summary>
        /// Provide fields from the view into the data.
        /// </summary>
        protected abstract void SyncToModel();

        /// <summary>
        /// Makes the target list hold the source's items, in one delayed update; an equal list is left alone.
        /// </summary>
        protected static void Copy<T>(ISignallingList<T> target, ISignallingList<T> source)
        {
            if (System.Linq.Enumerable.SequenceEqual(target, source))
                return;
            using (target.GetDelayedUpdate())
            {
                target.Clear();
                target.AddRange(source);
            }
        }

        /// <summary>
        /// Labels where the time should be printed - for TimedEvent (output) it shows, for Startup (input) doesn't show.
        /// </summary>
        protected virtual String[] Labels
        {
            // Null means no time labels are printed.
            get { return null; }
        }

        /// <summary>
        /// Name of the start state "on".
        /// </summary>
        protected virtual string StartStateOnName
        {
            get { return "Start_state_on"; }
        }

        /// <summary>
        /// Gets the toolbox.
        /// </summary>
        public IToolbox Toolbox
        {
            get { return m_toolbox; }
        }

        /// <summary>
        /// Handles the ContentChanged event of the view.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void View_ContentChanged(Object sender, EventArgs e)
        {
            // Without a UI there is no view to read, so the change is ignored.
            if (Toolbox.UiAvailable)
                SyncToModel();
        }

        #region Axis stuff - converts method to shell interface
        /// <summary>
        /// Gets or sets a value whether panning shall be possible using mouse drag.
        /// </summary>
        /// <value><c>true</c> if panning is allowed; otherwise, <c>false</c>.</value>
        public bool AllowPanning
        {
            get { return AxisPresenter.AllowPanning; }
            set { AxisPresenter.AllowPanning = value; }
        }

        /// <summary>
        /// Gets or sets a value whether zooming shall be possible using double click.
        /// </summary>
        /// <value><c>true</c> if zooming is allowed; otherwise, <c>false</c>.</value>
        public bool AllowZooming
        {
            get { return AxisPresenter.AllowZooming; }
            set { AxisPresenter.AllowZooming = value; }
        }

        /// <summary>
        /// Keys which start mouse panning. It can be modifier key or combination of modifier keys for that the mouse pressed will be interpreted as mouse pan. It allows other windows to steal mouse events.
        /// </summary>
        /// <value>Keys which start mouse panning.</value>
        /// <seealso cref="AllowPanning"/>
        public ModifierKeys PanningKeys
        {
            get { return AxisPresenter.PanningKeys; }
            set { AxisPresenter.PanningKeys = value; }
        }

        /// <summary>
        /// Keys which start mouse zooming. It can be modifier key or combination of modifier keys for that the mouse pressed will be interpreted as mouse pan. It allows other windows to steal mouse events.
        /// </summary>
        /// <value>Keys which start mouse zooming.</value>
        /// <seealso cref="AllowZooming"/>
        public ModifierKeys ZoomingKeys
        {
            get { return AxisPresenter.ZoomingKeys; }
            set { AxisPresenter.ZoomingKeys = value; }
        }

        /// <summary>
        /// Gets or sets the tick in milliseconds - 0.001.
        /// </summary>
        /// <value>The tick on the time coordinate.</value>
        public decimal Tick
        {
            get { return AxisPresenter.Tick; }
            set { AxisPresenter.Tick = value; }
        }

        /// <summary>
        /// Gets the model of the axis.
        /// </summary>
        /// <value>The axis model.</value>
        /// <remarks>The <see cref="T:Brimerel.MethodEditor.Toolbox.Axis.IAxisModel"/> has to be assigned separately using <see cref="P:IAxisModel.Model"/> property (otherwise reference would stay to the instance for that is called Dispose). The reference to the model cell must not be used.</remarks>
        /// <seealso cref="IAxisModel.Model"/>
        IAxisModel IAxisPresenter.Model
        {
            get { return AxisPresenter.Model; }
            set { AxisPresenter.Model = value; }
        }

        /// <summary>
        /// Gets or sets axis view.
        /// </summary>
        /// <value>The axis view UI.</value>
        /// <remarks>This must not be ever used by external user because it would break compatibility with possible shell.</remarks>
        IAxisView IAxisPresenter.View
        {
            // Both the getter and the setter always throw. Callers outside this class must reach
            // the view only through the model.
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }
        #endregion

        #endregion
        #region Events

        private void Register(string eventName, EventHandler handler)
        {
            // After disposal, a new subscription is silently dropped instead of being stored in a
            // cleared adapter.
            if (!Disposed)
                m_events.Register(eventName, handler);
        }

        private void Unregister(string eventName, EventHandler handler)
        {
            if (Disposed)
            {
                // During or after disposal, unsubscribing must never throw, so any error from the
                // adapter is swallowed.
                try
                {
                    if (m_events != null)
                        m_events.Unregister(eventName, handler);
                }
                catch
                { }
            }
            else
            {
                if (m_events == null)
                    return;
                m_events.Unregister(eventName, handler);
            }
        }

        /// <summary>
        /// Event that is called whenever the node content is changed by user.
        /// </summary>
        public event EventHandler ContentChanged
        {
            // Subscribers are stored under this name, and FireContentChanged fires the same
            // string. Both must stay identical.
            add { Register("ContentChanged", value); }
            remove { Unregister("ContentChanged", value); }
        }

        /// <summary>
        /// Occurs when the visual representation of the node needs to be refreshed.
        /// </summary>
        public event EventHandler RefreshNeeded
        {
            // This name must match the string passed to Fire in FireRefreshNeeded.
            add { Register("RefreshNeeded", value); }
            remove { Unregister("RefreshNeeded", value); }
        }

		/// <summary>
		/// Occurs prepare context menu is about to be shown.
		/// </summary>
		public event PrepareContextMenuEventHandler PrepareContextMenu;
		#endregion
        #region INode

		/// <summary>
		/// Indicates whether an activity node instance can be linked to given parent candidate.
		/// </summary>
		/// <param name="parentCandidate">The parent candidate.</param>
		/// <returns>
		/// True if node can accept given parent candidate, false if not.
		/// </returns>
        public virtual bool CanLinkTo(IActivityNode parentCandidate)
        {
	        // A node can have only one parent, so it cannot be linked again while a parent is set.
	        if (Parent != null)
		        return false;
            if (parentCandidate is IMethod)
                return true;
            return false;
        }

		/// <summary>
		/// Links this node to the parent candidate.
		/// </summary>
		/// <param name="parentCandidate">The parent to link to.</param>
		public virtual void LinkTo(IActivityNode parentCandidate)
		{
            // CanLinkTo is not checked here, so callers are expected to check it first.
            Toolbox.EstablishLink(parentCandidate, this);
		}

		/// <summary>
		/// Provides the possibility for the node to supply additional menu items to the context menu of the NodeConnecting event.
		/// </summary>
		/// <param name="position">The position in the ruler where the node tried to connect.</param>
		/// <param name="menu">The context menu.</param>
		/// <param name="cancel">Allows to cancel the menu if the node wants to show its own menu instead.</param>
		public virtual void OnPrepareContextMenu(IPosition position, IList<IMenuItem> menu, ref bool cancel)
		{
	        if (PrepareContextMenu != null)
		        PrepareContextMenu(this, position, menu, ref cancel);
		}

        /// <summary>
        /// Occurs when node content changed - hence is fired on user's action only - not on the content updated from the model.
        /// </summary>
        public void FireContentChanged()
        {
            // With no UI, neither ContentChanged nor RefreshNeeded is raised.
            if (Toolbox.UiAvailable)
            {
                // The data is copied into the view before anyone is notified, so ContentChanged
                // listeners see the view hold the new values. The refresh comes last, so the redraw
                // uses those same values.
                SyncToView();
                m_events.Fire("ContentChanged");
                FireRefreshNeeded();
            }
        }

        /// <summary>
        /// Fires refresh needed. Use it only if you know exactly what/why you are performing this operation!
        /// </summary>
        public void FireRefreshNeeded()
        {
            m_events.Fire("RefreshNeeded");
        }

		/// <summary>
		/// Gets or sets the parent node. The descendant needs to add-remove both parent and this. It is not checked.
		/// </summary>
		/// <value>Parent node.</value>
		/// <exception cref="ArgumentException">When links to incompatible node.</exception>
		public IActivityNode Parent
		{
			get { return m_parent; }
			set 
			{ 
                IMethod method = value as IMethod;
                // Null is accepted and unlinks the node. Any parent that is not a method is
                // rejected. The reverse link on the parent is not touched here.
                if (method == null && value != null)
                    throw new ArgumentException("Parent to " + this.PublicName + " must be a method");
                m_parent = method;
			}
		}


		/// <summary>
		/// Gets the delayed update.
		/// </summary>
		/// <returns>the result that implements IDisposable interface.</returns>
		/// <seealso cref="ContentChanged"/>
		public IDisposable GetDelayedUpdate()
		{
			// The delay is handled by the same adapter that holds the ContentChanged and
			// RefreshNeeded subscribers.
			return m_events.GetDelayedUpdate();
		}

		/// <summary>
		/// Gets or sets tag of this activity node.
		/// </summary>
		/// <value>Tag.</value>
		/// <remarks>Nothing is done with this tag. It can be used by outer module.</remarks>
		public object Tag
		{
			get { return m_tag; }
			set { m_tag = value; }
		}
        #endregion
        #region ISerializable

        /// <summary>
        /// Provides ID of the node - to be able to save it into the method and use it as an identification when the
        /// graphics operations of dependent nodes are serialized (executed).
        /// </summary>
        /// <param name="counter">The ID-generator.</param>
        /// <seealso cref="Id"/>
        public virtual void SerializationPrepare(ICounter counter)
        {
        }

        /// <summary>
        /// Return the full internal node name (used by platform to decide which model to instantiate).
        /// The name starts with model name - i.e. "Framework." or "DataDirectedAcquisition."
        /// </summary>
        /// <value>Full internal node name.</value>
        public string FullInternalName
        {
            // The runtime type name is used, so a descendant class TimedEvent gives
            // "Framework.TimedEvent". Renaming a descendant class changes the name stored for it.
            get { return "Framework." + this.GetType().Name; }
        }

        /// <summary>
        /// Gets the ID of the node - assigned by Platform in case ISerializable is implemented.
        /// </summary>
        /// <value>Serialization ID.</value>
        public virtual string Id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        /// <summary>
        /// <para>Finishes the deserialization.</para>
        /// <para>It is done after all nodes and their xml representation is loaded.</para>
        /// </summary>
        /// <returns><c>True</c> when nothing went wrong, <c>false</c> when something went wrong.</returns>
        public bool FinishDeserialization()
        {
			// The base has no cross-node references to resolve, so this always reports success.
			return true;
        }
        #endregion
    }
}
