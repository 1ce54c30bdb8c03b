/*
 * Type converter and normalizer for single-line text properties. It collapses every run of
 * whitespace into one space and removes leading and trailing whitespace. TryNormalize does the
 * work and reports failure as a returned exception. Normalize and ConvertFrom throw that
 * exception, while TryConvertFrom hands it back. Only strings are accepted as input, and null or
 * DBNull become an empty string.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Brimerel.MethodEditor.Framework.Helper;

namespace Brimerel.MethodEditor.Framework.PropertyGrids
{
	/// <summary>
	/// Converts destructing whitespace characters in a single line's string into single space characters.
	/// Furthermore, leading and tail whitespaces are removed.
	/// </summary>
	internal class SingleLineTextConverter : TypeConverter, INormalizeValue, ITestValue
    {
        internal SingleLineTextConverter()
        {

        }

        /// <summary>
        /// The nullable flag does not change the result. Null and DBNull always give an empty
        /// string, and any non-string value gives a NotSupportedException.
        /// </summary>
        private Exception? TryNormalize(object value, bool nullable, out object outcome)
        {
            if ((value == null) || (value is DBNull))
            {
                outcome = "";
                return null;
            }
            if (value.GetType() == typeof(string))
            {
                string strValue = value.ToString()!;
                var text = new System.Text.StringBuilder(strValue.Length);
                // The buffer is sized to the input length first and cut to writeIndex at the end.
                // The output never exceeds the input, because each written character uses up at
                // least one input character.
                text.Length = strValue.Length;
                bool needBlank = false;
                // headBlank is true before the first word and right after a blank is noted, so
                // leading whitespace and the rest of a run are skipped. needBlank holds back the
                // separator until the next word, so trailing whitespace writes nothing; "  a \t\n
                // b  " becomes "a b".
                bool headBlank = true;
                int writeIndex = 0;
                foreach (char c in strValue)
                {
                    if (Char.IsWhiteSpace(c))
                    {
                        if (!headBlank)
                        {
                            needBlank = true;
                            headBlank = true;
                        }
                    }
                    else
                    {
                        if (needBlank)
                            text[writeIndex++] = ' ';
                        text[writeIndex++] = c;
                        needBlank = false;
                        headBlank = false;
                    }
                }
                text.Length = writeIndex;

                outcome = text.ToString();
                return null;
            }

            outcome = null!;
            return new NotSupportedException("cannot convert from " + value.GetType().Name);
        }


        // normalize a property value into its own type
        public object Normalize(object value, bool nullable)
        {
            var ret = TryNormalize(value, nullable, out var outcome);
            if (ret != null)
                throw ret;
            return outcome;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext? context, Type? sourceType)
        {
            return (sourceType == typeof(string));
        }

        public override bool CanConvertTo(ITypeDescriptorContext? context, Type destinationType)
        {
            return (destinationType == typeof(string));
        }

        public override object ConvertFrom(ITypeDescriptorContext? context, CultureInfo culture, object value)
        {
            // Null input comes back as an empty string, and non-string input throws.
            return Normalize(value, true);
        }
        
        public Exception? TryConvertFrom(ITypeDescriptorContext? context, CultureInfo culture, object value, out object outcome)
        {
            return TryNormalize(value, true, out outcome);
        }

        public override object ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // Any object is turned into text by ToString. Other destination types throw
                // instead of returning null.
                if (value != null)
                    return value.ToString()!;
                return null!;
            }
            throw new NotSupportedException("cannot convert to " + destinationType.Name);
        }

        #region standard value lists support

        public override bool GetCreateInstanceSupported(ITypeDescriptorContext? context)
        {
            return false;
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext? context)
        {
            return false;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext? context)
        {
            return false;
        }
        public override bool GetStandardValuesSupported(ITypeDescriptorContext? context)
        {
            return false;
        }

        #endregion

    }
}
