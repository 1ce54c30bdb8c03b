using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Design;

using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Editors;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.PropertyGrids;

namespace Brimerel.MethodEditor.Exactive.TopN
{
  #region View
  /// <summary>
  /// Property-grid view over a TopN_MsMs node. Every browsable property reads from and writes to
  /// the parent node, so the view holds no setting values of its own.
  /// </summary>
  class TopN_MsMsView : PrometheusActionView
  {
    #region fields
    // backlink
    TopN_MsMs m_parent;

    /// <summary>
    /// Builds the grid editor for the runtime range. Values run from zero to the instrument's
    /// method time maximum, shown in minutes.
    /// </summary>
    IUiRange m_timeFactory;
    /// <summary>
    /// Builds the grid editor for the apex trigger time, in seconds with ms, min and h as
    /// alternative units.
    /// </summary>
    IUiRange m_lcHoldoffTimeFactory;
    InstrumentValues m_instrumentValues;

    #endregion fields

    #region life cycle
    internal TopN_MsMsView( TopN_MsMs parent )
    {
      m_parent = parent;
      m_instrumentValues = m_parent.InstrumentValues;

      // The fourth argument is the instrument's minimum scan event duration. It is passed together
      // with the method time limit, so both bounds of the runtime editor come from the instrument.
      m_timeFactory = m_parent.Toolbox.CreateTimeRangePresenter( Decimal.Zero, m_instrumentValues.MethodTimeMaximum, 2, m_instrumentValues.ScanEventTimeMinimumDuration,
        false, "min", null, null );

      // Units are given relative to seconds. For example, "2 min" is read as 2 × 60 = 120 s, and
      // "500 ms" as 500 × 0.001 = 0.5 s.
      IList<Link.Toolbox.Serialization.IUnit> unitList = m_parent.Toolbox.CreateUnitList( "s;ms=0.001;min=60;h=3600" );
      // The dash stands for zero. The same list is passed as both replacement lists, so the dash
      // maps to zero on both sides of the range.
      List<IValueReplacement> zeroCandidates = new List<IValueReplacement>( new IValueReplacement[] { new ValueReplacement( "―", Decimal.Zero ) } );
      m_lcHoldoffTimeFactory = m_parent.Toolbox.CreateRangePresenter( m_instrumentValues.LcHoldoffRangeMinimum, m_instrumentValues.LcHoldoffRangeMaximum,
        m_instrumentValues.LcHoldoffRangeFractionsRange, Decimal.Zero, false, unitList, zeroCandidates, zeroCandidates, null, null );
      // A dash typed or shown in the apex trigger field is read as the range zero to zero. The
      // comparison ignores case under the current culture.
      m_lcHoldoffTimeFactory.GetRangeNames().Add( new RangeReplacement( "―", StringComparison.CurrentCultureIgnoreCase, Decimal.Zero, Decimal.Zero, false ) );
      // An empty entry is also read as the range zero to zero, so clearing the field switches the
      // apex trigger off.
      m_lcHoldoffTimeFactory.GetRangeNames().Add( new RangeReplacement( "", StringComparison.CurrentCultureIgnoreCase, Decimal.Zero, Decimal.Zero, false ) );
    }
    #endregion life cycle

    #region functions
    /// <summary>
    /// Clamps the fixed first mass into the range allowed by the parent full scan. The Off value is
    /// kept as it is and is never clamped. Nothing happens when the parent is not a TopN_Fullscan.
    /// </summary>
    internal void Recheck()
    {
      TopN_Fullscan parent = m_parent.Parent as TopN_Fullscan;
      if ( null != parent )
      {
        // The upper bound is the smaller of the parent's mass range end and the instrument
        // maximum. For example, a parent end of 1200 with an instrument maximum of 2000 gives
        // 1200.
        decimal end = Math.Min( parent.MassRange.End, m_instrumentValues.DdFirstMassMaximum );
        // The value is first raised to the instrument minimum and then capped at the end. If the
        // end is below the minimum, the result is the end.
        m_parent.DdFirstMass = ( m_parent.DdFirstMass == m_instrumentValues.DdFirstMassOff ) ? m_instrumentValues.DdFirstMassOff :
          Math.Min( end, Math.Max( m_instrumentValues.DdFirstMassMinimum, m_parent.DdFirstMass ) );
      }
    }
    #endregion functions

