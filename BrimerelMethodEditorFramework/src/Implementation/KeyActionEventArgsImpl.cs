/*
 * Wraps a Forms key event as a KeyActionFormsEventArgs that carries a key action, translating its
 * Alt, Shift and Control flags into WPF ModifierKeys.
 */
using System;
using System.Windows.Forms;
using System.Windows.Input;

using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Framework.Implementation
{
    /// <summary>
    /// Slim Down KeyActionFormsEventArgs implementation
    /// </summary>
    class KeyActionEventArgsImpl : KeyActionFormsEventArgs
    {
        private KeyAction           m_action;
        private ModifierKeys        m_keys;
        private bool                m_handled;

        internal KeyActionEventArgsImpl(KeyAction action, System.Windows.Forms.KeyEventArgs keyArgs) : base(keyArgs.KeyData)
        {
            m_action = action;
            m_handled = keyArgs.Handled;
            m_keys = ModifierKeys.None;
            // Modifiers is inherited from the base built from the same KeyData; each flag present
            // adds its ModifierKeys value. Example: Ctrl+Shift+S yields Shift | Control.
            Keys k = Modifiers;
            if( (k & Keys.Alt) != 0 )
                m_keys |= ModifierKeys.Alt;
            if( (k & Keys.Shift) != 0 )
                m_keys |= ModifierKeys.Shift;
            if( (k & Keys.Control) != 0 )
                m_keys |= ModifierKeys.Control;
        }

        public override ModifierKeys KeysPressed
        {
            get { return m_keys; }
        }
        public override KeyActionFormsEventArgs.KeyAction Action
        {
            get { return m_action; }
        }
    }
}
