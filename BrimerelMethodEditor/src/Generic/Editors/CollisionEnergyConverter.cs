// ReSharper disable RedundantNameQualifier
// ReSharper disable InconsistentNaming

namespace Brimerel.MethodEditor.Generic.Editors
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Forms;

    using Brimerel.MethodEditor.Link;
    using Brimerel.MethodEditor.Link.PropertyGrids;
    using Brimerel.MethodEditor.Link.Toolbox.Serialization;
    /// <summary>
    /// Provides type conversions from strings into <see cref="CollisionEnergies"/> and type editor for
    /// <see cref="CollisionEnergies"/>.
    /// </summary>
    /// <remarks>
    /// Normalized collision energies (NCEs) have the following format: "nce: 30; 20", "nce: 30", or "30; 20" or "30 20".
    /// Absolute collision energies (CEs) have the following format: "ce: 30; 20", "ce: 30", or "30; 20" or "30 20".
    /// No unit means 'default' (e.g. nce is default for Q-Exactive).
    /// </remarks>
    public abstract class CollisionEnergyConverter : TypeConverter
    {
        public const string CePrefix = "ce";
        public const string NcePrefix = "nce";

        public const string CePrefixColon = CePrefix + ": ";
        public const string NcePrefixColon = NcePrefix + ": ";

        private int m_fractionalDigits;
        private decimal m_minimum;
        private decimal m_maximum;
        private int m_countMinimum = 1;
        private int m_countMaximum = 3;
        private string m_format = "0";

        /// <summary>
        /// Constructor hidden since this class offers only protected properties and overridable methods.
        /// </summary>
        protected CollisionEnergyConverter ()
        {
        }

        /// <summary>
        /// Evaluates <see cref="CollisionEnergyMode"/> flags to obtain default energy type.
        /// </summary>
        public static CollisionEnergies.EnergyType CalculateDefaultEnergyType (CollisionEnergyMode modes, CollisionEnergyMode preferred)
        {
            // Only a mode consisting of exactly Nce or exactly Ce locks the type to a fixed one;
            // any combination of flags falls through to the default branch.
            switch (modes)
            {
                case CollisionEnergyMode.Nce:
                    return CollisionEnergies.EnergyType.FixedNce;

                case CollisionEnergyMode.Ce:
                    return CollisionEnergies.EnergyType.FixedCe;

                default: // covers all other modes
                    // Any preferred value other than Ce, including none, yields Nce.
                    return preferred == CollisionEnergyMode.Ce
                        ? CollisionEnergies.EnergyType.Ce
                        : CollisionEnergies.EnergyType.Nce;
            }
        }

        /// <summary>
        /// Evaluates <see cref="CollisionEnergyMode"/> flags to obtain default energy type.
        /// </summary>
        public static CollisionEnergies.EnergyType CalculateDefaultEnergyType (IInstrumentValues values)
        {
            return CalculateDefaultEnergyType (values.CollisionEnergyMode, values.CollisionEnergyModeDefault);
        }

        #region Range Properties

        /// <summary>
        /// Gets the number of fractional digits, which collision energies may have.
        /// </summary>
        public int FractionalDigits
        {
            get
            {
                return m_fractionalDigits;
            }

            protected set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException ("FractionalDigits", value, "The value must not be negative.");
                }

                m_fractionalDigits = value;

                if (m_fractionalDigits == 0)
                {
                    m_format = "0";
                }
                else
                {
                    // Trailing '#' digits drop zeros when displayed, e.g. FractionalDigits 2 gives
                    // "0.##", so 30.50 shows as "30.5" and 30.00 as "30".
                    m_format = "0." + new string ('#', m_fractionalDigits);
                }

                // The range bounds are rounded again so they never carry more digits than energies
                // may hold; e.g. Minimum 10.25 becomes 10.2 when the digits drop to 1 (banker's
                // rounding).
                Minimum = Math.Round (Minimum, m_fractionalDigits);
                Maximum = Math.Round (Maximum, m_fractionalDigits);
            }
        }

        /// <summary>
        /// Gets the minimal of the allowed range in which collision energies can vary.
        /// </summary>
        public decimal Minimum
        {
            get
            {
                return m_minimum;
            }

            protected set
            {
                // Raising the minimum drags the maximum up with it, so Minimum <= Maximum always
                // holds after either setter.
                m_minimum = Math.Round (value, m_fractionalDigits);
                m_maximum = Math.Max (m_minimum, m_maximum);
            }
        }

        /// <summary>
        /// Gets the maximum of the allowed range in which collision energies can vary.
        /// </summary>
        public decimal Maximum
        {
            get
            {
                return m_maximum;
            }

            protected set
            {
                m_maximum = Math.Round (value, m_fractionalDigits);
                // Lowering the maximum drags the minimum down, so the last bound set wins when
                // they conflict.
                m_minimum = Math.Min (m_minimum, m_maximum);
            }
        }

        /// <summary>
        /// Gets the number of collision energies at least required by an instrument for an experiment.
        /// </summary>
        public int CountMinimum
        {
            get
            {
                return m_countMinimum;
            }

            protected set
            {
                // The incoming value is checked before it is stored.
                if (value < 0)
                {
                    throw new ArgumentException ("The value must not be negative.", "CountMinimum");
                }

                m_countMinimum = value;
                // Keeps CountMinimum <= CountMaximum by widening the maximum when needed.
                m_countMaximum = Math.Max (m_countMinimum, m_countMaximum);
            }
        }

        /// <summary>
        /// Gets the number of collision energies at most allowed by an instrument for an experiment.
        /// </summary>
        public int CountMaximum
        {
            get
            {
                return m_countMaximum;
            }

            protected set
            {
                // The incoming value is checked before it is stored.
                if (value <= 0)
                {
                    throw new ArgumentException ("The value must be positive.", "CountMaximum");
                }

                m_countMaximum = value;
                // Keeps CountMinimum <= CountMaximum by shrinking the minimum when needed.
                m_countMinimum = Math.Min (m_countMinimum, m_countMaximum);
            }
        }

        /// <summary>
        /// Gets the type of energy, which is assumed when not mentioned.
        /// </summary>
        public CollisionEnergies.EnergyType DefaultEnergyType
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets the localized strings which indicate 'no settings'.
        /// </summary>
        public string[] MissingElementsUiRepresentations
        {
            get;
            protected set;
        }

        #endregion Range Properties

        #region Local Implementation: Conversion

        /// <summary>
        /// Gets the data format string describing the appearance of all numbers in user interface.
        /// </summary>
        protected string Format
        {
            get
            {
                return m_format;
            }
        }

        /// <summary>
        /// Gets the list of units of collision energies.
        /// </summary>
        /// <remarks>
        /// The default implementation returns null reference.
        /// </remarks>
        protected virtual IList<IUnit> Units
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Converts the given value into a <see cref="CollisionEnergies"/> object within the allowed range.
        /// </summary>
        public virtual object Normalize (object value)
        {
            return FromObject (value);
        }

        /// <summary>
        /// Converts the given value into a <see cref="CollisionEnergies"/> object within the allowed range.
        /// </summary>
        public object Normalize (object value, bool nullable)
        {
            // The nullable flag has no effect here; the call is forwarded unchanged.
            return Normalize (value);
        }

        /// <inheritdoc />
        public override bool CanConvertFrom (ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof (string);
        }

        /// <inheritdoc />
        public override bool CanConvertTo (ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof (string);
        }

        /// <summary>
        /// Removes a trailing unit and a leading "ce:" or "nce:" prefix from the input and returns the detected energy type.
        /// </summary>
        private static CollisionEnergies.EnergyType? DetectUnit (ref string input, IList<IUnit> units)
        {
            CollisionEnergies.EnergyType? detected = null;
            // -1 means no unit matched; a zero-length unit name can still win the length test but
            // is never stripped.
            int unitLength = -1;

            if (string.IsNullOrEmpty (input))
            {
                return detected;
            }

            input = input.Trim ();

            if (units != null)
            {
                foreach (var unit in units)
                {
                    var name = ((IFactor)unit).Name;

                    // The longest matching unit name wins, so a longer suffix takes precedence
                    // over a shorter one that is also its tail.
                    if (input.EndsWith (name, unit.NameComparer) && name.Length > unitLength)
                    {
                        unitLength = name.Length;

                        if (unitLength > 0)
                        {
                            // Only the exact name "eV" implies absolute energies; any other
                            // matched unit is stripped but resets the detected type to none.
                            detected = name == "eV"
                                ? CollisionEnergies.EnergyType.Ce
                                : (CollisionEnergies.EnergyType?)null;
                        }
                    }
                }
            }

            // Strip the unit before looking at prefixes so "ce: 30 eV" leaves just "30".
            if (unitLength > 0)
            {
                input = input.Substring (0, input.Length - unitLength).Trim ();
            }

            // A bare "ce" without a following colon is left in the text and is then seen as a
            // number part.
            if (input.StartsWith (CePrefix, StringComparison.OrdinalIgnoreCase))
            {
                var rest = input.Substring (CePrefix.Length).Trim ();
                if (rest.StartsWith (":", StringComparison.Ordinal))
                {
                    input = rest.Substring (1).Trim ();
                    detected = CollisionEnergies.EnergyType.Ce;
                }
            }

            // Checked after the "ce" test; an "nce:" prefix never matches the "ce" test because it
            // starts with 'n', and after a stripped "ce:" prefix this test only sees the remaining
            // text.
            if (input.StartsWith (NcePrefix, StringComparison.OrdinalIgnoreCase))
            {
                var rest = input.Substring (NcePrefix.Length).Trim ();
                if (rest.StartsWith (":", StringComparison.Ordinal))
                {
                    input = rest.Substring (1).Trim ();
                    detected = CollisionEnergies.EnergyType.Nce;
                }
            }

            return detected;
        }

        /// <summary>
        /// Gets the prefix of the string representation, which is empty when the type of energies is the default one.
        /// </summary>
        protected static string GetPrefix (CollisionEnergies energies, CollisionEnergies.EnergyType? defaultTypes = null)
        {
            switch (energies.Type)
            {
                case CollisionEnergies.EnergyType.Nce:
                    // The prefix is omitted when it matches the default type, so the default type
                    // round-trips without a prefix; fixed types never get a prefix.
                    return defaultTypes == CollisionEnergies.EnergyType.Nce ? string.Empty : NcePrefixColon;

                case CollisionEnergies.EnergyType.Ce:
                    return defaultTypes == CollisionEnergies.EnergyType.Ce ? string.Empty : CePrefixColon;

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Combines the detected energy type with the default one of the instrument/experiment.
        /// </summary>
        private static CollisionEnergies.EnergyType MergeEnergyType (CollisionEnergies.EnergyType? detectedType, CollisionEnergies.EnergyType defaultType)
        {
            // Text with no unit or prefix takes the default type unchanged.
            if (!detectedType.HasValue)
            {
                return defaultType;
            }

            switch (detectedType.Value)
            {
                case CollisionEnergies.EnergyType.FixedCe:
                case CollisionEnergies.EnergyType.Ce:
                    switch (defaultType)
                    {
                        // A fixed default overrides what the user typed, as long as the kind
                        // (absolute or normalized) agrees.
                        case CollisionEnergies.EnergyType.FixedCe:
                            return defaultType;

                        case CollisionEnergies.EnergyType.Nce:
                        case CollisionEnergies.EnergyType.Ce:
                            return detectedType.Value;

                        default:
                            // A fixed type of the other kind rejects the input rather than
                            // converting it.
                            throw new ArgumentException ("Absolute collision energies are not supported by this instrument/experiment.");
                    }

                case CollisionEnergies.EnergyType.FixedNce:
                case CollisionEnergies.EnergyType.Nce:
                    switch (defaultType)
                    {
                        case CollisionEnergies.EnergyType.FixedNce:
                            return defaultType;

                        case CollisionEnergies.EnergyType.Nce:
                        case CollisionEnergies.EnergyType.Ce:
                            return detectedType.Value;

                        default:
                            throw new ArgumentException ("Normalized collision energies are not supported by this instrument/experiment.");
                    }

                default:
                    throw new ArgumentException ("The given type of collision energies is not supported by this instrument/experiment.");
            }
        }

        /// <inheritdoc />
        public override object ConvertFrom (ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value == null)
            {
                // Null yields an empty list of the default type; the count check below is skipped
                // in this case.
                return new CollisionEnergies ((IEnumerable<decimal>)null, DefaultEnergyType);
            }

            if (value.GetType () != typeof (string))
            {
                throw new ArgumentException ();
            }

            CollisionEnergies energies;
            var text = ((string)value).Trim ();

            var isMissing = false;
            if (MissingElementsUiRepresentations != null)
            {
                foreach (var representation in MissingElementsUiRepresentations)
                {
                    // Culture-aware, case-insensitive match against the 'no settings' texts, so
                    // those texts bypass number parsing.
                    if (string.Compare (representation, text, true, culture) == 0)
                    {
                        isMissing = true;
                        break;
                    }
                }
            }

            if (isMissing)
            {
                energies = new CollisionEnergies ((IEnumerable<decimal>)null, DefaultEnergyType);
            }
            else
            {
                // The energy type is resolved before parsing, so a type conflict throws even if
                // the numbers are valid.
                energies = new CollisionEnergies ((IEnumerable<decimal>)null, MergeEnergyType (DetectUnit (ref text, Units), DefaultEnergyType));

                // Parts may be split by the culture's list separator, spaces or tabs, e.g. "30;
                // 20" or "30 20".
                foreach (var part in text.Split (new[] { culture.TextInfo.ListSeparator, " ", "\t" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var item = part.Trim ();
                    if (!string.IsNullOrEmpty (item))
                    {
                        // A non-numeric part throws a FormatException; no TryParse is used on this
                        // path.
                        var energy = decimal.Parse (item, culture);
                        // Out-of-range values are clamped rather than rejected, e.g. range 10..50
                        // turns 70 into 50.
                        energy = Math.Round (Math.Max (Math.Min (energy, m_maximum), m_minimum), m_fractionalDigits);
                        energies.Add (energy);
                    }
                }
            }

            // The minimum count is also enforced for the 'no settings' texts, so they throw when
            // CountMinimum > 0.
            if (energies.Count < CountMinimum)
            {
                throw new ArgumentException ("Minimum number of elements is " + CountMinimum.ToString (culture));
            }

            // Surplus entries are silently dropped from the end, e.g. CountMaximum 3 keeps 30, 20,
            // 10 out of "30; 20; 10; 5".
            while (energies.Count > CountMaximum)
            {
                energies.RemoveAt (CountMaximum);
            }

            return energies;
        }

        /// <summary>
        /// Creates collision energies from their culture invariant string representation.
        /// </summary>
        public static CollisionEnergies FromInvariantString (string internalStringRepresentation, decimal minimum, decimal maximum, int fractionalDigits, IList<IUnit> units, CollisionEnergies.EnergyType defaultEnergyType)
        {
            var text = internalStringRepresentation.Trim ();
            // Accepts a bracketed list form such as "[30, 20]".
            if (text.StartsWith ("[") && text.EndsWith ("]"))
            {
                text = text.Substring (1, text.Length - 2);
            }

            var energies = new CollisionEnergies ((IEnumerable<decimal>)null, MergeEnergyType (DetectUnit (ref text, units), defaultEnergyType));

            var parts = text.Split (new[] { CultureInfo.InvariantCulture.TextInfo.ListSeparator, " ", "\t" }, StringSplitOptions.RemoveEmptyEntries);
            // Unlike ConvertFrom, no count limits are applied on this path.
            if (parts.Length == 0)
            {
                return energies;
            }

            if (parts.Length == 1 && parts[0].Trim () == "")
            {
                return energies;
            }

            foreach (var part in parts)
            {
                text = part.Trim ();
                if (text.Length > 0)
                {
                    decimal energy;
                    if (!decimal.TryParse (text, NumberStyles.Float, CultureInfo.InvariantCulture, out energy))
                    {
                        // Invalid text throws an ArgumentException here, not the FormatException
                        // used by ConvertFrom.
                        throw new ArgumentException ("type decimal, IEnumerable<decimal> or an invariant number string expected", "value");
                    }

                    energies.Add (Math.Round (Math.Max (Math.Min (energy, maximum), minimum), fractionalDigits));
                }
            }

            return energies;
        }

        /// <summary>
        /// Creates collision energies from a decimal, collision energies, a sequence of decimals or an invariant string.
        /// </summary>
        protected internal CollisionEnergies FromObject (object value)
        {
            if (value == null)
            {
                return new CollisionEnergies ((IEnumerable<decimal>)null, DefaultEnergyType);
            }

            if (value is decimal)
            {
                // A single decimal becomes a one-element list, clamped and rounded like parsed
                // input.
                return new CollisionEnergies (new[] { Math.Round (Math.Max (Math.Min ((decimal)value, m_maximum), m_minimum), FractionalDigits) }, DefaultEnergyType);
            }

            var energies = value as CollisionEnergies;
            if (energies != null)
            {
                // Existing energies are copied without clamping or rounding, so their range is
                // kept as it is.
                return new CollisionEnergies (energies);
            }

            var numbers = value as IEnumerable<decimal>;
            if (numbers != null)
            {
                return new CollisionEnergies (
                    numbers.Select (n => Math.Round (Math.Max (Math.Min (n, m_maximum), m_minimum), m_fractionalDigits)),
                    DefaultEnergyType);
            }

            // A string is checked last so that, being an IEnumerable of char, it is never taken
            // for a number sequence.
            if (!(value is string))
            {
                throw new ArgumentException ("type decimal, CollisionEnergies, IEnumerable<decimal> or an invariant number string expected", "value");
            }

            return FromInvariantString ((string)value, m_minimum, m_maximum, m_fractionalDigits, Units, DefaultEnergyType);
        }

        /// <inheritdoc />
        public override object ConvertTo (ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType != typeof (string))
            {
                return null;
            }

            var energies = FromObject (value);
            if (energies.Count == 0)
            {
                // An empty list shows the first 'no settings' text, so it can be parsed back as
                // empty.
                if (MissingElementsUiRepresentations != null && MissingElementsUiRepresentations.Length != 0)
                {
                    return MissingElementsUiRepresentations[0];
                }

                return "";
            }

            // The joined separator has a trailing space, e.g. "nce: 30; 20" with ";" as the list
            // separator.
            return GetPrefix (energies, DefaultEnergyType)
                + string.Join (culture.TextInfo.ListSeparator + " ", energies.Select (n => n.ToString (Format, culture)).ToArray ());
        }

        /// <inheritdoc />
        public override bool GetCreateInstanceSupported (ITypeDescriptorContext context)
        {
            return false;
        }

        /// <inheritdoc />
        public override bool GetPropertiesSupported (ITypeDescriptorContext context)
        {
            return false;
        }

        /// <inheritdoc />
        public override bool GetStandardValuesExclusive (ITypeDescriptorContext context)
        {
            return false;
        }

        /// <inheritdoc />
        public override bool GetStandardValuesSupported (ITypeDescriptorContext context)
        {
            return false;
        }

        #endregion Local Implementation: Conversion
    }
}
