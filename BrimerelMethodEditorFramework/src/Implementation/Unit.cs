using System;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using System.Collections.Generic;

namespace Brimerel.MethodEditor.Framework.Implementation
{
	/// <summary>
	/// Defines an implementation of the <see cref="IUnit"/> interface.
	/// </summary>
	internal class Unit : IUnit
	{
		/// <summary>
		/// The comparison decides how typed text is matched against this unit's name.
		/// </summary>
		internal Unit(String name, StringComparison comparer, Decimal value)
		{
			m_name = name;
			m_comparer = comparer;
			m_value = value;
		}

		internal Unit(String name, Decimal value)
			: this(name, StringComparison.CurrentCultureIgnoreCase, value)
		{
		}

		internal Unit(IUnit unit)
			: this(unit.Name, unit.NameComparer, unit.Value)
		{
		}

		/// <summary>
		/// Returns the factor of the first unit whose name matches the trimmed name, or null when
		/// the list or name is null or nothing matches. Only the input is trimmed, not the stored
		/// names.
		/// </summary>
		internal static Decimal? Get(IList<IUnit> list, String name)
		{
			if ((name == null) || (list == null))
			{
				return null;
			}

			name = name.Trim();

			foreach (IUnit unit in list)
			{
				if (name.Equals(unit.Name, unit.NameComparer))
				{
					return unit.Value;
				}
			}

			return null;
		}

		#region properties

		public String Name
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
		
		public Decimal Value
		{
			get
			{
				return m_value;
			}
		}
		#endregion

		#region 'equals'
		public bool Equals(IUnit other)
		{
			if (other == null)
			{
				return false;
			}

			// The names are compared with this instance's comparer, and the comparers must also be
			// equal, so two units that differ only in how they match names are not equal.
			if (Name.Equals(other.Name, NameComparer) &&
				NameComparer == other.NameComparer && 
				Value == other.Value)
			{
				return true;
			}

			return false;			
		}

		public override int GetHashCode()
		{
			return (NameHash(Name, NameComparer) << 2) + (Value.GetHashCode() << 1) + NameComparer.GetHashCode();
		}

		/// <summary>
		/// The hash of a name under the comparer that tests it, so that names equal under the comparer hash alike.
		/// </summary>
		internal static int NameHash(string name, StringComparison comparer)
		{
			switch (comparer)
			{
				case StringComparison.CurrentCulture: return StringComparer.CurrentCulture.GetHashCode(name);
				case StringComparison.CurrentCultureIgnoreCase: return StringComparer.CurrentCultureIgnoreCase.GetHashCode(name);
				case StringComparison.InvariantCulture: return StringComparer.InvariantCulture.GetHashCode(name);
				case StringComparison.InvariantCultureIgnoreCase: return StringComparer.InvariantCultureIgnoreCase.GetHashCode(name);
				case StringComparison.OrdinalIgnoreCase: return StringComparer.OrdinalIgnoreCase.GetHashCode(name);
				default: return StringComparer.Ordinal.GetHashCode(name);
			}
		}

		public override bool Equals(Object obj)
		{
			// Only a Unit compares equal here; any other object, including another IUnit
			// implementation, gives false.
			return this.Equals(obj as Unit);
		}

		public static bool operator == (Unit first, IUnit second)
		{
			if ((object)first == null)
			{
				return ((object)second == null);
			}

			return first.Equals(second);
		}

		public static bool operator != (Unit first, IUnit second)
		{
			if ((object)first == null)
			{
				return ((object)second != null);
			}

			return !first.Equals(second);
		}
		#endregion

		#region common implementation
		public static IList<IUnit> Minutes
		{
			get
			{
				// The list is built on first access, and the same instance is returned on every
				// later call, so a change made by a caller is seen by every user of the table.
				if (m_minutes == null)
				{
					m_minutes = new List<IUnit>(); // first is used as default
					m_minutes.Add(new Unit("min", 1M));
					// Each factor converts the unit into minutes: 2 h gives 2 × 60 = 120 min.
					m_minutes.Add(new Unit("h", 60M));
					// 1/60 is rounded to decimal precision, so 90 s gives about 1.5 min rather
					// than exactly 1.5.
					m_minutes.Add(new Unit("s", 1 / 60.0M));
				}

				return m_minutes;
			}
		}
		
		public static IList<IUnit> Seconds
		{
			get
			{
				if (m_seconds == null)
				{
					m_seconds = new List<IUnit>(); // first is used as default
					m_seconds.Add(new Unit("s", 1M));
					m_seconds.Add(new Unit("h", 3600M));
					m_seconds.Add(new Unit("min", 60M));
				}

				return m_seconds;
			}
		}

		public static IList<IUnit> Hours
		{
			get
			{
				if (m_hours == null)
				{
					m_hours = new List<IUnit>(); // first is used as default
					m_hours.Add(new Unit("h", 1M));
					m_hours.Add(new Unit("min", 1/60.0M));
					m_hours.Add(new Unit("s", 1/3600.0M));
				}

				return m_hours;
			}
		}

