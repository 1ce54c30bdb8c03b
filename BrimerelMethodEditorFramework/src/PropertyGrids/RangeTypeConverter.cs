/*
 * Converts between text and range objects for a property grid, using the range it was built with
 * for limits, names and units. Parsing tries whole-string range names first. It then strips a unit
 * to get a scale factor and splits the text into low and high parts with three splitters tried in
 * turn. Each part is parsed as a named value or a decimal, and the range checks the bounds and
 * builds the result. Formatting reverses this: it prefers range names and value names, and writes
 * "low to high" plus the first unit's name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using Brimerel.MethodEditor.Framework.Helper;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Framework.PropertyGrids
{
    /// <summary>
    /// This class is a <see cref="TypeConverter"/> that
    /// validates/converts strings to <see cref="IUiRange"/> 
    /// compatible object and vice versa.
    /// </summary>
    internal class RangeTypeConverter : TypeConverter, INormalizeValue, ITestValue
    {
        /// <summary>
        /// Requires a descriptor flagged as a range, and its Value becomes Range. If that Value is
        /// not an IUiRange, Range ends up null.
        /// </summary>
        internal RangeTypeConverter(StandardPropertyDescriptor descriptor)
        {
            if (!descriptor.IsRange)
            {
                throw new NotSupportedException("RangeTypeConverter need range data");
            }
            Range = descriptor.Value as IUiRange;
        }

        internal RangeTypeConverter(IUiRange range)
        {
            Range = range;
        }

        /// <summary>
        /// The range object being handled.
        /// </summary>
        internal IUiRange Range
        {
            get; private set;
        }

        #region INormalizeValue Members

        /// <summary>
        /// Formats the value as invariant text with ConvertTo and parses it back with ConvertFrom.
        /// The result therefore goes through the same splitting, naming and Check steps as typed
        /// input, and text that cannot be reparsed throws from ConvertFrom.
        /// </summary>
        public object Normalize(object value, bool nullable)
        {
            return this.ConvertFromInvariantString(ConvertToInvariantString(value));
        }

        #endregion

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string);
        }

        /// <summary>
        /// Splits on "to", "..", or an en dash, matched case-sensitively, and succeeds only when
        /// the text holds exactly one separator. For example, "1 to 5" gives "1" and "5", while
        /// "1..5..9" fails. Because this runs first, "-1 to 5" never reaches the minus splitter.
        /// </summary>
        private bool ChopSave(string input, out string lowStr, out string highStr)
        {
            string[] parts = input.Split(new string[] { "to", "..", "–" }, StringSplitOptions.None);
            if (parts.Length == 2)
            {
                lowStr = parts[0].Trim();
                highStr = parts[1].Trim();
                return true;
            }

            lowStr = highStr = null;
            return false;
        }

        /// <summary>
        /// Picks the first '-' that cannot be a sign: one followed by whitespace or ending the
        /// text, or any '-' when the low bound's minimum is not negative. With negatives allowed,
        /// "-3 - -1" splits at index 3 into "-3" and "-1", while "1-5" finds no separator and falls
        /// through to the space splitter. With negatives disallowed, "1-5" splits at index 1.
        /// </summary>
        private bool ChopOnMinus(string input, out string lowStr, out string highStr)
        {
            decimal minimum, maximum;
            Range.GetMinimumMaximum(out minimum, out maximum, RangeEditBox.Low);
            bool negativeAllowed = minimum < decimal.Zero;

            int sepPos = 0;
            for (; sepPos < input.Length; sepPos++)
                if (input[sepPos] == '-')
                    // a '-' followed by a blank is a separator (input like "-1 - -3");
                    // if negative values are not allowed, every '-' is a separator
                    if (sepPos + 1 >= input.Length || Char.IsWhiteSpace(input[sepPos + 1]) || !negativeAllowed)
                        break;

            if (sepPos < input.Length)
            {
                lowStr = input.Substring(0, sepPos).Trim();
                highStr = input.Substring(sepPos + 1).Trim();
                return true;
            }

            lowStr = highStr = null;
            return false;
        }

        /// <summary>
        /// Splits at the first whitespace of the trimmed text, so "2 7" gives "2" and "7". Any
        /// further words stay, trimmed, in the high part.
        /// </summary>
        private bool ChopOnSpace(string input, out string lowStr, out string highStr)
        {
            input = input.Trim();
            for (int i = 0; i < input.Length; i++)
            {
                if (Char.IsWhiteSpace(input[i]))
                {
                    lowStr = input.Substring(0, i).Trim();
                    highStr = input.Substring(i + 1).Trim();
                    return true;
                }
            }

            lowStr = highStr = null;
            return false;
        }

        /// <summary>
        /// Tries the bound's named values before numeric parsing and hands factor to that lookup. A
        /// number may carry a sign, a decimal point, formatProvider's group separators and an
        /// exponent, and is then scaled by factor: with factor 1000, "2.5" yields 2500.
        /// </summary>
        private bool Parse(string str, out decimal value, decimal factor, IList<IValueReplacement> standardNames, IFormatProvider formatProvider)
        {
            decimal? valueNamed = ValueReplacement.Get(standardNames, str, factor);
            if (valueNamed.HasValue)
            {
                value = valueNamed.Value;
                return true;
            }
            
            NumberStyles numberStyles = 
                NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | 
                NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent;

            if (decimal.TryParse(
                    str, 
                    numberStyles, 
                    formatProvider, 
                    out value))
            {
                value *= factor;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns an exception instead of throwing, so callers can test input, and sets outcome to
        /// null on each failure. Equal bounds pass the ordering test.
        /// </summary>
        private Exception TryCreateFrom(string lowStr, string highStr, decimal factor, IFormatProvider formatProvider, out object outcome)
        {
            IUiRange range = Range;
            decimal low;
            if (!Parse(lowStr, out low, factor, range.GetValueNames(RangeEditBox.Low), formatProvider))
            {
                outcome = null;
                return new ArgumentException("Lower value of the range(" + lowStr + " to " + highStr + ") not acceptable");
            }
            decimal high;
            if (!Parse(highStr, out high, factor, range.GetValueNames(RangeEditBox.High), formatProvider))
            {
                outcome = null;
                return new ArgumentException("Higher value of the range(" + lowStr + " to " + highStr + ") not acceptable");
            }

            if (low > high)
            {
                outcome = null;
                return new ArgumentException("Higher value of the range(" + lowStr + " to " + highStr + ") smaller than lower value");
            }

            // With ShowCenterWidth, the pair is first checked as a whole and accepted only if
            // Check leaves both bounds exactly as parsed. Otherwise the original bounds go to the
            // single-box check below.
            if (Range.ShowCenterWidth)
            {
                decimal newLow = low, newHigh = high;
                range.Check(ref newLow, ref newHigh, RangeEditBox.All);
                if (low == newLow && high == newHigh)
                {
                    outcome = range.CreateFrom(newLow, newHigh);
                    return null;
                }
            }
            // If the parsed low equals the current low, the high is treated as the edited value
            // and checked as such; otherwise the low is. Check receives both bounds by reference
            // before the range is built.
            range.Check(ref low, ref high, range.Low == low ? RangeEditBox.High : RangeEditBox.Low);
            outcome = range.CreateFrom(low, high);
            return null;
        }

        /// <summary>
        /// Non-string input yields an ArgumentException with no message, and null input throws on
        /// GetType.
        /// </summary>
        public Exception TryConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value, out object outcome)
        {
            if (value.GetType() == typeof(string))
            {
                string str = value.ToString().Trim();
                IUiRange range = Range;
                IList<IRangeReplacement> rangeNames = range.GetRangeNames();
                if (rangeNames != null)
                {
                    foreach (IRangeReplacement rangeName in rangeNames)
                    {
                        if (rangeName.Name.Equals(str, rangeName.NameComparer))
                        {
                            outcome = range.CreateFrom(rangeName.Start, rangeName.End);
                            return null;
                        }
                    }
                }
                decimal factor;
                // Removes the unit suffix and returns its scale in factor, which Parse applies to
                // both bounds.
                str = ValueReplacement.ResolveUnit(range.Units, str, out factor);
                string lowStr, highStr;
                // Order matters: explicit separators come first, then a minus that cannot be a
                // sign, then whitespace, so a leading sign is not taken as a separator.
                if (ChopSave(str, out lowStr, out highStr) || ChopOnMinus(str, out lowStr, out highStr) || ChopOnSpace(str, out lowStr, out highStr))
                {
                    return TryCreateFrom(lowStr, highStr, factor, culture, out outcome);
                }
                else
                {
                    outcome = null;
                    return new ArgumentException("Cannot determine range delimiter. Use 'to', '..', '-' or a space.");
                }
            }

            outcome = null;
            return new ArgumentException();
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            object retVal;
            Exception ex = TryConvertFrom(context, culture, value, out retVal);
            if (ex != null)
                throw ex;
            return retVal;
        }

        /// <summary>
        /// Converting anything other than an IUiRange to string gives null.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                IUiRange range = value as IUiRange;
                if (range != null)
                {
                    IList<IRangeReplacement> rangeNames = range.GetRangeNames();
                    if (rangeNames != null)
                    {
                        foreach (IRangeReplacement rangeName in rangeNames)
                        {
                            // The first matching name wins. A MatchDistance name compares only the
                            // width, so one defined as 0 to 10 also names 5 to 15.
                            if (rangeName.MatchDistance)
                            {
                                if (range.High - range.Low == rangeName.End - rangeName.Start)
                                    return rangeName.Name;
                            }
                            else
                                if (rangeName.Start == range.Low &&
                                    rangeName.End == range.High)
                                    return rangeName.Name;
                        }
                    }
                    StringBuilder result = new StringBuilder();
                    bool found;
                    // A bound with a value name is written by that name. Any other bound is
                    // written with up to 29 decimals, no trailing zeros and no group separators,
                    // so 2.50 prints as "2.5". The " to " separator lets ChopSave split the text
                    // again.
                    string replaced = ValueReplacement.Get(range.GetValueNames(RangeEditBox.Low), range.Low, out found);
                    if (replaced != null)
                        result.Append(replaced);
                    else
                        result.AppendFormat(culture, "{0:0.#############################}", range.Low);
                    result.Append(" to ");

                    replaced = ValueReplacement.Get(range.GetValueNames(RangeEditBox.High), range.High, out found);
                    if (replaced != null)
                        result.Append(replaced);
                    else
                        result.AppendFormat(culture, "{0:0.#############################}", range.High);

                    // The unit comes from the converter's own Range, not from the converted value,
                    // and is the trimmed name of its first unit. A blank name adds nothing.
                    if (Range.Units != null && Range.Units.Count > 0)
                    {
                        string unit = ((IFactor)Range.Units[0]).Name.Trim();
                        if (unit != "")
                        {
                            result.Append(" ");
                            result.Append(unit);
                        }
                    }
                    return result.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Offers no instance creation, sub-properties or standard value list, so text is the only
        /// way values arrive.
        /// </summary>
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
    }
}
