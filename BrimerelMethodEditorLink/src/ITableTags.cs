// ITableTags: the mass tag list of a method.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// Marks the mass tag list.
    /// </summary>
    public interface ITableTags
    {
    }
}
