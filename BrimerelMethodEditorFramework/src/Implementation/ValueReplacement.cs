/*
 * Extends Unit with a flag saying whether a named value is absolute or must be scaled by a unit
 * factor. From builds replacements from name arrays and Merge joins such lists. The two Get
 * methods map a value to its name or a name to its value, and ResolveUnit splits a trailing unit
 * name off the input and reports that unit's factor. Equality and hashing add the flag to the base
 * Unit checks.
 */
using System;
using Brimerel.MethodEditor.Link.PropertyGrids;
using System.Collections.Generic;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Framework.Implementation
{
	/// <summary>
	/// Defines an implementation of the <see cref="IValueReplacement"/> interface.
	/// </summary>
	internal class ValueReplacement : Unit, IValueReplacement
	{
		/// <summary>
		/// Every other constructor ends here; the two shorter overloads set the flag to true, so
		/// their values are used as given.
		/// </summary>
		internal ValueReplacement(String name, StringComparison comparer, Decimal value, Boolean isAbsoluteValue)
			: base(name, comparer, value)
		{
			m_isAbsoluteValue = isAbsoluteValue;
		}

		internal ValueReplacement(String name, StringComparison comparer, Decimal value)
			: this(name, comparer, value, true)
		{
		}

		internal ValueReplacement(String name, Decimal value)
			: this(name, StringComparison.CurrentCultureIgnoreCase, value, true)
		{
		}

		internal ValueReplacement(IValueReplacement replacement)
			: this(replacement.Name, replacement.NameComparer, replacement.Value, replacement.IsAbsoluteValue)
		{
		}

		/// <summary>
		/// Each name in either array gets the same value, is compared with CurrentCultureIgnoreCase
		/// and is absolute. A null array adds nothing, so two nulls give an empty list.
		/// </summary>
		internal static IList<IValueReplacement> From(Decimal value, String[] replacement1, String[] replacement2)
		{
			IList<IValueReplacement> list = new List<IValueReplacement>();

			if (replacement1 != null)
			{
				foreach (String r in replacement1)
				{
					list.Add(new ValueReplacement(r, value));
				}
			}

			if (replacement2 != null)
			{
				foreach (String r in replacement2)
				{
					list.Add(new ValueReplacement(r, value));
				}
			}

			return list;
		}
		
		/// <summary>
		/// Keeps the order of the lists and of their items, skips null lists and keeps duplicates.
		/// </summary>
		internal static IList<IValueReplacement> Merge(params IList<IValueReplacement>[] replacements)
		{
			IList<IValueReplacement> list = new List<IValueReplacement>();

			foreach (IList<IValueReplacement> r in replacements)
			{
				if (r != null)
				{
					foreach (IValueReplacement replacement in r)
					{
						list.Add(replacement);
					}
				}
			}

			return list;
		}

		/// <summary>
		/// The first replacement whose Value equals the given value wins. When none matches, or the
		/// input is null, the result is null and isAbsolute stays false.
		/// </summary>
		internal static String Get(IList<IValueReplacement> list, Decimal? value, out Boolean isAbsolute)
		{
			isAbsolute = false;

			if ((!value.HasValue) || (list == null))
			{
				return null;
			}
		
			foreach (IValueReplacement replacement in list)
			{
				if (replacement.Value == value.Value)
				{
					isAbsolute = replacement.IsAbsoluteValue;

					return replacement.Name;
				}
			}

			return null;
		}

		internal static Decimal? Get(IList<IValueReplacement> list, String name, Decimal unitFactor)
		{
			if ((name == null) || (list == null))
			{
				return null;
			}

			name = name.Trim();

			foreach (IValueReplacement replacement in list)
			{
				if (name.Equals(replacement.Name, replacement.NameComparer))
				{
					Decimal factor = replacement.Value;

					// A relative value is scaled: a value of 2 with a unitFactor of 60 returns
					// 120.
					if (replacement.IsAbsoluteValue == false)
					{
						factor *= unitFactor;
					}

					return factor;
				}
			}

			return null;	
		}

		/// <summary>
		/// Units are tried in list order, and the first whose name ends the input wins. With the
		/// Millimeter list, "5 mm" returns "5" with a factor of 1.
		/// </summary>
		internal static String ResolveUnit(IList<IUnit> units, String input, out Decimal factor)
		{
			IUnit first = null;
			factor = 1M;

			foreach (IUnit unit in units)
			{
				String name = (unit.Name ?? "").Trim();

				if (name == "")
				{
					// Only the first unit with an empty name is kept; its factor applies when no
					// named unit matches the input.
					first = first ?? unit;
				}
				else if (input.EndsWith(name, unit.NameComparer))
				{
					factor = unit.Value;
					
					// Drops the matched suffix, then trims the space left between the number and
					// the unit.
					return input.Remove(input.Length - name.Length).Trim();
				}
			}

			if (first != null)
			{
				factor = first.Value;
			}

			return input;
		}

		#region properties

		public Boolean IsAbsoluteValue
		{
			get
			{
				return m_isAbsoluteValue;
			}
		}
		#endregion

		#region 'equals'
		/// <summary>
		/// Checks if the <paramref name="other"/> <see cref="IValueReplacement"/> is equal to
		/// this instance.
		/// </summary>
		/// <param name="other">instance to compare with.</param>
		/// <returns>
		/// 'true' if equal.
		/// </returns>
		public bool Equals(IValueReplacement other)
		{
			// The base check returns false for a null other, so the flag below is never read from
			// null.
			if (!base.Equals(other))
			{
				return false;
			}

			if (IsAbsoluteValue == other.IsAbsoluteValue)
			{
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// See <see cref="object.GetHashCode"/>.
		/// </summary>
		public override int GetHashCode()
		{
			// Equal instances share the flag and the base fields, so their hashes match.
			return (IsAbsoluteValue.GetHashCode() << 3) + base.GetHashCode();
		}

		/// <summary>
		/// See <see cref="object.Equals(Object)"/>.
		/// </summary>
		public override bool Equals(Object obj)
		{
			// Any object that is not a ValueReplacement, including other IValueReplacement
			// implementations, compares unequal.
			return this.Equals(obj as ValueReplacement);
		}

		/// <summary>
		/// Checks two objects for equality.
		/// </summary>
		public static bool operator == (ValueReplacement first, IValueReplacement second)
		{
			if ((object)first == null)
			{
				return ((object)second == null);
			}

			return first.Equals(second);
		}

		/// <summary>
		/// Checks two objects for inequality.
		/// </summary>
		public static bool operator != (ValueReplacement first, IValueReplacement second)
		{
			if ((object)first == null)
			{
				return ((object)second != null);
			}

			return !first.Equals(second);
		}
		#endregion

		#region fields
		Boolean m_isAbsoluteValue;
		#endregion
	}
}
