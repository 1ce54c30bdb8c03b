using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Brimerel.MethodEditor.Framework.Helper;



namespace Brimerel.MethodEditor.Framework.PropertyGrids
{
    /// <remarks>
    ///  Inherit from <see cref="TypeConverter" />  <br />
    ///  Implements multiple interfaces:
    /// <see cref="INormalizeValue" /> 
    /// and
    /// <see cref="ITestValue" /> 
    /// .  <br />
    ///  </remarks>
     internal class NumericSelectionTypeConverter : TypeConverter, INormalizeValue, ITestValue
    {
        #region member variables
         /// <summary>
         /// The descriptor.
         /// </summary>
        private StandardPropertyDescriptor m_descriptor;
        #endregion // member variables

        #region construction
         /// <summary>
         /// The numeric selection type converter.
         /// </summary>
         /// <param name="descriptor">
         ///     The descriptor.
         /// </param>
         /// <exception cref="NotSupportedException">
         ///     The NumericSelectionTypeConverter needs to be used with a numeric argument, 
         ///     attributed with selection statements.
         /// </exception>
         internal NumericSelectionTypeConverter(StandardPropertyDescriptor descriptor)
        {
            m_descriptor = descriptor;

            // Both checks throw the same exception, so callers cannot tell which one failed.
            if (!m_descriptor.IsNumericSelection)
            {
                throw new NotSupportedException(
                    "The NumericSelectionTypeConverter needs to be used with a numeric argument, attributed with selection statements.");
            }

            Items = NumericSelectionAttributeBroker.Construct(m_descriptor);
            // From here on Items is never empty, which makes Items[0] safe throughout the class.
            if (Items.Length == 0)
            {
                throw new NotSupportedException(
                    "The NumericSelectionTypeConverter needs to be used with a numeric argument, attributed with selection statements.");
            }
        }
        #endregion // construction
        
        #region Presentation helper

         /// <summary> The numeric selection attribute broker [ ]. </summary>
         internal NumericSelectionAttributeBroker[] Items { get; private set; }

         /// <summary>
         /// This helper function normalizes the given value.
         /// </summary>
         /// <param name="value">
         /// The given object is nullable.
         /// </param>
         /// <param name="nullable">
         /// A value that defines whether the given value is nullable.
         /// </param>
         /// <returns>
         /// The normalized object.
         /// </returns>
         /// <exception cref="ArgumentNullException">
         /// The value is null (nothing) and is not nullable.
         /// </exception>
         /// <exception cref="NotSupportedException">
         /// The conversion fails.
         /// </exception>
         /// <exception cref="ArgumentException">
         /// The conversion leads to an invalid type.
         /// </exception>
         public object Normalize(object value, bool nullable)
        {
            Type type = m_descriptor.PropertyType;
            if (value == null || value is DBNull)
            {
                if (nullable)
                    return value;

                throw new ArgumentNullException(type.Name);
            }
            
            bool isNullableConverter = true;

            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying == null)
            {
                underlying = type;
                isNullableConverter = false;
            }
            
            Type valueType = value.GetType();
            if ((nullable || isNullableConverter) && Nullable.GetUnderlyingType(valueType) is Type srcEffective)
            {
                valueType = srcEffective;
            }

            // The types must match exactly, with no widening; for example, an int value for a long
            // property is rejected.
            if (valueType != underlying)
            {
                throw new NotSupportedException("cannot convert from " + valueType.Name + " to " + underlying.Name);
            }

            Decimal? number = NumericTypeConverter.NumericToDecimal(value, true);
            // Only values registered by a visible item are accepted.
            int index = NumericSelectionItem.Find(Items, number);
            if (index >= 0)
            {
                number = Items[index].Value;
            }
            else
            {
                // Here, unlike in TryConvertFrom, a number without a matching item is an error.
                throw new ArgumentException("Cannot find a regisetered replacement for " + value);
            }
            return NumericTypeConverter.DecimalToNumeric(number, type);
        }

