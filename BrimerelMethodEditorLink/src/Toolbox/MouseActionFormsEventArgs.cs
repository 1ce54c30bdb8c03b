// MouseActionFormsEventArgs: a Windows Forms mouse event of a view, in the editor's coordinates.
using System;
using System.Windows.Forms;
using System.Windows.Input;

namespace Brimerel.MethodEditor.Link.Toolbox
{
    /// <summary>
    /// A mouse event of a view: button, clicks, position, wheel delta, the kind of action and the
    /// modifier keys held.
    /// </summary>
    public abstract class MouseActionFormsEventArgs : EventArgs
    {
        /// <summary>
        /// What the mouse did. Down and ButtonDown, Up and ButtonUp are the same action.
        /// </summary>
        public enum ButtonAction
        {
            ButtonDown,
            Down = ButtonDown,
            ButtonUp,
            Up = ButtonUp,
            Move,
            Wheel,
            Click,
            DoubleClick,
            EnterView,
            LeaveView
        }

        private MouseButtons m_button;
        private int m_clicks;
        private IPosition m_position;
        private int m_delta;

        protected MouseActionFormsEventArgs(MouseButtons button, int clicks, IPosition position, int delta)
        {
            m_button = button;
            m_clicks = clicks;
            m_position = position;
            m_delta = delta;
        }

        public MouseButtons Button { get { return m_button; } }
        public int Clicks { get { return m_clicks; } }
        public decimal X { get { return m_position.X; } }
        public decimal Y { get { return m_position.Y; } }
        public int Delta { get { return m_delta; } }

        public abstract ModifierKeys KeysPressed { get; }
        public abstract ButtonAction Action { get; }
    }
}
