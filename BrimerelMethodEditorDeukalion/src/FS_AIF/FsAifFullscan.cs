/*
 * Provides the full MS / AIF experiment and its property-grid view. FsAifFullscan holds the
 * full-scan settings and at most one FsAifFragmentation child added through AcceptsInCompound. It
 * keeps its isolation range equal to its mass range through the MassRange Changed event and sets
 * defaults in New. FsAifFullscanView stores no settings of its own: each browsable property reads
 * from or writes to the parent, ranges are wrapped in presenters built from instrument limits, and
 * attributes decide category, offered values and visibility. Inform writes the full-scan values to
 * the report and appends the AIF child's values when that child and its view exist.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.Prometheus;
namespace Brimerel.MethodEditor.Deukalion.FS_AIF
{
// --------------------------------------------------------------------------------------------------------------
/// <summary>Property view of a full MS scan followed by an All Ion Fragmentation scan.</summary>
  [CategorySort("General;General;Full MS;AIF")]
  class FsAifFullscanView : PrometheusActionView
  {
// --------------------------------------------------------------------------------------------------------------
/// <summary>To be referred to by property tagged with [Category].</summary>
    internal const string TM = "General";
    /// <summary>
    /// Category names used by the [Category] attributes and as report group names; TM and GEN share
    /// the text General, and TM also serves as FsAifFullscan.Templates.
    /// </summary>
    internal const string GEN = "General";
    internal const string FS = "Full MS";
    internal const string AIF = "AIF";

    /// <summary>
    /// The parent is fixed at construction, and the two presenters are built once and reused for
    /// every read of MassRange and TimeRange.
    /// </summary>
    FsAifFullscan m_parent;
    IUiRange m_massFactory;
    IUiRange m_timeFactory;
    InstrumentValues m_instrumentValues;

// --------------------------------------------------------------------------------------------------------------
/// <summary>Creates a full view.</summary>
      internal FsAifFullscanView(FsAifFullscan parent)
      {
        m_parent = parent;
        m_instrumentValues = m_parent.InstrumentValues;

        // Limits are passed as method references wrapping the instrument values below instead of
        // as fixed numbers, with the lower cut-off taken from the isolation-range cut-off.
        m_massFactory = new MassRangePresenterWithLowerCutOff(
          new ValueProxy(MassRangeMinimum)
        , new ValueProxy(MassRangeMaximum)
        , new ValueProxy(IsolationRangeMinimumCutOff)
        , new ValueProxy(MinimumRangeWidth)
        , m_instrumentValues.MassRangeFractionsRange
        , m_instrumentValues.MassRangeRatioMaximum
        , true);

        // Runtime spans from 0 to the instrument's maximum method time, in minutes, and the
        // presenter is also given the scan-event minimum duration.
        m_timeFactory = m_parent.Toolbox.CreateTimeRangePresenter(
          0  // runtime min
        , m_instrumentValues.MethodTimeMaximum
        , 2, m_instrumentValues.ScanEventTimeMinimumDuration, false, "min", null, null);
      }

#region top level global options

      [Browsable(false)]
      decimal MassRangeMinimum() { return m_instrumentValues.MassRangeMinimum; }

      [Browsable(false)]
      decimal MassRangeMaximum() { return m_instrumentValues.MassRangeMaximum; }

      [Browsable(false)]
      decimal IsolationRangeMinimumCutOff() { return m_instrumentValues.IsolationRangeMinimumCutOff; }

      /// <summary>
      /// For example, a switching span of 1 and an epsilon range of 0.5 give a minimum width of
      /// 1.5.
      /// </summary>
      [Browsable(false)]
      decimal MinimumRangeWidth() { return m_instrumentValues.IsolationRangeSwitchingSpan + m_instrumentValues.MassRangeEpsilonRange; }

#endregion

      [Browsable(false)]
      FsAifFragmentation Aif
      {
        // Null when the parent has no compound child.
        get { return m_parent.Aif; }
      }

#region parameters

      [Category(TM)]
      [DisplayName("Runtime")]
      [DescriptionName("Runtime")]
      public IUiRange TimeRange
      {
        // Each read builds a fresh presenter object from the parent's Runtime, and a write copies
        // into that existing Runtime instead of replacing it.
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

      [Browsable(false)]
      internal bool ShowSourceEnergy
      {
        // Hidden only for non-advanced users while the energy is 0, so a non-zero value stays
        // visible for every role; 10 eV, for example, is always shown.
        get { return SourceEnergy > 0.0M || m_parent.UserRole == UserRole.Advanced; }
      }

      [Category(GEN)]
      [DisplayName("In-source CID")]
      [DescriptionName("In-source CID")]
      [NumericCheck("0", "100", 1, Units = "eV")]
      [ShowIf("ShowSourceEnergy")]
      public decimal? SourceEnergy
      {
        // A null energy in the parent is shown as 0, which also keeps the comparison in
        // ShowSourceEnergy working.
        get { var energy = m_parent.SourceEnergy; return energy != null ? energy.GetValueOrDefault() : 0.0M; }
        set { m_parent.SourceEnergy = value; }
      }

#endregion

#region Full MS

      [Browsable(false)]
      internal bool ShowMicroscans
      {
        // Visible for advanced users, or for anyone when more than one microscan is set.
        get { return Microscans > 1 || m_parent.UserRole == UserRole.Advanced; }
      }

      [Category(FS)]
      [DisplayName("Microscans")]
      [DescriptionName("Microscans")]
      [NumericCheck("1", "10", 0)]
      [ShowIf("ShowMicroscans")]
      public Int32 Microscans
      {
        get { return m_parent.Microscans; }
        set { m_parent.Microscans = value; }
      }

      /// <summary>
      /// Resolution and ResolutionD20 both map to the parent's Resolution, each with its own list
      /// of values. The HasD20 ShowIf conditions are opposite, so exactly one of them is shown.
      /// 280,000 is offered only when HasEnhancedResolution holds.
      /// </summary>
      [Category(FS)]
      [DisplayName("Resolution")]
      [DescriptionName("Resolution")]
      [NumericSelection(17500, "{0:N0}")]
      [NumericSelection(35000, "{0:N0}")]
      [NumericSelection(70000, "{0:N0}")]
      [NumericSelection(140000, "{0:N0}")]
      [NumericSelection(280000, "{0:N0}", If = "HasEnhancedResolution")]
      [ShowIf("HasD20", ShowIfComparison.NotEqual, "1")]
      public decimal Resolution
      {
        get { return m_parent.Resolution; }
        // The grid works in decimal, and the cast drops any fraction before storing; for example,
        // 70000.0 becomes 70000.
        set { m_parent.Resolution = (int) value; }
      }

      /// <summary>
      /// 7,500 appears in this list only when HasLetterbox holds.
      /// </summary>
      [Category(FS)]
      [DisplayName("Resolution")]
      [DescriptionName("Resolution")]
      [NumericSelection(7500, "{0:N0}", If = "HasLetterbox")]
      [NumericSelection(15000, "{0:N0}")]
      [NumericSelection(30000, "{0:N0}")]
      [NumericSelection(45000, "{0:N0}")]
      [NumericSelection(60000, "{0:N0}")]
      [NumericSelection(120000, "{0:N0}")]
      [NumericSelection(240000, "{0:N0}")]
      [ShowIf("HasD20", ShowIfComparison.Equal, "1")]
      public decimal ResolutionD20
      {
        get { return m_parent.Resolution; }
        set { m_parent.Resolution = (int) value; }
      }

      /// <summary>
      /// The 0e0 format shows the choices in exponent form; for example, 3000000 is displayed as
      /// 3e6.
      /// </summary>
      [Category(FS)]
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
      public Int32 AgcTarget
      {
        get { return m_parent.AgcTarget; }
        set { m_parent.AgcTarget = value; }
      }

      [Browsable(false)]
      internal decimal MaxInjectTimeMaximum
      {
        // Read by the NumericCheck on MaxInjectTime, which refers to it by name.
        get { return m_instrumentValues.MaxInjectTimeMaximum; }
      }
      
      /// <summary>
      /// Allowed from 1 up to MaxInjectTimeMaximum, in milliseconds, with seconds counted as 1000
      /// ms.
      /// </summary>
      [Category(FS)]
      [DisplayName("Maximum IT")]
      [DescriptionName("Maximum IT")]
      [NumericCheck("1", nameof(MaxInjectTimeMaximum), 0, Units = "ms;s=1000")]
      public decimal MaxInjectTime
      {
        get { return m_parent.MaxInjectTime; }
        set { m_parent.MaxInjectTime = value; }
      }

      [Category(FS)]
      [DisplayName("Scan range")]
      [DescriptionName("Scan range")]
      [RefreshProperties(System.ComponentModel.RefreshProperties.Repaint)]
      public IUiRange MassRange
      {
        // Writes copy into the parent's MassRange object, and when that range raises Changed the
        // parent copies it into IsolationRange. Repaint makes the grid redraw after a change.
        get { return m_massFactory.CreateFrom(m_parent.MassRange); }
        set { m_parent.MassRange.Set(value); }
      }

      [Browsable(false)]
      internal bool ShowSpectrumDataType
      {
        // Shown for advanced users, or for anyone when the type differs from the instrument
        // default, so a non-default choice is never hidden.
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

#endregion

#region IPrometheusActionView overrides
// --------------------------------------------------------------------------------------------------------------
/// <summary>Sets stuff to the recapitulative report.</summary>
      // FsAifFullscanView
      public override void Inform(Generic.Reporter.Reporter reporter)
      {
        // Only the first compound child is considered, and only when it is an FsAifFragmentation
        // whose PropertyContent is an FsAifFragmentationView; otherwise the AIF section is left
        // out of the report.
        FsAifFragmentation aif = m_parent.CompoundChildren.FirstOrDefault() as FsAifFragmentation;
        FsAifFragmentationView aifView = null;
        if (null != aif)
          aifView = aif.PropertyContent as FsAifFragmentationView;

        reporter.StackNewGroups(GEN);
        reporter.AddValue(nameof(TimeRange), PrometheusElements.Runtime);
        reporter.PopStackNewGroups(GEN);

        reporter.AddValue(nameof(Polarity), PrometheusElements.Polarity);
        reporter.AddValue(nameof(SourceEnergy), PrometheusElements.SourceEnergy);

        reporter.PopStackNewGroups(FS);
        reporter.AddValue(nameof(Microscans), PrometheusElements.Microscans);
        // Reports whichever resolution property the grid currently shows, so the reported name
        // matches what the user sees.
        reporter.AddValue(HasD20 ? nameof(ResolutionD20) : nameof(Resolution), PrometheusElements.Resolution);
        reporter.AddValue(nameof(AgcTarget), PrometheusElements.AgcTarget);
        reporter.AddValue(nameof(MaxInjectTime), PrometheusElements.MaxInjectTime);
        reporter.AddValue(nameof(MassRange), PrometheusElements.MassRange);
        reporter.AddValue(nameof(SpectrumDataType), PrometheusElements.SpectrumDataType);

        if (null != aifView)
        {
          // insert AIF settings into report if there is an AIF child
          reporter.PopStackNewGroups(AIF);
          // These overloads take the AIF node, so the values are reported for the child rather
          // than for this scan.
          reporter.AddValue(aif, nameof(aifView.MicroscansAif), PrometheusElements.Microscans);
          reporter.AddValue(aif, HasD20 ? nameof(aifView.ResolutionD20Aif) : nameof(aifView.ResolutionAif), PrometheusElements.Resolution);
          reporter.AddValue(aif, nameof(aifView.AgcTargetAif), PrometheusElements.AgcTarget);
          reporter.AddValue(aif, nameof(aifView.MaxInjectTimeAif), PrometheusElements.MaxInjectTime);
          // With labile compound support, HcdEnergyAifLow is reported instead of HcdEnergyAif.
          reporter.AddValue(aif, HasLabileCompoundSupport ? nameof(aifView.HcdEnergyAifLow) : nameof(aifView.HcdEnergyAif), PrometheusElements.HcdEnergy);
          reporter.AddValue(aif, nameof(aifView.MassRangeAif), PrometheusElements.MassRange);
          reporter.AddValue(aif, nameof(aifView.SpectrumDataTypeAif), PrometheusElements.SpectrumDataType);
        }
      }

      [Browsable(false)]
      public override PrometheusAction Node
      {
        // The node whose settings this view edits.
        get { return m_parent; }
      }

#endregion
  } // class FsAifFullscanView




// --------------------------------------------------------------------------------------------------------------
/// <summary>Defines a full MS scan followed by an All Ion Fragmentation scan.</summary>
  class FsAifFullscan : CannedExperiment
  {
// --------------------------------------------------------------------------------------------------------------
/// <summary>For window title.</summary>
      /** Property overrides base. */
      internal const string
        ExperimentName = "Full MS / AIF";
      /** A list of templates this class is enlisted with. */
      internal new const string Templates = FsAifFullscanView.TM;


