// CopyOperation: how imported or pasted rows are put into a table.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// Replace puts the rows in: a single pasted cell goes into the current cell, anything else replaces
    /// the whole table content.
    /// </summary>
    public enum CopyOperation
    {
        Replace,

        /// <summary>Replace under the name that the list view's import and paste use.</summary>
        InsertOverwrite = Replace
    }
}
