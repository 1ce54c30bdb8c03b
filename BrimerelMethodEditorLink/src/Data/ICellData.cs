// ICellData: the content of one table cell.
namespace Brimerel.MethodEditor.Link.Data
{
    /// <summary>
    /// A cell's value and its text in the current and in the invariant culture.
    /// </summary>
    public interface ICellData
    {
        string Text { get; }
        string InvariantText { get; }
        object Data { get; }
    }
}
