// ITableExclusion: the exclusion list of a method.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// The exclusion list.
    /// </summary>
    public interface ITableExclusion : ITable, INode
    {
    }
}
