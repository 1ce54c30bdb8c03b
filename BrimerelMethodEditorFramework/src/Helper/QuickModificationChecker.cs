/*
 * Decides whether a node tree holds changes, stopping at the first modified node. Nodes that
 * implement IQuickModificationDetection answer directly. Every other node appends audit
 * differences to one shared Cfr21Entry list. That list is created lazily and passed by reference,
 * so later nodes reuse it.
 */
namespace Brimerel.MethodEditor.Framework.Helper
{
	#region using

	using System.Collections.Generic;

	using Brimerel.MethodEditor.Link;
	using Brimerel.MethodEditor.Link.Data;

	#endregion // using

	internal static class QuickModificationChecker
	{
		#region methods

		/// <summary>
		/// An IAction is checked leaves first, then children, then compound children if it is also
		/// an ICompoundMaster. Otherwise an IActivityNode is checked children first, then leaves.
		/// Any other node yields false.
		/// </summary>
		private static bool AreChildrenModified (INode node, ref List<Cfr21Entry> diffs)
		{
			var activity  = node as IActivityNode;
			var action    = node as IAction;
			var master    = node as ICompoundMaster;

			if (action != null)
			{
				foreach (var leaf in action.Leaves)
				{
					if (IsModified (leaf, ref diffs))
					{	// EXIT
						return true;
					}
				}

				foreach (var child in action.Children)
				{
					if (IsModified (child, ref diffs))
					{	// EXIT
						return true;
					}
				}

				if (master != null)
				{
					foreach (var comp in master.CompoundChildren)
					{
						if (IsModified (comp, ref diffs))
						{	// EXIT
							return true;
						}
					}
				}
			}
			else
			{
				if (activity != null)
				{
					foreach (var child in activity.Children)
					{
						if (IsModified (child, ref diffs))
						{	// EXIT
							return true;
						}
					}
					foreach (var leaf in activity.Leaves)
					{
						if (IsModified (leaf, ref diffs))
						{	// EXIT
							return true;
						}
					}
				}
			}

			return false;
		}


		internal static bool AreChildrenModified (INode node, List<Cfr21Entry> diffs)
		{
			return AreChildrenModified (node, ref diffs);
		}

		internal static bool AreChildrenModified (INode node)
		{
			List<Cfr21Entry>	diffs = null;
			return AreChildrenModified (node, ref diffs);
		}

		internal static bool	IsModified (INode node, ref List<Cfr21Entry> diffs)
		{
			// The quick flag is trusted as is, and no audit entries are collected for such a node.
			var mod = node as IQuickModificationDetection;
			if (mod != null)
			{	// EXIT
				return mod.QuickIsModified;
			}

			//
			// Outdated!!
			//
			if (diffs == null)
			{
				// Created only on first need, so a tree where every node answers quickly allocates
				// no list.
				diffs = new List<Cfr21Entry>(1000);
			}
			node.GetStorageState (Cfr21Entry.Type.Audit, diffs, Cfr21Entry.Type.None);
			// Any audit entry in the list counts as a modification.
			return diffs.Count > 0;
		}
		#endregion // methods
	}
}
