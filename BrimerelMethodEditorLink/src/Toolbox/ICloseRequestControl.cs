// ICloseRequestControl: content of a closing host that shows itself as a Windows Forms control.
using System;
using System.Windows.Forms;

namespace Brimerel.MethodEditor.Link.Toolbox
{
    /// <summary>
    /// Closable content with a control to show.
    /// </summary>
    public interface ICloseRequestControl : ICloseRequest
    {
        event EventHandler ContentChanged;

        Control View { get; }

        void FocusLost();
    }
}
