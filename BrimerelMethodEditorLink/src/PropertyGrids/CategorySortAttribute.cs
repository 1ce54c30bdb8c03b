// CategorySortAttribute: the order of the property grid categories of a class, and those shown collapsed.
using System;
using System.Collections.Generic;

namespace Brimerel.MethodEditor.Link.PropertyGrids
{
    /// <summary>
    /// Lists the categories of a property page in display order, separated by ';' or ','. A
    /// category listed twice keeps the rank of its first place.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class CategorySortAttribute : Attribute
    {
        private static readonly char[] Separators = { ';', ',' };

        private readonly string[] m_order;
        private string m_collapsed;

        public CategorySortAttribute(string order)
        {
            m_order = Split(order);
        }

        /// <summary>
        /// The number of places in the list, so that unlisted categories can rank after it.
        /// </summary>
        public int Count
        {
            get { return m_order.Length; }
        }

        /// <summary>
        /// The rank of a category, or -1 when the list does not name it.
        /// </summary>
        public int this[string category]
        {
            get { return Array.IndexOf(m_order, category); }
        }

        /// <summary>
        /// The categories that are preferably shown collapsed, separated like the order.
        /// </summary>
        public string Collapsed
        {
            get { return m_collapsed; }
            set { m_collapsed = value; }
        }

        /// <summary>
        /// The set of the Collapsed categories; empty when none is named. It compares names
        /// without the zero-width spaces (U+200B) that a property grid puts in front of category
        /// labels to keep them in this order.
        /// </summary>
        public HashSet<string> PreferCollapsed
        {
            get { return new HashSet<string>(Split(m_collapsed), new LabelComparer()); }
        }

        private static string[] Split(string list)
        {
            List<string> result = new List<string>();
            foreach (string part in (list ?? "").Split(Separators))
            {
                string name = part.Trim();
                if (name.Length > 0)
                    result.Add(name);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Compares category labels without their leading zero-width spaces.
        /// </summary>
        private sealed class LabelComparer : IEqualityComparer<string>
        {
            private const char InvisibleSpace = (char)0x200B;

            public bool Equals(string x, string y)
            {
                return String.Equals(Strip(x), Strip(y));
            }

            public int GetHashCode(string label)
            {
                string name = Strip(label);
                return name == null ? 0 : name.GetHashCode();
            }

            private static string Strip(string label)
            {
                return label == null ? null : label.TrimStart(InvisibleSpace);
            }
        }
    }
}