    #region public properties
    /// <summary>
    /// Data.
    /// The run time of a method, in this format: <em>hours:minutes:seconds</em>.
    /// This default value is dependent on the instrument.
    /// </summary>
    [System.ComponentModel.Category( "General" ),
    System.ComponentModel.DisplayName( "Runtime" ),
    DescriptionName( "Runtime" ),
    Lend( typeof( TopN_FullscanView ), ParentCollect = true )]
    public IUiRange TimeRange
    {
      // A new range presenter is created from the model value on every read, so edits take effect
      // only through the setter.
      get { return m_timeFactory.CreateFrom( m_parent.Runtime ); }
      set { m_parent.Runtime.Set( value ); }
    }

    /// <summary>
    /// The ion mode, depending on the ion source which was chosen.
    /// </summary>
    [System.ComponentModel.Category( "General" ),
    System.ComponentModel.DisplayName( "Polarity" ),
    DescriptionName( "Polarity" ),
    Lend( typeof( TopN_FullscanView ), ParentCollect = true )]
    public InstrumentPolarity Polarity
    {
      get { return m_parent.Polarity; }
      set { m_parent.Polarity = value; }
    }

    [System.ComponentModel.Browsable( false )]
    internal bool ShowSourceEnergy
    {
      // In-source CID stays visible for advanced users, and for anyone once a nonzero value is
      // set. This keeps a value that has been set from being hidden.
      get { return ( SourceEnergy > Decimal.Zero ) || ( UserRole.Advanced == m_parent.UserRole ); }
    }

    /// <summary>
    /// The in-source CID.
    /// The setting, if it is unequal to zero, enables an energy ramp from zero to the given value
    /// over the first 30% of the maximum injection time.
    /// </summary>
    [System.ComponentModel.Category( "General" ),
    System.ComponentModel.DisplayName( "In-source CID" ),
    DescriptionName( "In-source CID" ),
    NumericCheck( "0", "100", 1, Units = "eV" ), ShowIf( "ShowSourceEnergy" ),
    Lend( typeof( TopN_FullscanView ), ParentCollect = true )]
    public decimal? SourceEnergy
    {
      // A null model value is shown as zero.
      get { return m_parent.SourceEnergy ?? Decimal.Zero; }
      set { m_parent.SourceEnergy = value; }
    }

    /// <summary>
    /// Indicating whether to include the precursor mass from an inclusion list in the dd Analysis.
    /// </summary>
    [System.ComponentModel.Category( "General" ),
    System.ComponentModel.DisplayName( "Inclusion" ),
    DescriptionName( "Inclusion" ),
    Lend( typeof( TopN_FullscanView ), ParentCollect = true ),
    NumericSelection( "0", "―" ), NumericSelection( "1", "on" ), System.ComponentModel.RefreshProperties( System.ComponentModel.RefreshProperties.All )]
    public int Inclusion
    {
      get { return m_parent.Inclusion; }
      set { m_parent.Inclusion = value; }
    }

    /// <summary>
    /// Indicating whether to apply the dynamic exclusion filter both to exclusion list and default ions.
    /// </summary>
    [System.ComponentModel.Category( "General" ),
    System.ComponentModel.DisplayName( "Exclusion" ),
    DescriptionName( "Exclusion" ),
    Lend( typeof( TopN_FullscanView ), ParentCollect = true ),
    NumericSelection( "0", "―" ), NumericSelection( "1", "on" )]
    public int Exclusion
    {
      get { return m_parent.Exclusion; }
      set { m_parent.Exclusion = value; }
    }

    #region dd-AIF
    [System.ComponentModel.Browsable( false )]
    internal bool ShowMicroscansMsMs
    {
      // Microscans is visible for advanced users, or whenever the count is above the default of 1.
      get { return ( 1 < MicroscansMsMs ) || ( UserRole.Advanced == m_parent.UserRole ); }
    }

    /// <summary>
    /// The number of s-scans (single scans) of a MS/MS event in a dd Analysis.
    /// </summary>
    [System.ComponentModel.Category( "dd-AIF" ),
    System.ComponentModel.DisplayName( "Microscans" ),
    DescriptionName( "Microscans" ),
    NumericCheck( "1", "10", 0 ), Lend( typeof( TopN_FullscanView ), ParentCollect = true ),
    ShowIf( "ShowMicroscansMsMs" )]
    public int MicroscansMsMs
    {
      get { return m_parent.Microscans; }
      set { m_parent.Microscans = value; }
    }

