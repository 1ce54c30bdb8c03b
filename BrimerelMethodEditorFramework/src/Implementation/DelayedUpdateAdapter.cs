/*
 * Named events can be held back and merged: Register and Unregister attach handlers to a per-name
 * DelayedEvent, and Fire either raises it at once with the owner as sender or, while suspended,
 * only marks it delayed. GetDelayedUpdate passes SuspendOnChanged and ResumeOnChanged to a
 * DelayedChange. The suspend callback raises a nesting counter and the resume callback lowers it.
 * When the counter returns to zero, each marked event is raised once.
 */
using System;
using System.Collections.Generic;

using Brimerel.MethodEditor.Framework.Editor.Helper;

namespace Brimerel.MethodEditor.Framework.Implementation
{
    /// <summary>
    /// Adapter of IDelayedUpdate
    /// </summary>
    class DelayedUpdateAdapter : Link.Toolbox.IDelayedUpdateAdapter
    {
        object                  m_owner;
        EventCluster            m_cluster = new EventCluster();
        /// <summary>
        /// Nesting depth of active suspensions; Fire raises events at once only while this is zero.
        /// </summary>
        int                     m_delayCount;

        class DelayedEvent
        {
            /// <summary>
            /// Set by Fire during a suspension, so several such calls merge into one raise on
            /// resume.
            /// </summary>
            public bool         Delayed;

            public event EventHandler TheEvent;
            public void Fire(object sender)
            {
                Delayed = false;
                if( TheEvent != null )
                    TheEvent(sender, EventArgs.Empty);
            }
        }

        class EventCluster
        {
            private Dictionary<string,DelayedEvent> m_cluster = new Dictionary<string,DelayedEvent>();


            /// <summary>
            /// Reading an unknown name creates and stores an empty DelayedEvent, so Unregister or
            /// Fire on a name never registered adds an entry instead of failing.
            /// </summary>
            public DelayedEvent this[string name]
            {
                get
                {
                    DelayedEvent cluster;
                    if( !m_cluster.TryGetValue(name,out cluster) )
                    {
                        cluster = new DelayedEvent();
                        m_cluster.Add(name,cluster);
                    }
                    return cluster;
                }
            }
            public IEnumerable<DelayedEvent> Events
            {
                get { return m_cluster.Values; }
            }
        }

        internal DelayedUpdateAdapter(object owner)
        {
            m_owner = owner;
        }

        public void Register(string name, EventHandler eh)
        {
            m_cluster[name].TheEvent += eh;
        }

        public void Unregister(string name, EventHandler eh)
        {
            m_cluster[name].TheEvent -= eh;
        }

        public void Fire(string name)
        {
            DelayedEvent cluster = m_cluster[name];
            if( m_delayCount == 0 )
                cluster.Fire(m_owner);
            else
                cluster.Delayed = true;
        }

        public IDisposable GetDelayedUpdate()
        {
            return new Brimerel.MethodEditor.Framework.Helper.DelayedChange(SuspendOnChanged,ResumeOnChanged,null);
        }

        protected object SuspendOnChanged(object arg)
        {
            m_delayCount++;
            return null;
        }

        protected object ResumeOnChanged(object arg)
        {
            // Extra resume calls at depth zero are ignored, so the counter never goes negative.
            if( m_delayCount == 0 )
            {
                return null;
            }
            else
            {
                m_delayCount--;
                if( m_delayCount == 0 )
                {
                    // Iterates a copy because a handler that registers a new name would add to the
                    // dictionary during enumeration, which throws. Example: Fire("x") twice and
                    // Fire("y") once while suspended raise x and y once each here.
                    foreach( DelayedEvent de in new List<DelayedEvent>(m_cluster.Events) )
                        if( de.Delayed )
                            de.Fire(m_owner);
                }
                return null;
            }
        }
    }
}
