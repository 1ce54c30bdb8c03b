// PlainFullscanView: the property page and report of the GC Full MS experiment.
using System.ComponentModel;

using Brimerel.MethodEditor.Link.PropertyGrids;

using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Reporter;

namespace Brimerel.MethodEditor.MindTheGap.FS
{
  /// <summary>
  /// The view of PlainFullscan. The polarity is fixed in EI mode and then shown read-only; the
  /// maximum IT shows the automatic setting as "auto".
  /// </summary>
  [CategorySort(GEN + ";" + FS)]
  internal class PlainFullscanView : PrometheusActionView
  {
    /// <summary>
    /// GEN and FS are both the grid category names and the report group names in Inform, and the
    /// CategorySort on the class lists General before Full MS.
    /// </summary>
    private const string GEN = "General";
    private const string FS = "Full MS";

    private PlainFullscan m_parent;

    /// <summary>
    /// Both presenters are built once here and turn the parent's stored ranges into fresh grid
    /// ranges on every get.
    /// </summary>
    private IUiRange m_massFactory;
    private IUiRange m_timeFactory;
    private InstrumentValues m_instrumentValues;

    internal PlainFullscanView(PlainFullscan parent)
    {
      m_parent = parent;

      m_instrumentValues = m_parent.InstrumentValues;

      // The limits are read from the instrument values whenever a range is built.
      m_massFactory = new MassRangePresenterWithLowerCutOff(
          new ValueProxy(MassRangeMinimum),
          new ValueProxy(MassRangeMaximum),
          new ValueProxy(IsolationRangeMinimumCutOff),
          new ValueProxy(MinimumRangeWidth),
          m_instrumentValues.MassRangeFractionsRange,
          m_instrumentValues.MassRangeRatioMaximum,
          true);

      // MethodTimeMaximum and ScanEventTimeMinimumDuration are read once, at construction, unlike
      // the mass limits, which are reached through the proxy methods below.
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

    private decimal MinimumRangeWidth()
    {
      // The scan range's minimum width is the isolation range's minimum span, because
      // PlainFullscan copies every scan range into its isolation range.
      return m_instrumentValues.IsolationRangeMinimumSpan;
    }

    [Category(GEN)]
    [DisplayName("Runtime")]
    [DescriptionName("Runtime")]
    public IUiRange TimeRange
    {
      // The getter wraps the parent's Runtime in a new grid range each time; the setter copies the
      // edited values into that same Runtime object rather than replacing it.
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
        // Instrument values that are not MindTheGapValues never fix the polarity, so the editable
        // Polarity row shows.
        MindTheGapValues values = m_instrumentValues as MindTheGapValues;
        return values != null && values.IonizationModeValue == MindTheGapValues.IonizationModeType.EI;
      }
    }

    [Browsable(false)]
    internal bool ShowPolarity
    {
      // ShowPolarity is always the negation of PolarityFixed, so exactly one of the two Polarity
      // rows, editable or read-only, is visible.
      get { return !PolarityFixed; }
    }

    [Category(GEN)]
    [DisplayName("Polarity")]
    [DescriptionName("Polarity")]
    [ShowIf("ShowPolarity")]
    public InstrumentPolarity Polarity
    {
      get { return m_parent.Polarity; }
      set { m_parent.Polarity = value; }
    }

    [Category(GEN)]
    [DisplayName("Polarity")]
    [DescriptionName("Polarity")]
    [ReadOnly(true)]
    [ShowIf("PolarityFixed")]
    public InstrumentPolarity PolarityReadOnly
    {
      get { return m_parent.Polarity; }
    }

    [Browsable(false)]
    internal bool ShowMicroscans
    {
      // Standard users see Microscans only once it is above 1; for example, a method loaded with 2
      // keeps the row visible so the value is not hidden.
      get { return Microscans > 1 || m_parent.UserRole == UserRole.Advanced; }
    }

