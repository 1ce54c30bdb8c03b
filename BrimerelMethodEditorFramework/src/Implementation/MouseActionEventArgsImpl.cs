/*
 * Converts a Windows Forms mouse event into the toolbox's mouse event arguments, adding the button
 * action the caller passes and the modifier keys currently held.
 */
namespace Brimerel.MethodEditor.Framework.Implementation
{
    using Brimerel.MethodEditor.Link.Toolbox;
    using System;
    using System.Windows.Input;

    internal class MouseActionEventArgsImpl : MouseActionFormsEventArgs
    {
        MouseActionFormsEventArgs.ButtonAction m_action;
        ModifierKeys m_keys;

        internal MouseActionEventArgsImpl(ButtonAction action, System.Windows.Forms.MouseEventArgs mouseArgs)
            : base(mouseArgs.Button, mouseArgs.Clicks, new Position(mouseArgs.Location), mouseArgs.Delta)
        {
            m_action = action;
            m_keys = ModifierKeys.None;
            // Control.ModifierKeys reads the keyboard state when these arguments are built, not
            // when the mouse event occurred. Only Alt, Shift and Control carry over, so Ctrl+Shift
            // becomes Shift | Control.
            var k = System.Windows.Forms.Control.ModifierKeys;
            if ((k & System.Windows.Forms.Keys.Alt) != System.Windows.Forms.Keys.None)
                m_keys |= ModifierKeys.Alt;
            if ((k & System.Windows.Forms.Keys.Shift) != System.Windows.Forms.Keys.None)
                m_keys |= ModifierKeys.Shift;
            if ((k & System.Windows.Forms.Keys.Control) != System.Windows.Forms.Keys.None)
                m_keys |= ModifierKeys.Control;
        }

        public override ModifierKeys KeysPressed { get { return m_keys; } }
        public override ButtonAction Action { get { return m_action; } }
    }
}
