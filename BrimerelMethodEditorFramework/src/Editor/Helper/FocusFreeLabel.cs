// FocusFreeLabel: a label that never takes the focus or hands it on, for captions laid over other controls.
using System.Windows.Forms;

namespace Brimerel.MethodEditor.Framework.Editor.Helper
{
    /// <summary>
    /// A label that is no tab stop and has no mnemonic, so that it never moves the focus.
    /// </summary>
    public class FocusFreeLabel : Label
    {
        public FocusFreeLabel()
        {
            TabStop = false;
            UseMnemonic = false;
        }
    }
}
