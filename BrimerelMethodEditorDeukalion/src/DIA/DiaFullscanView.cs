/*
 * Presents a DiaFullscan's settings as property grid entries, where each public property reads and
 * writes the parent action and the attributes choose category, visibility, offered values and
 * checked ranges. Ranges and visibility tests are hidden properties named by string in those
 * attributes, so renaming one means updating the matching attribute text. Limits come from the
 * parent's InstrumentValues, read once in the constructor. Recheck pulls the isolation window and
 * offset back inside the same limits the grid checks, and Inform sends the values to a Reporter in
 * the grid's order and grouping.
 */
#region Using directives
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Editors;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using System;
using System.ComponentModel;
#endregion

namespace Brimerel.MethodEditor.Deukalion.DIA
{
  /// <summary>
  /// The sort string names General twice because TM and GEN both map to that category; order here
  /// decides category order in the grid.
  /// </summary>
  [CategorySort("General;General;DIA")]
  internal class DiaFullscanView : PrometheusActionView
  {
    #region Non-public members
    private const string TM = "General";
    private const string GEN = "General";
    private const string DIA = "DIA";

    /// <summary>
    /// The action whose values every property below forwards to; the view keeps no copy of its own.
    /// </summary>
    private DiaFullscan m_parent;
    private IUiRange m_massFactory;
    /// <summary>
    /// Built once in the constructor and used by TimeRange to wrap the parent's runtime each time
    /// it is read.
    /// </summary>
    private IUiRange m_timeFactory;
    /// <summary>
    /// Taken from the parent in the constructor; every limit property below reads through this
    /// reference.
    /// </summary>
    private InstrumentValues m_instrumentValues;
    #endregion

    internal DiaFullscanView(DiaFullscan parent)
    {
      m_parent = parent;
      // Must follow the parent assignment, since the instrument values are read from it.
      m_instrumentValues = m_parent.InstrumentValues;
      // The four limits are passed as proxies over methods, so the presenter reads the current
      // instrument values each time instead of values fixed at construction.
      m_massFactory = new MassRangePresenterWithLowerCutOff(new ValueProxy(MassRangeMinimum), new ValueProxy(MassRangeMaximum), new ValueProxy(IsolationRangeMinimumCutOff),
        new ValueProxy(MinimumRangeWidth), m_instrumentValues.MassRangeFractionsRange, m_instrumentValues.MassRangeRatioMaximum, true);
      // Runtime spans 0 to the method time maximum in minutes with two decimals, and no window may
      // be shorter than the minimum scan event duration.
      m_timeFactory = m_parent.Toolbox.CreateTimeRangePresenter(0, m_instrumentValues.MethodTimeMaximum, 2, m_instrumentValues.ScanEventTimeMinimumDuration, false, "min", null, null);
    }

    /// <summary>
    /// Serves as a value source for the mass range presenter; Browsable(false) keeps it out of the
    /// grid like the other three limit methods.
    /// </summary>
    [Browsable(false)]
    private decimal MassRangeMinimum()
    {
      return m_instrumentValues.MassRangeMinimum;
    }

    [Browsable(false)]
    private decimal MassRangeMaximum()
    {
      return m_instrumentValues.MassRangeMaximum;
    }

    [Browsable(false)]
    private decimal IsolationRangeMinimumCutOff()
    {
      return m_instrumentValues.IsolationRangeMinimumCutOff;
    }

    /// <summary>
    /// The smallest isolation span doubles as the narrowest allowed mass range width.
    /// </summary>
    [Browsable(false)]
    private decimal MinimumRangeWidth()
    {
      return m_instrumentValues.IsolationRangeMinimumSpan;
    }

