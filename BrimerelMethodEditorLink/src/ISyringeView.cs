// ISyringeView: the view of the syringe pump's timed switch.
using Brimerel.MethodEditor.Link.View;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// A timed switch view that also shows the pump settings.
    /// </summary>
    public interface ISyringeView : ITimedSwitchView
    {
        bool StopAtEndOfRun { get; set; }
        decimal FlowRate { get; set; }
        decimal InnerDiameter { get; set; }
        SyringeType SyringeType { get; set; }
    }
}
