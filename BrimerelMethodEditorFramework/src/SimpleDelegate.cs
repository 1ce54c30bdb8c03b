// SimpleDelegate: a callback that takes one argument and returns one result, as DelayedChange and BeginInvoke use it.
namespace Brimerel.MethodEditor.Framework
{
    /// <summary>
    /// A callback with one argument and one result; the callers pass null and ignore the result.
    /// </summary>
    public delegate object SimpleDelegate(object arg);
}