// --------------------------------------------------------------------------------------------------------------
      FsAifFullscanView
      m_view;

// --------------------------------------------------------------------------------------------------------------
/// <summary>Creates an empty instance by invoking the base class. Must update RelevantData and create View.
/// </summary>
      internal FsAifFullscan(Link.Toolbox.IToolbox toolbox, InstrumentValues instrumentValues) :
        base(toolbox, instrumentValues, Resources.MethodFullMs_Aif)
      {
        // HcdEnergy is listed as relevant so the AIF child's energy is stored, but Check leaves it out
        // for this scan.
        Relevant =
            PrometheusElements.Polarity
          | PrometheusElements.SourceEnergy | PrometheusElements.HcdEnergy
          | PrometheusElements.Microscans | PrometheusElements.Resolution
          | PrometheusElements.AgcTarget | PrometheusElements.MaxInjectTime
          | PrometheusElements.IsolationRange | PrometheusElements.MassRange | PrometheusElements.Runtime
          | PrometheusElements.SpectrumDataType
          ;

        // Built after Relevant is set, because the view reads and writes this instance directly.
        m_view = new FsAifFullscanView(this);
        // Keeps IsolationRange equal to MassRange after every change; Dispose removes this
        // handler.
        MassRange.Changed += MassRange_Changed;
      }
