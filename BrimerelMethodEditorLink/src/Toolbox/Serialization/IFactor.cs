// IFactor: a unit's name and its factor to the base unit.
namespace Brimerel.MethodEditor.Link.Toolbox.Serialization
{
    /// <summary>
    /// A name with the factor that converts a value given in it to the base unit.
    /// </summary>
    public interface IFactor
    {
        string Name { get; }
        decimal Value { get; }
    }
}
