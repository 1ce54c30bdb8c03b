/*
 * Shows the settings of an NlTriggerFullscan action as property-grid entries and writes the method
 * report for the full scan and its AIF and MS² parts. Each browsable property reads and writes the
 * parent action directly, so the view keeps no copies of setting values; it holds only the two
 * range presenters and the instrument limits. The ShowIf and NumericCheck attributes name internal
 * properties by string, so those members must keep their names. Inform takes the first compound
 * child as the AIF part and the first ordinary child as the MS² part, and reports each of those
 * sections only when that part and its view are found.
 */
using System.ComponentModel;
using Brimerel.MethodEditor.Deukalion.Editors;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using System.Linq;

namespace Brimerel.MethodEditor.Deukalion.NlTrigger
{
    /// <summary>
    /// The category order uses the same texts as the constants below, separated by semicolons; TM
    /// and GEN hold the same text, so properties tagged with either land in one category.
    /// </summary>
    [CategorySort("General;General;Full MS;AIF;MS²;dd Settings")]

    internal class NlTriggerFullscanView : PrometheusActionView
    {
        internal const string TM = "General";
        internal const string GEN = "General";
        internal const string FS = "Full MS";
        internal const string AIF = "AIF";
        internal const string MS2 = "MS²";
        internal const string DD = "dd Settings";

        #region Variables and Constructor

        /// <summary>
        /// Every browsable property delegates to this action, so a change made in the grid goes
        /// straight into the method data.
        /// </summary>
        private NlTriggerFullscan m_parent;

        private IUiRange m_massFactory;
        private IUiRange m_timeFactory;

        private InstrumentValues m_instrumentValues;

        /// <summary>
        /// Used only by Inform, to turn the MS² part's charge exclusion masks into text for the
        /// report.
        /// </summary>
        private ChargeSetConverter m_chargeStateConverter = new ChargeSetConverter();

        internal NlTriggerFullscanView(NlTriggerFullscan parent)
        {
            m_parent = parent;

            m_instrumentValues = m_parent.InstrumentValues;

            // The limit methods below are passed as delegates wrapped in ValueProxy, not as
            // numbers, and the fraction range and ratio maximum come straight from the instrument
            // values.
            m_massFactory = new MassRangePresenterWithLowerCutOff(
                new ValueProxy(MassRangeMinimum),
                new ValueProxy(MassRangeMaximum),
                new ValueProxy(IsolationRangeMinimumCutOff),
                new ValueProxy(MinimumRangeWidth),
                m_instrumentValues.MassRangeFractionsRange,
                m_instrumentValues.MassRangeRatioMaximum,
                supportCenterWidth: true);

            // The runtime presenter spans from 0 up to the instrument's maximum method time, uses
            // the minimum scan event duration from the instrument values and shows its values in
            // minutes.
            m_timeFactory = m_parent.Toolbox.CreateTimeRangePresenter(0m, m_instrumentValues.MethodTimeMaximum, 2, m_instrumentValues.ScanEventTimeMinimumDuration, false, "min", null, null);
        }
        #endregion

        #region Limits
        /// <summary>
        /// Hidden from the grid; it serves only as a delegate source for the mass range presenter,
        /// as do the next three methods.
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
        /// The smallest allowed scan range width is the switching span plus the epsilon; for
        /// example a span of 1 and an epsilon of 0.01 give 1.01.
        /// </summary>
        [Browsable(false)]
        private decimal MinimumRangeWidth()
        {
            return m_instrumentValues.IsolationRangeSwitchingSpan + m_instrumentValues.MassRangeEpsilonRange;
        }
        #endregion

        #region GUI
        [Category(TM)]
        [DisplayName("Runtime")]
        [DescriptionName("Runtime")]
        public IUiRange TimeRange
        {
            get
            {
                // A new presenter view is built over the parent's Runtime on each read, so the
                // grid always shows the current stored value.
                return m_timeFactory.CreateFrom(m_parent.Runtime);
            }

            set
            {
                // Set copies the edited values into the parent's existing runtime range object
                // instead of replacing that reference.
                m_parent.Runtime.Set(value);
            }
        }


        [Category(TM)]
        [DisplayName("Polarity")]
        [DescriptionName("Polarity")]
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