         /// <summary>
         /// This function implements from TypeConverter.
         /// </summary>
         /// <param name="context">
         ///     Context of evaluation is ignored.
         /// </param>
         /// <param name="sourceType">
         ///     Type that might be null in case no value is present.
         /// </param>
         /// <returns>
         /// In case the source type is a <see cref="string"/> true, false otherwise.
         /// </returns>
         public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(String);
        }

         /// <summary>
         /// This function implements from TypeConverter.
         /// </summary>
         /// <param name="context">
         /// Context of evaluation is ignored.
         /// </param>
         /// <param name="destinationType">
         /// Type of destination.
         /// </param>
         /// <returns>
         /// True in case the destinationType is String.
         /// </returns>
         public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(String);
        }

         /// <summary>
         /// This function implements from ITestValue.
         /// </summary>
         /// <param name="context">
         /// Context of evaluation is ignored.
         /// </param>
         /// <param name="culture">
         /// Culture used to parse numeric text.
         /// </param>
         /// <param name="value">
         /// Value that might be <see cref="Null"/>.
         /// </param>
         /// <param name="outcome">
         /// The converted value.
         /// </param>
         /// <returns>
         /// Null in case of success or an exception otherwise.
         /// </returns>
         public Exception TryConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, out object outcome)
        {
            Decimal? number;
            int index;
            Exception failure = null;

            string text = null;
            if (value == null || value.GetType() == typeof(String))
            {
                string source;
                if (value == null)
                {
                    text = null;
                    source = null;
                }
                else
                {
                    text = value.ToString().Trim();
                    source = text;

                    // Check whether the value is a number followed by its unit
                    if (Items.Length > 0 &&
                        Items[0].Unit != "" &&
                        source.EndsWith(Items[0].Unit, StringComparison.CurrentCultureIgnoreCase))
                    {
                        source = text.Substring(0, text.Length - Items[0].Unit.Length).Trim();
                    }
                }
                // Empty text, or text that is only the unit, gives a null value.
                if ((text == null) || (text == "") || (source == ""))
                {
                    number = null;
                }
                else if ((index = NumericSelectionItem.Find(this.Items, text, true)) != -1)
                {
                    number = this.Items[index].Value;
                }
                else if (Items[0].AcceptedNumerically &&
                    Decimal.TryParse(source,
                        System.Globalization.NumberStyles.AllowLeadingWhite |
                        System.Globalization.NumberStyles.AllowTrailingWhite |
                        System.Globalization.NumberStyles.AllowLeadingSign |
                        System.Globalization.NumberStyles.AllowTrailingSign |
                        System.Globalization.NumberStyles.AllowDecimalPoint |
                        System.Globalization.NumberStyles.AllowThousands |
                        System.Globalization.NumberStyles.AllowExponent,
                        culture, out Decimal readValue))
                {
                    number = readValue;
                }
                else if ((index = NumericSelectionItem.Find(this.Items, text, false)) != -1)
                {
                    number = this.Items[index].Value;
                }
                else
                {
                    outcome = null;
                    return new ArgumentException("\"" + text + "\" is not a numeric value");
                }
            }
            else
            {
                failure = NumericTypeConverter.TryNumericToDecimal(value, true, out number);
            }
            if (failure != null)
            {
                outcome = null;
                return failure;
            }

            // A number that matches an item is replaced by that item's registered value. Numbers
            // without a match pass through unchanged.
            index = NumericSelectionItem.Find(Items, number);
            if (index >= 0)
            {
                number = Items[index].Value;
            }
            return NumericTypeConverter.TryDecimalToNumeric(number, m_descriptor.PropertyType, out outcome);
        }

        /// <summary>
        /// This function overrides from TypeConverter.
        /// </summary>
        /// <param name="context">
        /// Context of evaluation is ignored.
        /// </param>
        /// <param name="culture">
        /// Culture of evaluation is used with the attribute interface.
        /// </param>
        /// <param name="value">
        /// Value is the source value to convert .
        /// </param>
        /// <returns>
        /// A presentation or value.
        /// </returns>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            object outcome;
            Exception failure = TryConvertFrom(context, culture, value, out outcome);
            if (failure != null)
                throw failure;
            return outcome;
        }

        /// <summary>
        /// This function overrides from TypeConverter.
        /// </summary>
        /// <param name="context">
        /// Context of evaluation is ignored.
        /// </param>
        /// <param name="culture">
        /// Culture of evaluation is ignored.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="destinationType">
        /// The destination type.
        /// </param>
        /// <returns>
        /// Returns the converted value as described by the attribute information.
        /// </returns>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            Decimal? subject = NumericTypeConverter.NumericToDecimal(value, true);

            if (destinationType == typeof(String))
            {
                int index = NumericSelectionItem.Find(this.Items, subject);
                // Returns null, not text, when the value belongs to no item.
                if (index == -1)
                    return null;

                return Items[index].PropertyDescription;
            }
            return NumericTypeConverter.DecimalToNumeric(subject, destinationType);
        }

        /// <summary> This function implements from TypeConverter. </summary>
        /// <param name="context"> Context of evaluation is ignored. </param>
        /// <returns> Always false. </returns>
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return false;
        }

        /// <summary> This function implements from TypeConverter. </summary>
        /// <param name="context"> Context of evaluation is ignored. </param>
        /// <returns> Always false. </returns>
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return false;
        }

        /// <summary> This function implements from TypeConverter. </summary>
        /// <param name="context"> Context of evaluation is ignored. </param>
        /// <returns> The standard values exclusive. </returns>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // The list is exclusive only when free numbers are not accepted.
            return !Items[0].AcceptedNumerically;
        }

        /// <summary> This function implements from TypeConverter. </summary>
        /// <param name="context"> Context of evaluation is ignored. </param>
        /// <returns> The <see cref="StandardValuesCollection" />. <br />
        /// Contains all numeric values that are used for some sort of representation (a value 
        /// might be used several time with variing representations). <br />
        /// </returns>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            List<object> values = new List<object>();
            foreach (NumericSelectionAttributeBroker item in Items)
            {
                // Converted to the property's own type so the grid can compare the values with the
                // current value.
                values.Add(NumericTypeConverter.DecimalToNumeric(item.Value, m_descriptor.PropertyType));
            }
            return new TypeConverter.StandardValuesCollection(values);
        }

        /// <summary> This function implements from TypeConverter. </summary>
        /// <param name="context"> Context of evaluation is ignored. </param>
        /// <returns> Always true. </returns>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
        #endregion
    }
}
