// BoolDelegate: a callback that takes one flag, as PropertyGridMe.DelayRefresh calls it later.
namespace Brimerel.MethodEditor.Framework.Implementation
{
    /// <summary>
    /// A callback with one flag and no result.
    /// </summary>
    public delegate void BoolDelegate(bool value);
}
