// ITableInclusion: the inclusion list of a method.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// Marks the inclusion list.
    /// </summary>
    public interface ITableInclusion
    {
    }
}
