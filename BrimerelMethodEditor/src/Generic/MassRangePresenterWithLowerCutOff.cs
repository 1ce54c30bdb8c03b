using System;
using System.Collections.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Generic
{
  /// <summary>
  /// Implement the range editing behavior of the mass range.
  /// </summary>
  /// <remarks>
  /// Implement a mass range presenter for UI that works to constraints 
  /// see <see cref="IMassRangePresenter"/> interface.
  /// </remarks>  
  public class MassRangePresenterWithLowerCutOff : IUiRange, IEquatable<IUiRange>, IEquatable<MassRangePresenterWithLowerCutOff>
  {
    #region members

    private int SpanFactor { get; set; }
    private ValueProxy MinimumProxy { get; set; }
    private ValueProxy MinimumCutOffProxy { get; set; }
    private ValueProxy MinimumRangeWidthProxy { get; set; }
    private ValueProxy MaximumProxy { get; set; }
    private ValueProxy LowerStitchedScanMaximumProxy { get; set; }
    private decimal m_epsilon = decimal.One;
    private IList<IRangeReplacement> m_rangeReplacements = new List<IRangeReplacement>();

    /// <summary>
    /// Maintains a list of input units.
    /// </summary>
    /// <remarks>
    /// IUi's ObjectInteractionManager maintains an instance of this list and makes available
    /// to ui which is allowed to add one or more units for consumption. Mass range presenter
    /// is not a producer of units so it just creates a list holding the m/z unit.
    /// </remarks>
    private static readonly List<IUnit> m_units = new List<IUnit> { new Unit( "m/z" ) };

    private const bool RoundTowardsCenterWidthAllowed = true;

    #endregion
    #region constructors
    /// <summary>
    /// Constructs the instance.
    /// </summary>
    /// <param name="minimum">Mass range minimum. </param>
    /// <param name="maximum">Mass range maximum. </param>
    /// <param name="minimumRangeWidth">Minimum range width that's desired.</param>
    /// <param name="fractionalDigits">The fractional digits.</param>
    /// <param name="spanFactor">The span factor.</param>
    /// <param name="supportCenterWidth">Whether presenter should support maximum of 2 quantities from minimum-maximum, center-width,</param>
    /// <param name="low">The low.</param>
    /// <param name="high">The high.</param>
    private MassRangePresenterWithLowerCutOff( ValueProxy minimum, ValueProxy maximum, ValueProxy minimumCutOff, 
      ValueProxy minimumRangeWidth, ValueProxy lowerStitchedScanMaximum, int fractionalDigits, int spanFactor, bool supportCenterWidth,
      decimal low, decimal high )
    {
      MinimumProxy = minimum;
      MaximumProxy = maximum;
      // The proxies are read here once for validation. Later reads call them again and may see
      // other values.
      if( MaximumProxy() < MinimumProxy() )
      {
        throw new ArgumentOutOfRangeException( "maximum" );
      }

      MinimumCutOffProxy = minimumCutOff;
      decimal tMinimum = MinimumProxy();
      decimal tMaximum = MaximumProxy();
      decimal tMinimumCutOff = MinimumCutOffProxy();
      if( tMinimumCutOff < tMinimum || tMinimumCutOff > tMaximum )
      {
        throw new ArgumentOutOfRangeException( "minimumCutOff" );
      }

      this.MinimumRangeWidthProxy = minimumRangeWidth;
      // Without a stitched proxy, Minimum is used, which leaves stitching inactive.
      this.LowerStitchedScanMaximumProxy = lowerStitchedScanMaximum ?? minimum;
      decimal tLowerStitchedScanMaximum = LowerStitchedScanMaximumProxy();
      if( tLowerStitchedScanMaximum < tMinimum || tLowerStitchedScanMaximum > tMinimumCutOff )
      {
        throw new ArgumentOutOfRangeException( "lowerStitchedScanMaximum" );
      }

      // Stitching counts as active only when the stitched scan maximum is above Minimum.
      this.StitchingActive = tLowerStitchedScanMaximum != tMinimum;

      FractionalDigits = fractionalDigits;
      SpanFactor = spanFactor;
      ShowCenterWidth = supportCenterWidth;

      // Epsilon is one unit in the last displayed digit, for example 0.01 when FractionalDigits is
      // 2.
      for( int i = 0; i < fractionalDigits; i++ )
      {
        Epsilon /= 10;
      }

      LowCore = low;
      HighCore = high;
    }


    /// <summary>
    /// Construct the instance.
    /// </summary>
    /// <param name="minimum">Mass range minimum. </param>
    /// <param name="maximum">Mass range maximum. </param>
    /// <param name="minimumRangeWidth">Minimum range width that's desired.</param>
    /// <param name="fractionalDigits">The fractional digits.</param>
    /// <param name="spanFactor">The span factor.</param>
    /// <param name="supportCenterWidth">Whether presenter should support maximum of 2 quantities from minimum-maximum, center-width,</param>
    public MassRangePresenterWithLowerCutOff( ValueProxy minimum, ValueProxy maximum, ValueProxy minimumCutOff, 
      ValueProxy minimumRangeWidth, ValueProxy lowerStitchedScanMaximum, int fractionalDigits, int spanFactor, bool supportCenterWidth )
      : this( minimum, maximum, minimumCutOff, minimumRangeWidth, lowerStitchedScanMaximum, fractionalDigits, spanFactor, supportCenterWidth, 0, 1 )
    {
      // The range starts as the full Minimum to Maximum and is validated as Unspecified. The 0 and
      // 1 passed to the private constructor are overwritten here.
      decimal low = Minimum;
      decimal high = Maximum;
      Check( ref low, ref high, RangeEditBox.Unspecified );

      LowCore = low;
      HighCore = high;
    }

    /// <summary>
    /// Construct the instance.
    /// </summary>
    /// <param name="minimum">Mass range minimum. </param>
    /// <param name="maximum">Mass range maximum. </param>
    /// <param name="minimumRangeWidth">Minimum range width that's desired.</param>
    /// <param name="fractionalDigits">The fractional digits.</param>
    /// <param name="spanFactor">The span factor.</param>
    /// <param name="supportCenterWidth">Whether presenter should support maximum of 2 quantities from minimum-maximum, center-width,</param>
    public MassRangePresenterWithLowerCutOff( ValueProxy minimum, ValueProxy maximum, ValueProxy minimumCutOff, 
      ValueProxy minimumRangeWidth, int fractionalDigits, int spanFactor, bool supportCenterWidth )
      : this( minimum, maximum, minimumCutOff, minimumRangeWidth, null, fractionalDigits, spanFactor, supportCenterWidth )
    {
    }
    #endregion
  #region private methods

    private decimal Epsilon
    {
      get { return m_epsilon; }
      set { m_epsilon = value; }
    }

    private decimal PressIn( decimal source, RangeEditBox target )
    {
      decimal minimum;
      decimal maximum;
      GetMinimumMaximum( out minimum, out maximum, target );
      return Math.Max( minimum, Math.Min( maximum, source ) );
    }

    private decimal Adjust( decimal source, RangeEditBox target )
    {
      source = Math.Round( source, FractionalDigits );
      return PressIn( source, target );
    }

    private decimal Minimum
    {
      get
      {
        return MinimumProxy();
      }
    }

    private bool StitchingActive { get; set; }

    private decimal LowerStitchedScanMaximum
    {
      get
      {
        return LowerStitchedScanMaximumProxy();
      }
    }

    private decimal MinimumRangeWidth
    {
      get
      {
        return MinimumRangeWidthProxy();
      }
    }

    private decimal MinimumCutOff
    {
      get
      {
        // If the range width is set below the lower stitched cut off including epsilon (see Check, RangeEditBox.Span, etc.) we need to limit the minimum cut off.
        return Math.Min( Math.Max( LowerStitchedScanMaximum, MinimumCutOffProxy() ), Maximum );
      }
    }

    private decimal Maximum
    {
      get
      {
        return MaximumProxy();
      }
    }

    #endregion

    #region IUIRange Members
    /// <summary>
    /// Recheck the range min max so that from the previous request to here, the range
    /// min max may have been changed due to the change of global device min max.
    /// </summary>
    /// <param name="minimum">Minimum range. </param>
    /// <param name="maximum">Maximum range. </param>
    public void Recheck( ref decimal minimum, ref decimal maximum )
    {
      // The range is checked as a High edit first, and then the original low is put back for a Low
      // edit. This lets a changed device minimum or maximum pull in both edges, each rounded at
      // the end.
      decimal low = minimum;
      Check( ref minimum, ref maximum, RangeEditBox.High );
      minimum = low;
      Check( ref minimum, ref maximum, RangeEditBox.Low );
      minimum = Adjust( minimum, RangeEditBox.Low );
      maximum = Adjust( maximum, RangeEditBox.High );
    }

    /// <summary>
    /// Get the low mass part of the mass range.
    /// </summary>
    /// <remarks>
    /// The low mass will be set to be between minimum and maximum the low/high span and the range width will be 
    /// greater than or equal to the <see cref="IMassRangePresenter.MinimumRangeWidth"/>
    /// Use <see cref="Check(ref decimal,ref decimal,RangeEditBox)"/>
    /// to range check <see cref="Low"/> and <see cref="High"/> against constraints.
    /// <see cref="Low"/>  is restricted by <see cref="IMassRangePresenter.Minimum"/>, <see cref="IMassRangePresenter.PeakMinimum"/>
    /// and <see cref="IMassRangePresenter.MinimumRangeWidth"/>, if it's exceeded, the <see cref="Low"/> will be adjusted.
    /// </remarks>
    /// <value>The mass low.</value>
    public decimal Low
    {
      get
      {
        return LowCore;
      }
      set
      {
        LowCore = Math.Round( value, FractionalDigits );
      }
    }

    /// <summary>
    /// Get the high mass part of the mass range.
    /// </summary>
    /// <remarks>
    /// The high mass will be set to be between PeakMinimum and maximum and the low/high span and the range width will be 
    /// greater than or equal to the <see cref="IMassRangePresenter.MinimumRangeWidth"/>
    /// Use <see cref="Check(ref decimal,ref decimal,RangeEditBox)"/>
    /// to range check <see cref="Low"/> and <see cref="High"/> against constraints.
    /// <see cref="High"/>  is restricted by <see cref="IMassRangePresenter.PeakMinimum"/>, <see cref="IMassRangePresenter.Maximum"/>
    /// and <see cref="IMassRangePresenter.MinimumRangeWidth"/>, if it's exceeded, the <see cref="High"/> will be adjusted.
    /// </remarks>
    /// <value>The mass high.</value>
    public decimal High
    {
      get
      {
        return HighCore;
      }
      set
      {
        HighCore = Math.Round( value, FractionalDigits );
      }
    }

    /// <summary>
    /// Gets the low mass low backing field.
    /// </summary>
    /// <value>The low mass low backing field.</value>
    public decimal LowCore { get; set; }

    /// <summary>
    /// Gets the high mass low backing field.
    /// </summary>
    /// <value>The high mass low backing field.</value>
    public decimal HighCore { get; set; }

    /// <summary>
    /// Get the fractional digits that need(used) to format the Low and high display text.
    /// </summary>
    /// <value>The fractional digits.</value>
    public int FractionalDigits { get; private set; }

    /// <summary>
    /// Gets the units.
    /// </summary>
    /// <value>units list.</value>
    public IList<IUnit> Units
    {
      get { return m_units; }
    }

    /// <summary>
    /// Get value name replacement.
    /// </summary>
    /// <param name="target">A single mass point by zero specification.</param>
    /// <returns><see cref="IValueReplacement"/>s that are managed by the presenter.</returns>
    public IList<IValueReplacement> GetValueNames( RangeEditBox target )
    {
      // Value-name replacements are not provided; this always returns null.
      return null;
    }

    /// <summary>
    /// Gets the managed list of ranges by of place holder range names.
    /// </summary>
    /// <returns>List of <see cref="IRangeReplacement"/>s managed by this presenter.</returns>
    /// <remarks>This property supports returning a copy of the original managed collection.</remarks>
    public IList<IRangeReplacement> GetRangeNames()
    {
      return m_rangeReplacements;
    }

    /// <summary>
    /// Accepts a managed list of ranges to replace..
    /// </summary>
    /// <param name="list">List of <see cref="IRangeReplacement"/>s to need to be replaced.</param>
    public void SetRangeNames( IList<IRangeReplacement> list )
    {
      m_rangeReplacements = list;
    }

    /// <summary>
    /// Gets a value indicating whether [re center]
    /// </summary>
    /// <value><c>true</c> if [re center]; otherwise, <c>false</c>.</value>
    public bool ShowCenterWidth { get; private set; }

    /// <summary>
    ///  Get the minimum and maximum mass value for the specified <paramref name="target"/> to editor.
    /// </summary>
    /// <param name="minimum">Minimum accepted value.</param>
    /// <param name="maximum">Maximum accepted value.</param>
    /// <param name="target"><see cref="RangeEditBox"/>Determines the editor to get.</param> 
    public void GetMinimumMaximum( out decimal minimum, out decimal maximum, RangeEditBox target )
    {
      switch( target )
      {
        case RangeEditBox.Low:
          minimum = Minimum;
          maximum = Math.Min( MinimumCutOff, Maximum - MinimumRangeWidth );
          break;
        case RangeEditBox.High:
          minimum = Minimum + MinimumRangeWidth;
          maximum = Maximum;
          break;
        case RangeEditBox.Unspecified:
          decimal tPeakMinimumRangeWidth = MinimumRangeWidth;
          decimal tMaximum = Maximum;

          minimum = Minimum + tPeakMinimumRangeWidth / 2;
          // Center is capped by the midpoint of cut-off and Maximum and by Maximum minus half the
          // minimum width. This keeps the low edge within the cut-off and the width within range.
          maximum = Math.Min( ( tMaximum + MinimumCutOff ) / 2, tMaximum - tPeakMinimumRangeWidth / 2 );
          break;
        case RangeEditBox.Span:
          minimum = MinimumRangeWidth;

          decimal tMaximum2 = Maximum;
          // Largest width that still keeps high/low within SpanFactor, since width = high -
          // high/SpanFactor. The value is rounded to FractionalDigits. For example, with Maximum
          // 2000 and SpanFactor 15 this gives 1866.67, which the next check lowers by Epsilon to
          // 1866.66.
          decimal tLowerStitchedScanMaximum = Math.Round( tMaximum2 * (decimal)( SpanFactor - 1 ) / (decimal)SpanFactor, FractionalDigits );
          // Rounding may have gone up, past the exact ratio. In that case one Epsilon is taken off
          // so the width never exceeds it.
          if( ( tLowerStitchedScanMaximum * (decimal)SpanFactor ) > ( tMaximum2 * (decimal)( SpanFactor - 1 ) ) )
          {
            tLowerStitchedScanMaximum -= Epsilon;
          }

          // When stitching leaves room, the ratio-based width is the cap. Otherwise the cap is the
          // full instrument span, Maximum minus Minimum.
          if( tLowerStitchedScanMaximum < tMaximum2 - LowerStitchedScanMaximum ) 
          {
            maximum = tLowerStitchedScanMaximum;
          }
          else
          {
            maximum = tMaximum2 - Minimum;
          }
          break;
        // Unknown edit boxes yield a zero interval, so PressIn clamps every value to 0.
        default:
          minimum = 0;
          maximum = 0;
          break;
      }
    }

    /// <summary>
    /// Not important. We don't provide (need) associated mass value increment/decrement controller.
    /// </summary>
    /// <param name="target"> </param>
    /// <param name="minimumIncrement"></param>
    public void GetMinimumIncrement( out decimal? minimumIncrement, RangeEditBox target )
    {
      minimumIncrement = null;
    }

    /// <summary>
    /// Check a mass range given a high/low mass pair and a indication which parameter was edited.
    /// </summary>
    /// <remarks>
    /// This method needs to be called if <see cref="Low"/> or <see cref="High"/> is updated.
    /// The <paramref name="low"/> and <paramref name="high"/> parameters will be updated to
    /// be within range of <see cref="IMassRangePresenter.Minimum"/>, <see cref="IMassRangePresenter.Maximum"/>,
    /// <see cref="IMassRangePresenter.MinimumRangeWidth"/> or other weird constraint factors like LowHigh Span.
    /// </remarks>
    /// <param name="low">The low mass.</param>
    /// <param name="high">The high mass.</param>
    /// <param name="source">From which the mass range got changed.</param>
    public void Check( ref decimal low, ref decimal high, RangeEditBox source )
    {
      switch( source )
      {
        case RangeEditBox.Low:
          {
            low = Adjust( low, RangeEditBox.Low );

            // High may be at most SpanFactor times low. The low used is never taken below the
            // stitched scan maximum, because stitched low scans cover the region underneath.
            decimal tDependentMaximum = Math.Max( low, LowerStitchedScanMaximum ) * (decimal)SpanFactor;
            if( high > tDependentMaximum )
            {
              high = tDependentMaximum;
            }

            decimal tSpan = Adjust( high - low, RangeEditBox.Span );
            if( high < low + tSpan )
            {
              high = low + tSpan;
            }

            high = Adjust( high, RangeEditBox.High );
          }
          break;
        case RangeEditBox.High:
          {
            high = Adjust( high, RangeEditBox.High );

            // Smallest low allowed by the ratio for this high. If rounding dropped it below
            // high/SpanFactor, Epsilon is added so that low*SpanFactor is at least high.
            decimal tDependentMinimum = Math.Round( high / (decimal)SpanFactor, FractionalDigits );
            // Below the stitching cut-off, the stitched scans take over, so low may fall all the
            // way to Minimum.
            if( tDependentMinimum <= LowerStitchedScanMaximum )
            {
              // If the value is at or below the stitching cut off it has to be completely at the lower bound of the stitching cut off.
              tDependentMinimum = Minimum;
            }
            else if( tDependentMinimum * (decimal)SpanFactor < high )
            {
              tDependentMinimum += Epsilon;
            }

            if( low < tDependentMinimum )
            {
              low = tDependentMinimum;
            }

            decimal tSpan = Adjust( high - low, RangeEditBox.Span );
            if( low > high - tSpan )
            {
              low = high - tSpan;
            }

            low = Adjust( low, RangeEditBox.Low );
          }
          break;
        case RangeEditBox.Unspecified:
          // This is called upon (e.g.)
          // * slider moves
          // * mouse wheel move
          // * Focus lost: such that if not (low|high) not in range. 

          // Exchange values if Low is more than High. I consider this as a more UI friendly approach.
          if( low > high )
          {
            decimal temp = high;
            high = low;
            low = temp;
          }

          // Center is half the rounded sum, so it may carry one digit more than FractionalDigits.
          // For example, 100.1 + 100.2 gives a center of 100.15. The later branches test for that
          // case.
          decimal tCenter = Math.Round( ( low + high ), FractionalDigits ) / 2;
          tCenter = PressIn( tCenter, RangeEditBox.Unspecified );

          decimal tPeakMinimumRangeWidth = MinimumRangeWidth;

          // not enough range
          if( 2 * ( tCenter - Minimum ) < tPeakMinimumRangeWidth )
          {
            low = Minimum;
            high = Minimum;
            Check( ref low, ref high, RangeEditBox.Low );
            return;
          }

          // not enough range
          if( 2 * ( Maximum - tCenter ) < tPeakMinimumRangeWidth )
          {
            low = Maximum;
            high = Maximum;
            Check( ref low, ref high, RangeEditBox.High );
            return;
          }

          if( high - low < tPeakMinimumRangeWidth )
          {
            low = Adjust( tCenter - tPeakMinimumRangeWidth / 2, RangeEditBox.Low );
            high = Adjust( low + tPeakMinimumRangeWidth, RangeEditBox.High );
          }

          low = PressIn( low, RangeEditBox.Low );
          high = PressIn( high, RangeEditBox.High );

          // Half-width at which high/low equals SpanFactor for this center: (c+w)/(c-w) = F gives
          // w = c(F-1)/(F+1). For example, c = 800 and F = 15 give w = 700, so the range is 100 to
          // 1500.
          decimal tWidth = tCenter * ( (decimal)SpanFactor - 1 ) / ( (decimal)SpanFactor + 1 );
          
          // When the ratio-derived low would fall into the stitched region, the width is limited
          // instead by the stitched maximum times SpanFactor.
          if( ( tCenter - tWidth ) <= LowerStitchedScanMaximum && this.StitchingActive )
          {
            tWidth = Math.Min( tCenter - Minimum, LowerStitchedScanMaximum * (decimal)SpanFactor - tCenter );
          }
          tWidth = Math.Min( tCenter - Minimum, tWidth );
          tWidth = Math.Min( Maximum - tCenter, tWidth );

          // The width is snapped so that 2*width fits FractionalDigits. If that fails, the width
          // is shrunk by half the minimum width; the inline comment says wider is preferred, but
          // the code narrows it.
          decimal tWidthX2 = Math.Round( tWidth * 2, FractionalDigits, MidpointRounding.AwayFromZero );
          if( tWidthX2 / 2 != tWidth )
          {
            tWidth = ( tWidthX2 - tPeakMinimumRangeWidth ) / 2; //wider is more acceptable in this case
          }

          // With an integral-precision center, the width itself must also be representable, or
          // both edges would pick up an extra digit.
          if( tCenter == Math.Round( tCenter, FractionalDigits ) )
          {
            decimal tFloor = Math.Round( tWidth, FractionalDigits, MidpointRounding.AwayFromZero );
            if( tFloor != tWidth )
            {
              tWidth = tFloor - tPeakMinimumRangeWidth;
            }
          }

          if( tCenter == Math.Round( tCenter, FractionalDigits ) )
          {
            // With a representable center, the edges are rounded at half-step precision so they
            // stay symmetric about the center.
            low = Math.Round( 2 * Math.Max( Minimum, Math.Max( tCenter - tWidth, low ) ), FractionalDigits ) / 2;
            high = Math.Round( 2 * Math.Min( Maximum, Math.Min( tCenter + tWidth, high ) ), FractionalDigits ) / 2;
          }
          else
          {
            low = Math.Round( Math.Max( Minimum, Math.Max( tCenter - tWidth, low ) ), FractionalDigits );
            high = Math.Round( Math.Min( Maximum, Math.Min( tCenter + tWidth, high ) ), FractionalDigits );
          }

          // Collapsed range: the minimum width is restored below the collapsed point.
          if( low == high )
          {
            low = Adjust( low - tPeakMinimumRangeWidth, RangeEditBox.Low );
            high = Adjust( low + tPeakMinimumRangeWidth, RangeEditBox.High );
            return;
          }

          // If rounding moved the midpoint, the smaller half-width is used on both sides to keep
          // the range centered.
          if( tCenter != Math.Round( low + high, FractionalDigits ) / 2 )
          {
            tWidth = Math.Min( tCenter - low, high - tCenter );
            low = Adjust( tCenter - tWidth, RangeEditBox.Low );
            high = Adjust( tCenter + tWidth, RangeEditBox.High );
          }
          break;

        case RangeEditBox.Span:
          {
            if( low > high )
            {
              decimal temp = high;
              high = low;
              low = temp;
            }

            decimal tSpan = Adjust( high - low, RangeEditBox.Span );
            decimal tHigh = PressIn( high, RangeEditBox.High );
            // High was beyond its bound, so the range is slid down from the clamped high while
            // keeping the width and the ratio.
            if( tHigh < high )
            {
              high = Adjust( tHigh, RangeEditBox.High );
              decimal tDependentMinimum = Math.Round( high / (decimal)SpanFactor, FractionalDigits );
              if( tDependentMinimum < high / (decimal)SpanFactor )
              {
                // boost minimum to make it stronger than evaluated minimum
                tDependentMinimum += Epsilon;
              }
              if( tDependentMinimum <= LowerStitchedScanMaximum )
              {
                tDependentMinimum = LowerStitchedScanMaximum;
              }
              low = Adjust( Math.Max( tDependentMinimum, high - tSpan ), RangeEditBox.Low );
            }
            else
            {
              decimal tLow = PressIn( low, RangeEditBox.Low );
              // Low was below its bound, so the range is slid up from the clamped low while
              // keeping the width and the ratio.
              if( tLow > low )
              {
                low = Adjust( tLow, RangeEditBox.Low );
                high = Adjust( Math.Min( Math.Max( low, LowerStitchedScanMaximum ) * (decimal)SpanFactor, low + tSpan ), RangeEditBox.High );
              }
              else
              {
                // PressIn of zero yields the minimum allowed width.
                tSpan = PressIn( decimal.Zero, RangeEditBox.Span );
                if( low + tSpan > high )
                {
                  tLow = PressIn( low + tSpan, RangeEditBox.High );
                  if( tLow < low + tSpan )
                  {
                    // Widening upward would overshoot Maximum, so the range is handled as a High
                    // edit that grows downward instead. Otherwise it is handled as a Low edit.
                    goto case RangeEditBox.High;
                  }
                  goto case RangeEditBox.Low;
                }
                else
                {
                  decimal oldLow = low;
                  decimal oldHigh = high;

                  // The old values are kept so that the effect of re-centering can be compared
                  // against them afterward.
                  Check( ref low, ref high, RangeEditBox.Unspecified );
                  if( oldLow < low )
                  {
                    // both were not out of bounds: validate whether the range had to be broadened
                    if( ( ( low - oldLow ) - ( oldHigh - high ) ) <= Epsilon ) //delta of low and high +/- epsilon
                    {
                      tLow = Adjust( oldHigh, RangeEditBox.High );
                      // Re-centering moved high below the old high, which was itself valid. The
                      // old values are restored and clamped as a High edit, which keeps the
                      // minimum width.
                      if( tLow > high ) //high could not preserved as it was -> Minimum range width needs to be preserved...
                      {
                        low = oldLow;
                        high = oldHigh;
                        Check( ref low, ref high, RangeEditBox.High );
                        return;
                      }
                    }
                  }
                  else if( oldLow > low ) 
                  {
                    // the oldLow was out of bounds: figure out the best center position

                    low = oldLow;
                    high = oldHigh;
                    Check( ref low, ref high, RangeEditBox.Low );
                    // After clamping the low edge, the original width is applied again and checked
                    // once more.
                    high = low + ( oldHigh - oldLow );
                    Check( ref low, ref high, RangeEditBox.Low );                  
                  }
                }
              }
            }
          }
          break;
      }
    }

    /// <summary>
    /// Creates a <typeparamref name="TPresenter"/> instance from two mass values.
    /// </summary>
    /// <param name="low">The lower edge value of the required <see cref="IRange"/> instance.</param>
    /// <param name="high">The upper edge value of the required <see cref="IRange"/> instance.</param>
    /// <returns>A new instance of type <typeparamref name="TPresenter"/>.</returns>
    /// <remarks>This method is to be used instead of the public constructor where 
    /// interface typed instances are required. Basically, in this case it allows the clone of the method,
    /// carrying on the inactive state along.</remarks>
    public IUiRange CreateFrom( decimal low, decimal high )
    {
      MassRangePresenterWithLowerCutOff result = new MassRangePresenterWithLowerCutOff(
        MinimumProxy, MaximumProxy, MinimumCutOffProxy, MinimumRangeWidthProxy, LowerStitchedScanMaximumProxy, FractionalDigits, SpanFactor, ShowCenterWidth, low, high );
      // The clone shares the same replacement list instance, so it is not a copy.
      result.SetRangeNames( GetRangeNames() );

      return result;
    }


    /// <summary>
    /// Creates a <typeparamref name="TPresenter"/> instance from a mass range.
    /// </summary>
    /// <param name="range">A mass range whose start end end are used.</param>
    /// <returns>A new instance of type <typeparamref name="TPresenter"/>.</returns>
    /// <remarks>This method is to be used instead of the public constructor where 
    /// interface typed instances are required. Basically, in this case it allows the clone of the method,
    /// carrying on the inactive state along.</remarks>
    public virtual IUiRange CreateFrom( IRange range )
    {
      return CreateFrom( range.Start, range.End );
    }

    #endregion
    #region IEquatable<MassRangePresenter> Members

    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    /// <param name="other">An object to compare with this object.</param>
    /// <returns>
    /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
    /// </returns>
    public virtual bool Equals( MassRangePresenterWithLowerCutOff other )
    {
      if( !RangePresenter.Equals( this, other ) )
      {
        return false;
      }

      if( MinimumProxy() != other.MinimumProxy() ||
        MaximumProxy() != other.MaximumProxy() ||
        MinimumCutOffProxy() != other.MinimumCutOffProxy() ||
        LowerStitchedScanMaximumProxy() != other.LowerStitchedScanMaximumProxy() ||
        MinimumRangeWidthProxy() != other.MinimumRangeWidthProxy() ||
        SpanFactor != other.SpanFactor )
      {
        return false;
      }

      // ShowCenterWidth is not included in equality.
      return true;
      // ShowCenterWidth is set
      // through the property dump by UI from presenter
      // no need to compare
    }

    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    /// <param name="other">An object to compare with this object.</param>
    /// <returns>
    /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
    /// </returns>
    public bool Equals( IUiRange other )
    {
      return Equals( other as MassRangePresenterWithLowerCutOff );
    }
    #endregion

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
    /// </returns>
    public override int GetHashCode()
    {
      return RangePresenter.GetHashCode( this ) +
        MinimumProxy.GetHashCode() +
        MaximumProxy.GetHashCode() +
        MinimumCutOffProxy.GetHashCode() +
        LowerStitchedScanMaximumProxy().GetHashCode() +
        MinimumRangeWidthProxy.GetHashCode() +
        SpanFactor.GetHashCode();
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns>
    /// true if the specified object  is equal to the current object; otherwise, false.
    /// </returns>
    public override bool Equals( object obj )
    {
      // The object overload uses relaxed equality, not the typed Equals.
      return RangePresenter.RelaxedEquals( this, obj as IUiRange );
    }
  }
}
