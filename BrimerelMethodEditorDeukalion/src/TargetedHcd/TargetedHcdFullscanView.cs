using System;
using System.ComponentModel;
using System.Linq;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Generic.Editors;


namespace Brimerel.MethodEditor.Deukalion.TargetedHcd
{
    /// <summary>
    /// TM and GEN share the same text, so both sort keys name one category and the general group is
    /// listed before the MS² group.
    /// </summary>
    [CategorySort(TM + ";" + GEN + ";" + MS2)]
    internal class TargetedHcdFullscanView : PrometheusActionView
    {
        #region constants
        private const string TM = "General";
        private const string GEN = "General";
        private const string MS2 = "MS²";
        #endregion constants

        #region constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent">The link node this view belongs to.</param>
        internal TargetedHcdFullscanView(TargetedHcdFullscan parent)
        {
            // Store reference to parent
            m_parent = parent;

            // Store reference to the instrument values
            m_instrumentValues = m_parent.InstrumentValues;

            // Bounds are passed as delegates wrapped in ValueProxy, so the presenter reads the
            // current instrument values each time rather than those at construction.
            m_massFactory = new MassRangePresenterWithLowerCutOff(new ValueProxy(MassRangeMinimum),
            new ValueProxy(MassRangeMaximum),
            new ValueProxy(IsolationRangeMinimumCutOff),
            new ValueProxy(MinimumRangeWidth),
                m_instrumentValues.MassRangeFractionsRange,
                m_instrumentValues.MassRangeRatioMaximum, true);
            // Runtime runs from zero to the method time maximum, shown with two decimals in
            // minutes, and may not be shorter than the minimum scan event duration.
            m_timeFactory = m_parent.Toolbox.CreateTimeRangePresenter(
                0, m_instrumentValues.MethodTimeMaximum, 2,
                m_instrumentValues.ScanEventTimeMinimumDuration, false, "min");
        }

        /// <summary>
        /// Get minimum value
        /// </summary>
        /// <returns>Property value.</returns>
        [Browsable(false)]
        private decimal MassRangeMinimum()
        {
            return m_instrumentValues.MassRangeMinimum;
        }

        /// <summary>
        /// Get maximum value
        /// </summary>
        /// <returns>Property value.</returns>
        [Browsable(false)]
        private decimal MassRangeMaximum()
        {
            return m_instrumentValues.MassRangeMaximum;
        }

        /// <summary>
        /// Get minimum value
        /// </summary>
        /// <returns>Property value.</returns>
        [Browsable(false)]
        private decimal IsolationRangeMinimumCutOff()
        {
            return m_instrumentValues.IsolationRangeMinimumCutOff;
        }

        /// <summary>
        /// Get maximum value
        /// </summary>
        /// <returns>Property value.</returns>
        [Browsable(false)]
        private decimal MinimumRangeWidth()
        {
            return m_instrumentValues.IsolationRangeMinimumSpan;
        }

        /// <summary>
        /// Recheck that all variables are within allowed ranges.
        /// </summary>
        internal void Recheck()
        {
            // Mass range is checked in the overall view

            m_parent.IsolationRange.End = Math.Min(Math.Max(m_parent.IsolationRange.End,
                IsolationWindowMinimum), IsolationWindowMaximum);

            // The off sentinel is kept as is and never clamped; any other value is limited to the
            // instrument minimum and to the lesser of the scan's mass range end and the instrument
            // maximum.
            m_parent.DdFirstMass = m_parent.DdFirstMass == m_instrumentValues.DdFirstMassOff
                ? m_instrumentValues.DdFirstMassOff
                : Math.Min(Math.Max(m_parent.DdFirstMass, DdFirstMassMinimum),
                    DdFirstMassMaximum);

            // Clamps to the symmetric band from the negated instrument maximum to the maximum, so
            // a stored 5 with a maximum of 2 becomes 2 and -5 becomes -2.
            m_parent.IsolationOffset = Math.Max(Math.Min(m_parent.IsolationOffset,
                IsolationOffsetMaximum), IsolationOffsetMinimum);
        }
        #endregion constructor

