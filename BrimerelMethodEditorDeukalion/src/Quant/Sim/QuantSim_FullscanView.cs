/*
 * Exposes a QuantSim_Fullscan's targeted-SIM settings as property-grid rows and writes the same
 * settings into a report. Each visible property reads and writes straight through to the parent
 * action. Hidden helper properties supply, by name, the limits for NumericCheck and the predicates
 * for ShowIf. Most optional rows stay hidden from non-advanced users until their value leaves its
 * default. Recheck clamps the isolation values into instrument limits. Inform reports these
 * settings, then the settings of the first QuantSim_MsMs child together with its view.
 */
using System;
using System.ComponentModel;

using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Deukalion.Editors;
using Brimerel.MethodEditor.Link.Data;


namespace Brimerel.MethodEditor.Deukalion.Quant.Sim
{
    /// <summary>
    /// The three category constants are joined with semicolons into one string for CategorySort.
    /// </summary>
    [CategorySort(GEN + ";" + TSIM + ";" + MS2CONF)]
    internal class QuantSim_FullscanView : PrometheusActionView
    {
        /// <summary>
        /// These names serve both as Category arguments and as the report group names in Inform, so
        /// changing one renames both the grid category and the report group.
        /// </summary>
        internal const string GEN = "General";
        internal const string TSIM = "Targeted-SIM";
        internal const string MS2CONF = "MS/MS Confirmation";


        /// <summary>
        /// Every public property below reads and writes through this parent, so the view holds no
        /// setting values of its own.
        /// </summary>
        private QuantSim_Fullscan m_parent;
        /// <summary>
        /// Read once in the constructor; all instrument-derived limits below come from this
        /// captured object.
        /// </summary>
        private InstrumentValues m_instrumentValues;
        private ChargeSetConverter m_chargeStateConverter = new ChargeSetConverter();


        /// <summary>
        /// parent must not be null, because the constructor dereferences it at once to fetch
        /// InstrumentValues.
        /// </summary>
        internal QuantSim_FullscanView(QuantSim_Fullscan parent)
        {
            m_parent = parent;
            m_instrumentValues = m_parent.InstrumentValues;
        }



        /// <summary>
        /// Pulls the isolation window and offset back into the instrument limits. For example, with
        /// limits 0.4 to 20, a window of 25 becomes Min(Max(25, 0.4), 20) = 20. With an offset
        /// maximum of 2, an offset of -3 becomes Max(Min(-3, 2), -2) = -2.
        /// </summary>
        internal void Recheck()
        {
            if (m_parent != null)
            {
                // Max runs before Min, so if the minimum span exceeded the switching span, the
                // result would be the maximum.
                m_parent.IsolationRange.End = Math.Min(Math.Max(m_parent.IsolationRange.End, IsolationWindowMinimum), IsolationWindowMaximum);
                m_parent.IsolationOffset = Math.Max(Math.Min(m_parent.IsolationOffset, IsolationOffsetMaximum), IsolationOffsetMinimum);
            }
        }



        /// <summary>
        /// Read-only text taken from the parent; Inform leaves it out when the reporter supports
        /// CFR 21.
        /// </summary>
        [Category(GEN)]
        [DisplayName("Cycle Time (estimated) @ RT")]
        [DescriptionName("Cycle Time (estimated) @ RT")]
        [ReadOnly(true)]
        public string NominalCycleTime
        {
            get { return m_parent.NominalCycleTime; }
        }

        /// <summary>
        /// This row and ResolutionD20 bind the same parent Resolution. ShowIf on HasD20 makes
        /// exactly one of them visible, each with its own selection list. The 280000 choice is
        /// offered only when HasEnhancedResolution holds.
        /// </summary>
        [Category(TSIM)]
        [DisplayName("Resolution")]
        [DescriptionName("Resolution")]
        [NumericSelection(17500L, "{0:N0}")]
        [NumericSelection(35000L, "{0:N0}")]
        [NumericSelection(70000L, "{0:N0}")]
        [NumericSelection(140000L, "{0:N0}")]
        [NumericSelection(280000L, "{0:N0}", If="HasEnhancedResolution")]
        [ShowIf("HasD20", ShowIfComparison.NotEqual, "1")]
        public decimal Resolution
        {
            get { return m_parent.Resolution; }
            // The cast to int drops any fraction; every offered choice is a whole number.
            set { m_parent.Resolution = (int)value; }
        }

