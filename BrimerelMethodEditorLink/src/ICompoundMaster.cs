// ICompoundMaster: an action that holds further actions as its compound, shown expanded or collapsed.
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// An action with compound children.
    /// </summary>
    public interface ICompoundMaster : IAction
    {
        ISignallingList<IAction> CompoundChildren { get; }
        bool Expanded { get; set; }

        bool CanExpand();
        bool CanCollapse();
        bool AcceptsInCompound(IAction child);
    }
}
