// ITimedSwitchContactClosure: the timed contact closure.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// Marks the timed switch of the contact closure.
    /// </summary>
    public interface ITimedSwitchContactClosure
    {
    }
}
