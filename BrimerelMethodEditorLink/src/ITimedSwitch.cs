// ITimedSwitch: a switch that changes its state at points of the method time.
using Brimerel.MethodEditor.Link.View;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// A timed switch presenter and its view.
    /// </summary>
    public interface ITimedSwitch
    {
        ITimedSwitchView View { get; set; }
    }
}
