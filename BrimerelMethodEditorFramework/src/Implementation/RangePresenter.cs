using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Framework.Implementation
{
	/// <summary>
	/// Implements a UI range presenter.
	/// </summary>
	internal class RangePresenter : IUiRange, IEquatable<IUiRange>, IEquatable<RangePresenter>
	{
		#region Constants
		/// <summary>
		/// A bit dependent on generics, a bit awkward, but gets around a problem with the float type which is not always as accurate
		/// as we might think, and which generates results this class can't cope with.  It would be nice if we could get a float to
		/// determine its accuracy from its own declaration, but I guess this isn't possible.  If the width that results from centre
		/// 2.05 is 3.01 and the low is 0.54 then the high is 3.5499999999999998 which fails tests and shouldn't happen.
		/// </summary>
		private const bool RoundTowardsCenterWidthAllowed = true;
		#endregion

		#region Fields
		/// <summary>
		/// Lists the units that will be available for display.
		/// </summary>
		private readonly IList<IUnit> m_units;
		#endregion

		#region Constructor
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="minimum">The minimum value that is allowed.</param>
		/// <param name="maximum">The maximum value that is allowed.</param>
		/// <param name="fractionalDigits">The number of fractional digits allowed.</param>
		/// <param name="minimumDistance">The minimum distance (subtraction) between range values.</param>
		/// <param name="supportCenterWidth">True if the user interface is to show center and width boxes.</param>
		/// <param name="units">Specifies the units that will be available to the user interface.</param>
		/// <param name="minimumReplacements">The replacements that the minimum box must support.  One replacement may be defined as the default.</param>
		/// <param name="maximumReplacements">The replacements that the maximum box must support.  One replacement may be defined as the default.</param>
		/// <param name="rangeReplacements">Replacements that the range must support.  At most one replacement may be defined as the default.</param>
		/// <param name="low">Specifies Low.</param>
		/// <param name="high">Specifies High.</param>
		protected RangePresenter(decimal minimum, decimal maximum, int fractionalDigits, decimal minimumDistance, bool supportCenterWidth, IList<IUnit> units,
			IList<IValueReplacement> minimumReplacements, IList<IValueReplacement> maximumReplacements, IList<IRangeReplacement> rangeReplacements, decimal low, decimal high)
		{
			Minimum = minimum;
			Maximum = maximum;
			FractionalDigits = fractionalDigits;
			MinimumDistance = minimumDistance;
			ShowCenterWidth = supportCenterWidth;
			m_units = units;
			MinimumReplacements = minimumReplacements;
			MaximumReplacements = maximumReplacements;
			// A new list each time, so a copy made by CreateFrom can add replacements without
			// affecting the source. Entries that already are RangeReplacement are shared between
			// both lists.
			RangeReplacements = new List<IRangeReplacement>();
			if (rangeReplacements != null)
			{
				RangeReplacements.AddRange(Relist(rangeReplacements).Cast<IRangeReplacement>());
			}
			// Stored through the Core properties, so constructor values are not rounded, clamped
			// or checked for the gap.
			LowCore = low;
			HighCore = high;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="minimum">The minimum value that is allowed.</param>
		/// <param name="maximum">The maximum value that is allowed.</param>
		/// <param name="fractionalDigits">The number of fractional digits allowed.</param>
		/// <param name="minimumDistance">The minimum distance (subtraction) between range values.</param>
		/// <param name="supportCenterWidth">True if the user interface is to show center and width boxes.</param>
		/// <param name="units">Specifies the units that will be available to the user interface.</param>
		/// <param name="minimumReplacements">The replacements that the minimum box must support.  One replacement may be defined as the default.</param>
		/// <param name="maximumReplacements">The replacements that the maximum box must support.  One replacement may be defined as the default.</param>
		/// <param name="never">The never range replacement.</param>
		/// <param name="always">The always range replacements.</param>
		/// <remarks>
		/// Difficult to apply the principle that the object should only be in a valid state, here we have to add replacements contradict the ranges.
		/// </remarks>
		internal RangePresenter(decimal minimum, decimal maximum, int fractionalDigits, decimal minimumDistance, bool supportCenterWidth, IList<IUnit> units,
			IList<IValueReplacement> minimumReplacements, IList<IValueReplacement> maximumReplacements, string never, string always)
			: this(minimum, maximum, fractionalDigits, minimumDistance, supportCenterWidth, units, minimumReplacements, maximumReplacements, null, 0.0M, 1.0M)
		{
			if (never != null)
			{
				// An empty string or a doubled ';' gives an entry with an empty name. Never
				// entries span 0 to MinimumDistance, and always entries span the full limits.
				foreach (string name in never.Split(';'))
				{
					RangeReplacements.Add(new RangeReplacement(name, StringComparison.CurrentCultureIgnoreCase, 0.0M, minimumDistance, true));
				}
			}
			if (always != null)
			{
				foreach (string name in always.Split(';'))
				{
					RangeReplacements.Add(new RangeReplacement(name, StringComparison.CurrentCultureIgnoreCase, Minimum, Maximum, false));
				}
			}
			// Starts from 0 and 0 and lets Check with the low box settle it. Low becomes 0 pressed
			// into the low limits, and high becomes low plus MinimumDistance. With limits 0 to 10
			// and distance 0.5 this gives 0 to 0.5.
			decimal low = 0.0M;
			decimal high = 0.0M;
			Check(ref low, ref high, RangeEditBox.Low);
			LowCore = low;
			HighCore = high;
		}
		#endregion

		#region Utility methods
		/// <summary>
		/// Presses a value into the range of the target field.  For example pushes a length value into the acceptable range of the low field of a range.
		/// </summary>
		/// <param name="source">The value to push.</param>
		/// <param name="target">Identifies the target of the range.</param>
		/// <returns>The value pushed to the required range.</returns>
		private decimal PressIn(decimal source, RangeEditBox target)
		{
			decimal minimum;
			decimal maximum;
			GetMinimumMaximum(out minimum, out maximum, target);
			// If the limits cross, for example when MinimumDistance exceeds the span, Math.Max
			// wins and the lower limit is returned.
			return Math.Max(minimum, Math.Min(maximum, source));
		}

		/// <summary>
		/// Adjusts a value by:
		/// 1.  Rounding off extra precision not required by the user interface (for example from 0.1+0.2 to 0.3).
		/// 2.  Pressing the value into the range required by the target field on the user interface.
		/// </summary>
		/// <param name="source">The value to adjust.</param>
		/// <param name="target">Identifies the target field on the user interface.</param>
		/// <returns>The adjusted value.</returns>
		private decimal Adjust(decimal source, RangeEditBox target)
		{
			// Rounds before clamping, so the result lies inside the limits even if rounding would
			// cross one. Math.Round here uses banker's rounding, so 2.345 with two digits gives
			// 2.34.
			source = Math.Round(source, FractionalDigits);
			return PressIn(source, target);
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the low value.
		/// </summary>
		public decimal Low
		{
			get
			{
				return LowCore;
			}
			set
			{
				// Rounds only. Neither the limits nor the minimum gap are applied; Check does
				// that.
				LowCore = Math.Round(value, FractionalDigits);
			}
		}

        /// <summary>
        ///     Controls the storage behind <see cref="Low" />
        /// </summary>
        public decimal LowCore { get; set; }
        /// <summary>
		/// Gets or sets the high value.
		/// </summary>
		public decimal High
		{
			get
			{
				return HighCore;
			}
			set
			{
				HighCore = Math.Round(value, FractionalDigits);
			}
		}

		/// <summary>
		/// Controls the storage behind <see cref="High" />
		/// </summary>
		public decimal HighCore { get; set; }

		/// <summary>
		/// Gets the minimum value.
		/// </summary>
		protected decimal Minimum { get; private set; }

		/// <summary>
		/// Gets the maximum value.
		/// </summary>
		protected decimal Maximum { get; private set; }

		/// <summary>
		/// Gets the number of digits available to enter.
		/// </summary>
		public int FractionalDigits { get; private set; }

		/// <summary>
		/// Gets the minimum distance (subtraction) between range values.
		/// </summary>
		protected decimal MinimumDistance { get; private set; }

		/// <summary>
		/// Gets the units that the drop-down menu in the user interface presents to the user.
		/// </summary>
		public IList<IUnit> Units
		{
			get
			{
				return m_units;
			}
		}

		/// <summary>
		/// Gets the replacements for display in the minimum and maximum range boxes of the UI.
		/// </summary>
		public IList<IValueReplacement> GetValueNames(RangeEditBox target)
		{
			switch (target)
			{
				case RangeEditBox.Low:
					return MinimumReplacements;
				case RangeEditBox.High:
					return MaximumReplacements;
				// Centre and width boxes have no value replacements. Relist turns the null into an
				// empty list when comparing.
				default:
					return null;
			}
		}

		/// <summary>
		/// Gets the replacements for the range.
		/// </summary>
		public virtual IList<IRangeReplacement> GetRangeNames()
		{
			return RangeReplacements;
		}

		/// <summary>
		/// Gets the minimum value replacements.
		/// </summary>
		protected IList<IValueReplacement> MinimumReplacements { get; private set; }

		/// <summary>
		/// Gets the maximum value replacements.
		/// </summary>
		protected IList<IValueReplacement> MaximumReplacements { get; private set; }

		/// <summary>
		/// Gets or sets the range replacements.
		/// </summary>
		protected List<IRangeReplacement> RangeReplacements { get; private set; }

		/// <summary>
		/// Gets or sets a value indicating whether that the center and width boxes should be displayed.
		/// </summary>
		public bool ShowCenterWidth { get; set; }
		#endregion

		#region Core logic
		/// <summary>
		/// Gets the currently applicable minimum and maximum limits for the specified user interface element.
		/// </summary>
		/// <param name="minimum">Return a current minimum binding.</param>
		/// <param name="maximum">Return a current maximum binding.</param>
		/// <param name="target">The target user interface element.</param>
		public void GetMinimumMaximum(out decimal minimum, out decimal maximum, RangeEditBox target)
		{
			// With limits 0 to 10 and distance 1: low 0 to 9, high 1 to 10, centre 0.5 to 9.5,
			// width 1 to 10. Any other box gets 0 to 0.
			switch (target)
			{
				case RangeEditBox.Low:
					minimum = Minimum;
					maximum = Maximum - MinimumDistance;
					break;
				case RangeEditBox.High:
					minimum = Minimum + MinimumDistance;
					maximum = Maximum;
					break;
				case RangeEditBox.Center:
					minimum = Minimum + MinimumDistance / 2;
					maximum = Maximum - MinimumDistance / 2;
					break;
				case RangeEditBox.Width:
					minimum = MinimumDistance;
					maximum = Maximum - Minimum;
					break;
				default:
					minimum = 0.0M;
					maximum = 0.0M;
					break;
			}
		}

		public void GetMinimumIncrement(out decimal? minimumIncrement, RangeEditBox target)
		{
			minimumIncrement = null;
		}

		/// <summary>
		/// Sends a changed value from the user interface and updates others based on this change.  Because a change to one value generates
		/// consequential changes to others, the request for changes after a change in the user interface can be complicated unless we make the
		/// presenter do the calculations and then fire notifications that report the consequential results.
		/// Redundant through-put of calculations will unnecessarily trigger redundant change notifications.
		/// </summary>
		/// <param name="low">Returns the current low or new low.</param>
		/// <param name="high">Returns the current high or new high.</param>
		/// <param name="source">Identifies which input was changed.  Replacements bound to this box may not be triggered by the user interface.</param>
		public virtual void Check(ref decimal low, ref decimal high, RangeEditBox source)
		{
			decimal bestLimited;

			switch (source)
			{
				case RangeEditBox.Low:
				{
					// Low is clamped first, so raising high to low plus the gap cannot pass
					// Maximum. With limits 0 to 10 and distance 1, low 9.7 becomes 9 and high is
					// raised to 10.
					low = Adjust(low, RangeEditBox.Low);
					if (high < low + MinimumDistance)
					{
						high = low + MinimumDistance;
					}
					high = Adjust(high, RangeEditBox.High);
					break;
				}
				case RangeEditBox.High:
				{
					// Mirror of the low case: high is clamped, then low is pulled down to keep the
					// gap.
					high = Adjust(high, RangeEditBox.High);
					if (low > high - MinimumDistance)
					{
						low = high - MinimumDistance;
					}
					low = Adjust(low, RangeEditBox.Low);
					break;
				}
				case RangeEditBox.Center:
				{
					// Reversed input is swapped so that the centre is taken from an ordered pair.
					if (low > high)
					{
						bestLimited = high;
						high = low;
						low = bestLimited;
					}
					// The sum is rounded before halving, so the centre can sit on a half step.
					// With one fractional digit, low 1.2 and high 2.5 give 3.7 and a centre of
					// 1.85.
					decimal center = Math.Round(low + high, FractionalDigits) / 2;
					center = PressIn(center, RangeEditBox.Center);

					// Check for fit.
					if (2 * (center - Minimum) < MinimumDistance)
					{
						// Not enough room for requested range between minimum and center.
						low = Minimum;
						high = Minimum;
						// Recursion settles the narrowest range at the lower limit.
						Check(ref low, ref high, RangeEditBox.Low);
						break;
					}
					if (2 * (Maximum - center) < MinimumDistance)
					{
						// Not enough room for requested range between center and maximum.
						low = Maximum;
						high = Maximum;
						Check(ref low, ref high, RangeEditBox.High);
						break;
					}

					// Attempt to meet specification for center and range, bearing in mind the closed balance.
					if (high - low < MinimumDistance)
					{
						low = Adjust(center - MinimumDistance / 2, RangeEditBox.Low);
						high = Adjust(low + MinimumDistance, RangeEditBox.High);
					}
					low = PressIn(low, RangeEditBox.Low);
					high = PressIn(high, RangeEditBox.High);
					// Largest half-width that fits on both sides of the centre. With limits 0 to
					// 10 and centre 3 it is 3, so the range can grow to at most 0 to 6.
					decimal settable = (Maximum - Minimum) / 2;
					settable = Math.Min(center - Minimum, settable);
					settable = Math.Min(Maximum - center, settable);

					// Applies when twice the half-width has more fractional digits than allowed.
					// The half-width is then rebuilt from the rounded whole width less the minimum
					// distance. This uses AwayFromZero, unlike the default banker's rounding in
					// Adjust.
					bestLimited = Math.Round(settable * 2, FractionalDigits, MidpointRounding.AwayFromZero);
					if (bestLimited / 2 != settable)
					{
						// Attempt to match the whole range exactly.
						settable = (bestLimited - MinimumDistance) / 2;
					}
					if (center == Math.Round(center, FractionalDigits))
					{
						// Try to match the center.
						bestLimited = Math.Round(settable, FractionalDigits, MidpointRounding.AwayFromZero);
						if (bestLimited != settable)
						{
							// Attempt to match the center.
							settable = bestLimited - MinimumDistance;
						}
					}
					// Rounding twice the value and halving keeps low and high on half steps. With
					// one fractional digit, 1.23 becomes 1.25, so the stored values may carry one
					// digit more than FractionalDigits.
					if (center == Math.Round(center, FractionalDigits))
					{
						// Matching center exactly is the top priority because when this is not achievable you need a widget to enter it.
						low = Math.Round((2 * Math.Max(Minimum, Math.Max(center - settable, low))), FractionalDigits) / 2;
						high = Math.Round((2 * Math.Min(Maximum, Math.Min(center + settable, high))), FractionalDigits) / 2;
					}
					else
					{
						low = Math.Round(Math.Max(Minimum, Math.Max(center - settable, low)), FractionalDigits);
						high = Math.Round(Math.Min(Maximum, Math.Min(center + settable, high)), FractionalDigits);
					}
					// A collapsed range is rebuilt as the narrowest range ending at low, shifted
					// down by the minimum distance and pressed back into the limits.
					if (low == high)
					{
						low = Adjust(low - MinimumDistance, RangeEditBox.Low);
						high = Adjust(low + MinimumDistance, RangeEditBox.High);
						break;
					}
					// Shrinks both sides to the shorter distance from the centre. With centre
					// 1.85, low 1.2 and high 2.6 the result is 1.2 to 2.5. These values are not
					// rounded again.
					if (center != Math.Round(low + high, FractionalDigits) / 2)
					{
						// Make the range low..high symetric if we've been unable to meet as much of the specification as we can.
						settable = Math.Min(center - low, high - center);
						low = center - settable;
						high = center + settable;
					}
					break;
				}
				case RangeEditBox.Width:
				{
					if (low > high)
					{
						bestLimited = high;
						high = low;
						low = bestLimited;
					}
					decimal distance = high - low;
					distance = Adjust(distance, RangeEditBox.Width);

					// Adjust to maintain distance from left.
					decimal adjusted = PressIn(low, RangeEditBox.Low);
					// Only raises low when it lies below its limit. Low then stays fixed and high
					// follows at the adjusted width.
					if (adjusted > low)
					{
						low = Adjust(adjusted, RangeEditBox.Low);
						high = Adjust(low + distance, RangeEditBox.High);
						break;
					}

					// Adjust to maintain distance from right.
					adjusted = PressIn(high, RangeEditBox.High);
					if (adjusted < high)
					{
						high = Adjust(adjusted, RangeEditBox.High);
						low = Adjust(high - distance, RangeEditBox.Low);
						break;
					}

					// Try to center.
					distance = PressIn(0.0M, RangeEditBox.Width);
					// The range is already wide enough, so it is recentred. goto case carries the
					// swapped low and high into that case.
					if (low + distance <= high)
					{
						goto case RangeEditBox.Center;
					}
					adjusted = PressIn(low + distance, RangeEditBox.High);
					// If the minimum width would pass the high limit, high is kept and low is
					// pulled down. Otherwise low is kept and high is pushed up.
					if (adjusted < low + distance)
					{
						goto case RangeEditBox.High;
					}
					goto case RangeEditBox.Low;
				}
				default:
					break;
			}
		}

		/// <summary>
		/// Creates a new range instance.
		/// </summary>
		/// <param name="range">Optional range to initialise the new object with.</param>
		/// <returns>The constructed range.</returns>
		public virtual IUiRange CreateFrom(IRange range)
		{
			return CreateFrom(range.Start, range.End);
		}

		/// <summary>
		/// Creates a new range instance.
		/// </summary>
		/// <param name="low">Specifies the value for <see cref="Low" /></param>
		/// <param name="high">Specifies the value for <see cref="High" /></param>
		/// <returns>The constructed range.</returns>
		public virtual IUiRange CreateFrom(decimal low, decimal high)
		{
			// Units and the value replacement lists are passed by reference and shared with the
			// copy. Low and high are stored unchanged.
			return new RangePresenter(Minimum, Maximum, FractionalDigits, MinimumDistance, ShowCenterWidth, m_units, MinimumReplacements, MaximumReplacements,
				RangeReplacements, low, high);
		}
		#endregion

		#region Link
		/// <summary>
		/// Makes a copy of a unit serialisation in a form that allows comparison tests (which are not reliable are available for generic storage).
		/// </summary>
		/// <param name="source">Specifies the source.</param>
		/// <returns>The copy.</returns>
		private static IList<Unit> Relist(IList<IUnit> source)
		{
			if (source == null)
			{
				return new List<Unit>();
			}
			List<Unit> results = new List<Unit>(source.Count);
			foreach (var unit in source)
			{
				// An entry already of the concrete type is kept as the same instance; others are
				// wrapped.
				results.Add(unit is Unit ? (Unit)unit : new Unit(unit));
			}
			return results;
		}

		/// <summary>
		/// Makes a copy of a value replacement and stores it in a form that can be tested.
		/// </summary>
		/// <param name="source">Specifies the source.</param>
		/// <returns>The copy.</returns>
		private static IList<ValueReplacement> Relist(IList<IValueReplacement> source)
		{
			if (source == null)
			{
				return new List<ValueReplacement>();
			}
			List<ValueReplacement> results = new List<ValueReplacement>(source.Count);
			foreach (var replacement in source)
			{
				results.Add(replacement is ValueReplacement ? (ValueReplacement)replacement : new ValueReplacement(replacement));
			}
			return results;
		}

		/// <summary>
		/// Makes a copy of a range replacement and stores it in a form that can be tested.
		/// </summary>
		/// <param name="source">Specifies the source.</param>
		/// <returns>The copy.</returns>
		private static IList<RangeReplacement> Relist(IList<IRangeReplacement> source)
		{
			if (source == null)
			{
				return new List<RangeReplacement>();
			}
			List<RangeReplacement> results = new List<RangeReplacement>(source.Count);
			foreach (var replacement in source)
			{
				results.Add(replacement is RangeReplacement ? (RangeReplacement)replacement : new RangeReplacement(replacement));
			}
			return results;
		}

		/// <summary>
		/// Gets a hash code from a list.  Fields of the list may be null.  Immutable objects should be hashed upon construction and the field stored.
		/// </summary>
		/// <typeparam name="T">Typeof list entry.</typeparam>
		/// <param name="list">Specifies the list.</param>
		/// <returns>The hash code.</returns>
		private static int GetHashCode<T>(IList<T> list)
		{
			// The sum does not depend on order, matching the set comparison in Equals. A null
			// entry counts as 1.
			int hash = 0;
			foreach (T instance in list)
			{
				object o = instance;
				hash += o == null ? 1 : o.GetHashCode();
			}
			return hash;
		}

		/// <summary>
		/// Compares lists of relisted objects with appropriate Equals methods.
		/// </summary>
		/// <typeparam name="T">List type.</typeparam>
		/// <param name="first">Specifies one list.</param>
		/// <param name="second">Specifies the other list.</param>
		/// <returns>True, if the lists are considered equal.</returns>
		private static bool Equals<T>(IList<T> first, IList<T> second)
		{
			// Lists compare as sets of equal length. Order is ignored and duplicates are not
			// counted separately, so a,a,b equals a,b,b.
			if (first.Count != second.Count)
			{
				return false;
			}
			ISet<T> b = new HashSet<T>(first);
			return b.IsSubsetOf(second);
		}

		/// <summary>
		/// Compares too ranges without considering the range dimension that requires comparison with a different type.
		/// </summary>
		/// <param name="first">One range of many.</param>
		/// <param name="second">The other range.</param>
		/// <returns>True, if the ranges are equal.</returns>
		internal static bool Equals(IUiRange first, IUiRange second)
		{
			if (ReferenceEquals(first, null) && ReferenceEquals(second, null)) return true;
			if (ReferenceEquals(first, null) || ReferenceEquals(second, null)) return false;
			// Types must match exactly, so a subclass never equals a base instance with the same
			// values.
			if (first.GetType() != second.GetType()) return false;

			if (first.Low != second.Low  ||  first.High != second.High  ||  first.FractionalDigits != second.FractionalDigits)
			{
				return false;
			}
			// Relisting to the concrete types makes comparison use their own Equals and
			// GetHashCode. A null list becomes empty, so null and empty compare equal.
			if (!Equals(Relist(first.Units), Relist(second.Units)))
			{
				return false;
			}
			if (!Equals(Relist(first.GetRangeNames()), Relist(second.GetRangeNames())))
			{
				return false;
			}
			RangeEditBox[] boxes = new[] { RangeEditBox.Low, RangeEditBox.High, RangeEditBox.Center, RangeEditBox.Width };
			foreach (RangeEditBox box in boxes)
			{
				decimal min1, max1;
				decimal min2, max2;
				first.GetMinimumMaximum(out min1, out max1, box);
				second.GetMinimumMaximum(out min2, out max2, box);
				if (min1 != min2 || max1 != max2)
				{
					return false;
				}
				if (!Equals(Relist(first.GetValueNames(box)), Relist(second.GetValueNames(box))))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Produces a hash code for a range ignoring the fields of the range for a different dimension (the only the ranges are thought of as being different).
		/// </summary>
		/// <param name="range">Specifies the range.</param>
		/// <returns>The hash code.</returns>
		internal static int GetHashCode(IUiRange range)
		{
			if (range == null) return 0;
			// Hashes every part that Equals compares except the box limits, which still leaves
			// equal ranges hashing alike. Different weights make swapped low and high unlikely to
			// hash alike.
			int code = range.Low.GetHashCode() * 11;
			code += range.High.GetHashCode() * 17;
			code += range.FractionalDigits.GetHashCode() * 19;
			code += GetHashCode(Relist(range.Units));
			code += GetHashCode(Relist(range.GetRangeNames()));
			RangeEditBox[] boxes = new[] { RangeEditBox.Low, RangeEditBox.High, RangeEditBox.Center, RangeEditBox.Width };
			foreach (RangeEditBox box in boxes)
			{
				code += GetHashCode(Relist(range.GetValueNames(box)));
			}
			return code;
		}

		/// <summary>
		/// Compares this range with another range.
		/// </summary>
		/// <param name="other">The other range.</param>
		/// <returns>True, if the ranges are equal.</returns>
		public virtual bool Equals(RangePresenter other)
		{
			// Runs first because it returns false for a null other before other is dereferenced.
			if (!Equals(this, other)) return false;
			if (Minimum != other.Minimum || Maximum != other.Maximum || MinimumDistance != other.MinimumDistance)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Compares this range with another range serialisation object.
		/// </summary>
		/// <param name="other">The other range serialisation object.</param>
		/// <returns>True, if the ranges are equal.</returns>
		public bool Equals(IUiRange other)
		{
			// Any IUiRange that is not a RangePresenter becomes null and compares unequal.
			return Equals(other as RangePresenter);
		}


		/// <summary>
		/// Gets the hash code of this range.
		/// </summary>
		/// <returns>The hash code.</returns>
		public override int GetHashCode()
		{
			// Adds the three values that only the instance Equals compares, keeping hash and
			// equality consistent.
			return GetHashCode((IUiRange)this) + Minimum.GetHashCode() + Maximum.GetHashCode() + MinimumDistance.GetHashCode();
		}

		/// <summary>
		/// Compares this range with another range.
		/// </summary>
		/// <param name="obj">The other range.</param>
		/// <returns>True, if the ranges are equal.</returns>
		public override bool Equals(object obj)
		{
			return Equals(obj as RangePresenter);
		}
		#endregion
	}
}
