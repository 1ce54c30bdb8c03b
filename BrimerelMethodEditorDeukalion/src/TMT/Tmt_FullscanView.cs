/*
 * Presents a full-scan action as a property-grid object whose settings read and write straight
 * through to the parent Tmt_Fullscan. The parent's InstrumentValues, cached at construction,
 * supply the limits. ShowIf predicates hide rarely changed settings unless the user role is
 * Advanced or the value differs from its usual value. The first scan range lives on the parent,
 * and ranges 2 to 8 live in the parent's compound children, one child per extra range. Inform
 * writes these settings, followed by the first MS/MS child's settings, to a reporter in group
 * order, and pairs each current value with its backup so changes can be listed.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;

namespace Brimerel.MethodEditor.Deukalion.TMT {
  /// <summary>
  /// The category names are joined with ';' into one ordering string; TM and GEN hold the same
  /// text, so "General" appears twice in it.
  /// </summary>
  [CategorySortAttribute ( Tmt_FullscanView.TM + ";"
                         + Tmt_FullscanView.GEN + ";"
                         + Tmt_FullscanView.FS + ";"
                         + Tmt_FullscanView.MSMS + ";"
                         + Tmt_FullscanView.DD )]
  class Tmt_FullscanView : PrometheusActionView {
    /// <summary>
    /// TM and GEN share the text "General", so properties tagged with either end up under the same
    /// category name.
    /// </summary>
    internal const string TM = "General";
    internal const string GEN = "General";
    internal const string FS = "Full MS";
    internal const string DD = "dd Settings";
    /// <summary>
    /// No property in this class is tagged with DD or MSMS; they name groups only in the sort order
    /// above and in the report built by Inform.
    /// </summary>
    internal const string MSMS = "dd-MS² / dd-SIM";
    #region Private Members
    /// <summary>
    /// Backing store for every property; its CompoundChildren and CompoundChildrenBackup also hold
    /// scan ranges 2 to 8 and their saved state.
    /// </summary>
    private Tmt_Fullscan m_parent;

    /// <summary>
    /// One presenter shared by all nine mass range properties, whether the range belongs to the
    /// parent or to a child.
    /// </summary>
    private IUiRange m_massFactory;
    private IUiRange m_timeFactory;
    /// <summary>
    /// Read from the parent once, in the constructor, and used from then on by the callbacks and
    /// the ShowIf predicates.
    /// </summary>
    private InstrumentValues m_instrumentValues;

    #region Converters
    // Caching converters speeds up our UI dramatically
    private Editors.ChargeSetConverter m_chargeStateConverter = new Editors.ChargeSetConverter ();
    #endregion

    #endregion Private Members

    internal Tmt_FullscanView ( Tmt_Fullscan parent ) {
      m_parent = parent;
      // Must be set before the presenters are built, because the mass presenter receives
      // MassRangeFractionsRange and MassRangeRatioMaximum read directly from this object.
      m_instrumentValues = m_parent.InstrumentValues;

      // The first four limits are passed as proxies around the callback methods below rather than
      // as numbers; the last three are values read at this point.
      m_massFactory = new MassRangePresenterWithLowerCutOff (
        new ValueProxy ( MassRangeMinimum ),
        new ValueProxy ( MassRangeMaximum ),
        new ValueProxy ( IsolationRangeMinimumCutOff ),
        new ValueProxy ( MinimumRangeWidth ),
        m_instrumentValues.MassRangeFractionsRange,
        m_instrumentValues.MassRangeRatioMaximum,
        true );

      // Runtime bounds run from 0 to the instrument's method time maximum, with the shortest scan
      // event duration as the minimum span and "min" as the unit label.
      m_timeFactory = m_parent.Toolbox.CreateTimeRangePresenter (
        0,
        m_instrumentValues.MethodTimeMaximum,
        2,
        m_instrumentValues.ScanEventTimeMinimumDuration,
        false, "min" );
    }

    #region Setting Callbacks

    [Browsable ( false )]
    private Decimal MassRangeMinimum () {
      return m_instrumentValues.MassRangeMinimum;
    }
    [Browsable ( false )]
    private Decimal MassRangeMaximum () {
      return m_instrumentValues.MassRangeMaximum;
    }
    [Browsable ( false )]
    private Decimal IsolationRangeMinimumCutOff () {
      return m_instrumentValues.IsolationRangeMinimumCutOff;
    }
    [Browsable ( false )]
    private Decimal MinimumRangeWidth () {
      // The minimum width is the switching span plus the epsilon range; for example, a span of 1.0
      // and an epsilon of 0.1 give 1.1.
      return m_instrumentValues.IsolationRangeSwitchingSpan + m_instrumentValues.MassRangeEpsilonRange;
    }

    /// <summary>
    /// One-based lookup: Component(1) is CompoundChildren[0], which holds scan range 2. A child
    /// that is not a Tmt_FullscanComponent makes the cast throw InvalidCastException.
    /// </summary>
    private Tmt_FullscanComponent Component ( Int32 index ) { return (Tmt_FullscanComponent)m_parent.CompoundChildren [ index - 1 ]; }
    #endregion Setting Callbacks

    #region Properties

    #region Runtime

    [Category ( TM )]
    [DisplayName ( "Runtime" )]
    [DescriptionName ( "Runtime" )]
    [Lend ( typeof ( Tmt_FullscanView ), ParentCollect = true )]
    public IUiRange TimeRange {
      // Each read wraps the parent's Runtime in a new presenter; a write copies the edited range
      // into the existing Runtime object through Set instead of replacing it.
      get { return m_timeFactory.CreateFrom ( m_parent.Runtime ); }
      set { m_parent.Runtime.Set ( value ); }
    }

    #endregion Runtime

    #region General

    [Category ( GEN )]
    [DisplayName ( "Polarity" )]
    [DescriptionName ( "Polarity" )]
    [Lend ( typeof ( Tmt_FullscanView ), ParentCollect = true )]
    public InstrumentPolarity Polarity {
      get { return m_parent.Polarity; }
      set { m_parent.Polarity = value; }
    }

    [Browsable ( false )]
    internal Boolean ShowSourceEnergy {
      // Because the getter below turns null into 0, a null energy counts as zero here and stays
      // hidden for a user who is not Advanced.
      get { return SourceEnergy > 0 || m_parent.UserRole == UserRole.Advanced; }
    }

    [Category ( GEN )]
    [DisplayName ( "In-source CID" )]
    [DescriptionName ( "In-source CID" )]
    [NumericCheck ( "0", "100", 1, Units = "eV" )]
    [ShowIf ( "ShowSourceEnergy" )]
    [Lend ( typeof ( Tmt_FullscanView ), ParentCollect = true )]
    public Decimal? SourceEnergy {
      // Null is shown as 0, but the setter passes the value through unchanged, so assigning null
      // stores null on the parent.
      get { return m_parent.SourceEnergy != null ? m_parent.SourceEnergy : 0; }
      set { m_parent.SourceEnergy = value; }
    }

    #endregion

    #region Full MS

    #region Microscans

    [Browsable ( false )]
    internal Boolean ShowMicroscans { get { return Microscans > 1 || m_parent.UserRole == UserRole.Advanced; } }

    [Category ( FS )]
    [DisplayName ( "Microscans" )]
    [DescriptionName ( "Microscans" )]
    [NumericCheck ( "1", "10", 0 )]
    [ShowIf ( "ShowMicroscans" )]
    [Lend ( typeof ( Tmt_FullscanView ), ParentCollect = true )]
    public Int32 Microscans {
      get { return m_parent.Microscans; }
      set { m_parent.Microscans = value; }
    }

    #endregion Microscans

    /// <summary>
    /// The 7,500 entry is offered only when HasLetterbox holds; the other six resolutions are
    /// always listed.
    /// </summary>
    [Category ( FS )]
    [DisplayName ( "Resolution" )]
    [DescriptionName ( "Resolution" )]
    [NumericSelection ( 7500, "{0:N0}", If = "HasLetterbox" )]
    [NumericSelection ( 15000, "{0:N0}" )]
    [NumericSelection ( 30000, "{0:N0}" )]
    [NumericSelection ( 45000, "{0:N0}" )]
    [NumericSelection ( 60000, "{0:N0}" )]
    [NumericSelection ( 120000, "{0:N0}" )]
    [NumericSelection ( 240000, "{0:N0}" )]
    [Lend ( typeof ( Tmt_FullscanView ), ParentCollect = true )]
    public Decimal ResolutionD20 {
      get { return m_parent.Resolution; }
      // The decimal-to-Int32 cast truncates toward zero, so a value of 15000.7 would be stored as
      // 15000.
      set { m_parent.Resolution = (Int32)value; }
    }

    [Category ( FS )]
    [DisplayName ( "AGC target" )]
    [DescriptionName ( "AGC target" )]
    [NumericSelection ( 20000, "{0:0e0}" )]
    [NumericSelection ( 50000, "{0:0e0}" )]
    [NumericSelection ( 100000, "{0:0e0}" )]
    [NumericSelection ( 200000, "{0:0e0}" )]
    [NumericSelection ( 500000, "{0:0e0}" )]
    [NumericSelection ( 1000000, "{0:0e0}" )]
    [NumericSelection ( 3000000, "{0:0e0}" )]
    [NumericSelection ( 5000000, "{0:0e0}" )]
    public Int32 AgcTarget {
      get { return m_parent.AgcTarget; }
      set { m_parent.AgcTarget = value; }
    }

    [Browsable ( false )]
    internal Decimal MaxInjectTimeMaximum { get { return m_instrumentValues.MaxInjectTimeMaximum; } }

    [Category ( FS )]
    [DisplayName ( "Maximum IT" )]
    [DescriptionName ( "Maximum IT" )]
    [NumericCheck ( "1", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000" )]
    [Lend ( typeof ( Tmt_FullscanView ), ParentCollect = true )]
    public Decimal MaxInjectTime {
      get { return m_parent.MaxInjectTime; }
      set { m_parent.MaxInjectTime = value; }
    }

    [Browsable ( false )]
    internal Boolean ShowRangeCount {
      // Hidden while only one range exists, unless the user is Advanced.
      get { return RangeCount > 1 || m_parent.UserRole == UserRole.Advanced; }
    }

    [Category ( FS )]
    [DisplayName ( "Number of scan ranges" )]
    [DescriptionName ( "Number of scan ranges" )]
    [NumericCheck ( "1", "8", 0 )]
    [ShowIf ( "ShowRangeCount" )]
    [RefreshProperties ( RefreshProperties.All )]
    public Int32 RangeCount {
      // The parent carries the first range itself, so the count is the children plus one. Setting
      // 3 asks the parent for 2 children, and RefreshProperties.All makes the grid re-check the
      // ShowIf gates of the range properties.
      get { return m_parent.CompoundChildren.Count + 1; }
      set { m_parent.SetCompoundChildren ( value - 1 ); }
    }

    [Category ( FS )]
    [DisplayName ( "Scan range" )]
    [DescriptionName ( "Scan range" )]
    [ShowIf ( "RangeCount", ShowIfComparison.Equal, "1" )]
    [RefreshProperties ( RefreshProperties.Repaint )]
    public IUiRange MassRange {
      // MassRange and MassRange1 edit the same parent range. Only one of them is visible at a
      // time, so the label changes from "Scan range" to "Scan range 1" once a second range exists.
      get { return m_massFactory.CreateFrom ( m_parent.MassRange ); }
      set { m_parent.MassRange.Set ( value ); }
    }

    [Category ( FS )]
    [DisplayName ( "Scan range 1" )]
    [DescriptionName ( "Scan range 1" )]
    [ShowIf ( "RangeCount", ( ShowIfComparison.Greater ), "1" )]
    [RefreshProperties ( RefreshProperties.Repaint )]
    public IUiRange MassRange1 {
      get { return m_massFactory.CreateFrom ( m_parent.MassRange ); }
      set { m_parent.MassRange.Set ( value ); }
    }

    [Category ( FS )]
    [DisplayName ( "Scan range 2" )]
    [DescriptionName ( "Scan range 2" )]
    [ShowIf ( "RangeCount", ( ShowIfComparison.GreaterOrEqual ), "2" )]
    public IUiRange MassRange2 {
      // Scan range N reads child N-1; the ShowIf gate on RangeCount keeps the property hidden
      // until that child exists. The same holds for ranges 3 to 8.
      get { return m_massFactory.CreateFrom ( Component ( 1 ).MassRange ); }
      set { Component ( 1 ).MassRange.Set ( value ); }
    }

    [Category ( FS )]
    [DisplayName ( "Scan range 3" )]
    [DescriptionName ( "Scan range 3" )]
    [ShowIf ( "RangeCount", ( ShowIfComparison.GreaterOrEqual ), "3" )]
    public IUiRange MassRange3 {
      get { return m_massFactory.CreateFrom ( Component ( 2 ).MassRange ); }
      set { Component ( 2 ).MassRange.Set ( value ); }
    }

    [Category ( FS )]
    [DisplayName ( "Scan range 4" )]
    [DescriptionName ( "Scan range 4" )]
    [ShowIf ( "RangeCount", ( ShowIfComparison.GreaterOrEqual ), "4" )]
    public IUiRange MassRange4 {
      get { return m_massFactory.CreateFrom ( Component ( 3 ).MassRange ); }
      set { Component ( 3 ).MassRange.Set ( value ); }
    }

    [Category ( FS )]
    [DisplayName ( "Scan range 5" )]
    [DescriptionName ( "Scan range 5" )]
    [ShowIf ( "RangeCount", ( ShowIfComparison.GreaterOrEqual ), "5" )]
    public IUiRange MassRange5 {
      get { return m_massFactory.CreateFrom ( Component ( 4 ).MassRange ); }
      set { Component ( 4 ).MassRange.Set ( value ); }
    }

    [Category ( FS )]
    [DisplayName ( "Scan range 6" )]
    [DescriptionName ( "Scan range 6" )]
    [ShowIf ( "RangeCount", ( ShowIfComparison.GreaterOrEqual ), "6" )]
    public IUiRange MassRange6 {
      get { return m_massFactory.CreateFrom ( Component ( 5 ).MassRange ); }
      set { Component ( 5 ).MassRange.Set ( value ); }
    }

    [Category ( FS )]
    [DisplayName ( "Scan range 7" )]
    [DescriptionName ( "Scan range 7" )]
    [ShowIf ( "RangeCount", ( ShowIfComparison.GreaterOrEqual ), "7" )]
    public IUiRange MassRange7 {
      get { return m_massFactory.CreateFrom ( Component ( 6 ).MassRange ); }
      set { Component ( 6 ).MassRange.Set ( value ); }
    }

    [Category ( FS )]
    [DisplayName ( "Scan range 8" )]
    [DescriptionName ( "Scan range 8" )]
    [ShowIf ( "RangeCount", ( ShowIfComparison.GreaterOrEqual ), "8" )]
    public IUiRange MassRange8 {
      get { return m_massFactory.CreateFrom ( Component ( 7 ).MassRange ); }
      set { Component ( 7 ).MassRange.Set ( value ); }
    }

    [Browsable ( false )]
    internal Boolean ShowSpectrumDataType {
      // Shown for Advanced users, or for anyone once the type differs from the instrument's
      // default.
      get { return m_parent.UserRole == UserRole.Advanced || SpectrumDataType != m_instrumentValues.SpectrumDataTypeDefault; }
    }
    [Category ( FS )]
    [DisplayName ( "Spectrum data type" )]
    [DescriptionName ( "Spectrum data type" )]
    [ShowIf ( "ShowSpectrumDataType" )]
    public SpectrumDataType SpectrumDataType {
      get { return m_parent.SpectrumDataType; }
      set { m_parent.SpectrumDataType = value; }
    }

    #endregion Full MS

    #endregion Properties

    /// <summary>
    /// Reports the change to scan range index+2 by comparing the child at that index with the
    /// backup child at the same index. ElementAtOrDefault returns null past the end of either list,
    /// so ranges added or removed since the backup are still detected.
    /// </summary>
    private void CompoundChildrenModifications ( Generic.Reporter.Reporter reporter, Int32 index ) {
      DeukalionAction current = m_parent.CompoundChildren.ElementAtOrDefault ( index ) as DeukalionAction;
      DeukalionAction backup = m_parent.CompoundChildrenBackup.ElementAtOrDefault ( index ) as DeukalionAction;
      if ( current == null && backup == null ) return;

      // Builds the property name of the range, such as "MassRange2" for index 0, so that the
      // reporter can look up that property's display name.
      String name = String.Format ( NumberFormatInfo.InvariantInfo, "MassRange{0}", index + 2 );
      if ( current != null && backup != null ) {
        // When both the current and the backup child exist, the current range is compared with the
        // backup child's saved range.
        reporter.AddValue ( this, name, current.MassRange, backup.MassRangeBackup );
      }
      else if ( reporter.IsCfr21Reporter ) {
        // The path is the parent's path, then the Full MS group, then the display name, for
        // example "<parent path>.Full MS.Scan range 2".
        String path = m_parent.Get ( DescriptionType.Path ) + "." + FS + "." + reporter.GetDisplayName ( this, name );
        var cfrList = ( (Cfr21Reporter)reporter ).CfrList;
        if ( current == null ) {
          cfrList.Add ( new Cfr21Entry ( Cfr21Entry.CauseDeleted, path ) );
        }
        else if ( backup == null ) {
          String unitsSuffix;
          // The added range is rendered as invariant text; the units suffix that is returned is
          // not used.
          var value = m_parent.SummaryHelperInvariant.GetCfr21Text ( current.MassRange, MassRange, GetType (), name, out unitsSuffix );
          cfrList.Add ( new Cfr21Entry ( Cfr21Entry.CauseAdded, path, value ) );
        }
      }
      else if ( current != null ) {
        // For a reporter without CFR 21 support and a range that has no backup, the current range
        // is compared with its own MassRangeBackup; a range that exists only in the backup is not
        // reported at all.
        reporter.AddValue ( this, name, current.MassRange, current.MassRangeBackup );
      }
    }

    public override void Inform ( Generic.Reporter.Reporter reporter ) {
      // Only the first child is examined. If it is not a Tmt_MsMs with a Tmt_MsMsView, msmsView
      // stays null and every MS/MS entry below is skipped.
      var msms = m_parent.Children.FirstOrDefault () as Tmt_MsMs;
      Tmt_MsMsView msmsView = null;
      if ( msms != null ) {
        msmsView = msms.PropertyContent as Tmt_MsMsView;
      }

      // TimeRange is added between StackNewGroups(TM) and PopStackNewGroups(TM); Polarity and
      // SourceEnergy follow after that pop.
      reporter.StackNewGroups ( TM ); {
        reporter.AddValue ( "TimeRange", PrometheusElements.Runtime );
      }
      reporter.PopStackNewGroups ( TM );
      reporter.AddValue ( "Polarity", PrometheusElements.Polarity );
      reporter.AddValue ( "SourceEnergy", PrometheusElements.SourceEnergy );
      // Inform MS/MS Items
      if ( msmsView != null ) {
        // These MS/MS settings are reported among the general entries, before the FS group call,
        // with default charge bounded from 1 to the view's maximum.
        reporter.AddValue ( msms, "DefaultChargeState", PrometheusElements.DefaultChargeState, 1M, msmsView.DefaultChargeStateMaximum );
        reporter.AddValue ( msms, "Inclusion", PrometheusElements.Inclusion );
        reporter.AddValue ( msms, "Exclusion", PrometheusElements.Exclusion );
        reporter.AddValue ( msms, "Tags", PrometheusElements.Tags );
      }

      reporter.PopStackNewGroups ( FS );
      reporter.AddValue ( "Microscans", PrometheusElements.Microscans );
      reporter.AddValue ( "ResolutionD20", PrometheusElements.Resolution );

      reporter.AddValue ( "AgcTarget", PrometheusElements.AgcTarget );
      reporter.AddValue ( "MaxInjectTime", PrometheusElements.MaxInjectTime );

      // Counts include the parent's own range; for example, two children now and none in the
      // backup are reported as 3 against 1.
      reporter.AddValue ( this, "RangeCount", m_parent.CompoundChildren.Count + 1, m_parent.CompoundChildrenBackup.Count + 1 );
      // The name matches whichever of the two first-range properties is currently visible.
      reporter.AddValue ( ( RangeCount > 1 ) ? "MassRange1" : "MassRange", PrometheusElements.MassRange );
      // Seven iterations cover the children behind MassRange2 to MassRange8, which is the
      // eight-range limit minus the parent's own range.
      for ( Int32 index = 0; index < 7; index++ ) {
        CompoundChildrenModifications ( reporter, index );
      }

      reporter.AddValue ( "SpectrumDataType", PrometheusElements.SpectrumDataType );
      // Inform MS/MS Items
      if ( msmsView != null ) {
        reporter.PopStackNewGroups ( MSMS ); {
          reporter.AddValue ( msms, "MicroscansMsMs", PrometheusElements.Microscans );
          // The resolution entry uses the D20 property name when HasD20 holds.
          reporter.AddValue ( msms, HasD20 ? "ResolutionD20MsMs" : "ResolutionMsMs", PrometheusElements.Resolution );

          reporter.AddValue ( msms, "AgcTargetMsMs", PrometheusElements.AgcTarget );
          reporter.AddValue ( msms, "MaxInjectTimeMsMs", PrometheusElements.MaxInjectTime );

          reporter.AddValue ( msms, "Loop_CountMsMs", PrometheusElements.LoopCount );
          reporter.AddValue ( msms, "MsxCountMsMs", PrometheusElements.MsxCount, 1M, msmsView.MsxCountMaximum );

          // Without CFR 21 support, TopN count is reported with null values for both the current
          // and the backup entry; intensity threshold below is handled the same way.
          if ( !reporter.SupportsCfr21 ) {
            // TopN Count
            reporter.AddValue ( msmsView, "TopN_CountMsMs", (decimal?)null, null );
          }
          // The isolation window is the End of the isolation range and of its backup, bounded by
          // the view's minimum and maximum.
          reporter.AddValue ( msmsView, "IsolationWindowMsMs", msms.IsolationRange.End, msms.IsolationRangeBackup.End,
                              msmsView.IsolationWindowMinimum, msmsView.IsolationWindowMaximum );
          reporter.AddValue ( msms, "IsolationOffsetMsMs", PrometheusElements.IsolationOffset, msmsView.IsolationOffsetMinimum, msmsView.IsolationOffsetMaximum );
          // Both branches add the same three entries; CFR 21 reports list HCD energy first, and
          // other reports list it last.
          if ( reporter.SupportsCfr21 ) {
            reporter.AddValue ( msms, HasLabileCompoundSupport ? "HcdEnergyMsMsLow" : "HcdEnergyMsMs", PrometheusElements.HcdEnergy );
            reporter.AddValue ( msms, "MassRangeMsMs", PrometheusElements.MassRange );
            reporter.AddValue ( msms, "DdFirstMassMsMs", PrometheusElements.DdFirstMass );
          }
          else {
            reporter.AddValue ( msms, "MassRangeMsMs", PrometheusElements.MassRange );
            reporter.AddValue ( msms, "DdFirstMassMsMs", PrometheusElements.DdFirstMass );
            reporter.AddValue ( msms, HasLabileCompoundSupport ? "HcdEnergyMsMsLow" : "HcdEnergyMsMs", PrometheusElements.HcdEnergy );
          }
          reporter.AddValue ( msms, "SpectrumDataTypeMsMs", PrometheusElements.SpectrumDataType );
        }

        reporter.PopStackNewGroups ( DD ); {
          reporter.AddValue ( msmsView, "MinimumAgcTarget", msms.MinimumAgcTarget, msms.MinimumAgcTargetBackup );
          if ( !reporter.SupportsCfr21 ) {
            // Intensity Threshold
            reporter.AddValue ( msmsView, "IntensityThreshold", (decimal?)null, null );
          }
          reporter.AddValue ( msms, "LcHoldoff", PrometheusElements.LcHoldoff );
          // The mask is converted three times: the current and backup values as invariant strings
          // for comparison, and the view's mask in the reporter's culture for display, all through
          // the one cached converter.
          var currentMask = m_chargeStateConverter.ConvertToString ( null, CultureInfo.InvariantCulture, msms.ChargeExclusionMask );
          var backupMask = m_chargeStateConverter.ConvertToString ( null, CultureInfo.InvariantCulture, msms.ChargeExclusionMaskBackup );
          var currentMaskDisplay = m_chargeStateConverter.ConvertToString ( null, reporter.Culture, msmsView.ChargeExclusionMask );
          reporter.AddValue ( msmsView, "ChargeExclusionMask", currentMaskDisplay, null, currentMask, backupMask );
          reporter.AddValue ( msms, "MultipleChargeStates", PrometheusElements.MultipleChargeStates );
          reporter.AddValue ( msms, "RequirePeptideIsodistance", PrometheusElements.RequirePeptideIsodistance );
          reporter.AddValue ( msms, "ExcludeIsotopes", PrometheusElements.ExcludeIsotopes );
          reporter.AddValue ( msms, "DynamicExclusion", PrometheusElements.DynamicExclusion, 0M, msmsView.DynamicExclusionMaximum );
          reporter.AddValue ( msms, "PickOtherIfIdle", PrometheusElements.PickOtherIfIdle );
        }
      }
    }

    [Browsable ( false )]
    public override PrometheusAction Node { get { return m_parent; } }
  }
}
