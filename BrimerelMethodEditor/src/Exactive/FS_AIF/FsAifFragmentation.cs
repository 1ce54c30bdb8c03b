using System;

using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Exactive.FS_AIF
{
  #region Model
  /// <summary>
  /// Scan specific scan parameters which are inherited from another (scan) leaf node
  /// of the same compound tree within which FsAifFragmentation resides.
  /// </summary>
  public class FsAifFragmentation : PrometheusAction
  {
    #region fields
    /// <summary>
    /// Built once in the constructor and returned as CoreView.
    /// </summary>
    private FsAifFragmentationView m_view;
    #endregion fields

    #region life cycle
    protected internal FsAifFragmentation( IToolbox toolbox, InstrumentValues instrumentValues )
      : base( toolbox, instrumentValues )
    {
      // Only these elements are checked for this node; Check returns this set.
      Relevant = PrometheusElements.Runtime | PrometheusElements.MassRange | PrometheusElements.IsolationRange |
        PrometheusElements.Resolution | PrometheusElements.AgcTarget |
        PrometheusElements.HcdEnergy | PrometheusElements.SourceEnergy |
        PrometheusElements.Polarity | PrometheusElements.MaxInjectTime | PrometheusElements.Microscans |
        PrometheusElements.SteppedCollisionEnergy | PrometheusElements.DefaultChargeState |
        PrometheusElements.SpectrumDataType;

      // The view must exist before the next call, so that the first update also rechecks the view.
      m_view = new FsAifFragmentationView( this );

      // Pulls polarity, source energy and isolation range from the master, if one is already
      // linked.
      CompoundMaster_ContentChanged();
    }
    #endregion life cycle

    #region functions
    /// <summary>
    /// Copies polarity, source energy and isolation range from an FsAifFullscan master. It is
    /// skipped while deserializing because the tree may be incomplete; FinishDeserialization runs
    /// it afterwards.
    /// </summary>
    private void CompoundMaster_ContentChanged()
    {
      // time of filling event objects in datamodel
      if ( InDeserialization )
      {
        return;
      }

      // time of filling event objects in user interface
      if ( null != m_view )
      {
        m_view.Recheck();
      }

      // update state after perhaps structural change in the parent tree
      FsAifFullscan m = CompoundMaster as FsAifFullscan;
      if ( null != m )
      {
        // These three settings always follow the master, so any value set directly on this node is
        // overwritten on the next content change.
        Polarity = m.Polarity;
        SourceEnergy = m.SourceEnergy;
        IsolationRange.Set( m.IsolationRange );
      }
    }

    private void CompoundMaster_ContentChanged( object sender, EventArgs e )
    {
      CompoundMaster_ContentChanged();
    }
    #endregion functions

    #region life cycle IXmlNode and ISerializable
    /// <summary>
    /// The key of this event type in the instrument method.
    /// </summary>
    protected override string XmlName
    {
      // The ".2" suffix separates this event type from FsAifFragmentation1, which is stored under
      // ".1".
      get { return "FsAifFragmentation.2"; }
    }
    #endregion life cycle IXmlNode and ISerializable

    #region interface Functionality
    /// <summary>
    /// The interface to pass to visual clients.
    /// </summary>
    public override IPrometheusActionView CoreView
    {
      get { return m_view; }
    }

    /// <summary>
    /// <c>true</c> if all attributes are to be inherited from the parent.
    /// </summary>
    /// <returns><c>true</c> if all attributes are to be inherited from the parent.</returns>
    protected override bool InheritParentsMasterId
    {
      get { return true; }
    }

    /// <summary>
    /// The elements to be checked, which are the relevant ones.
    /// </summary>
    ///<returns>The relevant elements.</returns>
    public override PrometheusElements Check
    {
      get { return Relevant; }
    }

    /// <summary>
    /// Returns an empty instance of the object.
    /// </summary>
    /// <returns>An empty instance of the object.</returns>
    protected override PrometheusAction CreateNewInstance()
    {
      return new FsAifFragmentation( Toolbox, InstrumentValues );
    }

    public override bool FinishDeserialization()
    {
      base.FinishDeserialization();
      // Catches up on the update that was skipped during deserialization.
      CompoundMaster_ContentChanged();
      return true;
    }
    #endregion Functionality

    #region interface ITreeNode

    /// <summary>
    /// <c>true</c>, this node can always be collapsed.
    /// </summary>
    /// <returns><c>true</c>.</returns>
    public override bool CanCollapse()
    {
      return true;
    }

    /// <summary>
    /// <c>false</c>, because this is a leaf composition.
    /// </summary>
    /// <returns><c>false</c>.</returns>
    public override bool CanExpand()
    {
      return false;
    }

    /// <summary>
    /// The present implementation is a leaf composition that does not accept children.
    /// </summary>
    /// <param name="orphan">Ignored</param>
    /// <returns><c>false</c></returns>
    public override bool AcceptsInCompound( IAction orphan )
    {
      return false;
    }

    /// <summary>
    /// Checks whether the argument is accepted as compound master.
    /// </summary>
    /// <param name="parentCandidate">The compound master candidate.</param>
    /// <returns><c>true</c> means accepted, <c>false</c> means not accepted.</returns>
    public override bool CanLinkTo( IAction parentCandidate )
    {
      if ( null == parentCandidate )
      {
        return false;
      }
      // Exact type comparison, so FsAifFragmentation links only to FsAifFullscan itself and not to
      // subclasses; the predecessor pairs with FsAifFullscan1.
      if ( parentCandidate.GetType() == typeof( FsAifFullscan ) )
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// The present implementation is a leaf composition that does not accept children.
    /// </summary>
    /// <param name="orphan">ignored</param>
    /// <returns><c>false</c></returns>
    public override bool Accepts( INode orphan )
    {
      return false;
    }
    #endregion interface ITreeNode

    #region interface ICompoundSlave
    public override ICompoundMaster CompoundMaster
    {
      set
      {
        // unregister events
        if ( null != CompoundMaster )
        {
          // The handler is unsubscribed from the old master before switching, so a replaced master
          // no longer pushes its values into this node.
          CompoundMaster.ContentChanged -= CompoundMaster_ContentChanged;
        }

        base.CompoundMaster = value;

        // subsribe
        if ( null != CompoundMaster )
        {
          CompoundMaster.ContentChanged += CompoundMaster_ContentChanged;

          // Syncs with the new master right away instead of waiting for its next change.
          CompoundMaster_ContentChanged();
        }
      }
      get
      {
        return base.CompoundMaster;
      }
    }
    #endregion interface ICompoundSlave

    #region interface IBasis
    /// <summary>
    /// Reset all values to the design dependent default values.
    /// </summary>
    public override void New()
    {
      // Suppress all non-essential changed content events.
      using ( GetDelayedUpdate() )
      {
        base.New();

        if ( HasD20 )
        {
          Resolution = 60000;
        }
        else
        {
          Resolution = 35000;
        }
        AgcTarget = 3000000;
        MaxInjectTime = 100;
        MassRange.Set( 80, 1200 );
        // The isolation range starts equal to the mass range of 80 to 1200.
        IsolationRange.Set( MassRange );
        DefaultChargeState = 1;

        // Defaults set here are not counted as user edits.
        ResetModified();
      }
    }

    /// <summary>
    /// Public scan type name.
    /// </summary>
    public override string PublicName
    {
      get { return "Full MS / AIF AIF component"; }
    }
    #endregion interface IBasis
  }
  #endregion Model

  #region Model predecessor
  /// <summary>
  /// Older event type read from methods stored as "FsAifFragmentation.1". It differs by clearing
  /// FaimsCv from the relevant elements and by linking only to FsAifFullscan1.
  /// </summary>
  class FsAifFragmentation1 : FsAifFragmentation
  {
    #region fields
    #endregion fields

    #region life cycle
    internal FsAifFragmentation1( IToolbox toolbox, InstrumentValues instrumentValues )
      : base( toolbox, instrumentValues )
    {
      // Applied after the base constructor has set Relevant. FaimsCv is cleared here whether or
      // not the base set it.
      Relevant &= ~PrometheusElements.FaimsCv;
    }
    #endregion life cycle

    #region life cycle IXmlNode and ISerializable
    /// <summary>
    /// The key of this event type in the instrument method.
    /// </summary>
    protected override string XmlName
    {
      get { return "FsAifFragmentation.1"; }
    }
    #endregion life cycle IXmlNode and ISerializable

    /// <summary>
    /// Checks whether the argument is accepted as compound master.
    /// </summary>
    /// <param name="parentCandidate">The compound master candidate.</param>
    /// <returns>true means accepted, false means not accepted.</returns>
    public override bool CanLinkTo( IAction parentCandidate )
    {
      if ( null == parentCandidate )
      {
        return false;
      }
      if ( parentCandidate.GetType() == typeof( FsAifFullscan1 ) )
      {
        return true;
      }
      return false;
    }
  }
  #endregion Model predecessor
}
