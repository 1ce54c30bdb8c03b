// ITable: a table of the method, e.g. the inclusion list, with its view.
using System.Collections.Generic;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// A table presenter, a leaf of the method: the table's data and the view that shows it.
    /// </summary>
    public interface ITable : ITableData, INode
    {
        ITableView View { get; set; }

        /// <summary>
        /// The columns of the table.
        /// </summary>
        IList<IColumnInfo> GetInfo();
    }
}
