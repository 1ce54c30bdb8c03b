/*
 * Presents a TopN_Fullscan node as a property grid and writes its report. Each public property
 * reads and writes straight through to the parent action, and its attributes set the category,
 * label, allowed values, checks and visibility. The scan range and runtime are shown through range
 * presenters built once in the constructor from the instrument limits. `Inform` reports the
 * full-scan settings first. When the first child is a TopN_MsMs whose view is a TopN_MsMsView, it
 * then reports that child's inclusion, exclusion, dd-AIF and dd settings.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Exactive.Editors;

namespace Brimerel.MethodEditor.Exactive.TopN
{
    /// <summary>
    /// Category order for the grid. TM and GEN hold the same text, so "General" appears twice and
    /// both constants map to one group.
    /// </summary>
    [CategorySort(TM + ";" + GEN + ";" + FS + ";" + AIF + ";" + DD)]
    class TopN_FullscanView : PrometheusActionView
    {
        /// <summary>
        /// TM and GEN are equal strings, so properties tagged with either one land in the same
        /// "General" category.
        /// </summary>
        internal const string TM = "General";
        internal const string GEN = "General";
        internal const string FS = "Full MS";
        internal const string DD = "dd Settings";
        internal const string AIF = "dd-AIF";

        private TopN_Fullscan m_parent;
        private IUiRange m_massFactory;
        private IUiRange m_timeFactory;
        private InstrumentValues m_instrumentValues;

        /// <summary>
        /// Turns charge exclusion masks into strings for the report in `Inform`, once in the
        /// invariant culture and once in the reporter's culture.
        /// </summary>
        private ChargeSetConverter m_chargeStateConverter = new ChargeSetConverter();

        internal TopN_FullscanView(TopN_Fullscan parent)
        {
            m_parent = parent;

            m_instrumentValues = m_parent.InstrumentValues;

            // The mass-range limits, lower cutoff and minimum width are passed as ValueProxy
            // wrappers around the private methods below. These read the current instrument values
            // instead of fixed numbers.
            m_massFactory = new Generic.MassRangePresenterWithLowerCutOff(
                new ValueProxy(MassRangeMinimum),
                new ValueProxy(MassRangeMaximum),
                new ValueProxy(IsolationRangeMinimumCutOff),
                new ValueProxy(MinimumRangeWidth),
                m_instrumentValues.MassRangeFractionsRange,
                m_instrumentValues.MassRangeRatioMaximum,
                true);

            // Runtime presenter spanning 0 to the instrument's method time maximum, with the scan
            // event minimum duration and a "min" unit label.
            m_timeFactory = m_parent.Toolbox.CreateTimeRangePresenter(0, m_instrumentValues.MethodTimeMaximum, 2, m_instrumentValues.ScanEventTimeMinimumDuration, false, "min", null, null); 
        }

        /// <summary>
        /// Hidden from the grid. It exists only to feed the mass-range presenter.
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

        [Browsable(false)]
        private decimal MinimumRangeWidth()
        {
            // The minimum width is the switching span plus the epsilon range. For example, a span
            // of 2 and an epsilon of 0.1 give 2.1.
            return m_instrumentValues.IsolationRangeSwitchingSpan + m_instrumentValues.MassRangeEpsilonRange;
        }

        [Category(TM)]
        [DisplayName("Runtime")]
        [DescriptionName("Runtime")]
        [Lend(typeof(TopN_FullscanView), ParentCollect = true)]
        public IUiRange TimeRange
        {
            // Every read builds a fresh presenter over the parent's Runtime. Writes copy the
            // edited range back into that same Runtime object through Set.
            get { return m_timeFactory.CreateFrom(m_parent.Runtime); }
            set { m_parent.Runtime.Set(value); }
        }

        [Category(TM)]
        [DisplayName("Polarity")]
        [DescriptionName("Polarity")]
        [Lend(typeof(TopN_FullscanView), ParentCollect = true)]
        public InstrumentPolarity Polarity
        {
            get { return m_parent.Polarity; }
            set { m_parent.Polarity = value; }
        }

        [Browsable(false)]
        internal bool ShowSourceEnergy
        {
            // The getter turns a null energy into 0, so a node with no value hides this row unless
            // the user role is Advanced.
            get { return (SourceEnergy > 0) || (m_parent.UserRole == UserRole.Advanced); }
        }

        [Category(TM)]
        [DisplayName("In-source CID")]
        [DescriptionName("In-source CID")]
        [NumericCheck("0", "100", 1, Units = "eV")]
        [Lend(typeof(TopN_FullscanView), ParentCollect = true)]
        [ShowIf("ShowSourceEnergy")]
        public decimal? SourceEnergy
        {
            // Null is shown as 0, but the setter passes null through unchanged to the parent.
            get { decimal? x = m_parent.SourceEnergy;  return x != null ? x : 0;  }
            set { m_parent.SourceEnergy = value; }
        }


        [Browsable(false)]
        internal bool ShowMicroscans
        {
            // With the usual single microscan the row is hidden for non-advanced users. It appears
            // once the count exceeds 1.
            get { return Microscans > 1 || m_parent.UserRole == UserRole.Advanced; }
        }

        [Category(FS)]
        [DisplayName("Microscans")]
        [DescriptionName("Microscans")]
        [NumericCheck("1", "10", 0)]
        [Lend(typeof(TopN_FullscanView), ParentCollect = true)]
        [ShowIf("ShowMicroscans")]
        public int Microscans
        {
            get { return m_parent.Microscans; }
            set { m_parent.Microscans = value; }
        }

        /// <summary>
        /// Resolution and ResolutionD20 both wrap the same parent value. The opposite ShowIf
        /// conditions on HasD20 ensure only one list shows, and 280000 is offered only when
        /// HasEnhancedResolution holds.
        /// </summary>
        [Category(FS)]
        [DisplayName("Resolution")]
        [DescriptionName("Resolution")]
        [NumericSelection(17500, "{0:N0}")]
        [NumericSelection(35000, "{0:N0}")]
        [NumericSelection(70000, "{0:N0}")]
        [NumericSelection(140000, "{0:N0}")]
        [NumericSelection(280000, "{0:N0}", If = "HasEnhancedResolution")]
        [Lend(typeof(TopN_FullscanView), ParentCollect = true)]
        [ShowIf("HasD20", ShowIfComparison.NotEquals, "1")]
        public decimal Resolution
        {
            get { return m_parent.Resolution; }
            // The cast to int drops any fraction. All offered selections are whole numbers.
            set { m_parent.Resolution = (int)value; }
        }
        [Category(FS)]
        [DisplayName("Resolution")]
        [DescriptionName("Resolution")]
        [NumericSelection(15000, "{0:N0}")]
        [NumericSelection(30000, "{0:N0}")]
        [NumericSelection(60000, "{0:N0}")]
        [NumericSelection(120000, "{0:N0}")]
        [NumericSelection(240000, "{0:N0}")]
        [Lend(typeof(TopN_FullscanView), ParentCollect = true)]
        [ShowIf("HasD20", ShowIfComparison.Equals, "1")]
        public decimal ResolutionD20
        {
            get { return m_parent.Resolution; }
            set { m_parent.Resolution = (int)value; }
        }

        /// <summary>
        /// The "{0:0e0}" format shows each choice in exponent form, so 3000000 displays as 3e6 and
        /// 500000 as 5e5.
        /// </summary>
        [Category(FS)]
        [DisplayName("AGC target")]
        [DescriptionName("AGC target")]
        [NumericSelection(500000, "{0:0e0}")]
        [NumericSelection(1000000, "{0:0e0}")]
        [NumericSelection(3000000, "{0:0e0}")]
        [NumericSelection(5000000, "{0:0e0}")]
        [Lend(typeof(TopN_FullscanView), ParentCollect = true)]
        public int AgcTarget
        {
            get { return m_parent.AgcTarget; }
            set { m_parent.AgcTarget = value; }
        }

        /// <summary>
        /// The upper bound for MaxInjectTime, which its NumericCheck refers to by name.
        /// </summary>
        [Browsable(false)]
        internal decimal MaxInjectTimeMaximum
        {
            get { return m_instrumentValues.MaxInjectTimeMaximum; }
        }

        [Category(FS)]
        [DisplayName("Maximum IT")]
        [DescriptionName("Maximum IT")]
        [NumericCheck("1", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000")]
        [Lend(typeof(TopN_FullscanView), ParentCollect = true)]
        public decimal MaxInjectTime
        {
            get { return m_parent.MaxInjectTime; }
            set { m_parent.MaxInjectTime = value; }
        }

        /// <summary>
        /// After a change, the grid is repainted so that values depending on the range are redrawn.
        /// Reads and writes go through a fresh presenter, as with TimeRange.
        /// </summary>
        [Category(FS)]
        [DisplayName("Scan range")]
        [DescriptionName("Scan range")]
        [RefreshProperties(RefreshProperties.Repaint)]
        public IUiRange MassRange
        {
            get { return m_massFactory.CreateFrom(m_parent.MassRange); }
            set { m_parent.MassRange.Set(value); }
        }

        [Browsable(false)]
        internal bool ShowSpectrumDataType
        {
            // The row shows for advanced users, or whenever the current type differs from the
            // instrument's default.
            get { return m_parent.UserRole == UserRole.Advanced || SpectrumDataType != m_instrumentValues.SpectrumDataTypeDefault; }
        }

        [Category(FS)]
        [DisplayName("Spectrum data type")]
        [DescriptionName("Spectrum data type")]
        [ShowIf("ShowSpectrumDataType")]
        [Lend(typeof(TopN_FullscanView), ParentCollect = true)]
        public SpectrumDataType SpectrumDataType
        {
            get { return m_parent.SpectrumDataType; }
            set { m_parent.SpectrumDataType = value; }
        }


        /// <summary>
        /// Emits report entries in display order. Group calls on the reporter frame each block, and
        /// the order of the AddValue calls is the order of the entries. Child settings are written
        /// only when both the child node and its view are available.
        /// </summary>
        public override void Inform(Reporter reporter)
        {
            // Only the first child is considered. A missing child, or one of another type, leaves
            // act null and skips every child entry.
            TopN_MsMs act = m_parent.Children.FirstOrDefault() as TopN_MsMs;
            TopN_MsMsView actView = null;

            if (act != null)
            {
                actView = act.PropertyContent as TopN_MsMsView;
            }

            // FULL MS

            reporter.StackNewGroups(GEN);

            // Entries named with nameof refer to this view's properties and are tagged with the
            // matching PrometheusElements flag.
            reporter.AddValue(nameof(TimeRange), PrometheusElements.Runtime);

            reporter.PopStackNewGroups(GEN);

            reporter.AddValue(nameof(Polarity), PrometheusElements.Polarity);
            reporter.AddValue(nameof(SourceEnergy), PrometheusElements.SourceEnergy);

            // The child's inclusion and exclusion lists are reported in the general block, ahead
            // of the Full MS group. They are read from the child node itself.
            if (actView != null)
            {
                reporter.AddValue(act, nameof(act.Inclusion), PrometheusElements.Inclusion);
                reporter.AddValue(act, nameof(act.Exclusion), PrometheusElements.Exclusion);
            }

            reporter.PopStackNewGroups(FS);

            reporter.AddValue(nameof(Microscans), PrometheusElements.Microscans);

            // Reports whichever resolution property the grid is currently showing, matching the
            // ShowIf conditions above.
            reporter.AddValue(HasD20 ? nameof(ResolutionD20) : nameof(Resolution), PrometheusElements.Resolution);
            reporter.AddValue(nameof(AgcTarget), PrometheusElements.AgcTarget);
            reporter.AddValue(nameof(MaxInjectTime), PrometheusElements.MaxInjectTime);
            reporter.AddValue(nameof(MassRange), PrometheusElements.MassRange);

            reporter.AddValue(nameof(SpectrumDataType), PrometheusElements.SpectrumDataType);

            // DD SETTINGS

            if (actView != null)
            {
                m_instrumentValues.GetCollisionEnergyDefaultUi(m_instrumentValues.CollisionEnergyModeDefault);

                reporter.PopStackNewGroups(AIF);

                // act is passed as the source object, while the property names come from the child
                // view's MS² properties.
                reporter.AddValue(act, nameof(actView.MicroscansMsMs), PrometheusElements.Microscans);
                reporter.AddValue(act, HasD20 ? nameof(actView.ResolutionD20MsMs) : nameof(actView.ResolutionMsMs), PrometheusElements.Resolution);
                reporter.AddValue(act, nameof(actView.AgcTargetMsMs), PrometheusElements.AgcTarget);
                reporter.AddValue(act, nameof(actView.MaxInjectTimeMsMs), PrometheusElements.MaxInjectTime);
                reporter.AddValue(act, nameof(actView.Loop_CountMsMs), PrometheusElements.Loop_Count);

                // Without SupportsCfr21, a TopN count entry is added under the Loop_Count element.
                // With it, this entry is omitted.
                if (!reporter.SupportsCfr21)
                {
                    reporter.AddValue(act, nameof(actView.TopN_CountMsMs), PrometheusElements.Loop_Count);
                }

                // The two branches report the same two values but swap their order: HCD energy
                // comes first when SupportsCfr21 is set, and the first mass comes first otherwise.
                if (reporter.SupportsCfr21)
                {
                    reporter.AddValue(act, nameof(actView.HcdEnergyMsMs), PrometheusElements.HcdEnergy);
                    reporter.AddValue(act, nameof(actView.DdFirstMassMsMs), PrometheusElements.DdFirstMass);
                }
                else
                {
                    reporter.AddValue(act, nameof(actView.DdFirstMassMsMs), PrometheusElements.DdFirstMass);
                    reporter.AddValue(act, nameof(actView.HcdEnergyMsMs), PrometheusElements.HcdEnergy);
                }

                reporter.AddValue(act, nameof(actView.SpectrumDataTypeMsMs), PrometheusElements.SpectrumDataType);
            
                reporter.PopStackNewGroups(DD);

                // The intensity threshold is reported with lower and upper bounds taken from the
                // child view.
                reporter.AddValue(act, nameof(actView.IntensityThreshold), PrometheusElements.IntensityThresholdMinimum, actView.IntensityThresholdMinimum, actView.IntensityThresholdMaximum);
                reporter.AddValue(act, nameof(act.LcHoldoff), PrometheusElements.LcHoldoff);

                // The node's mask and its backup are converted in the invariant culture, and the
                // view's mask in the reporter's culture. All three strings go into a single entry.
                string valueV2 = m_chargeStateConverter.ConvertToString(null, System.Globalization.CultureInfo.InvariantCulture, act.ChargeExclusionMask);
                string valueBackwardCompatible = m_chargeStateConverter.ConvertToString(null, System.Globalization.CultureInfo.InvariantCulture, act.ChargeExclusionMaskBackup);
                string valueActual = m_chargeStateConverter.ConvertToString(null, reporter.Culture, actView.ChargeExclusionMask);

                reporter.AddValue(actView, nameof(actView.ChargeExclusionMask), valueActual, null, valueV2, valueBackwardCompatible);

                reporter.AddValue(act, nameof(act.RequirePeptideIsodistance), PrometheusElements.RequirePeptideIsodistance);
                reporter.AddValue(act, nameof(act.ExcludeIsotopes), PrometheusElements.ExcludeIsotopes);
                // Dynamic exclusion is reported with a range from 0 to the child view's maximum.
                reporter.AddValue(act, nameof(act.DynamicExclusion), PrometheusElements.DynamicExclusion, 0m, actView.DynamicExclusionMaximum);
                reporter.AddValue(act, nameof(act.PickOtherIfIdle), PrometheusElements.PickOtherIfIdle);
            }
        }

        [Browsable(false)]
        public override PrometheusAction Node
        {
            // The grid and reporter reach the underlying TopN_Fullscan through this property.
            get { return m_parent; }
        }
    }
}
