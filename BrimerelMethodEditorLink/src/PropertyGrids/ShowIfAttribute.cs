// ShowIfAttribute: shows a property only while a condition on its container holds.
using System;

namespace Brimerel.MethodEditor.Link.PropertyGrids
{
    /// <summary>
    /// Shows a property only while a bool property of the container is true, or, with a
    /// comparison, while the relation between two sides holds. Each side is a number, True or
    /// False (1 or 0), or the name of a numeric or bool property of the container.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class ShowIfAttribute : Attribute
    {
        private readonly string m_indirectPropertyName;
        private readonly ShowIfComparison? m_comparison;
        private readonly string m_indirectPropertyNameRight;

        public ShowIfAttribute(string indirectPropertyName)
        {
            m_indirectPropertyName = indirectPropertyName;
        }

        public ShowIfAttribute(string indirectPropertyName, ShowIfComparison comparison, string indirectPropertyNameRight)
        {
            m_indirectPropertyName = indirectPropertyName;
            m_comparison = comparison;
            m_indirectPropertyNameRight = indirectPropertyNameRight;
        }

        /// <summary>
        /// The bool property, or with a comparison the left side.
        /// </summary>
        public string IndirectPropertyName
        {
            get { return m_indirectPropertyName; }
        }

        /// <summary>
        /// The relation to test; null when the attribute names a bool property alone.
        /// </summary>
        public ShowIfComparison? Comparison
        {
            get { return m_comparison; }
        }

        /// <summary>
        /// The right side of the comparison.
        /// </summary>
        public string IndirectPropertyNameRight
        {
            get { return m_indirectPropertyNameRight; }
        }
    }
}
