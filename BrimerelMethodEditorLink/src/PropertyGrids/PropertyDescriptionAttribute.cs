// PropertyDescriptionAttribute: the text that a property grid shows for a value, such as an enum member.
using System;

namespace Brimerel.MethodEditor.Link.PropertyGrids
{
    /// <summary>
    /// Gives a value the text that the property grid shows and accepts for it.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class PropertyDescriptionAttribute : Attribute
    {
        private readonly string m_propertyDescription;

        public PropertyDescriptionAttribute(string propertyDescription)
        {
            m_propertyDescription = propertyDescription;
        }

        public string PropertyDescription
        {
            get { return m_propertyDescription; }
        }
    }
}
