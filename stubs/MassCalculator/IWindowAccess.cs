// Stand-in for Brimerel.MassCalculator: access to the calculator's control for the window that hosts it.
namespace Brimerel.MassCalculator
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// The control of <see cref="MassCalculator.CreateControl"/> as its host sees it.
    /// </summary>
    public interface IWindowAccess
    {
        /// <summary>
        /// Whether the user dropped the edit; the host sets it when it closes the control by cancel.
        /// </summary>
        bool Canceled { get; set; }

        /// <summary>
        /// The window handle of the control.
        /// </summary>
        IntPtr Handle { get; }

        /// <summary>
        /// Raised for each dialog key (Return, Escape, Tab, ...) before the control handles it; a handler sets Handled to consume it.
        /// </summary>
        event KeyEventHandler PreviewDialogKey;
    }
}