        [Category(TSIM)]
        [DisplayName("Resolution")]
        [DescriptionName("Resolution")]
        [NumericSelection(15000L, "{0:N0}")]
        [NumericSelection(30000L, "{0:N0}")]
        [NumericSelection(60000L, "{0:N0}")]
        [NumericSelection(120000L, "{0:N0}")]
        [NumericSelection(240000L, "{0:N0}")]
        [ShowIf("HasD20", ShowIfComparison.Equal, "1")]
        public decimal ResolutionD20
        {
            get { return m_parent.Resolution; }
            set { m_parent.Resolution = (int)value; }
        }



        /// <summary>
        /// Hidden bounds that NumericCheck on IsolationWindow refers to by name; Recheck and Inform
        /// also use them.
        /// </summary>
        [Browsable(false)]
        public decimal IsolationWindowMinimum { get { return m_instrumentValues.IsolationRangeMinimumSpan; } }

        [Browsable(false)]
        public decimal IsolationWindowMaximum { get { return m_instrumentValues.IsolationRangeSwitchingSpan; } }


        /// <summary>
        /// The window width is stored as the End of the parent's IsolationRange. Start is not
        /// touched here.
        /// </summary>
        [Category(TSIM)]
        [DisplayName("Isolation window")]
        [DescriptionName("Isolation window")]
        [NumericCheck("IsolationWindowMinimum", "IsolationWindowMaximum", 1, Units = "m/z")]
        [RefreshProperties(RefreshProperties.Repaint)]
        public decimal IsolationWindow
        {
            get { return m_parent.IsolationRange.End; }
            set { m_parent.IsolationRange.End = value; }
        }


        /// <summary>
        /// The offset range is symmetric around zero: the minimum is the negated instrument
        /// maximum.
        /// </summary>
        [Browsable(false)]
        public decimal IsolationOffsetMinimum { get { return -m_instrumentValues.IsolationOffsetMaximum; } }

        [Browsable(false)]
        public decimal IsolationOffsetMaximum { get { return m_instrumentValues.IsolationOffsetMaximum; } }


        /// <summary>
        /// A nonzero offset stays visible to standard users, so a value they cannot otherwise see
        /// is never left hidden.
        /// </summary>
        [Browsable(false)]
        bool ShowIsolationOffset
        {
            get { return IsolationOffset != decimal.Zero || m_parent.UserRole == UserRole.Advanced; }
        }


        [Category(TSIM)]
        [DisplayName("Isolation offset")]
        [DescriptionName("Isolation offset")]
        [NumericCheck("IsolationOffsetMinimum", "IsolationOffsetMaximum", 1, Units = "m/z")]
        [ShowIf("ShowIsolationOffset")]
        public decimal IsolationOffset
        {
            get { return m_parent.IsolationOffset; }
            set { m_parent.IsolationOffset = value; }
        }



        /// <summary>
        /// 0 is displayed as a dash and 1 as "on". Inform reports this value next to
        /// MsMsConfirmationBackup.
        /// </summary>
        [Category(TSIM)]
        [DisplayName("MS/MS Confirmation")]
        [DescriptionName("MS/MS Confirmation")]
        [NumericSelection(0L, "―")]
        [NumericSelection(1L, "on")]
        [RefreshProperties(RefreshProperties.All)]
        public int MsMsConfirmation
        {
            get { return m_parent.MsMsConfirmation; }
            set { m_parent.MsMsConfirmation = value; }
        }



        /// <summary>
        /// Shown when the value differs from the parent's default or the user is advanced.
        /// </summary>
        [Browsable(false)]
        internal bool ShowAgcTarget
        {
            get { return AgcTarget != m_parent.DefaultAgcTarget || m_parent.UserRole == UserRole.Advanced; }
        }

        [Category(TSIM)]
        [DisplayName("AGC target")]
        [DescriptionName("AGC target")]
        [NumericSelection(20000L, "{0:0e0}")]
        [NumericSelection(50000L, "{0:0e0}")]
        [NumericSelection(100000L, "{0:0e0}")]
        [NumericSelection(200000L, "{0:0e0}")]
        [NumericSelection(500000L, "{0:0e0}")]
        [ShowIf("ShowAgcTarget")]
        public int AgcTarget
        {
            get { return m_parent.AgcTarget; }
            set { m_parent.AgcTarget = value; }
        }



        [Browsable(false)]
        internal decimal MaxInjectTimeMaximum { get { return m_instrumentValues.MaxInjectTimeMaximum; } }