        [Browsable(false)]
        internal bool ShowSourceEnergy
        {
            get
            {
                // Shown to advanced users always, and to anyone else only when a non-zero energy
                // is set; for example a basic user sees the field at 10 but not at 0.
                return SourceEnergy > 0 || m_parent.UserRole == UserRole.Advanced;
            }
        }


        [Category(GEN)]
        [DisplayName("In-source CID")]
        [DescriptionName("In-source CID")]
        [NumericCheck("0", "100", 1, Units = "eV")]
        [ShowIf("ShowSourceEnergy")]
        public decimal? SourceEnergy
        {
            get
            {
                decimal? sourceEnergy = m_parent.SourceEnergy;
                // A missing energy is shown as 0, so this getter never returns null and
                // ShowSourceEnergy treats an unset value as zero.
                return (sourceEnergy != null) ? sourceEnergy : 0m;
            }
            set
            {
                m_parent.SourceEnergy = value;
            }
        }


        [Browsable(false)]
        internal bool ShowMicroscans
        {
            get
            {
                // With the usual single microscan the field is hidden from non-advanced users; a
                // value of 2 or more makes it visible to everyone.
                return Microscans > 1 || m_parent.UserRole == UserRole.Advanced;
            }
        }


        [Category(FS)]
        [DisplayName("Microscans")]
        [DescriptionName("Microscans")]
        [NumericCheck("1", "10", 0)]
        [ShowIf("ShowMicroscans")]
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
        /// Two resolution properties share the parent's one Resolution value; HasD20 decides which
        /// of them is visible, and each offers its own list of choices, with 280000 listed only
        /// when HasEnhancedResolution holds.
        /// </summary>
        [Category(FS)]
        [DisplayName("Resolution")]
        [DescriptionName("Resolution")]
        [NumericSelection(17500L, "{0:N0}")]
        [NumericSelection(35000L, "{0:N0}")]
        [NumericSelection(70000L, "{0:N0}")]
        [NumericSelection(140000L, "{0:N0}")]
        [NumericSelection(280000L, "{0:N0}", If = "HasEnhancedResolution")]

        [ShowIf("HasD20", ShowIfComparison.NotEqual, "1")]
        public decimal Resolution
        {
            get
            {
                return (decimal)m_parent.Resolution;
            }
            set
            {
                // The grid hands back a decimal, but every listed choice is a whole number, so the
                // cast to int loses nothing for them.
                m_parent.Resolution = (int)value;
            }
        }


        /// <summary>
        /// The alternative list shown when HasD20 equals "1"; 7500 is offered only when
        /// HasLetterbox holds.
        /// </summary>
        [Category(FS)]
        [DisplayName("Resolution")]
        [DescriptionName("Resolution")]
        [NumericSelection(7500L, "{0:N0}", If = "HasLetterbox")]
        [NumericSelection(15000L, "{0:N0}")]
        [NumericSelection(30000L, "{0:N0}")]
        [NumericSelection(45000L, "{0:N0}")]
        [NumericSelection(60000L, "{0:N0}")]
        [NumericSelection(120000L, "{0:N0}")]
        [NumericSelection(240000L, "{0:N0}")]
        [ShowIf("HasD20", ShowIfComparison.Equal, "1")]
        public decimal ResolutionD20
        {
            get
            {
                return (decimal)m_parent.Resolution;
            }
            set
            {
                m_parent.Resolution = (int)value;
            }
        }


        /// <summary>
        /// The "0e0" format shows each target in short exponent form, for example 200000 as "2e5"
        /// and 3000000 as "3e6".
        /// </summary>
        [Category(FS)]
        [DisplayName("AGC target")]
        [DescriptionName("AGC target")]
        [NumericSelection(20000L, "{0:0e0}")]
        [NumericSelection(50000L, "{0:0e0}")]
        [NumericSelection(100000L, "{0:0e0}")]
        [NumericSelection(200000L, "{0:0e0}")]
        [NumericSelection(500000L, "{0:0e0}")]
        [NumericSelection(1000000L, "{0:0e0}")]
        [NumericSelection(3000000L, "{0:0e0}")]
        [NumericSelection(5000000L, "{0:0e0}")]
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
        /// Not shown in the grid; the NumericCheck on MaxInjectTime names this property by string
        /// to read its upper bound.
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
        /// Accepted values run from 1 up to the instrument's maximum inject time.
        /// </summary>
        [Category(FS)]
        [DisplayName("Maximum IT")]
        [DescriptionName("Maximum IT")]
        [NumericCheck("1", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000")]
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
        /// Repaint makes the grid redraw after a change, since the presenter's derived values may
        /// change with the range.
        /// </summary>
        [Category(FS)]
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
                // As with the runtime, the new values are copied into the parent's existing range
                // object.
                m_parent.MassRange.Set(value);
            }
        }


