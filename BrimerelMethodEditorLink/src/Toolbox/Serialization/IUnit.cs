using System;

namespace Brimerel.MethodEditor.Link.Toolbox.Serialization
{
    /// <summary>
    /// A unit's name, how its name is matched, and its factor to the base unit.
    /// </summary>
    public interface IUnit : IFactor
    {
        StringComparison NameComparer { get; }
    }
}
