/*
 * Converts between boxed numeric values, their decimal form and display text for a property grid
 * entry, taking range, fractional digits, format code, units and substitute values from a
 * NumericCheckAttributeBroker. Normalize, ConvertFrom and ConvertTo all pass through decimal:
 * native numerics go in via TryNumericToDecimal and come out via TryDecimalToNumeric, which picks
 * the cast from the property type. ConvertFrom parses text after unit and substitute lookups and
 * clamps it to the broker's range. ConvertTo formats with the derived format string and appends
 * the first unit. The broker, format string and merged substitute list are set in the constructors
 * and shared by the conversion methods.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;

using Brimerel.MethodEditor.Framework.Helper;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Link.PropertyGrids;

namespace Brimerel.MethodEditor.Framework.PropertyGrids
{
    /// <summary>
    /// converter between numerics and decimal
    /// </summary>
    internal class NumericTypeConverter : TypeConverter, INormalizeValue, ITestValue
    {
        /// <summary>
        /// Supplies Minimum, Maximum, FractionalDigits, Format, Units and the substitute lists that
        /// the conversions read.
        /// </summary>
        private NumericCheckAttributeBroker m_broker;
        /// <summary>
        /// Target type of every result; when it is a Nullable&lt;T&gt;, blank text and null values
        /// map to a typed null instead of failing.
        /// </summary>
        private Type m_propertyType;
        /// <summary>
        /// Numeric format passed to decimal.ToString in ConvertTo, produced by GetFormat from the
        /// broker.
        /// </summary>
        private string m_formatString;

        #region Caches for PropertyGrid
        /// <summary>
        /// Substitutes, minimum substitutes and maximum substitutes merged once at construction,
        /// then looked up from text to value in TryConvertFrom and from value to text in ConvertTo.
        /// </summary>
        private System.Collections.Generic.IList<Brimerel.MethodEditor.Link.PropertyGrids.IValueReplacement> m_replacementList;
        #endregion

        #region constructor
        /// <summary>
        /// constructor
        /// </summary>
        internal NumericTypeConverter(StandardPropertyDescriptor descriptor)
        {
            // Non-numeric descriptors are rejected before any field is set.
            if (!descriptor.IsNumeric)
                throw new NotSupportedException("NumericTypeConverter need numeric data");
            // Without a broker, a default one is built whose minimum and maximum are the text of
            // -decimal.MaxValue and decimal.MaxValue, written with the same pattern used as the
            // default format.
            if (descriptor.NumericBroker == null)
            {
                var toolbox = descriptor.Accessor.Toolbox;
                var parameter = new NumericCheckAttribute(minimum: (-decimal.MaxValue).ToString("0.#############################"), maximum: (decimal.MaxValue).ToString("0.#############################"), 
                    localizationKeysMask: 29);
                m_broker = new NumericCheckAttributeBroker(toolbox, parameter, descriptor);
                // The same pattern GetFormat returns for a null broker, so both branches format
                // alike.
                m_formatString = "0.#############################";
            }
            else
            {
                m_broker = descriptor.NumericBroker;
                int? exp;
                bool discard;
                // Must follow the m_broker assignment because Broker reads that field; the
                // exponent digit count and keepDomain flag are not needed here.
                m_formatString = GetFormat(Broker, out exp, out discard);
            }
            // Needs Broker to have been set by one of the branches above.
            m_replacementList = ValueReplacement.Merge(Broker.Substitutes, Broker.MinimumSubstitutes, Broker.MaximumSubstitutes);
            m_propertyType = descriptor.PropertyType;
            // With false, a boxed enum passed to NumericToDecimal falls through to an
            // ArgumentException.
            AcceptEnums = false;
        }

        internal NumericTypeConverter(NumericCheckAttributeBroker broker, Type targetType)
        {
            m_broker = broker;
            int? exp;
            bool discard;
            m_formatString = GetFormat(Broker, out exp, out discard);
            m_propertyType = targetType;
            m_replacementList = ValueReplacement.Merge(Broker.Substitutes, Broker.MinimumSubstitutes, Broker.MaximumSubstitutes);
        }
        #endregion

        #region privates
        internal NumericCheckAttributeBroker Broker
        {
            get { return m_broker; }
        }

        internal string FormatString
        {
            get { return m_formatString; }
        }
        #endregion

        #region TypeConverter interface

        /// <summary>
        /// When true, boxed enum values are read through their underlying integer type; the
        /// descriptor constructor sets it to false.
        /// </summary>
        internal bool AcceptEnums { get; set; }

        /// <summary>
        /// Builds a .NET format string from a broker format code and digit count; format must be
        /// non-empty since its first character is read. "E" with 3 digits returns "0.000E0", with
        /// fractionalExponentDigits 3 and keepDomain false; "F" with 2 digits returns "F2", with
        /// null and false.
        /// </summary>
        internal static string GetFormat(String format, int fractionalDigits, 
                                         out int? fractionalExponentDigits, out bool keepDomain)
        {
            // The letter test ignores case, but the letter is copied as given, so "e" gives a
            // lower-case exponent in the output.
            if (Char.ToLowerInvariant(format[0]) == 'e')
            {
                StringBuilder builder = new StringBuilder();
                // A custom pattern has no forced exponent sign or padding, unlike the standard E
                // format, so ConvertTo can strip a plain trailing "E0".
                builder.Append("0");
                // With 0 digits no decimal point is written: "E" and 0 give "0E0".
                if (fractionalDigits > 0)
                {
                    builder.Append('.');
                    builder.Append('0', fractionalDigits);
                }
                builder.Append(format[0]);
                builder.Append('0');
                fractionalExponentDigits = fractionalDigits;
                // Any characters after the letter, as in "E2", set keepDomain; they do not change
                // the pattern.
                keepDomain = format.Length > 1;
                return builder.ToString();
            }
            fractionalExponentDigits = null;
            keepDomain = false;
            // Standard code followed by the precision, e.g. "N" and 4 give "N4".
            return format + fractionalDigits.ToString(NumberFormatInfo.InvariantInfo);
        }

        internal static string GetFormat(NumericCheckAttributeBroker broker, out int? fractionalExponentDigits,
                                         out bool keepDomain)
        {
            // A null broker falls back to the general pattern with no exponent handling.
            if (broker == null)
            {
                fractionalExponentDigits = null;
                keepDomain = false;
                return "0.#############################";
            }
            return GetFormat(broker.Format, broker.FractionalDigits,
                                         out fractionalExponentDigits, out keepDomain);
        }

        /// <summary>
        /// Throws for non-numeric descriptors; a numeric descriptor whose NumericBroker is null
        /// gets the default pattern, as in the constructor.
        /// </summary>
        internal static string GetFormat(StandardPropertyDescriptor descriptor, out int? fractionalExponentDigits, 
                                         out bool keepDomain)
        {
            if (!descriptor.IsNumeric)
                throw new NotSupportedException("NumericTypeConverter.GetFormat need numeric data");
            return GetFormat(descriptor.NumericBroker, out fractionalExponentDigits, out keepDomain);
        }
 
        /// <summary>
        /// Clamps and rounds a native numeric to the broker's range and converts it to the property's type.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        public object Normalize(object value, bool nullable)
        {
            // Null and DBNull pass through only when the caller allows null; otherwise
            // ArgumentNullException names the property type.
            if (value == null || value is DBNull)
            {
                if (nullable)
                    return value;
                throw new ArgumentNullException(m_propertyType.Name);
            }
            bool nullableType;
            // Compares against the non-nullable core of the property type, so an int? property
            // accepts a boxed int.
            Type underlyingType = Nullable.GetUnderlyingType(m_propertyType);
            if (underlyingType == null)
            {
                underlyingType = m_propertyType;
                nullableType = false;
            }
            else
                nullableType = true;
            Type thisType = value.GetType();
            if (nullable || nullableType)
            {
                Type nullableUnderlyingType = Nullable.GetUnderlyingType(thisType);
                if (nullableUnderlyingType != null)
                    thisType = nullableUnderlyingType;
            }
            // Types must match exactly: a long passed for an int property throws
            // NotSupportedException rather than widening.
            if (thisType != underlyingType)
                throw new NotSupportedException("cannot convert from " + thisType.Name + " to " + underlyingType.Name);
            decimal? arg = NumericToDecimal(value);
            // Clamps to [Minimum, Maximum], then rounds to FractionalDigits with Math.Round's
            // default round-half-to-even rule. With range 0..10 and 1 digit, 12.34 becomes 10,
            // 3.456 becomes 3.5 and 2.25 becomes 2.2. arg has a value here because null input has
            // already returned or thrown.
            return DecimalToNumeric(Math.Round(Math.Min(Math.Max(arg ?? 0, Broker.Minimum), Broker.Maximum), Broker.FractionalDigits), m_propertyType);
        }


        /// <summary>
        /// Returns whether this converter can convert an object of the given type to a native numeric.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that provides a
        /// format context.</param>
        /// <param name="sourceType">A <see cref="T:System.Type"/> that represents the type you want
        /// to convert from.</param>
        /// <returns>
        /// <b>true</b> if this converter can convert from the provided type to a native numeric, <b>false</b> 
        /// otherwise.
        /// </returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Only text is advertised to the property grid, though TryConvertFrom also accepts
            // native numerics.
            return sourceType == typeof(string);
        }


        /// <summary>
        /// Returns whether this converter can convert a native numeric to an object of the given type.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that provides a
        /// format context.</param>
        /// <param name="destinationType">A <see cref="T:System.Type"/> that represents the type you want
        /// to convert to.</param>
        /// <returns>
        /// <b>true</b> if this converter can convert a native numeric to the provided type, <b>false</b> otherwise.
        /// </returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Only string is advertised, though ConvertTo also yields native numerics, as
            // NumericTypeEditor does when it asks for decimal?.
            return destinationType == typeof(String);
        }

        /// <summary>
        /// converts an object to decimal
        /// </summary>
        public static Exception TryNumericToDecimal(object value, bool acceptEnums, out decimal? outcome)
        {
            // Null and DBNull give a null outcome with no error.
            if (value == null || value is DBNull)
            {
                outcome = null;
                return null;
            }
            // Each type needs its own test because unboxing requires the exact boxed type; casting
            // a boxed long with (int) would throw.
            if (value is decimal)
            {
                outcome = (decimal)value;
                return null;
            }
            if (value is int)
            {
                outcome = (int)value;
                return null;
            }
            if (value is uint)
            {
                outcome = (uint)value;
                return null;
            }
            if (value is long)
            {
                outcome = (long)value;
                return null;
            }
            if (value is ulong)
            {
                outcome = (ulong)value;
                return null;
            }
            if (value is float)
            {
                // Casting float or double to decimal throws OverflowException for NaN, infinities
                // and values beyond decimal's range; that exception is thrown, not returned.
                outcome = (decimal)(((float)value));
                return null;
            }
            if (value is double)
            {
                outcome = (decimal)(((double)value));
                return null;
            }
            if (value is short)
            {
                outcome = (short)value;
                return null;
            }
            if (value is ushort)
            {
                outcome = (ushort)value;
                return null;
            }
            if (value is byte)
            {
                outcome = (byte)value;
                return null;
            }
            // A boxed enum can be unboxed directly as its underlying integer type, which these
            // casts rely on; enums over sbyte match no branch.
            if (acceptEnums && value != null)
            {
                Type underlying = Enum.GetUnderlyingType(value.GetType());
                if (underlying == typeof(int))
                {
                    outcome = (int)value;
                    return null;
                }
                if (underlying == typeof(uint))
                {
                    outcome = (uint)value;
                    return null;
                }
                if (underlying == typeof(long))
                {
                    outcome = (long)value;
                    return null;
                }
                if (underlying == typeof(ulong))
                {
                    outcome = (ulong)value;
                    return null;
                }
                if (underlying == typeof(short))
                {
                    outcome = (short)value;
                    return null;
                }
                if (underlying == typeof(ushort))
                {
                    outcome = (ushort)value;
                    return null;
                }
                if (underlying == typeof(byte))
                {
                    outcome = (byte)value;
                    return null;
                }
            }
            // Unmatched types, including sbyte and char, get an ArgumentException that is
            // returned, so callers choose whether to throw.
            outcome = null;
            return new ArgumentException("Passed argument of type " + value.GetType() + " is not a native numeric");
        }
        /// <summary>
        /// converts an object to decimal
        /// </summary>
        public static decimal? NumericToDecimal(object value, bool acceptEnums)
        {
            decimal? outcome;
            // Throwing form of TryNumericToDecimal for callers that do not handle a returned
            // exception.
            var ex = TryNumericToDecimal(value, acceptEnums, out outcome);
            if (ex != null)
                throw ex;
            return outcome;
        }

        /// <summary>
        /// Instance form that applies this converter's AcceptEnums setting.
        /// </summary>
        public decimal? NumericToDecimal(object value)
        {
            return NumericToDecimal(value, AcceptEnums);
        }
        /// <summary>
        /// converts an object to decimal
        /// </summary>
        public Exception TryNumericToDecimal(object value, out decimal? outcome)
        {
            return TryNumericToDecimal(value, AcceptEnums, out outcome);
        }

        /// <summary>
        /// Null maps to a null of the underlying type, which boxes to a null reference. A value is
        /// cast, and integer casts truncate toward zero, so 2.9 to int? gives 2. Out-of-range
        /// values make the cast throw OverflowException. Unsupported types return a
        /// NotSupportedException naming the full target type.
        /// </summary>
        private static Exception TryDecimalToNullableNumeric(Type underlyingType, decimal? value, Type targetType, out object outcome)
        {
            Exception retval = null;
            if (underlyingType == typeof(decimal))
                outcome = value.HasValue ? (decimal?)value.Value : (decimal?)null;
            else if (underlyingType == typeof(int))
                outcome = value.HasValue ? (int?)((int)value.Value) : (int?)null;
            else if (underlyingType == typeof(uint))
                outcome = value.HasValue ? (uint?)((uint)value.Value) : (uint?)null;
            else if (underlyingType == typeof(long))
                outcome = value.HasValue ? (long?)((long)value.Value) : (long?)null;
            else if (underlyingType == typeof(ulong))
                outcome = value.HasValue ? (ulong?)((ulong)value.Value) : (ulong?)null;
            else if (underlyingType == typeof(float))
                outcome = value.HasValue ? (float?)((float)value.Value) : (float?)null;
            else if (underlyingType == typeof(double))
                outcome = value.HasValue ? (double?)((double)value.Value) : (double?)null;
            else if (underlyingType == typeof(short))
                outcome = value.HasValue ? (short?)((short)value.Value) : (short?)null;
            else if (underlyingType == typeof(ushort))
                outcome = value.HasValue ? (ushort?)((ushort)value.Value) : (ushort?)null;
            else if (underlyingType == typeof(byte))
                outcome = value.HasValue ? (byte?)((byte)value.Value) : (byte?)null;
            else
            {
                outcome = null;
                retval = new NotSupportedException("Hosted property's type " + targetType + " is not a native numeric");
            }
            return retval;
        }

        /// <summary>
        /// Throwing form of TryDecimalToNullableNumeric.
        /// </summary>
        public static object DecimalToNullableNumeric(Type underlyingType, decimal? value, Type targetType)
        {
            object outcome;
            var ex = TryDecimalToNullableNumeric(underlyingType, value, targetType, out outcome);
            if (ex != null)
                throw ex;
            return outcome;
        }

        /// <summary>
        /// converts or decimal to property's type
        /// </summary>
        /// <param name="value">this argument cannot be null. Use TryDecimalToNumeric</param>
        /// <param name="targetType">takes null into account</param>
        public static Exception TryDecimalToNumeric(decimal? value, Type targetType, out object outcome)
        {
            // Only nullable targets accept a null value; for a plain type, value.Value throws
            // InvalidOperationException when value is null.
            Type underlyingType = Nullable.GetUnderlyingType(targetType);
            if (underlyingType != null)
                return TryDecimalToNullableNumeric(underlyingType, value, targetType, out outcome);
            Exception retval = null;
            // Same casts as the nullable path, with the same truncation and overflow rules, but
            // boxing the plain type.
            if (targetType == typeof(decimal))
                outcome = value.Value;
            else if (targetType == typeof(int))
                outcome = (int)value.Value;
            else if (targetType == typeof(uint))
                outcome = (uint)value.Value;
            else if (targetType == typeof(long))
                outcome = (long)value.Value;
            else if (targetType == typeof(ulong))
                outcome = (ulong)value.Value;
            else if (targetType == typeof(float))
                outcome = (float)value.Value;
            else if (targetType == typeof(double))
                outcome = (double)value.Value;
            else if (targetType == typeof(short))
                outcome = (short)value.Value;
            else if (targetType == typeof(ushort))
                outcome = (ushort)value.Value;
            else if (targetType == typeof(byte))
                outcome = (byte)value.Value;
            else
            {
                outcome = null;
                retval = new NotSupportedException("Hosted property's type " + targetType + " is not a native numeric");
            }
            return retval;
        }

        /// <summary>
        /// Throwing form used by Normalize and ConvertTo.
        /// </summary>
        public static object DecimalToNumeric(decimal? value, Type targetType)
        {
            object outcome;
            var ex = TryDecimalToNumeric(value, targetType, out outcome);
            if (ex != null)
                throw ex;
            return outcome;
        }

        /// <summary>
        /// Returns an exception instead of throwing; on success outcome is a boxed value of the
        /// property type, or null for a nullable property.
        /// </summary>
        public Exception TryConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value, out object outcome)
        {
            decimal? arg;
            // Only an exact string takes the text path; any other input, including null, is
            // handled as a native numeric.
            if (value != null && value.GetType() == typeof(string))
            {
                string str = value.ToString().Trim();
                // Blank text on a nullable property gives null; on a plain property it continues
                // and ends as Minimum below.
                if (str == "" && Nullable.GetUnderlyingType(m_propertyType) != null)
                    return TryDecimalToNumeric(null, m_propertyType, out outcome);
                decimal multiplier;
                // Removes a recognized unit from the text and returns its multiplier, which scales
                // a parsed number below.
                str = ValueReplacement.ResolveUnit(Broker.Units, str, out multiplier);
                // A substitute found for the text is used as is, skipping parsing and the range
                // clamp below.
                arg = Brimerel.MethodEditor.Framework.Implementation.ValueReplacement.Get(m_replacementList, str, multiplier);
                if (!arg.HasValue)
                {
                    decimal tmp;
                    // Parses with the given culture, allowing a sign at either end, group
                    // separators and an exponent; under German culture "1,5e2" gives 150.
                    if (decimal.TryParse(str,
                                         NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                                         NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign |
                                         NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands |
                                         NumberStyles.AllowExponent, culture, out tmp))
                    {
                        // Scaled, then clamped but not rounded, unlike Normalize: with range
                        // 0..100 and multiplier 1, "250" becomes 100 and "-5" becomes 0.
                        tmp = Math.Max(tmp * multiplier, Broker.Minimum);
                        arg = Math.Min(tmp, Broker.Maximum);
                    }
                    else if (string.IsNullOrEmpty(str))
                        arg = Broker.Minimum;
                    else
                    {
                        outcome = null;
                        return new ArgumentException("\"" + str + "\" is not a numeric value");
                    }
                }
            }
            else
            {
                // Native numerics are converted without clamping or rounding; null gives a null
                // arg.
                var ex = TryNumericToDecimal(value, out arg);
                if (ex != null)
                {
                    outcome = null;
                    return ex;
                }
            }
            // A null arg reaching here needs a nullable property type, since the plain path reads
            // arg.Value.
            return TryDecimalToNumeric(arg, m_propertyType, out outcome);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            object outcome;
            var ex = TryConvertFrom(context, culture, value, out outcome);
            if (ex != null)
                throw ex;
            return outcome;
        }

        /// <summary>
        /// Converts a native numeric to its string representation, including the unit, or to another native 
        /// numeric type.
        /// </summary>
        /// <param name="context">An <b>ITypeDescriptorContext</b> that provides a format
        /// context that can be used to extract additional information about the environment from which this 
        /// converter is invoked. This parameter or properties of this parameter can be a null reference (Nothing 
        /// in Visual Basic).</param>
        /// <param name="culture">The <b>CultureInfo</b> to use as the current culture.</param>
        /// <param name="value">The <b>Object</b> to convert.</param>
        /// <returns>An <b>Object</b> that represents the converted value.</returns>
        /// <exception cref="NotSupportedException">
        /// The conversion cannot be performed.
        /// </exception>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, 
            object value, Type destinationType)
        {          
            // Runs first for every destination, so a non-numeric value throws ArgumentException
            // before the destination is checked.
            decimal? arg = NumericToDecimal(value);
            if (destinationType == typeof(String))
            {
                // A null value is shown as null text, not an empty string.
                if (!arg.HasValue)
                    return null;
                bool replaced;
                StringBuilder builder = new StringBuilder();
                // Substitute text for the value takes precedence over numeric formatting.
                String text = Brimerel.MethodEditor.Framework.Implementation.ValueReplacement.Get(m_replacementList, arg, out replaced);
                if (text != null)
                    builder.Append(text);
                else
                {
                    builder.Append(arg.Value.ToString(m_formatString, culture));
                    // Drops an "E0" suffix left by the exponent pattern: 1.5 with "0.000E0" gives
                    // "1.500E0" and becomes "1.500", while 1500 stays "1.500E3".
                    if (builder.Length > 2 && builder[builder.Length-1] == '0' && Char.ToLowerInvariant(builder[builder.Length-2])=='e')
                        builder.Length -= 2;
                    replaced = false;
                }
                // Appends the first unit's trimmed name after one space, for example "2.50" with a
                // unit named "m" gives "2.50 m"; skipped when the lookup reported a substitution
                // or the name is blank.
                if (!replaced && Broker.Units.Count > 0)
                {
                    text = ((Brimerel.MethodEditor.Link.Toolbox.Serialization.IFactor)Broker.Units[0]).Name.Trim();
                    if (text != "")
                    {
                        builder.Append(' ');
                        builder.Append(text);
                    }
                }
                return builder.ToString();     
            }
            // Other destinations, such as the decimal? NumericTypeEditor requests, go through
            // DecimalToNumeric and its truncation and overflow rules.
            return DecimalToNumeric(arg, destinationType);
        }
        #endregion

        #region methods
        // since Numeric classes don't support these options
        // return false to avoid execution of the related code by the Property Grid
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return false;
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return false;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return false;
        }
        #endregion

    }
}
