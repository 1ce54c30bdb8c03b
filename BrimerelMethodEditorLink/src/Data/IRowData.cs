// IRowData: the cells of one table row.
using System.Collections.Generic;

namespace Brimerel.MethodEditor.Link.Data
{
    /// <summary>
    /// A row's cells, keyed by their column.
    /// </summary>
    public interface IRowData
    {
        IDictionary<TableField, ICellData> ColumnData { get; }
    }
}
