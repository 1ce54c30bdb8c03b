// ITimedSwitchTunefiles: the tune file switches of a method.
using System;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// The tune files used along the method time and their view.
    /// </summary>
    public interface ITimedSwitchTunefiles : INode
    {
        event EventHandler Changed;

        ISignallingList<ITunefileData> Switches { get; }
        ITunefilesView View { get; set; }
    }
}
