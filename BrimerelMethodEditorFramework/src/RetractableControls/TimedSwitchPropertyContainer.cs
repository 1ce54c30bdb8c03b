/*
 * Exposes a timed switch view's settings to a property grid: whether switching is used, whether it
 * starts low, and how many switch points there are, with one child property per point. The
 * constructor subscribes to the view's signalling list of switch points and rebuilds the child
 * list after each Changed event. Setting Count trims or extends that list, placing new points
 * between the last point and the range end, then notifies the view. Dispose detaches the handler
 * and clears the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Brimerel.MethodEditor;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Framework.RetractableControls
{
  /// <summary>
  /// property container
  /// </summary>
  internal class TimedSwitchPropertyContainer : IPropertyLinkHelper, IParentNode, ITimedSwitchPropertyContainer
  {
    private List<IPropertyLinkHelper> m_children;
    private TimedSwitchView m_view;
    private ISignallingList<decimal> m_switchPoints;
 
    internal TimedSwitchPropertyContainer ( TimedSwitchView view )
    {
      m_view = view;
      m_switchPoints = m_view.SwitchPoints;
      m_switchPoints.Changed += new SignallingListEventHandler<decimal>( SwitchPoints_Changed );
      // Builds the initial children, since no Changed event has fired yet.
      SwitchPoints_Changed();
    }

    ~TimedSwitchPropertyContainer ()
    {
      // Passes false so no managed objects are touched during finalization.
      Dispose( false );
    }

    protected virtual void Dispose ( bool disposeAlsoManagedStuff )
    {
      if ( disposeAlsoManagedStuff )
      {
        m_view = null;
        if ( m_switchPoints != null )
        {
          try
          {
            // A new delegate instance still unsubscribes, because delegate equality compares
            // target and method; any exception here is swallowed.
            m_switchPoints.Changed -= new SignallingListEventHandler<decimal>( SwitchPoints_Changed );
            m_switchPoints.Clear();
          }
          catch
          {
          }
          m_switchPoints = null;
        }
      }
    }

    public void Dispose ()
    {
      Dispose( true );
      GC.SuppressFinalize( this );
    }

    internal void SwitchPoints_Changed ()
    {
      // Rebuilt from scratch, giving each child the view and an index from 0 to Count-1.
      m_children = new List<IPropertyLinkHelper>();
      for ( int i = 0; i < m_switchPoints.Count; i++ )
      {
        m_children.Add( new TimedSwitchProperty( m_view, i ) );
      }
    }

    private void SwitchPoints_Changed ( object sender, 
                                        ISignallingListEventArgs<decimal> e )
    {
      SwitchPoints_Changed();
    }

    #region IPropertyLinkHelper Members
    [Browsable( false )]
    public IList<IPropertyLinkHelper> Children
    {
      get
      {
        return m_children;
      }
    }

    [Browsable( false )]
    public IPropertyLinkHelper Parent
    {
      get
      {
        return null;
      }
    }

    [Browsable( false )]
    public IParentNode PropertyContent
    {
      get
      {
        return this;
      }
    }
    #endregion

    #region IPropertyGridLink Members
    [Browsable( false )]
    public object Node
    {
      get
      {
        return this;
      }
    }
    #endregion
    [Browsable( true )]
    [Category( "General" )]
    [DisplayName( "Used" )]
    public virtual bool Controlled
    {
      get
      {
        return m_view.Controlled;
      }
      set
      {
        m_view.Controlled = value;
      }
    }

    [Browsable( true )]
    [Category( "General" )]
    [DisplayName( "Start in Low" )]
    public virtual bool StartInLow
    {
      get
      {
        return m_view.StartInLow;
      }
      set
      {
        m_view.StartInLow = value;
      }
    }

    /// <summary>
    /// Spreads new points evenly when the gap allows at least 0.01, rounded to two decimals. For
    /// example, range 0 to 10 with no points and count 4 gives an increment of 2 and adds 2, 4, 6,
    /// 8. Otherwise it packs points 0.01 apart just below the range end.
    /// </summary>
    private void Add ( int count )
    {
      if ( count <= 0 )
      {
        return;
      }
      decimal end = m_view.Range.End;
      decimal last = ( Count == 0 ) ? m_view.Range.Start : m_switchPoints[Count - 1];
      decimal increment = ( end - last ) / ( count + 1 );
      if ( increment >= 0.01M )
      {
        for ( int i = 0; i < count; i++ )
        {
          m_switchPoints.Add( decimal.Round( last + ( i + 1 ) * increment, 2 ) );
        }
        return;
      }
      // Caps the new points so the total never exceeds Maximum.
      count = System.Math.Min( count, (int) Maximum - Count );
      for ( int i = 0; i < Count; i++ )
      {
        // Pushes existing points down to leave room. With end 1.00, two existing points and count
        // 2, the caps are 0.96 and 0.97, and 0.98 and 0.99 are then added.
        decimal maximum = end - ( count + Count - i ) * 0.01M;
        if ( m_switchPoints[i] > maximum )
        {
          m_switchPoints[i] = maximum;
        }
      }
      for ( int i = 0; i < count; i++ )
      {
        m_switchPoints.Add( end - ( count - i ) * 0.01M );
      }
    }

    /// <summary>
    /// help text
    /// </summary>
    [Browsable( false )]
    internal string CountHelp
    {
      get
      {
        return string.Format( "Select the number of state switches. \n"
          + "Range {0}-{1}", Minimum, Maximum );
      }
    }

    [Browsable( true )]
    [Category( "General" )]
    [DisplayName( "Switch Count" )]
    [IndirectDescription( "CountHelp" )]
    [NumericCheckAttribute( "Minimum", "Maximum", 0 )]
    [RefreshProperties( RefreshProperties.All )]
    public virtual int Count
    {
      get
      {
        return m_switchPoints.Count;
      }
      set
      {
        if ( value != m_switchPoints.Count )
        {
          // Removes from the highest index down to value, so earlier indices do not shift while
          // looping.
          for ( int i = m_switchPoints.Count - 1; i >= value; i-- )
          {
            m_switchPoints.RemoveAt( i );
          }
          if ( value > 0 )
          {
            // Any positive count switches Controlled on.
            Controlled = true;
          }
          // After shrinking, this difference is zero and Add returns at once.
          Add( value - Count );
        }

        // Runs even when the count is unchanged.
        m_view.SwitchesChanged( true );
      }
    }

    [Browsable( false )]
    public decimal Minimum
    {
      get
      {
        return 0;
      }
    }

    [Browsable( false )]
    public decimal Maximum
    {
      get
      {
        // One point per 0.01 of the range end, minus one, kept between 0 and 50. An end of 0.20
        // gives 19.
        return System.Math.Min( 50M,System.Math.Max( 0, m_view.Range.End / 0.01M - 1 ) );
      }
    }
  }
}
