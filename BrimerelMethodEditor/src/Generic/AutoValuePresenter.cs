namespace Brimerel.MethodEditor.Generic
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    using Brimerel.MethodEditor.Link.PropertyGrids;
    using Brimerel.MethodEditor.Link.Toolbox;
    using Brimerel.MethodEditor.Link.Toolbox.Serialization;

    /// <summary>
    /// Ui range value editor adjusted to a spacific value
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Large number of inheritance")]
    public class AutoValuePresenter : IUiRange, IEquatable<IUiRange>, IEquatable<AutoValuePresenter>
    {
        #region Constants and Fields

        /// <summary>
        /// The round towards center width allowed
        /// </summary>
        private const bool RoundTowardsCenterWidthAllowed = true;

        /// <summary>
        /// The m_units.
        /// </summary>
        private readonly IList<IUnit> m_units;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoValuePresenter"/> class.
        /// </summary>
        /// <param name="minimum">
        /// Minimum range value
        /// </param>
        /// <param name="maximum">
        /// Maximum range value
        /// </param>
        /// <param name="fractionalDigits">
        /// Fractional digits
        /// </param>
        /// <param name="minimumDistance">
        /// Minimum Distance
        /// </param>
        /// <param name="minimumIncrement">
        /// Minimum step increment
        /// </param>
        /// <param name="supportCenterWidth">
        /// Support Center/Width
        /// </param>
        /// <param name="units">
        /// A <see cref="IList{T}"/> which contains special value names. 
        /// </param>
        /// <param name="minimumReplacements">
        /// Low end replacements
        /// </param>
        /// <param name="maximumReplacements">
        /// High end replacements
        /// </param>
        /// <param name="rangeReplacements">
        /// The range replacements
        /// </param>
        /// <param name="low">
        /// The low.
        /// </param>
        /// <param name="high">
        /// The high.
        /// </param>
        protected AutoValuePresenter(
            decimal minimum, 
            decimal maximum, 
            int fractionalDigits, 
            decimal minimumDistance, 
            decimal minimumIncrement, 
            bool supportCenterWidth, 
            IList<IUnit> units, 
            IList<IValueReplacement> minimumReplacements, 
            IList<IValueReplacement> maximumReplacements, 
            IList<IRangeReplacement> rangeReplacements, 
            decimal low, 
            decimal high)
        {
            this.Minimum = minimum;
            // The auto value is the minimum; a start edit landing on it resets the range to its
            // narrowest width. It must be assigned after Minimum, which it reads.
            this.AutoValue = this.Minimum;
            this.Maximum = maximum;
            this.FractionalDigits = fractionalDigits;
            this.MinimumDistance = minimumDistance;
            this.MinimumIncrement = minimumIncrement;
            this.ShowCenterWidth = supportCenterWidth;
            this.m_units = units;
            this.MinimumReplacements = minimumReplacements;
            this.MaximumReplacements = maximumReplacements;
            // Always a new, non-null list so the public constructor can add to it. Relist copies
            // foreign implementations into RangeReplacement, while existing RangeReplacement
            // instances are shared.
            this.RangeReplacements = new List<IRangeReplacement>();
            if (rangeReplacements != null)
            {
                this.RangeReplacements.AddRange(Relist(rangeReplacements).Cast<IRangeReplacement>());
            }

            // Set through the Core properties, so unlike Low and High the values are stored
            // unrounded and no Check runs.
            this.LowCore = low;
            this.HighCore = high;
        } 

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoValuePresenter"/> class.
        /// </summary>
        /// <param name="minimum">
        /// Minimum range value
        /// </param>
        /// <param name="maximum">
        /// Maximum range value
        /// </param>
        /// <param name="fractionalDigits">
        /// Fractional digits
        /// </param>
        /// <param name="minimumDistance">
        /// Minimum Distance
        /// </param>
        /// <param name="minimumIncrement">
        /// Minimum step increment
        /// </param>
        /// <param name="supportCenterWidth">
        /// Support Center/Width
        /// </param>
        /// <param name="units">
        /// A <see cref="IList{T}"/> which contains special value names. 
        /// </param>
        /// <param name="minimumReplacements">
        /// Low end replacements
        /// </param>
        /// <param name="maximumReplacements">
        /// High end replacements
        /// </param>
        /// <param name="never">
        /// Never show as overview
        /// </param>
        /// <param name="always">
        /// Always show as overview
        /// </param>
        public AutoValuePresenter(
            decimal minimum, 
            decimal maximum, 
            int fractionalDigits, 
            decimal minimumDistance, 
            decimal minimumIncrement, 
            bool supportCenterWidth, 
            IList<IUnit> units, 
            IList<IValueReplacement> minimumReplacements, 
            IList<IValueReplacement> maximumReplacements, 
            string never, 
            string always)
            : this(
                minimum, 
                maximum, 
                fractionalDigits, 
                minimumDistance, 
                minimumIncrement, 
                supportCenterWidth, 
                units, 
                minimumReplacements, 
                maximumReplacements, 
                null, 
                0M, 
                1M)
        {
            if (never != null)
            {
                // Each semicolon-separated name becomes a range replacement spanning 0 to
                // minimumDistance, with true passed for MatchDistance.
                foreach (string neverNameCore in never.Split(';'))
                {
                    this.RangeReplacements.Add(
                        new RangeReplacement(neverNameCore, StringComparison.CurrentCultureIgnoreCase, 0M, minimumDistance, true));
                }
            }

            if (always != null)
            {
                foreach (string alwaysNameCore in always.Split(';'))
                {
                    // These span the whole Minimum..Maximum, read from properties the chained
                    // constructor has already set.
                    this.RangeReplacements.Add(
                        new RangeReplacement(alwaysNameCore, StringComparison.CurrentCultureIgnoreCase, Minimum, Maximum, false));
                }
            }

            // Replaces the 0 and 1 passed to the chained constructor: a start edit from 0 and 0
            // yields the narrowest valid range, e.g. Minimum 0, Maximum 10, MinimumDistance 2
            // gives 0..2.
            decimal low = 0M;
            decimal high = 0M;
            this.Check(ref low, ref high, RangeEditBox.StartValue);
            this.LowCore = low;
            this.HighCore = high;
        }

        #endregion

        #region Implemented Interfaces

        #region IEquatable<AutoValuePresenter>

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        /// <param name="other">
        /// An object to compare with this object.
        /// </param>
        public virtual bool Equals(AutoValuePresenter other)
        {
            // The static overload returns false for a null other, so the limit comparison below
            // never dereferences null.
            if (!Equals((IUiRange)this, other))
            {
                return false;
            }

            if (Minimum != other.Minimum || Maximum != other.Maximum || MinimumDistance != other.MinimumDistance)
            {
                return false;
            }

            return true;
        }
        #endregion

        #region IEquatable<IUiRange>

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        /// <param name="other">
        /// An object to compare with this object.
        /// </param>
        public bool Equals(IUiRange other)
        {
            // Any IUiRange that is not an AutoValuePresenter becomes null here and so compares
            // unequal.
            return this.Equals(other as AutoValuePresenter);
        }
        #endregion

        #region IRange

        /// <summary>
        /// Gets or sets the Low.
        /// </summary>
        public decimal Low
        {
            get
            {
                return this.LowCore;
            }

            set
            {
                // Math.Round on decimal rounds midpoints to even, so with 1 digit 0.25 becomes
                // 0.2; LowCore and HighCore skip this rounding.
                this.LowCore = Math.Round(value, this.FractionalDigits);
            }
        }

        /// <summary>
        /// Gets or sets the High.
        /// </summary>
        public decimal High
        {
            get
            {
                return this.HighCore;
            }

            set
            {
                this.HighCore = Math.Round(value, this.FractionalDigits);
            }
        }

        /// <summary>
        /// Gets or sets LowCore.
        /// </summary>
        public decimal LowCore { get; set; }

        /// <summary>
        /// Gets or sets HighCore.
        /// </summary>
        public decimal HighCore { get; set; }

        #endregion

        #region IValueRange

        /// <summary>
        /// Gets Minimum.
        /// </summary>
        /// <param name="minimum">
        /// The minimum.
        /// </param>
        /// <param name="maximum">
        /// The maximum.
        /// </param>
        /// <param name="target">
        /// Filled value that should be checked
        /// </param>
        public void GetMinimumMaximum(out decimal minimum, out decimal maximum, RangeEditBox target)
        {
            // Each box's bounds leave room for MinimumDistance. Example: Minimum 0, Maximum 10,
            // MinimumDistance 2 gives start 0..8, end 2..10, center 1..9, width 2..10. Any other
            // box gets 0..0.
            switch (target)
            {
                case RangeEditBox.StartValue:
                    minimum = this.Minimum;
                    maximum = this.Maximum - this.MinimumDistance;
                    break;
                case RangeEditBox.EndValue:
                    minimum = this.Minimum + this.MinimumDistance;
                    maximum = this.Maximum;
                    break;
                case RangeEditBox.Center:
                    minimum = this.Minimum + this.MinimumDistance / 2;
                    maximum = this.Maximum - this.MinimumDistance / 2;
                    break;
                case RangeEditBox.Width:
                    minimum = this.MinimumDistance;
                    maximum = this.Maximum - this.Minimum;
                    break;
                default:
                    minimum = 0;
                    maximum = 0;
                    break;
            }
        }

        /// <summary>
        /// Gets Minimum increment.
        /// </summary>
        /// <param name="minimumIncrement">
        /// The minimum increment.
        /// </param>
        /// <param name="target">
        /// Filled value that should be checked
        /// </param>
        public void GetMinimumIncrement(out decimal? minimumIncrement, RangeEditBox target)
        {
            // Only start and end report a step increment; Center and Width get null.
            minimumIncrement = null;

            if (target == RangeEditBox.StartValue || target == RangeEditBox.EndValue)
            {
                minimumIncrement = this.MinimumIncrement;
            }
        }

        /// <summary>
        /// Checks range
        /// </summary>
        /// <param name="low">
        /// Low boundary
        /// </param>
        /// <param name="high">
        /// High boundary
        /// </param>
        /// <param name="source">
        /// The edited value component
        /// </param>
        public virtual void Check(ref decimal low, ref decimal high, RangeEditBox source)
        {
            decimal tmp;
            switch (source)
            {
                case RangeEditBox.StartValue:
                    low = this.Adjust(low, RangeEditBox.StartValue);
                    // Choosing the auto value as start resets the end, so the next step makes the
                    // range exactly MinimumDistance wide.
                    if (low == this.AutoValue)
                    {
                        high = this.AutoValue;
                    }

                    // Keeps the end at least MinimumDistance above the start before it is rounded
                    // and clamped.
                    if (high < low + this.MinimumDistance)
                    {
                        high = low + this.MinimumDistance;
                    }

                    high = this.Adjust(high, RangeEditBox.EndValue);

                    break;

                case RangeEditBox.EndValue:
                    high = this.Adjust(high, RangeEditBox.EndValue);
                    // While the start sits at the auto value it follows the end, and the next step
                    // places it MinimumDistance below.
                    if (high != this.AutoValue && low == this.AutoValue)
                    {
                        low = high;
                    }

                    if (low > high - this.MinimumDistance)
                    {
                        low = high - this.MinimumDistance;
                    }

                    low = this.Adjust(low, RangeEditBox.StartValue);

                    break;

                case RangeEditBox.Center:
                    // Center and Width edits may arrive with the ends reversed; swapping makes low
                    // the smaller value before anything is computed from them.
                    if (low > high)
                    {
                        tmp = high;
                        high = low;
                        low = tmp;
                    }

                    // Rounding the sum before halving keeps the center on the grid or exactly half
                    // a step off it. Example: 1 digit, ends 1.0 and 1.3 give 1.15.
                    var center = Math.Round(low + high, this.FractionalDigits) / 2;
                    center = this.PressIn(center, RangeEditBox.Center);

                    // Center too close to Minimum for a minimum-width range: restart as a start
                    // edit from Minimum, which collapses the end to the narrowest width because
                    // Minimum is the auto value.
                    if (2 * (center - this.Minimum) < this.MinimumDistance)
                    {
                        low = this.Minimum;
                        high = this.Minimum;
                        this.Check(ref low, ref high, RangeEditBox.StartValue);
                        return;
                    }

                    // Same near Maximum, handled as an end edit from Maximum.
                    if (2 * (this.Maximum - center) < this.MinimumDistance)
                    {
                        low = this.Maximum;
                        high = this.Maximum;
                        this.Check(ref low, ref high, RangeEditBox.EndValue);
                        return;
                    }

                    // Widen to at least MinimumDistance around the center before the ends are
                    // clamped.
                    if (high - low < this.MinimumDistance)
                    {
                        low = this.Adjust(center - this.MinimumDistance / 2, RangeEditBox.StartValue);
                        high = this.Adjust(low + this.MinimumDistance, RangeEditBox.EndValue);
                    }

                    low = this.PressIn(low, RangeEditBox.StartValue);
                    high = this.PressIn(high, RangeEditBox.EndValue);

                    // Largest half-width that stays inside both limits. Example: Minimum 0,
                    // Maximum 10, center 3 gives min(5, 3, 7) = 3.
                    var distance = (this.Maximum - this.Minimum) / 2;

                    distance = Math.Min(center - this.Minimum, distance);
                    distance = Math.Min(this.Maximum - center, distance);

                    // Doubling turns the half-width into a full width so it can be rounded to the
                    // grid. Example: 0 digits, MinimumDistance 1, distance 2.25 gives tmp 5, and
                    // since 5 / 2 is not 2.25 the half-width becomes (5 - 1) / 2 = 2.
                    tmp = Math.Round(distance * 2, this.FractionalDigits, MidpointRounding.AwayFromZero);

                    // if the value got changed, then distance is not accurate
                    if (tmp / 2 != distance)
                    {
                        distance = (tmp - this.MinimumDistance) / 2;
                    }

                    // if center has exactly the numeric formatting shown, roundup tmp
                    if (center == Math.Round(center, this.FractionalDigits))
                    {
                        // Example: 0 digits, MinimumDistance 1, distance 2.5 rounds away from zero
                        // to 3, which differs, so the half-width becomes 3 - 1 = 2.
                        tmp = Math.Round(distance, this.FractionalDigits, MidpointRounding.AwayFromZero);

                        // if the value got changed, then distance is not accurate
                        if (tmp != distance)
                        {
                            distance = tmp - this.MinimumDistance;
                        }
                    }

                    if (center == Math.Round(center, this.FractionalDigits))
                    {
                        // Ends only move inward here: each takes the nearer of its current value
                        // and center plus or minus distance, kept within Minimum and Maximum.
                        // Rounding twice the value and halving lets ends land on half steps, so at
                        // 0 digits center 2 with half-width 1.5 and ends 0 and 4 gives 0.5 and
                        // 3.5.
                        low = Math.Round(2 * Math.Max(this.Minimum, Math.Max(center - distance, low)), this.FractionalDigits) 
                            / 2;
                        high = Math.Round(2 * Math.Min(this.Maximum, Math.Min(center + distance, high)), this.FractionalDigits) 
                            / 2;
                    }
                    else
                    {
                        // Center is itself half a step off the grid here, so the ends are rounded
                        // to the plain grid.
                        low = Math.Round(Math.Max(this.Minimum, Math.Max(center - distance, low)), this.FractionalDigits);
                        high = Math.Round(Math.Min(this.Maximum, Math.Min(center + distance, high)), this.FractionalDigits);
                    }

                    // A range that collapsed to one value is reopened below it at the minimum
                    // width; with MinimumDistance 1, ends 5 and 5 become 4 and 5 before clamping.
                    if (low == high)
                    {
                        low = this.Adjust(low - this.MinimumDistance, RangeEditBox.StartValue);
                        high = this.Adjust(low + this.MinimumDistance, RangeEditBox.EndValue);
                    }
                    else if (center != Math.Round(low + high, this.FractionalDigits) / 2)
                    {
                        // The ends are lopsided around the center, so both sides shrink to the
                        // shorter one to keep the center as midpoint. Example: center 3, ends 1
                        // and 4 become 2 and 4.
                        tmp = Math.Min(center - low, high - center);
                        low = center - tmp;
                        high = center + tmp;
                    }

                    break;
                case RangeEditBox.Width:
                    if (low > high)
                    {
                        tmp = high;
                        high = low;
                        low = tmp;
                    }

                    // Requested width, rounded and clamped to MinimumDistance..Maximum - Minimum.
                    var width = this.Adjust(high - low, RangeEditBox.Width);

                    tmp = this.PressIn(low, RangeEditBox.StartValue);
                    // Start below its limit: pin it to the limit and rebuild the end from the kept
                    // width.
                    if (tmp > low)
                    {
                        low = this.Adjust(tmp, RangeEditBox.StartValue);
                        high = this.Adjust(low + width, RangeEditBox.EndValue);

                        break;
                    }

                    tmp = this.PressIn(high, RangeEditBox.EndValue);
                    // End above its limit: pin it and rebuild the start below it from the kept
                    // width.
                    if (tmp < high)
                    {
                        high = this.Adjust(tmp, RangeEditBox.EndValue);
                        low = this.Adjust(high - width, RangeEditBox.StartValue);

                        break;
                    }

                    // From here on width is the smallest allowed width; with the Width bounds this
                    // is MinimumDistance when that does not exceed Maximum - Minimum.
                    width = this.PressIn(0, RangeEditBox.Width);

                    // Already at least that wide: rerun as a center edit, which keeps the
                    // midpoint. Otherwise widen upward as a start edit if the end still fits below
                    // its limit, else widen downward as an end edit.
                    if (low + width <= high)
                    {
                        goto case RangeEditBox.Center;
                    }

                    tmp = this.PressIn(low + width, RangeEditBox.EndValue);
                    if (tmp >= low + width)
                    {
                        goto case RangeEditBox.StartValue;
                    }

                    goto case RangeEditBox.EndValue;
                default:
                    return;
            }
        }

        /// <summary>
        /// Create a range with given boundaries
        /// </summary>
        /// <param name="low">
        /// Low boundary
        /// </param>
        /// <param name="high">
        /// High boundary
        /// </param>
        /// <returns>
        /// A <see cref="IValueRange"/> with defined boundaries.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Better understanding")]
        public virtual IUiRange CreateFrom(decimal low, decimal high)
        {
            // The copy shares the unit and value replacement lists, gets a new range replacement
            // list, resets the auto value to Minimum and takes low and high unrounded and
            // unchecked. It is created as the base type, and the static Equals compares exact
            // types.
            return new AutoValuePresenter(
                this.Minimum, 
                this.Maximum, 
                this.FractionalDigits, 
                this.MinimumDistance, 
                this.MinimumIncrement, 
                this.ShowCenterWidth, 
                this.m_units, 
                this.MinimumReplacements, 
                this.MaximumReplacements, 
                this.RangeReplacements, 
                low, 
                high);
        }

        /// <summary>
        /// Create a IUiRange instance with a range range
        /// </summary>
        /// <param name="range">
        /// Range to display
        /// </param>
        /// <returns>
        /// A <see cref="IUiRange"/> with defined boundaries.
        /// </returns>
        public virtual IUiRange CreateFrom(IRange range)
        {
            // A null range throws NullReferenceException here.
            return this.CreateFrom(range.Start, range.End);
        }
        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Gets AutoValue.
        /// </summary>
        protected decimal AutoValue { get; private set; }

        /// <summary>
        /// Gets Minimum.
        /// </summary>
        protected decimal Minimum { get; private set; }

        /// <summary>
        /// Gets Maximum.
        /// </summary>
        protected decimal Maximum { get; private set; }

        /// <summary>
        /// Gets MinimumDistance.
        /// </summary>
        protected decimal MinimumDistance { get; private set; }

        /// <summary>
        /// Gets the MinimumReplacements.
        /// </summary>
        protected IList<IValueReplacement> MinimumReplacements { get; private set; }

        /// <summary>
        /// Gets the MaximumReplacements.
        /// </summary>
        protected IList<IValueReplacement> MaximumReplacements { get; private set; }

        /// <summary>
        /// Gets the RangeReplacements.
        /// </summary>
        protected List<IRangeReplacement> RangeReplacements { get; private set; }

        /// <summary>
        /// Gets MinimumIncrement.
        /// </summary>
        protected decimal MinimumIncrement { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the value names.
        /// </summary>
        /// <param name="target">
        /// The target.
        /// </param>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IList{IValueReplacement}"/> which contains special value names.
        /// </returns>
        public IList<IValueReplacement> GetValueNames(RangeEditBox target)
        {
            switch (target)
            {
                case RangeEditBox.StartValue:
                    return this.MinimumReplacements;
                case RangeEditBox.EndValue:
                    return this.MaximumReplacements;
                default:
                    // Only start and end have named values; other boxes get null, which the
                    // equality and hash helpers treat as an empty list.
                    return null;
            }
        }
        #endregion

        #region IUiRange Members

        /// <summary>
        /// Gets FractionalDigits.
        /// </summary>
        public int FractionalDigits { get; private set; }

        /// <summary>
        /// Gets the units.
        /// </summary>
        public IList<IUnit> Units
        {
            get { return this.m_units; }
        }

        /// <summary>
        /// Gets the centers the width names.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IList`1" /> which contains special value ranges.
        /// </returns>
        public virtual IList<IRangeReplacement> GetRangeNames()
        {
            return this.RangeReplacements;
        }

        /// <summary>
        /// Gets a value indicating whether CenterWidth editor will be show.
        /// </summary>
        public bool ShowCenterWidth { get; set; }

        #endregion

        #region Static Methods

        #region Methods

        /// <summary>
        /// Pressins the specified source.
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <param name="target">
        /// The target.
        /// </param>
        /// <returns>
        /// The adjusted value.
        /// </returns>
        private decimal PressIn(decimal source, RangeEditBox target)
        {
            decimal minValue, maxValue;

            this.GetMinimumMaximum(out minValue, out maxValue, target);

            return Math.Max(minValue, Math.Min(maxValue, source));
        }

        /// <summary>
        /// Adjusts the value acoording to value precision
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <param name="target">
        /// The target edit field.
        /// </param>
        /// <returns>
        /// The adjusted value.
        /// </returns>
        private decimal Adjust(decimal source, RangeEditBox target)
        {
            source = Math.Round(source, this.FractionalDigits);

            return this.PressIn(source, target);
        }

        /// <summary>
        /// Relists the specified source.
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <returns>
        /// Unit list
        /// </returns>
        private static IList<Unit> Relist(IList<IUnit> source)
        {
            // Null becomes an empty list so comparisons and hashes need no null checks; items of
            // other implementations are copied into the concrete type so set lookups use its
            // equality.
            if (source == null)
            {
                return new List<Unit>();
            }

            var list = new List<Unit>(source.Count);

            foreach (IUnit unit in source)
            {
                list.Add(unit is Unit ? (Unit)unit : new Unit(unit.Name, unit.NameComparer, unit.Value));
            }

            return list;
        }

        /// <summary>
        /// Relists the specified source.
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <returns>
        /// Value replacement list
        /// </returns>
        private static IList<ValueReplacement> Relist(IList<IValueReplacement> source)
        {
            if (source == null)
            {
                return new List<ValueReplacement>();
            }

            var list = new List<ValueReplacement>(source.Count);

            foreach (IValueReplacement result in source)
            {
                list.Add(result is ValueReplacement ? (ValueReplacement)result : new ValueReplacement(result));
            }

            return list;
        }

        /// <summary>
        /// Relists the specified source.
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <returns>
        /// Range replacement list
        /// </returns>
        private static IList<RangeReplacement> Relist(IList<IRangeReplacement> source)
        {
            if (source == null)
            {
                return new List<RangeReplacement>();
            }

            var list = new List<RangeReplacement>(source.Count);

            foreach (IRangeReplacement result in source)
            {
                list.Add(
                    result is RangeReplacement
                        ? (RangeReplacement)result
                        : new RangeReplacement(result.Name, result.NameComparer, result.Start, result.End, result.MatchDistance));
            }

            return list;
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <typeparam name="T">
        /// Item type
        /// </typeparam>
        /// <param name="list">
        /// The list.
        /// </param>
        /// <returns>
        /// Hash code
        /// </returns>
        private static int GetHashCode<T>(IList<T> list)
        {
            var ret = 0;
            // Summing makes the hash independent of order, matching the order-free list
            // comparison; a null item counts as 1.
            foreach (T obj in list)
            {
                object local = obj;
                ret += local == null ? 1 : local.GetHashCode();
            }

            return ret;
        }

        /// <summary>
        /// Equalses the specified first.
        /// </summary>
        /// <typeparam name="T">
        /// The first object type
        /// </typeparam>
        /// <param name="first">
        /// The first.
        /// </param>
        /// <param name="second">
        /// The second.
        /// </param>
        /// <returns>
        /// true if first is equal to second; otherwise false.
        /// </returns>
        private static bool Equals<T>(IList<T> first, IList<T> second)
        {
            // Order is ignored: counts must match and every distinct item of first must occur in
            // second. Repeated items collapse into one set entry.
            if (first.Count != second.Count)
            {
                return false;
            }

            var set = new HashSet<T>(first);

            return set.IsSubsetOf(second);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Checks whether two range are equal
        /// </summary>
        /// <param name="first">
        /// The first <see cref="IUiRange"/> to check.
        /// </param>
        /// <param name="second">
        /// The second <see cref="AutoValuePresenter"/> to check against.
        /// </param>
        /// <returns>
        /// A <see cref="bool"/> which indicates whether two range object are equal.
        /// </returns>
        internal static bool Equals(IUiRange first, IUiRange second)
        {
            if ((ReferenceEquals(first, null)) && (ReferenceEquals(second, null)))
            {
                return true;
            }

            if (((ReferenceEquals(first, null)) || (ReferenceEquals(second, null))))
            {
                return false;
            }

            // Exact runtime types must match, so a derived instance never equals a base one.
            if (first.GetType() != second.GetType())
            {
                return false;
            }

            if (first.Low != second.Low || first.High != second.High || first.FractionalDigits != second.FractionalDigits)
            {
                return false;
            }

            if (!Equals(Relist(first.Units), Relist(second.Units)))
            {
                return false;
            }

            if (!Equals(Relist(first.GetRangeNames()), Relist(second.GetRangeNames())))
            {
                return false;
            }

            // Bounds and value names are compared for all four boxes; Minimum, Maximum and
            // MinimumDistance enter this comparison only through these bounds.
            foreach (RangeEditBox target in
                new[]
                    {
                        RangeEditBox.StartValue, RangeEditBox.EndValue, RangeEditBox.Center, 
                        RangeEditBox.Width
                    })
            {
                decimal firstMin, firstMax;
                first.GetMinimumMaximum(out firstMin, out firstMax, target);

                decimal secondMin, secondMax;
                second.GetMinimumMaximum(out secondMin, out secondMax, target);

                if (firstMin != secondMin || firstMax != secondMax)
                {
                    return false;
                }

                if (!Equals(Relist(first.GetValueNames(target)), Relist(second.GetValueNames(target))))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <param name="range">
        /// The IUiRange to check.
        /// </param>
        /// <returns>
        /// Hash value
        /// </returns>
        internal static int GetHashCode(IUiRange range)
        {
            if (ReferenceEquals(range, null))
            {
                return 0;
            }

            // Built only from parts that Equals also compares, so equal ranges hash equal.
            var hashcode = (range.Low.GetHashCode() * 11) + (range.High.GetHashCode() * 17)
                           + (range.FractionalDigits.GetHashCode() * 19);

            hashcode += GetHashCode(Relist(range.Units));
            hashcode += GetHashCode(Relist(range.GetRangeNames()));

            foreach (RangeEditBox target in
                new[]
                    {
                        RangeEditBox.StartValue, RangeEditBox.EndValue, RangeEditBox.Center, 
                        RangeEditBox.Width
                    })
            {
                hashcode += GetHashCode(Relist(range.GetValueNames(target)));
            }

            return hashcode;
        }
        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Checks whether two range are equal
        /// </summary>
        /// <param name="obj">
        /// The object that need to be checked.
        /// </param>
        /// <returns>
        /// A bool value indicating whether two range object are equal.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Objects that are not AutoValuePresenter become null and compare unequal.
            AutoValuePresenter other = obj as AutoValuePresenter;

            return this.Equals(other);
        }

        /// <summary>
        /// A hash value
        /// </summary>
        /// <returns>
        /// Hash value
        /// </returns>
        public override int GetHashCode()
        {
            // Adds the three limits that Equals(AutoValuePresenter) also compares, keeping hash
            // and equality consistent.
            return GetHashCode((IUiRange)this) + this.Minimum.GetHashCode() + this.Maximum.GetHashCode()
                   + this.MinimumDistance.GetHashCode();
        }
        #endregion
    }
}
