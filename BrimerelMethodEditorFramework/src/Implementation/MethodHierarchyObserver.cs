// MethodHierarchyObserver: base of the classes that follow the nodes entering and leaving the toolbox's method tree.
using System;
using System.Collections.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Framework.Implementation
{
    /// <summary>
    /// Watches the children, compound children and leaves of the toolbox's method, found when the
    /// observer is created, and of every node below it. When nodes are linked into or removed from
    /// the tree, AddedNodes or RemovedNodes gets each of them together with all nodes below it, the
    /// node first. Dispose stops the watching.
    /// </summary>
    internal abstract class MethodHierarchyObserver : IDisposable
    {
        private Toolbox m_toolbox;

        /// <summary>
        /// The nodes whose lists are watched.
        /// </summary>
        private HashSet<INode> m_observed = new HashSet<INode>();

        protected MethodHierarchyObserver(Toolbox toolbox)
        {
            m_toolbox = toolbox;
            IMethod method = toolbox.GetMethod();
            if (method != null)
            {
                List<INode> nodes = new List<INode>();
                Collect(method, nodes);
                Observe(nodes);
            }
        }

        protected Toolbox Toolbox
        {
            get { return m_toolbox; }
        }

        /// <summary>
        /// Called after nodes entered the tree.
        /// </summary>
        protected abstract void AddedNodes(IList<INode> nodes);

        /// <summary>
        /// Called after nodes left the tree.
        /// </summary>
        protected abstract void RemovedNodes(IList<INode> nodes);

        public void Dispose()
        {
            foreach (INode node in m_observed)
            {
                Hook(node, false);
            }
            m_observed.Clear();
        }

        private void Actions_Changed(object sender, ISignallingListEventArgs<IAction> e)
        {
            Apply(e.Removed, e.Added);
        }

        private void ActivityNodes_Changed(object sender, ISignallingListEventArgs<IActivityNode> e)
        {
            Apply(e.Removed, e.Added);
        }

        private void Nodes_Changed(object sender, ISignallingListEventArgs<INode> e)
        {
            Apply(e.Removed, e.Added);
        }

        /// <summary>
        /// Removals are handled before additions, so a node that moved within one change ends up
        /// watched.
        /// </summary>
        private void Apply<T>(IList<T> removed, IList<T> added) where T : INode
        {
            if (removed.Count > 0)
            {
                List<INode> nodes = new List<INode>();
                foreach (T node in removed)
                {
                    Collect(node, nodes);
                }
                foreach (INode node in nodes)
                {
                    if (m_observed.Remove(node))
                    {
                        Hook(node, false);
                    }
                }
                RemovedNodes(nodes);
            }
            if (added.Count > 0)
            {
                List<INode> nodes = new List<INode>();
                foreach (T node in added)
                {
                    Collect(node, nodes);
                }
                Observe(nodes);
                AddedNodes(nodes);
            }
        }

        private void Observe(List<INode> nodes)
        {
            foreach (INode node in nodes)
            {
                if (m_observed.Add(node))
                {
                    Hook(node, true);
                }
            }
        }

        /// <summary>
        /// Adds the node and all nodes below it, the node first, then its compound children, its
        /// children and its leaves. Lists that a disposed node no longer has are skipped.
        /// </summary>
        private static void Collect(INode node, List<INode> nodes)
        {
            if (node == null)
            {
                return;
            }
            nodes.Add(node);
            ICompoundMaster master = node as ICompoundMaster;
            if (master != null && master.CompoundChildren != null)
            {
                foreach (IAction child in master.CompoundChildren)
                {
                    Collect(child, nodes);
                }
            }
            IActivityNode activity = node as IActivityNode;
            if (activity == null)
            {
                return;
            }
            IAction action = node as IAction;
            if (action != null)
            {
                if (action.Children != null)
                {
                    foreach (IAction child in action.Children)
                    {
                        Collect(child, nodes);
                    }
                }
            }
            else if (activity.Children != null)
            {
                foreach (IActivityNode child in activity.Children)
                {
                    Collect(child, nodes);
                }
            }
            if (activity.Leaves != null)
            {
                foreach (INode leaf in activity.Leaves)
                {
                    Collect(leaf, nodes);
                }
            }
        }

        /// <summary>
        /// Subscribes to or unsubscribes from the lists of one node.
        /// </summary>
        private void Hook(INode node, bool subscribe)
        {
            ICompoundMaster master = node as ICompoundMaster;
            if (master != null && master.CompoundChildren != null)
            {
                if (subscribe)
                    master.CompoundChildren.Changed += Actions_Changed;
                else
                    master.CompoundChildren.Changed -= Actions_Changed;
            }
            IActivityNode activity = node as IActivityNode;
            if (activity == null)
            {
                return;
            }
            IAction action = node as IAction;
            if (action != null)
            {
                if (action.Children != null)
                {
                    if (subscribe)
                        action.Children.Changed += Actions_Changed;
                    else
                        action.Children.Changed -= Actions_Changed;
                }
            }
            else if (activity.Children != null)
            {
                if (subscribe)
                    activity.Children.Changed += ActivityNodes_Changed;
                else
                    activity.Children.Changed -= ActivityNodes_Changed;
            }
            if (activity.Leaves != null)
            {
                if (subscribe)
                    activity.Leaves.Changed += Nodes_Changed;
                else
                    activity.Leaves.Changed -= Nodes_Changed;
            }
        }
    }
}