// --------------------------------------------------------------------------------------------------------------
/// <summary>Copies relevant content from source to this.</summary>
      internal FsAifFullscan(FsAifFullscan source) : this(source.Toolbox, source.InstrumentValues)
      {
        // Throws when source and the object being built have the same runtime type, as in the
        // fragmentation copy constructor.
        if (source.GetType() == GetType())
          throw new ArgumentException("Parameter must be of a derived class type.", nameof(source));
#pragma warning disable EEC0000, EEC0009 //  Class constructor in influenceable constructor exit path
        // Settings come from source first and its Guid afterwards, so the copy keeps the source's
        // identity.
        source.CopyTo(this);
#pragma warning restore EEC0000, EEC0009
        Guid = source.Guid;
      }

// --------------------------------------------------------------------------------------------------------------
/// <summary>Unchecks.</summary>
      protected override void Dispose(bool disposeEvenManagedStuff)
      {
        // The handler is removed only on explicit disposal, and any exception from the removal is
        // swallowed so base.Dispose still runs.
        if (disposeEvenManagedStuff)
          try
          {
            MassRange.Changed -= MassRange_Changed;
          }
          catch
          {}
        base.Dispose(disposeEvenManagedStuff);
      }
      void MassRange_Changed(object sender, EventArgs e)
      {
        // Copies the whole mass range into the isolation range; for example, 120 to 1200 gives an
        // isolation range of 120 to 1200.
        IsolationRange.Set(MassRange);
      }

