// EssentialEdit: flags tested against a table's essential columns.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// Tested as an int against TableField masks. MSn is the m/z column: a table with it sorts an
    /// MSX group by m/z, one without it by delta m/z.
    /// </summary>
    public enum EssentialEdit
    {
        MSn = (int)TableField.Number
    }
}
