/*
 * Type-filtered lookups over a node tree: each pair returns either all items of one collection
 * (Leaves, Children or CompoundChildren) that are of type T, as a new list, or the first of them
 * through FirstOrDefault. A null parent yields an empty list, so the single-item versions then
 * return default(T), which is null for interface and class types. Results keep the collection's
 * order and are fresh lists, so callers may change them without touching the tree.
 */
using System.Collections.Generic;
using System.Linq;
using Brimerel.MethodEditor.Link;

namespace Brimerel.MethodEditor.Generic
{
    public static class NodeTools
    {
        public static List<T> FindLeaves<T>(IActivityNode parent)
            where T : INode
        {
            if (parent != null)
            {
                // The test "n is T" is false for null entries, so the Cast never puts null items
                // into the result.
                return new List<T>(parent.Leaves.Where(n => n is T).Cast<T>());
            }
            return new List<T>();
        }

        public static T FindLeaf<T>(IActivityNode parent)
            where T : INode
        {
            return FindLeaves<T>(parent).FirstOrDefault();
        }

        public static List<T> FindChildren<T>(IActivityNode parent)
            where T : INode
        {
            if (parent != null)
            {
                return new List<T>(parent.Children.Where(n => n is T).Cast<T>());
            }
            return new List<T>();
        }

        public static T FindChild<T>(IActivityNode parent)
            where T : INode
        {
            return FindChildren<T>(parent).FirstOrDefault();
        }

        /// <summary>
        /// Action overload; C# chooses it over the IActivityNode one by the argument's static type,
        /// which is why callers such as GlobalSettingsView cast to IAction.
        /// </summary>
        public static List<T> FindChildren<T>(IAction parent)
            where T : IAction
        {
            if (parent != null)
            {
                return new List<T>(parent.Children.Where(n => n is T).Cast<T>());
            }
            return new List<T>();
        }

        public static T FindChild<T>(IAction parent)
            where T : IAction
        {
            return FindChildren<T>(parent).FirstOrDefault();
        }

        public static List<T> FindCompounds<T>(ICompoundMaster parent)
            where T : IAction
        {
            if (parent != null)
            {
                return new List<T>(parent.CompoundChildren.Where(n => n is T).Cast<T>());
            }
            return new List<T>();
        }

        public static T FindCompound<T>(ICompoundMaster parent) where T : IAction
        {
            return FindCompounds<T>(parent).FirstOrDefault();
        }
    }
}
