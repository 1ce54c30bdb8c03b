// IGanttItem: a node shown as a bar in the Gantt view.
using System.Drawing;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// A bar of the Gantt view: its time range and its looks. RefreshNeeded tells the view to
    /// repaint it.
    /// </summary>
    public interface IGanttItem : INode
    {
        IRange Runtime { get; }
        Color FillColor { get; }
        Color TextColor { get; }
        string GanttDescription { get; }
    }
}
