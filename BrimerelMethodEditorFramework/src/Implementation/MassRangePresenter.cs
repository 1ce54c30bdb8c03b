/*
 * Models an editable mass range for a property-grid range editor, in a single m/z unit. Low and
 * high are held inside fixed limits, at least MinimumDistance apart, with high at most about
 * SpanFactor times low, and rounded to FractionalDigits. Check is the core: given which edit box
 * changed, it fixes that end and moves the other so every rule holds. It draws bounds from
 * GetMinimumMaximum through PressIn and Adjust. The internal constructor seeds a checked starting
 * range, and CreateFrom makes instances with the same settings and copies of the replacement name
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimerel.MethodEditor.Framework.Implementation
{
  internal class MassRangePresenter : Link.PropertyGrids.IUiRange, IEquatable<Link.PropertyGrids.IUiRange>
  {
    private const bool RoundTowardsCenterWidthAllowed = true;
    /// <summary>
    /// Largest allowed ratio of high to low: Check caps high at low * SpanFactor and raises low to
    /// about high / SpanFactor.
    /// </summary>
    private int SpanFactor { get; set; }
    private decimal Minimum { get; set; }
    private decimal Maximum { get; set; }
    /// <summary>
    /// Smallest allowed high - low; Check also adds or subtracts it as a one-step nudge when
    /// rounding leaves an end off its target.
    /// </summary>
    private decimal MinimumDistance { get; set; }

    /// <summary>
    /// One list per edit box, looked up by the numeric value of the RangeEditBox target in
    /// GetValueNames.
    /// </summary>
    private List<Link.PropertyGrids.IValueReplacement>[] m_valueReplacements =
      new List<Link.PropertyGrids.IValueReplacement>[] { 
        new List<Link.PropertyGrids.IValueReplacement>(), 
        new List<Link.PropertyGrids.IValueReplacement>(), 
        new List<Link.PropertyGrids.IValueReplacement>(), 
        new List<Link.PropertyGrids.IValueReplacement>() 
      };
    private List<Link.PropertyGrids.IRangeReplacement> m_rangeReplacements =
      new List<Link.PropertyGrids.IRangeReplacement>();

    /// <summary>
    /// Stores all values as given, with no rounding or Check, and copies the supplied lists into
    /// this instance's own lists. Value lists are copied only when the array has exactly four
    /// entries.
    /// </summary>
    private MassRangePresenter(decimal minimum, decimal maximum, int fractionalDigits, decimal minimumDistance, 
      int spanFactor, bool supportCenterWidth, IList<Link.PropertyGrids.IRangeReplacement> rangeReplacements, 
      IList<Link.PropertyGrids.IValueReplacement>[] valueReplacements, decimal low, decimal high)
    {
      this.Minimum = minimum;
      this.Maximum = maximum;
      this.FractionalDigits = fractionalDigits;
      this.SpanFactor = spanFactor;
      this.ShowCenterWidth = supportCenterWidth;
      this.MinimumDistance = minimumDistance;
      this.LowCore = low;
      this.HighCore = high;
      if (rangeReplacements != null)
        m_rangeReplacements.AddRange(rangeReplacements);
      if (valueReplacements != null && valueReplacements.Length == m_valueReplacements.Length)
      {
        for (int i = 0; i < m_valueReplacements.Length; i++)
        {
          if (valueReplacements[i] != null)
            m_valueReplacements[i].AddRange(valueReplacements[i]);
        }
      }
    }

    /// <summary>
    /// A non-null empty adds one range replacement built from that text, a case-insensitive
    /// current-culture comparison, 0, minimumDistance and true. The 0 and 1 passed as ends are
    /// replaced in the body.
    /// </summary>
    internal MassRangePresenter(decimal minimum, decimal maximum, int fractionalDigits, decimal minimumDistance, 
      int spanFactor, bool supportCenterWidth, string empty)
      : this(minimum, maximum, fractionalDigits, minimumDistance, spanFactor, supportCenterWidth,
             empty == null ? null : new Link.PropertyGrids.IRangeReplacement[] 
             { new RangeReplacement(empty, StringComparison.CurrentCultureIgnoreCase, 0, minimumDistance, true) }, null, 0, 1)
    {
      // Both ends start at the limits and the CenterWidth check narrows them to the allowed span.
      decimal low = minimum;
      decimal high = maximum;
      Check(ref low, ref high, Link.PropertyGrids.RangeEditBox.CenterWidth);
      // Writes the core properties directly, replacing the placeholder ends from the chained
      // constructor.
      this.LowCore = low;
      this.HighCore = high;
    }

    /// <summary>
    /// Clamps into the target's bounds. With Minimum 50, Maximum 2000 and MinimumDistance 1, a Low
    /// value of 2500 becomes 1999.
    /// </summary>
    private decimal PressIn(decimal source, Link.PropertyGrids.RangeEditBox target)
    {
      decimal min, max;
      GetMinimumMaximum(out min, out max, target);
      return Math.Max(min, Math.Min(max, source));
    }

    /// <summary>
    /// Rounds before clamping, so an off-grid bound can still win. With no decimals, CenterWidth's
    /// lower bound of 50.5 survives.
    /// </summary>
    private decimal Adjust(decimal source, Link.PropertyGrids.RangeEditBox target)
    {
      source = Math.Round(source, FractionalDigits);
      return PressIn(source, target);
    }

    public decimal Low
    {
      get
      {
        return LowCore;
      }
      set
      {
        // Public setters round, while LowCore and HighCore store the value as it is.
        LowCore = Math.Round(value, FractionalDigits);
      }
    }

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

    public decimal LowCore
    {
      get;
      set;
    }

    public decimal HighCore
    {
      get;
      set;
    }

    public int FractionalDigits
    {
      get;
      private set;
    }

    /// <summary>
    /// Static, so every instance's Units returns this same one-unit list.
    /// </summary>
    private static readonly System.Collections.Generic.List<Link.Toolbox.Serialization.IUnit> m_units =
      new System.Collections.Generic.List<Link.Toolbox.Serialization.IUnit> { new Unit("m/z", 1) };

    public IList<Link.Toolbox.Serialization.IUnit> Units
    {
      get
      {
        return m_units;
      }
    }

    public IList<Link.PropertyGrids.IValueReplacement> GetValueNames(Link.PropertyGrids.RangeEditBox target)
    {
      // Values not defined in the enum throw. The stored list itself is returned, so a caller's
      // changes show in this instance.
      if (!Enum.IsDefined(typeof(Link.PropertyGrids.RangeEditBox), target))
        throw new ArgumentOutOfRangeException("target");
      return m_valueReplacements[(int)target];
    }

    public IList<Link.PropertyGrids.IRangeReplacement> GetRangeNames()
    {
      return m_rangeReplacements;
    }

    public bool ShowCenterWidth
    {
      get;
      private set;
    }

    /// <summary>
    /// With Minimum 50, Maximum 2000 and MinimumDistance 1: Low spans 50 to 1999, High 51 to 2000,
    /// CenterWidth 50.5 to 1999.5, and Width 1 to 1950.
    /// </summary>
    public void GetMinimumMaximum(out decimal minimum, out decimal maximum, Link.PropertyGrids.RangeEditBox target)
    {
      switch (target)
      {
        case Link.PropertyGrids.RangeEditBox.Low:
          minimum = Minimum;
          maximum = Maximum - MinimumDistance;
          break;
        case Link.PropertyGrids.RangeEditBox.High:
          minimum = Minimum + MinimumDistance;
          maximum = Maximum;
          break;
        case Link.PropertyGrids.RangeEditBox.CenterWidth:
          minimum = Minimum + MinimumDistance / 2;
          maximum = Maximum - MinimumDistance / 2;
          break;
        case Link.PropertyGrids.RangeEditBox.Width:
          minimum = MinimumDistance;
          maximum = Maximum - Minimum;
          break;
        default:
          minimum = maximum = 0;
          break;
      }
    }

    public void GetMinimumIncrement(out decimal? minimumIncrement, Link.PropertyGrids.RangeEditBox target)
    {
      // No increment is ever given for any box.
      minimumIncrement = default(decimal?);
    }

    /// <summary>
    /// The source box is the one whose end is kept; the other end moves to fit, and both come back
    /// through the ref arguments.
    /// </summary>
    public void Check(ref decimal low, ref decimal high, Link.PropertyGrids.RangeEditBox source)
    {
      switch (source)
      {
        case Link.PropertyGrids.RangeEditBox.Low:
          low = Adjust(low, Link.PropertyGrids.RangeEditBox.Low);
          {
            // Caps high by the ratio. With low 100, high 500 and factor 3, high drops to 300.
            decimal max = low * SpanFactor;
            if (high > max)
              high = max;
          }
          {
            // Clamps the current width into the Width bounds. A gap below MinimumDistance then
            // pushes high up to low + MinimumDistance.
            decimal min = Adjust(high - low, Link.PropertyGrids.RangeEditBox.Width);
            if (high < low + min)
              high = low + min;
          }
          high = Adjust(high, Link.PropertyGrids.RangeEditBox.High);
          return;
        case Link.PropertyGrids.RangeEditBox.High:
          high = Adjust(high, Link.PropertyGrids.RangeEditBox.High);
          {
            // Lowest low the ratio allows. For example, high 1000, factor 3, no decimals and
            // MinimumDistance 1: 333.33 rounds to 333, 999 < 1000, so the floor becomes 334.
            decimal min = Math.Round(high / SpanFactor, FractionalDigits);
            if (min * SpanFactor < high)
              min += MinimumDistance;
            if (low < min)
              low = min;
          }
          {
            // Keeps the width at least MinimumDistance. With high 300 and low 300, width 0 clamps
            // to 1, so low becomes 299.
            decimal max = Adjust(high - low, Link.PropertyGrids.RangeEditBox.Width);
            if (low > high - max)
              low = high - max;
          }
          low = Adjust(low, Link.PropertyGrids.RangeEditBox.Low);
          break;
        case Link.PropertyGrids.RangeEditBox.CenterWidth:
          if (low > high)
          {
            decimal swap = high;
            high = low;
            low = swap;
          }
          {
            // Reversed ends are swapped first. The center comes from the rounded sum, so it can
            // fall on a half step.
            decimal center = Math.Round(low + high, FractionalDigits) / 2;
            center = PressIn(center, Link.PropertyGrids.RangeEditBox.CenterWidth);
            if (2 * (center - Minimum) < MinimumDistance)
            {
              low = Minimum;
              high = Minimum;
              Check(ref low, ref high, Link.PropertyGrids.RangeEditBox.Low);
              break;
            }
            else if (2 * (Maximum - center) < MinimumDistance)
            {
              low = Maximum;
              high = Maximum;
              Check(ref low, ref high, Link.PropertyGrids.RangeEditBox.High);
              break;
            }
            // A range narrower than MinimumDistance is rebuilt as exactly that width around the
            // center.
            if (high - low < MinimumDistance)
            {
              low = Adjust(center - MinimumDistance / 2, Link.PropertyGrids.RangeEditBox.Low);
              high = Adjust(low + MinimumDistance, Link.PropertyGrids.RangeEditBox.High);
            }
            low = PressIn(low, Link.PropertyGrids.RangeEditBox.Low);
            high = PressIn(high, Link.PropertyGrids.RangeEditBox.High);
          {
            // The half-width where (center + w) / (center - w) equals SpanFactor. Center 200 with
            // factor 3 gives 200 * 2 / 4 = 100, so 100 to 300.
            decimal width = center * (SpanFactor - 1) / (SpanFactor + 1);
            width = Math.Min(center - Minimum, width);
            width = Math.Min(Maximum - center, width);
            // Moves the width down to a half-step grid. With no decimals and MinimumDistance 1,
            // 100.4 doubles to 200.8, which rounds to 201. Half of that is 100.5, not 100.4, so
            // the width becomes (201 - 1) / 2 = 100.
            decimal x2 = Math.Round(width * 2, FractionalDigits, MidpointRounding.AwayFromZero);
            if (x2 / 2 != width)
              width = (x2 - MinimumDistance) / 2;
            // When the center is on the grid, the width must be too so both ends land on it. A
            // width of 100.5 rounds to 101, which differs, so it becomes 100.
            if (center == Math.Round(center, FractionalDigits))
            {
              x2 = Math.Round(width, FractionalDigits, MidpointRounding.AwayFromZero);
              if (x2 != width)
                width = x2 - MinimumDistance;
            }
            if (center == Math.Round(center, FractionalDigits))
            {
              // The current ends only ever move inward to the ratio span. Doubling before rounding
              // and halving after keeps half steps possible.
              low = Math.Round(2 * Math.Max(Minimum, Math.Max(center - width, low)), FractionalDigits) / 2;
              high = Math.Round(2 * Math.Min(Maximum, Math.Min(center + width, high)), FractionalDigits) / 2;
            }
            else
            {
              low = Math.Round(Math.Max(Minimum, Math.Max(center - width, low)), FractionalDigits);
              high = Math.Round(Math.Min(Maximum, Math.Min(center + width, high)), FractionalDigits);
            }
            // Ends that collapsed together are reopened by one MinimumDistance below.
            if (low == high)
            {
              low = Adjust(low - MinimumDistance, Link.PropertyGrids.RangeEditBox.Low);
              high = Adjust(low + MinimumDistance, Link.PropertyGrids.RangeEditBox.High);
            }
            else if (center != Math.Round(low + high, FractionalDigits) / 2)
            {
              // When rounding shifted the midpoint, both ends are pulled in to the nearer side so
              // the range stays centered.
              width = Math.Min(center - low, high - center);
              low = center - width;
              high = center + width;
            }
          }
          }
          break;
        case Link.PropertyGrids.RangeEditBox.Width:
          if (low > high)
          {
            decimal swap = high;
            high = low;
            low = swap;
          }
          {
            // Holds the requested width clamped to the allowed widths. If low had to rise, high
            // follows at that width, capped by the ratio.
            decimal min = Adjust(high - low, Link.PropertyGrids.RangeEditBox.Width);
            decimal newLow = PressIn(low, Link.PropertyGrids.RangeEditBox.Low);
            if (newLow > low)
            {
              low = Adjust(newLow, Link.PropertyGrids.RangeEditBox.Low);
              high = Adjust(Math.Min(low * SpanFactor, low + min), Link.PropertyGrids.RangeEditBox.High);
            }
            else
            {
              decimal newHigh = PressIn(high, Link.PropertyGrids.RangeEditBox.High);
              if (newHigh < high)
              {
                high = Adjust(newHigh, Link.PropertyGrids.RangeEditBox.High);
                // Same ratio floor for low as in the High branch, then low keeps the requested
                // width when the ratio allows it.
                decimal min2 = Math.Round(high / SpanFactor, FractionalDigits);
                if (min2 * SpanFactor < high)
                  min2 += MinimumDistance;
                low = Adjust(Math.Max(min2, high - min), Link.PropertyGrids.RangeEditBox.Low);
              }
              else
              {
                // Clamping zero gives the lower Width bound when MinimumDistance is not negative
                // and Maximum is at least Minimum. A range already that wide is rechecked as
                // CenterWidth. Otherwise it is treated as an edit of high, if high would run past
                // its bound, or of low.
                min = PressIn(0, Link.PropertyGrids.RangeEditBox.Width);
                {
                  if (low + min <= high)
                  {
                    goto case Link.PropertyGrids.RangeEditBox.CenterWidth;
                  }
                  decimal x2 = PressIn(low + min, Link.PropertyGrids.RangeEditBox.High);
                  if (x2 < low + min)
                  {
                    goto case Link.PropertyGrids.RangeEditBox.High;
                  }
                  goto case Link.PropertyGrids.RangeEditBox.Low;
                }
              }
            }
          }
          break;
        default: break;
      }
    }

    /// <summary>
    /// The new ends are stored as given, neither rounded nor checked. The replacement lists are
    /// copied, not shared.
    /// </summary>
    public Link.PropertyGrids.IUiRange CreateFrom(decimal low, decimal high)
    {
      return new MassRangePresenter(this.Minimum, this.Maximum, this.FractionalDigits, this.MinimumDistance, 
        this.SpanFactor, this.ShowCenterWidth, m_rangeReplacements, m_valueReplacements, low, high);
    }

    public virtual Link.PropertyGrids.IUiRange CreateFrom(Link.Toolbox.IRange range)
    {
      return CreateFrom(range.Start, range.End);
    }

    /// <summary>
    /// Besides what RangePresenter.Equals compares, only Minimum, Maximum and SpanFactor are
    /// checked here.
    /// </summary>
    public virtual bool Equals(MassRangePresenter other)
    {
      if (!RangePresenter.Equals(this, other))
        return false;

      if (this.Minimum != other.Minimum || this.Maximum != other.Maximum || this.SpanFactor != other.SpanFactor)
        return false;

      return true;
    }

    public bool Equals(Link.PropertyGrids.IUiRange other)
    {
      return Equals(other as MassRangePresenter);
    }

    public override int GetHashCode()
    {
      // Sums hashes of the same values that Equals compares, so equal instances hash alike.
      return RangePresenter.GetHashCode(this) + Minimum.GetHashCode() + Maximum.GetHashCode() +
        SpanFactor.GetHashCode();
    }

    public override bool Equals(object obj)
    {
      // Objects of any other type reach the typed overload as null.
      return Equals(obj as MassRangePresenter);
    }
  }

}