        #region properties
        #region object
        /// <summary>
        /// Get time range, [min]
        /// </summary>
        [Category(GEN),
        DisplayName("Runtime"),
        DescriptionName("Runtime")]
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
        /// Get/set polarity of the instrument.
        /// </summary>
        [Category(GEN),
        DisplayName("Polarity"),
        DescriptionName("Polarity")]
        public InstrumentPolarity Polarity
        {
            get
            {
                return m_parent.Polarity;
            }
            set
            {
                m_parent.Polarity = value;
            }
        }

        /// <summary>
        /// Get boolean that is true if the in-source CID energy is to be shown.
        /// </summary>
        [Browsable(false)]
        internal Boolean ShowSourceEnergy
        {
            get
            {
                // Hidden for ordinary users while the energy is zero or unset; service users
                // always see it, and a nonzero value stays visible so it cannot be silently
                // carried along.
                return SourceEnergy > 0 || m_parent.UserRole == UserRole.Advanced;
            }
        }

        /// <summary>
        /// Get/set in-source collision energy.
        /// </summary>
        [Category(GEN),
        DisplayName("In-source CID"),
        DescriptionName("In-source CID"),
        NumericCheck("0", "100", 1, Units = "eV"),
        ShowIf("ShowSourceEnergy")]
        public decimal? SourceEnergy
        {
            get
            {
                // A missing energy reads as zero, so the grid and the visibility check never see
                // null.
                return m_parent.SourceEnergy ?? 0m;
            }
            set
            {
                m_parent.SourceEnergy = value;
            }
        }

        /// <summary>
        /// Get boolean that is true if dynamic RT should be shown.
        /// </summary>
        [Browsable(false)]
        public Boolean DynamicRtVisible
        {
            get
            {
                // Only instruments that support dynamic RT can show it, and there only when it is
                // on or the user has the service role.
                return m_parent.IsDynamicRtInstrument &&
                    (m_parent.DynamicRt == OnOffType.On || m_parent.UserRole == UserRole.Advanced);
            }
        }

        /// <summary>
        /// Get/set dynamic RT property of TargetedHcd.
        /// </summary>
        [Category(GEN),
        DisplayName("Dynamic RT"),
        DescriptionName("Dynamic RT"),
        ShowIf("DynamicRtVisible")]
        public OnOffType DynamicRt
        {
            get
            {
                return m_parent.DynamicRt;
            }
            set
            {
                m_parent.DynamicRt = value;
            }
        }

        /// <summary>
        /// Get maximum of the default charge state depending on the instrument.
        /// </summary>
        [Browsable(false)]
        public decimal DefaultChargeStateMaximum
        {
            get
            {
                return m_instrumentValues.DefaultChargeStateMaximum;
            }
        }

        /// <summary>
        /// Get/set default charge state of the ions.
        /// </summary>
        [Category(GEN),
        DisplayName("Default charge state"),
        DescriptionName("Default charge state"),
        NumericCheck("1", "DefaultChargeStateMaximum", 0)]
        public int DefaultChargeState
        {
            get
            {
                return m_parent.DefaultChargeState;
            }
            set
            {
                m_parent.DefaultChargeState = value;
            }
        }

        /// <summary>
        /// Get/set inclusion type.
        /// </summary>
        [Category(GEN),
        DisplayName("Inclusion"),
        DescriptionName("Inclusion"),
        NumericSelection("0", "―"),
        NumericSelection("1", "on"),
        ReadOnly(true)]
        public int Inclusion
        {
            get
            {
                return m_parent.Inclusion;
            }
            set
            {
                m_parent.Inclusion = value;
            }
        }

        /// <summary>
        /// Get boolean that is true if microscans should be shown.
        /// </summary>
        [Browsable(false)]
        internal Boolean ShowMicroscans
        {
            get
            {
                // Microscans stay hidden at the default of one unless the user has the service
                // role.
                return Microscans > 1 || m_parent.UserRole == UserRole.Advanced;
            }
        }

        /// <summary>
        /// Get/set number of microscans.
        /// </summary>
        [Category(MS2),
        DisplayName("Microscans"),
        DescriptionName("Microscans"),
        NumericCheck("1", "10", 0),
        ShowIf("ShowMicroscans")]
        public int Microscans
        {
            get
            {
                return m_parent.Microscans;
            }
            set
            {
                m_parent.Microscans = value;
            }
        }

