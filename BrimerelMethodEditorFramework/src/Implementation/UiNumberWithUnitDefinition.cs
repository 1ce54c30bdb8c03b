using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MethodEditor.Framework.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.MethodEditor.Link.PropertyGrids;

namespace Brimerel.MethodEditor.Framework.Implementation
{
    /// <summary>
    ///     The class UiNumberWithUnitDefinition.
    /// </summary>
    internal class UiNumberWithUnitDefinition : IUiNumberWithUnitDefinition
    {
        #region Fields

        /// <summary>
        /// Membership is an exact, case-sensitive match against this list. Lowercase "f" or "n" is
        /// rejected, while both "E" and "e" are accepted.
        /// </summary>
        private static readonly List<string> ValidFormats = new List<string>(new[] { "C", "F", "N", "E", "e", "E+", "e+" });

        #endregion

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="UiNumberWithUnitDefinition" /> class.
        /// </summary>
        /// <param name="name">
        ///     Name of the unit.
        /// </param>
        /// <param name="increment">
        ///     Increment used when incrementing or decrementing the value.
        /// </param>
        /// <param name="minimumIncrement">
        ///     Minimum increment to which to round the value.
        /// </param>
        /// <param name="fractionalDigits">
        ///     The number of fractional digits to display.
        /// </param>
        /// <param name="minimum">
        ///     Minimum of the allowed value.
        /// </param>
        /// <param name="maximum">
        ///     Maximum of the allowed value.
        /// </param>
        /// <param name="substitutes">
        ///     Special Substitutes.
        /// </param>
        /// <param name="translations">
        ///     Translations between units e.g. from feet into metres.
        /// </param>
        /// <param name="format">
        ///     f - ###.## or
        ///     n - total number of digits including decimal digits.
        /// </param>
        /// <param name="delimiter">
        ///     is the delimiter character to use between the number and the unit.
        /// </param>
        /// <param name="isUnitPrefix">
        ///     if set to <c>true</c> [is unit prefix].
        /// </param>
        /// <param name="uppercaseUnit">
        ///     if set to <c>true</c> [UppercaseUnit].
        /// </param>
        internal UiNumberWithUnitDefinition(string name, decimal increment, decimal minimumIncrement, int fractionalDigits, decimal minimum, decimal maximum, IEnumerable<IValueReplacement> substitutes, IEnumerable<IFactor> translations, string format, string delimiter, bool isUnitPrefix, bool? uppercaseUnit)
        {
            this.Name = name;
            this.Increment = increment;
            this.MinimumIncrement = minimumIncrement;
            this.FractionalDigits = fractionalDigits;
            this.Minimum = minimum;
            this.Maximum = maximum;
            // A null argument becomes an empty list. Copying into a new list means later changes
            // to the caller's collection do not reach this definition.
            this.Substitutes = substitutes == null ? new List<IValueReplacement>() : new List<IValueReplacement>(substitutes);
            this.Translations = translations == null ? new List<IFactor>() : new List<IFactor>(translations);
            this.Format = format;

            // Validation has to run before the substitutes are wrapped and the translations are
            // turned into a dictionary. ToDictionary would otherwise throw its own exception on a
            // duplicate name, and a null entry would fail there instead of being reported by name.
            // Delimiter, IsUnitPrefix and UppercaseUnit are set afterwards and are never
            // validated.
            this.ValuesTest();

            this.Substitutes = new List<IValueReplacement>(
                Substitutes.Select(n => new ValueReplacement(n)));
            // The dictionary uses the default case-sensitive comparer, while uniqueness above was
            // checked ignoring case. Lookups must therefore match the exact spelling of a name.
            this.InternalTranslations = Translations.ToDictionary(n => n.Name);
            int? dummy;
            bool dummyEng;
            this.ResolvedFormat = NumericTypeConverter.GetFormat(this.Format, this.FractionalDigits, out dummy, out dummyEng);
            this.Delimiter = delimiter;
            this.IsUnitPrefix = isUnitPrefix;
            this.UppercaseUnit = uppercaseUnit;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="UiNumberWithUnitDefinition" /> class.
        /// </summary>
        /// <param name="name">
        /// Name of the unit.
        /// </param>
        /// <param name="increment">
        /// Increment used when incrementing or decrementing the value.
        /// </param>
        /// <param name="minimumIncrement">
        /// Minimum increment to which to round the value.
        /// </param>
        /// <param name="fractionalDigits">
        /// The number of fractional digits to display.
        /// </param>
        /// <param name="minimum">
        /// Minimum of the allowed value.
        /// </param>
        /// <param name="maximum">
        /// Maximum of the allowed value.
        /// </param>
        /// <param name="substitutes">
        /// Special Substitutes.
        /// </param>
        /// <param name="translations">
        /// Translations between units e.g. from feet into metres.
        /// </param>
        /// <param name="format">
        /// f - ###.## or
        /// n - total number of digits including decimal digits.
        /// </param>
        internal UiNumberWithUnitDefinition(string name, decimal increment, decimal minimumIncrement, int fractionalDigits, decimal minimum, decimal maximum, IEnumerable<IValueReplacement> substitutes, IEnumerable<IFactor> translations, string format)
            : this(name, increment, minimumIncrement, fractionalDigits, minimum, maximum, substitutes, translations, format, " ", false, null)
        {
        }

        /// <summary>
        /// Copies every setting from another definition. This throws ArgumentNullException for a
        /// null reference and re-validates only when the reference is a different implementation.
        /// </summary>
        internal UiNumberWithUnitDefinition(IUiNumberWithUnitDefinition reference)
        {
            if (reference == null)
                throw new ArgumentNullException("reference");

            this.Name = reference.Name;
            this.Increment = reference.Increment;
            this.MinimumIncrement = reference.MinimumIncrement;
            this.FractionalDigits = reference.FractionalDigits;
            this.Minimum = reference.Minimum;
            this.Maximum = reference.Maximum;
            this.Substitutes = reference.Substitutes;
            this.Translations = reference.Translations;
            this.Format = reference.Format;
            this.Delimiter = reference.Delimiter;
            this.IsUnitPrefix = reference.IsUnitPrefix;
            this.UppercaseUnit = reference.UppercaseUnit;

            // When the reference is this same class, it already passed ValuesTest in its own
            // constructor. Its lists, dictionary and resolved format are therefore shared rather
            // than rebuilt, so the copy and the reference hold the same Substitutes and
            // Translations instances.
            var def = reference as UiNumberWithUnitDefinition;
            if (def != null)
            {
                this.InternalTranslations = def.InternalTranslations;
                this.ResolvedFormat = def.ResolvedFormat;
            }
            else
            {
                // Any other implementation is checked here, and its substitutes are rewrapped, the
                // same way the main constructor does it.
                ValuesTest();

                this.Substitutes = new List<IValueReplacement>(
                    Substitutes.Select(n => new ValueReplacement(n)));
                this.InternalTranslations = Translations.ToDictionary(n => n.Name);

                // Only the returned format string is kept; the two out values are not needed here.
                int? dummy;
                bool dummyEng;
                this.ResolvedFormat = NumericTypeConverter.GetFormat(this.Format, this.FractionalDigits, out dummy, out dummyEng);
            }
        }

        #endregion Constructor

        #region Private Methods

        /// <summary>
        /// Throws on the first inconsistent setting found. Only fields assigned before this call
        /// are checked.
        /// </summary>
        private void ValuesTest()
        {
            // Only null is rejected here; an empty name passes this check.
            if (Name == null)
                throw new ArgumentNullException("Name");
            // Both increments must be strictly positive. For example, 0 and -0.5 are both
            // rejected.
            if (Increment <= 0)
                throw new ArgumentOutOfRangeException("Increment", "The value must be positive.");
            if (MinimumIncrement <= 0)
                throw new ArgumentOutOfRangeException("MinimumIncrement", "The value must be positive.");
            if (FractionalDigits < 0)
                throw new ArgumentOutOfRangeException("FractionalDigits", "The value must not be negative.");
            // Minimum equal to Maximum is allowed, which gives a single permitted value.
            if (Maximum < Minimum)
                throw new ArgumentOutOfRangeException("Maximum", "The value must not be smaller than Minimum.");
            if (!ValidFormats.Contains(Format))
                throw new ArgumentException("The parameter \"" + Format + "\" must be one of \"" + string.Join("\", \"", ValidFormats.ToArray()) + "\"", "Format");

            var usedNames = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

            if (Substitutes == null)
                throw new ArgumentNullException("Substitutes");
            foreach (var replacement in Substitutes)
            {
                // Every substitute must also be an IFactor, or this cast throws
                // InvalidCastException. Names are compared ignoring case, so "Off" and "off" count
                // as duplicates.
                if (!usedNames.Add(((IFactor)replacement).Name))
                    throw new ArgumentException("The substitution names must be unique.", "Substitutes");
            }

            if (Translations == null)
                throw new ArgumentNullException("Translations");
            // Substitutes and translations are checked in separate name sets, so a substitute may
            // share a name with a translation.
            usedNames.Clear();
            // The unit's own name is reserved, so no translation may reuse it, ignoring case. For
            // example, with a unit named "m", a translation named "M" is rejected.
            usedNames.Add(Name);
            foreach (var factor in Translations)
            {
                if (!usedNames.Add(factor.Name))
                    throw new ArgumentException("The translation names must be unique.", "Translations");
            }
        }

        #endregion Private Methods

        #region Public Properties

        /// <summary>
        /// Gets the Name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the Increment.
        /// </summary>
        public decimal Increment { get; private set; }

        /// <summary>
        /// Gets the MinimumIncrement.
        /// </summary>
        public decimal MinimumIncrement { get; private set; }

        /// <summary>
        /// Gets the FractionalDigits.
        /// </summary>
        public int FractionalDigits { get; private set; }

        /// <summary>
        /// Gets the Minimum.
        /// </summary>
        public decimal Minimum { get; private set; }

        /// <summary>
        /// Gets the Maximum.
        /// </summary>
        public decimal Maximum { get; private set; }

        /// <summary>
        /// Gets the Substitutes.
        /// </summary>
        public IList<IValueReplacement> Substitutes { get; private set; }

        /// <summary>
        /// Gets the Translations.
        /// </summary>
        public IList<IFactor> Translations { get; private set; }

        /// <summary>
        /// Translations keyed by their Name, built from the validated list.
        /// </summary>
        internal Dictionary<string, IFactor> InternalTranslations { get; private set; }

        /// <summary>
        ///     Gets the Format.
        ///     f - ###.## or
        ///     n - total number of digits.
        /// </summary>
        public string Format { get; private set; }
        
        /// <summary>
        /// Gets the ResolvedFormat of the represented value.
        /// </summary>
        public string ResolvedFormat { get; private set; }

        /// <summary>
        /// Gets or sets the Description.
        /// </summary>
        /// <value>
        /// The Description.
        /// </value>
        public string Description { get; set; }
        
        public string Delimiter { get; private set; }
        
        public bool IsUnitPrefix { get; private set; }
        
        public bool? UppercaseUnit { get; private set; }

        #endregion Public Properties
    }
}
