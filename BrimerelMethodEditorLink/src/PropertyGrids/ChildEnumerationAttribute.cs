// ChildEnumerationAttribute: the name and first number of the numbered child categories of a property page.
using System;

namespace Brimerel.MethodEditor.Link.PropertyGrids
{
    /// <summary>
    /// Names the child elements of a property page, e.g. "channel" gives the categories
    /// "Channel 1", "Channel 2" and so on.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ChildEnumerationAttribute : Attribute
    {
        private readonly string m_name;
        private int m_startingIndex = 1;

        public ChildEnumerationAttribute(string name)
        {
            m_name = name;
        }

        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// The number of the first child; 1 unless set.
        /// </summary>
        public int StartingIndex
        {
            get { return m_startingIndex; }
            set { m_startingIndex = value; }
        }
    }
}
