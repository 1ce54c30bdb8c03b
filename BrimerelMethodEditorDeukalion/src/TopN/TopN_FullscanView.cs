/*
 * Presents the settings of a TopN full scan action as property-grid properties and writes them,
 * with their backups, to a change reporter. Each getter and setter forwards to the parent
 * TopN_Fullscan. Mass and time ranges go through presenters built once in the constructor from
 * instrument limits. The string arguments of the ShowIf attributes match the names of the Show*
 * and Has* members, which decide each property's visibility. Scan range 1 belongs to the parent
 * itself, and ranges 2 to 8 are its CompoundChildren. Inform reports in a fixed group order and
 * adds the dd settings of the first child when that child is a TopN_MsMs.
 */
using System.ComponentModel;
using System.Globalization;
using System.Linq;

using Brimerel.MethodEditor.Deukalion.Editors;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;

namespace Brimerel.MethodEditor.Deukalion.TopN
{
  /// <summary>
  /// This view provides access to the properties of the Deukalion TopN full scan.
  /// </summary>
  [CategorySort(TM + ";" + GEN + ";" + FS + ";" + MSMS + ";" + DD)]
  internal sealed class TopN_FullscanView : PrometheusActionView
  {
    /// <summary>
    /// TM and GEN hold the same text, so properties tagged with either share one category. The
    /// CategorySort attribute above joins these constants with semicolons to set the category
    /// order.
    /// </summary>
    internal const string TM = @"General";
    internal const string GEN = @"General";
    internal const string FS = @"Full MS";
    internal const string DD = @"dd Settings";
    internal const string MSMS = @"dd-MS² / dd-SIM";

    /// <summary>
    /// This is the action whose values every property reads and writes. Its CompoundChildren hold
    /// scan ranges 2 and up.
    /// </summary>
    private readonly TopN_Fullscan m_parent;

    private readonly IUiRange m_massFactory;

    private readonly IUiRange m_timeFactory;

    private readonly InstrumentValues m_instrumentValues;

    /// <summary>
    /// Used only in Inform, to turn charge exclusion masks into text for the report.
    /// </summary>
    private readonly ChargeSetConverter m_chargeStateConverter;

    internal TopN_FullscanView(TopN_Fullscan parent)
    {
      m_chargeStateConverter = new ChargeSetConverter();
      m_parent = parent;

      m_instrumentValues = m_parent.InstrumentValues;

      // The first four limits are passed as the methods below, wrapped in ValueProxy. The fraction
      // range and ratio maximum are read from m_instrumentValues while the constructor runs.
      m_massFactory = new Generic.MassRangePresenterWithLowerCutOff(new Generic.ValueProxy(MassRangeMinimum),
                                                                    new Generic.ValueProxy(MassRangeMaximum),
                                                                    new Generic.ValueProxy(IsolationRangeMinimumCutOff),
                                                                    new Generic.ValueProxy(MinimumRangeWidth),
                                                                    m_instrumentValues.MassRangeFractionsRange,
                                                                    m_instrumentValues.MassRangeRatioMaximum,
                                                                    true);

      // The runtime presenter spans from 0 to the instrument's method time maximum and uses the
      // instrument's minimum scan-event duration.
      m_timeFactory = m_parent.Toolbox.CreateTimeRangePresenter(0.0m, m_instrumentValues.MethodTimeMaximum, 2,
                                                                m_instrumentValues.ScanEventTimeMinimumDuration, false);
    }

    /// <summary>
    /// Browsable(false) keeps these limit helpers out of the grid.
    /// </summary>
    [Browsable(false)]
    decimal MassRangeMinimum()
    {
      return m_instrumentValues.MassRangeMinimum;
    }

    [Browsable(false)]
    decimal MassRangeMaximum()
    {
      return m_instrumentValues.MassRangeMaximum;
    }

    [Browsable(false)]
    decimal IsolationRangeMinimumCutOff()
    {
      return m_instrumentValues.IsolationRangeMinimumCutOff;
    }

    [Browsable(false)]
    decimal MinimumRangeWidth()
    {
      // The smallest allowed range width is the switching span plus the epsilon range. For
      // example, a span of 2 and an epsilon of 0.5 give a minimum width of 2.5.
      return m_instrumentValues.IsolationRangeSwitchingSpan + m_instrumentValues.MassRangeEpsilonRange;
    }