// --------------------------------------------------------------------------------------------------------------
/// <summary>Returns the AIF child or null if there is none.</summary>
     internal FsAifFragmentation
            Aif
            { get { return CompoundChildren.Count == 0 ? null : (FsAifFragmentation) CompoundChildren[0]; } }
      
#region PrometheusAction overrides
// --------------------------------------------------------------------------------------------------------------
/// <summary>Name of the XML element.</summary>
      protected override string XmlName
      {
        // Element name used when the experiment is written to and read from XML.
        get { return "FsAifFullscan.4"; }
      }

// --------------------------------------------------------------------------------------------------------------
/// <summary>Returns the property view.</summary>
      public override IPrometheusActionView CoreView { get {  return m_view; } }

// --------------------------------------------------------------------------------------------------------------
/// <summary>Returns false.</summary>
      protected override bool InheritParentsMasterId
      {
        // Unlike the AIF child, which inherits its parent's master id, this scan keeps its own.
        get { return false; }
      }

      public override PrometheusElements Check
      {
        get { return Relevant & ~PrometheusElements.HcdEnergy; }
      }

#region abstract methods to work with compounds
// --------------------------------------------------------------------------------------------------------------
/// <summary>Returns a new instance.</summary>
      // FsAifFullscan
      protected override PrometheusAction CreateNewInstance()
      {
        // Returns a fresh instance with the same toolbox and instrument values; no settings are
        // copied.
        return new FsAifFullscan(Toolbox, InstrumentValues);
      }

