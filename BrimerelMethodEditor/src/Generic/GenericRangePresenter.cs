/*
 * Provides value equality and hash codes for UI ranges, their unit lists and lists of value
 * replacements, plus an immutable range-replacement record. Range equality checks the bounds and
 * digit count first through RelaxedEquals, then the runtime type, then the units position by
 * position. Empty lists count as null in every Equals overload, and each list hash returns 0 for
 * null or empty input, so equal values get equal hashes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Generic 
{
	internal static class RangePresenter
	{
		internal static bool Equals(MethodEditor.Link.PropertyGrids.IUiRange first, MethodEditor.Link.PropertyGrids.IUiRange second)
		{
			if (first == null && second == null)
				return true;
			// After the both-null case above, a true result here means neither range is null, so
			// the GetType calls below are safe.
			if (!RelaxedEquals(first, second))
				return false;

            // Ranges with identical bounds but different implementing classes are unequal, which
            // RelaxedEquals alone would not catch.
            if (first.GetType() != second.GetType())
                return false;

			IList<IUnit> thisUnits = first.Units;
			IList<IUnit> thatUnits = second.Units;
			// An empty unit list is treated as null, so a range with no units equals one whose
			// Units is null.
			if (null != thisUnits && 0 == thisUnits.Count)
				thisUnits = null;
			if (null != thatUnits && 0 == thatUnits.Count)
				thatUnits = null;
			if (null == thisUnits && null == thatUnits)
				return true;
			if (null == thisUnits || null == thatUnits)
				return false;
			if (thisUnits.Count != thatUnits.Count)
				return false;
			// Units are matched by index, so the same units in another order are unequal.
			for (int i = 0; i < thisUnits.Count; i++)
			{
				IUnit thisUnit = thisUnits[i];
				IUnit thatUnit = thatUnits[i];
				bool nameMiss = thisUnit.Name != thatUnit.Name ||
					thisUnit.NameComparer != thatUnit.NameComparer;
				if (nameMiss || thisUnit.Value != thatUnit.Value)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Compares only Low, High and FractionalDigits and ignores units and runtime type; one
		/// null argument gives false.
		/// </summary>
		internal static bool RelaxedEquals(MethodEditor.Link.PropertyGrids.IUiRange first, MethodEditor.Link.PropertyGrids.IUiRange second)
		{
			if (first == null && second == null)
				return true;
			if (first == null || second == null)
				return false;

			if (first.Low != second.Low)
				return false;
			if (first.High != second.High)
				return false;
			if (first.FractionalDigits != second.FractionalDigits)
				return false;
			return true;
		}

		internal static bool Equals(IList<IValueReplacement> first, IList<IValueReplacement> second)
		{
			// As with units, empty and null replacement lists compare equal, and entries are
			// matched by position.
			if (null != first && 0 == first.Count)
				first = null;
			if (null != second && 0 == second.Count)
				second = null;
			if (null == first && null == second)
				return true;
			if (null == first || null == second)
				return false;
			if (first.Count != second.Count)
				return false;
			for (int i = 0; i < first.Count; i++)
			{
				IValueReplacement thisReplacement = first[i];
				IValueReplacement thatReplacement = second[i];
				bool nameMiss = thisReplacement.Name != thatReplacement.Name ||
					thisReplacement.NameComparer != thatReplacement.NameComparer;
				bool valueMiss = thisReplacement.Value != thatReplacement.Value;
				// Replacements with the same name and value still differ if only one of them is
				// absolute.
				bool matchMiss = thisReplacement.IsAbsoluteValue !=
					thatReplacement.IsAbsoluteValue;
				if (nameMiss || valueMiss || matchMiss)
					return false;
			}
			return true;
		}

		internal static int GetHashCode(IList<IUnit> list)
		{
			if (null == list)
				return 0;
			int hashCode = 0;
			for (int i = 0; i < list.Count; i++)
			{
				IUnit entry = list[i];
				int eachHashCode = entry.Name.GetHashCode() * 4 //Do not use 1:1:1 weights, because the actual hash values may add up to cause errors. 
					+ entry.Value.GetHashCode() * 2 + entry.NameComparer.GetHashCode();
				// Each entry's weighted hash is scaled by its index, so the position an entry
				// holds affects the sum, in line with Equals comparing by position.
				hashCode += i * eachHashCode;
			}
			return hashCode;
		}

		internal static int GetHashCode(IList<IValueReplacement> list)
		{
			if (null == list)
				return 0;
			int hashCode = 0;
			for (int i = 0; i < list.Count; i++)
			{
				IValueReplacement entry = list[i];
				int eachHashCode = entry.Name.GetHashCode() * 4 //Do not use 1:1:1 weights, because the actual hash values may add up to cause errors. 
					+ entry.Value.GetHashCode() * 2 + entry.NameComparer.GetHashCode() + entry.IsAbsoluteValue.GetHashCode();
				// Weights start at 1 here, and IsAbsoluteValue is mixed in because Equals compares
				// it too.
				hashCode += ((i + 1) * eachHashCode);
			}
			return hashCode;
		}

		internal static int GetHashCode(IUiRange range)
		{
			if (null == range) return 0;
			// Bounds and digits get distinct prime weights. The runtime type is left out, which is
			// allowed because equal ranges still hash alike.
			return range.Low.GetHashCode() * 11 + range.High.GetHashCode() * 17 + range.FractionalDigits.GetHashCode() * 19 + GetHashCode(range.Units);
		}
	}

    /// <summary>
    /// Immutable: all fields are set once in the constructor and exposed only through getters, and
    /// Start and End are stored without any check on their order.
    /// </summary>
    public class RangeReplacement : IRangeReplacement
    {
        string m_name;
        StringComparison m_comparer;
        decimal m_start, m_end;
        bool m_matchDistance;
        public RangeReplacement(string name, StringComparison comparer, decimal start, decimal end, bool matchDistance)
        {
            m_name = name;
            m_comparer = comparer;
            m_start = start;
            m_end = end;
            m_matchDistance = matchDistance;
        }

        public string Name { get { return m_name; } }
        public StringComparison NameComparer { get { return m_comparer; } }
        public decimal Start { get { return m_start; } }
        public decimal End { get { return m_end; } }
        public bool MatchDistance { get { return m_matchDistance; } }
    }
}
