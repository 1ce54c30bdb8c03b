// IActivityNode: a node that is drawn in the sketch, with children, leaves and a layout.
using System;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// A node of the sketch: it has children and leaves, lays itself out and paints itself.
    /// </summary>
    public interface IActivityNode : INode
    {
        event EventHandler LayoutNeeded;

        string UserName { get; set; }
        ISignallingList<IActivityNode> Children { get; }
        ISignallingList<INode> Leaves { get; }
        IArea CoreBounds { get; }
        IArea Bounds { get; }
        IPaintForms Painter { get; }
        INodeVisualState State { get; }

        new IActivityNode CreateNewInstance();
        void CopyTo(IActivityNode target);

        void Layout(IPosition upperLeft);
        IActivityNode HitTest(IPosition position);
    }
}