        [Browsable(false)]
        internal bool ShowSpectrumDataType
        {
            get
            {
                // Shown to advanced users, or to anyone when the stored type differs from the
                // instrument default, so a changed value is never hidden.
                return m_parent.UserRole == UserRole.Advanced || SpectrumDataType != m_instrumentValues.SpectrumDataTypeDefault;
            }
        }


        [Category(FS)]
        [DisplayName("Spectrum data type")]
        [DescriptionName("Spectrum data type")]
        [ShowIf("ShowSpectrumDataType")]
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
        #endregion

        #region Reporter
        /// <summary>
        /// Writes the report in grid order: General, Full MS, then AIF, MS² and dd Settings when
        /// those parts exist; the MS² part also supplies the charge state, neutral loss and
        /// exclusion entries in General.
        /// </summary>
        public override void Inform(Reporter reporter)
        {
            // The AIF part is looked up among compound children and the MS² part among ordinary
            // children; when a part is missing or has a different type, its view stays null and
            // its sections are skipped.
            NlTriggerAif aif = m_parent.CompoundChildren.FirstOrDefault() as NlTriggerAif;
            NlTriggerAifView aifView = null;
            if (aif != null)
            {
                aifView = aif.PropertyContent as NlTriggerAifView;
            }
            NlTriggerMsMs msms = m_parent.Children.FirstOrDefault() as NlTriggerMsMs;
            NlTriggerMsMsView msmsView = null;
            if (msms != null)
            {
                msmsView = msms.PropertyContent as NlTriggerMsMsView;
            }
            // General
            reporter.StackNewGroups(TM);
            // The runtime entry is placed under the stacked General group, and that group is
            // popped before the remaining General values are added.
            reporter.AddValue("TimeRange", PrometheusElements.Runtime);

            reporter.PopStackNewGroups(TM);

            reporter.AddValue("Polarity", PrometheusElements.Polarity);
            reporter.AddValue("SourceEnergy", PrometheusElements.SourceEnergy);
            if (msmsView != null)
            {
                // The default charge state is reported with 1 as the lower limit and the view's
                // maximum as the upper limit.
                reporter.AddValue(msms, "DefaultChargeState", PrometheusElements.DefaultChargeState, 1m, msmsView.DefaultChargeStateMaximum);
                // Neutral loss is left out of the report when the reporter supports CFR 21; top N
                // and the intensity threshold below follow the same rule.
                if (!reporter.SupportsCfr21)
                {
                    reporter.AddValue(msms, "NeutralLoss", PrometheusElements.NeutralLoss);
                }
                reporter.AddValue(msms, "Exclusion", PrometheusElements.Exclusion);
            }

            // Full MS
            reporter.PopStackNewGroups(FS);
            reporter.AddValue("Microscans", PrometheusElements.Microscans);
            // The key follows HasD20, so it names whichever resolution property is visible in the
            // grid.
            reporter.AddValue(HasD20 ? "ResolutionD20" : "Resolution", PrometheusElements.Resolution);
            reporter.AddValue("AgcTarget", PrometheusElements.AgcTarget);
            reporter.AddValue("MaxInjectTime", PrometheusElements.MaxInjectTime);
            reporter.AddValue("MassRange", PrometheusElements.MassRange);
            reporter.AddValue("SpectrumDataType", PrometheusElements.SpectrumDataType);

            // AIF
            if (aifView != null)
            {
                // These values are read from the AIF action, but the section is written only when
                // its view was found as well.
                reporter.PopStackNewGroups(AIF);
                reporter.AddValue(aif, "MicroscansAif", PrometheusElements.Microscans);
                reporter.AddValue(aif, HasD20 ? "ResolutionD20Aif" : "ResolutionAif", PrometheusElements.Resolution);
                reporter.AddValue(aif, "AgcTargetAif", PrometheusElements.AgcTarget);
                reporter.AddValue(aif, "MaxInjectTimeAif", PrometheusElements.MaxInjectTime);
                // With labile compound support, the low-energy HCD property of the AIF part is
                // reported instead of the standard one.
                reporter.AddValue(aif, HasLabileCompoundSupport ? "HcdEnergyAifLow" : "HcdEnergyAif", PrometheusElements.HcdEnergy);
                reporter.AddValue(aif, "MassRangeAif", PrometheusElements.MassRange);
                reporter.AddValue(aif, "SpectrumDataTypeAif", PrometheusElements.SpectrumDataType);
            }

            // MS2
            if (msmsView != null)
            {
                reporter.PopStackNewGroups(MS2);
                reporter.AddValue(msms, "MicroscansMsMs", PrometheusElements.Microscans);
                reporter.AddValue(msms, HasD20 ? "ResolutionD20MsMs" : "ResolutionMsMs", PrometheusElements.Resolution);
                reporter.AddValue(msms, "AgcTargetMsMs", PrometheusElements.AgcTarget);
                reporter.AddValue(msms, "MaxInjectTimeMsMs", PrometheusElements.MaxInjectTime);
                reporter.AddValue(msms, "Loop_CountMsMs", PrometheusElements.Loop_Count);
                reporter.AddValue(msms, "MsxCountMsMs", PrometheusElements.MsxCount, 1m, msmsView.MsxCountMaximum);
                if (!reporter.SupportsCfr21)
                {
                    // Reported from the view with no current or backup number, so only the
                    // property itself appears.
                    reporter.AddValue(msmsView, "TopN_CountMsMs", (decimal?)null, null);
                }
                // The isolation window is the End of the isolation range; its backup End and the
                // view's minimum and maximum go with it.
                reporter.AddValue(msmsView, "IsolationWindowMsMs", msms.IsolationRange.End, msms.IsolationRangeBackup.End, msmsView.IsolationWindowMinimum, msmsView.IsolationWindowMaximum);
                reporter.AddValue(msms, "IsolationOffsetMsMs", PrometheusElements.IsolationOffset, msmsView.IsolationOffsetMinimum, msmsView.IsolationOffsetMaximum);
                reporter.AddValue(msms, "DdFirstMassMsMs", PrometheusElements.DdFirstMass);
                reporter.AddValue(msms, HasLabileCompoundSupport ? "HcdEnergyMsMsLow" : "HcdEnergyMsMs", PrometheusElements.HcdEnergy);
                reporter.AddValue(msms, "SpectrumDataTypeMsMs", PrometheusElements.SpectrumDataType);

                reporter.PopStackNewGroups(DD);
                reporter.AddValue(msmsView, "MinimumAgcTarget", msms.MinimumAgcTarget, msms.MinimumAgcTargetBackup);
                if (!reporter.SupportsCfr21)
                {
                    reporter.AddValue(msmsView, "IntensityThreshold", (decimal?)null, null);
                }
                reporter.AddValue(msms, "LcHoldoff", PrometheusElements.LcHoldoff);
                // The stored and backup masks are formatted with the invariant culture so that
                // they compare alike on every system, while the shown value uses the reporter's
                // culture.
                string chargeExclusionMask = m_chargeStateConverter.ConvertToString(null, System.Globalization.CultureInfo.InvariantCulture, msms.ChargeExclusionMask);
                string backupChargeExclusionMask = m_chargeStateConverter.ConvertToString(null, System.Globalization.CultureInfo.InvariantCulture, msms.ChargeExclusionMaskBackup);
                string localizedChargeExclusionMask = m_chargeStateConverter.ConvertToString(null, reporter.Culture, msmsView.ChargeExclusionMask);
                reporter.AddValue(msmsView, "ChargeExclusionMask", localizedChargeExclusionMask, null, chargeExclusionMask, backupChargeExclusionMask);
                reporter.AddValue(msms, "MultipleChargeStates", PrometheusElements.MultipleChargeStates);
                reporter.AddValue(msms, "RequirePeptideIsodistance", PrometheusElements.RequirePeptideIsodistance);

                // Dynamic exclusion is reported with 0 as its lower limit and the view's maximum
                // as its upper limit.
                reporter.AddValue(msms, "DynamicExclusion", PrometheusElements.DynamicExclusion, 0m, msmsView.DynamicExclusionMaximum);
            }
        }
        #endregion

        #region Node
        [Browsable(false)]
        public override PrometheusAction Node
        {
            get
            {
                // The grid item stands for the full scan action this view was built for.
                return m_parent;
            }
        }
        #endregion
    }
}