        [Browsable(false)]
        internal bool ShowMaxInjectTime
        {
            // The minimum is shown as "auto" through MinimumSubstitutes. For a standard user the
            // row is therefore hidden while the value is auto.
            get { return m_parent.UserRole == UserRole.Advanced || MaxInjectTime != MaxInjectTimeMinimum; }
        }

        [Browsable(false)]
        internal decimal MaxInjectTimeMinimum { get { return m_parent.MaxInjectTimeMinimum; } }

        [Category(TSIM)]
        [DisplayName("Maximum IT")]
        [DescriptionName("Maximum IT")]
        [NumericCheck("MaxInjectTimeMinimum", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000"
            , MinimumSubstitutes = "auto;")]
        [ShowIf("ShowMaxInjectTime")]
        public decimal MaxInjectTime
        {
            // Binds MaxInjectTimeAutoGui, not MaxInjectTime, so the minimum-as-auto mapping is
            // handled by the parent.
            get { return m_parent.MaxInjectTimeAutoGui; }
            set { m_parent.MaxInjectTimeAutoGui = value; }
        }



        [Browsable(false)]
        internal bool ShowMicroscans
        {
            // One microscan counts as the default; the row appears for standard users only above
            // 1.
            get { return Microscans > 1 || m_parent.UserRole == UserRole.Advanced; }
        }

        [Category(TSIM)]
        [DisplayName("Microscans")]
        [DescriptionName("Microscans")]
        [NumericCheck("1", "10", 0)]
        [ShowIf("ShowMicroscans")]
        public int Microscans
        {
            get { return m_parent.Microscans; }
            set { m_parent.Microscans = value; }
        }



        [Browsable(false)]
        internal bool ShowSourceEnergy
        {
            get { return SourceEnergy > decimal.Zero || m_parent.UserRole == UserRole.Advanced; }
        }

        [Category(TSIM)]
        [DisplayName("In-source CID")]
        [DescriptionName("In-source CID")]
        [NumericCheck("0", "100", 1, Units = "eV")]
        [ShowIf("ShowSourceEnergy")]
        public decimal? SourceEnergy
        {
            // A null parent value reads as zero, so the grid and ShowSourceEnergy never see null.
            // The setter still passes null through unchanged.
            get { return m_parent.SourceEnergy ?? decimal.Zero; }
            set { m_parent.SourceEnergy = value; }
        }



        [Browsable(false)]
        internal bool ShowMsxCount
        {
            // 1 is treated as the default count; the minimum is displayed as "auto".
            get { return MsxCount != 1 || m_parent.UserRole == UserRole.Advanced; }
        }

        [Browsable(false)]
        internal int MsxCountMaximum { get { return m_instrumentValues.MsxCountMaximum; } }

        [Browsable(false)]
        internal int MsxCountMinimum { get { return m_parent.MsxCountMinimum; } }

        [Category(TSIM)]
        [DisplayName("MSX count")]
        [DescriptionName("MSX count")]
        [NumericCheck("MsxCountMinimum", "MsxCountMaximum", 0, MinimumSubstitutes = "auto;")]
        [ShowIf("ShowMsxCount")]
        public int MsxCount
        {
            get { return m_parent.MsxCountAutoGui; }
            set { m_parent.MsxCountAutoGui = value; }
        }



        [Browsable(false)]
        internal bool ShowSpectrumDataType
        {
            // Hidden for standard users while the type equals the instrument default.
            get { return m_parent.UserRole == UserRole.Advanced || SpectrumDataType != m_instrumentValues.SpectrumDataTypeDefault; }
        }

        [Category(TSIM)]
        [DisplayName("Spectrum data type")]
        [DescriptionName("Spectrum data type")]
        [ShowIf("ShowSpectrumDataType")]
        public SpectrumDataType SpectrumDataType
        {
            get { return m_parent.SpectrumDataType; }
            set { m_parent.SpectrumDataType = value; }
        }



