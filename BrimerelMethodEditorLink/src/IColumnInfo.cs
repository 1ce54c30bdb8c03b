// IColumnInfo: what a table presenter tells its view about one column.
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// A column's field, value type, converter, editor and texts.
    /// </summary>
    public interface IColumnInfo
    {
        TableField Field { get; }
        Type ValueType { get; }
        TypeConverter GuiConverter { get; }
        UITypeEditor FormsEditor { get; }

        string GetTableColumnText(CultureInfo culture, TableColumnText portion);
        string[] GetAcceptedHeaderNames(CultureInfo culture);
    }
}
