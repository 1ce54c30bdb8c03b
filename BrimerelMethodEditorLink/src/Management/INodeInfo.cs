// INodeInfo: a node offered in the toolbox as a tool or template, with the texts and icon shown for it.
using System.Drawing;

namespace Brimerel.MethodEditor.Link.Management
{
    /// <summary>
    /// A tool or template of the toolbox. Null texts and icon fall back to the node's own.
    /// </summary>
    public interface INodeInfo
    {
        IActivityNode Node { get; }
        string Name { get; }
        string Description { get; }
        Icon Icon { get; }
        string[] TemplateType { get; }
        bool Visible { get; }
    }
}
