/*
 * Validates and normalizes the text of a chromatogram mass-range list before it is stored. The
 * constructor binds to a string property descriptor whose container must be a
 * ChromatogramProperty. It takes its numeric limits from the descriptor's broker, or builds a
 * broker spanning the whole decimal range. ConvertFrom either returns the trimmed text untouched,
 * when the instrument does not allow real-range checking, or parses it with
 * ChromatogramSettingsModel.MassRanges, checks each range against the limits and checks the
 * resolved ranges for overlap. It then rebuilds the text sorted and joined by the culture's list
 * separator. ConvertTo only returns the value's ToString, and standard values, sub-properties and
 * instance creation are all switched off.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using Brimerel.MethodEditor.Framework.Editor.Helper;
using Brimerel.MethodEditor.Framework.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.PropertyGrids;
using System.Drawing.Design;
using Brimerel.MethodEditor.Framework.Implementation;


namespace Brimerel.MethodEditor.Framework.RetractableControls.Chromatogram
{
    class ChromatogramMassRangeConverter : TypeConverter
    {
        NumericCheckAttributeBroker m_broker;
        Type m_propertyType;
        string m_formatString;
        IToolbox m_toolbox;
        ChromatogramProperty m_chromatogramProperty;

        /// <summary>
        /// Throws NotSupportedException unless the descriptor is string-typed and its accessor's
        /// container is a ChromatogramProperty; the container is kept because ConvertFrom needs its
        /// Model to resolve ranges.
        /// </summary>
        internal ChromatogramMassRangeConverter(StandardPropertyDescriptor descriptor)
        {
            if (descriptor.IsString == false)
            {
                throw new NotSupportedException("ChromatogramMassRangeConverter need string data");
            }
            m_chromatogramProperty = descriptor.Accessor.Container as ChromatogramProperty;
            if(m_chromatogramProperty == null)
            {
                throw new NotSupportedException("ChromatogramMassRangeConverter needs a ChromatogramProperty as its container");
            }
            m_toolbox = descriptor.Accessor.Toolbox;
            NumericCheckAttribute NumAtt;
            if (descriptor.NumericBroker == null)
            {
                // Without a broker on the descriptor, the limits become the full decimal range
                // with 29 fractional digits, so in practice only parsing and overlap can fail; the
                // format string uses the same 29-digit precision.
                NumAtt = new NumericCheckAttribute(decimal.MinValue.ToString("0.#############################"), decimal.MaxValue.ToString("0.#############################"), 29);
                m_broker = new NumericCheckAttributeBroker(m_toolbox, NumAtt, descriptor);
                m_formatString = "0.#############################";
            }
            else
            {
                m_broker = descriptor.NumericBroker;
                // With a broker, the format is fixed-point with the broker's digit count, e.g. 5
                // fractional digits gives "F5".
                string formatting = m_broker.FractionalDigits.ToString(NumberFormatInfo.InvariantInfo);
                m_formatString = "F" + formatting;
            }
            m_propertyType = descriptor.PropertyType;
        }

        internal NumericCheckAttributeBroker Broker { get { return m_broker; } }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // A null value yields an empty string rather than an exception.
            if (value == null)
            {
                return "";
            }

            if (value.GetType() == typeof(string))
            {
                // do the conversion from the string to m_propertyType
                // be careful: convert has to return the correct type!

                bool deactivateRangeCheck = (m_toolbox.InstrumentValues.Properties & InstrumentValues.ValueProperties.AllowChromatogramRealRange) == 0;
                // Validation only runs when the AllowChromatogramRealRange flag is set in the
                // instrument's value properties; otherwise the text is stored as typed, apart from
                // trimming.
                if (deactivateRangeCheck)
                {
                    // Simply return the string without checking anything
                    return value.ToString().Trim();
                }
                decimal lowerLimit = m_broker.Minimum;
                decimal upperLimit = m_broker.Maximum;
                string complaintMessage = string.Format(CultureInfo.CurrentCulture, "Please enter a value between {0:F5} and {1:F5}", lowerLimit, upperLimit);
                // MassRanges returns null for text it cannot parse, and that is reported with the
                // same out-of-range message.
                ChromatogramSettingsModel.RangeItem[] ranges = ChromatogramSettingsModel.MassRanges(value.ToString());
                if (ranges == null)
                {
                    throw new ArgumentOutOfRangeException(complaintMessage, (Exception)null);
                }
                foreach (ChromatogramSettingsModel.RangeItem rangeItem in ranges)
                {
                    // Start must lie within the broker limits, but End is only checked against the
                    // upper limit and only when present; e.g. with limits 50 to 2000, "40-100"
                    // fails on its start and "100-2500" fails on its end.
                    if (rangeItem.Start < lowerLimit || rangeItem.Start > upperLimit)
                    {
                        throw new ArgumentOutOfRangeException(complaintMessage, (Exception)null);
                    }
                    if (rangeItem.End.HasValue && rangeItem.End.Value > upperLimit)
                    {
                        throw new ArgumentOutOfRangeException(complaintMessage, (Exception)null);
                    }
                }
                // The overlap loop reads End.Value of each preceding resolved item, so every
                // resolved item except the last must carry an End or the loop throws.
                ChromatogramSettingsModel.RangeItem[] resolvedRanges = ChromatogramSettingsModel.ResolveMassRanges(ranges, m_chromatogramProperty.Model, true);
                for (int idx = 1; idx < resolvedRanges.Length; ++idx)
                {
                    // Touching ranges count as overlapping because equality is rejected: 100-200
                    // followed by 200-300 fails.
                    if (resolvedRanges[idx].Start <= resolvedRanges[idx - 1].End.Value)
                    {
                        throw new ArgumentException("The specified mass ranges overlap.\nPlease correct this problem.");
                    }
                }

                // The parsed items are sorted and written out, not the resolved ones; each is
                // rendered by its ToString, and items are joined by the current culture's list
                // separator plus a space, e.g. "a, b, c" under a comma separator.
                Array.Sort(ranges);
                StringBuilder sb = new StringBuilder(200);
                for (int i = 0; i < ranges.Length; ++i)
                {
                    if (i != 0)
                    {
                        sb.Append(CultureInfo.CurrentCulture.TextInfo.ListSeparator);
                        sb.Append(' ');
                    }
                    sb.Append(ranges[i]);
                }
                return sb.ToString();
            }
            else
            {
                // Any non-string input is rejected.
                throw new NotSupportedException("cannot convert from " + value.GetType().Name);
            }
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only string targets are supported; a null value converts to null instead of an empty
            // string.
            if (destinationType == typeof(string))
            {
                if (value != null)
                {
                    return value.ToString();
                }
                return null;
            }
            else
            {
                throw new NotSupportedException("cannot convert to " + destinationType.Name);
            }
        }

        /// <summary>
        /// Instance creation, sub-properties and a standard-value list are all declined, so the
        /// grid edits the value as plain text.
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
