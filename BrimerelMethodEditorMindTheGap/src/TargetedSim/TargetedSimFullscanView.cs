// TargetedSimFullscanView: the property page and report of the GC targeted SIM experiment.
using System;
using System.ComponentModel;

using Brimerel.MethodEditor.Link.PropertyGrids;

using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Reporter;

namespace Brimerel.MethodEditor.MindTheGap.TargetedSim
{
  /// <summary>
  /// The view of TargetedSimFullscan. The polarity is fixed in EI mode and then shown read-only;
  /// the maximum IT shows the automatic setting as "auto"; the scan range shows when multiplexing.
  /// </summary>
  [CategorySort(General + ";" + SIM)]
  internal class TargetedSimFullscanView : PrometheusActionView
  {
    /// <summary>
    /// These two strings name the property categories of the grid; the CategorySort attribute
    /// orders them, and Inform uses the same strings as its report groups.
    /// </summary>
    private const string General = "General";
    private const string SIM = "SIM";

    /// <summary>
    /// Every property reads and writes this experiment. The view keeps no setting values of its
    /// own, only the presenters and the instrument values.
    /// </summary>
    private TargetedSimFullscan m_parent;

    /// <summary>
    /// The scan range presenter gets its bounds as methods wrapped in ValueProxy, not as fixed
    /// numbers. The last argument, true, is passed as given.
    /// </summary>
    private IUiRange m_massFactory;
    private IUiRange m_timeFactory;
    private InstrumentValues m_instrumentValues;

    internal TargetedSimFullscanView(TargetedSimFullscan parent)
    {
      m_parent = parent;

      // The instrument values are taken once from the parent. The experiment builds this view
      // inside its own constructor, after the base constructor has set them.
      m_instrumentValues = m_parent.InstrumentValues;

      m_massFactory = new MassRangePresenterWithLowerCutOff(
          new ValueProxy(MassRangeMinimum),
          new ValueProxy(MassRangeMaximum),
          new ValueProxy(IsolationRangeMinimumCutOff),
          new ValueProxy(MinimumRangeWidth),
          m_instrumentValues.MassRangeFractionsRange,
          m_instrumentValues.MassRangeRatioMaximum,
          true);

      // The runtime is offered from 0 to the instrument's method time maximum, with two decimals,
      // in minutes, and no shorter than the minimum scan event duration.
      m_timeFactory = m_parent.Toolbox.CreateTimeRangePresenter(0m, m_instrumentValues.MethodTimeMaximum, 2, m_instrumentValues.ScanEventTimeMinimumDuration, false, "min", null, null);
    }

    private decimal MassRangeMinimum()
    {
      return m_instrumentValues.MassRangeMinimum;
    }

    private decimal MassRangeMaximum()
    {
      return m_instrumentValues.MassRangeMaximum;
    }

    private decimal IsolationRangeMinimumCutOff()
    {
      return m_instrumentValues.IsolationRangeMinimumCutOff;
    }

    /// <summary>
    /// A scan range can hold the widest isolation window: the switching span plus the epsilon.
    /// </summary>
    private decimal MinimumRangeWidth()
    {
      // For example, a switching span of 4 and an epsilon of 1 require a scan range at least 5 m/z
      // wide.
      return m_instrumentValues.IsolationRangeSwitchingSpan + m_instrumentValues.MassRangeEpsilonRange;
    }

    /// <summary>
    /// Clamps the isolation window into its bounds (the maximum wins if they cross) and the offset
    /// into plus or minus its maximum.
    /// </summary>
    internal void Recheck()
    {
      // Math.Max raises the window to the minimum first, and Math.Min then caps it at the maximum.
      // With a minimum of 0.4 and a maximum of 4, an End of 0.2 becomes 0.4 and an End of 6
      // becomes 4.
      m_parent.IsolationRange.End = Math.Min(Math.Max(m_parent.IsolationRange.End, IsolationWindowMinimum), IsolationWindowMaximum);
      // The bounds are plus and minus the same maximum. With a maximum of 2, an offset of -3
      // becomes -2 and 5 becomes 2.
      m_parent.IsolationOffset = Math.Max(Math.Min(m_parent.IsolationOffset, IsolationOffsetMaximum), IsolationOffsetMinimum);
    }

