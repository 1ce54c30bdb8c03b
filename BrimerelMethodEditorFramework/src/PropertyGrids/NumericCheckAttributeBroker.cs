using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Brimerel.MethodEditor.Framework.PropertyGrids
{
     /// <summary>
     ///   Broker class for NumericCheckAttribute </summary>
    public class NumericCheckAttributeBroker
    {
         #region Construction

         /// <summary>
         ///   Initializes a new instance of the <see cref="NumericCheckAttributeBroker" /> class. </summary>
         /// <param name="toolbox"> The toolbox. </param>
         /// <param name="attribute"> The three-some of <see cref="Link.PropertyGrids.NumericCheckAttribute"/>. </param>
         /// <param name="container"> The class that contains the property that this NumericCheckAttribute three-some belongs to. </param>
        public NumericCheckAttributeBroker(Link.Toolbox.IToolbox toolbox, Link.PropertyGrids.NumericCheckAttribute attribute, object container)
        {
            // Only the descriptor constructor sets this, and it does so after this constructor has
            // run.
            Descriptor = null;
            m_toolbox = toolbox;
            m_attribute = attribute;
            m_instance = container;
            Type instanceType = m_instance.GetType();
            // A literal bound comes back as a number. Otherwise the result is null and the out
            // parameter carries the container property, which Minimum reads on every call.
            m_lower = ShowIfAttributeBroker.CheckNumberOrName(m_attribute.Minimum, instanceType, out m_minimum);
            m_upper = ShowIfAttributeBroker.CheckNumberOrName(m_attribute.Maximum, instanceType, out m_maximum);
            m_minimumIncrement = ShowIfAttributeBroker.CheckNumberOrName(m_attribute.MinimumIncrement, instanceType, out m_infoMinimumIncrement);
            // Must come after m_attribute is set. It throws if the first unit's factor is not 1.
            ParseUnits();
        }

         /// <summary>
         ///   Initializes a new instance of the <see cref="NumericCheckAttributeBroker" /> class. </summary>
         /// <param name="toolbox"> The toolbox. </param>
         /// <param name="attribute"> The three-some of <see cref="NumericCheckAttribute"/>. </param>
         /// <param name="descriptor"> The descriptor. </param>
        public NumericCheckAttributeBroker(Link.Toolbox.IToolbox toolbox, Link.PropertyGrids.NumericCheckAttribute attribute, StandardPropertyDescriptor descriptor)
            : this(toolbox, attribute, descriptor.Container)
        {
            // Set after the chained constructor, which leaves Descriptor null.
            Descriptor = descriptor;
        }

         /// <summary>
         ///   Initializes a new instance of the <see cref="NumericCheckAttributeBroker" /> class. </summary>
         /// <param name="toolbox"> The toolbox. </param>
         /// <param name="minimum"> The minimum suggested value. </param>
         /// <param name="maximum"> The maximum suggested value. </param>
         /// <param name="fractionalDigits"> Suggested number of decimal places. </param>
         /// <param name="increment"> The suggested increment (step). </param>
         /// <param name="units"> The units. </param>
         public NumericCheckAttributeBroker(Link.Toolbox.IToolbox toolbox, decimal minimum, decimal maximum, int fractionalDigits, decimal increment, string units)
        {
            Descriptor = null;
            this.m_toolbox = toolbox;
            NumberFormatInfo format = NumberFormatInfo.InvariantInfo;
            // The 29 optional digits keep every decimal digit without trailing zeros or an
            // exponent, e.g. 0.50m becomes "0.5". The invariant culture keeps the text parseable
            // on any machine.
            m_attribute = new Link.PropertyGrids.NumericCheckAttribute(
                minimum.ToString("0.#############################", format),
                maximum.ToString("0.#############################", format),
                fractionalDigits,
                increment.ToString("0.#############################", format));
            // The bounds are fixed numbers here and m_instance stays null, so Minimum and Maximum
            // never go through reflection.
            m_lower = minimum;
            m_upper = maximum;
            m_minimumIncrement = increment;
            m_attribute.Units = units;
            ParseUnits();
        }

         /// <summary>
         ///   Initializes a new instance of the <see cref="NumericCheckAttributeBroker" /> class. </summary>
         /// <param name="toolbox"> The toolbox. </param>
         /// <param name="minimum"> The minimum suggested value. </param>
         /// <param name="maximum"> The maximum suggested value. </param>
         /// <param name="fractionalDigits"> Suggested number of decimal places. </param>
         /// <param name="increment"> The suggested increment (step). </param>
         /// <param name="units"> The units. </param>
         public NumericCheckAttributeBroker(Link.Toolbox.IToolbox toolbox, decimal minimum, decimal maximum, int fractionalDigits, decimal increment, IList<Link.Toolbox.Serialization.IUnit> units)
        {
            Descriptor = null;
            this.m_toolbox = toolbox;
            NumberFormatInfo format = NumberFormatInfo.InvariantInfo;
            m_attribute = new Link.PropertyGrids.NumericCheckAttribute(
                minimum.ToString("0.#############################", format),
                maximum.ToString("0.#############################", format),
                fractionalDigits,
                increment.ToString("0.#############################", format));
            m_lower = minimum;
            m_upper = maximum;
            m_minimumIncrement = increment;
            // The list is kept as given. SetUnits only checks it and writes its text form back to
            // the attribute.
            m_units = units;
            SetUnits();
        }

        #endregion

         #region Properties

         /// <summary>
         ///   Gets the minimum suggested value. </summary>
         /// <value> The minimum. </value>
         public Decimal Minimum
        {
            get
            {
                // A literal bound wins. Otherwise the container property is read on each call, so
                // the value follows changes to the container.
                if (m_lower != null)
                    return m_lower.Value;

                return ShowIfAttributeBroker.ValueResolve(m_instance, m_minimum);
            }
        }

         /// <summary>
         ///   Gets the maximum suggested value. </summary>
         /// <value> The maximum. </value>
         public Decimal Maximum
        {
            get
            {
                if (m_upper != null)
                    return m_upper.Value;

                return ShowIfAttributeBroker.ValueResolve(m_instance, m_maximum);
            }
        }

         /// <summary>
         ///   Gets the suggested increment (step). </summary>
         /// <value> The increment. </value>
         public Decimal Increment
        {
            // Unlike MinimumIncrement, this value is never resolved from a container property.
            get { return m_attribute.Increment; }
        }

         /// <summary>
         ///   Gets the minimum increment (minimum step). </summary>
         /// <value> The minimum increment. </value>
         public Decimal MinimumIncrement
        {
            get
            {
                if (m_minimumIncrement != null)
                    return m_minimumIncrement.Value;

                return ShowIfAttributeBroker.ValueResolve(m_instance, m_infoMinimumIncrement);
            }
        }

         /// <summary>
         ///   Gets the suggested number of decimal places. </summary>
         /// <value> The suggested number of decimal places. </value>
         public int FractionalDigits
        {
            get { return m_attribute.FractionalDigits; }
        }

         /// <summary>
         /// This helper creates a list of IValueReplacement from the given textual representation with respect to infinity.
         /// </summary>
         /// <param name="isMaximum"> Verifies if the current value is a maximum. </param>
         /// <param name="value"> The value used to create the parameter. </param>
         /// <param name="infinity"> A value indicating whether the value is supposed to consider infinity or not. </param>
         /// <param name="substitutes">
         /// The textual representation of the list of IValueReplacement.
         /// </param>
         /// <returns>
         /// The list of IValueReplacement.
         /// </returns>
         private IList<Link.PropertyGrids.IValueReplacement> CreateSubstitutes(bool isMaximum, Decimal value, bool infinity, string substitutes)
        {
            IList<Link.PropertyGrids.IValueReplacement> returned;
            string[] substitute = null;

            if (substitutes != null)
            {
                List<string> names = new List<string>();
                // Empty entries are kept, so "a;;b" gives three names, one of them empty.
                foreach (string item in substitutes.Split(SemicolonSeparator))
                {
                    names.Add(item.Trim());
                }
                substitute = names.ToArray();
            }

            // The toolbox builds both the lower and the upper list. Only the side asked for is
            // kept, and the other side gets 0 and no names.
            if (infinity)
            {
                IList<Link.PropertyGrids.IValueReplacement> minimum;
                IList<Link.PropertyGrids.IValueReplacement> maximum;
                if (isMaximum)
                {
                    m_toolbox.GetInfinityLists(value, substitute, 0, null, out returned, out maximum);
                }
                else
                {
                    m_toolbox.GetInfinityLists(0, null, value, substitute, out minimum, out returned);
                }
            }
            else
            {
                returned = Implementation.ValueReplacement.From(value, substitute, null);
            }
            return returned;
        }

         /// <summary>
         /// This helper creates an appropriate textual representation of a list of IValueReplacement.
         /// </summary>
         /// <param name="substitutes"> The list of IValueReplacement </param>
         /// <param name="value"> A numerical value that has to exist in the list. </param>
         /// <returns> The textual representation of the list. </returns>
         private string CreateSubstitutes(IList<Link.PropertyGrids.IValueReplacement> substitutes, Decimal value)
        {
            StringBuilder builder = null;
            foreach (Link.PropertyGrids.IValueReplacement item in substitutes)
            {
                // Only names whose value equals the bound are kept. For example, {Off=0, None=0,
                // Max=10} with value 0 gives "Off;None".
                if (item.Value == value)
                {
                    if (builder == null)
                    {
                        builder = new StringBuilder((item.Name ?? "").Trim());
                    }
                    else
                    {
                        builder.Append(';');
                        builder.Append((item.Name ?? "").Trim());
                    }
                }
            }
            // Null when nothing matches, which leaves the attribute without substitutes for that
            // bound.
            if (builder == null)
                return null;
            return builder.ToString();
        }

         /// <summary>
         /// This helper creates an list of IValueReplacement with respect to the given textual representation.
         /// </summary>
         /// <param name="substitutes"> The textual representation of the list. </param>
         /// <returns> The list of IValueReplacement </returns>
         private IList<Link.PropertyGrids.IValueReplacement> CreateSubstitutes(string substitutes)
        {
            if (substitutes == null)
                return null;

            List<Link.PropertyGrids.IValueReplacement> returned = new List<Link.PropertyGrids.IValueReplacement>();

            // Every entry needs an '=': without one, parts[1] throws IndexOutOfRangeException. A
            // bad number throws FormatException. Text such as "Half=0.5" is read in the invariant
            // culture.
            foreach (string item in substitutes.Split(SemicolonSeparator, StringSplitOptions.None))
            {
                string[] parts = item.Split(EqualSignSeparator, 2, StringSplitOptions.None);
                string name = parts[0].Trim();
                decimal value = Decimal.Parse(parts[1], NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                            NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint |
                            NumberStyles.AllowThousands | NumberStyles.AllowExponent,
                            NumberFormatInfo.InvariantInfo);

                returned.Add(new Implementation.ValueReplacement(name, value));
            }

            return returned;
        }

         /// <summary>
         /// This helper creates an appropriate textual representation of a list of IValueReplacement.
         /// </summary>
         /// <param name="substitutes"> The list of IValueReplacement. </param>
         /// <returns> The textual representation of the list. </returns>
         private string CreateSubstitutes(IList<Link.PropertyGrids.IValueReplacement> substitutes)
        {
            if (substitutes == null || substitutes.Count == 0)
                return null;

            StringBuilder returned = new StringBuilder();

            foreach (Link.PropertyGrids.IValueReplacement item in substitutes)
            {
                if (returned.Length != 0)
                {
                    returned.Append(';');
                }

                returned.Append((item.Name ?? "").Trim());
                returned.Append('=');
                // "G" with the invariant culture writes text that the parser above reads back to
                // the same value.
                returned.Append(item.Value.ToString("G", NumberFormatInfo.InvariantInfo));
            }

            return returned.ToString();
        }

         /// <summary>
         ///   The list of substitution names for minimum values in the from of <see cref="IValueReplacement"/>. </summary>
         public IList<Link.PropertyGrids.IValueReplacement> MinimumSubstitutes
        {
            get
            {
                // Built lazily and cached. The setter clears the cache so the next read rebuilds
                // from the attribute text.
                if (m_minimumSubstitutes == null)
                {
                    m_minimumSubstitutes = CreateSubstitutes(false, Minimum, m_attribute.LowerInfinity, m_attribute.MinimumSubstitutes);
                }

                return m_minimumSubstitutes;
            }
            set
            {
                m_minimumSubstitutes = null;
                // Only names whose value equals the current Minimum survive. The values themselves
                // are not stored, because the getter takes them from Minimum again.
                m_attribute.MinimumSubstitutes = CreateSubstitutes(value, Minimum);
            }
        }

         /// <summary>
         ///   The list of substitution names for maximum values. </summary>
         public IList<Link.PropertyGrids.IValueReplacement> MaximumSubstitutes
        {
            get
            {
                if (m_maximumSubstitutes == null)
                {
                    m_maximumSubstitutes = CreateSubstitutes(true, Maximum, m_attribute.UpperInfinity, m_attribute.MaximumSubstitutes);
                }

                return m_maximumSubstitutes;
            }
            set
            {
                m_maximumSubstitutes = null;
                // Same rule as for the minimum: only names whose value equals Maximum are written.
                m_attribute.MaximumSubstitutes = CreateSubstitutes(value, Maximum);
            }
        }

         /// <summary>
         ///   The list of substitution names for all values. </summary>
         public IList<Link.PropertyGrids.IValueReplacement> Substitutes
        {
            get
            {
                if (m_substitutes == null)
                {
                    m_substitutes = CreateSubstitutes(m_attribute.Substitutes);
                }

                return m_substitutes;
            }
            set
            {
                m_substitutes = null;
                // Unlike the bound lists, every name and value is written, as "name=value" pairs.
                m_attribute.Substitutes = CreateSubstitutes(value);
            }
        }

        #region Units

         /// <summary>
         ///   Gets the units. </summary>
         /// <value> The units. </value>
         public IList<Link.Toolbox.Serialization.IUnit> Units
        {
            // When there are no units, this returns one static empty list shared by all instances,
            // so callers must not add to it.
            get { return m_units ?? m_noUnits; }
        }

        #endregion

        #region Descriptor

         /// <summary>
         ///   Gets the <see cref="StandardPropertyDescriptor"/>. </summary>
         /// <value> The descriptor. </value>
         internal StandardPropertyDescriptor Descriptor { get; private set; }

         #endregion

        #region Parsing

         /// <summary>
         /// This helper method creates a list of IUnit with respect to the given textual representation.
         /// </summary>
         /// <param name="units">
         /// The textual representation of the list.
         /// </param>
         /// <returns>
         /// The list of IUnit.
         /// </returns>
         internal static IList<Link.Toolbox.Serialization.IUnit> ParseUnits(string units)
        {
            IList<Link.Toolbox.Serialization.IUnit> returned = new List<Link.Toolbox.Serialization.IUnit>();

            // A null string throws. An entry without '=' gets factor 1. For example,
            // "mm;cm=10;m=1000" gives the factors 1, 10 and 1000.
            foreach (string item in units.Split(SemicolonSeparator))
            {
                string[] parts = item.Split(EqualSignSeparator, 2, StringSplitOptions.None);
                string name = parts[0].Trim();
                decimal value = Decimal.One;
                if (parts.Length > 1)
                {
                    value = Decimal.Parse(parts[1], NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                            NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint |
                            NumberStyles.AllowThousands | NumberStyles.AllowExponent,
                            NumberFormatInfo.InvariantInfo);
                }
                returned.Add(new Implementation.Unit(name, value));
            }

            return returned;
        }

         /// <summary>
         /// This helper checks the first item of the list of IUnit and updates the representation of the list.
         /// </summary>
         private void ParseUnits()
        {
            if (m_attribute.Units == null)
            {
                m_units = null;
                return;
            }

            m_units = ParseUnits(m_attribute.Units);
            // Split always returns at least one element, so index 0 exists. The first unit is the
            // base unit with factor 1.
            if (m_units[0].Value != 1.0M)
            {
                throw new ArgumentOutOfRangeException("First item of units has to have a factor of 1.");
            }

        }

         /// <summary>
         /// This helper checks the first item of the list of IUnit and updates the representation of the list.
         /// </summary>
         private void SetUnits()
        {
            // An empty list is treated the same as no units.
            if (m_units == null || m_units.Count == 0)
            {
                m_attribute.Units = null;
                return;
            }

            if (m_units[0].Value != 1.0M)
            {
                throw new ArgumentOutOfRangeException("First item of units has to have a factor of 1.");
            }

            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < m_units.Count; i++)
            {
                if (i > 0)
                {
                    builder.Append(';');
                }
                builder.Append(m_units[i].Name);
                // A factor of 1 is left out, and ParseUnits restores it as 1. For example, {mm 1,
                // cm 10} is written as "mm;cm=10".
                if (m_units[i].Value != 1.0M)
                {
                    builder.Append('=');
                    builder.Append(m_units[i].Value.ToString("0.#############################", NumberFormatInfo.InvariantInfo));
                }
            }

            m_attribute.Units = builder.ToString();
        }
        #endregion

        #region Format

         /// <summary>
         ///   Gets the presentation format. </summary>
         /// <value> The presentation format. </value>
         public string Format
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // "F" is the format used when there is no attribute.
                return m_attribute != null ? m_attribute.Format : "F";
            }
        }
        #endregion

         #endregion

         #region Member variables

         /// <summary> The property access. </summary>
         private const BindingFlags PropertyAccess =
                  BindingFlags.Instance
                | BindingFlags.Static
                | BindingFlags.Public
                | BindingFlags.NonPublic
                | BindingFlags.GetField
                | BindingFlags.GetProperty;

         /// <summary> The attribute. </summary>
         private Link.PropertyGrids.NumericCheckAttribute m_attribute;

         /// <summary> The instance. </summary>
         private Object m_instance;

         /// <summary> The lower. </summary>
         private Decimal? m_lower;

         /// <summary> The upper. </summary>
         private Decimal? m_upper;

         /// <summary> The minimum increment. </summary>
         private Decimal? m_minimumIncrement;

         /// <summary> The minimum. </summary>
         private PropertyInfo m_minimum;

         /// <summary> The maximum. </summary>
         private PropertyInfo m_maximum;

         /// <summary> The info minimum increment. </summary>
         private PropertyInfo m_infoMinimumIncrement;

         /// <summary> The minimum substitutes. </summary>
         private IList<Link.PropertyGrids.IValueReplacement> m_minimumSubstitutes;

         /// <summary> The maximum substitutes. </summary>
         private IList<Link.PropertyGrids.IValueReplacement> m_maximumSubstitutes;

         /// <summary> The substitutes. </summary>
         private IList<Link.PropertyGrids.IValueReplacement> m_substitutes;

         /// <summary> The units. </summary>
         private IList<Link.Toolbox.Serialization.IUnit> m_units;

         /// <summary> The equal sign separator. </summary>
         private static readonly char[] EqualSignSeparator = { '=' };

         /// <summary> The semicolon separator. </summary>
         private static readonly char[] SemicolonSeparator = { ';' };

         /// <summary> The m_toolbox. </summary>
         private Link.Toolbox.IToolbox m_toolbox;
        #endregion

        private static IList<Link.Toolbox.Serialization.IUnit> m_noUnits = new List<Link.Toolbox.Serialization.IUnit>();
    }
}