    /// <summary>
    /// The resolution used for processing MS/MS spectra in dd Analyses.
    /// </summary>
    [System.ComponentModel.Category( "dd-AIF" ),
    System.ComponentModel.DisplayName( "Resolution" ),
    DescriptionName( "Resolution" ),
    NumericSelection( 17500, "{0:N0}" ), NumericSelection( 35000, "{0:N0}" ), NumericSelection( 70000, "{0:N0}" ),
    NumericSelection( 140000, "{0:N0}" ), NumericSelection( 280000, "{0:N0}", If = "HasEnhancedResolution" ),
    Lend( typeof( TopN_FullscanView ), ParentCollect = true ),
    ShowIf( "HasD20", ShowIfComparison.NotEqual, "1" )]
    public decimal ResolutionMsMs
    {
      // ResolutionMsMs and ResolutionD20MsMs both map to the same model field. ShowIf on HasD20
      // makes sure only one of them is shown, each with its own set of choices.
      get { return m_parent.Resolution; }
      // The grid works in decimal while the model stores an int. The cast truncates, which is
      // harmless because only the listed whole-number choices are offered.
      set { m_parent.Resolution = (int)value; }
    }

    /// <summary>
    /// The resolution used for processing MS/MS spectra in dd Analyses.
    /// </summary>
    [System.ComponentModel.Category( "dd-AIF" ),
    System.ComponentModel.DisplayName( "Resolution" ),
    DescriptionName( "Resolution" ),
    NumericSelection( 15000, "{0:N0}" ), NumericSelection( 30000, "{0:N0}" ), NumericSelection( 60000, "{0:N0}" ),
    NumericSelection( 120000, "{0:N0}" ), NumericSelection( 240000, "{0:N0}" ), 
    Lend( typeof( TopN_FullscanView ), ParentCollect = true ),
    ShowIf( "HasD20", ShowIfComparison.Equal, "1" )]
    public decimal ResolutionD20MsMs
    {
      // Shares the model's Resolution field with ResolutionMsMs and offers the choice set used
      // when HasD20 equals 1.
      get { return m_parent.Resolution; }
      set { m_parent.Resolution = (int)value; }
    }

    /// <summary>
    /// The automatic gain control setting for dd Analyses.
    /// This setting determines the desired number of ions in the ion trap.
    /// Options: 500000, 1000000, 3000000, and 5000000.
    /// </summary>
    [System.ComponentModel.Category( "dd-AIF" ),
    System.ComponentModel.DisplayName( "AGC target" ),
    DescriptionName( "AGC target" ),
    NumericSelection( 500000, "{0:0e0}" ), NumericSelection( 1000000, "{0:0e0}" ), NumericSelection( 3000000, "{0:0e0}" ), NumericSelection( 5000000, "{0:0e0}" ),
    Lend( typeof( TopN_FullscanView ), ParentCollect = true ), System.ComponentModel.RefreshProperties( System.ComponentModel.RefreshProperties.Repaint )]
    public int AgcTargetMsMs
    {
      get { return m_parent.AgcTarget; }
      set { m_parent.AgcTarget = value; }
    }

    [System.ComponentModel.Browsable( false )]
    internal decimal MaxInjectTimeMaximum
    {
      // Named as the upper bound in the NumericCheck on MaxInjectTimeMsMs, so this name must stay
      // in step with that attribute.
      get { return m_instrumentValues.MaxInjectTimeMaximum; }
    }

