/*
 * Converts a charge set between an int bit mask and the text shown in a property grid. Bit 0 means
 * unassigned and bit n means charge n, with the bit range read from InstrumentValues, which must
 * be set before a non-null value is converted. ConvertFrom parses list-separated items: ranges,
 * all, unassigned, and a greater-than sign with the last visible charge. ConvertTo turns runs of
 * set bits back into that form, and Emit writes one run.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;
using System.Globalization;
using System.Text;

namespace Brimerel.MethodEditor.Generic.Editors
{
	/// <summary>
	/// Base converter to convert charge set.
	/// </summary>
	public class ChargeSetConverter : TypeConverter
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ChargeSetConverter"/> class.
		/// </summary>
		protected ChargeSetConverter()
		{
		}

		/// <summary>
		/// Gets or sets the instrument values.
		/// </summary>
		/// <value>The instrument values.</value>
		public Link.Data.ICombinedInstrumentValues InstrumentValues
		{
			get;
			set;
		}

		/// <override/>
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			// We handle input from a string.
			return (sourceType == typeof(string));
		}

		/// <override/>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			// We can convert to a string.
			return (destinationType == typeof(string));
		}

		/// <override/>
		public override object ConvertFrom(
			ITypeDescriptorContext context,
			System.Globalization.CultureInfo culture,
			object value)
		{
			if (value.GetType() == typeof(string))
			{
				int result = 0;
				int msUnassigned = 0x0001;
				// With ChargeSetBitMaximum 10, msAll is (1 << 11) - 1 = 0x7FF, covering bits 0 to
				// 10.
				int msAll =
					(1 << (1 + InstrumentValues.ChargeSetBitMaximum)) - 1;
				// This masks charges 1 through the last visible one, without bit 0. With last
				// visible 5 it is (1 << 6) - 1 - 1 = 0x3E.
				int msInvisible =
					(1 << (1 + InstrumentValues.ChargeSetBitLastVisible)) - 1 - msUnassigned;

				string[] items =
					((string)value).Split(
						culture.TextInfo.ListSeparator.ToCharArray(),
						StringSplitOptions.RemoveEmptyEntries);

				foreach (string x in items)
				{
					string item = x.Trim();

					if (	(string.Compare(item, InstrumentValues.Dash, true, culture) == 0)
						||	(0 == item.Length))
					{
						continue;
					}

					// Only item.Length characters are compared, so any case-insensitive prefix
					// matches; both 'a' and 'ALL' select all, and 'all' is tested before
					// 'unassigned'.
					if (string.Compare(item, 0, "all", 0, item.Length, true, culture) == 0)
					{
						result |= msAll;
					}
					else if (string.Compare(item, 0, "unassigned", 0, item.Length, true, culture) == 0)
					{
						result |= msUnassigned;
					}
					else if (string.Compare(item, 0, ">" + InstrumentValues.ChargeSetBitLastVisible.ToString(culture), 0, item.Length, true, culture) == 0)
					{
						// This sets every bit above the last visible charge up to the maximum.
						// With maximum 10 and last visible 5, 0x7FF & ~0x3F = 0x7C0, which is bits
						// 6 to 10.
						result |= msAll & ~(msInvisible | msUnassigned);
					}
					else
					{
						// The item splits at the first '-' into at most two parts, so '3-5' is a
						// range and '4' is a single charge; text that is not a number makes
						// Int32.Parse throw.
						string[] items2 = item.Split(new char[] { '-' }, 2);

						int first = Int32.Parse(items2[0], culture);
						int last = first;

						if (items2.Length == 2)
						{
							last = Int32.Parse(items2[1], culture);
						}

						// A charge must lie between 1 and the last visible charge, and a range
						// must not run backwards; each violation throws ArgumentException.
						if (first < 1)
						{
							throw new ArgumentException(first + " is not a valid charge state.");
						}

						if (last > InstrumentValues.ChargeSetBitLastVisible)
						{
							throw new ArgumentException(last + " is not a valid charge state.");
						}

						if (last < first)
						{
							throw new ArgumentException(first + " must be smaller or equal to " + last);
						}

						// For example, '2-4' sets bits 2, 3 and 4, adding 0x1C.
						for (int i = first; i <= last; ++i)
						{
							result |= 1 << i;
						}
					}
				}

				return result;
			}

			throw new ArgumentException();
		}

		/// <summary>
		/// A null start means no run is open. Two adjacent charges are written separately, as '2,
		/// 3', while three or more become '2 - 4'.
		/// </summary>
		private void Emit(
			StringBuilder builder,
			int? start,
			int last,
			CultureInfo culture)
		{
			if (!start.HasValue)
			{
				return;
			}

			if (builder.Length > 0)
			{
				builder.Append(culture.TextInfo.ListSeparator + " ");
			}

			builder.Append(start.Value.ToString(culture));

			if (last == (start + 1))
			{
				builder.Append(culture.TextInfo.ListSeparator + " ");
				builder.Append(last.ToString(culture));
			}
			else if (last > (start + 1))
			{
				builder.Append(" - ");
				builder.Append(last.ToString(culture));
			}
		}

		/// <override/>
		public override object ConvertTo(
			ITypeDescriptorContext context,
			CultureInfo culture,
			object value,
			Type destinationType)
		{
			if (destinationType == typeof(string))
			{
				// A null value gives an empty string before InstrumentValues is read.
				if (value == null)
				{
					return "";
				}

				if (!(value is int))
				{
					throw new ArgumentException("type int expected", "value");
				}

				int charges = (int)value;
				int msUnassigned = 0x0001;
				int msAll =
					(1 << (1 + this.InstrumentValues.ChargeSetBitMaximum)) - 1;

				if ((charges & msAll) == msAll)
				{
					return "ALL";
				}

				StringBuilder builder = new StringBuilder();

				if ((charges & msUnassigned) != 0)
				{
					builder.Append("unassigned");
					// Each bit is subtracted once handled, so whatever remains after the loop lies
					// above the last visible charge.
					charges -= msUnassigned;
				}

				int? start = null;

				// E.g. with last visible 5 and mask 0x2E (bits 1, 2, 3, 5), clear bit 4 emits '1 -
				// 3', and the Emit after the loop adds '5', giving '1 - 3, 5'.
				for (int i = 1; i <= this.InstrumentValues.ChargeSetBitLastVisible; ++i)
				{
					int masked = 1 << i;

					if (0 == (charges & masked))
					{
						Emit(builder, start, i - 1, culture);
						start = null;
						continue;
					}

					charges -= masked;

					if (!start.HasValue)
					{
						start = i;
					}
				}

				Emit(
					builder,
					start,
					this.InstrumentValues.ChargeSetBitLastVisible,
					culture);

				// Any leftover bits are shown as a single greater-than item.
				if (charges != 0)
				{
					if (builder.Length > 0)
					{
						builder.Append(culture.TextInfo.ListSeparator + " ");
					}

					builder.Append(">" + this.InstrumentValues.ChargeSetBitLastVisible.ToString(culture));
				}

				// An empty mask prints as the dash, which ConvertFrom skips, so it parses back to
				// 0.
				if (builder.Length == 0)
				{
					builder.Append(this.InstrumentValues.Dash);
				}

				return builder.ToString();
			}

			return null;
		}

		/// <override/>
		public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
		{
			return false;
		}

		/// <override/>
		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
			return false;
		}

		/// <override/>
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return false;
		}

		/// <override/>
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return false;
		}
	}
}
