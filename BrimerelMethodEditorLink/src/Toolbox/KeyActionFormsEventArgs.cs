// KeyActionFormsEventArgs: a Windows Forms key event of a view, with what happened and the modifiers held.
using System.Windows.Forms;
using System.Windows.Input;

namespace Brimerel.MethodEditor.Link.Toolbox
{
    /// <summary>
    /// A key event of a view: the forms key data, the kind of action and the modifier keys held.
    /// </summary>
    public abstract class KeyActionFormsEventArgs : KeyEventArgs
    {
        /// <summary>
        /// What happened to the key or the view. Leave and LeaveView both mean that the view lost
        /// the focus.
        /// </summary>
        public enum KeyAction
        {
            Down,
            Up,
            Leave,
            LeaveView = Leave
        }

        protected KeyActionFormsEventArgs(Keys keyData) : base(keyData)
        {
        }

        public abstract ModifierKeys KeysPressed { get; }
        public abstract KeyAction Action { get; }
    }
}
