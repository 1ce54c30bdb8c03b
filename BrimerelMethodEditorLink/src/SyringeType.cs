// SyringeType: the kind of syringe a syringe pump holds.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// The syringe kinds. Hamilton and Unimetrics offer their standard volumes, Other takes a
    /// free inner diameter.
    /// </summary>
    public enum SyringeType
    {
        BD,
        Hamilton,
        Unimetrics,
        Other,
        Custom
    }
}
