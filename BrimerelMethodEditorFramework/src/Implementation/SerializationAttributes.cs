/*
 * Stores string attributes in a Hashtable whose keys match regardless of case, and exposes them
 * through a dictionary-style API of string keys and values. Every lookup, insert and removal goes
 * through the one table, so "Unit" and "unit" name the same entry. The nested comparer supplies
 * the case-insensitive equality and hashing. The nested enumerator turns the table's
 * DictionaryEntry items into typed key/value pairs as they are read.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;

using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Framework.Implementation
{
    /// <summary>
    /// This is a clean-room implementation of an IDictionary.
    /// 
    /// It's case insensitive which was the only distinguishing characteristic
    /// of the Microsoft HybridDictionary. This replaces its usage as the
    /// basis for serialization attributes.
    /// </summary>
    class SerializationAttributes : ISerializationAttributes
    {
        /// <summary>
        /// Keys compare under the invariant culture ignoring case; the shared comparer keeps
        /// hashing consistent with that equality.
        /// </summary>
        Hashtable m_table = new Hashtable(InsensitiveComparer.Singleton);

        internal SerializationAttributes()
        {
        }
        
        public void Add(string key, string value)
        {
            // Hashtable.Add throws ArgumentException on a duplicate key, so adding "UNIT" after
            // "unit" fails.
            this.m_table.Add(key, value);
        }

        public bool ContainsKey(string key)
        {
            return this.m_table.ContainsKey(key);
        }

        public ICollection<string> Keys
        {
            get 
            {
                // Returns a new list, so changing the returned collection does not change the
                // table.
                return new List<string>(m_table.Keys.Cast<string>());
            }
        }

        public bool Remove(string key)
        {
            // The check is needed because Hashtable.Remove returns nothing, so it cannot report
            // whether a key was removed.
            if (this.m_table.ContainsKey(key))
            {
                this.m_table.Remove(key);
                return true;
            }

            return false;
        }

        public bool TryGetValue(string key, out string value)
        {
            // On a miss the out value is null and the result is false.
            bool contains = this.m_table.ContainsKey(key);
            if (!contains)
            {
                value = null;
                return contains;
            }

            value = (string)this.m_table[key];
            return contains;
        }

        public ICollection<string> Values
        {
            get
            {
                return this.m_table.Values.Cast<string>().ToList();
            }
        }

        public string this[string key]
        {
            get
            {
                // Hashtable returns null for a missing key, so this getter yields null instead of
                // throwing.
                return (string)this.m_table[key];
            }
            set
            {
                // Adds the key if absent, otherwise replaces its value; "Unit" overwrites an
                // existing "unit" entry.
                this.m_table[key] = value;
            }
        }

        public void Add(KeyValuePair<string, string> item)
        {
            this.m_table.Add(item.Key, item.Value);
        }

        public void Clear()
        {
            this.m_table.Clear();
        }

        public bool Contains(KeyValuePair<string, string> item)
        {
            string val;
            if(!this.TryGetValue(item.Key, out val)) return false;
            
            // Values are also compared ignoring case, so a table holding ("unit", "min") contains
            // ("UNIT", "MIN").
            return InsensitiveComparer.Singleton.Equals(val, item.Value);
        }

        public void CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
        {
            // Writes Count entries, so the array needs that much room from arrayIndex onward.
            foreach (DictionaryEntry entry in m_table)
            {
                array[arrayIndex++] = new KeyValuePair<string, string>((string)entry.Key, (string)entry.Value);
            }
        }

        public int Count
        {
            get { return this.m_table.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(KeyValuePair<string, string> item)
        {
            // A key is removed only when its stored value also matches, case-insensitively.
            if (this.Contains(item))
            {
                this.m_table.Remove(item.Key);
                return true;
            }

            return false;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return new AttributeEnumerator(m_table.GetEnumerator());
        }

        System.Collections.IEnumerator 
            System.Collections.IEnumerable.GetEnumerator()
        {
            // Routes through the generic enumerator, so non-generic callers also receive
            // KeyValuePair items.
            return ((IEnumerable<KeyValuePair<string, string>>) this).GetEnumerator();
        }

        public static ISerializationAttributes Minutes
        {
            get
            {
                // Each read builds a new instance holding unit=min, so callers can change it
                // without affecting later reads.
                return new SerializationAttributes() { { "unit", "min" } };
            }
        }

        private class AttributeEnumerator : IEnumerator<KeyValuePair<string, string>>
        {
            private IDictionaryEnumerator m_dictionaryEnumerator;

            internal AttributeEnumerator(IDictionaryEnumerator dictionaryEnumerator)
            {
                m_dictionaryEnumerator = dictionaryEnumerator;
            }

            public void Dispose()
            {
                // Drops the reference to the wrapped enumerator, so this instance cannot be used
                // after disposal.
                m_dictionaryEnumerator = null;
            }

            public KeyValuePair<string, string> Current
            {
                get
                {
                    DictionaryEntry current = (DictionaryEntry)m_dictionaryEnumerator.Current;
                    return new KeyValuePair<string, string>(
                        current.Key.ToString(),
                        current.Value == null ? null : current.Value.ToString());
                }
            }

            object System.Collections.IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                return m_dictionaryEnumerator.MoveNext();
            }

            public void Reset()
            {
                m_dictionaryEnumerator.Reset();
            }
        }

        private class InsensitiveComparer : IEqualityComparer, IEqualityComparer<string>
        {
            /// <summary>
            /// Created once and shared, because the comparer holds no state.
            /// </summary>
            private static InsensitiveComparer m_singleton = new InsensitiveComparer();

            private InsensitiveComparer()
            {
            }

            internal static InsensitiveComparer Singleton
            {
                get { return m_singleton; }
            }

            bool IEqualityComparer.Equals(object x, object y)
            {
                if (x == null) return y == null;
                if (y == null) return false;

                // Both sides are compared by their ToString text, so the object overload gives the
                // same result as the string overload.
                return Equals(x.ToString(), y.ToString());
            }

            public int GetHashCode(object obj)
            {
                // Null hashes to 0 and equals only null, in both the object and string overloads.
                if (obj == null) return 0;

                return GetHashCode(obj.ToString());
            }

            public bool Equals(string x, string y)
            {
                if (x == null) return y == null;
                if (y == null) return false;

                return x.Equals(y, StringComparison.InvariantCultureIgnoreCase);
            }

            public int GetHashCode(string obj)
            {
                if (obj == null) return 0;

                // Hashes the lower-case text, so "MIN" and "min" land in the same bucket, as the
                // equality test needs.
                return obj.ToLowerInvariant().GetHashCode();
            }
        }
    }
}
