// IPaintForms: paints a node, its icon and its links with Windows Forms graphics.
using System.Drawing;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// Paints a node. Painted areas are excluded from region.
    /// </summary>
    public interface IPaintForms
    {
        void PaintLink(Graphics g, IActivityNode parent, IActivityNode child, Region region, decimal scale);
        void PaintItem(Graphics g, IActivityNode node, Region region, decimal scale);
        void PaintIcon(Graphics g, IActivityNode node, IArea position, INodeVisualState state, decimal scale);
    }
}
