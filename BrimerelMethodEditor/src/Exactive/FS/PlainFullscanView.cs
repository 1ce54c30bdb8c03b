using System.ComponentModel;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.PropertyGrids;

namespace Brimerel.MethodEditor.Exactive.FS
{
  /// <summary>
  /// The % Full scan % % TM %  % Exact % 
  /// % Prometheus ">View<" TM % % experiment %
  /// TM %
  /// </summary>
  [CategorySort(PlainFullscanView.TM + ";" + PlainFullscanView.GEN + ";" + PlainFullscanView.FS)]
  internal class PlainFullscanView : PrometheusActionView
  {
    /// <summary>
    /// TM and GEN are both "General"; they must match for runtime and polarity to share a heading
    /// with the other general rows.
    /// </summary>
    private const string TM = "General";
    private const string GEN = "General";
    private const string FS = "Full MS";

    private PlainFullscan m_parent;

    private IUiRange m_massFactory;
    private IUiRange m_timeFactory;
    private InstrumentValues m_instrumentValues;

    internal PlainFullscanView(PlainFullscan parent)
    {
      m_parent = parent;

      m_instrumentValues = m_parent.InstrumentValues;

      // The limits are given as ValueProxy delegates, so the presenter reads the current
      // instrument values whenever it builds a range.
      m_massFactory = new MassRangePresenterWithLowerCutOff(
          new ValueProxy(MassRangeMinimum),
          new ValueProxy(MassRangeMaximum),
          new ValueProxy(IsolationRangeMinimumCutOff),
          new ValueProxy(MinimumRangeWidth),
          m_instrumentValues.MassRangeFractionsRange,
          m_instrumentValues.MassRangeRatioMaximum,
          true);

      // Runtime is shown in minutes with two decimals, from 0 to the method maximum, and is never
      // shorter than the minimum scan-event duration.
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
    /// The plain full scan's minimum width is the isolation minimum span alone, unlike the FS/AIF
    /// view, which adds the switching span and the epsilon.
    /// </summary>
    [Browsable(false)]
    private decimal MinimumRangeWidth()
    {
      return m_instrumentValues.IsolationRangeMinimumSpan;
    }

    /// <summary>
    /// The << run time >> with properties #Runtime# of an %experiment% #TM#.
    /// </summary>
    [Category("General")]
    [DisplayName("Runtime")]
    [DescriptionName("Runtime")]
    [Lend(typeof(PlainFullscanView), ParentCollect = true)]
    public IUiRange TimeRange
    {
      get 
      {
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
    [Lend(typeof(PlainFullscanView), ParentCollect = true)]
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
        // A nonzero in-source CID stays visible to every user; a zero value is shown only to
        // advanced users.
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
    [Lend(typeof(PlainFullscanView), ParentCollect = true)]
    [NumericCheck("0", "100", 1, Units = "eV")]
    [ShowIf("ShowSourceEnergy")]
    public decimal? SourceEnergy
    {
      // The getter shows null as 0, while the setter still passes null through to the parent.
      get { return m_parent.SourceEnergy ?? 0m; }
      set { m_parent.SourceEnergy = value; }
    }

    [Browsable(false)]
    internal bool ShowMicroscans
    {
      // Microscans are hidden only at the default of 1 for a user who is not advanced.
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
    [Lend(typeof(PlainFullscanView), ParentCollect = true)]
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
    [Lend(typeof(PlainFullscanView), ParentCollect = true)]
    [NumericSelection(17500, "{0:N0}")]
    [NumericSelection(35000, "{0:N0}")]
    [NumericSelection(70000, "{0:N0}")]
    [NumericSelection(140000, "{0:N0}")]
    [NumericSelection(280000, "{0:N0}", If = "HasEnhancedResolution")]
    [ShowIf("HasD20", ShowIfComparison.NotEqualTo, "1")]
    public decimal Resolution
    {
      get { return (decimal)m_parent.Resolution; }
      // The setter casts the decimal to int for the parent, which drops any fraction; every
      // offered choice is whole.
      set { m_parent.Resolution = (int)value; }
    }

    /// <summary>
    /// The two resolution rows have opposite HasD20 conditions, so exactly one shows, and both
    /// write the same parent value.
    /// </summary>
    [Category("Full MS")]
    [DisplayName("Resolution")]
    [DescriptionName("Resolution")]
    [NumericSelection(15000, "{0:N0}")]
    [NumericSelection(30000, "{0:N0}")]
    [NumericSelection(60000, "{0:N0}")]
    [NumericSelection(120000, "{0:N0}")]
    [NumericSelection(240000, "{0:N0}")]
    [Lend(typeof(PlainFullscanView), ParentCollect = true)]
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
    /// is usually smaller than the "/maximum/ %ion injection time% #TM#.
    /// </summary>
    [Category("Full MS")]
    [DisplayName("AGC target")]
    [DescriptionName("AGC target")]
    [NumericSelection(500000, "{0:0e0}")]
    [NumericSelection(1000000, "{0:0e0}")]
    [NumericSelection(3000000, "{0:0e0}")]
    [NumericSelection(5000000, "{0:0e0}")]
    [Lend(typeof(PlainFullscanView), ParentCollect = true)]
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
    [Lend(typeof(PlainFullscanView), ParentCollect = true)]
    public decimal MaxInjectTime
    {
      get { return m_parent.MaxInjectTime; }
      set { m_parent.MaxInjectTime = value; }
    }

    /// <summary>
    /// The % association %with the properties %m_z% of a scan range #TM% %u=ML.MaSsRaNgEmIn% and ML.MaSsRaNgEmAx or
    /// precursor ion selection window #TM% %u=#IC.default.IsolationWindow#
    /// </summary>
    [Category("Full MS")]
    [DisplayName("Scan range")]
    [DescriptionName("Scan range")]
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
    [Lend(typeof(PlainFullscanView), ParentCollect = true)]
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
      // Runtime sits in the General group, polarity and source energy follow, and the Full MS
      // group opens before microscans; reordering these calls moves rows into other sections.
      reporter.StackNewGroups(GEN);
      reporter.AddValue("TimeRange", PrometheusElements.Runtime);
      reporter.PopStackNewGroups(GEN);
      reporter.AddValue("Polarity", PrometheusElements.Polarity);
      reporter.AddValue("SourceEnergy", PrometheusElements.SourceEnergy); reporter.PopStackNewGroups(FS);

      reporter.AddValue("Microscans", PrometheusElements.Microscans);
      reporter.AddValue(HasD20 ? "ResolutionD20" : "Resolution", PrometheusElements.Resolution);
      reporter.AddValue("AgcTarget", PrometheusElements.AgcTarget);
      reporter.AddValue("MaxInjectTime", PrometheusElements.MaxInjectTime);
      reporter.AddValue("MassRange", PrometheusElements.MassRange);
      reporter.AddValue("SpectrumDataType", PrometheusElements.SpectrumDataType);
    }

    [Browsable(false)]
    public override PrometheusAction Node
    {
      get { return m_parent; }
    }
  }
}
