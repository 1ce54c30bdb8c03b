// ITableInclusion: the inclusion list of a method.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// The inclusion list.
    /// </summary>
    public interface ITableInclusion : ITable, INode
    {
    }
}
