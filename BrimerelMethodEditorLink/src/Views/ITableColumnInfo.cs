// ITableColumnInfo: the description of a column as a table view shows it.
using System.ComponentModel;

namespace Brimerel.MethodEditor.Link.Views
{
    /// <summary>
    /// A column of a table view: its field, texts, position and converter.
    /// </summary>
    public interface ITableColumnInfo
    {
        TableField Column { get; }
        bool Visible { get; }
        bool Required { get; }
        string Name { get; }
        string Unit { get; }
        string Header { get; }
        string Tooltip { get; }
        string[] AcceptedHeaderNames { get; }
        int CoreIndex { get; }
        int VisibleIndex { get; }
        TypeConverter Converter { get; }
    }
}
