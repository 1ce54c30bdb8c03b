// ITableExclusion: the exclusion list of a method.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// Marks the exclusion list.
    /// </summary>
    public interface ITableExclusion
    {
    }
}