    /// <summary>
    /// Uses the same limit properties as the IsolationWindow and IsolationOffset checks, so values
    /// set elsewhere end up in the range the grid would accept.
    /// </summary>
    internal void Recheck()
    {
      // Clamp order matters: raising to the minimum before capping at the maximum means the
      // maximum wins if the instrument limits ever cross. Example: with minimum 0.4 and maximum
      // 50, an end of 0.1 becomes 0.4 and 80 becomes 50.
      m_parent.IsolationRange.End = Math.Min(Math.Max(m_parent.IsolationRange.End, IsolationWindowMinimum), IsolationWindowMaximum);
      // Keeps the offset inside the symmetric band from minus to plus IsolationOffsetMaximum; here
      // the cap is applied first, so the lower bound wins if the limits cross.
      m_parent.IsolationOffset = Math.Max(Math.Min(m_parent.IsolationOffset, IsolationOffsetMaximum), IsolationOffsetMinimum);
    }

    #region PrometheusActionView implementation

    [Category(GEN)]
    [DisplayName("Runtime")]
    [DescriptionName("Runtime")]
    public IUiRange TimeRange
    {
      // Each read builds a new presenter around the parent's runtime, while the setter copies the
      // edited range into the existing runtime object instead of replacing it.
      get { return m_timeFactory.CreateFrom(m_parent.Runtime); }
      set { m_parent.Runtime.Set(value); }
    }

    [Category(GEN)]
    [DisplayName("Polarity")]
    [DescriptionName("Polarity")]
    public InstrumentPolarity Polarity
    {
      get { return m_parent.Polarity; }
      set { m_parent.Polarity = value; }
    }

    /// <summary>
    /// Hidden for non-advanced users unless the energy is above 0; a null energy reads as 0 here,
    /// so it stays hidden too.
    /// </summary>
    [Browsable(false)]
    internal bool ShowSourceEnergy { get { return SourceEnergy > 0 || m_parent.UserRole == UserRole.Advanced; } }
    [Category(GEN)]
    [DisplayName("In-source CID")]
    [DescriptionName("In-source CID")]
    [NumericCheck("0", "100", 1, Units = "eV")]
    [ShowIf("ShowSourceEnergy")]
    public decimal? SourceEnergy
    {
      // A null energy is shown as 0, so clearing the field and entering 0 look the same in the
      // grid.
      get { return m_parent.SourceEnergy ?? 0.0M; }
      // The value is stored as given, so a 0 entered in the grid is kept as 0 rather than turned
      // back into null.
      set { m_parent.SourceEnergy = value; }
    }

    [Browsable(false)]
    public decimal DefaultChargeStateMaximum
    {
      // Named as the upper bound in the DefaultChargeState check and passed again as the range in
      // Inform.
      get { return m_instrumentValues.DefaultChargeStateMaximum; }
    }

    [Category(GEN)]
    [DisplayName("Default charge state")]
    [DescriptionName("Default charge state")]
    [NumericCheck("1", "DefaultChargeStateMaximum", 0)]
    public int DefaultChargeState
    {
      get { return m_parent.DefaultChargeState; }
      set { m_parent.DefaultChargeState = value; }
    }

    [Browsable(false)]
    internal bool ShowMicroscans { get { return Microscans > 1 || m_parent.UserRole == UserRole.Advanced; } }
    [Category(DIA)]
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
    /// Resolution and ResolutionD20 edit the same parent value; the two ShowIf tests on HasD20 are
    /// opposites, so only one list shows, and 280,000 is offered only when HasEnhancedResolution
    /// holds.
    /// </summary>
    [Category(DIA)]
    [DisplayName("Resolution")]
    [DescriptionName("Resolution")]
    [NumericSelection(17500, "{0:N0}")]
    [NumericSelection(35000, "{0:N0}")]
    [NumericSelection(70000, "{0:N0}")]
    [NumericSelection(140000, "{0:N0}")]
    [NumericSelection(280000, "{0:N0}", If = "HasEnhancedResolution")]
    [ShowIf("HasD20", ShowIfComparison.IsDifferent, "1")]
    public decimal Resolution
    {
      get { return m_parent.Resolution; }
      // The grid edits a decimal, but the parent stores an int, so fractional input is truncated.
      set { m_parent.Resolution = (int)value; }
    }
    /// <summary>
    /// The D20 list offers 7,500 only when HasLetterbox holds.
    /// </summary>
    [Category(DIA)]
    [DisplayName("Resolution")]
    [DescriptionName("Resolution")]
    [NumericSelection(7500, "{0:N0}", If = "HasLetterbox")]
    [NumericSelection(15000, "{0:N0}")]
    [NumericSelection(30000, "{0:N0}")]
    [NumericSelection(45000, "{0:N0}")]
    [NumericSelection(60000, "{0:N0}")]
    [NumericSelection(120000, "{0:N0}")]
    [NumericSelection(240000, "{0:N0}")]
    [ShowIf("HasD20", ShowIfComparison.IsEqual, "1")]
    public decimal ResolutionD20
    {
      get { return m_parent.Resolution; }
      // Same truncation to int as Resolution.
      set { m_parent.Resolution = (int)value; }
    }