        /// <summary>
        /// Finds the first child of the parent that is a QuantSim_MsMs and takes its
        /// PropertyContent as the MS/MS view. If either is missing, only the SIM section is
        /// reported. Most values are named by property and selected by a PrometheusElements flag.
        /// The isolation window and MS/MS confirmation instead pass current and backup values
        /// explicitly.
        /// </summary>
        public override void Inform(Generic.Reporter.Reporter reporter)
        {
            // find our MS/MS child
            QuantSim_MsMs msms = null;

            foreach (IAction child in m_parent.Children)
            {
                // The loop stops at the first match, so only one MS/MS child is ever reported.
                msms = child as QuantSim_MsMs; if (msms != null) break;
            }

            QuantSim_MsMsView msmsView = null;

            if (msms != null)
            {
                msmsView = msms.PropertyContent as QuantSim_MsMsView;
            }

            // auto report these properties
            reporter.StackNewGroups(GEN);
            if (!reporter.SupportsCfr21)
            {
                reporter.AddValue(this, "NominalCycleTime", NominalCycleTime, null);
            }
            reporter.PopStackNewGroups(TSIM);
            // Reports whichever of the two resolution rows HasD20 makes visible.
            reporter.AddValue(HasD20 ? "ResolutionD20" : "Resolution", PrometheusElements.Resolution);
            // The window is a range End rather than a single element, so its current and backup
            // values are passed together with their limits.
            reporter.AddValue(this, "IsolationWindow", m_parent.IsolationRange.End
                , m_parent.IsolationRangeBackup.End
                , IsolationWindowMinimum, IsolationWindowMaximum);
            reporter.AddValue("IsolationOffset", PrometheusElements.IsolationOffset
                , IsolationOffsetMinimum, IsolationOffsetMaximum);
            reporter.AddValue(this, "MsMsConfirmation", m_parent.MsMsConfirmation
                , m_parent.MsMsConfirmationBackup);
            reporter.AddValue("AgcTarget", PrometheusElements.AgcTarget);
            reporter.AddValue("MaxInjectTime", PrometheusElements.MaxInjectTime
                , MaxInjectTimeMinimum, MaxInjectTimeMaximum);
            reporter.AddValue("Microscans", PrometheusElements.Microscans);
            reporter.AddValue("SourceEnergy", PrometheusElements.SourceEnergy);
            reporter.AddValue("MsxCount", PrometheusElements.MsxCount
                , MsxCountMinimum, MsxCountMaximum);
            reporter.AddValue("SpectrumDataType", PrometheusElements.SpectrumDataType);

            // add grouped MS/MS settings, too
            if (msmsView != null )
            {
                // MS/MS values are reported against the child action, with limits taken from its
                // view. The charge-state lower bound is the literal 1.
                reporter.PopStackNewGroups(MS2CONF);

                reporter.AddValue(msms, HasD20 ? "ResolutionD20MsMs" : "ResolutionMsMs"
                    , PrometheusElements.Resolution);
                reporter.AddValue(msmsView, "IsolationWindowMsMs", msms.IsolationRange.End
                    , msms.IsolationRangeBackup.End, msmsView.IsolationWindowMinimum, msmsView.IsolationWindowMaximum);
                reporter.AddValue(msms, "IsolationOffsetMsMs"
                    , PrometheusElements.IsolationOffset
                    , msmsView.IsolationOffsetMinimum, msmsView.IsolationOffsetMaximum);

                // The HCD energy property name is chosen by HasLabileCompoundSupport.
                reporter.AddValue(msms, HasLabileCompoundSupport ? "HcdEnergyMsMsLow" : "HcdEnergyMsMs"
                    , PrometheusElements.HcdEnergy);
                reporter.AddValue(msms, "DdFirstMassMsMs", PrometheusElements.DdFirstMass);

                reporter.AddValue(msms, "DefaultChargeState", PrometheusElements.DefaultChargeState
                    , 1, msmsView.DefaultChargeStateMaximum);
                reporter.AddValue(msms, "AgcTargetMsMs", PrometheusElements.AgcTarget);
                reporter.AddValue(msms, "MaxInjectTimeMsMs", PrometheusElements.MaxInjectTime
                    , msmsView.MaxInjectTimeMinimum, msmsView.MaxInjectTimeMaximum);
                reporter.AddValue(msms, "UnderfillRatio", PrometheusElements.UnderfillRatio
                    , msmsView.UnderFillMinimum, msmsView.UnderFillMaximum);
                reporter.AddValue(msms, "LcHoldoff", PrometheusElements.LcHoldoff);
                reporter.AddValue(msms, "DynamicExclusion"
                    , PrometheusElements.DynamicExclusion
                    , msmsView.DynamicExclusionMinimum, msmsView.DynamicExclusionMaximum);
                // As with the cycle time, the loop count is omitted when CFR 21 reporting is
                // supported.
                if (!reporter.SupportsCfr21)
                {
                    reporter.AddValue(msms, "Loop_CountMsMs", PrometheusElements.Loop_Count);
                }
                reporter.AddValue(msms, "SpectrumDataTypeMsMs", PrometheusElements.SpectrumDataType);
            }
        }


        [Browsable(false)]
        public override PrometheusAction Node
        {
            get { return m_parent; }
        }
    }
}
