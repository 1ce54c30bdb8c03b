// ITimedSwitchPropertyContainer: marks the property page of a timed switch, to which switch points lend properties.
namespace Brimerel.MethodEditor.Link.PropertyGrids
{
    /// <summary>
    /// The property page of a timed switch.
    /// </summary>
    public interface ITimedSwitchPropertyContainer
    {
    }
}
