// CopyOperation: how imported or pasted rows are put into a table.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// Replace swaps the whole table content; InsertOverwrite writes the rows at the current cell.
    /// </summary>
    public enum CopyOperation
    {
        Replace,
        InsertOverwrite
    }
}
