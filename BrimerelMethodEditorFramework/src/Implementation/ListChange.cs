/*
 * Describes one change to a list as four item lists: added, removed, updated and reordered. The
 * constructors take either lists or single items, and replace missing lists with an empty list so
 * the four properties never return null. ListChangeEventArgs wraps one ListChange and exposes the
 * same four lists through ISignallingListEventArgs, forwarding each property to it.
 */
using System.Collections.Generic;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Framework.Implementation {
    public class ListChange<T> {
        /// <summary>
        /// Created lazily by Empty; every null slot of one instance resolves to this same list
        /// object, so several properties may return one shared instance.
        /// </summary>
        private IList<T> m_empty;

        private IList<T> m_added;
        private IList<T> m_removed;
        private IList<T> m_updated;
        private IList<T> m_reordered;

        /// <summary>
        /// Each null argument becomes Empty, e.g. new ListChange(a, null) gives Removed, Updated
        /// and Reordered as the same empty list.
        /// </summary>
        public ListChange(IList<T> added, IList<T> removed, 
            IList<T> updated, IList<T> reordered) {
            m_added = added ?? Empty;
            m_removed = removed ?? Empty;
            m_updated = updated ?? Empty;
            m_updated = updated ?? Empty;
            m_reordered = reordered ?? Empty;
        }

        public ListChange(IList<T> added, IList<T> removed, 
            IList<T> updated) : this(added, removed, updated, null) {}

        public ListChange(IList<T> added, IList<T> removed) :
            this(added, removed, null, null) {}

        /// <summary>
        /// Records a single addition; only Added gets its own list, holding exactly that one item.
        /// </summary>
        public ListChange(T added) {
            m_added = new List<T>();
            m_removed = Empty;
            m_updated = Empty;
            m_reordered = Empty;
            m_added.Add(added);
        }

        /// <summary>
        /// Records a single removal alongside optional additions; Updated and Reordered stay empty.
        /// </summary>
        public ListChange(IList<T> added, T removed) {
            m_added = added ?? Empty;
            m_updated = Empty;
            m_reordered = Empty;
            m_removed = new List<T>();
            m_removed.Add(removed);
        }

        /// <summary>
        /// The single updated item is wrapped in its own one-element list, while the other slots
        /// fall back to Empty.
        /// </summary>
        public ListChange(IList<T> added, IList<T> removed, T updated) {
            m_added = added ?? Empty;
            m_removed = removed ?? Empty;
            m_reordered = Empty;
            m_updated = new List<T>();
            m_updated.Add(updated);
        }

        /// <summary>
        /// Created on first access, so instances whose slots are all supplied allocate no extra
        /// list.
        /// </summary>
        private IList<T> Empty {
            get {
                if (m_empty == null) {
                    m_empty = new List<T>();
                }
                return m_empty;
            }
        }
        public IList<T> Added { get { return m_added; } }
        public IList<T> Removed { get { return m_removed; } }
        public IList<T> Updated { get { return m_updated; } }
        public IList<T> Reordered { get { return m_reordered; } }
    }

    public class ListChangeEventArgs<T> : System.EventArgs, ISignallingListEventArgs<T> {
        private ListChange<T> m_info;

        /// <summary>
        /// Keeps the change by reference; the four properties read through Info on each access.
        /// </summary>
        public ListChangeEventArgs(ListChange<T> info) {
            m_info = info;
        }

        public ListChange<T> Info { get { return m_info; } }
        public IList<T> Added { get { return Info.Added; } }
        public IList<T> Removed { get { return Info.Removed; } }
        public IList<T> Updated { get { return Info.Updated; } }
        public IList<T> Reordered { get { return Info.Reordered; } }
    }
}