    [Category(General)]
    [DisplayName("Runtime")]
    [DescriptionName("Runtime")]
    public IUiRange TimeRange
    {
      // Each read builds a fresh UI range from the parent's Runtime. A write copies the edited
      // range back into it with Set.
      get { return m_timeFactory.CreateFrom(m_parent.Runtime); }
      set { m_parent.Runtime.Set(value); }
    }

    /// <summary>
    /// True while the instrument values fix the polarity (EI mode).
    /// </summary>
    [Browsable(false)]
    internal bool PolarityFixed
    {
      get
      {
        // Instrument values of any other type fail the cast, so the polarity stays editable for
        // them.
        MindTheGapValues values = m_instrumentValues as MindTheGapValues;
        return values != null && values.IonizationModeValue == MindTheGapValues.IonizationModeType.EI;
      }
    }

    /// <summary>
    /// This is the complement of PolarityFixed, so exactly one of the two Polarity rows shows.
    /// </summary>
    [Browsable(false)]
    internal bool ShowPolarity
    {
      get { return !PolarityFixed; }
    }

    [Category(General)]
    [DisplayName("Polarity")]
    [DescriptionName("Polarity")]
    [ShowIf("ShowPolarity")]
    public InstrumentPolarity Polarity
    {
      get { return m_parent.Polarity; }
      set { m_parent.Polarity = value; }
    }

    [Category(General)]
    [DisplayName("Polarity")]
    [DescriptionName("Polarity")]
    [ReadOnly(true)]
    [ShowIf("PolarityFixed")]
    public InstrumentPolarity PolarityReadOnly
    {
      // This row has no setter; polarity is written only through the editable Polarity row.
      get { return m_parent.Polarity; }
    }

    /// <summary>
    /// The inclusion list is always on; shown read-only.
    /// </summary>
    [Category(General)]
    [DisplayName("Inclusion")]
    [DescriptionName("Inclusion")]
    [NumericSelection(0, "―")]
    [NumericSelection(1, "on")]
    [ReadOnly(true)]
    public int Inclusion
    {
      // The grid shows this row read-only, but the setter still writes through to the parent.
      get { return m_parent.Inclusion; }
      set { m_parent.Inclusion = value; }
    }

    [Browsable(false)]
    internal bool ShowMicroscans
    {
      // The row is hidden for non-advanced users only while the value is 1, so a value above 1
      // stays visible to everyone. Loop count and MSX count use the same rule; the isolation
      // offset and the spectrum data type use their default instead of 1.
      get { return Microscans > 1 || m_parent.UserRole == UserRole.Advanced; }
    }

    [Category(SIM)]
    [DisplayName("Microscans")]
    [DescriptionName("Microscans")]
    [NumericCheck("1", "10", 0)]
    [ShowIf("ShowMicroscans")]
    public int Microscans
    {
      get { return m_parent.Microscans; }
      set { m_parent.Microscans = value; }
    }

    /// <summary>
    /// The two resolution rows have opposite HasD20 conditions, so exactly one shows.
    /// </summary>
    [Category(SIM)]
    [DisplayName("Resolution")]
    [DescriptionName("Resolution")]
    [NumericSelection(17500, "{0:N0}")]
    [NumericSelection(35000, "{0:N0}")]
    [NumericSelection(70000, "{0:N0}")]
    [ShowIf("HasD20", ShowIfComparison.NotEqualTo, "1")]
    public decimal Resolution
    {
      get { return m_parent.Resolution; }
      // The cast to int drops any fraction; every offered selection is a whole number.
      set { m_parent.Resolution = (int)value; }
    }

    [Category(SIM)]
    [DisplayName("Resolution")]
    [DescriptionName("Resolution")]
    [NumericSelection(15000, "{0:N0}")]
    [NumericSelection(30000, "{0:N0}")]
    [NumericSelection(45000, "{0:N0}")]
    [NumericSelection(60000, "{0:N0}")]
    [ShowIf("HasD20", ShowIfComparison.EqualTo, "1")]
    public decimal ResolutionD20
    {
      get { return m_parent.Resolution; }
      set { m_parent.Resolution = (int)value; }
    }