    /// <summary>
    /// The index is 1-based relative to the children: Component(1) returns CompoundChildren[0],
    /// which backs scan range 2. The cast throws InvalidCastException if that child is not a
    /// TopN_FullscanComponent.
    /// </summary>
    TopN_FullscanComponent Component(int index)
    {
      return (TopN_FullscanComponent)m_parent.CompoundChildren[index - 1];
    }

    [DisplayName("Runtime")]
    [DescriptionName("Runtime")]
    [Category(TM)]
    [Lend(typeof(TopN_FullscanView), ParentCollect = true)]
    public IUiRange TimeRange
    {
      // Each read wraps the parent's Runtime in a new presenter. A write copies the edited range
      // back into the parent's Runtime.
      get { return m_timeFactory.CreateFrom(m_parent.Runtime); }
      set { m_parent.Runtime.Set(value); }
    }

    [DisplayName("Polarity")]
    [DescriptionName("Polarity")]
    [Category(TM)]
    [Lend(typeof(TopN_FullscanView), ParentCollect = true)]
    public InstrumentPolarity Polarity
    {
      get { return m_parent.Polarity; }
      set { m_parent.Polarity = value; }
    }

    [Browsable(false)]
    internal bool ShowSourceEnergy
    {
      // The field shows when an energy is set or the user is Advanced, so a nonzero value is never
      // hidden. An energy of 0 for a non-Advanced user hides it.
      get { return (SourceEnergy > 0.0m) || (m_parent.UserRole == UserRole.Advanced); }
    }

    [DisplayName("In-source CID")]
    [DescriptionName("In-source CID")]
    [Category(TM)]
    [NumericCheck("0", "100", 1, Units = "eV")]
    [ShowIf("ShowSourceEnergy")]
    [Lend(typeof(TopN_FullscanView), ParentCollect = true)]
    public decimal? SourceEnergy
    {
      // A null parent value reads as 0, which is what the ShowSourceEnergy test compares against.
      // The setter passes null through unchanged.
      get { return m_parent.SourceEnergy ?? 0.0m; }
      set { m_parent.SourceEnergy = value; }
    }

    [Browsable(false)]
    internal bool ShowMicroscans
    {
      // The field is hidden only while it holds 1 and the user is not Advanced.
      get { return (Microscans > 1) || (m_parent.UserRole == UserRole.Advanced); }
    }

    [DisplayName("Microscans")]
    [DescriptionName("Microscans")]
    [Category(FS)]
    [NumericCheck("1", "10", 0)]
    [ShowIf("ShowMicroscans")]
    [Lend(typeof(TopN_FullscanView), ParentCollect = true)]
    public int Microscans
    {
      get { return m_parent.Microscans; }
      set { m_parent.Microscans = value; }
    }

    /// <summary>
    /// Resolution and ResolutionD20 read and write the same parent value. The opposite HasD20
    /// conditions show exactly one of them. The 280000 choice is offered only when
    /// HasEnhancedResolution holds.
    /// </summary>
    [DisplayName("Resolution")]
    [DescriptionName("Resolution")]
    [Category(FS)]
    [NumericSelection(17500, "{0:N0}")]
    [NumericSelection(35000, "{0:N0}")]
    [NumericSelection(70000, "{0:N0}")]
    [NumericSelection(140000, "{0:N0}")]
    [NumericSelection(280000, "{0:N0}", If = "HasEnhancedResolution")]
    [ShowIf("HasD20", ShowIfComparison.NotEqualTo, "1")]
    [Lend(typeof(TopN_FullscanView), ParentCollect = true)]
    public decimal Resolution
    {
      get { return m_parent.Resolution; }
      // The cast drops any fractional part. The offered selections are whole numbers.
      set { m_parent.Resolution = (int)value; }
    }

    [DisplayName("Resolution")]
    [DescriptionName("Resolution")]
    [Category(FS)]
    [NumericSelection(7500, "{0:N0}", If = "HasLetterbox")]
    [NumericSelection(15000, "{0:N0}")]
    [NumericSelection(30000, "{0:N0}")]
    [NumericSelection(45000, "{0:N0}")]
    [NumericSelection(60000, "{0:N0}")]
    [NumericSelection(120000, "{0:N0}")]
    [NumericSelection(240000, "{0:N0}")]
    [ShowIf("HasD20", ShowIfComparison.EqualTo, "1")]
    [Lend(typeof(TopN_FullscanView), ParentCollect = true)]
    public decimal ResolutionD20
    {
      // The selections here form the D20 set, and 7500 appears only when HasLetterbox holds.
      get { return m_parent.Resolution; }
      set { m_parent.Resolution = (int)value; }
    }

