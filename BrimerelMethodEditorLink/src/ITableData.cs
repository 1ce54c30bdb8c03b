// ITableData: the data side of a table that a table view reads and edits.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimerel.MethodEditor.Link.Data;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// Cell access, file and clipboard operations and the state of a table's content. Rows are
    /// the view's row indexes, columns are TableField bits.
    /// </summary>
    public interface ITableData
    {
        string Title { get; }
        string Filename { get; }
        string Suffix { get; }
        bool Dirty { get; }
        bool IsModified { get; }
        int DataRows { get; }
        int MaximumRowCount { get; }

        object CellValueNeeded(int row, TableField column, out string warning);
        void CellValuePushed(int row, TableField column, object value);
        bool GetRowDirtyState(bool proposedValue);
        void UserDeletedRows(ReadOnlyCollection<int> rows);
        void UndoUntilLastSave();
        void ToggleEditable();
        bool Sort(TableField column, bool ascendenting, ref int row);

        bool OpenFile(string filename);
        bool CheckFile(string filename);
        bool SaveFile(string filename);
        bool Export(string filename, IEnumerable<int> rows);
        bool Import(string filename, IList<int> rows, int currentCellRow, TableField currentCellColumn, CopyOperation operation, bool? reconcile);
        void Import(IList<IRowData> data, IList<int> rows, int currentCellRow, TableField currentCellColumn, CopyOperation operation, bool reconcile);
        IList<IRowData> GetData();

        bool ClipboardCopy(IEnumerable<int> rows);
        void ClipboardPaste(IList<int> rows, int currentCellRow, TableField currentCellColumn, CopyOperation operation);
    }
}
