// ITable: a table of the method, e.g. the inclusion list, with its view.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// A table presenter: the table's data and the view that shows it.
    /// </summary>
    public interface ITable : ITableData
    {
        ITableView View { get; set; }
    }
}
