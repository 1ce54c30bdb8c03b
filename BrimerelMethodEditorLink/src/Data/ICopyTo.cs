// ICopyTo: an object that copies its content into another of its kind.
namespace Brimerel.MethodEditor.Link.Data
{
    /// <summary>
    /// Copies this object's content into other.
    /// </summary>
    public interface ICopyTo<T>
    {
        void CopyTo(T other);
    }
}
