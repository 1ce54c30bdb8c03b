/*
 * Exposes the full-scan settings of a QuantFullMS_Fullscan action to a property grid and writes
 * them into a method report. Almost every public property forwards its get and set to the parent
 * action, or to one of the parent's compound children for the extra scan ranges. Apart from the
 * shared mass-range presenter, the view keeps no copies of those values. The internal Show*
 * properties are the predicates named in ShowIf attributes, and most of them keep a field hidden
 * from non-advanced users while it holds its default. Inform walks the same values in report
 * order, reports added or deleted extra ranges through CompoundChildrenModifications, and then
 * adds the settings of the first MS/MS confirmation child if there is one.
 */
using Brimerel.MethodEditor.Deukalion.Editors;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using System.Globalization;
using System.Linq;
using System.ComponentModel;

namespace Brimerel.MethodEditor.Deukalion.Quant.FullMS
{
    /// <summary>
    /// Sets the display order of the categories named by the constants below.
    /// </summary>
    [CategorySort("General;General;Full MS;MS/MS Confirmation")]
    internal class QuantFullMS_FullscanView :
        PrometheusActionView
    {
#region --- construction ----------------

        #region dependencies

        /// <summary>
        /// TM and GEN hold the same text, so the grid properties tagged TM and the report group
        /// opened with GEN both fall under General.
        /// </summary>
        internal const string TM = "General";
        internal const string GEN = "General";
        internal const string FS = "Full MS";
        internal const string MS2CONF = "MS/MS Confirmation";

        private readonly ChargeSetConverter m_chargeStateConverter = new ChargeSetConverter();
        private readonly QuantFullMS_Fullscan m_parent;
        /// <summary>
        /// Shared presenter that wraps parent and child mass ranges as editable UI ranges, built
        /// once with the limits passed in the constructor.
        /// </summary>
        private readonly IUiRange m_massFactory;
        private readonly InstrumentValues m_instrumentValues;
        #endregion

        /// <summary>
        /// The instrument values must be cached before the presenter is created, because two of its
        /// arguments are read from them straight away. The four limit methods are method groups, so
        /// they reach the presenter as delegates rather than as values.
        /// </summary>
        internal QuantFullMS_FullscanView(QuantFullMS_Fullscan parent)
        {
            m_parent = parent;
            m_instrumentValues = m_parent.InstrumentValues;
            m_massFactory = new MassRangePresenterWithLowerCutOff(MassRangeMinimum,
                                                                  MassRangeMaximum,
                                                                  IsolationRangeMinimumCutOff,
                                                                  MinimumRangeWidth,
                                                                  m_instrumentValues.MassRangeFractionsRange,
                                                                  m_instrumentValues.MassRangeRatioMaximum, 
                                                                  true);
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

        [Browsable(false)]
        private decimal MinimumRangeWidth()
        {
            // The smallest range width is the isolation switching span widened by the epsilon
            // range; for example, a span of 2 and an epsilon range of 0.5 give 2.5.
            return m_instrumentValues.IsolationRangeSwitchingSpan + m_instrumentValues.MassRangeEpsilonRange;
        }

        /// <summary>
        /// Maps a one-based extra-range number to its compound child, so Component(1) is
        /// CompoundChildren[0]. That child holds the second scan range overall, because the first
        /// range lives on the parent itself. The index must lie between 1 and the child count.
        /// </summary>
        private QuantFullMS_FullscanComponent Component(int index)
        {
            return (QuantFullMS_FullscanComponent)m_parent.CompoundChildren[index - 1];
        }

#endregion

#region --- GUI properties --------------

        /// <summary>
        /// Read-only text taken from the parent and only shown, never written back.
        /// </summary>
        [Category(TM)]
        [DisplayName("Cycle Time (estimated) @ RT"), DescriptionName("Cycle Time (estimated) @ RT")]
        [ReadOnly(true)]
        public string NominalCycleTime
        {
            get
            {
                return m_parent.NominalCycleTime;
            }
        }

        [Category(TM)]
        [DisplayName("Polarity"), DescriptionName("Polarity")]
        public PolaritySwitching Polarity
        {
            get
            {
                return m_parent.PolaritySwitching;
            }
            set
            {
                m_parent.PolaritySwitching = value;
            }
        }

        /// <summary>
        /// Resolution and ResolutionD20 edit the parent's single Resolution value. HasD20 decides
        /// which of the two selection lists the grid shows, and the 280,000 step is offered only
        /// when HasEnhancedResolution holds.
        /// </summary>
        [Category(FS), DisplayName("Resolution"), DescriptionName("Resolution")]
        [NumericSelection(17500, "{0:N0}"),
         NumericSelection(35000, "{0:N0}"),
         NumericSelection(70000, "{0:N0}"),
         NumericSelection(140000, "{0:N0}"),
         NumericSelection(280000, "{0:N0}", If = "HasEnhancedResolution")]
        [ShowIf("HasD20", ShowIfComparison.NotEqual, "1")]
        public decimal Resolution
        {
            get
            {
                return m_parent.Resolution;
            }
            set
            {
                // The grid works in decimal but the parent stores an int, so the cast truncates;
                // every offered selection is already a whole number.
                m_parent.Resolution = (int)value;
            }
        }

        [Category(FS), DisplayName("Resolution"), DescriptionName("Resolution")]
        [NumericSelection(15000, "{0:N0}"),
         NumericSelection(30000, "{0:N0}"),
         NumericSelection(60000, "{0:N0}"),
         NumericSelection(120000, "{0:N0}"),
         NumericSelection(240000, "{0:N0}")]
        [ShowIf("HasD20", ShowIfComparison.Equal, "1")]
        public decimal ResolutionD20
        {
            get
            {
                return m_parent.Resolution;
            }
            set
            {
                m_parent.Resolution = (int)value;
            }
        }

        /// <summary>
        /// MassRange and MassRange1 are the same parent range under two labels. The plain label is
        /// shown while RangeCount is 1, and the numbered label is shown once RangeCount exceeds 1.
        /// </summary>
        [Category(FS), DisplayName("Scan range"), DescriptionName("Scan range")]
        [ShowIf("RangeCount", ShowIfComparison.LessEqual, "1")]
        public IUiRange MassRange
        {
            get
            {
                // Each read wraps the current parent range in a new UI range through the shared
                // presenter.
                return m_massFactory.CreateFrom(m_parent.MassRange);
            }
            set
            {
                // Writes copy the edited values into the existing range object instead of
                // replacing it.
                m_parent.MassRange.Set(value);
            }
        }

        [Category(FS), DisplayName("Scan range 1"), DescriptionName("Scan range 1")]
        [ShowIf("RangeCount", ShowIfComparison.Greater, "1")]
        public IUiRange MassRange1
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

        /// <summary>
        /// Ranges 2 to 8 live on compound children, and each one is shown only when RangeCount
        /// reaches its number, so the child it reads exists. For example, MassRange4 needs
        /// RangeCount 4, which means three children, and Component(3) then reads
        /// CompoundChildren[2].
        /// </summary>
        [Category(FS), DisplayName("Scan range 2"), DescriptionName("Scan range 2")]
        [ShowIf("RangeCount", ShowIfComparison.GreaterEqual, "2")]
        public IUiRange MassRange2
        {
            get
            {
                return m_massFactory.CreateFrom(Component(1).MassRange);
            }
            set
            {
                Component(1).MassRange.Set(value);
            }
        }

        [Category(FS), DisplayName("Scan range 3"), DescriptionName("Scan range 3")]
        [ShowIf("RangeCount", ShowIfComparison.GreaterEqual, "3")]
        public IUiRange MassRange3
        {
            get
            {
                return m_massFactory.CreateFrom(Component(2).MassRange);
            }
            set
            {
                Component(2).MassRange.Set(value);
            }
        }

        [Category(FS), DisplayName("Scan range 4"), DescriptionName("Scan range 4")]
        [ShowIf("RangeCount", ShowIfComparison.GreaterEqual, "4")]
        public IUiRange MassRange4
        {
            get
            {
                return m_massFactory.CreateFrom(Component(3).MassRange);
            }
            set
            {
                Component(3).MassRange.Set(value);
            }
        }

        [Category(FS), DisplayName("Scan range 5"), DescriptionName("Scan range 5")]
        [ShowIf("RangeCount", ShowIfComparison.GreaterEqual, "5")]
        public IUiRange MassRange5
        {
            get
            {
                return m_massFactory.CreateFrom(Component(4).MassRange);
            }
            set
            {
                Component(4).MassRange.Set(value);
            }
        }

        [Category(FS), DisplayName("Scan range 6"), DescriptionName("Scan range 6")]
        [ShowIf("RangeCount", ShowIfComparison.GreaterEqual, "6")]
        public IUiRange MassRange6
        {
            get
            {
                return m_massFactory.CreateFrom(Component(5).MassRange);
            }
            set
            {
                Component(5).MassRange.Set(value);
            }
        }

        [Category(FS), DisplayName("Scan range 7"), DescriptionName("Scan range 7")]
        [ShowIf("RangeCount", ShowIfComparison.GreaterEqual, "7")]
        public IUiRange MassRange7
        {
            get
            {
                return m_massFactory.CreateFrom(Component(6).MassRange);
            }
            set
            {
                Component(6).MassRange.Set(value);
            }
        }

        [Category(FS), DisplayName("Scan range 8"), DescriptionName("Scan range 8")]
        [ShowIf("RangeCount", ShowIfComparison.GreaterEqual, "8")]
        public IUiRange MassRange8
        {
            get
            {
                return m_massFactory.CreateFrom(Component(7).MassRange);
            }
            set
            {
                Component(7).MassRange.Set(value);
            }
        }

        /// <summary>
        /// RefreshProperties.All makes the grid re-read every property after a change to this
        /// value.
        /// </summary>
        [Category(FS), DisplayName("MS/MS Confirmation"), DescriptionName("MS/MS Confirmation")]
        [NumericSelection(0, "―"), NumericSelection(1, "on")]
        [RefreshProperties(RefreshProperties.All)]
        public int MsMsConfirmation
        {
            get
            {
                return m_parent.MsMsConfirmation;
            }
            set
            {
                m_parent.MsMsConfirmation = value;
            }
        }

        /// <summary>
        /// Keeps the AGC target hidden from non-advanced users while it equals the parent's
        /// default; any other value is shown to every user.
        /// </summary>
        [Browsable(false)]
        internal bool ShowAgcTarget
        {
            get
            {
                return AgcTarget != m_parent.DefaultAgcTarget || m_parent.UserRole == UserRole.Advanced;
            }
        }

        /// <summary>
        /// The AGC choices run from 2e4 to 3e6 and are displayed in exponent form by the 0e0
        /// format.
        /// </summary>
        [Category(FS), DisplayName("AGC target"), DescriptionName("AGC target")]
        [NumericSelection(20000, "{0:0e0}"),
         NumericSelection(50000, "{0:0e0}"),
         NumericSelection(100000, "{0:0e0}"),
         NumericSelection(200000, "{0:0e0}"),
         NumericSelection(500000, "{0:0e0}"),
         NumericSelection(1000000, "{0:0e0}"),
         NumericSelection(3000000, "{0:0e0}")]
        [ShowIf("ShowAgcTarget")]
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
        /// Upper bound for Maximum IT, named by its property name in the NumericCheck on
        /// MaxInjectTime.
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
        /// Maximum IT is hidden from non-advanced users only while it sits exactly at its minimum.
        /// </summary>
        [Browsable(false)]
        internal bool ShowMaxInjectTime
        {
            get
            {
                return m_parent.UserRole == UserRole.Advanced || MaxInjectTime != MaxInjectTimeMinimum;
            }
        }

        /// <summary>
        /// The lower bound comes from the parent action, not from the instrument values. It is also
        /// the value at which Maximum IT is hidden from non-advanced users.
        /// </summary>
        [Browsable(false)]
        internal decimal MaxInjectTimeMinimum
        {
            get
            {
                return m_parent.MaxInjectTimeMinimum;
            }
        }

        /// <summary>
        /// The limits are given as the names of the two bound properties above. Values are in
        /// milliseconds, with seconds accepted at a factor of 1000, and the minimum is given the
        /// substitute text auto.
        /// </summary>
        [Category(FS), DisplayName("Maximum IT"), DescriptionName("Maximum IT")]
        [NumericCheck("MaxInjectTimeMinimum", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000", MinimumSubstitutes = "auto;")]
        [ShowIf("ShowMaxInjectTime")]
        public decimal MaxInjectTime
        {
            get
            {
                return m_parent.MaxInjectTimeAutoGui;
            }
            set
            {
                m_parent.MaxInjectTimeAutoGui = value;
            }
        }

        /// <summary>
        /// Shown whenever more than one range is configured, so a multi-range setup is visible to
        /// every user.
        /// </summary>
        [Browsable(false)]
        internal bool ShowRangeCount
        {
            get
            {
                return RangeCount > 1 || m_parent.UserRole == UserRole.Advanced;
            }
        }

        /// <summary>
        /// RangeCount counts the parent's own range plus one per compound child, so setting 3 asks
        /// the parent for 2 children. The check limits it to 1 through 8, which matches MassRange1
        /// to MassRange8 and the seven child indices Inform visits. The refresh attribute
        /// re-evaluates the ShowIf conditions of the numbered range properties.
        /// </summary>
        [Category(FS), DisplayName("Number of scan ranges"), DescriptionName("Number of scan ranges")]
        [NumericCheck("1", "8", 0, MinimumSubstitutes = "1;")]
        [ShowIf("ShowRangeCount")]
        [RefreshProperties(RefreshProperties.All)]
        public int RangeCount
        {
            get
            {
                return m_parent.CompoundChildren.Count + 1;
            }
            set
            {
                m_parent.SetCompoundChildren(value - 1);
            }
        }

        [Browsable(false)]
        internal bool ShowMicroscans
        {
            get
            {
                return Microscans > 1 || m_parent.UserRole == UserRole.Advanced;
            }
        }

        /// <summary>
        /// Limited to 1 through 10, and hidden from non-advanced users while it is 1.
        /// </summary>
        [Category(FS), DisplayName("Microscans"), DescriptionName("Microscans")]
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

        [Browsable(false)]
        internal bool ShowSourceEnergy
        {
            get
            {
                // SourceEnergy never returns null here because its getter maps null to 0, so this
                // check reduces to a positive energy or an advanced user.
                decimal? sourceEnergy = SourceEnergy;
                return (sourceEnergy > 0m && sourceEnergy.HasValue) || 
                       m_parent.UserRole == UserRole.Advanced;
            }
        }

        [Category(FS), DisplayName("In-source CID"), DescriptionName("In-source CID")]
        [NumericCheck("0", "100", 1, Units = "eV")]
        [ShowIf("ShowSourceEnergy")]
        public decimal? SourceEnergy
        {
            get
            {
                // A missing parent value reads as 0, so the grid shows 0 eV; the setter passes
                // null through unchanged.
                return m_parent.SourceEnergy == null ? 0m : m_parent.SourceEnergy;
            }
            set
            {
                m_parent.SourceEnergy = value;
            }
        }

        [Browsable(false)]
        internal bool ShowSpectrumDataType
        {
            get
            {
                // Shown to advanced users, or to anyone whenever the data type differs from the
                // instrument's default.
                return m_parent.UserRole == UserRole.Advanced || !(SpectrumDataType == m_instrumentValues.SpectrumDataTypeDefault);
            }
        }

        [Category(FS), DisplayName("Spectrum data type"), DescriptionName("Spectrum data type")]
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

#region --- overloaded members ----------

        /// <summary>
        /// Reports one extra scan range at a zero-based child index by comparing the current
        /// children list with its backup. Index 0 gives the key MassRange2, which matches the
        /// property that edits CompoundChildren[0]. If neither list has an entry at the index,
        /// nothing is reported.
        /// </summary>
        private void CompoundChildrenModifications(Reporter reporter, int index)
        {
            var component = m_parent.CompoundChildren.ElementAtOrDefault(index) as DeukalionAction;
            var componentBackup = m_parent.CompoundChildrenBackup.ElementAtOrDefault(index) as DeukalionAction;
            if (component == null && componentBackup == null) return;

            var reportName = string.Format(NumberFormatInfo.InvariantInfo, "MassRange{0}", index + 2);

            if (component != null && componentBackup != null) //object exists and did exist before, 
            {
                // When the range exists in both lists, the current range is reported against the
                // backup child's stored range.
                reporter.AddValue(this, reportName, component.MassRange, componentBackup.MassRangeBackup);
                return;
            }

            // CFR 21 reporters get explicit added or deleted entries. Each entry is keyed by the
            // technique description, the Full MS category and the grid display name of the range.
            if (reporter.IsCfr21Reporter)
            {
                var cfrTechId = m_parent.Get(DescriptionType.Tech) + "." + FS + "." + reporter.GetDisplayName(this, reportName);
                var list = ((Cfr21Reporter)reporter).CfrList;

                if (component == null) //object was deleted
                {
                    list.Add(new Cfr21Entry(Cfr21Entry.CauseDeleted, cfrTechId));
                    return;

                }

                if (componentBackup == null) //object was added
                {
                    string oldValue;
                    // The invariant summary helper turns the new range into CFR 21 text for the
                    // added entry.
                    var newValue = m_parent.SummaryHelperInvariant.GetCfr21Text(component.MassRange, MassRange, GetType(), reportName, out oldValue);
                    list.Add(new Cfr21Entry(Cfr21Entry.CauseAdded, cfrTechId, newValue));
                }
                
                //this should not happen...
            }
            else 
            {
                //legacy handling:
                if (component != null)
                {
                    // Other reporters receive only ranges that still exist: a deleted range
                    // produces no entry, and an added one is compared with its own backup range.
                    reporter.AddValue(this, reportName, component.MassRange, component.MassRangeBackup);
                }
            }
        }

        /// <summary>
        /// Writes the view's values in report order. The first child of type QuantFullMS_MsMs, if
        /// any, supplies the MS/MS confirmation section, and its view is taken from
        /// PropertyContent.
        /// </summary>
        public override void Inform(Reporter reporter)
        {
            QuantFullMS_MsMs ms2Action = null;

            foreach (var child in m_parent.Children)
            {
                ms2Action = child as QuantFullMS_MsMs;
                if (ms2Action != null) break;
            }

            QuantFullMS_MsMsView MsMs = null;
            if (ms2Action != null)
            {
                MsMs = ms2Action.PropertyContent as QuantFullMS_MsMsView;
            }

            // Polarity and the cycle time go into the General group, and the scan settings that
            // follow go into the Full MS group.
            reporter.StackNewGroups(GEN);
            reporter.AddValue(this, "Polarity", (object)m_parent.PolaritySwitching, (object)m_parent.PolaritySwitchingBackup);
            if (!reporter.SupportsCfr21)
            {
                // The estimated cycle time is reported with a null old value, and only to
                // reporters without CFR 21 support.
                reporter.AddValue(this, "NominalCycleTime", NominalCycleTime, null);
            }
            reporter.PopStackNewGroups(FS);

            // The resolution key follows HasD20, the same flag that chooses which resolution
            // property the grid shows.
            reporter.AddValue(HasD20 ? "ResolutionD20" : "Resolution", PrometheusElements.Resolution);
            if (reporter.SupportsCfr21)
            {
                // QX1.0 move scan range behind resolution for cfr21
                reporter.AddValue(this, "RangeCount", (decimal?)(m_parent.CompoundChildren.Count + 1), 
                                                      (decimal?)(m_parent.CompoundChildrenBackup.Count + 1));
                // The base range is reported as MassRange or MassRange1 to match the label the
                // grid shows. Child indices 0 to 6 then cover ranges 2 to 8.
                reporter.AddValue(RangeCount <= 1 ? "MassRange" : "MassRange1", PrometheusElements.MassRange);
                for (int i = 0; i < 7; i++)
                {
                    CompoundChildrenModifications(reporter, i);
                }

                reporter.AddValue(this, "MsMsConfirmation", (decimal?)m_parent.MsMsConfirmation, (decimal?)m_parent.MsMsConfirmationBackup);

                reporter.AddValue("AgcTarget", PrometheusElements.AgcTarget);

                reporter.AddValue("MaxInjectTime", PrometheusElements.MaxInjectTime, MaxInjectTimeMinimum, MaxInjectTimeMaximum);
            }
            else
            {
                // This path reports the same items as the CFR 21 path, but places the range count
                // last instead of right after resolution.
                reporter.AddValue(RangeCount <= 1 ? "MassRange" : "MassRange1", PrometheusElements.MassRange);
                for (int i = 0; i < 7; i++)
                {
                    CompoundChildrenModifications(reporter, i);
                }

                reporter.AddValue(this, "MsMsConfirmation", (decimal?)m_parent.MsMsConfirmation, (decimal?)m_parent.MsMsConfirmationBackup);

                reporter.AddValue("AgcTarget", PrometheusElements.AgcTarget);
                reporter.AddValue("MaxInjectTime", PrometheusElements.MaxInjectTime, MaxInjectTimeMinimum, MaxInjectTimeMaximum);

                reporter.AddValue(this, "RangeCount", (decimal?)(m_parent.CompoundChildren.Count + 1), 
                                                      (decimal?)(m_parent.CompoundChildrenBackup.Count + 1));
            }

            reporter.AddValue("Microscans", PrometheusElements.Microscans);
            reporter.AddValue("SourceEnergy", PrometheusElements.SourceEnergy);
            reporter.AddValue("SpectrumDataType", PrometheusElements.SpectrumDataType);
            // Without an MS/MS confirmation view, the report ends after the full-scan items.
            if (MsMs == null) return;

            reporter.PopStackNewGroups(MS2CONF);

            // Most MS/MS items are registered against the child action, with their limits read
            // from its view. The isolation window is reported against the view itself, using the
            // end of the current and backup isolation ranges.
            reporter.AddValue(ms2Action, HasD20 ? "ResolutionD20MsMs" : "ResolutionMsMs", PrometheusElements.Resolution);

            reporter.AddValue(MsMs, "IsolationWindowMsMs", (decimal?)ms2Action.IsolationRange.End, (decimal?)ms2Action.IsolationRangeBackup.End, 
                                                           MsMs.IsolationWindowMinimum, MsMs.IsolationWindowMaximum);


            reporter.AddValue(ms2Action, "IsolationOffsetMsMs", PrometheusElements.IsolationOffset, 
                                                                MsMs.IsolationOffsetMinimum, MsMs.IsolationOffsetMaximum);

            // The HCD energy key depends on HasLabileCompoundSupport.
            reporter.AddValue(ms2Action, HasLabileCompoundSupport ? "HcdEnergyMsMsLow" : "HcdEnergyMsMs", PrometheusElements.HcdEnergy);
            reporter.AddValue(ms2Action, "DdFirstMassMsMs", PrometheusElements.DdFirstMass);
            // The default charge state is bounded below by 1 and above by the view's maximum.
            reporter.AddValue(ms2Action, "DefaultChargeState", PrometheusElements.DefaultChargeState, decimal.One, MsMs.DefaultChargeStateMaximum);
            reporter.AddValue(ms2Action, "AgcTargetMsMs", PrometheusElements.AgcTarget);
            reporter.AddValue(ms2Action, "MaxInjectTimeMsMs", PrometheusElements.MaxInjectTime, MsMs.MaxInjectTimeMinimum, MsMs.MaxInjectTimeMaximum);
            reporter.AddValue(ms2Action, "UnderfillRatio", PrometheusElements.UnderfillRatio, MsMs.UnderFillMinimum, MsMs.UnderFillMaximum);

            reporter.AddValue(ms2Action, "LcHoldoff", PrometheusElements.LcHoldoff);
            reporter.AddValue(ms2Action, "DynamicExclusion", PrometheusElements.DynamicExclusion, MsMs.DynamicExclusionMinimum, MsMs.DynamicExclusionMaximum);

            // The loop count is left out of CFR 21 reports.
            if (!reporter.SupportsCfr21)
            {
                reporter.AddValue(ms2Action, "Loop_CountMsMs", PrometheusElements.LoopCount);
            }

            reporter.AddValue(ms2Action, "SpectrumDataTypeMsMs", PrometheusElements.SpectrumDataType);
        }

        /// <summary>
        /// Returns the parent action that this view edits.
        /// </summary>
        [Browsable(false)]
        public override PrometheusAction Node
        {
            get
            {
                return m_parent;
            }
        }
#endregion
    }
}