    [Category(FS)]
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
    [Category(FS)]
    [DisplayName("Resolution")]
    [DescriptionName("Resolution")]
    [NumericSelection(17500, "{0:N0}")]
    [NumericSelection(35000, "{0:N0}")]
    [NumericSelection(70000, "{0:N0}")]
    [ShowIf("HasD20", ShowIfComparison.NotEqualTo, "1")]
    public decimal Resolution
    {
      get { return m_parent.Resolution; }
      // The grid works in decimal and the cast stores an int, so 35000m is stored as 35000.
      set { m_parent.Resolution = (int)value; }
    }

    [Category(FS)]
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

    [Category(FS)]
    [DisplayName("AGC target")]
    [DescriptionName("AGC target")]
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
      // The NumericCheck on MaxInjectTime names this property as its upper bound, so the limit
      // follows the instrument values.
      get { return m_instrumentValues.MaxInjectTimeMaximum; }
    }

    /// <summary>
    /// Entering the minimum of 1 ms stores the automatic setting, shown as "auto".
    /// </summary>
    [Category(FS)]
    [DisplayName("Maximum IT")]
    [DescriptionName("Maximum IT")]
    [NumericCheck("1", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000", MinimumSubstitutes = "auto")]
    public decimal MaxInjectTime
    {
      // The grid goes through MaxInjectTimeAutoGui, while PlainFullscan.MaxInjectTime reads and
      // writes MaxInjectTimeAuto.
      get { return m_parent.MaxInjectTimeAutoGui; }
      set { m_parent.MaxInjectTimeAutoGui = value; }
    }

    [Category(FS)]
    [DisplayName("Scan range")]
    [DescriptionName("Scan range", typeof(MindTheGapDescriptions))]
    public IUiRange MassRange
    {
      get { return m_massFactory.CreateFrom(m_parent.MassRange); }
      // Set raises MassRange.Changed in PlainFullscan, whose handler copies the new range into
      // IsolationRange, so one edit here moves both ranges.
      set { m_parent.MassRange.Set(value); }
    }

    [Browsable(false)]
    internal bool ShowSpectrumDataType
    {
      // Advanced users always see the row; other users see it only while the value differs from
      // the instrument's default.
      get { return m_parent.UserRole == UserRole.Advanced || SpectrumDataType != m_instrumentValues.SpectrumDataTypeDefault; }
    }

    [Category(FS)]
    [DisplayName("Spectrum data type")]
    [DescriptionName("Spectrum data type")]
    [ShowIf("ShowSpectrumDataType")]
    public SpectrumDataType SpectrumDataType
    {
      get { return m_parent.SpectrumDataType; }
      set { m_parent.SpectrumDataType = value; }
    }

    /// <summary>
    /// Runtime and polarity in the General group, the scan settings in the Full MS group.
    /// </summary>
    public override void Inform(Reporter reporter)
    {
      reporter.StackNewGroups(GEN);
      // These strings are the property names above, so a renamed property needs its string changed
      // here too.
      reporter.AddValue("TimeRange", PrometheusElements.Runtime);
      reporter.AddValue("Polarity", PrometheusElements.Polarity);
      // Groups are stacked under General for Runtime and Polarity; everything after this call
      // lands in the Full MS group.
      reporter.PopStackNewGroups(FS);

      reporter.AddValue("Microscans", PrometheusElements.Microscans);
      // The same HasD20 test as the two ShowIf attributes picks whichever resolution row is
      // currently shown.
      reporter.AddValue(HasD20 ? "ResolutionD20" : "Resolution", PrometheusElements.Resolution);
      reporter.AddValue("AgcTarget", PrometheusElements.AgcTarget);
      reporter.AddValue("MaxInjectTime", PrometheusElements.MaxInjectTime);
      reporter.AddValue("MassRange", PrometheusElements.MassRange);
      reporter.AddValue("SpectrumDataType", PrometheusElements.SpectrumDataType);
    }

    [Browsable(false)]
    public override PrometheusAction Node
    {
      // Returns the PlainFullscan that created this view, the same object every property above
      // reads and writes.
      get { return m_parent; }
    }
  }
}
