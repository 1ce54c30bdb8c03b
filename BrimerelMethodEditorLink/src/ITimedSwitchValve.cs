// ITimedSwitchValve: a timed divert valve.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// A timed divert valve; Element tells which valve it is.
    /// </summary>
    public interface ITimedSwitchValve
    {
        EditorElements Element { get; }
    }
}