        /// <summary>
        /// Gets or sets the fragment resolution (when instrument has no D20).
        /// </summary>                                
        [Category(MS2),
        DisplayName("Resolution"),
        DescriptionName("Resolution"),
        NumericSelection(17500L, "{0:N0}"),
        NumericSelection(35000L, "{0:N0}"),
        NumericSelection(70000L, "{0:N0}"),
        NumericSelection(140000L, "{0:N0}"),
        NumericSelection(280000L, "{0:N0}", If="HasEnhancedResolution"),
        ShowIf("HasD20", ShowIfComparison.NotEqual, "1")]
        public decimal Resolution
        {
            get
            {
                return m_parent.Resolution;
            }
            set
            {
                // The grid offers only whole-number selections, so the cast to int drops no
                // fraction for any listed value.
                m_parent.Resolution = (int)value;
            }
        }

        /// <summary>
        /// Gets or sets the fragment resolution (when instrument has a D20).
        /// </summary>                                
        [Category(MS2),
        DisplayName("Resolution"),
        DescriptionName("Resolution"),
        NumericSelection(7500L, "{0:N0}", If="HasLetterbox"),
        NumericSelection(15000L, "{0:N0}"),
        NumericSelection(30000L, "{0:N0}"),
        NumericSelection(45000L, "{0:N0}"),
        NumericSelection(60000L, "{0:N0}"),
        NumericSelection(120000L, "{0:N0}"),
        NumericSelection(240000L, "{0:N0}"),
        ShowIf("HasD20", ShowIfComparison.Equal, "1")]
        public decimal ResolutionD20
        {
            get
            {
                return m_parent.Resolution;
            }
            set
            {
                // Shares the stored resolution with Resolution; only one of the two is visible,
                // depending on HasD20.
                m_parent.Resolution = (int)value;
            }
        }

                /// <summary>
        /// Get/set target value for Automatic Gain Control.
        /// </summary>
        [Category(MS2),
        DisplayName("AGC target"),
        DescriptionName("AGC target"),
        NumericSelection(20000L, "{0:0e0}"),
        NumericSelection(50000L, "{0:0e0}"),
        NumericSelection(100000L, "{0:0e0}"),
        NumericSelection(200000L, "{0:0e0}"),
        NumericSelection(500000L, "{0:0e0}"),
        NumericSelection(1000000L, "{0:0e0}"),
        NumericSelection(3000000L, "{0:0e0}"),
        NumericSelection(5000000L, "{0:0e0}")]
        public int AgcTarget
        {
            get
            {
                return m_parent.AgcTarget;
            }
            set
            {
                m_parent.AgcTarget = value;
            }
        }

        /// <summary>
        /// Get maximum of maximum value of IT.
        /// </summary>
        [Browsable(false)]
        internal decimal MaxInjectTimeMaximum
        {
            get
            {
                return m_instrumentValues.MaxInjectTimeMaximum;
            }
        }