// --------------------------------------------------------------------------------------------------------------
/// <summary>See interface IAction.</summary>
      public override bool CanCollapse()
      {
        return true;
      }

// --------------------------------------------------------------------------------------------------------------
/// <summary>See interface IAction.</summary>
      public override bool CanExpand()
      {
        return false;
      }

// --------------------------------------------------------------------------------------------------------------
/// <summary>See interface IAction.</summary>
      // FsAifFullscan
      public override bool AcceptsInCompound(IAction orphan)
      {
        // Null is rejected. Otherwise only an FsAifFragmentation is accepted, and only while there
        // is no compound child yet, so a second fragmentation is refused.
        return orphan == null ? false : CompoundChildren.Count == 0 && orphan is FsAifFragmentation;
      }
// --------------------------------------------------------------------------------------------------------------
/// <summary>See interface INode.</summary>
      // FsAifFullscan
      public override bool CanLinkTo(IAction parentCandidate)
      {
        // Defers entirely to the base rule.
        return base.CanLinkTo(parentCandidate);
      }
// --------------------------------------------------------------------------------------------------------------
/// <summary>See interface INode.</summary>
      public override bool Accepts(INode orphan)
      {
        // Rejects every node, null included.
        return false;
      }
#endregion abstract methods to work with compounds
#endregion PrometheusAction overrides
// --------------------------------------------------------------------------------------------------------------
/// <summary>Configures this run.</summary>
      public override void New()
      {
        // Inside a delayed update this sets one HCD energy of 0, an AGC target of 3e6, and a scan
        // range of 120 to 1200 with the isolation range set to match. ResetModified then keeps
        // these defaults from counting as edits.
        using (GetDelayedUpdate())
        {
          base.New();
          HcdEnergies = new CollisionEnergies(InstrumentValues, new[] { 0.0M });
          AgcTarget = 3000000;

          MassRange.Set(120, 1200);
          // Copied explicitly, so the isolation range matches here whether or not the Set above
          // raised Changed.
          IsolationRange.Set(MassRange);

          ResetModified();
        }
      }

// --------------------------------------------------------------------------------------------------------------
/// <summary>See interface IAction.</summary>
      public override string PublicName { get { return ExperimentName; } }


#region description
// --------------------------------------------------------------------------------------------------------------
/// <summary>See interface INode.</summary>
      public override string Get(DescriptionType description)
      {
        // Text and Graph share one fixed sentence; every other description type comes from the
        // base.
        switch (description)
        {
        case DescriptionType.Text: // most verbose
        case DescriptionType.Graph: // one line
          return "Full MS scan followed by All Ion Fragmentation scan";
        default:
          return base.Get(description);
        }
      }
#endregion

  } // class FsAifFullscan
}