    /// <summary>
    /// The 0e0 format shows choices in exponent form: 50000 appears as 5e4 and 3000000 as 3e6.
    /// </summary>
    [DisplayName("AGC target")]
    [DescriptionName("AGC target")]
    [Category(FS)]
    [NumericSelection(20000, "{0:0e0}")]
    [NumericSelection(50000, "{0:0e0}")]
    [NumericSelection(100000, "{0:0e0}")]
    [NumericSelection(200000, "{0:0e0}")]
    [NumericSelection(500000, "{0:0e0}")]
    [NumericSelection(1000000, "{0:0e0}")]
    [NumericSelection(3000000, "{0:0e0}")]
    [NumericSelection(5000000, "{0:0e0}")]
    public int AgcTarget
    {
      get { return m_parent.AgcTarget; }
      set { m_parent.AgcTarget = value; }
    }

    [Browsable(false)]
    internal decimal MaxInjectTimeMaximum
    {
      // The NumericCheck on MaxInjectTime refers to this member by name as its upper bound.
      get { return m_instrumentValues.MaxInjectTimeMaximum; }
    }

    [DisplayName("Maximum IT")]
    [DescriptionName("Maximum IT")]
    [Category(FS)]
    [NumericCheck("1", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000")]
    [Lend(typeof(TopN_FullscanView), ParentCollect = true)]
    public decimal MaxInjectTime
    {
      get { return m_parent.MaxInjectTime; }
      set { m_parent.MaxInjectTime = value; }
    }

    [Browsable(false)]
    internal bool ShowRangeCount
    {
      // The field is hidden only while a single range is configured and the user is not Advanced.
      get { return (RangeCount > 1) || (m_parent.UserRole == UserRole.Advanced); }
    }

    [DisplayName("Number of scan ranges")]
    [DescriptionName("Number of scan ranges")]
    [Category(FS)]
    [NumericCheck("1", "8", 0)]
    [ShowIf("ShowRangeCount")]
    [RefreshProperties(RefreshProperties.All)]
    public int RangeCount
    {
      // The count is the number of children plus one for the parent's own range. Setting 3 asks
      // the parent for 2 children. RefreshProperties.All makes the grid re-read every property, so
      // the scan range fields appear or disappear.
      get { return m_parent.CompoundChildren.Count + 1; }
      set { m_parent.SetCompoundChildren(value - 1); }
    }

    [DisplayName("Scan range")]
    [DescriptionName("Scan range")]
    [Category(FS)]
    [ShowIf("RangeCount", ShowIfComparison.LessOrEqual, "1")]
    [RefreshProperties(RefreshProperties.Repaint)]
    public IUiRange MassRange
    {
      // MassRange and MassRange1 both bind the parent's MassRange. With one range the field reads
      // "Scan range", and with more it reads "Scan range 1".
      get { return m_massFactory.CreateFrom(m_parent.MassRange); }
      set { m_parent.MassRange.Set(value); }
    }

    [DisplayName("Scan range 1")]
    [DescriptionName("Scan range 1")]
    [Category(FS)]
    [ShowIf("RangeCount", ShowIfComparison.Greater, "1")]
    [RefreshProperties(RefreshProperties.Repaint)]
    public IUiRange MassRange1
    {
      get { return m_massFactory.CreateFrom(m_parent.MassRange); }
      set { m_parent.MassRange.Set(value); }
    }

    [DisplayName("Scan range 2")]
    [DescriptionName("Scan range 2")]
    [Category(FS)]
    [ShowIf("RangeCount", ShowIfComparison.GreaterOrEqual, "2")]
    public IUiRange MassRange2
    {
      // Each numbered range reads child number minus one, so scan range 2 is CompoundChildren[0].
      // Its ShowIf shows it only when RangeCount reaches that number.
      get { return m_massFactory.CreateFrom(Component(1).MassRange); }
      set { Component(1).MassRange.Set(value); }
    }

    [DisplayName("Scan range 3")]
    [DescriptionName("Scan range 3")]
    [Category(FS)]
    [ShowIf("RangeCount", ShowIfComparison.GreaterOrEqual, "3")]
    public IUiRange MassRange3
    {
      get { return m_massFactory.CreateFrom(Component(2).MassRange); }
      set { Component(2).MassRange.Set(value); }
    }

    [DisplayName("Scan range 4")]
    [DescriptionName("Scan range 4")]
    [Category(FS)]
    [ShowIf("RangeCount", ShowIfComparison.GreaterOrEqual, "4")]
    public IUiRange MassRange4
    {
      get { return m_massFactory.CreateFrom(Component(3).MassRange); }
      set { Component(3).MassRange.Set(value); }
    }

    [DisplayName("Scan range 5")]
    [DescriptionName("Scan range 5")]
    [Category(FS)]
    [ShowIf("RangeCount", ShowIfComparison.GreaterOrEqual, "5")]
    public IUiRange MassRange5
    {
      get { return m_massFactory.CreateFrom(Component(4).MassRange); }
      set { Component(4).MassRange.Set(value); }
    }

    [DisplayName("Scan range 6")]
    [DescriptionName("Scan range 6")]
    [Category(FS)]
    [ShowIf("RangeCount", ShowIfComparison.GreaterOrEqual, "6")]
    public IUiRange MassRange6
    {
      get { return m_massFactory.CreateFrom(Component(5).MassRange); }
      set { Component(5).MassRange.Set(value); }
    }

    [DisplayName("Scan range 7")]
    [DescriptionName("Scan range 7")]
    [Category(FS)]
    [ShowIf("RangeCount", ShowIfComparison.GreaterOrEqual, "7")]
    public IUiRange MassRange7
    {
      get { return m_massFactory.CreateFrom(Component(6).MassRange); }
      set { Component(6).MassRange.Set(value); }
    }

    [DisplayName("Scan range 8")]
    [DescriptionName("Scan range 8")]
    [Category(FS)]
    [ShowIf("RangeCount", ShowIfComparison.GreaterOrEqual, "8")]
    public IUiRange MassRange8
    {
      get { return m_massFactory.CreateFrom(Component(7).MassRange); }
      set { Component(7).MassRange.Set(value); }
    }

    [Browsable(false)]
    internal bool ShowSpectrumDataType
    {
      // The field is shown to Advanced users, or to anyone when the value differs from the
      // instrument default.
      get { return (m_parent.UserRole == UserRole.Advanced) || (SpectrumDataType != m_instrumentValues.SpectrumDataTypeDefault); }
    }

    [DisplayName("Spectrum data type")]
    [DescriptionName("Spectrum data type")]
    [Category(FS)]
    [ShowIf("ShowSpectrumDataType")]
    public SpectrumDataType SpectrumDataType
    {
      get { return m_parent.SpectrumDataType; }
      set { m_parent.SpectrumDataType = value; }
    }

    /// <summary>
    /// Reports one extra scan range by comparing the current child at the index with the backup
    /// child at the same index. ElementAtOrDefault yields null past the end, so a missing child on
    /// either side is a valid case. When both sides are missing, nothing is reported.
    /// </summary>
    void CompoundChildrenModifications(Reporter reporter, int index)
    {
      var actionA = m_parent.CompoundChildren.ElementAtOrDefault(index) as DeukalionAction;
      var actionB = m_parent.CompoundChildrenBackup.ElementAtOrDefault(index) as DeukalionAction;
      if ((actionA == null) && (actionB == null))
      {
        return;
      }
      // The id is index plus 2 because child 0 is scan range 2. Index 0 gives "MassRange2" and
      // index 6 gives "MassRange8". The invariant format keeps the digits independent of culture.
      string id = string.Format(NumberFormatInfo.InvariantInfo, "MassRange{0}", index + 2);
      if ((actionA != null) && (actionB != null))
      {
        // When both children exist, the current range is compared with the range stored as backup
        // on the backup child.
        reporter.AddValue(this, id, actionA.MassRange, actionB.MassRangeBackup);
      }
      else if (reporter.IsCfr21Reporter)
      {
        // The path is built as the action's nomenclature, then the Full MS category, then the
        // display name of the range field.
        string path = m_parent.Get(DescriptionType.Nomenclature) + "." + FS + "." + reporter.GetDisplayName(this, id);
        var entries = ((Cfr21Reporter)reporter).CfrList;
        if (actionA == null)
        {
          // The range existed in the backup but is gone now, so it is logged as deleted with no
          // value.
          entries.Add(new Cfr21Entry(Cfr21Entry.CauseDeleted, path));
        }
        else if (actionB == null)
        {
          string cfr21ValueB;
          // Only the text of the new range goes into the entry; the out value is not used.
          string cfr21ValueA = m_parent.SummaryHelperInvariant.GetCfr21Text(actionA.MassRange, MassRange, GetType(), id,
                                                                            out cfr21ValueB);
          entries.Add(new Cfr21Entry(Cfr21Entry.CauseAdded, path, cfr21ValueA));
        }
      }
      else if (actionA != null)
      {
        // For a reporter without CFR 21 support, a newly added child is compared with its own
        // backup. A child present only in the backup produces no entry here.
        reporter.AddValue(this, id, actionA.MassRange, actionA.MassRangeBackup);
      }
    }

    public override void Inform(Reporter reporter)
    {
      // Only the first child is examined. When it is not a TopN_MsMs, or its PropertyContent is
      // not a TopN_MsMsView, viewMsms stays null and every dd section below is skipped.
      var prometheusActionMsms = m_parent.Children.FirstOrDefault() as TopN_MsMs;
      TopN_MsMsView viewMsms = null;
      if (prometheusActionMsms != null)
      {
        viewMsms = prometheusActionMsms.PropertyContent as TopN_MsMsView;
      }

      reporter.StackNewGroups(TM);
      reporter.AddValue("TimeRange", PrometheusElements.Runtime);
      reporter.PopStackNewGroups(TM);

      reporter.AddValue("Polarity", PrometheusElements.Polarity);
      reporter.AddValue("SourceEnergy", PrometheusElements.SourceEnergy);

      if (viewMsms != null)
      {
        // These MS/MS values are reported before the Full MS group. Default charge state is
        // reported with a range from 1 to the maximum given by the MS/MS view.
        reporter.AddValue(prometheusActionMsms, "DefaultChargeState", PrometheusElements.DefaultChargeState, 1.0m, viewMsms.DefaultChargeStateMaximum);
        reporter.AddValue(prometheusActionMsms, "Inclusion", PrometheusElements.Inclusion);
        reporter.AddValue(prometheusActionMsms, "Exclusion", PrometheusElements.Exclusion);
        reporter.AddValue(prometheusActionMsms, "Tags", PrometheusElements.Tags);
      }

      reporter.PopStackNewGroups(FS);
      reporter.AddValue("Microscans", PrometheusElements.Microscans);
      // The key chosen here matches the resolution property that HasD20 leaves visible.
      reporter.AddValue(HasD20 ? "ResolutionD20" : "Resolution", PrometheusElements.Resolution);
      reporter.AddValue("AgcTarget", PrometheusElements.AgcTarget);
      reporter.AddValue("MaxInjectTime", PrometheusElements.MaxInjectTime);
      // Current and backup range counts are each computed as children plus one, matching
      // RangeCount.
      reporter.AddValue(this, "RangeCount", m_parent.CompoundChildren.Count + 1, m_parent.CompoundChildrenBackup.Count + 1);
      // The key follows the same switch between "MassRange" and "MassRange1" that the ShowIf
      // attributes use.
      reporter.AddValue((RangeCount <= 1) ? "MassRange" : "MassRange1", PrometheusElements.MassRange);

      // Seven iterations cover child indexes 0 to 6, which are scan ranges 2 to 8, matching the 1
      // to 8 limit on RangeCount.
      for (int index = 0; index < 7; ++index)
      {
        CompoundChildrenModifications(reporter, index);
      }

      reporter.AddValue("SpectrumDataType", PrometheusElements.SpectrumDataType);

      if (viewMsms != null)
      {
        reporter.PopStackNewGroups(MSMS);
        reporter.AddValue(prometheusActionMsms, "MicroscansMsMs", PrometheusElements.Microscans);
        reporter.AddValue(prometheusActionMsms, HasD20 ? "ResolutionD20MsMs" : "ResolutionMsMs", PrometheusElements.Resolution);
        reporter.AddValue(prometheusActionMsms, "AgcTargetMsMs", PrometheusElements.AgcTarget);
        reporter.AddValue(prometheusActionMsms, "MaxInjectTimeMsMs", PrometheusElements.MaxInjectTime);

        reporter.AddValue(prometheusActionMsms, "Loop_CountMsMs", PrometheusElements.Loop_Count);
        reporter.AddValue(prometheusActionMsms, "MsxCountMsMs", PrometheusElements.MsxCount, 1.0m, viewMsms.MsxCountMaximum);
        // Reporters without CFR 21 support get null entries for TopN_CountMsMs here and for
        // IntensityThreshold further down.
        if (!reporter.SupportsCfr21)
        {
          reporter.AddValue(viewMsms, "TopN_CountMsMs", (decimal?)null, null);
        }
        // The isolation window is reported as the End of the current and backup isolation ranges,
        // bounded by the view's minimum and maximum.
        reporter.AddValue(viewMsms, "IsolationWindowMsMs", prometheusActionMsms.IsolationRange.End, prometheusActionMsms.IsolationRangeBackup.End, viewMsms.IsolationWindowMinimum, viewMsms.IsolationWindowMaximum);

        reporter.AddValue(prometheusActionMsms, "IsolationOffsetMsMs", PrometheusElements.IsolationOffset, viewMsms.IsolationOffsetMinimum, viewMsms.IsolationOffsetMaximum);

        // Both branches report the same three values. Only the order differs: HCD energy comes
        // first for CFR 21 reporters and last otherwise. The HCD key depends on
        // HasLabileCompoundSupport.
        if (reporter.SupportsCfr21)
        {
          reporter.AddValue(prometheusActionMsms, HasLabileCompoundSupport ? "HcdEnergyMsMsLow" : "HcdEnergyMsMs", PrometheusElements.HcdEnergy);
          reporter.AddValue(prometheusActionMsms, "MassRangeMsMs", PrometheusElements.MassRange);
          reporter.AddValue(prometheusActionMsms, "DdFirstMassMsMs", PrometheusElements.DdFirstMass);
        }
        else
        {
          reporter.AddValue(prometheusActionMsms, "MassRangeMsMs", PrometheusElements.MassRange);
          reporter.AddValue(prometheusActionMsms, "DdFirstMassMsMs", PrometheusElements.DdFirstMass);
          reporter.AddValue(prometheusActionMsms, HasLabileCompoundSupport ? "HcdEnergyMsMsLow" : "HcdEnergyMsMs", PrometheusElements.HcdEnergy);
        }

        reporter.AddValue(prometheusActionMsms, "SpectrumDataTypeMsMs", PrometheusElements.SpectrumDataType);

        reporter.PopStackNewGroups(DD);
        reporter.AddValue(viewMsms, "MinimumAgcTarget", prometheusActionMsms.MinimumAgcTarget, prometheusActionMsms.MinimumAgcTargetBackup);
        if (!reporter.SupportsCfr21)
        {
          reporter.AddValue(viewMsms, "IntensityThreshold", (decimal?)null, null);
        }
        reporter.AddValue(prometheusActionMsms, "LcHoldoff", PrometheusElements.LcHoldoff);

        // The current and backup masks are converted with the invariant culture. The displayed
        // value uses the reporter's culture.
        string valueA = m_chargeStateConverter.ConvertToString(null, CultureInfo.InvariantCulture, prometheusActionMsms.ChargeExclusionMask);
        string valueB = m_chargeStateConverter.ConvertToString(null, CultureInfo.InvariantCulture,
                                                               prometheusActionMsms.ChargeExclusionMaskBackup);
        string value = m_chargeStateConverter.ConvertToString(null, reporter.Culture, viewMsms.ChargeExclusionMask);
        reporter.AddValue(viewMsms, "ChargeExclusionMask", value, null, valueA, valueB);
        reporter.AddValue(prometheusActionMsms, "MultipleChargeStates", PrometheusElements.MultipleChargeStates);
        reporter.AddValue(prometheusActionMsms, "RequirePeptideIsodistance", PrometheusElements.RequirePeptideIsodistance);
        reporter.AddValue(prometheusActionMsms, "ExcludeIsotopes", PrometheusElements.ExcludeIsotopes);
        reporter.AddValue(prometheusActionMsms, "DynamicExclusion", PrometheusElements.DynamicExclusion, 0.0m, viewMsms.DynamicExclusionMaximum);
        reporter.AddValue(prometheusActionMsms, "PickOtherIfIdle", PrometheusElements.PickOtherIfIdle);
      }
    }

    [Browsable(false)]
    public override PrometheusAction Node
    {
      // The node behind this view is the parent full scan action.
      get { return m_parent; }
    }
  }
}
