/*
 * Presents the MS/MS confirmation settings of a QuantFullMS_MsMs node as property-grid rows. Each
 * visible property reads from and writes to the parent node, and hidden companion members supply
 * the limits, steps and flags that NumericCheck, DefaultValueFor and ShowIf attributes refer to by
 * name. Most limits come from the InstrumentValues object read once in the constructor, and a few
 * come from the parent itself. The constructor also builds two presenters: one turns the parent's
 * LC holdoff into an editable range that understands "auto" and dash texts, the other is a
 * mass-range presenter with a lower cut-off. Many rows stay hidden while they hold their default
 * value unless the user role is Advanced.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Generic.Editors;
using Brimerel.MethodEditor.Deukalion.Editors;

namespace Brimerel.MethodEditor.Deukalion.Quant.FullMS
{
    /// <summary>
    /// View object handed to the property grid for one MS/MS node; Node returns that node so
    /// callers can get from the view back to the method parameter it edits.
    /// </summary>
    internal class QuantFullMS_MsMsView : PrometheusActionView
    {
        // Data
        private QuantFullMS_MsMs m_parent;
        /// <summary>
        /// Taken from the parent once in the constructor; every limit property below reads this
        /// field rather than asking the parent again.
        /// </summary>
        private InstrumentValues m_instrumentValues;
        /// <summary>
        /// Converts the parent's LcHoldoff into the IUiRange shown in the "Apex trigger" row,
        /// including the text replacements set up in the constructor.
        /// </summary>
        private IUiRange m_lcHoldoffTimeFactory;
        /// <summary>
        /// Mass-range presenter built from the four limit methods in the visibility region.
        /// </summary>
        private IUiRange m_massFactory;

        internal QuantFullMS_MsMsView(QuantFullMS_MsMs parent)
        {
            m_parent = parent;
            m_instrumentValues = m_parent.InstrumentValues;

            // Unit factors are relative to seconds, so a user entry of 2 min becomes 120 s and 500
            // ms becomes 0.5 s.
            var secondsMinSeed = m_parent.Toolbox.CreateUnitList("s;ms=0.001;min=60;h=3600");
            // "auto" stands for LcHoldoffRangeMinimum and the dash text for zero; the same list is
            // passed to the presenter in two argument positions.
            var automaticSelectionRepresentation = new List<IValueReplacement>(new IValueReplacement[]
                {
                    new ValueReplacement("auto", LcHoldoffRangeMinimum),
                    new ValueReplacement("―", 0M),
                });
            // The lower bound is LcHoldoffRangeMinimum, which sits one epsilon below the
            // instrument's real minimum, so that value is free to mean "auto".
            m_lcHoldoffTimeFactory = new AutoValuePresenter(LcHoldoffRangeMinimum,
                                                            m_instrumentValues.LcHoldoffRangeMaximum,
                                                            m_instrumentValues.LcHoldoffRangeFractionsRange,
                                                            0,
                                                            m_instrumentValues.LcHoldoffRangeEpsilon,
                                                            false,
                                                            secondsMinSeed,
                                                            automaticSelectionRepresentation,
                                                            automaticSelectionRepresentation,
                                                            null,
                                                            null);
            // The dash, the empty string and "0" all map to the range 0..0, so each of these
            // inputs clears the holdoff.
            m_lcHoldoffTimeFactory.GetRangeNames().Add(new RangeReplacement("―", StringComparison.CurrentCultureIgnoreCase, 0.0M, 0.0M, false));
            m_lcHoldoffTimeFactory.GetRangeNames().Add(new RangeReplacement("", StringComparison.CurrentCultureIgnoreCase, 0.0M, 0.0M, false));
            m_lcHoldoffTimeFactory.GetRangeNames().Add(new RangeReplacement("0", StringComparison.CurrentCultureIgnoreCase, 0.0M, 0.0M, false));
            // "auto" maps to the range LcHoldoffRangeMinimum..LcHoldoffRangeMinimum, the same
            // value the "auto" value replacement uses.
            m_lcHoldoffTimeFactory.GetRangeNames().Add(new RangeReplacement("auto", StringComparison.CurrentCultureIgnoreCase, LcHoldoffRangeMinimum,
                                                                            LcHoldoffRangeMinimum, false));
            // A second "auto" entry covers the -1..-1 range, so a parent holding -1 still reads as
            // "auto"; the LcHoldoff getter also rewrites -1 to the minimum.
            m_lcHoldoffTimeFactory.GetRangeNames().Add(new RangeReplacement("auto", StringComparison.CurrentCultureIgnoreCase, -1.0M, -1.0M, false));

            // The limits are passed as method groups wrapped in ValueProxy rather than as numbers,
            // so the presenter obtains them through the methods below.
            m_massFactory = new MassRangePresenterWithLowerCutOff(new ValueProxy(MassRangeMinimumMsMs), new ValueProxy(MassRangeMaximumMsMs), new ValueProxy(IsolationRangeMinimumCutOff), new ValueProxy(MinimumRangeWidth),
                 m_instrumentValues.MassRangeFractionsRange, m_instrumentValues.MassRangeRatioMaximum, true);
        }

        #region Visibility control methods

        /// <summary>
        /// The [Browsable(false)] attributes on these methods and properties keep them out of the
        /// grid; they exist only to feed presenters and attributes.
        /// </summary>
        [Browsable(false)]
        private decimal MassRangeMinimumMsMs()
        {
            return m_instrumentValues.MassRangeMinimum;
        }

        [Browsable(false)]
        private decimal MassRangeMaximumMsMs()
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
            return m_instrumentValues.IsolationRangeSwitchingSpan;
        }

        #endregion

        #region Public Monitor functions
        /// <summary>
        /// Clamps only when the parent's Parent is a QuantFullMS_Fullscan; under any other parent
        /// the values are left unchanged.
        /// </summary>
        internal void Recheck()
        {
            if (m_parent.Parent is QuantFullMS_Fullscan)
            {
                // Max then Min: with minimum 0.4, maximum 4 and End 10 the result is Min(10, 4) =
                // 4. If the minimum ever exceeded the maximum, the maximum would win because Min
                // is applied last.
                m_parent.IsolationRange.End = Math.Min(Math.Max(m_parent.IsolationRange.End, IsolationWindowMinimum), IsolationWindowMaximum);
                // Min then Max: with offset maximum 2 and offset -5 the result is Max(-5, -2) =
                // -2. Here the minimum wins if the bounds ever cross.
                m_parent.IsolationOffset = Math.Max(Math.Min(m_parent.IsolationOffset, IsolationOffsetMaximum), IsolationOffsetMinimum);
            }
        }
        #endregion

        #region Properties for PropertyGrid

        #region MS/MS Confirmation

        #region ResolutionMsMs
        /// <summary>
        /// PropertyGrid interface to method parameter
        /// </summary>
        [Category("MS/MS Confirmation")]
        [DisplayName("Resolution")]
        [DescriptionName("Resolution")]
        [NumericSelection(17500, "{0:N0}")]
        [NumericSelection(35000, "{0:N0}")]
        [NumericSelection(70000, "{0:N0}")]
        [NumericSelection(140000, "{0:N0}")]
        [NumericSelection(280000, "{0:N0}", If = "HasEnhancedResolution")]
        [Lend(typeof(QuantFullMS_FullscanView), ParentCollect = true)]
        [ShowIf("HasD20",ShowIfComparison.NotEquals,"1")]
        public decimal ResolutionMsMs
        {
            get
            {
                // Shares the parent's Resolution with ResolutionD20MsMs; the ShowIf on HasD20
                // decides which of the two rows, and which selection list, appears.
                return m_parent.Resolution;
            }
            set
            {
                // The cast truncates toward zero, so a typed 17500.9 is stored as 17500.
                m_parent.Resolution = (int)value;
            }
        }

        #endregion

        #region ResolutionD20MsMs
        /// <summary>
        /// PropertyGrid interface to method parameter
        /// </summary>
        [Category("MS/MS Confirmation")]
        [DisplayName("Resolution")]
        [DescriptionName("Resolution")]
        [NumericSelection(15000, "{0:N0}")]
        [NumericSelection(30000, "{0:N0}")]
        [NumericSelection(60000, "{0:N0}")]
        [NumericSelection(120000, "{0:N0}")]
        [NumericSelection(240000, "{0:N0}")]
        [Lend(typeof(QuantFullMS_FullscanView), ParentCollect = true)]
        [ShowIf("HasD20",ShowIfComparison.Equals,"1")]
        public decimal ResolutionD20MsMs
        {
            get
            {
                // Reads the same Resolution field as ResolutionMsMs but offers a different list of
                // values.
                return m_parent.Resolution;
            }
            set
            {
                // Same truncating cast as in ResolutionMsMs, since both rows store into one
                // integer field.
                m_parent.Resolution = (int)value;
            }
        }

        #endregion
        
        #region Isolation Parameters
        /// <summary>
        /// Named by the NumericCheck on IsolationWindowMsMs and used by Recheck as the lower clamp.
        /// </summary>
        [Browsable(false)]
        public decimal IsolationWindowMinimum
        {
            get
            {
                return m_instrumentValues.IsolationRangeMinimumSpan;
            }
        }

        /// <summary>
        /// Upper bound of the isolation window, used both by NumericCheck and by Recheck.
        /// </summary>
        [Browsable(false)]
        public decimal IsolationWindowMaximum
        {
            get
            {
                return m_instrumentValues.IsolationRangeSwitchingSpan;
            }
        }

        [Category("MS/MS Confirmation")]
        [DisplayName("Isolation window")]
        [DescriptionName("Isolation window")]
        [NumericCheck("IsolationWindowMinimum", "IsolationWindowMaximum", 1, Units = "m/z")]
        [Lend(typeof(QuantFullMS_FullscanView), ParentCollect = true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public decimal IsolationWindowMsMs
        {
            // The window width is stored as the End of the parent's IsolationRange; Repaint makes
            // the grid re-evaluate the other rows after an edit.
            get { return m_parent.IsolationRange.End; }
            set { m_parent.IsolationRange.End = value; }
        }

        [Browsable(false)]
        public decimal IsolationOffsetMinimum
        {
            get
            {
                // The offset range is symmetric around zero: an instrument maximum of 2 gives
                // -2..2.
                return -m_instrumentValues.IsolationOffsetMaximum;
            }
        }

        [Browsable(false)]
        public decimal IsolationOffsetMaximum
        {
            get
            {
                return m_instrumentValues.IsolationOffsetMaximum;
            }
        }

        /// <summary>
        /// Hides the offset row while it is zero, except for Advanced users; a non-zero offset
        /// always shows so it cannot be missed.
        /// </summary>
        [Browsable(false)]
        private bool ShowIsolationOffset { get { return (this.IsolationOffsetMsMs != 0M) || (m_parent.UserRole == UserRole.Advanced); } }

        [Category("MS/MS Confirmation")]
        [DisplayName("Isolation offset")]
        [DescriptionName("Isolation offset")]
        [NumericCheck("IsolationOffsetMinimum", "IsolationOffsetMaximum", 1, Units = "m/z")]
        [Lend(typeof(QuantFullMS_FullscanView), ParentCollect = true)]
        [ShowIf("ShowIsolationOffset")]
        public decimal IsolationOffsetMsMs
        {
            get { return m_parent.IsolationOffset; }
            set { m_parent.IsolationOffset = value; }
        }
        #endregion

        [Browsable(false)]
        internal decimal DefaultValueHcd
        {
            // Referenced by name through DefaultValueFor with Indirect = true on both collision
            // energy rows.
            get { return QuantFullMS_MsMs.DefaultNce; }
        }

        #region HCD collision energies
        /// <summary>
        /// This row and HcdEnergyMsMsLow edit the same parent HcdEnergies value;
        /// HasLabileCompoundSupport chooses which one shows and so which converter parses the text.
        /// </summary>
        [Category("MS/MS Confirmation")]
        [DisplayName("(N)CE / stepped (N)CE")]
        [DescriptionName("(N)CE / stepped (N)CE", typeof(DeukalionDescriptions))]
        [Lend(typeof(QuantFullMS_FullscanView), ParentCollect = true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValueFor(typeof(decimal), "DefaultValueHcd", Indirect = true)]
        [Editor(typeof(CollisionEnergyEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Editor(typeof(Editors.CollisionEnergyConverter), typeof(System.ComponentModel.TypeConverter))]
        [ShowIf("HasLabileCompoundSupport", ShowIfComparison.NotEquals, "True")]
        public CollisionEnergies HcdEnergyMsMs
        {
            get { return m_parent.HcdEnergies; }
            set { m_parent.HcdEnergies = value; }
        }

        [Category("MS/MS Confirmation")]
        [DisplayName("(N)CE / stepped (N)CE")]
        [DescriptionName("(N)CE / stepped (N)CE", typeof(DeukalionDescriptions))]
        [Lend(typeof(QuantFullMS_FullscanView), ParentCollect = true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValueFor(typeof(decimal), "DefaultValueHcd", Indirect = true)]
        [Editor(typeof(CollisionEnergyEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Editor(typeof(LowCollisionEnergyConverter), typeof(System.ComponentModel.TypeConverter))]
        [ShowIf("HasLabileCompoundSupport")]
        public CollisionEnergies HcdEnergyMsMsLow
        {
            // Same backing value as HcdEnergyMsMs, but parsed and formatted through
            // LowCollisionEnergyConverter.
            get { return m_parent.HcdEnergies; }
            set { m_parent.HcdEnergies = value; }
        }

        #endregion

        #region DdFirstMassMsMs

        [Browsable(false)]
        public decimal DdFirstMassMinimum
        {
            get
            {
                return m_instrumentValues.DdFirstMassMinimum;
            }
        }

        [Browsable(false)]
        public decimal DdFirstMassMaximum
        {
            get
            {
                // The upper bound comes from the quant-specific QuantDdFirstMassMaximum of the
                // instrument values.
                return m_instrumentValues.QuantDdFirstMassMaximum;
            }
        }

        /// <summary>
        /// The dash, the empty string and "dynamic first mass" all substitute to 0, so zero is how
        /// this setting holds the dynamic first-mass choice.
        /// </summary>
        [Category("MS/MS Confirmation")]
        [DisplayName("Fixed first mass")]
        [DescriptionName("Fixed first mass")]
        [NumericCheck("DdFirstMassMinimum", "DdFirstMassMaximum", 1, Substitutes = "―=0;=0;dynamic first mass=0", Units = "m/z")]
        [Lend(typeof(QuantFullMS_FullscanView), ParentCollect = true)]
        public decimal DdFirstMassMsMs
        {
            get { return m_parent.DdFirstMass; }
            set { m_parent.DdFirstMass = value; }
        }
        #endregion

        #region DefaultChargeStateMaximum
        [Browsable(false)]
        public decimal DefaultChargeStateMaximum
        {
            get
            {
                // Upper bound for DefaultChargeState; the lower bound is the literal "1" in its
                // NumericCheck, with zero decimals so only whole charges pass.
                return m_instrumentValues.DefaultChargeStateMaximum;
            }
        }

        [Category("MS/MS Confirmation")]
        [DisplayName("Default charge state")]
        [DescriptionName("Default charge state")]
        [Lend(typeof(QuantFullMS_FullscanView), ParentCollect = true)]
        [NumericCheck("1", "DefaultChargeStateMaximum", 0)]
        public int DefaultChargeState
        {
            get { return m_parent.DefaultChargeState; }
            set { m_parent.DefaultChargeState = value; }
        }
        #endregion

        #region AgcTargetMsMs
        [Browsable(false)]
        private bool ShowAgcTarget { get { return (this.AgcTargetMsMs != m_parent.DefaultAgcTarget) || (m_parent.UserRole == UserRole.Advanced); } }

        [Category("MS/MS Confirmation")]
        [DisplayName("AGC target")]
        [DescriptionName("AGC target")]
        [NumericSelection(20000, "{0:0e0}")]
        [NumericSelection(50000, "{0:0e0}")]
        [NumericSelection(100000, "{0:0e0}")]
        [NumericSelection(200000, "{0:0e0}")]
        [NumericSelection(500000, "{0:0e0}")]
        [Lend(typeof(QuantFullMS_FullscanView), ParentCollect = true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [ShowIf("ShowAgcTarget")]
        public int AgcTargetMsMs
        {
            get { return m_parent.AgcTarget; }
            set { m_parent.AgcTarget = value; }
        }
        #endregion

        #region MaxInjectTimeMsMs
        [Browsable(false)]
        internal decimal MaxInjectTimeMaximum
        {
            get
            {
                return m_instrumentValues.MaxInjectTimeMaximum;
            }
        }

        [Browsable(false)]
        internal bool ShowMaxInjectTime
        {
            // Hidden while the value sits at its minimum, which the NumericCheck below displays as
            // "auto".
            get { return m_parent.UserRole == UserRole.Advanced || MaxInjectTimeMsMs != MaxInjectTimeMinimum; }
        }

        [Browsable(false)]
        internal decimal MaxInjectTimeMinimum
        {
            // The minimum comes from the parent node rather than from the instrument values.
            get { return m_parent.MaxInjectTimeMinimum; }
        }

        /// <summary>
        /// Units "ms;s=1000" lets 0.05 s be entered and stored as 50 ms; MinimumSubstitutes shows
        /// the minimum as "auto".
        /// </summary>
        [Category("MS/MS Confirmation")]
        [DisplayName("Maximum IT")]
        [DescriptionName("Maximum IT")]
        [NumericCheck("MaxInjectTimeMinimum", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000", MinimumSubstitutes = "auto;")]
        [Lend(typeof(QuantFullMS_FullscanView), ParentCollect = true)]
        [ShowIf("ShowMaxInjectTime")]
        public decimal MaxInjectTimeMsMs
        {
            // Goes through the parent's MaxInjectTimeAutoGui property, which carries the
            // auto-aware form of the value.
            get { return m_parent.MaxInjectTimeAutoGui; }
            set { m_parent.MaxInjectTimeAutoGui = value; }
        }
        #endregion

        #region UnderFillMsMs
        [Browsable(false)]
        public decimal UnderFillMinimum
        {
            get
            {
                // Like MaxInjectTimeMinimum, this minimum is taken from the parent, while the
                // maximum and step come from the instrument values.
                return m_parent.UnderfillMinimum;
            }
        }

        [Browsable(false)]
        public decimal UnderFillMaximum
        {
            get
            {
                return m_instrumentValues.UnderfillMaximum;
            }
        }

        [Browsable(false)]
        public decimal UnderFillMinimumIncrement
        {
            get
            {
                return m_instrumentValues.UnderfillEpsilon;
            }
        }

        /// <summary>
        /// Visible once the ratio differs from its minimum (shown as "auto") or for Advanced users.
        /// </summary>
        [Browsable(false)]
        public bool ShowUnderfillRatio { get { return ((this.UnderfillRatio != this.UnderFillMinimum) || (m_parent.UserRole == UserRole.Advanced)); } }

        /// <summary>
        /// NumericCheck reads its minimum, maximum and step through the named properties above; the
        /// dash and empty text both become 0.
        /// </summary>
        [Category("MS/MS Confirmation")]
        [DisplayName("Underfill ratio")]
        [DescriptionName("Underfill ratio")]
        [Lend(typeof(QuantFullMS_FullscanView), ParentCollect = true)]
        [NumericCheck("UnderFillMinimum", "UnderFillMaximum", 1, "1", "UnderFillMinimumIncrement", Units = "%", MinimumSubstitutes = "auto", Substitutes = "―=0;=0")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [ShowIf("ShowUnderfillRatio")]
        public decimal UnderfillRatio
        {
            get { return m_parent.UnderfillRatioAutoGui; }
            set { m_parent.UnderfillRatioAutoGui = value; }
        }
        #endregion

        #region LcHoldoffMsMs
        [Browsable(false)]
        public decimal LcHoldoffRangeMinimum
        {
            // One epsilon below the instrument minimum: with minimum 1 and epsilon 0.1 this is
            // 0.9, the value the presenter shows as "auto".
            get { return m_instrumentValues.LcHoldoffRangeMinimum - m_instrumentValues.LcHoldoffRangeEpsilon; }
        }

        [Browsable(false)]
        public bool ShowApexTrigger
        {
            // Each check goes through the LcHoldoff getter, which builds a fresh range from the
            // parent every time it is read; the row hides while both ends equal the "auto" value.
            get { return LcHoldoff.Low != LcHoldoffRangeMinimum || LcHoldoff.High != LcHoldoffRangeMinimum || m_parent.UserRole == UserRole.Advanced; }
        }

        [Category("MS/MS Confirmation")]
        [DisplayName("Apex trigger")]
        [DescriptionName("Apex trigger")]
        [Lend(typeof(QuantFullMS_FullscanView), ParentCollect = true)]
        [ShowIf("ShowApexTrigger")]
        public IUiRange LcHoldoff
        {
            get
            {
                // The presenter creates a new range object on every read, so changing the returned
                // range alone does not write back; only the setter updates the parent.
                var rs = m_lcHoldoffTimeFactory.CreateFrom(m_parent.LcHoldoff);
                // -1 in either end is turned into LcHoldoffRangeMinimum, so an end the parent
                // holds as -1 and an end at the minimum both display as "auto".
                if (rs.Low == -1.0M)
                {
                    rs.Low = LcHoldoffRangeMinimum;
                }
                if (rs.High == -1.0M)
                {
                    rs.High = LcHoldoffRangeMinimum;
                }
                return rs;
            }

            set
            {
                // Writes into the parent's existing LcHoldoff object through Set instead of
                // assigning a new reference.
                m_parent.LcHoldoff.Set(value);
            }
        }
        #endregion

        #region DynamicExclusionMsMs
        [Browsable(false)]
        public decimal DynamicExclusionMaximum
        {
            get
            {
                return m_instrumentValues.DynamicExclusionMaximum;
            }
        }

        [Browsable(false)]
        public decimal DynamicExclusionMinimum
        {
            get
            {
                // The minimum comes from the parent node; the maximum and the step come from the
                // instrument values.
                return m_parent.DynamicExclusionMinimum;
            }
        }

        [Browsable(false)]
        public decimal DynamicExclusionMinimumIncrement
        {
            get
            {
                return m_instrumentValues.DynamicExclusionEpsilon;
            }
        }

        /// <summary>
        /// Hidden at its minimum ("auto") unless the role is Advanced.
        /// </summary>
        [Browsable(false)]
        public bool ShowDynamicExclusion { get { return ((this.DynamicExclusion != this.DynamicExclusionMinimum) || (m_parent.UserRole == UserRole.Advanced)); } }

        /// <summary>
        /// Units "s" with the dash and empty text substituting to 0; the step is
        /// DynamicExclusionMinimumIncrement.
        /// </summary>
        [Category("MS/MS Confirmation")]
        [DisplayName("Dynamic exclusion")]
        [DescriptionName("Dynamic exclusion")]
        [Lend(typeof(QuantFullMS_FullscanView), ParentCollect = true)]
        [NumericCheck("DynamicExclusionMinimum", "DynamicExclusionMaximum", 1, "1", "DynamicExclusionMinimumIncrement", Units = "s", MinimumSubstitutes = "auto", Substitutes = "―=0;=0")]
        [ShowIf("ShowDynamicExclusion")]
        public decimal DynamicExclusion
        {
            get
            {
                // Uses the parent's DynamicExclusionGui form of the value rather than a raw field.
                return m_parent.DynamicExclusionGui;
            }
            set
            {
                m_parent.DynamicExclusionGui = value;
            }
        }
        #endregion

        #region LoopCountMsMs
        [Browsable(false)]
        public bool ShowLoop_Count { get { return (m_parent.UserRole == UserRole.Advanced); } }

        [Category("MS/MS Confirmation")]
        [DisplayName("Loop count")]
        [DescriptionName("Loop count")]
        [NumericCheck("1", "100", 0)]
        [Lend(typeof(QuantFullMS_FullscanView), ParentCollect = true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [ReadOnly(true)]
        [ShowIf("ShowLoop_Count")]
        public int Loop_CountMsMs
        {
            get { return m_parent.Loop_Count; }
            set { m_parent.Loop_Count = value; }
        }
        #endregion

        #region SpectrumDataTypeMsMs

        [Browsable(false)]
        internal bool ShowSpectrumDataType { get { return ((m_parent.UserRole == UserRole.Advanced) || (this.SpectrumDataTypeMsMs != m_instrumentValues.SpectrumDataTypeDefault)); } }

        [Category("MS/MS Confirmation")]
        [DisplayName("Spectrum data type")]
        [DescriptionName("Spectrum data type")]
        [ShowIf("ShowSpectrumDataType")]
        [Lend(typeof(QuantFullMS_FullscanView), ParentCollect = true)]
        public SpectrumDataType SpectrumDataTypeMsMs
        {
            get { return m_parent.SpectrumDataType; }
            set { m_parent.SpectrumDataType = value; }
        }

        #endregion

        #endregion

        #endregion

        #region View Caching

        public override void Inform(Brimerel.MethodEditor.Generic.Reporter.Reporter reporter)
        {
            throw new NotImplementedException("This class should not have the need to implement this functionality.");
        }

        #endregion

        #region View Container Information

        [Browsable(false)]
        public override PrometheusAction Node
        {
            // Returns the parent node this view edits, which is the same object every property
            // above reads and writes.
            get { return m_parent; }
        }


        #endregion
    }
}