    [Category(SIM)]
    [DisplayName("AGC target")]
    [DescriptionName("AGC target")]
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
      // NumericCheck on MaxInjectTime names this property as the upper bound, so the bound follows
      // the instrument values.
      get { return m_instrumentValues.MaxInjectTimeMaximum; }
    }

    /// <summary>
    /// Entering the minimum of 1 ms stores the automatic setting, shown as "auto".
    /// </summary>
    [Category(SIM)]
    [DisplayName("Maximum IT")]
    [DescriptionName("Maximum IT")]
    [NumericCheck("1", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000", MinimumSubstitutes = "auto")]
    public decimal MaxInjectTime
    {
      // Reads and writes go through MaxInjectTimeAutoGui rather than the experiment's
      // MaxInjectTime property.
      get { return m_parent.MaxInjectTimeAutoGui; }
      set { m_parent.MaxInjectTimeAutoGui = value; }
    }

    [Browsable(false)]
    internal bool ShowLoopCount
    {
      get { return Loop_Count > 1 || m_parent.UserRole == UserRole.Advanced; }
    }

    [Category(SIM)]
    [DisplayName("Loop count")]
    [DescriptionName("Loop count")]
    [NumericCheck("1", "100", 0)]
    [ShowIf("ShowLoopCount")]
    [RefreshProperties(RefreshProperties.Repaint)]
    public int Loop_Count
    {
      get { return m_parent.Loop_Count; }
      set { m_parent.Loop_Count = value; }
    }

    [Browsable(false)]
    internal bool ShowMsxCount
    {
      get { return MsxCount > 1 || m_parent.UserRole == UserRole.Advanced; }
    }

    [Browsable(false)]
    internal int MsxCountMaximum
    {
      // NumericCheck on MsxCount names this property as its upper bound, and Inform reports the
      // same bound.
      get { return m_instrumentValues.MsxCountMaximum; }
    }

    /// <summary>
    /// The MSX count decides whether the scan range row shows, which is why this row refreshes all
    /// properties.
    /// </summary>
    [Category(SIM)]
    [DisplayName("MSX count")]
    [DescriptionName("MSX count")]
    [NumericCheck("1", "MsxCountMaximum", 0)]
    [RefreshProperties(RefreshProperties.All)]
    [ShowIf("ShowMsxCount")]
    public int MsxCount
    {
      get { return m_parent.MsxCount; }
      set { m_parent.MsxCount = value; }
    }

    /// <summary>
    /// The isolation window lies between the minimum span and the switching span, and never
    /// exceeds the scan range width.
    /// </summary>
    [Browsable(false)]
    public decimal IsolationWindowMinimum
    {
      // With a 1850 m/z scan range and a minimum span of 0.4, the minimum is 0.4. A scan range
      // only 0.3 wide lowers it to 0.3.
      get { return Math.Min(m_parent.MassRange.Width, m_instrumentValues.IsolationRangeMinimumSpan); }
    }

    [Browsable(false)]
    public decimal IsolationWindowMaximum
    {
      // The maximum is the switching span unless the scan range is narrower. Recheck and the
      // IsolationWindow check both use this bound.
      get { return Math.Min(m_parent.MassRange.Width, m_instrumentValues.IsolationRangeSwitchingSpan); }
    }

    [Category(SIM)]
    [DisplayName("Isolation window")]
    [DescriptionName("Isolation window")]
    [NumericCheck("IsolationWindowMinimum", "IsolationWindowMaximum", 1, Units = "m/z")]
    [RefreshProperties(RefreshProperties.Repaint)]
    public decimal IsolationWindow
    {
      // Only End holds the window. Start keeps the dummy that the experiment sets.
      get { return m_parent.IsolationRange.End; }
      set { m_parent.IsolationRange.End = value; }
    }

    [Browsable(false)]
    public decimal IsolationOffsetMinimum
    {
      // The minimum is the negated maximum, so the allowed offsets are symmetric around zero.
      get { return -m_instrumentValues.IsolationOffsetMaximum; }
    }

    [Browsable(false)]
    public decimal IsolationOffsetMaximum
    {
      get { return m_instrumentValues.IsolationOffsetMaximum; }
    }

    [Browsable(false)]
    internal bool ShowIsolationOffset
    {
      get { return IsolationOffset != 0 || m_parent.UserRole == UserRole.Advanced; }
    }

    [Category(SIM)]
    [DisplayName("Isolation offset")]
    [DescriptionName("Isolation offset")]
    [ShowIf("ShowIsolationOffset")]
    [NumericCheck("IsolationOffsetMinimum", "IsolationOffsetMaximum", 1, Units = "m/z")]
    public decimal IsolationOffset
    {
      get { return m_parent.IsolationOffset; }
      set { m_parent.IsolationOffset = value; }
    }

    [Browsable(false)]
    internal bool ShowMassRange
    {
      // The scan range row shows only when multiplexing. Unlike the other rows, the advanced role
      // does not show it.
      get { return MsxCount > 1; }
    }

    [Category(SIM)]
    [DisplayName("Scan range")]
    [DescriptionName("Scan range", typeof(MindTheGapDescriptions))]
    [ShowIf("ShowMassRange")]
    [RefreshProperties(RefreshProperties.Repaint)]
    public IUiRange MassRange
    {
      // The experiment rechecks the isolation window when MassRange changes, so a narrower range
      // can shrink the window. Repaint lets the grid show the new window.
      get { return m_massFactory.CreateFrom(m_parent.MassRange); }
      set { m_parent.MassRange.Set(value); }
    }

    [Browsable(false)]
    internal bool ShowSpectrumDataType
    {
      // The row is shown to advanced users, and to anyone whose value differs from the
      // instrument's default.
      get { return m_parent.UserRole == UserRole.Advanced || SpectrumDataType != m_instrumentValues.SpectrumDataTypeDefault; }
    }

    [Category(SIM)]
    [DisplayName("Spectrum data type")]
    [DescriptionName("Spectrum data type")]
    [ShowIf("ShowSpectrumDataType")]
    public SpectrumDataType SpectrumDataType
    {
      get { return m_parent.SpectrumDataType; }
      set { m_parent.SpectrumDataType = value; }
    }

    /// <summary>
    /// Runtime, polarity and inclusion in the General group, the scan settings in the SIM group.
    /// </summary>
    public override void Inform(Reporter reporter)
    {
      reporter.StackNewGroups(General);
      reporter.AddValue("TimeRange", PrometheusElements.Runtime);
      reporter.AddValue("Polarity", PrometheusElements.Polarity);
      // Inclusion is listed only when the reporter does not support CFR 21.
      if (!reporter.SupportsCfr21)
        reporter.AddValue("Inclusion", PrometheusElements.Inclusion);
      reporter.PopStackNewGroups(SIM);

      reporter.AddValue("Microscans", PrometheusElements.Microscans);
      // The report names the same resolution row that HasD20 makes visible in the grid.
      reporter.AddValue(HasD20 ? "ResolutionD20" : "Resolution", PrometheusElements.Resolution);
      reporter.AddValue("AgcTarget", PrometheusElements.AgcTarget);
      reporter.AddValue("MaxInjectTime", PrometheusElements.MaxInjectTime);
      reporter.AddValue("Loop_Count", PrometheusElements.Loop_Count);
      // The MSX count is reported with the same bounds as its NumericCheck: 1 to MsxCountMaximum.
      reporter.AddValue("MsxCount", PrometheusElements.MsxCount, 1, MsxCountMaximum);
      // The isolation window is passed by value, with the bounds the grid checks.
      reporter.AddValue(this, "IsolationWindow", (decimal?)m_parent.IsolationRange.End, m_parent.IsolationRangeBackup.End, IsolationWindowMinimum, IsolationWindowMaximum);
      // The offset is reported with the same plus and minus bounds that Recheck clamps it to.
      reporter.AddValue("IsolationOffset", PrometheusElements.IsolationOffset, IsolationOffsetMinimum, IsolationOffsetMaximum);
      // The scan range and the spectrum data type are reported even when the grid hides their
      // rows.
      reporter.AddValue("MassRange", PrometheusElements.MassRange);
      reporter.AddValue("SpectrumDataType", PrometheusElements.SpectrumDataType);
    }

    [Browsable(false)]
    public override PrometheusAction Node
    {
      // The experiment that owns this view is the node the view stands for.
      get { return m_parent; }
    }
  }
}
