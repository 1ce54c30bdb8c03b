// IAction: a node of the method tree below the method: segments and experiments.
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// A node of the method tree whose parent and children are actions.
    /// </summary>
    public interface IAction : IActivityNode
    {
        new IAction Parent { get; set; }
        new ISignallingList<IAction> Children { get; }
        ICompoundMaster CompoundMaster { get; set; }

        bool Accepts(INode orphan);
        bool CanLinkTo(IAction parentCandidate);
        void LinkTo(IAction parentCandidate);
    }
}
