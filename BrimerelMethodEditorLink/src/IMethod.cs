// IMethod: the root of the method tree; its children are segments.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// The method, the root action.
    /// </summary>
    public interface IMethod : IAction
    {
        /// <summary>
        /// The first child of type T, or the default of T when there is none.
        /// </summary>
        T FindChild<T>();

        /// <summary>
        /// The first leaf of type T, or the default of T when there is none.
        /// </summary>
        T FindLeaf<T>();
    }
}