    /// <summary>
    /// The "0e0" format shows each target as a single digit and exponent, so 3000000 appears as
    /// 3e6.
    /// </summary>
    [Category(DIA)]
    [DisplayName("AGC target")]
    [DescriptionName("AGC target")]
    [NumericSelection(20000, "{0:0e0}")]
    [NumericSelection(50000, "{0:0e0}")]
    [NumericSelection(100000, "{0:0e0}")]
    [NumericSelection(200000, "{0:0e0}")]
    [NumericSelection(500000, "{0:0e0}")]
    [NumericSelection(1000000, "{0:0e0}")]
    [NumericSelection(3000000, "{0:0e0}")]
    public int AgcTarget
    {
      get { return m_parent.AgcTarget; }
      set { m_parent.AgcTarget = value; }
    }

    [Browsable(false)]
    internal decimal MaxInjectTimeMaximum { get { return m_instrumentValues.MaxInjectTimeMaximum; } }
    /// <summary>
    /// Taken from the parent rather than the instrument values, so the parent's own minimum governs
    /// both the grid check and the report range.
    /// </summary>
    [Browsable(false)]
    internal decimal MaxInjectTimeMinimum { get { return m_parent.MaxInjectTimeMinimum; } }
    [Category(DIA)]
    [DisplayName("Maximum IT")]
    [DescriptionName("Maximum IT")]
    [NumericCheck("MaxInjectTimeMinimum", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000", MinimumSubstitutes = "auto;")]
    public decimal MaxInjectTime
    {
      // Reads and writes the parent's GUI-facing inject time property, not MaxInjectTime.
      get { return m_parent.MaxInjectTimeAutoGui; }
      set { m_parent.MaxInjectTimeAutoGui = value; }
    }

    [Category(DIA)]
    [DisplayName("Loop count")]
    [DescriptionName("Loop count")]
    [NumericCheck("1", "100", 0)]
    public int Loop_Count
    {
      get { return m_parent.Loop_Count; }
      set { m_parent.Loop_Count = value; }
    }

    /// <summary>
    /// Both MSX limits come from the parent and are used by the check below and by Inform.
    /// </summary>
    [Browsable(false)]
    internal int MsxCountMaximum { get { return m_parent.MsxCountMaximum; } }
    [Browsable(false)]
    internal int MsxCountMinimum { get { return m_parent.MsxCountMinimum; } }
    [Category(DIA)]
    [DisplayName("MSX count")]
    [DescriptionName("MSX count")]
    [NumericCheck("MsxCountMinimum", "MsxCountMaximum", 0)]
    public int MsxCount
    {
      get { return m_parent.MsxCount; }
      set { m_parent.MsxCount = value; }
    }

    /// <summary>
    /// Stored as an int but offered only as 0 or 1.
    /// </summary>
    [Category(DIA)]
    [DisplayName("MSX isochronous ITs")]
    [DescriptionName("MSX isochronous ITs")]
    [NumericSelection("0", "―")]
    [NumericSelection("1", "on")]
    public int MsxIsochronousInjections
    {
      get { return m_parent.MsxIsochronousInjections; }
      set { m_parent.MsxIsochronousInjections = value; }
    }

    [Browsable(false)]
    public decimal IsolationWindowMinimum { get { return m_instrumentValues.IsolationRangeMinimumSpan; } }
    /// <summary>
    /// Uses the extended isolation maximum; Recheck caps the window with this same value.
    /// </summary>
    [Browsable(false)]
    public decimal IsolationWindowMaximum { get { return m_instrumentValues.IsolationWindowExtendedMaximum; } }
    [Category(DIA)]
    [DisplayName("Isolation window")]
    [DescriptionName("Isolation window")]
    [NumericCheck("IsolationWindowMinimum", "IsolationWindowMaximum", 1, Units = "m/z")]
    [RefreshProperties(RefreshProperties.Repaint)]
    public decimal IsolationWindow
    {
      // The isolation window is stored as the End of the parent's isolation range, not as a width
      // field.
      get { return m_parent.IsolationRange.End; }
      set { m_parent.IsolationRange.End = value; }
    }

    [Browsable(false)]
    public decimal IsolationOffsetMinimum { get { return -m_instrumentValues.IsolationOffsetMaximum; } }
    [Browsable(false)]
    public decimal IsolationOffsetMaximum { get { return m_instrumentValues.IsolationOffsetMaximum; } }
    [Browsable(false)]
    private bool ShowIsolationOffset { get { return IsolationOffset != 0.0M || m_parent.UserRole == UserRole.Advanced; } }
    [Category(DIA)]
    [DisplayName("Isolation offset")]
    [DescriptionName("Isolation offset")]
    [NumericCheck("IsolationOffsetMinimum", "IsolationOffsetMaximum", 1, Units = "m/z")]
    [ShowIf("ShowIsolationOffset")]
    public decimal IsolationOffset
    {
      get { return m_parent.IsolationOffset; }
      set { m_parent.IsolationOffset = value; }
    }

    [Browsable(false)]
    public decimal DdFirstMassMinimum
    {
      get { return m_instrumentValues.DdFirstMassMinimum; }
    }

    [Browsable(false)]
    public decimal DdFirstMassMaximum
    {
      // The upper bound is the quant first mass maximum, while the lower bound is the general
      // first mass minimum.
      get { return m_instrumentValues.QuantDdFirstMassMaximum; }
    }

    [Category(DIA)]
    [DisplayName("Fixed first mass")]
    [DescriptionName("Fixed first mass")]
    [NumericCheck("DdFirstMassMinimum", "DdFirstMassMaximum", 1, Substitutes = "―=0;=0;dynamic first mass=0", Units = "m/z")]
    public decimal DdFirstMass
    {
      get { return m_parent.DdFirstMass; }
      set { m_parent.DdFirstMass = value; }
    }

    [Browsable(false)]
    internal decimal DefaultValueHcd
    {
      // Supplied indirectly by name through the DefaultValueFor attributes on both energy
      // properties.
      get { return DiaFullscan.DefaultNce; }
    }
    /// <summary>
    /// HcdEnergy and HcdEnergyLow edit the same parent energies and differ only in their type
    /// converter; their ShowIf tests on HasLabileCompoundSupport are opposites, so only one is
    /// visible at a time.
    /// </summary>
    [Category(DIA)]
    [DisplayName("(N)CE / stepped (N)CE")]
    [DescriptionName("(N)CE / stepped (N)CE", typeof(DeukalionDescriptions))]
    [RefreshProperties(RefreshProperties.Repaint)]
    [DefaultValueFor(typeof(decimal), "DefaultValueHcd", Indirect = true)]
    [Editor(typeof(CollisionEnergyEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [Editor(typeof(Brimerel.MethodEditor.Deukalion.Editors.CollisionEnergyConverter), typeof(System.ComponentModel.TypeConverter))]
    [ShowIf("HasLabileCompoundSupport", ShowIfComparison.IsDifferent, "True")]
    public CollisionEnergies HcdEnergy
    {
      get { return m_parent.HcdEnergies; }
      set { m_parent.HcdEnergies = value; }
    }

    [Category(DIA)]
    [DisplayName("(N)CE / stepped (N)CE")]
    [DescriptionName("(N)CE / stepped (N)CE", typeof(DeukalionDescriptions))]
    [RefreshProperties(RefreshProperties.Repaint)]
    [DefaultValueFor(typeof(decimal), "DefaultValueHcd", Indirect = true)]
    [Editor(typeof(CollisionEnergyEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [Editor(typeof(Brimerel.MethodEditor.Deukalion.Editors.LowCollisionEnergyConverter), typeof(System.ComponentModel.TypeConverter))]
    [ShowIf("HasLabileCompoundSupport")]
    public CollisionEnergies HcdEnergyLow
    {
      get { return m_parent.HcdEnergies; }
      set { m_parent.HcdEnergies = value; }
    }

    [Browsable(false)]
    internal bool ShowSpectrumDataType { get { return m_parent.UserRole == UserRole.Advanced || m_parent.SpectrumDataType != m_instrumentValues.SpectrumDataTypeDefault; } }
    [Category(DIA)]
    [DisplayName("Spectrum data type")]
    [DescriptionName("Spectrum data type")]
    [ShowIf("ShowSpectrumDataType")]
    public SpectrumDataType SpectrumDataType
    {
      // Setter passes the value through unchanged; no range check applies to this enum.
      get { return m_parent.SpectrumDataType; }
      set { m_parent.SpectrumDataType = value; }
    }

    #endregion

    #region PrometheusActionView overrides

    /// <summary>
    /// The order of the AddValue calls sets the order of entries in the report and follows the
    /// grid's category order.
    /// </summary>
    public override void Inform(Reporter reporter)
    {
      // Runtime is reported within its own General group, which is closed again before the other
      // general values.
      reporter.StackNewGroups(GEN);
      reporter.AddValue("TimeRange", PrometheusElements.Runtime);
      reporter.PopStackNewGroups(GEN);
      reporter.AddValue("Polarity", PrometheusElements.Polarity);
      reporter.AddValue("SourceEnergy", PrometheusElements.SourceEnergy);
      // The 1 to maximum range repeats the NumericCheck bounds of DefaultChargeState.
      reporter.AddValue("DefaultChargeState", PrometheusElements.DefaultChargeState, 1.0M, DefaultChargeStateMaximum);

      // Values after this call are reported under the DIA group.
      reporter.PopStackNewGroups(DIA);
      reporter.AddValue("Microscans", PrometheusElements.Microscans);
      // Reports whichever resolution property is currently visible, so the entry matches what the
      // user sees.
      reporter.AddValue(HasD20 ? "ResolutionD20" : "Resolution", PrometheusElements.Resolution);
      reporter.AddValue("AgcTarget", PrometheusElements.AgcTarget);
      // The range repeats the grid check, so the parent's inject time minimum is the report's
      // lower bound.
      reporter.AddValue("MaxInjectTime", PrometheusElements.MaxInjectTime, MaxInjectTimeMinimum, MaxInjectTimeMaximum);
      reporter.AddValue("Loop_Count", PrometheusElements.Loop_Count);
      // MSX count is reported with the parent's limits, the same ones the grid checks.
      reporter.AddValue("MsxCount", PrometheusElements.MsxCount, MsxCountMinimum, MsxCountMaximum);
      // Isochronous injections are left out of reports that support Cfr21.
      if (!reporter.SupportsCfr21) reporter.AddValue("MsxIsochronousInjections", PrometheusElements.MsxIsochronousInjections);
      // Reported against the backup isolation range end, so changes to the window can be shown
      // against it.
      reporter.AddValue(this, "IsolationWindow", m_parent.IsolationRange.End, m_parent.IsolationRangeBackup.End, IsolationWindowMinimum, IsolationWindowMaximum);
      // Reported with the symmetric offset limits used by Recheck and the grid.
      reporter.AddValue("IsolationOffset", PrometheusElements.IsolationOffset, IsolationOffsetMinimum, IsolationOffsetMaximum);
      reporter.AddValue("DdFirstMass", PrometheusElements.DdFirstMass);
      // Picks the energy property that is visible for this instrument, as the grid does.
      reporter.AddValue(HasLabileCompoundSupport ? "HcdEnergyLow" : "HcdEnergy", PrometheusElements.HcdEnergy);
      reporter.AddValue("SpectrumDataType", PrometheusElements.SpectrumDataType);
    }

    /// <summary>
    /// Returns the same parent action the properties forward to.
    /// </summary>
    [Browsable(false)]
    public override PrometheusAction Node { get { return m_parent; } }

    #endregion
  }
}
