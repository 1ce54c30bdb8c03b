/*
 * Exposes one QuantSim_MsMs action's settings in a property grid, under the MS/MS confirmation and
 * related categories. Each visible property reads and writes straight through to the parent
 * action. Hidden companion properties supply bounds, defaults, increments and show/hide
 * conditions, which attributes such as NumericCheck, ShowIf and DefaultValueFor look up by name.
 * So renaming a companion property silently breaks the attribute that names it. Most show
 * conditions follow one pattern: a field appears for Advanced users, or when its value differs
 * from its default or minimum. The constructor builds the apex-trigger range presenter, and
 * Recheck clamps isolation values when the action sits under a QuantSim_Fullscan.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing.Design;

using Brimerel.MethodEditor;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Generic.Editors;
using Brimerel.MethodEditor.Deukalion.Editors;
using Brimerel.MethodEditor.Deukalion.Properties;

namespace Brimerel.MethodEditor.Deukalion.Quant.Sim
{
    #region -- class QuantSim_MsMsView ------------------------------------------
    /// <summary>The <see cref="QuantSim_MsMsView"/> class is a view that can be
    /// used within a <see cref="UiTypeEditorExtended"/> UI type editor
    /// to display and edit a <see cref="QuantSim_MsMs"/> action instance
    /// within a <see cref="IModularPropertyContainer"/> property grid.</summary>
    internal class QuantSim_MsMsView : PrometheusActionView
    {
        #region -- fields -------------------------------

        /// <summary>
        /// The edited action; every grid property forwards to it, so the view keeps no copy of the
        /// setting values itself.
        /// </summary>
        private QuantSim_MsMs m_parent;
        /// <summary>
        /// Built once in the constructor and reused by the LcHoldoff getter to turn the parent's
        /// stored range into a grid range that understands "auto", dash and empty input.
        /// </summary>
        private IUiRange m_lcHoldoffTimeFactory;
        /// <summary>
        /// Read once from the parent in the constructor and never reassigned; all
        /// instrument-derived bounds below come from this reference.
        /// </summary>
        private InstrumentValues m_instrumentValues;
        #endregion
        #region -- constructor --------------------------
        internal QuantSim_MsMsView(QuantSim_MsMs parent)
        { // . . . . . . . . . . . . . . . . . . . . . . QuantSim_MsMsView(QuantSim_MsMs)
            m_parent = parent;
            // Must be assigned before the presenter is built, because LcHoldoffRangeMinimum, used
            // in the next statements, reads m_instrumentValues and would throw on null otherwise.
            m_instrumentValues = m_parent.InstrumentValues;

            // Seconds are the base unit; the other factors convert to seconds, so "2 min"
            // corresponds to 120 and "500 ms" to 0.5.
            IList<IUnit> units = m_parent.Toolbox.CreateUnitList("s;ms=0.001;min=60;h=3600");
            // The same replacement list is passed twice to the presenter; "auto" maps to
            // LcHoldoffRangeMinimum (one epsilon below the instrument minimum) and the dash to 0.
            var autoVal = new List<IValueReplacement>
            {
                new ValueReplacement("auto", LcHoldoffRangeMinimum),
                new ValueReplacement("―", 0)
            };
            // Lower limit is LcHoldoffRangeMinimum rather than the raw instrument minimum, so the
            // "auto" value itself lies inside the allowed range.
            m_lcHoldoffTimeFactory = new AutoValuePresenter(
                LcHoldoffRangeMinimum, m_instrumentValues.LcHoldoffRangeMaximum,
                m_instrumentValues.LcHoldoffRangeFractionsRange,
                0, m_instrumentValues.LcHoldoffRangeEpsilon, false, units, autoVal, autoVal,
                null, null);
            // Dash, empty text and "0" all name the 0..0 range, so clearing the field yields zero
            // at both ends.
            m_lcHoldoffTimeFactory.GetRangeNames().Add(new RangeReplacement("―",
                StringComparison.CurrentCultureIgnoreCase, 0, 0, false));
            m_lcHoldoffTimeFactory.GetRangeNames().Add(new RangeReplacement("",
                StringComparison.CurrentCultureIgnoreCase, 0, 0, false));
            m_lcHoldoffTimeFactory.GetRangeNames().Add(new RangeReplacement("0",
                StringComparison.CurrentCultureIgnoreCase, 0, 0, false));
            // A range whose ends both equal LcHoldoffRangeMinimum is shown and entered as "auto".
            m_lcHoldoffTimeFactory.GetRangeNames().Add(new RangeReplacement("auto",
                StringComparison.CurrentCultureIgnoreCase,
                LcHoldoffRangeMinimum, LcHoldoffRangeMinimum, false));
            // Second "auto" entry covers stored ranges of -1..-1; the LcHoldoff getter also
            // rewrites -1 ends to LcHoldoffRangeMinimum.
            m_lcHoldoffTimeFactory.GetRangeNames().Add(new RangeReplacement("auto",
                StringComparison.CurrentCultureIgnoreCase, -1, -1, false));
        } // . . . . . . . . . . . . . . . . . . . . . . QuantSim_MsMsView(QuantSim_MsMs)
        #endregion
        #region -- methods ------------------------------
        /// <summary>
        /// Only acts when the action's parent is a QuantSim_Fullscan; otherwise the values are left
        /// as they are.
        /// </summary>
        internal void Recheck()
        { // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . Recheck()
            if (m_parent.Parent is QuantSim_Fullscan)
            {
                // Clamps the window end into [IsolationWindowMinimum, IsolationWindowMaximum];
                // with bounds 0.4 and 2.0, an End of 5 becomes Max(5, 0.4) = 5, then Min(5, 2.0) =
                // 2.0.
                m_parent.IsolationRange.End = Math.Min(Math.Max(
                    m_parent.IsolationRange.End, IsolationWindowMinimum),
                    IsolationWindowMaximum);
                // Clamps the offset into the symmetric range; with an instrument maximum of 1, an
                // offset of -3 becomes Min(-3, 1) = -3, then Max(-3, -1) = -1.
                m_parent.IsolationOffset = Math.Max(Math.Min(
                    m_parent.IsolationOffset, IsolationOffsetMaximum),
                    IsolationOffsetMinimum);
            }
        } // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . Recheck()
        #endregion
        #region -- properties ---------------------------
        #region -- properties/general
        /// <summary>
        /// SourceEnergy reads a null as 0, so an unset energy is hidden for non-Advanced users.
        /// </summary>
        [Browsable(false)]
        internal bool ShowSourceEnergy
            => SourceEnergy > 0 || m_parent.UserRole == UserRole.Advanced;

        [Category("General"), DisplayName("In-source CID"), DescriptionName("In-source CID")]
        [NumericCheck("0", "100", 1, Units = "eV"), ShowIf("ShowSourceEnergy")]
        [Lend(typeof(QuantSim_FullscanView), ParentCollect = true)]
        public decimal? SourceEnergy
        { // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . SourceEnergy
            // Null is shown as 0, but the setter passes the value through unchanged, so null can
            // still be stored.
            get { return m_parent.SourceEnergy ?? 0; }
            set { m_parent.SourceEnergy = value; }
        } // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . SourceEnergy

        [Browsable(false)]
        internal bool ShowMicroscansMsMs
            => (Microscans > 1) || (m_parent.UserRole == UserRole.Advanced);

        [Category("Targeted-SIM"), DisplayName("Microscans"), DescriptionName("Microscans")]
        [NumericCheck("1", "10", 0), Lend(typeof(QuantSim_FullscanView), ParentCollect = true)]
        public int Microscans
        { // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . Microscans
            get { return m_parent.Microscans; }
            set { m_parent.Microscans = value; }
        } // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . Microscans

        /// <summary>
        /// Shares the parent's Resolution with ResolutionD20MsMs; the HasD20 condition decides
        /// which of the two choice lists is shown, and 280000 is offered only when
        /// HasEnhancedResolution holds.
        /// </summary>
        [Category("MS/MS Confirmation"), DisplayName("Resolution")]
        [DescriptionName("Resolution")]
        [NumericSelection(17500, "{0:N0}"), NumericSelection(35000, "{0:N0}")]
        [NumericSelection(70000, "{0:N0}"), NumericSelection(140000, "{0:N0}"), NumericSelection(280000, "{0:N0}", If = "HasEnhancedResolution")]
        [Lend(typeof(QuantSim_FullscanView), ParentCollect = true)]
        [ShowIf("HasD20", ShowIfComparison.NotEqual, "1")]
        public decimal ResolutionMsMs
        {
            get { return m_parent.Resolution; }
            // The cast to int drops any fractional part; the offered selections are all whole
            // numbers.
            set { m_parent.Resolution = (int)value; }
        }

        /// <summary>
        /// Alternative choice list for the same Resolution value, shown only when HasD20 equals
        /// "1".
        /// </summary>
        [Category("MS/MS Confirmation"), DisplayName("Resolution")]
        [DescriptionName("Resolution")]
        [NumericSelection(15000, "{0:N0}"), NumericSelection(30000, "{0:N0}"), NumericSelection(60000, "{0:N0}")]
        [NumericSelection(120000, "{0:N0}"), NumericSelection(240000, "{0:N0}")]
        [Lend(typeof(QuantSim_FullscanView), ParentCollect = true)]
        [ShowIf("HasD20", ShowIfComparison.Equal, "1")]
        public decimal ResolutionD20MsMs
        {
            get { return m_parent.Resolution; }
            set { m_parent.Resolution = (int)value; }
        }

        /// <summary>
        /// Lower bound for the isolation window, used both by the NumericCheck on
        /// IsolationWindowMsMs and by Recheck.
        /// </summary>
        [Browsable(false)]
        public decimal IsolationWindowMinimum
        { // . . . . . . . . . . . . . . . . . . . . . . . . . . . IsolationWindowMinimum
            get { return m_instrumentValues.IsolationRangeMinimumSpan; }
        } // . . . . . . . . . . . . . . . . . . . . . . . . . . . IsolationWindowMinimum
        [Browsable(false)]
        public decimal IsolationWindowMaximum
        { // . . . . . . . . . . . . . . . . . . . . . . . . . . . IsolationWindowMaximum
            get { return m_instrumentValues.IsolationRangeSwitchingSpan; }
        } // . . . . . . . . . . . . . . . . . . . . . . . . . . . IsolationWindowMaximum

        /// <summary>
        /// Edits only the End of the parent's IsolationRange; the Repaint refresh redraws the grid
        /// after a change.
        /// </summary>
        [Category("MS/MS Confirmation"), DisplayName("Isolation window")]
        [DescriptionName("Isolation window")]
        [NumericCheck("IsolationWindowMinimum", "IsolationWindowMaximum", 1, Units = "m/z")]
        [Lend(typeof(QuantSim_FullscanView), ParentCollect = true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public decimal IsolationWindowMsMs
        { // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . .
            get { return m_parent.IsolationRange.End; }
            set { m_parent.IsolationRange.End = value; }
        } // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . .

        [Browsable(false)]
        public decimal IsolationOffsetMinimum
        { // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . IsolationOffsetMinimum
            // The offset range is symmetric around zero: an instrument maximum of 2 gives -2..2.
            get { return -m_instrumentValues.IsolationOffsetMaximum; }
        } // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . IsolationOffsetMinimum
        [Browsable(false)]
        public decimal IsolationOffsetMaximum
        { // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . IsolationOffsetMaximum
            get { return m_instrumentValues.IsolationOffsetMaximum; }
        } // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . IsolationOffsetMaximum

        /// <summary>
        /// Private, but still found by the ShowIf attribute through its name string.
        /// </summary>
        [Browsable(false)]
        private bool ShowIsolationOffset
            => (IsolationOffsetMsMs != 0) || (m_parent.UserRole == UserRole.Advanced);

        [Category("MS/MS Confirmation"), DisplayName("Isolation offset"), DescriptionName("Isolation offset")]
        [NumericCheck("IsolationOffsetMinimum", "IsolationOffsetMaximum", 1, Units = "m/z")]
        [Lend(typeof(QuantSim_FullscanView), ParentCollect = true)]
        [ShowIf("ShowIsolationOffset")]
        public decimal IsolationOffsetMsMs
        { // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . IsolationOffsetMsMs
            get { return m_parent.IsolationOffset; }
            set { m_parent.IsolationOffset = value; }
        } // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . IsolationOffsetMsMs
        #endregion
        #region -- properties/ms/ms
        /// <summary>
        /// Supplies the HCD default through the DefaultValueFor attribute on both energy
        /// properties.
        /// </summary>
        [Browsable(false)]
        internal decimal DefaultValueHcd
            => QuantSim_MsMs.DefaultNce;

        /// <summary>
        /// Both energy properties edit the same parent HcdEnergies and differ only in their type
        /// converter; HasLabileCompoundSupport picks which one appears.
        /// </summary>
        [Category("MS/MS Confirmation"), DisplayName("(N)CE / stepped (N)CE")]
        [DescriptionName("(N)CE / stepped (N)CE", typeof(DeukalionDescriptions))]
        [Lend(typeof(QuantSim_FullscanView), ParentCollect = true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValueFor(typeof(decimal), "DefaultValueHcd", Indirect = true)]
        [Editor(typeof(CollisionEnergyEditor), typeof(UITypeEditor))]
        [Editor(typeof(Editors.CollisionEnergyConverter), typeof(TypeConverter))]
        [ShowIf("HasLabileCompoundSupport", ShowIfComparison.NotEqual, "True")]
        public CollisionEnergies HcdEnergyMsMs
        { // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . HcdEnergyMsMs
            get { return m_parent.HcdEnergies; }
            set { m_parent.HcdEnergies = value; }
        } // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . HcdEnergyMsMs

        [Category("MS/MS Confirmation"), DisplayName("(N)CE / stepped (N)CE")]
        [DescriptionName("(N)CE / stepped (N)CE", typeof(DeukalionDescriptions))]
        [Lend(typeof(QuantSim_FullscanView), ParentCollect = true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValueFor(typeof(decimal), "DefaultValueHcd", Indirect = true)]
        [Editor(typeof(CollisionEnergyEditor), typeof(UITypeEditor))]
        [Editor(typeof(Editors.LowCollisionEnergyConverter), typeof(TypeConverter))]
        [ShowIf("HasLabileCompoundSupport")]
        public CollisionEnergies HcdEnergyMsMsLow
        { // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . HcdEnergyMsMsLow
            get { return m_parent.HcdEnergies; }
            set { m_parent.HcdEnergies = value; }
        } // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . HcdEnergyMsMsLow

        #region -- first mass
        [Browsable(false)]
        public decimal DdFirstMassMinimum
        { // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . DdFirstMassMinimum
            get { return m_instrumentValues.DdFirstMassMinimum; }
        } // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . DdFirstMassMinimum

        /// <summary>
        /// Upper bound comes from the quant-specific instrument maximum, while the lower bound uses
        /// the general DdFirstMassMinimum.
        /// </summary>
        [Browsable(false)]
        public decimal DdFirstMassMaximum
        { // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . DdFirstMassMaximum
            get { return m_instrumentValues.QuantDdFirstMassMaximum; }
        } // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . DdFirstMassMaximum

        /// <summary>
        /// Dash, empty text and "dynamic first mass" are all substituted by 0 on entry.
        /// </summary>
        [Category("MS/MS Confirmation"), DisplayName("Fixed first mass"), DescriptionName("Fixed first mass")]
        [NumericCheck("DdFirstMassMinimum", "DdFirstMassMaximum", 1, Substitutes = "―=0;=0;dynamic first mass=0"
          , Units = "m/z")]
        [Lend(typeof(QuantSim_FullscanView), ParentCollect = true)]
        public decimal DdFirstMassMsMs
        { // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . DdFirstMassMsMs
            get { return m_parent.DdFirstMass; }
            set { m_parent.DdFirstMass = value; }
        } // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . DdFirstMassMsMs

        /// <summary>
        /// Upper bound for DefaultChargeState; the lower bound is fixed at 1.
        /// </summary>
        [Browsable(false)]
        public decimal DefaultChargeStateMaximum
            => m_instrumentValues.DefaultChargeStateMaximum;

        [Category("MS/MS Confirmation"), DisplayName("Default charge state"), DescriptionName("Default charge state")]
        [Lend(typeof(QuantSim_FullscanView), ParentCollect = true)]
        [NumericCheck("1", "DefaultChargeStateMaximum", 0)]
        public int DefaultChargeState
        {
            get { return m_parent.DefaultChargeState; }
            set { m_parent.DefaultChargeState = value; }
        }
        #endregion

        #region -- agc target

        /// <summary>
        /// Hidden for non-Advanced users while the target equals the parent's DefaultAgcTarget.
        /// </summary>
        [Browsable(false)]
        private bool ShowAgcTarget
            => (AgcTargetMsMs != m_parent.DefaultAgcTarget) || m_parent.UserRole == UserRole.Advanced;

        [Category("MS/MS Confirmation"), DisplayName("AGC target"), DescriptionName("AGC target")]
        [NumericSelection(20000, "{0:0e0}"), NumericSelection(50000, "{0:0e0}"), NumericSelection(100000, "{0:0e0}")]
        [NumericSelection(200000, "{0:0e0}"), NumericSelection(500000, "{0:0e0}")]
        [Lend(typeof(QuantSim_FullscanView), ParentCollect = true)]
        [ShowIf("ShowAgcTarget")]
        public int AgcTargetMsMs
        { // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . AgcTargetMsMs
            get { return m_parent.AgcTarget; }
            set { m_parent.AgcTarget = value; }
        } // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . AgcTargetMsMs
        #endregion

        #region -- maximum injection time
        [Browsable(false)]
        internal decimal MaxInjectTimeMaximum
            => m_parent.MaxInjectTimeMaximum;

        /// <summary>
        /// Hidden for non-Advanced users while the value sits at the minimum, which the grid shows
        /// as "auto".
        /// </summary>
        [Browsable(false)]
        internal bool ShowMaxInjectTime
            => m_parent.UserRole == UserRole.Advanced
                || MaxInjectTimeMsMs != MaxInjectTimeMinimum;

        [Browsable(false)]
        internal decimal MaxInjectTimeMinimum
            => m_parent.MaxInjectTimeMinimum;


        /// <summary>
        /// Values are in milliseconds, and "s" multiplies by 1000; the minimum value is displayed
        /// as "auto".
        /// </summary>
        [Category("MS/MS Confirmation"), DisplayName("Maximum IT")]
        [DescriptionName("Maximum IT")]
        [NumericCheck("MaxInjectTimeMinimum", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000",
            MinimumSubstitutes = "auto;")]
        [Lend(typeof(QuantSim_FullscanView), ParentCollect = true)]
        [ShowIf("ShowMaxInjectTime")]
        public decimal MaxInjectTimeMsMs
        {
            // Goes through the parent's auto-aware GUI property rather than a raw value, so the
            // "auto" minimum round-trips through the grid.
            get { return this.m_parent.MaxInjectTimeAutoGui; }
            set { this.m_parent.MaxInjectTimeAutoGui = value; }
        }
        #endregion


        #region -- Underfill ratio

        /// <summary>
        /// The minimum comes from the parent action, while the maximum and increment come from the
        /// instrument values.
        /// </summary>
        [Browsable(false)]
        public decimal UnderFillMinimum
            => m_parent.UnderfillMinimum;

        [Browsable(false)]
        public decimal UnderFillMaximum
            => m_instrumentValues.UnderfillMaximum;

        [Browsable(false)]
        public decimal UnderFillMinimumIncrement
            => m_instrumentValues.UnderfillEpsilon;

        /// <summary>
        /// Hidden for non-Advanced users while the ratio equals the minimum, that is, while it
        /// shows as "auto".
        /// </summary>
        [Browsable(false)]
        public bool ShowUnderfillRatio
            => (UnderfillRatio != UnderFillMinimum) || m_parent.UserRole == UserRole.Advanced;

        [Category("MS/MS Confirmation"), DisplayName("Underfill ratio"), DescriptionName("Underfill ratio")]
        [Lend(typeof(QuantSim_FullscanView), ParentCollect = true)]
        [NumericCheck("UnderFillMinimum", "UnderFillMaximum", 1, "1", "UnderFillMinimumIncrement", Units = "%"
          , MinimumSubstitutes = "auto", Substitutes = "―=0;=0")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [ShowIf("ShowUnderfillRatio")]
        public decimal UnderfillRatio
        {
            get { return m_parent.UnderfillRatioAutoGui; }
            set { m_parent.UnderfillRatioAutoGui = value; }
        }
        #endregion

        #region -- Apex trigger

        /// <summary>
        /// Sits one epsilon below the instrument minimum; with a minimum of 0 and an epsilon of 0.1
        /// it is -0.1, and the presenter treats that value as "auto".
        /// </summary>
        [Browsable(false)]
        public decimal LcHoldoffRangeMinimum
            => m_instrumentValues.LcHoldoffRangeMinimum - m_instrumentValues.LcHoldoffRangeEpsilon;

        [Browsable(false)]
        public decimal LcHoldoffRangeMaximum
            => m_instrumentValues.LcHoldoffRangeMaximum;

        [Browsable(false)]
        public bool ShowApexTrigger
        { // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . ShowApexTrigger
            get
            {
                // Each access builds a fresh range through the LcHoldoff getter; the field is
                // hidden only when both ends equal the auto value and the user is not Advanced.
                return (LcHoldoff.Low != LcHoldoffRangeMinimum) ||
                       (LcHoldoff.High != LcHoldoffRangeMinimum) || m_parent.UserRole == UserRole.Advanced;
            }
        } // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . ShowApexTrigger

        [Category("MS/MS Confirmation"), DisplayName("Apex trigger"), DescriptionName("Apex trigger")]
        [Lend(typeof(QuantSim_FullscanView), ParentCollect = true)]
        [ShowIf("ShowApexTrigger")]
        public IUiRange LcHoldoff
        { // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . .LcHoldoff
            get
            {
                // A new UI range is created from the parent's stored range on every read, so edits
                // to the returned object reach the parent only through the setter.
                IUiRange holdoff = m_lcHoldoffTimeFactory.CreateFrom(m_parent.LcHoldoff);
                if (holdoff.Low == -1)
                { // -1 is earlier replacement with auto value, indicate it - TFS 69907
                    holdoff.Low = LcHoldoffRangeMinimum;
                }
                if (holdoff.High == -1)
                { // -1 is earlier replacement with auto value, indicate it - TFS 69907
                    holdoff.High = LcHoldoffRangeMinimum;
                }
                return holdoff;
            }
            set
            { // . . . . . . . . . . . . . . . . . . . . . . . LcHoldoff
                // Copies the edited range into the parent's existing LcHoldoff object instead of
                // replacing that object.
                m_parent.LcHoldoff.Set(value);
            } // . . . . . . . . . . . . . . . . . . . . . . . LcHoldoff
        } // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . .LcHoldoff
        #endregion

        #region -- Dynamic exclusion

        [Browsable(false)]
        public decimal DynamicExclusionMaximum => m_instrumentValues.DynamicExclusionMaximum;

        /// <summary>
        /// The minimum comes from the parent action, while the maximum and increment come from the
        /// instrument values.
        /// </summary>
        [Browsable(false)]
        public decimal DynamicExclusionMinimum => m_parent.DynamicExclusionMinimum;

        [Browsable(false)]
        public decimal DynamicExclusionMinimumIncrement => m_instrumentValues.DynamicExclusionEpsilon;

        /// <summary>
        /// Hidden for non-Advanced users while the value equals the minimum, which is displayed as
        /// "auto".
        /// </summary>
        [Browsable(false)]
        public bool ShowDynamicExclusion
            => (DynamicExclusion != DynamicExclusionMinimum) || m_parent.UserRole == UserRole.Advanced;

        /// <summary>
        /// Values are in seconds; dash and empty text become 0, and the minimum displays as "auto".
        /// </summary>
        [Category("MS/MS Confirmation"), DisplayName("Dynamic exclusion"), DescriptionName("Dynamic exclusion")]
        [Lend(typeof(QuantSim_FullscanView), ParentCollect = true)]
        [NumericCheck("DynamicExclusionMinimum", "DynamicExclusionMaximum", 1, "1",
            "DynamicExclusionMinimumIncrement", Units = "s", MinimumSubstitutes = "auto",
            Substitutes = "―=0;=0")]
        [ShowIf("ShowDynamicExclusion")]
        public decimal DynamicExclusion
        {
            // Goes through the parent's GUI-facing property, so the "auto" minimum is handled
            // there.
            get { return m_parent.DynamicExclusionGui; }
            set { m_parent.DynamicExclusionGui = value; }
        }
        #endregion

        #region -- loop count
        // Loop count has minumum value 1 and 0 is invalid
        [Browsable(false)]
        public bool ShowLoop_Count
            => m_parent.UserRole == UserRole.Advanced;

        /// <summary>
        /// Read-only in the grid and shown only to Advanced users; the allowed range is 1 to 100.
        /// </summary>
        [Category("MS/MS Confirmation"), DisplayName("Loop count"), DescriptionName("Loop count")]
        [NumericCheck("1", "100", 0), Lend(typeof(QuantSim_FullscanView), ParentCollect = true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [ReadOnly(true), ShowIf("ShowLoop_Count")]
        public int Loop_CountMsMs
        { // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . Loop_CountMsMs
            get { return m_parent.Loop_Count; }
            set { m_parent.Loop_Count = value; }
        } // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . Loop_CountMsMs
        #endregion

        #region -- Spectrum data type

        [Browsable(false)]
        internal bool ShowSpectrumDataType
        { // ------------------------------------------------- ShowSpectrumDataType
            get
            {
                // Shown for Advanced users or when the data type differs from the instrument's
                // default.
                return (m_parent.UserRole == UserRole.Advanced) || SpectrumDataTypeMsMs != m_instrumentValues.SpectrumDataTypeDefault;
            }
        } // ------------------------------------------------- ShowSpectrumDataType

        [Category("MS/MS Confirmation"), DisplayName("Spectrum data type")]
        [DescriptionName("Spectrum data type")]
        [ShowIf("ShowSpectrumDataType")]
        [Lend(typeof(QuantSim_FullscanView), ParentCollect = true)]
        public SpectrumDataType SpectrumDataTypeMsMs
        { // . . . . . . . . . . . . . . . . . . . . . . . . . . . . SpectrumDataTypeMsMs
            get
            {
                return m_parent.SpectrumDataType;
            }
            set { m_parent.SpectrumDataType = value; }
        } // . . . . . . . . . . . . . . . . . . . . . . . . . . . . SpectrumDataTypeMsMs
        #endregion

        
        #endregion
        #endregion
        #region -- implementation of IReporterInformant
        /// <summary>
        /// Calling this always throws, so this view must not be handed to a reporter.
        /// </summary>
        public override void Inform(Reporter reporter)
        { // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . Inform
            throw new NotImplementedException("This class should not have the need to implement this functionality.");
        } // . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . Inform
        #endregion

        #region -- IPrometheusActionView Member

        /// <summary>
        /// Returns the edited action itself, which links the view back to its QuantSim_MsMs node.
        /// </summary>
        [Browsable(false)]
        public override PrometheusAction Node => m_parent;

        #endregion
    } // class QuantSim_MsMsView
    #endregion // class QuantSim_MsMsView
} // namespace Brimerel.MethodEditor.Deukalion.Quant.Sim
