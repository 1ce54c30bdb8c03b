// DefaultValueForAttribute: the default of a property while it is shown for a given parent type.
using System;

namespace Brimerel.MethodEditor.Link.PropertyGrids
{
    /// <summary>
    /// Gives a property a default value that applies when its page belongs to Type. With
    /// Indirect set, Value names a property of the container whose value is the default.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public sealed class DefaultValueForAttribute : Attribute
    {
        private readonly Type m_type;
        private readonly object m_value;
        private bool m_indirect;

        public DefaultValueForAttribute(Type type, object value)
        {
            m_type = type;
            m_value = value;
        }

        public Type Type
        {
            get { return m_type; }
        }

        public object Value
        {
            get { return m_value; }
        }

        public bool Indirect
        {
            get { return m_indirect; }
            set { m_indirect = value; }
        }
    }
}
