// ListViewFlickerFree: a list view that paints through a buffer, so that it does not flicker while its items change.
using System.Windows.Forms;

namespace Brimerel.MethodEditor.Framework.Editor.Helper
{
    /// <summary>
    /// A double-buffered list view.
    /// </summary>
    public class ListViewFlickerFree : ListView
    {
        public ListViewFlickerFree()
        {
            DoubleBuffered = true;
        }
    }
}
