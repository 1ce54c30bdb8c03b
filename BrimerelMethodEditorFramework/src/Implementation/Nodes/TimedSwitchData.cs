using System;
using System.ComponentModel;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Framework.Implementation.Nodes
{
    public class TimedSwitchData : ITimedSwitchData, IDisposable, ICopyTo<TimedSwitchData>
    {
        //Fields
        #region Fields
        private Boolean m_controlled = false; //Is device controlled (shown in Startup editor/Ramp) by this instance
        private INode m_parent;
        private Boolean m_startInLow = true; //Whether the switch is enabled from the start
        /// <summary>
        /// Any change to this list is forwarded to the parent as a content change by
        /// SwitchPoints_Changed.
        /// </summary>
        private ISignallingList<decimal> m_switchPoints = new SignallingList<decimal>(); //Signalized when changed
        /// <summary>
        /// Initializes a new instance of the <see cref="TimedSwitchData"/> class.
        /// </summary>
        internal TimedSwitchData(INode parent)
        {
            m_parent = parent;
            // Every change to the switch points reaches the parent node through
            // FireContentChanged.
            m_switchPoints.Changed += new SignallingListEventHandler<decimal>(SwitchPoints_Changed);
        }
        #endregion

        #region Clean up
        ~TimedSwitchData()
        {
            Dispose(false);
        }

        /// <summary>
        /// Destroys all referenced objects. It doesn't throw any exception and can be called multiple times.
        /// </summary>
        /// <param name="disposeAlsoManagedStuff">Flag whether even managed objects should be cleaned. When called from finalizer, it should not (unsafe) be used (because everything is finalized by GC).</param>
        protected virtual void Dispose(Boolean disposeAlsoManagedStuff)
        {
            if (disposeAlsoManagedStuff)
            {
                if (m_switchPoints != null)
                {
                    // The handler is removed before the list is cleared, so clearing during
                    // disposal does not report a content change to the parent.
                    m_switchPoints.Changed -= new SignallingListEventHandler<decimal>(SwitchPoints_Changed);
                    m_switchPoints.Clear();
                    // A second Dispose finds null here and does nothing. After disposal,
                    // SwitchPoints returns null.
                    m_switchPoints = null;
                }
            }
        }
        /// <summary>
        /// Destroys all referenced objects. It doesn't throw any exception and can be called multiple times.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #region ICopyable Members

        /// <inheritdoc cref="ICopyTo{TimedSwitchData}.CopyTo"/>
        public void CopyTo(TimedSwitchData other)
        {
            if (other == null)
                throw new ArgumentNullException("other");
            // The flags are written straight to the fields, so they raise no change notification
            // on the target.
            other.m_controlled = m_controlled;
            other.m_startInLow = m_startInLow;
            // The list is replaced through its own methods, so the change reaches the target's own
            // Changed handler.
            other.SwitchPoints.Clear();
            other.SwitchPoints.AddRange(this.SwitchPoints);
        }
        #endregion

        void SwitchPoints_Changed(object sender, ISignallingListEventArgs<decimal> e)
        {
            OnChanged(true);
        }
        protected void OnChanged(Boolean hasChanged)
        {
            // Nothing is reported when the data has no parent or when the value did not change.
            if (hasChanged && m_parent != null)
                m_parent.FireContentChanged();
        }

        [Browsable(false)]
        public Boolean Controlled
        {
            get { return m_controlled; }
            set 
            {
                // The comparison is made before the assignment, so setting the same value again
                // stays silent.
                Boolean c = m_controlled != value;
                m_controlled = value;
                OnChanged(c);
            }
        }

        [Browsable(false)]
        public Boolean StartInLow
        {
            get { return m_startInLow; }
            set 
            {
                Boolean c = m_startInLow != value;
                m_startInLow = value;
                OnChanged(c);
            }
        }

        /// <summary>
        /// Gets the collection of switch points (stored as milliseconds).
        /// </summary>
        /// <value>The collection of switch points.</value>
        public ISignallingList<decimal> SwitchPoints
        {
            get { return m_switchPoints; }
        }
    }
}
