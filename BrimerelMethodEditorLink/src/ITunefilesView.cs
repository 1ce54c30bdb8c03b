// ITunefilesView: the view of the tune file switches along the method time.
using System;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Axis;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// An axis view that shows and edits the tune file switches.
    /// </summary>
    public interface ITunefilesView : IAxisView, IDelayedUpdate, IDisposable
    {
        event EventHandler ContentChanged;

        ISignallingList<ITunefileData> Switches { get; }
        bool IsDisposed { get; }
    }
}
