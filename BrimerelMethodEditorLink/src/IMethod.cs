// IMethod: the root of the method tree; its children are segments.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// The method, the root action.
    /// </summary>
    public interface IMethod : IAction
    {
    }
}