        /// <summary>
        /// Get/set maximum value of IT.
        /// </summary>
        [Category(MS2),
        DisplayName("Maximum IT"),
        DescriptionName("Maximum IT"),
        NumericCheck("1", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000")]
        public decimal MaxInjectTime
        {
            get
            {
                return m_parent.MaxInjectTime;
            }
            set
            {
                m_parent.MaxInjectTime = value;
            }
        }

        /// <summary>
        /// Get boolean that is true if loop count should be shown.
        /// </summary>
        [Browsable(false)]
        internal Boolean ShowLoopCount
        {
            get
            {
                // Loop count is hidden at one for non-service users; the repaint on change updates
                // the dependent visibility.
                return Loop_Count > 1 || m_parent.UserRole == UserRole.Advanced;
            }
        }

        /// <summary>
        /// Get/set loop count.
        /// </summary>
        [Category(MS2),
        DisplayName("Loop count"),
        DescriptionName("Loop count"),
        NumericCheck("1", "100", 0),
        ShowIf("ShowLoopCount"),
        RefreshProperties(RefreshProperties.Repaint)]
        public int Loop_Count
        {
            get
            {
                return m_parent.Loop_Count;
            }
            set
            {
                m_parent.Loop_Count = value;
            }
        }

        /// <summary>
        /// Get boolean that is true if the MSX count should be shown.
        /// </summary>
        [Browsable(false)]
        internal Boolean ShowMsxCount
        {
            get
            {
                // Controls visibility of both MSX count and the isochronous injection setting.
                return MsxCount > 1 || m_parent.UserRole == UserRole.Advanced;
            }
        }

        /// <summary>
        /// Get maximum of MSX count.
        /// </summary>
        [Browsable(false)]
        internal Int32 MsxCountMaximum
        {
            get
            {
                return m_instrumentValues.MsxCountMaximum;
            }
        }

        /// <summary>
        /// Get/set MSX count.
        /// </summary>
        [Category(MS2),
        DisplayName("MSX count"),
        DescriptionName("MSX count"),
        NumericCheck("1", "MsxCountMaximum", 0),
        ShowIf("ShowMsxCount")]
        public int MsxCount
        {
            get
            {
                return m_parent.MsxCount;
            }
            set
            {
                m_parent.MsxCount = value;
            }
        }

        /// <summary>
        /// Get/set isochronous injection property of MSX.
        /// </summary>
        [Category(MS2),
        DisplayName("MSX isochronous ITs"),
        DescriptionName("MSX isochronous ITs"),
        NumericSelection("0", "―"),
        NumericSelection("1", "on"),
        ShowIf("ShowMsxCount")]
        public int MsxIsochronousInjections
        {
            get
            {
                return m_parent.MsxIsochronousInjections;
            }
            set
            {
                m_parent.MsxIsochronousInjections = value;
            }
        }

        /// <summary>
        /// Gets the minimum approachable value of the isolation window.
        /// </summary>
        [Browsable(false)]
        public decimal IsolationWindowMinimum
        {
            get
            {
                // The lower bound never exceeds the mass range width, so a scan narrower than the
                // minimum span still gets a bound that is not above the upper one.
                return Math.Min(m_parent.MassRange.Width, m_instrumentValues.IsolationRangeMinimumSpan);
            }
        }

        /// <summary>
        /// Gets the maximum approachable value of the isolation window.
        /// </summary>
        [Browsable(false)]
        public decimal IsolationWindowMaximum
        {
            get
            {
                // The upper bound is the smaller of the mass range width and the extended maximum;
                // with a width of 200 and an extended maximum of 400 the window can be at most
                // 200.
                return Math.Min(m_parent.MassRange.Width, m_instrumentValues.IsolationWindowExtendedMaximum);
            }
        }

        /// <summary>
        /// Gets/sets the isolation window.
        /// </summary>
        [Category(MS2),
        DisplayName("Isolation window"),
        DescriptionName("Isolation window"),
        NumericCheck("IsolationWindowMinimum", "IsolationWindowMaximum", 1, Units = "m/z"),
        RefreshProperties(RefreshProperties.Repaint)]
        public decimal IsolationWindow
        {
            get
            {
                return m_parent.IsolationRange.End;
            }
            set
            {
                m_parent.IsolationRange.End = value;
            }
        }

        /// <summary>
        /// Gets the minimum approachable value of the isolation offset.
        /// </summary>
        [Browsable(false)]
        public decimal IsolationOffsetMinimum
        {
            get
            {
                return -m_instrumentValues.IsolationOffsetMaximum;
            }
        }

        /// <summary>
        /// Gets the maximum approachable value of the isolation offset.
        /// </summary>
        [Browsable(false)]
        public decimal IsolationOffsetMaximum
        {
            get
            {
                return m_instrumentValues.IsolationOffsetMaximum;
            }
        }

        /// <summary>
        /// Get boolean that is true if the isolation offset should be shown.
        /// </summary>
        [Browsable(false)]
        private bool ShowIsolationOffset
        {
            get
            {
                // Hidden only while the offset is exactly zero and the user is not in the service
                // role.
                return IsolationOffset != 0 || m_parent.UserRole == UserRole.Advanced;
            }
        }

        /// <summary>
        /// Gets/sets the isolation offset.
        /// </summary>
        [Category(MS2),
        DisplayName("Isolation offset"),
        DescriptionName("Isolation offset"),
        NumericCheck("IsolationOffsetMinimum", "IsolationOffsetMaximum", 1, Units = "m/z"),
        ShowIf("ShowIsolationOffset")]
        public decimal IsolationOffset
        {
            get
            {
                return m_parent.IsolationOffset;
            }
            set
            {
                m_parent.IsolationOffset = value;
            }
        }

        /// <summary>
        /// Get minimal value of FDD first mass.
        /// </summary>
        [Browsable(false)]
        public decimal DdFirstMassMinimum
        {
            get
            {
                return m_instrumentValues.DdFirstMassMinimum;
            }
        }

        /// <summary>
        /// Get maximum value of FDD first mass.
        /// </summary>
        [Browsable(false)]
        public decimal DdFirstMassMaximum
        {
            get
            {
                return Math.Min(m_parent.MassRange.End, m_instrumentValues.DdFirstMassMaximum);
            }
        }
        
        /// <summary>
        /// Get/set FDD first mass.
        /// </summary>
        [Category(MS2),
        DisplayName("Fixed first mass"),
        DescriptionName("Fixed first mass"),
        NumericCheck("DdFirstMassMinimum", "DdFirstMassMaximum", 1,
        Substitutes = "―=0;=0;dynamic first mass=0", Units = "m/z")]
        public decimal DdFirstMassMsMs
        {
            get
            {
                return m_parent.DdFirstMass;
            }
            set
            {
                m_parent.DdFirstMass = value;
            }
        }

        /// <summary>
        /// Get default value of the HCD parameter.
        /// </summary>
        [Browsable(false)]
        internal Decimal DefaultValueHcd
        {
            get
            {
                // Default collision energy used when a new value is created through the energy
                // editor.
                return TargetedHcdFullscan.DefaultNce;
            }
        }

        /// <summary>
        /// Get/set (N)CE / stepped (N)CE.
        /// </summary>
        [Category(MS2),
        DisplayName("(N)CE / stepped (N)CE"),
        DescriptionName("(N)CE / stepped (N)CE", typeof(DeukalionDescriptions)),
        RefreshProperties(RefreshProperties.Repaint),
        DefaultValueFor(typeof(Decimal), "DefaultValueHcd", Indirect= true),
        Editor(typeof(CollisionEnergyEditor), typeof(System.Drawing.Design.UITypeEditor)),
        Editor(typeof(Deukalion.Editors.CollisionEnergyConverter), typeof(TypeConverter)),
        ShowIf("HasLabileCompoundSupport", ShowIfComparison.NotEqual, "True")]
        public CollisionEnergies HcdEnergy
        {
            get
            {
                // HcdEnergy and HcdEnergyLow read and write the same stored energies and differ
                // only in converter and visibility.
                return m_parent.HcdEnergies;
            }
            set
            {
                m_parent.HcdEnergies = value;
            }
        }

        /// <summary>
        /// Get/set low (N)CE / stepped (N)CE.
        /// </summary>
        [Category(MS2),
        DisplayName("(N)CE / stepped (N)CE"),
        DescriptionName("(N)CE / stepped (N)CE", typeof(DeukalionDescriptions)),
        RefreshProperties(RefreshProperties.Repaint),
        DefaultValueFor(typeof(Decimal), "DefaultValueHcd", Indirect= true),
        Editor(typeof(CollisionEnergyEditor), typeof(System.Drawing.Design.UITypeEditor)),
        Editor(typeof(Deukalion.Editors.LowCollisionEnergyConverter), typeof(TypeConverter)),
        ShowIf("HasLabileCompoundSupport")]
        public CollisionEnergies HcdEnergyLow
        {
            get
            {
                return m_parent.HcdEnergies;
            }
            set
            {
                m_parent.HcdEnergies = value;
            }
        }

        /// <summary>
        /// Get boolean that is true if spectrum data type should be shown.
        /// </summary>
        [Browsable(false)]
        internal Boolean ShowSpectrumDataType
        {
            get
            {
                // Shown to service users or whenever the type differs from the instrument default.
                return m_parent.UserRole == UserRole.Advanced || SpectrumDataType != m_instrumentValues.SpectrumDataTypeDefault;
            }
        }

        [Category(MS2),
        DisplayName("Spectrum data type"),
        DescriptionName("Spectrum data type"),
        ShowIf("ShowSpectrumDataType")]
        public SpectrumDataType SpectrumDataType
        {
            get
            {
                return m_parent.SpectrumDataType;
            }
            set
            {
                m_parent.SpectrumDataType = value;
            }
        }
        #endregion object
        #endregion properties

        #region PrometheusActionView methods
        /// <summary>
        /// Inform the reporter which properties are relevant.
        /// </summary>
        /// <param name="reporter">The reporter class to collect information about parameters.</param>
        public override void Inform(Reporter reporter)
        {
            #region General
            reporter.StackNewGroups(GEN);
            // Runtime is reported inside its own pushed general group, which is popped before the
            // remaining general entries.
            reporter.AddValue("TimeRange", PrometheusElements.Runtime);
            reporter.PopStackNewGroups(GEN);
            reporter.AddValue("Polarity", PrometheusElements.Polarity);
            reporter.AddValue("SourceEnergy", PrometheusElements.SourceEnergy);

            if (m_parent.IsDynamicRtInstrument)
            {
                reporter.AddValue("DynamicRt", PrometheusElements.DynamicRt);
            }

            reporter.AddValue("DefaultChargeState", PrometheusElements.DefaultChargeState, 1m, DefaultChargeStateMaximum);
            // Inclusion is left out of reports that support CFR 21.
            if (!reporter.SupportsCfr21)
            {
                reporter.AddValue("Inclusion", PrometheusElements.Inclusion);
            }
            #endregion General

            #region MS2
            // Switches the report into the MS² group for the remaining fragmentation settings.
            reporter.PopStackNewGroups(MS2);
            reporter.AddValue("Microscans", PrometheusElements.Microscans);
            // Reports whichever resolution property is visible for this instrument, matching the
            // ShowIf on Resolution and ResolutionD20, so the report lists exactly one of them.
            reporter.AddValue(HasD20 ? "ResolutionD20" : "Resolution", PrometheusElements.Resolution);
            reporter.AddValue("AgcTarget", PrometheusElements.AgcTarget);
            reporter.AddValue("MaxInjectTime", PrometheusElements.MaxInjectTime);
            reporter.AddValue("Loop_Count", PrometheusElements.Loop_Count);
            reporter.AddValue("MsxCount", PrometheusElements.MsxCount, 1m, MsxCountMaximum);
            reporter.AddValue("MsxIsochronousInjections", PrometheusElements.MsxIsochronousInjections);

            // The isolation window is reported with its current and backup ends and the current
            // derived bounds, so the report can compare against the backup value within the same
            // limits the grid enforces.
            reporter.AddValue(this, "IsolationWindow",
                m_parent.IsolationRange.End,
                m_parent.IsolationRangeBackup.End,
                IsolationWindowMinimum, IsolationWindowMaximum);
            reporter.AddValue("IsolationOffset", PrometheusElements.IsolationOffset,
                IsolationOffsetMinimum, IsolationOffsetMaximum);
            reporter.AddValue("DdFirstMassMsMs", PrometheusElements.DdFirstMass);
            // Reports the same energy property the grid shows, picked by labile compound support
            // as in the ShowIf attributes on HcdEnergy and HcdEnergyLow.
            reporter.AddValue(HasLabileCompoundSupport ? "HcdEnergyLow" : "HcdEnergy", PrometheusElements.HcdEnergy);
            reporter.AddValue("SpectrumDataType", PrometheusElements.SpectrumDataType);
            #endregion MS2
        }

        /// <summary>
        /// Return the node for this view.
        /// </summary>
        [Browsable(false)]
        public override PrometheusAction Node
        {
            get
            {
                return m_parent;
            }
        }
        #endregion PrometheusActionView methods

        #region fields
        /// <summary>
        /// Stores the parent to which this view belongs.
        /// </summary>
        private TargetedHcdFullscan m_parent;

        /// <summary>
        /// Represents the mass range presenter.
        /// </summary>
        private IUiRange m_massFactory;

        /// <summary>
        /// Represents the TimeRange value in an IUiRange format.
        /// </summary>
        private IUiRange m_timeFactory;

        /// <summary>
        /// Stores the instrument values.
        /// </summary>
        private InstrumentValues m_instrumentValues;
        #endregion fields
    }
}
