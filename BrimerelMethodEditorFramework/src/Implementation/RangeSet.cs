using System;
using System.Collections.Generic;

using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Framework.Implementation
{
    /// <summary>
    /// A range set is a collection of ranges where each range represents a distinct inteval.
    /// A value can be tested against the collection to determine if its value is within one of
    /// the defined ranges.
    /// </summary>
    public class RangeSet
    {
        /// <summary>
        /// Kept sorted by Start. Union merges entries that overlap or touch, so stored entries of
        /// positive width are separated by real gaps.
        /// </summary>
        private List<IRange> m_list = new List<IRange>();

        /// <summary>
        /// Default constructor.
        /// </summary>
        public RangeSet()
        {

        }

        /// <summary>
        /// Adds a range to the set.
        /// </summary>
        /// <param name="r">A range.</param>
        /// <remarks>If the new range intersects any other ranges in the set, the overlapping ranges will be combined.</remarks>
        public void Union(IRange r)
        {
            int start;
            // Finds the first entry starting at or after r.Start; this is where r will be
            // inserted.
            for (start = 0; start < m_list.Count; start++)
            {
                if (m_list[start].Start >= r.Start)
                {
                    break;
                }
            }

            if (start > 0)
            {
                // Only the immediately preceding entry can reach r, since every earlier one ends
                // before it starts. Using >= merges an entry that only touches r.
                if (m_list[start - 1].End >= r.Start)
                {
                    r = r.Union(m_list[start - 1]);
                    m_list.RemoveAt(start - 1);
                    start--;
                }
            }

            while (start < m_list.Count)
            {
                // Entries starting exactly at r.End are merged too. For example, a set {[0 - 2],
                // [5 - 8]} united with [1 - 6] becomes {[0 - 8]}.
                if (m_list[start].Start > r.End)
                {
                    break;
                }

                r = r.Union(m_list[start]);
                m_list.RemoveAt(start);
            }

            // Inserting at the scan position keeps the list sorted by Start.
            m_list.Insert(start, r);
        }

        /// <summary>
        /// Determines if the range set has any range that intersects the passed
        /// in range.
        /// </summary>
        /// <param name="r">The range.</param>
        /// <returns>Returns a bool</returns>
        public bool IntersectsWith(IRange r)
        {
            foreach (Range range in m_list)
            {
                if (range.IntersectsWith(r))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the intersections of all ranges in the set with the passed in range.
        /// </summary>
        /// <param name="r">The range.</param>
        /// <remarks>If there are no intersections the a range reversed will be returned.</remarks>
        /// <returns>Returns an IRange.</returns>
        public IRange Intersection(IRange r)
        {
            // The result spans all overlaps, including the gaps between them. For example {[0 -
            // 2], [5 - 8]} with [1 - 6] gives [1 - 6], not two pieces.
            IRange result = null;
            IRange inter;

            foreach (IRange range in m_list)
            {
                inter = range.Intersection(r);
                if (inter.Exists)
                {
                    if (result == null)
                    {
                        result = inter;
                    }
                    else
                    {
                        result = result.Union(inter);
                    }
                }
            }

            if (result != null)
            {
                return result;
            }
            
            // With no overlap, the reversed input is returned, so Exists is false for it. An empty
            // set always takes this path.
            return r.Reverse();
        }
    }
}
