// SignallingList<T>: the framework's ISignallingList<T>, a list that reports what was added, removed, updated and reordered.
using System;
using System.Collections;
using System.Collections.Generic;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Framework.Implementation
{
    /// <summary>
    /// A list that raises Changed for every modification. An item that implements IChanged is
    /// reported as updated when it changes. While a delayed update is open, the changes are
    /// gathered and raised once, when the last delayed update is disposed.
    /// </summary>
    public class SignallingList<T> : ISignallingList<T>
    {
        private List<T> m_items = new List<T>();

        /// <summary>
        /// Nesting depth of open delayed updates; zero means changes are raised at once.
        /// </summary>
        private int m_delayCount;

        private List<T> m_pendingAdded;
        private List<T> m_pendingRemoved;
        private List<T> m_pendingUpdated;
        private List<T> m_pendingReordered;

        /// <summary>
        /// The typed views handed out by ToType, one per target type, so that a handler added
        /// through one call can be removed through another.
        /// </summary>
        private Dictionary<Type, object> m_views;

        public SignallingList()
        {
        }

        /// <summary>
        /// Starts with the given items; nothing is raised for them.
        /// </summary>
        public SignallingList(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                m_items.Add(item);
                Attach(item);
            }
        }

        public event SignallingListEventHandler<T> Changed;

        #region IList

        public int Count
        {
            get { return m_items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Setting an entry reports the new item as updated.
        /// </summary>
        public T this[int index]
        {
            get { return m_items[index]; }
            set
            {
                Detach(m_items[index]);
                m_items[index] = value;
                Attach(value);
                Signal(null, null, new List<T> { value }, null);
            }
        }

        public int IndexOf(T item)
        {
            return m_items.IndexOf(item);
        }

        public bool Contains(T item)
        {
            return m_items.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            m_items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        public void Add(T item)
        {
            m_items.Add(item);
            Attach(item);
            Signal(new List<T> { item }, null, null, null);
        }

        public void Insert(int index, T item)
        {
            m_items.Insert(index, item);
            Attach(item);
            Signal(new List<T> { item }, null, null, null);
        }

        /// <summary>
        /// Removes the first occurrence; nothing is raised when the item is not in the list.
        /// </summary>
        public bool Remove(T item)
        {
            int index = m_items.IndexOf(item);
            if (index < 0)
            {
                return false;
            }
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            T item = m_items[index];
            m_items.RemoveAt(index);
            Detach(item);
            Signal(null, new List<T> { item }, null, null);
        }

        /// <summary>
        /// Reports all items as removed; an empty list raises nothing.
        /// </summary>
        public void Clear()
        {
            if (m_items.Count == 0)
            {
                return;
            }
            List<T> removed = m_items;
            m_items = new List<T>();
            foreach (T item in removed)
            {
                Detach(item);
            }
            Signal(null, removed, null, null);
        }

        #endregion

        #region ISignallingList

        /// <summary>
        /// Appends the items and raises one change for all of them.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            InsertRangeAt(items, m_items.Count);
        }

        /// <summary>
        /// Inserts the items at position, in their order, and raises one change for all of them.
        /// </summary>
        public void InsertRangeAt(IEnumerable<T> items, int position)
        {
            List<T> added = new List<T>(items);
            if (added.Count == 0)
            {
                return;
            }
            m_items.InsertRange(position, added);
            foreach (T item in added)
            {
                Attach(item);
            }
            Signal(added, null, null, null);
        }

        /// <summary>
        /// Removes the first occurrence of each item and raises one change for those found. The
        /// items are read first, so they may come from this list itself.
        /// </summary>
        public void RemoveRange(IEnumerable<T> items)
        {
            List<T> removed = new List<T>();
            foreach (T item in new List<T>(items))
            {
                int index = m_items.IndexOf(item);
                if (index >= 0)
                {
                    m_items.RemoveAt(index);
                    Detach(item);
                    removed.Add(item);
                }
            }
            if (removed.Count > 0)
            {
                Signal(null, removed, null, null);
            }
        }

        /// <summary>
        /// Puts the item at indices[i] to position i; the items that moved are reported as
        /// reordered.
        /// </summary>
        public void Rearrange(int[] indices)
        {
            List<T> items = new List<T>(indices.Length);
            List<T> reordered = new List<T>();
            for (int i = 0; i < indices.Length; i++)
            {
                items.Add(m_items[indices[i]]);
                if (indices[i] != i)
                {
                    reordered.Add(m_items[indices[i]]);
                }
            }
            m_items = items;
            if (reordered.Count > 0)
            {
                Signal(null, null, null, reordered);
            }
        }

        /// <summary>
        /// A live view of this list with its items cast to U. The same view is returned on every
        /// call for one type.
        /// </summary>
        public ISignallingList<U> ToType<U>() where U : class
        {
            ISignallingList<U> same = this as ISignallingList<U>;
            if (same != null)
            {
                return same;
            }
            if (m_views == null)
            {
                m_views = new Dictionary<Type, object>();
            }
            object view;
            if (!m_views.TryGetValue(typeof(U), out view))
            {
                view = new TypedView<U>(this);
                m_views.Add(typeof(U), view);
            }
            return (ISignallingList<U>)view;
        }

        #endregion

        #region IDelayedUpdate

        /// <summary>
        /// Holds the changes back until the returned object is disposed; the calls nest.
        /// </summary>
        public IDisposable GetDelayedUpdate()
        {
            return new Brimerel.MethodEditor.Framework.Helper.DelayedChange(SuspendOnChanged, ResumeOnChanged, null);
        }

        private object SuspendOnChanged(object arg)
        {
            m_delayCount++;
            return null;
        }

        private object ResumeOnChanged(object arg)
        {
            if (m_delayCount == 0)
            {
                return null;
            }
            m_delayCount--;
            if (m_delayCount == 0)
            {
                // The pending lists are taken before the handlers run, so changes that a handler
                // makes are raised on their own. Changes that cancelled out raise nothing.
                List<T> added = m_pendingAdded;
                List<T> removed = m_pendingRemoved;
                List<T> updated = m_pendingUpdated;
                List<T> reordered = m_pendingReordered;
                m_pendingAdded = null;
                m_pendingRemoved = null;
                m_pendingUpdated = null;
                m_pendingReordered = null;
                if (Any(added) || Any(removed) || Any(updated) || Any(reordered))
                {
                    Fire(added, removed, updated, reordered);
                }
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Raises a change at once, or gathers it while a delayed update is open. Gathered changes
        /// are merged: an item added and removed again is not reported, an item removed and added
        /// again is reported as updated, and an updated item that is added or removed is reported
        /// only as such.
        /// </summary>
        private void Signal(List<T> added, List<T> removed, List<T> updated, List<T> reordered)
        {
            if (m_delayCount == 0)
            {
                Fire(added, removed, updated, reordered);
                return;
            }
            if (removed != null)
            {
                foreach (T item in removed)
                {
                    if (m_pendingAdded != null && m_pendingAdded.Remove(item))
                    {
                        continue;
                    }
                    if (m_pendingUpdated != null)
                    {
                        m_pendingUpdated.Remove(item);
                    }
                    Pending(ref m_pendingRemoved).Add(item);
                }
            }
            if (added != null)
            {
                foreach (T item in added)
                {
                    if (m_pendingRemoved != null && m_pendingRemoved.Remove(item))
                    {
                        updated = updated ?? new List<T>();
                        updated.Add(item);
                        continue;
                    }
                    Pending(ref m_pendingAdded).Add(item);
                }
            }
            if (updated != null)
            {
                foreach (T item in updated)
                {
                    if ((m_pendingAdded == null || !m_pendingAdded.Contains(item)) && (m_pendingUpdated == null || !m_pendingUpdated.Contains(item)))
                    {
                        Pending(ref m_pendingUpdated).Add(item);
                    }
                }
            }
            if (reordered != null)
            {
                Pending(ref m_pendingReordered).AddRange(reordered);
            }
        }

        private static bool Any(List<T> items)
        {
            return items != null && items.Count > 0;
        }

        private static List<T> Pending(ref List<T> pending)
        {
            if (pending == null)
            {
                pending = new List<T>();
            }
            return pending;
        }

        private void Fire(IList<T> added, IList<T> removed, IList<T> updated, IList<T> reordered)
        {
            SignallingListEventHandler<T> handler = Changed;
            if (handler != null)
            {
                handler(this, new ListChangeEventArgs<T>(new ListChange<T>(added, removed, updated, reordered)));
            }
        }

        private void Attach(T item)
        {
            IChanged changed = item as IChanged;
            if (changed != null)
            {
                changed.Changed += Item_Changed;
            }
        }

        private void Detach(T item)
        {
            IChanged changed = item as IChanged;
            if (changed != null)
            {
                changed.Changed -= Item_Changed;
            }
        }

        /// <summary>
        /// An item that changed its content is reported as updated.
        /// </summary>
        private void Item_Changed(object sender, EventArgs e)
        {
            if (sender is T)
            {
                Signal(null, null, new List<T> { (T)sender }, null);
            }
        }

        /// <summary>
        /// The live view that ToType hands out. Reads cast the items to U, writes cast them back
        /// to T, and the list's changes are raised with their items cast to U.
        /// </summary>
        private class TypedView<U> : ISignallingList<U> where U : class
        {
            private SignallingList<T> m_source;

            internal TypedView(SignallingList<T> source)
            {
                m_source = source;
                m_source.Changed += Source_Changed;
            }

            public event SignallingListEventHandler<U> Changed;

            private void Source_Changed(object sender, ISignallingListEventArgs<T> e)
            {
                SignallingListEventHandler<U> handler = Changed;
                if (handler != null)
                {
                    ListChangeEventArgs<T> change = e as ListChangeEventArgs<T>;
                    handler(this, new ListChangeEventArgs<U>(new ListChange<U>(ToU(e.Added), ToU(e.Removed), ToU(e.Updated),
                        change == null ? null : ToU(change.Reordered))));
                }
            }

            private static List<U> ToU(IEnumerable<T> items)
            {
                List<U> result = new List<U>();
                foreach (T item in items)
                {
                    result.Add((U)(object)item);
                }
                return result;
            }

            private static List<T> ToT(IEnumerable<U> items)
            {
                List<T> result = new List<T>();
                foreach (U item in items)
                {
                    result.Add((T)(object)item);
                }
                return result;
            }

            public int Count
            {
                get { return m_source.Count; }
            }

            public bool IsReadOnly
            {
                get { return false; }
            }

            public U this[int index]
            {
                get { return (U)(object)m_source[index]; }
                set { m_source[index] = (T)(object)value; }
            }

            /// <summary>
            /// An item that is no T is not in the list.
            /// </summary>
            public int IndexOf(U item)
            {
                return (item is T) ? m_source.IndexOf((T)(object)item) : -1;
            }

            public bool Contains(U item)
            {
                return IndexOf(item) >= 0;
            }

            public void CopyTo(U[] array, int arrayIndex)
            {
                foreach (T item in m_source)
                {
                    array[arrayIndex++] = (U)(object)item;
                }
            }

            public IEnumerator<U> GetEnumerator()
            {
                foreach (T item in m_source)
                {
                    yield return (U)(object)item;
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public void Add(U item)
            {
                m_source.Add((T)(object)item);
            }

            public void Insert(int index, U item)
            {
                m_source.Insert(index, (T)(object)item);
            }

            public bool Remove(U item)
            {
                return (item is T) && m_source.Remove((T)(object)item);
            }

            public void RemoveAt(int index)
            {
                m_source.RemoveAt(index);
            }

            public void Clear()
            {
                m_source.Clear();
            }

            public void AddRange(IEnumerable<U> items)
            {
                m_source.AddRange(ToT(items));
            }

            public void RemoveRange(IEnumerable<U> items)
            {
                List<T> removing = new List<T>();
                foreach (U item in items)
                {
                    if (item is T)
                    {
                        removing.Add((T)(object)item);
                    }
                }
                m_source.RemoveRange(removing);
            }

            public void InsertRangeAt(IEnumerable<U> items, int position)
            {
                m_source.InsertRangeAt(ToT(items), position);
            }

            public void Rearrange(int[] indices)
            {
                m_source.Rearrange(indices);
            }

            public ISignallingList<V> ToType<V>() where V : class
            {
                return m_source.ToType<V>();
            }

            public IDisposable GetDelayedUpdate()
            {
                return m_source.GetDelayedUpdate();
            }
        }
    }
}
