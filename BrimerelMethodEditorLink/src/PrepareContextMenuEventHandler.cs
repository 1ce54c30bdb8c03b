// PrepareContextMenuEventHandler: lets listeners fill or cancel the context menu of a node or view.
using System.Collections.Generic;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// Handles the preparation of a context menu at a position; setting cancel suppresses it.
    /// </summary>
    public delegate void PrepareContextMenuEventHandler(object sender, IPosition position, IList<IMenuItem> menu, ref bool cancel);
}
