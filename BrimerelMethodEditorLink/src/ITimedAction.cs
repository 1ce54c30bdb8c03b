// ITimedAction: an action of a segment that runs for a time and shows as a Gantt bar.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// An action with a run time, e.g. a scan event.
    /// </summary>
    public interface ITimedAction : IAction, IGanttItem
    {
    }
}
