// IndirectDescriptionAttribute: takes a property's description from a string property.
using System;

namespace Brimerel.MethodEditor.Link.PropertyGrids
{
    /// <summary>
    /// Names the string property that supplies the description: a property of the container, or
    /// with a dotted name a static property of the type named before the last dot.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class IndirectDescriptionAttribute : Attribute
    {
        private readonly string m_propertyName;

        public IndirectDescriptionAttribute(string propertyName)
        {
            m_propertyName = propertyName;
        }

        public string PropertyName
        {
            get { return m_propertyName; }
        }
    }
}