    /// <summary>
    /// The greatest time that is spent to fill the ion trap for an MS/MS analysis in dd Analyses.
    /// </summary>
    [System.ComponentModel.Category( "dd-AIF" ),
    System.ComponentModel.DisplayName( "Maximum IT" ),
    DescriptionName( "Maximum IT" ),
    NumericCheck( "1", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000" ),
    Lend( typeof( TopN_FullscanView ), ParentCollect = true ), System.ComponentModel.RefreshProperties( System.ComponentModel.RefreshProperties.Repaint )]
    public decimal MaxInjectTimeMsMs
    {
      get { return m_parent.MaxInjectTime; }
      set { m_parent.MaxInjectTime = value; }
    }

    /// <summary>
    ///  The number of scans that should be run in a dd Analysis.
    /// </summary>
    [System.ComponentModel.Category( "dd-AIF" ),
    System.ComponentModel.DisplayName( "Loop count" ),
    DescriptionName( "Loop count" ),
    NumericCheck("1", "100", 0 ),
    Lend( typeof( TopN_FullscanView ), ParentCollect = true ), System.ComponentModel.RefreshProperties( System.ComponentModel.RefreshProperties.Repaint )]
    public int Loop_CountMsMs
    {
      get { return m_parent.Loop_Count; }
      set { m_parent.Loop_Count = value; }
    }

    /// <summary>
    /// number of most intense peaks to pick
    /// </summary>
    [System.ComponentModel.Category( "dd-AIF" ),
    System.ComponentModel.DisplayName( "TopN" ),
    DescriptionName( "TopN" ),
    Lend( typeof( TopN_FullscanView ), ParentCollect = true ),
    NumericCheck("0", "2000000000", 0 ),
    System.ComponentModel.ReadOnly( true )]
    public int TopN_CountMsMs
    {
      // TopN is read-only and always shows the loop count, so it always equals Loop count. The
      // setter ignores input.
      get { return m_parent.Loop_Count; }
      set { }
    }

    /// <summary>
    /// The lower m/z limit of SIM-based precursor selection for
    /// ion sampling in all MS/MS events within this tree.
    /// For details, see RunTime description.
    /// </summary>
    [System.ComponentModel.Browsable( false )]
    public decimal DdFirstMassMinimum
    {
      // Named as the lower bound in the NumericCheck on DdFirstMassMsMs.
      get { return m_instrumentValues.DdFirstMassMinimum; }
    }

    /// <summary>
    /// A regular property is only tested against its data type,
    /// but not against min and max specifications inherited from
    /// a mere validating property. Hence the test must be done
    /// in the regular property.
    /// </summary>
    [System.ComponentModel.Browsable( false )]
    public decimal DdFirstMassMaximum
    {
      // Uses the same upper bound that Recheck clamps to. Without a TopN_Fullscan parent, only the
      // instrument maximum applies.
      get
      {
        decimal end = Decimal.MaxValue;
        TopN_Fullscan p = m_parent.Parent as TopN_Fullscan;
        if ( null != p )
        {
          end = p.MassRange.End;
        }
        return Math.Min( end, m_instrumentValues.DdFirstMassMaximum );
      }
    }

    /// <summary>
    /// The lower m/z limit of SIM-based precursor selection usually varies dynamically
    /// in relation to isolation window size to ensure that
    /// isotopes and co-eluting chemical compounds 
    /// do not form an optimum for the intensity criterion.
    /// Use this setting to select a fixed mass.
    /// The ‘zero’ keyword is
    /// used to indicate that the fixed first mass option is deactivated.
    /// </summary>
    [System.ComponentModel.Category( "dd-AIF" ),
    System.ComponentModel.DisplayName( "Fixed first mass" ),
    DescriptionName( "Fixed first mass" ),
    NumericCheck( "DdFirstMassMinimum", "DdFirstMassMaximum", 1, Substitutes = "―=0;=0;dynamic first mass=0", Units = "m/z" ),
    Lend( typeof( TopN_FullscanView ), ParentCollect = true )]
    public decimal DdFirstMassMsMs
    {
      // The dash, the empty string and "dynamic first mass" are all substituted by 0 before the
      // range check. This lets the off value bypass the minimum bound.
      get { return m_parent.DdFirstMass; }
      set { m_parent.DdFirstMass = value; }
    }

    /// <summary>
    /// The default collision energy of the default collision energy mode.
    /// </summary>
    [System.ComponentModel.Browsable( false )]
    internal decimal DefaultValueHcd
    {
      // Supplies the default that the collision energy editor falls back to, taken from the
      // instrument's default collision energy mode.
      get { return m_instrumentValues.GetCollisionEnergyDefaultUi( m_instrumentValues.CollisionEnergyModeDefault ); }
    }

    /// <summary>
    /// Collision energy that is used for MS/MS scans in dd analysis.
    /// With the setting of a budget or desktop mass spectrometer, 
    /// you can use stepped collision energy, multiple collision 
    /// energies, and normalized collision energy.
    /// With the setting of a full sized mass spectrometer, 
    /// you can specify an individual collision energy for
    /// the two micro scans. The value can be from 0.0 to 200.0.
    /// </summary>
    [System.ComponentModel.Category( "dd-AIF" ),
    System.ComponentModel.DisplayName( "CE / stepped CE" ),
    DescriptionName( "CE / stepped CE" ),
    Lend( typeof( TopN_FullscanView ), ParentCollect = true ),
    System.ComponentModel.RefreshProperties( System.ComponentModel.RefreshProperties.Repaint ),
    DefaultValueFor( typeof( decimal ), "DefaultValueHcd", Indirect = true ),
    System.ComponentModel.Editor( typeof( CollisionEnergyEditor ), typeof( UITypeEditor ) ),
    System.ComponentModel.Editor( typeof( Editors.CollisionEnergyConverter ), typeof( System.ComponentModel.TypeConverter ) )]
    public CollisionEnergies HcdEnergyMsMs
    {
      get { return m_parent.HcdEnergies; }
      set { m_parent.HcdEnergies = value; }
    }

    [System.ComponentModel.Browsable( false )]
    internal bool ShowSpectrumDataType
    {
      // Spectrum data type is hidden for ordinary users only while it still has the instrument
      // default.
      get { return ( UserRole.Advanced == m_parent.UserRole ) || ( SpectrumDataTypeMsMs != m_instrumentValues.SpectrumDataTypeDefault ); }
    }

    /// <summary>
    /// Spectrum data type that is used in a dd Analysis.
    /// </summary>
    [System.ComponentModel.Category( "dd-AIF" ),
    System.ComponentModel.DisplayName( "Spectrum data type" ),
    DescriptionName( "Spectrum data type" ),
    ShowIf( "ShowSpectrumDataType" ),
    Lend( typeof( TopN_FullscanView ), ParentCollect = true )]
    public SpectrumDataType SpectrumDataTypeMsMs
    {
      get { return m_parent.SpectrumDataType; }
      set { m_parent.SpectrumDataType = value; }
    }
    #endregion dd-AIF


    #region dd Settings
    [System.ComponentModel.Browsable( false )]
    public decimal IntensityThresholdMinimum
    {
      // Together with the dash minimum substitute on IntensityThreshold, a zero threshold is shown
      // as a dash.
      get { return Decimal.Zero; }
    }

    [System.ComponentModel.Browsable( false )]
    public decimal IntensityThresholdMaximum
    {
      get { return m_instrumentValues.IntensityThresholdUpperMaximum; }
    }

    /// <summary>
    ///  The minimum intensity high enough
    ///  to initiate additional scan activity (when a dependent scan
    ///  type is selected). With the setting of ion trap
    ///  instruments, the value must not be greater than 80,000 counts.
    /// </summary>
    [System.ComponentModel.Category( "dd Settings" ),
    System.ComponentModel.DisplayName( "Intensity threshold" ),
    DescriptionName( "Intensity threshold", typeof( ExactiveDescriptions ) ),
    Lend( typeof( TopN_FullscanView ), ParentCollect = true ),
    NumericCheck( "IntensityThresholdMinimum", "IntensityThresholdMaximum", 1, Format = "e+", MinimumSubstitutes = "―;" )]
    public decimal IntensityThreshold
    {
      // Maps to the model's GUI-side threshold field, not to a raw threshold.
      get { return m_parent.IntensityThresholdMinimumGui; }
      set { m_parent.IntensityThresholdMinimumGui = value; }
    }

    /// <summary>
    /// The time that must pass before another MS event can be triggered on the same apex, between sequential apexes from a shared precursor, or both.
    /// </summary>
    [System.ComponentModel.Category( "dd Settings" ),
    System.ComponentModel.DisplayName( "Apex trigger" ),
    DescriptionName( "Apex trigger" ),
    Lend( typeof( TopN_FullscanView ), ParentCollect = true )]
    public IUiRange LcHoldoff
    {
      // Same pattern as TimeRange: a new presenter on each read and a write-back through Set.
      get { return m_lcHoldoffTimeFactory.CreateFrom( m_parent.LcHoldoff ); }
      set { m_parent.LcHoldoff.Set( value ); }
    }

    [System.ComponentModel.Browsable( false )]
    public decimal ChargeExclusionMaskMaximum
    {
      // The instrument value is cast to decimal because NumericCheck resolves its bounds as
      // decimal properties.
      get { return (decimal)m_instrumentValues.ChargeExclusionMaskMaximum; }
    }

    /// <summary>
    /// Charge exclusion
    /// </summary>
    [System.ComponentModel.Category( "dd Settings" ),
    System.ComponentModel.DisplayName( "Charge exclusion" ),
    DescriptionName( "Charge exclusion" ),
    Lend( typeof( TopN_FullscanView ), ParentCollect = true ),
    NumericCheck( "0", "ChargeExclusionMaskMaximum", 0 ),
    System.ComponentModel.Editor( typeof( Editors.ChargeSetEditor ), typeof( UITypeEditor ) ),
    System.ComponentModel.Editor( typeof( Editors.ChargeSetConverter ), typeof( System.ComponentModel.TypeConverter ) )]
    public int ChargeExclusionMask
    {
      // The value is a bit mask of excluded charges edited through ChargeSetEditor. Its upper
      // bound comes from the instrument.
      get { return m_parent.ChargeExclusionMask; }
      set { m_parent.ChargeExclusionMask = value; }
    }

    /// <summary>
    /// Enables or disables the peptide selection feature.
    /// </summary>
    [System.ComponentModel.Category( "dd Settings" ),
    System.ComponentModel.DisplayName( "Peptide match" ),
    DescriptionName( "Peptide match" ),
    Lend( typeof( TopN_FullscanView ), ParentCollect = true )]
    public PeptideMatchType RequirePeptideIsodistance
    {
      get { return m_parent.RequirePeptideIsodistance; }
      set { m_parent.RequirePeptideIsodistance = value; }
    }

    /// <summary>
    /// Indicating whether to apply the isotopic pattern filter to default ions.
    /// </summary>
    [System.ComponentModel.Category( "dd Settings" ),
    System.ComponentModel.DisplayName( "Exclude isotopes" ),
    DescriptionName( "Exclude isotopes" ),
    NumericSelection( "0", "―" ), NumericSelection( "1", "on" ),
    Lend( typeof( TopN_FullscanView ), ParentCollect = true )]
    public int ExcludeIsotopes
    {
      get { return m_parent.ExcludeIsotopes; }
      set { m_parent.ExcludeIsotopes = value; }
    }

    [System.ComponentModel.Browsable( false )]
    public decimal DynamicExclusionMaximum
    {
      get { return m_instrumentValues.DynamicExclusionMaximum; }
    }

    /// <summary>
    ///  The time (in seconds) that must pass
    ///  before MS/MS reperforms on ions that would normally
    ///  be discarded as redundant data.
    /// </summary>
    [System.ComponentModel.Category( "dd Settings" ),
    System.ComponentModel.DisplayName( "Dynamic exclusion" ),
    DescriptionName( "Dynamic exclusion" ),
    Lend( typeof( TopN_FullscanView ), ParentCollect = true ),
    NumericCheck( "0", "DynamicExclusionMaximum", 1, Units = "s", MinimumSubstitutes = "―;" )]
    public decimal DynamicExclusion
    {
      get { return m_parent.DynamicExclusion; }
      set { m_parent.DynamicExclusion = value; }
    }

    [System.ComponentModel.Browsable( false )]
    internal bool ShowPickOtherIfIdle
    {
      // "If idle" is shown only while inclusion is on (value 1). Inclusion refreshes all
      // properties so that this visibility is re-evaluated.
      get { return 1 == Inclusion; }
    }
    /// <summary>
    /// Determines what to do with unused time slots, if there are idle positions in a topN cycle.
    /// </summary>
    [System.ComponentModel.Category( "dd Settings" ),
    System.ComponentModel.DisplayName( "If idle .." ),
    DescriptionName( "If idle .." ),
    Lend( typeof( TopN_FullscanView ), ParentCollect = true ),
    NumericSelection( "0", "do not pick others" ), NumericSelection( "1", "pick others" ),
    ShowIf( "ShowPickOtherIfIdle" )]
    public int PickOtherIfIdle
    {
      get { return m_parent.PickOtherIfIdle; }
      set { m_parent.PickOtherIfIdle = value; }
    }
    #endregion dd Settings
    #endregion public properties


    #region interface IActionView
    /// <summary>
    /// Will be invoked in a selftest.
    /// </summary>
    /// <param name="reporter">The container of reports.</param>
    public override void Inform( Reporter reporter )
    {
      // This view throws when invoked in a selftest.
      throw new NotImplementedException( "This class should not have the need to implement this functionality." );
    }
    #endregion interface IActionView

    #region interface VisitorAccept
    /// <summary>
    /// Backlink to the original model node.
    /// </summary>
    [System.ComponentModel.Browsable( false )]
    public override PrometheusAction Node
    {
      // Returns the model node this view was built for.
      get { return m_parent; }
    }
    #endregion
  }
  #endregion
}
