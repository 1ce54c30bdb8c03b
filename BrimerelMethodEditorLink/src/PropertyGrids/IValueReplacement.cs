using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Link.PropertyGrids
{
    /// <summary>
    /// A name that stands for a value, such as "Auto" for a special number.
    /// </summary>
    public interface IValueReplacement : IUnit
    {
        bool IsAbsoluteValue { get; }
    }
}
