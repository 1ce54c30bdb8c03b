// ITimedSwitchView: the view of a timed switch along the method time.
using System;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Axis;

namespace Brimerel.MethodEditor.Link.View
{
    /// <summary>
    /// An axis view that shows and edits the switch points of a two-state switch. Labels holds
    /// the texts of the low and the high state.
    /// </summary>
    public interface ITimedSwitchView : IAxisView, IDelayedUpdate, IDisposable
    {
        event EventHandler ContentChanged;

        bool Controlled { get; set; }
        bool StartInLow { get; set; }
        string[] Labels { get; set; }
        ISignallingList<decimal> SwitchPoints { get; }
        int Id { get; }
        string ClassName { get; }
        bool IsDisposed { get; }
    }
}
