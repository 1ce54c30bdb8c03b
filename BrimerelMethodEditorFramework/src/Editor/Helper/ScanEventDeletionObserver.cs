/*
 * Keeps the toolbox's scan-event and core-event selection lists free of nodes removed from the
 * method hierarchy, and ignores added nodes. A list that is null is skipped. Matching nodes are
 * collected first and then removed with one RemoveRange call per list.
 */
using System.Collections.Generic;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Link;

namespace Brimerel.MethodEditor.Framework.Editor.Helper
{
	internal class ScanEventDeletionObserver : MethodHierarchyObserver
	{
		internal ScanEventDeletionObserver(Toolbox toolbox)
			: base(toolbox)
		{
		}

		protected override void AddedNodes(IList<INode> nodes)
		{
		}

		protected override void RemovedNodes(IList<INode> nodes)
		{
			if (nodes == null)
			{
				return;
			}

			var scanEvents = Toolbox.ScanEventSelectionList;
			if (scanEvents != null)
			{
				List<object> removed = new List<object>();
				foreach (INode node in nodes)
				{
					if (scanEvents.Contains(node))
					{
						removed.Add(node);
					}
				}

				scanEvents.RemoveRange(removed);
			}

			var coreEvents = Toolbox.CoreEventSelectionList;
			if (coreEvents != null)
			{
				List<ITimedAction> removed = new List<ITimedAction>();
				foreach (INode node in nodes)
				{
					// Only nodes that are also ITimedAction are checked against the core-event
					// list, so other nodes are skipped.
					if (node is ITimedAction coreEvent && coreEvents.Contains(coreEvent))
					{
						removed.Add(coreEvent);
					}
				}

				coreEvents.RemoveRange(removed);
			}
		}
	}
}
