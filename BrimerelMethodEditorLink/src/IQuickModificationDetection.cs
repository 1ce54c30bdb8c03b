// IQuickModificationDetection: tells cheaply whether a node changed since it was last stored.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// A quick check for changes since the last stored state.
    /// </summary>
    public interface IQuickModificationDetection
    {
        bool QuickIsModified { get; }
    }
}
