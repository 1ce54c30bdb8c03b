// NumericCheckAttribute: the limits, digits, step, units and named values of a numeric property.
using System;
using System.Globalization;

namespace Brimerel.MethodEditor.Link.PropertyGrids
{
    /// <summary>
    /// Describes how a numeric property is checked and edited. Minimum, Maximum and
    /// MinimumIncrement are each a number in invariant notation or the name of a numeric property
    /// of the container. Units are "name[=factor]" entries separated by ';', the first with factor
    /// 1; Substitutes are "name=value" entries; MinimumSubstitutes and MaximumSubstitutes are names
    /// for the bound.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class NumericCheckAttribute : Attribute
    {
        private readonly string m_minimum;
        private readonly string m_maximum;
        private readonly int m_fractionalDigits;
        private readonly decimal m_increment;
        private readonly string m_minimumIncrement;
        private string m_format = "F";
        private string m_units;
        private string m_substitutes;
        private string m_minimumSubstitutes;
        private string m_maximumSubstitutes;
        private bool m_lowerInfinity;
        private bool m_upperInfinity;

        /// <summary>
        /// The step and the minimum step are one unit of the last fractional digit.
        /// </summary>
        /// <param name="localizationKeysMask">The number of fractional digits (the callers name the parameter so).</param>
        public NumericCheckAttribute(string minimum, string maximum, int localizationKeysMask)
            : this(minimum, maximum, localizationKeysMask, LastDigit(localizationKeysMask).ToString(NumberFormatInfo.InvariantInfo))
        {
        }

        /// <param name="increment">The step, a number in invariant notation.</param>
        public NumericCheckAttribute(string minimum, string maximum, int fractionalDigits, string increment)
            : this(minimum, maximum, fractionalDigits, increment, LastDigit(fractionalDigits).ToString(NumberFormatInfo.InvariantInfo))
        {
        }

        /// <param name="increment">The step, a number in invariant notation.</param>
        /// <param name="minimumIncrement">The step up from the minimum, a number or the name of a numeric property.</param>
        public NumericCheckAttribute(string minimum, string maximum, int fractionalDigits, string increment, string minimumIncrement)
        {
            m_minimum = minimum;
            m_maximum = maximum;
            m_fractionalDigits = fractionalDigits;
            m_increment = decimal.Parse(increment, NumberStyles.Float, NumberFormatInfo.InvariantInfo);
            m_minimumIncrement = minimumIncrement;
        }

        /// <summary>
        /// One unit of the last of the given fractional digits; a decimal holds at most 28.
        /// </summary>
        private static decimal LastDigit(int fractionalDigits)
        {
            decimal step = decimal.One;
            for (int i = Math.Min(fractionalDigits, 28); i > 0; i--)
            {
                step /= 10;
            }
            return step;
        }

        public string Minimum
        {
            get { return m_minimum; }
        }

        public string Maximum
        {
            get { return m_maximum; }
        }

        public int FractionalDigits
        {
            get { return m_fractionalDigits; }
        }

        public decimal Increment
        {
            get { return m_increment; }
        }

        public string MinimumIncrement
        {
            get { return m_minimumIncrement; }
        }

        /// <summary>
        /// The presentation format: "F", "N", "C", "E", "e", "E+" or "e+"; "F" unless set.
        /// </summary>
        public string Format
        {
            get { return m_format; }
            set { m_format = value; }
        }

        public string Units
        {
            get { return m_units; }
            set { m_units = value; }
        }

        public string Substitutes
        {
            get { return m_substitutes; }
            set { m_substitutes = value; }
        }

        public string MinimumSubstitutes
        {
            get { return m_minimumSubstitutes; }
            set { m_minimumSubstitutes = value; }
        }

        public string MaximumSubstitutes
        {
            get { return m_maximumSubstitutes; }
            set { m_maximumSubstitutes = value; }
        }

        /// <summary>
        /// The minimum stands for minus infinity, and its names come from the toolbox.
        /// </summary>
        public bool LowerInfinity
        {
            get { return m_lowerInfinity; }
            set { m_lowerInfinity = value; }
        }

        /// <summary>
        /// The maximum stands for infinity, and its names come from the toolbox.
        /// </summary>
        public bool UpperInfinity
        {
            get { return m_upperInfinity; }
            set { m_upperInfinity = value; }
        }
    }
}
