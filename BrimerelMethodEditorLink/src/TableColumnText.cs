// TableColumnText: the texts that describe a table column.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// Keys of a column's texts. Header is also the XML name; Caption, with CaptionUnit, is the
    /// invariant name used in audit entries and summaries; Cell, with CellUnit, is the short
    /// display name; ExtHeaderUnit is the display name with its unit.
    /// </summary>
    public enum TableColumnText
    {
        Header,
        Unit,
        Cell,
        CellUnit,
        Caption,
        CaptionUnit,
        ExtHeaderUnit,
        ExtCaptionUnit,
        ToolTip,

        XmlName = Header,
        Xml = Header,
        Title = ExtHeaderUnit,
        ShortTitle = Cell,
        /// <summary>The short name in the table.</summary>
        Table = Cell,
        /// <summary>The display name with its unit.</summary>
        PerformanceIndicator = ExtHeaderUnit,
        Tooltip = ToolTip,
        ShortUnit = CellUnit,
        Name = Caption,
        HeaderLink = Caption,
        Description = Caption,
        ColumnName = CaptionUnit
    }
}
