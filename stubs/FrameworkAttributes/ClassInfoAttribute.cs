// Stand-in for Brimerel.Framework.Attributes: a class's catalogue information, here whether the class is listed.
namespace Brimerel.Framework.Attributes
{
    using System;

    /// <summary>
    /// Information about a class for tools that list classes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ClassInfoAttribute : Attribute
    {
        /// <summary>
        /// Whether the class is listed; listed unless set otherwise.
        /// </summary>
        public bool Visible { get; set; } = true;
    }
}
