// IFactory: a plug-in's factory of the nodes that it offers to the editor.
using System.Collections.Generic;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Link.Management
{
    /// <summary>
    /// Creates the tools and templates of an instrument, once the editor has handed it its toolbox.
    /// </summary>
    public interface IFactory
    {
        string Name { get; }
        IList<INodeInfo> GetNodes();
        IToolbox Toolbox { get; set; }
    }
}
