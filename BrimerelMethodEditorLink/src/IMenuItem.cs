// IMenuItem: an entry of a context menu that nodes and views fill.
using System.Collections.Generic;
using System.Drawing;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// A context menu entry; Items holds its sub-entries.
    /// </summary>
    public interface IMenuItem
    {
        Image Image { get; }
        string Header { get; }
        IList<IMenuItem> Items { get; set; }
        bool HasCheckbox { get; }
        bool Checked { get; }
        object Tag { get; set; }

        /// <summary>
        /// Raises the item's hit event, as when the user chose it.
        /// </summary>
        void OnItemHit();
    }
}
