// ITableView: the view of a table, fed by an ITableData.
using System.Collections.Generic;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Views;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// A grid that shows a table's rows and columns and takes its data from DataProvider.
    /// </summary>
    public interface ITableView
    {
        ITableData DataProvider { set; }
        IToolbox Toolbox { get; set; }
        TableField VisibleColumns { set; }
        bool UserMayAddRows { get; set; }
        bool Editable { get; set; }
        int RowCount { get; set; }
        int EditingRow { get; }
        int FocusRow { get; }

        void Initialize(IList<IColumnInfo> list);
        IEnumerable<ITableColumnInfo> GetVisibleColumns();
        IEnumerable<ITableColumnInfo> GetColumns();
        void Clear();
        void FinalizeEditing();
        void Invalidate(int startingRow, int endingRow);
        void Invalidate(TableField column);
        bool Save();
    }
}
