// LendAttribute: shows a property of a child's page on the page of a parent of the given type.
using System;

namespace Brimerel.MethodEditor.Link.PropertyGrids
{
    /// <summary>
    /// Lends a property to the property page of a parent of Type (the exact type, or an interface
    /// it implements), and says how it behaves there and on its own page.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public sealed class LendAttribute : Attribute
    {
        private readonly Type m_type;
        private bool m_parentCollect;
        private bool m_parentHidden;
        private bool m_parentWritable = true;
        private bool m_hidden;
        private bool m_writable = true;

        public LendAttribute(Type type)
        {
            m_type = type;
        }

        /// <summary>
        /// The parent type that borrows the property.
        /// </summary>
        public Type Type
        {
            get { return m_type; }
        }

        /// <summary>
        /// The children's properties of the same name are shown as one entry on the parent's page.
        /// </summary>
        public bool ParentCollect
        {
            get { return m_parentCollect; }
            set { m_parentCollect = value; }
        }

        /// <summary>
        /// The property is not shown on the parent's page.
        /// </summary>
        public bool ParentHidden
        {
            get { return m_parentHidden; }
            set { m_parentHidden = value; }
        }

        /// <summary>
        /// The property can be edited on the parent's page; true unless set.
        /// </summary>
        public bool ParentWritable
        {
            get { return m_parentWritable; }
            set { m_parentWritable = value; }
        }

        /// <summary>
        /// The property is not shown on its own page while its node has such a parent.
        /// </summary>
        public bool Hidden
        {
            get { return m_hidden; }
            set { m_hidden = value; }
        }

        /// <summary>
        /// The property can be edited on its own page while its node has such a parent; true
        /// unless set.
        /// </summary>
        public bool Writable
        {
            get { return m_writable; }
            set { m_writable = value; }
        }
    }
}
