/*
 * A fixed unit: a name, how names are compared, and a decimal value. ParseUnits builds a list of
 * units from a semicolon-separated text in which a unit may carry "=value".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Generic
{
	public class Unit : IUnit
	{
		private static readonly char[] EqualSignSeparator = new char[] {'='};
		private static readonly char[] SemicolonSeparator = new char[] {';'};
		private StringComparison m_comparison;
		private string m_name;
		private decimal m_value;

		internal Unit(string name, StringComparison comparer, decimal value)
		{
			m_name = name;
			m_comparison = comparer;
			m_value = value;
		}

		/// <summary>
		/// Names are compared ignoring case under the invariant culture by default.
		/// </summary>
		internal Unit(string name, decimal value)
			: this(name, StringComparison.InvariantCultureIgnoreCase, value)
		{}

		/// <summary>
		/// A unit without an explicit value gets 1.
		/// </summary>
		internal Unit(string name)
			: this(name, decimal.One)
		{}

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
				return m_comparison;
			}
		}

		public decimal Value
		{
			get
			{
				return m_value;
			}
		}

		/// <summary>
		/// "ml=1; l=1000" gives ("ml",1) and ("l",1000), and "mm" alone gets 1. Only the first '='
		/// splits, so "a=1=2" fails to parse "1=2". Empty segments become units with an empty name.
		/// Thousands separators are accepted, so "1,000" is 1000.
		/// </summary>
		public static IList<IUnit> ParseUnits(string units)
		{
			IList<IUnit> list = new List<IUnit>();
			foreach (string s in units.Split(SemicolonSeparator))
			{
				var temp = s.Split(EqualSignSeparator, 2, StringSplitOptions.None);
				string name = temp[0].Trim();
				var value = decimal.One;
				if (temp.Length > 1)
					value = decimal.Parse(temp[1], NumberStyles.Float | NumberStyles.AllowThousands, NumberFormatInfo.InvariantInfo);
				list.Add(new Unit(name, value));
			}
			return list;
		}
	}
}