		public static IList<IUnit> OptionalMinutes
		{
			get
			{
				if (m_optionalMinutes == null)
				{
					// This copies Minutes when it is first built. The added empty name has factor
					// 1 and is the no-unit entry that ResolveUnit uses when the text has no unit
					// suffix.
					m_optionalMinutes = new List<IUnit>(Minutes); // second is clear (no unit)
					m_optionalMinutes.Insert(1, new Unit("", 1M));
				}

				return m_optionalMinutes;
			}
		}

		public static IList<IUnit> OptionalSeconds
		{
			get
			{
				if (m_optionalSeconds == null)
				{
					m_optionalSeconds = new List<IUnit>(Seconds); // second is clear (no unit)
					m_optionalSeconds.Insert(1, new Unit("", 1M));
				}

				return m_optionalSeconds;
			}
		}

		public static IList<IUnit> OptionalHours
		{
			get
			{
				if (m_optionalHours == null)
				{
					m_optionalHours = new List<IUnit>(Hours); // second is clear (no unit)
					m_optionalHours.Insert(1, new Unit("", 1M));
				}

				return m_optionalHours;
			}
		}

		public static IList<IUnit> OptionalMinutesClear
		{
			get
			{
				if (m_optionalMinutesClear == null)
				{
					m_optionalMinutesClear = new List<IUnit>(Minutes); // first is clear (no unit)
					// Putting the empty entry at index 0 makes "no unit" the default in place of
					// minutes.
					m_optionalMinutesClear.Insert(0, new Unit("", 1M));
				}

				return m_optionalMinutesClear;
			}
		}

		public static IList<IUnit> OptionalSecondsClear
		{
			get
			{
				if (m_optionalSecondsClear == null)
				{
					m_optionalSecondsClear = new List<IUnit>(Seconds); // first is clear (no unit)
					m_optionalSecondsClear.Insert(0, new Unit("", 1M));
				}

				return m_optionalSecondsClear;
			}
		}

		public static IList<IUnit> OptionalHoursClear
		{
			get
			{
				if (m_optionalHoursClear == null)
				{
					m_optionalHoursClear = new List<IUnit>(Hours); // first is clear (no unit)
					m_optionalHoursClear.Insert(0, new Unit("", 1M));
				}

				return m_optionalHoursClear;
			}
		}

		public static IList<IUnit> MicroLiterPerMinute
		{
			get
			{
				if (m_microLiterPerMinute == null)
				{
					m_microLiterPerMinute = new List<IUnit>(); // first is used as default
					m_microLiterPerMinute.Add(new Unit("µL/min", 1M));
				}

				return m_microLiterPerMinute;
			}
		}

		public static IList<IUnit> Meter
		{
			get
			{
				if (m_meter == null)
				{
					m_meter = new List<IUnit>(); // first is used as default
					m_meter.Add(new Unit("m", 1M));
					m_meter.Add(new Unit("mm", 0.001M));
					m_meter.Add(new Unit("µm", 0.000001M));
					// "µ" is an alias with the same factor as "µm".
					m_meter.Add(new Unit("µ", 0.000001M));
				}

				return m_meter;
			}
		}

		public static IList<IUnit> Millimeter
		{
			get
			{
				if (m_millimeter == null)
				{
					m_millimeter = new List<IUnit>(); // first is used as default
					m_millimeter.Add(new Unit("mm", 1M));
					m_millimeter.Add(new Unit("m", 1000M));
					m_millimeter.Add(new Unit("µm", 0.001M));
					m_millimeter.Add(new Unit("µ", 0.001M));
				}

				return m_millimeter;
			}
		}

		public static IList<IUnit> Micrometer
		{
			get
			{
				if (m_micrometer == null)
				{
					m_micrometer = new List<IUnit>(); // first is used as default
					m_micrometer.Add(new Unit("µm", 1M));
					m_micrometer.Add(new Unit("µ", 1M));
					// 2 mm gives 2 × 1000 = 2000 µm.
					m_micrometer.Add(new Unit("mm", 1000M));
					m_micrometer.Add(new Unit("m", 1000000M));
				}

				return m_micrometer;
			}
		}
		#endregion

		#region fields
		// list of minutes
		static IList<IUnit> m_minutes;

		// list of seconds
		static IList<IUnit> m_seconds;

		// list of hours
		static IList<IUnit> m_hours;

		// list of optional minutes
		// second is clear (no unit)
		static IList<IUnit> m_optionalMinutes;

		// list of optional seconds
		// second is clear (no unit)
		static IList<IUnit> m_optionalSeconds;

		// list of optional hours
		// second is clear (no unit)
		static IList<IUnit> m_optionalHours;

		// list of optional minutes
		// first is clear (no unit)
		static IList<IUnit> m_optionalMinutesClear;
		
		// list of optional seconds
		// first is clear (no unit)
		static IList<IUnit> m_optionalSecondsClear;

		// list of optional hours
		// first is clear (no unit)
		static IList<IUnit> m_optionalHoursClear;

		// list of micro liters per minute
		static IList<IUnit> m_microLiterPerMinute;

		// list of meters
		static IList<IUnit> m_meter;

		// list of millimeters
		static IList<IUnit> m_millimeter;

		// list of micrometers
		static IList<IUnit> m_micrometer;

		String m_name;
		StringComparison m_comparer;
		Decimal m_value;
		#endregion
	}
}
