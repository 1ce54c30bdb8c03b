/*
 * Static helpers for display text: looking up a replacement name for a numeric value, and building
 * a .NET numeric format string from a format letter and a digit count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Generic
{
    public class TextUtils
    {
        /// <summary>
        /// Shows up to 29 fractional digits and drops trailing zeros; 1.50m formats as "1.5".
        /// </summary>
        public const string DecimalFormat = "0.#############################";

        /// <summary>
        /// Returns the name of the first entry whose value equals the given one, so order decides
        /// among duplicates. Null input or no match returns null with isAbsolute false.
        /// </summary>
        public static string Get(IList<IValueReplacement> list, decimal? value, out bool isAbsolute)
        {
            isAbsolute = false;
            if (value == null || list == null)
                return null;
            foreach (IValueReplacement e in list)
            {
                if (e.Value == value.Value)
                {
                    isAbsolute = e.IsAbsoluteValue;
                    return e.Name;
                }
            }
            return null;
        }

        public static string GetFormat(string format, int fractionalDigits)
        {
            // Exponent formats become a custom pattern: ("E", 3) gives "0.000E0" and ("e", 0)
            // gives "0e0". Any other letter is joined with the count, so ("F", 2) gives "F2". The
            // format must not be empty.
            if (char.ToLowerInvariant(format[0]) == 'e')
            {
                var builder = new System.Text.StringBuilder();
                builder.Append("0");
                if (fractionalDigits > 0)
                {
                    builder.Append('.');
                    builder.Append('0', fractionalDigits);
                }
                builder.Append(format[0]);
                builder.Append('0');
                return builder.ToString();
            }
            return format + fractionalDigits.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
        }
    }
}
