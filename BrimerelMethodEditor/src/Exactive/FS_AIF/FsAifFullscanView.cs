using System.ComponentModel;
using System.Linq;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.PropertyGrids;

namespace Brimerel.MethodEditor.Exactive.FS_AIF
{
  /// <summary>
  /// The % Aif Fullscan TM % Aif Exact % Prometheus ">View"
  /// </summary>
  [CategorySort(FsAifFullscanView.TM + ";" + FsAifFullscanView.GEN + ";" + FsAifFullscanView.FS + ";" + FsAifFullscanView.AIF)]
  internal class FsAifFullscanView : PrometheusActionView
  {
    /// <summary>
    /// TM and GEN share the text "General", so the CategorySort string lists that category twice;
    /// the two names must stay equal or runtime and polarity fall under a different heading from
    /// the rest of the general settings.
    /// </summary>
    internal const string TM = "General";
    internal const string GEN = "General";
    internal const string FS = "Full MS";
    internal const string AIF = "AIF";

    /// <summary>
    /// The view owns no settings of its own: every browsable property reads and writes through this
    /// parent, so edits in the grid land directly on the experiment.
    /// </summary>
    private FsAifFullscan m_parent;

    private IUiRange m_massFactory;
    private IUiRange m_timeFactory;
    private InstrumentValues m_instrumentValues;

    internal FsAifFullscanView(FsAifFullscan parent)
    {
      m_parent = parent;

      m_instrumentValues = m_parent.InstrumentValues;

      // The limits are passed as ValueProxy delegates rather than numbers, so the presenter reads
      // the current instrument values each time it builds a range instead of keeping those from
      // construction time.
      m_massFactory = new MassRangePresenterWithLowerCutOff(
          new ValueProxy(MassRangeMinimum),
          new ValueProxy(MassRangeMaximum),
          new ValueProxy(IsolationRangeMinimumCutOff),
          new ValueProxy(MinimumRangeWidth),
          m_instrumentValues.MassRangeFractionsRange,
          m_instrumentValues.MassRangeRatioMaximum,
          true);

      // Runtime is shown in minutes with two decimals, bounded from 0 to the method's maximum
      // time, and no run may be shorter than the minimum scan-event duration.
      m_timeFactory = m_parent.Toolbox.CreateTimeRangePresenter(0m, m_instrumentValues.MethodTimeMaximum, 2, m_instrumentValues.ScanEventTimeMinimumDuration, false, "min", null, null);
    }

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
    /// The smallest allowed scan-range width here is the switching span plus the mass epsilon,
    /// which is wider than the plain full-scan view's limit of the isolation minimum span alone.
    /// </summary>
    [Browsable(false)]
    private decimal MinimumRangeWidth()
    {
      return m_instrumentValues.IsolationRangeSwitchingSpan + m_instrumentValues.MassRangeEpsilonRange;
    }

    /// <summary>
    /// This is a shortcut to the AIF child; it is hidden from the grid, so the AIF settings are not
    /// edited in this view.
    /// </summary>
    [Browsable(false)]
    private FsAifFragmentation Aif
    {
      get { return m_parent.Aif; }
    }

    /// <summary>
    /// The << run time >> with properties #Runtime# of an %experiment% #TM#.
    /// </summary>
    [Category("General")]
    [DisplayName("Runtime")]
    [DescriptionName("Runtime")]
    public IUiRange TimeRange
    {
      get 
      {
        // Each read wraps the parent's runtime in a new presenter, so the grid never keeps a stale
        // copy; the setter copies the edited range back with Set.
        return m_timeFactory.CreateFrom(m_parent.Runtime);
      }
      set 
      { 
        m_parent.Runtime.Set(value); 
      }
    }

    /// <summary>
    /// The << Polarity >> with properties #Polarity# of an %experiment% #TM#.
    /// </summary>
    [Category("General")]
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
      get
      {
        // In-source CID stays visible to standard users once it is nonzero, so a value already in
        // use is never hidden; advanced users always see it.
        return (SourceEnergy ?? 0) > 0m || m_parent.UserRole == UserRole.Advanced;
      }
    }

    /// <summary>
    /// The << source collision induced dissociation >> with properties #AFTTM# %(rf_amplitude_last_experiment)% of a %C-trap% #TM#
    /// and inherits at least the properties AFTTM.Max() % rf_amplitude_last_experiment_manual_maximum % and AFTTM.Distance(%rf_amplitude_last_experiment_manual_minimum%) % millidivergence % of a %c-trap% #TM#.
    /// The %collision energy% #TM# in the %ion source% #TM#
    /// before the %mass filtrations%(mass_filter) #TM#
    /// may influence the amount of ions
    /// transfering the %mass filtrations%(mass_filter) #TM#
    /// and filling the %AGC target% #TM#.
    /// The source CID is applied before an ion enters the C-trap.
    /// For a %FS scan event% #TM# the source CID affects both, fullscan ions in the C-trap and DP ions;
    /// for a %m_z isolation% #TM#, it is applied to precursor ions for desolvation and declustering.
    /// </summary>
    [Category("General")]
    [DisplayName("In-source CID")]
    [DescriptionName("In-source CID")]
    [NumericCheck("0", "100", 1, Units = "eV")]
    [ShowIf("ShowSourceEnergy")]
    public decimal? SourceEnergy
    {
      // The getter reports a null energy as 0, so the grid always shows a number, but the setter
      // passes null on unchanged.
      get { return m_parent.SourceEnergy ?? 0m; }
      set { m_parent.SourceEnergy = value; }
    }

