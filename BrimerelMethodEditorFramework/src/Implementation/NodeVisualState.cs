/*
 * Keeps the selected, hovered and compound flags of a node in one ActivityNodeState value, and
 * each boolean property reads or sets its own bit through State.
 */
namespace Brimerel.MethodEditor.Framework.Implementation
{
    using Brimerel.MethodEditor.Link;

    internal class NodeVisualState : INodeVisualState
    {
        private IActivityNode m_parent;
        private ActivityNodeState m_state;
        internal NodeVisualState(IActivityNode parent) { m_parent = parent; }

        #region INodeVisualState Members

        public bool Selected { get { return (State & ActivityNodeState.Selected) != 0; }
            set { if (value) State |= ActivityNodeState.Selected; else State &= ~ActivityNodeState.Selected; }
        }

        public bool Hovered
        {
            get { return (State & ActivityNodeState.Hovered) != 0; }
            set { if (value) State |= ActivityNodeState.Hovered; else State &= ~ActivityNodeState.Hovered; }
        }

        public bool Compound
        {
            get { return (State & ActivityNodeState.Compound) != 0; }
            set { if (value) State |= ActivityNodeState.Compound; else State &= ~ActivityNodeState.Compound; }
        }

        /// <summary>
        /// The parent is told to refresh only when the value really changes, so setting Selected to
        /// true on an already selected node triggers no refresh. A null parent gets no notice.
        /// </summary>
        public ActivityNodeState State { get { return m_state; } set { if (value != State) { m_state = value; 
            if (m_parent != null) m_parent.FireRefreshNeeded(); } } }

        #endregion
    }
}
