/*
 * An immutable pairing of a display name with a decimal value, plus static helpers that build
 * lists of such pairings, concatenate lists and find the name for a value. Lists keep insertion
 * order, and the lookup returns the first match.
 */
using System;
using System.Collections.Generic;
using Brimerel.MethodEditor.Link.PropertyGrids;

namespace Brimerel.MethodEditor.Generic
{
	public class ValueReplacement : IValueReplacement
	{
		private bool m_isAbsoluteValue;
		private string m_name;
		private StringComparison m_comparer;
		private decimal m_value;

		public ValueReplacement(string name, StringComparison comparer, decimal value, bool isAbsoluteValue)
		{
			m_isAbsoluteValue = isAbsoluteValue;
			m_name = name;
			m_comparer = comparer;
			m_value = value;
		}

		/// <summary>
		/// Defaults to an absolute value.
		/// </summary>
		public ValueReplacement(string name, StringComparison comparer, decimal value)
			: this(name, comparer, value, true)
		{}

		/// <summary>
		/// Defaults to current-culture, case-insensitive name comparison and an absolute value;
		/// Unit's default is invariant-culture instead.
		/// </summary>
		public ValueReplacement(string name, decimal value)
			: this(name, StringComparison.CurrentCultureIgnoreCase, value, true)
		{}

		/// <summary>
		/// Copies the four property values of another replacement into a new object.
		/// </summary>
		public ValueReplacement(IValueReplacement replacement)
			: this(replacement.Name, replacement.NameComparer, replacement.Value, replacement.IsAbsoluteValue)
		{
		}

		/// <summary>
		/// Every name in both arrays maps to the same value; value 0 with ["Off"] and
		/// ["None","Disabled"] gives three entries, all 0. Null arrays are skipped.
		/// </summary>
		public static IList<IValueReplacement> From(decimal value, string[] replacement1, string[] replacement2)
		{
			IList<IValueReplacement> list = new List<IValueReplacement>();
			if (replacement1 != null)
			{
				foreach (string name in replacement1)
					list.Add(new ValueReplacement(name, value));
			}
			if (replacement2 != null)
			{
				foreach (string name in replacement2)
					list.Add(new ValueReplacement(name, value));
			}
			return list;
		}

		/// <summary>
		/// Concatenates the lists in order and skips null ones; duplicates are kept, and the same
		/// entry objects are reused, not copied.
		/// </summary>
		public static IList<IValueReplacement> Merge(params IList<IValueReplacement>[] replacements)
		{
			IList<IValueReplacement> list = new List<IValueReplacement>();
			foreach (IList<IValueReplacement> collection in replacements)
			{
				if (collection != null)
				{
					foreach (IValueReplacement replacement in collection)
						list.Add(replacement);
				}
			}
			return list;
		}

		/// <summary>
		/// The first entry whose Value equals the given value wins. The comparison is decimal
		/// equality, so 1.0m matches 1m.
		/// </summary>
		public static string Get(IList<IValueReplacement> list, decimal? value, out bool isAbsolute)
		{
			isAbsolute = false;
			if (value == null || list == null)
				return null;
			foreach (IValueReplacement e in list)
			{
				if (e.Value == value.Value)
				{
					isAbsolute = e.IsAbsoluteValue;
					return e.Name;
				}
			}
			return null;
		}

		public string Name
		{
			get
			{
				return m_name;
			}
		}

		public StringComparison NameComparer
		{
			get
			{
				return m_comparer;
			}
		}

		public decimal Value
		{
			get
			{
				return m_value;
			}
		}

		public bool IsAbsoluteValue
		{
			get
			{
				return m_isAbsoluteValue;
			}
		}
	}
}