    [Browsable(false)]
    internal bool ShowMicroscans
    {
      // Microscans are hidden only while they are at the default of 1 and the user is not
      // advanced.
      get { return Microscans > 1 || m_parent.UserRole == UserRole.Advanced; }
    }

    /// <summary>
    /// The << microscans per scan >> #M# of a %Fourier transform mass analyzer% %u=FT analyzer% #TM# experiment
    /// allows to increase the signal-to-noise ratio. %Microscans% are averaged to compose a %stitched microscan spectrum%.
    /// Note that each %complete microscan% is individually %recalibrated% %c=Recalibration on%,
    /// %instrument masses locked% %c=Lock mass enabled% to a species while
    /// applying the internal and external calibration %u=FTFC:mass_scale_master_offset% and %u=FTFC:mass_scale_master_offset%.
    /// The presence of a certain mass within a %microscan% can not be guaranteed because of transient dynamic range exceeding.
    /// </summary>
    [Category("Full MS")]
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
    /// The % association %with properties #Resolution# %u=RF.Resolution.enhanced_profile_0_5_1 for a scan range start %u= 0 <= ML.MaSsRaNgEmIn; %c=Enhanced Resolution on% or % u=RF_LM.Resolution.profile_low_mass_0_5_2 for a scan range start %u= ML.MaSsRaNgEmIn < 726 %c=Scan low mass range on% % u-RF_HM_SS.Resolution.profile_high_mass_0_5_2 %for a scan range start %u=726 <= ML.MaSsRaNgEmIn % c=Scan low mass range off%
    /// </summary>
    [Category("Full MS")]
    [DisplayName("Resolution")]
    [DescriptionName("Resolution")]
    [NumericSelection(17500, "{0:N0}")]
    [NumericSelection(35000, "{0:N0}")]
    [NumericSelection(70000, "{0:N0}")]
    [NumericSelection(140000, "{0:N0}")]
    [NumericSelection(280000, "{0:N0}", If = "HasEnhancedResolution")]
    [ShowIf("HasD20", ShowIfComparison.NotEqualTo, "1")]
    public decimal Resolution
    {
      // The grid works in decimal while the parent stores an int; the setter's cast drops any
      // fraction, but every choice offered is a whole number.
      get { return (decimal)m_parent.Resolution; }
      set { m_parent.Resolution = (int)value; }
    }

    /// <summary>
    /// This second resolution property is the set of choices used when HasD20 equals 1; the ShowIf
    /// conditions are opposite, so exactly one of the two resolution rows appears. Both write the
    /// same parent value.
    /// </summary>
    [Category("Full MS")]
    [DisplayName("Resolution")]
    [DescriptionName("Resolution")]
    [NumericSelection(15000, "{0:N0}")]
    [NumericSelection(30000, "{0:N0}")]
    [NumericSelection(60000, "{0:N0}")]
    [NumericSelection(120000, "{0:N0}")]
    [NumericSelection(240000, "{0:N0}")]
    [ShowIf("HasD20", ShowIfComparison.EqualTo, "1")]
    public decimal ResolutionD20
    {
      get { return (decimal)m_parent.Resolution; }
      set { m_parent.Resolution = (int)value; }
    }

