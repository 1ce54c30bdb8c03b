// ITimedSwitchData: the data of a timed switch.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// Marks the data of a timed switch and the switches that hold it.
    /// </summary>
    public interface ITimedSwitchData
    {
    }
}
