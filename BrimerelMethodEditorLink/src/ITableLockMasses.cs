// ITableLockMasses: the lock mass list of a method.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// Marks the lock mass list.
    /// </summary>
    public interface ITableLockMasses
    {
    }
}