    /// <summary>
    /// The << maB and AGC >> with properties #TM# of a %C-trap% #TM#
    /// and contains properties of a %C-trap%.
    /// The %ion injection time% #TM# is adapted by the AGC 
    /// such that not more ions accumulate than specified in this propety.
    /// This stabilizes the mass calibration in the space charge regime.
    /// <para/>
    /// As this is an "/up to" operation/, the actual %ion injection time% #TM#
    /// is usually smaller than the "/maximum/ %ion injection time% #TM#".
    /// </summary>
    [Category("Full MS")]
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
      get { return m_instrumentValues.MaxInjectTimeMaximum; }
    }

    /// <summary>
    /// The << maB and AGC >> with properties #TM# of a %C-trap% #TM#
    /// and contains properties of a %C-trap%.
    /// The %ion injection time% #TM# is adapted by the AGC 
    /// such that not more ions accumulate than specified in this propety.
    /// This stabilizes the mass calibration in the space charge regime.
    /// <para/>
    /// As this is an "/up to" operation/, the actual %ion injection time% #TM#
    /// is usually smaller than the "/maximum/ %ion injection time% #TM#.
    /// </summary>
    [Category("Full MS")]
    [DisplayName("Maximum IT")]
    [DescriptionName("Maximum IT")]
    [NumericCheck("1", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000")]
    public decimal MaxInjectTime
    {
      // The maximum injection time runs from 1 to the instrument's MaxInjectTimeMaximum, which
      // NumericCheck looks up by name, so renaming that property breaks the check. The units
      // string lets the value be entered in seconds, at 1000 ms each.
      get { return m_parent.MaxInjectTime; }
      set { m_parent.MaxInjectTime = value; }
    }

    /// <summary>
    /// The % association %with the properties %m_z% of a scan range #TM# %u=ML.MaSsRaNgEmIn% and ML.MaSsRaNgEmAx or
    /// precursor ion selection window #TM# %u=#IC.default.IsolationWindow#
    /// </summary>
    [Category("Full MS")]
    [DisplayName("Scan range")]
    [DescriptionName("Scan range")]
    [RefreshProperties(RefreshProperties.Repaint)]
    public IUiRange MassRange
    {
      get
      {
        return m_massFactory.CreateFrom(m_parent.MassRange);
      }
      set
      {
        m_parent.MassRange.Set(value);
      }
    }


    [Browsable(false)]
    internal bool ShowSpectrumDataType
    {
      get
      {
        // Spectrum data type is shown to advanced users or whenever it differs from the instrument
        // default, so a non-default value is never hidden.
        return m_parent.UserRole == UserRole.Advanced ||
          SpectrumDataType != m_instrumentValues.SpectrumDataTypeDefault;
      }
    }

    /// <summary>
    /// The << spectrum data type >> with properties #IC.default.#SpectrumDataType# of an %ion chromatogram definition% %u=#IC.default##
    /// </summary>
    [Category("Full MS")]
    [DisplayName("Spectrum data type")]
    [DescriptionName("Spectrum data type")]
    [ShowIf("ShowSpectrumDataType")]
    public SpectrumDataType SpectrumDataType
    {
      get { return m_parent.SpectrumDataType; }
      set { m_parent.SpectrumDataType = value; }
    }

    /// <summary>
    /// Reports contents for text printing.
    /// The text contents is based on the % image %caption % and the following tokens:
    /// $TimeRange$, $Microscans$, $Resolution$, $AgcTarget$, $MaxInjectTime$, $MassRange$.
    /// </summary>
    /// <param name="reporter">formated text and symbolic information</param>
    public override void Inform(Reporter reporter)
    {
      // The report looks for the AIF settings in the first compound child; if there is none, or
      // its view is of another type, only the full-scan part is printed.
      FsAifFragmentation fsAifFragmentation = m_parent.CompoundChildren.FirstOrDefault() as FsAifFragmentation;
      FsAifFragmentationView view = null;
      if (fsAifFragmentation != null)
      {
        view = fsAifFragmentation.PropertyContent as FsAifFragmentationView;
      }

      // The calls to push and pop groups put the report rows under headings: runtime goes under
      // General, and polarity plus source energy are printed before the Full MS group starts, so
      // changing the order moves rows into other sections.
      reporter.StackNewGroups(GEN);
      reporter.AddValue("TimeRange", PrometheusElements.Runtime);
      reporter.PopStackNewGroups(GEN);

      reporter.AddValue("Polarity", PrometheusElements.Polarity);
      reporter.AddValue("SourceEnergy", PrometheusElements.SourceEnergy); reporter.PopStackNewGroups(FS);

      reporter.AddValue("Microscans", PrometheusElements.Microscans);
      // The report uses the same token as the visible resolution row, so the value is printed from
      // the choice set the user actually saw.
      reporter.AddValue(HasD20 ? "ResolutionD20" : "Resolution", PrometheusElements.Resolution);
      reporter.AddValue("AgcTarget", PrometheusElements.AgcTarget);
      reporter.AddValue("MaxInjectTime", PrometheusElements.MaxInjectTime);
      reporter.AddValue("MassRange", PrometheusElements.MassRange);
      reporter.AddValue("SpectrumDataType", PrometheusElements.SpectrumDataType);

      if (view != null)
      {
        // AIF rows are reported against the fragmentation child with their own "Aif" tokens, in a
        // separate AIF group after the full-scan rows.
        reporter.PopStackNewGroups(AIF);
        reporter.AddValue(fsAifFragmentation, "MicroscansAif", PrometheusElements.Microscans);
        reporter.AddValue(fsAifFragmentation, HasD20 ? "ResolutionD20Aif" : "ResolutionAif", PrometheusElements.Resolution);
        reporter.AddValue(fsAifFragmentation, "AgcTargetAif", PrometheusElements.AgcTarget);
        reporter.AddValue(fsAifFragmentation, "MaxInjectTimeAif", PrometheusElements.MaxInjectTime);
        reporter.AddValue(fsAifFragmentation, "HcdEnergyAif", PrometheusElements.HcdEnergy);
        reporter.AddValue(fsAifFragmentation, "MassRangeAif", PrometheusElements.MassRange);
        reporter.AddValue(fsAifFragmentation, "SpectrumDataTypeAif", PrometheusElements.SpectrumDataType);
      }
    }

    [Browsable(false)]
    public override PrometheusAction Node
    {
      get { return m_parent; }
    }
  }
}
