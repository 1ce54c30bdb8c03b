// IParentNode: a property page that belongs to a node.
namespace Brimerel.MethodEditor.Link.PropertyGrids
{
    /// <summary>
    /// The content shown in a property grid for a node.
    /// </summary>
    public interface IParentNode
    {
        object Node { get; }
    }
}
