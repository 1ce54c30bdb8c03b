/*
 * Converts between the values of one enumeration type and display strings for a property grid, and
 * checks that values belong to that type. The constructor reads each constant once by reflection
 * into a list of items. Each item holds the raw constant, the enum value, the name and optional
 * description texts, and every conversion method scans that list. Text shown for a value prefers
 * the property description, then the description, then the name. Parsing text back tries the same
 * three fields, first as exact matches and then as a unique prefix. Flags enumerations accept any
 * value of the type; other enumerations accept only a declared constant.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Collections.Generic;
using System.Globalization;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Framework.Helper;

namespace Brimerel.MethodEditor.Framework.PropertyGrids
{
    internal class EnumTypeConverter : TypeConverter, INormalizeValue, ITestValue
    {
        /// <summary>
        /// One entry per declared constant. RawValue is the underlying integer constant and Value
        /// is the boxed enum value, so lookups work with either form.
        /// </summary>
        private struct Item
        {
            public object RawValue;
            public object Value;
            public string? DefaultName;
            public string? Description;
            public string? PropertyDescription;
        }

        private Type m_hostedType;
        /// <summary>
        /// Set when the type carries FlagsAttribute, including an inherited one. Normalize then
        /// skips the check against declared constants, since combined bits need not equal any
        /// single one.
        /// </summary>
        private bool m_isFlags;
        private List<Item> m_items = new List<Item>();

        internal EnumTypeConverter(Type type)
        {
            if (!type.IsEnum)
            {
                throw new NotSupportedException("EnumTypeConverter need enumeration data");
            }

            m_hostedType = type;
            var att = m_hostedType.GetCustomAttributes(typeof(FlagsAttribute), true);
            if ((att == null) || (att.Length == 0))
                m_isFlags = false;
            else
                m_isFlags = true;
            
            // sort hosted enumeration into our list of constructed items
            foreach (var field in type.GetFields())
            {
                // GetFields also returns the enum's instance field that stores the underlying
                // value. That field is marked special name and is excluded here, leaving only the
                // constants.
                if (!field.IsSpecialName)
                {
                    Item item = new Item();

                    // a enumeration can be of integer like data internally,
                    // use the name if not resolvable otherwise or convert using the raw object value
                    try
                    {
                        item.RawValue = field.GetRawConstantValue();
					}
					catch
					{}

					// A failure in either try block is swallowed, and the item is still added with
					// whatever fields it got.
					try
					{
                        item.Value = field.GetValue(null);
						item.DefaultName = item.Value.ToString();
					}
					catch
					{}

					// If a field carries several attributes of the same kind, the last one read
					// wins.
					var batt = field.GetCustomAttributes(true);
                    foreach (var a in batt)
                    {
                        var description = a as DescriptionAttribute;
                        if (description != null)
                            item.Description = description.Description;
                        var lpd = a as PropertyDescriptionAttribute;
                        if (lpd != null)
                        {
                            item.PropertyDescription = lpd.PropertyDescription;
                        }
                    }
                    m_items.Add(item);
                }
            }

        }

        internal EnumTypeConverter(StandardPropertyDescriptor descriptor)
            : this(descriptor.PropertyType)
        {

        }

        // normalize a property value into its own type
        public object Normalize(object value, bool nullable)
        {
            // Null and DBNull pass through only for nullable properties. Otherwise the hosted
            // type's name becomes the parameter name of the thrown exception.
            if ((value == null) || (value is DBNull))
            {
                if (nullable)
                    return value;
                else
                    throw new ArgumentNullException(m_hostedType.Name);
            }
            Type sourceType = value.GetType();
            // No conversion is tried here, so a value of another type, even the underlying integer
            // type, is rejected.
            if (sourceType != m_hostedType)
            {
                throw new NotSupportedException("cannot convert from " + sourceType.Name + " to " + m_hostedType.Name);
            }
            if (m_isFlags)
                return value;
            // For a non-flags enum, a value that equals no declared constant, such as an integer
            // cast to the enum, finds no item and ends in an ArgumentException.
            foreach (Item item in m_items)
            {
                if (item.Value.Equals(value))
                {
                    return value;
                }
            }
            throw new ArgumentException("value " + value +
                                       " cannot be accepted for " + m_hostedType.Name);
        }

        /// <inheritdoc />
        public override bool CanConvertFrom(ITypeDescriptorContext? context, Type? sourceType)
        {
            return (sourceType == typeof(string));
        }

        /// <inheritdoc />
        public override bool CanConvertTo(ITypeDescriptorContext? context, Type destinationType)
        {
            return (destinationType == typeof(string));
        }

        /// <summary>
        /// Returns an exception instead of throwing, so callers can test input. A null or
        /// non-string value gives no error, only a null outcome.
        /// </summary>
        public Exception? TryConvertFrom(ITypeDescriptorContext? context, CultureInfo culture, object value, out object outcome)
        {
            if ((value == null) || (value.GetType() != typeof(string)))
            {
                outcome = null!;
                return null;
            }


            var valueString = value.ToString()!.Trim();

            int? exactPropertyDescriptionHit = null;
            int? exactDescriptionHit = null;
            int? exactNameHit = null;

            // first step: identify the exact hits in order of propertyDescription -> description -> name
            var comparisons = new[] { StringComparison.CurrentCultureIgnoreCase, StringComparison.InvariantCultureIgnoreCase, StringComparison.CurrentCulture, StringComparison.InvariantCulture };
            // Each of the four comparisons runs over all items and overwrites a hit whenever it
            // matches. A later item, or a later comparison, therefore replaces an earlier index,
            // so a case-sensitive match, checked last, wins over a case-insensitive one.
            foreach (var comparison in comparisons)
            {
                for (int i = 0; i < m_items.Count; i++)
                {
                    Item item = m_items[i];
                    if (item.PropertyDescription != null && item.PropertyDescription.Equals(valueString, comparison))
                    {
                        exactPropertyDescriptionHit = i;
                    }
                    if (item.Description != null && item.Description.Equals(valueString, comparison))
                    {
                        exactDescriptionHit = i;
                    }
                    if (item.DefaultName != null && item.DefaultName.Equals(valueString, comparison))
                    {
                        exactNameHit = i;
                    }
                }
            }

            // choose exact hit gradually
            int hit = exactPropertyDescriptionHit ?? exactDescriptionHit ?? exactNameHit ?? -1;
            // Property description beats description, which beats name, no matter which comparison
            // found each of them.
            if (hit >= 0)
            {
                outcome = m_items[hit].Value;
                return null;
            }


            // second step: try to find an unique startswith
            if (valueString != "")
            {
                // Reached only with hit at -1, and the empty string is excluded because every text
                // starts with it. A prefix match in any field counts. If two different items
                // match, for example "gr" against Green and Grey, the method returns a null
                // outcome and no exception. The text "re", matching only Red, selects Red.
                foreach (var comparison in comparisons)
                {
                    for (int i = 0; i < m_items.Count; i++)
                	{
                        Item item = m_items[i];
                        if ((item.PropertyDescription != null && item.PropertyDescription.StartsWith(valueString, comparison)) ||
                            (item.Description != null && item.Description.StartsWith(valueString, comparison)) ||
                            (item.DefaultName != null && item.DefaultName.StartsWith(valueString, comparison)))
                        {
                            // ambiguity will ruin this startswith chance, set back to default hit
                            if (hit >= 0 && hit != i)
                            {
                                // ambiguity
                                outcome = null!;
                                return null;
                            }
                            // The same item found again by a later comparison is not treated as
                            // ambiguous, since hit already equals i.
                            hit = i;
                        }
                    }
                }
            }

            if (hit >= 0)
            {
                outcome = m_items[hit].Value;
                return null;
            }

            outcome = null!;
            return new ArgumentException("\"" + valueString + "\" is not a valid selection");
        }

        /// <summary>
        /// When TryConvertFrom reports no error its outcome is returned. That outcome is null for
        /// non-string input or an ambiguous prefix.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object value)
        {
            var ret = TryConvertFrom(context, culture!, value, out var result);
            if (ret != null)
                throw ret;
            return result;
        }

        /// <summary>
        /// Tries the enum value first and the underlying constant second, so a boxed integer of
        /// exactly the underlying type also gets a label. Boxed Equals needs matching types, so a
        /// long never matches an int constant. Anything unmatched, or any other destination type,
        /// yields null.
        /// </summary>
        public override object? ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                foreach (Item item in m_items)
                {
                    if (item.Value.Equals(value))
                    {
                        return item.PropertyDescription ?? item.Description ?? item.DefaultName;
                    }
                }
                foreach (Item item in m_items)
                {
                    if (item.RawValue.Equals(value))
                    {
                        return item.PropertyDescription ?? item.Description ?? item.DefaultName;
                    }
                }
            }
            return null;
        }

        /// <inheritdoc />
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext? context)
        {
            return false;
        }

        /// <inheritdoc />
        public override bool GetPropertiesSupported(ITypeDescriptorContext? context)
        {
            return false;
        }

        /// <inheritdoc />
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext? context)
		{
			// Values come in field order, and GetStandardValuesExclusive limits the grid to this
			// list.
			List<object> values = new List<object>();

			foreach (Item item in m_items)
			{
				values.Add(item.Value);
			}

			return new StandardValuesCollection(values);
		}

        /// <inheritdoc />
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext? context)
        {
            return true;
        }

        /// <inheritdoc />
        public override bool GetStandardValuesSupported(ITypeDescriptorContext? context)
		{
			return true;
		}
	}
}
