/*
 * Presents the settings of a TopN_MsMs node as property-grid properties, and nearly every property
 * reads from and writes straight to that parent node. Attributes on each property set its grid
 * category and, through ShowIf, a hidden bool property that decides visibility. NumericCheck
 * limits are given as strings that match the names of hidden Browsable(false) properties, so the
 * bounds follow the current mass range, AGC target and instrument values. The constructor builds
 * range presenters for runtime, apex trigger and scan range from the parent's InstrumentValues.
 * Recheck clamps isolation window, first mass and isolation offset back into those limits, but
 * only when the node sits under a TopN_Fullscan.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;

using Brimerel.MethodEditor.Deukalion.Editors;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Editors;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Deukalion.TopN
{
    /// <summary>
    /// Grid-facing wrapper with no settings of its own: each visible value lives on the TopN_MsMs
    /// node, and the view adds limits, visibility rules and derived read-only values.
    /// </summary>
    internal class TopN_MsMsView : PrometheusActionView
    {
        /// <summary>
        /// Owning node; every property getter and setter forwards to it, so it must be set before
        /// any property is read.
        /// </summary>
        private TopN_MsMs m_parent;
        /// <summary>
        /// Presenter that turns the parent's Runtime into an editable range for the grid.
        /// </summary>
        private IUiRange m_timeFactory;
        /// <summary>
        /// Presenter for the apex trigger (LcHoldoff) range, with seconds-based units and dash or
        /// blank text meaning zero.
        /// </summary>
        private IUiRange m_lcHoldoffTimeFactory;

        /// <summary>
        /// Instrument limits taken once from the parent at construction; the hidden limit
        /// properties and the delegates read from this cached object.
        /// </summary>
        private InstrumentValues m_instrumentValues;

        /// <summary>
        /// Scan range presenter whose limits come from delegates, so they are read when used rather
        /// than fixed at construction.
        /// </summary>
        private IUiRange m_massFactory;

        /// <summary>
        /// Builds all three range presenters up front; the property getters only call CreateFrom on
        /// them, so construction must finish before the grid reads anything.
        /// </summary>
        internal TopN_MsMsView(TopN_MsMs parent)
        {
            m_parent = parent;
            m_instrumentValues = m_parent.InstrumentValues;

            // Runtime may range from zero up to the method's maximum time, with the scan event's
            // minimum duration passed as well.
            m_timeFactory = m_parent.Toolbox.CreateTimeRangePresenter(decimal.Zero, m_instrumentValues.MethodTimeMaximum, 2, m_instrumentValues.ScanEventTimeMinimumDuration);

            // Seconds are the base unit and each other unit is a factor to seconds, so an entry of
            // 2 min becomes 120 s and 250 ms becomes 0.25 s.
            IList<IUnit> units = m_parent.Toolbox.CreateUnitList("s;ms=0.001;min=60;h=3600");
            // The dash text is treated as the value zero, and the same list is passed for both
            // replacement arguments of the presenter.
            List<IValueReplacement> replacements = new List<IValueReplacement>(new IValueReplacement[] { new ValueReplacement("―", decimal.Zero) });
            m_lcHoldoffTimeFactory = m_parent.Toolbox.CreateRangePresenter(m_instrumentValues.LcHoldoffRangeMinimum, m_instrumentValues.LcHoldoffRangeMaximum, m_instrumentValues.LcHoldoffRangeFractionsRange, decimal.Zero, false, units, replacements, replacements, null, null);
            // Typing the dash, in any case, names the zero-to-zero range, so it reads as an apex
            // trigger that is off.
            m_lcHoldoffTimeFactory.GetRangeNames().Add(new RangeReplacement("―", StringComparison.CurrentCultureIgnoreCase, decimal.Zero, decimal.Zero, false));
            // An empty entry also maps to the zero range, so clearing the field gives the same
            // result as the dash.
            m_lcHoldoffTimeFactory.GetRangeNames().Add(new RangeReplacement("", StringComparison.CurrentCultureIgnoreCase, decimal.Zero, decimal.Zero, false));

            // The delegates route to the private getters below, and each one returns the cached
            // instrument value at the moment the presenter asks.
            m_massFactory = new MassRangePresenterWithLowerCutOff(
                delegate() { return MassRangeMinimumMsMs(); },
                delegate() { return MassRangeMaximumMsMs(); },
                delegate() { return IsolationRangeMinimumCutOff(); },
                delegate() { return MinimumRangeWidth(); },
                m_instrumentValues.MassRangeFractionsRange,
                m_instrumentValues.MassRangeRatioMaximum, true);
        }

        /// <summary>
        /// Lower scan-range limit given to the mass range presenter.
        /// </summary>
        [Browsable(false)]
        private decimal MassRangeMinimumMsMs()
        {
            return m_instrumentValues.MassRangeMinimum;
        }

        /// <summary>
        /// Upper scan-range limit given to the mass range presenter.
        /// </summary>
        [Browsable(false)]
        private decimal MassRangeMaximumMsMs()
        {
            return m_instrumentValues.MassRangeMaximum;
        }

        /// <summary>
        /// Lower cut-off given to the mass range presenter.
        /// </summary>
        [Browsable(false)]
        private decimal IsolationRangeMinimumCutOff()
        {
            return m_instrumentValues.IsolationRangeMinimumCutOff;
        }

        /// <summary>
        /// Returns the isolation switching span, which the mass range presenter receives as its
        /// minimum range width.
        /// </summary>
        [Browsable(false)]
        private decimal MinimumRangeWidth()
        {
            return m_instrumentValues.IsolationRangeSwitchingSpan;
        }

        /// <summary>
        /// Pulls values that depend on the mass range or instrument back into range, for example
        /// after the scan range has changed; it does nothing unless the parent's parent is a
        /// TopN_Fullscan.
        /// </summary>
        internal void Recheck()
        {
            if (m_parent.Parent is TopN_Fullscan)
            {
                // Max is applied before Min, so the window first rises to the minimum and is then
                // capped; e.g. End 0.2 with limits 0.4 to 4.0 becomes 0.4, and End 6 becomes 4.0.
                m_parent.IsolationRange.End = Math.Min(Math.Max(m_parent.IsolationRange.End, this.IsolationWindowMinimum),
                                                        this.IsolationWindowMaximum);
                // The off value is left untouched; any other first mass is clamped, and its upper
                // limit also depends on MassRange.End, so a narrowed scan range can lower it.
                m_parent.DdFirstMass = m_parent.DdFirstMass == m_instrumentValues.DdFirstMassOff ? m_instrumentValues.DdFirstMassOff
                                                        : Math.Min(Math.Max(m_parent.DdFirstMass, DdFirstMassMinimum),
                                                        DdFirstMassMaximum);
                // Offset is clamped into the symmetric band from minus to plus the instrument
                // maximum; e.g. with maximum 2, an offset of 3 becomes 2 and -5 becomes -2.
                m_parent.IsolationOffset = Math.Max(Math.Min(m_parent.IsolationOffset, IsolationOffsetMaximum), IsolationOffsetMinimum);
            }
        }

        [Category("General"), DisplayName("Runtime"), DescriptionName("Runtime"), Lend(typeof(TopN_FullscanView), ParentCollect = true)]
        public IUiRange TimeRange
        {
            // Each read builds a new range object from Runtime, and writing copies the edited
            // range back with Set.
            get { return m_timeFactory.CreateFrom(m_parent.Runtime); }
            set { m_parent.Runtime.Set(value); }
        }

        [Category("General"), DisplayName("Polarity"), DescriptionName("Polarity"), Lend(typeof(TopN_FullscanView), ParentCollect = true)]
        public InstrumentPolarity Polarity
        {
            get { return m_parent.Polarity; }
            set
            {
                m_parent.Polarity = value;
            }
        }

        [Browsable(false)]
        internal bool ShowSourceEnergy
        {
            // Hidden for standard users while the energy is zero; because the getter turns null
            // into zero, an unset value also stays hidden.
            get { return SourceEnergy > 0 || m_parent.UserRole == UserRole.Advanced; }
        }

        [Category("General"), DisplayName("In-source CID"), DescriptionName("In-source CID"), NumericCheck("0", "100", 1, Units = "eV"), ShowIf("ShowSourceEnergy"), Lend(typeof(TopN_FullscanView), ParentCollect = true)]
        public decimal? SourceEnergy
        {
            // Null on the node is shown as zero, while the setter passes null through unchanged.
            get { return m_parent.SourceEnergy ?? decimal.Zero; }
            set { m_parent.SourceEnergy = value; }
        }

        [Browsable(false)]
        public decimal DefaultChargeStateMaximum
        {
            get { return m_instrumentValues.DefaultChargeStateMaximum; }
        }

        /// <summary>
        /// Upper bound is the DefaultChargeStateMaximum property below, which comes from the
        /// instrument values.
        /// </summary>
        [Category("General"), DisplayName("Default charge state"), DescriptionName("Default charge state"), Lend(typeof(TopN_FullscanView), ParentCollect = true), NumericCheck("1", "DefaultChargeStateMaximum", 0)]
        public int DefaultChargeState
        {
            get { return m_parent.DefaultChargeState; }
            set { m_parent.DefaultChargeState = value; }
        }

        /// <summary>
        /// Stored as 0 or 1 and shown as dash or on; a full refresh is needed because the If idle
        /// setting is shown only while this or Tags is 1.
        /// </summary>
        [Category("General"), DisplayName("Inclusion"), DescriptionName("Inclusion"), Lend(typeof(TopN_FullscanView), ParentCollect = true), NumericSelection("0", "―"), NumericSelection("1", "on"), RefreshProperties(RefreshProperties.All)]
        public int Inclusion
        {
            get { return m_parent.Inclusion; }
            set { m_parent.Inclusion = value; }
        }

        /// <summary>
        /// Same 0/1 coding as Inclusion, but no other property depends on it, so it does not
        /// refresh the grid.
        /// </summary>
        [Category("General"), DisplayName("Exclusion"), DescriptionName("Exclusion"), Lend(typeof(TopN_FullscanView), ParentCollect = true), NumericSelection("0", "―"), NumericSelection("1", "on")]
        public int Exclusion
        {
            get { return m_parent.Exclusion; }
            set { m_parent.Exclusion = value; }
        }

        /// <summary>
        /// Refreshes the whole grid because ShowPickOtherIfIdle also reads Tags.
        /// </summary>
        [Category("General"), DisplayName("Tags"), DescriptionName("Tags"), Lend(typeof(TopN_FullscanView), ParentCollect = true), NumericSelection("0", "―"), NumericSelection("1", "on"), RefreshProperties(RefreshProperties.All)]
        public int Tags
        {
            get { return m_parent.Tags; }
            set { m_parent.Tags = value; }
        }

        [Browsable(false)]
        internal bool ShowMicroscansMsMs
        {
            // Visible when more than one microscan is set or the user is Advanced, so a value
            // already changed is never hidden.
            get { return MicroscansMsMs > 1 || m_parent.UserRole == UserRole.Advanced; }
        }

        [Category("dd-MS² / dd-SIM"), DisplayName("Microscans"), DescriptionName("Microscans"), NumericCheck("1", "10", 0), Lend(typeof(TopN_FullscanView), ParentCollect = true), ShowIf("ShowMicroscansMsMs")]
        public int MicroscansMsMs
        {
            get { return m_parent.Microscans; }
            set { m_parent.Microscans = value; }
        }

        /// <summary>
        /// Shown unless HasD20 equals 1; the 280,000 choice appears only when HasEnhancedResolution
        /// holds, and the setter casts the value to int.
        /// </summary>
        [Category("dd-MS² / dd-SIM"), DisplayName("Resolution"), DescriptionName("Resolution"), NumericSelection(17500L, "{0:N0}"), NumericSelection(35000L, "{0:N0}"), NumericSelection(70000L, "{0:N0}"), NumericSelection(140000L, "{0:N0}"), NumericSelection(280000L, "{0:N0}", If = "HasEnhancedResolution"), Lend(typeof(TopN_FullscanView), ParentCollect = true), ShowIf("HasD20", ShowIfComparison.NotEqual, "1")]
        public decimal ResolutionMsMs
        {
            get { return m_parent.Resolution; }
            set { m_parent.Resolution = (int)value; }
        }

        /// <summary>
        /// Same parent Resolution as ResolutionMsMs with another choice list; the opposite HasD20
        /// test means only one of the two shows, and 7,500 needs HasLetterbox.
        /// </summary>
        [Category("dd-MS² / dd-SIM"), DisplayName("Resolution"), DescriptionName("Resolution"), NumericSelection(7500L, "{0:N0}", If = "HasLetterbox"), NumericSelection(15000L, "{0:N0}"), NumericSelection(30000L, "{0:N0}"), NumericSelection(45000L, "{0:N0}"), NumericSelection(60000L, "{0:N0}"), NumericSelection(120000L, "{0:N0}"), NumericSelection(240000L, "{0:N0}"), Lend(typeof(TopN_FullscanView), ParentCollect = true), ShowIf("HasD20", ShowIfComparison.Equal, "1")]
        public decimal ResolutionD20MsMs
        {
            get { return m_parent.Resolution; }
            set { m_parent.Resolution = (int)value; }
        }

        /// <summary>
        /// Repaint is needed because MinimumAgcTargetMaximum and IntensityThreshold are both
        /// derived from this target.
        /// </summary>
        [Category("dd-MS² / dd-SIM"), DisplayName("AGC target"), DescriptionName("AGC target"), NumericSelection(20000L, "{0:0e0}"), NumericSelection(50000L, "{0:0e0}"), NumericSelection(100000L, "{0:0e0}"), NumericSelection(200000L, "{0:0e0}"), NumericSelection(500000L, "{0:0e0}"), NumericSelection(1000000L, "{0:0e0}"), NumericSelection(3000000L, "{0:0e0}"), NumericSelection(5000000L, "{0:0e0}"), Lend(typeof(TopN_FullscanView), ParentCollect = true), RefreshProperties(RefreshProperties.Repaint)]
        public int AgcTargetMsMs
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
        /// Entered in milliseconds, with s as a unit worth 1000 ms; a repaint follows because
        /// IntensityThreshold divides by this value.
        /// </summary>
        [Category("dd-MS² / dd-SIM"), DisplayName("Maximum IT"), DescriptionName("Maximum IT"), NumericCheck("1", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000"), Lend(typeof(TopN_FullscanView), ParentCollect = true), RefreshProperties(RefreshProperties.Repaint)]
        public decimal MaxInjectTimeMsMs
        {
            get { return m_parent.MaxInjectTime; }
            set { m_parent.MaxInjectTime = value; }
        }

        /// <summary>
        /// Repaints because the read-only TopN count is this loop count times the MSX count.
        /// </summary>
        [Category("dd-MS² / dd-SIM"), DisplayName("Loop count"), DescriptionName("Loop count"), NumericCheck("1", "100", 0), Lend(typeof(TopN_FullscanView), ParentCollect = true), RefreshProperties(RefreshProperties.Repaint)]
        public int Loop_CountMsMs
        {
            get { return m_parent.Loop_Count; }
            set { m_parent.Loop_Count = value; }
        }

        [Browsable(false)]
        internal bool ShowMsxCount
        {
            // Hidden at the default of 1 unless the user is Advanced.
            get { return MsxCountMsMs > 1 || m_parent.UserRole == UserRole.Advanced; }
        }

        [Browsable(false)]
        internal decimal MsxCountMaximum
        {
            get { return m_instrumentValues.MsxCountMaximum; }
        }

        /// <summary>
        /// A full refresh is needed because the TopN count and the scan range visibility both
        /// depend on the MSX count.
        /// </summary>
        [Category("dd-MS² / dd-SIM"), DisplayName("MSX count"), DescriptionName("MSX count"), NumericCheck("1", "MsxCountMaximum", 0), ShowIf("ShowMsxCount"), Lend(typeof(TopN_FullscanView), ParentCollect = true), RefreshProperties(RefreshProperties.All)]
        public int MsxCountMsMs
        {
            get { return m_parent.MsxCount; }
            set { m_parent.MsxCount = value; }
        }

        [Category("dd-MS² / dd-SIM"), DisplayName("TopN"), DescriptionName("TopN"), Lend(typeof(TopN_FullscanView), ParentCollect = true), NumericCheck("0", "2000000000", 0), ReadOnly(true)]
        public int TopN_CountMsMs
        {
            // Derived value: e.g. MSX count 2 with loop count 10 shows TopN 20, and the empty
            // setter discards edits, with ReadOnly keeping the grid from offering them.
            get { return m_parent.MsxCount * m_parent.Loop_Count; }
            set {}
        }

        [Browsable(false)]
        public decimal IsolationWindowMinimum
        {
            // Lower window limit is the smaller of the scan range width and the instrument minimum
            // span, so a scan range narrower than that span lowers the limit to the width.
            get { return Math.Min(m_parent.MassRange.Width, m_instrumentValues.IsolationRangeMinimumSpan); }
        }

        [Browsable(false)]
        public decimal IsolationWindowMaximum
        {
            // Upper window limit is capped by the scan range width in the same way, so both limits
            // can shrink with the width.
            get { return Math.Min(m_parent.MassRange.Width, m_instrumentValues.IsolationRangeSwitchingSpan); }
        }

        [Category("dd-MS² / dd-SIM"), DisplayName("Isolation window"), DescriptionName("Isolation window"), NumericCheck("IsolationWindowMinimum", "IsolationWindowMaximum", 1, Units = "m/z"), Lend(typeof(TopN_FullscanView), ParentCollect = true), RefreshProperties(RefreshProperties.Repaint)]
        public decimal IsolationWindowMsMs
        {
            // The isolation window width is stored as the End of the parent's IsolationRange.
            get { return m_parent.IsolationRange.End; }
            set { m_parent.IsolationRange.End = value; }
        }

        [Browsable(false)]
        public decimal IsolationOffsetMinimum
        {
            // Negative of the instrument maximum, which makes the allowed offset band symmetric
            // around zero.
            get { return -m_instrumentValues.IsolationOffsetMaximum; }
        }

        [Browsable(false)]
        public decimal IsolationOffsetMaximum
        {
            get { return m_instrumentValues.IsolationOffsetMaximum; }
        }

        [Browsable(false)]
        private bool ShowIsolationOffset
        {
            // A non-zero offset stays visible for every user so that it is not hidden while
            // active.
            get { return IsolationOffsetMsMs != 0 || m_parent.UserRole == UserRole.Advanced; }
        }

        [Category("dd-MS² / dd-SIM"), DisplayName("Isolation offset"), DescriptionName("Isolation offset"), Lend(typeof(TopN_FullscanView), ParentCollect = true), NumericCheck("IsolationOffsetMinimum", "IsolationOffsetMaximum", 1, Units = "m/z"), ShowIf("ShowIsolationOffset")]
        public decimal IsolationOffsetMsMs
        {
            get { return m_parent.IsolationOffset; }
            set { m_parent.IsolationOffset = value; }
        }

        [Browsable(false)]
        internal bool ShowMassRangeMsms
        {
            // Scan range is offered only when no collision energies are set and the MSX count is
            // above 1.
            get { return !(m_parent.HcdEnergies.Count > 0) && MsxCountMsMs > 1; }
        }

        [Category("dd-MS² / dd-SIM"), DisplayName("Scan range"), DescriptionName("Scan range"), ShowIf("ShowMassRangeMsms"), Lend(typeof(TopN_FullscanView), ParentCollect = true)]
        public IUiRange MassRangeMsMs
        {
            // Presenter limits come from the delegates built in the constructor, and Set copies
            // the edited range back.
            get { return m_massFactory.CreateFrom(m_parent.MassRange); }
            set { m_parent.MassRange.Set(value); }
        }

        [Browsable(false)]
        public decimal DdFirstMassMinimum
        {
            get { return m_instrumentValues.DdFirstMassMinimum; }
        }

        [Browsable(false)]
        public decimal DdFirstMassMaximum
        {
            // First mass may not go beyond the end of the current scan range or the instrument's
            // maximum, whichever is lower.
            get { return Math.Min(m_parent.MassRange.End, m_instrumentValues.DdFirstMassMaximum); }
        }

        /// <summary>
        /// The dash, an empty entry and the words dynamic first mass are all accepted and stored as
        /// zero.
        /// </summary>
        [Category("dd-MS² / dd-SIM"), DisplayName("Fixed first mass"), DescriptionName("Fixed first mass"), NumericCheck("DdFirstMassMinimum", "DdFirstMassMaximum", 1, Substitutes="―=0;=0;dynamic first mass=0", Units = "m/z"), Lend(typeof(TopN_FullscanView), ParentCollect = true)]
        public decimal DdFirstMassMsMs
        {
            get { return m_parent.DdFirstMass; }
            set { m_parent.DdFirstMass = value; }
        }

        [Browsable(false)]
        internal decimal DefaultValueHcd
        {
            // Default collision energy taken from TopN_MsMs.DefaultNce, which DefaultValueFor
            // names on the energy properties.
            get { return TopN_MsMs.DefaultNce; }
        }

        /// <summary>
        /// Shown only when HasLabileCompoundSupport is not True; it shares HcdEnergies with
        /// HcdEnergyMsMsLow, and the two differ only in their type converter.
        /// </summary>
        [Category("dd-MS² / dd-SIM"), DisplayName("(N)CE / stepped (N)CE"), DescriptionName("(N)CE / stepped (N)CE_MsMs", typeof(DeukalionDescriptions)), Lend(typeof(TopN_FullscanView), ParentCollect = true), RefreshProperties(RefreshProperties.All), DefaultValueFor(typeof(decimal),"DefaultValueHcd",Indirect=true), Editor(typeof(CollisionEnergyEditor), typeof(UITypeEditor))
        , Editor(typeof(CollisionEnergyConverter0), typeof(TypeConverter)), ShowIf("HasLabileCompoundSupport", ShowIfComparison.NotEqual, "True")]
        public CollisionEnergies HcdEnergyMsMs
        {
            get { return m_parent.HcdEnergies; }
            set { m_parent.HcdEnergies = value; }
        }    
    
        /// <summary>
        /// Counterpart shown when HasLabileCompoundSupport holds, using
        /// LowCollisionEnergyConverter0 on the same collision energy list.
        /// </summary>
        [Category("dd-MS² / dd-SIM"), DisplayName("(N)CE / stepped (N)CE"), DescriptionName("(N)CE / stepped (N)CE_MsMs", typeof(DeukalionDescriptions)), Lend(typeof(TopN_FullscanView), ParentCollect = true), RefreshProperties(RefreshProperties.All), DefaultValueFor(typeof(decimal),"DefaultValueHcd",Indirect=true), Editor(typeof(CollisionEnergyEditor), typeof(UITypeEditor))
        , Editor(typeof(LowCollisionEnergyConverter0), typeof(TypeConverter)), ShowIf("HasLabileCompoundSupport")]
        public CollisionEnergies HcdEnergyMsMsLow
        {
            get { return m_parent.HcdEnergies; }
            set { m_parent.HcdEnergies = value; }
        }

        [Browsable(false)]
        internal bool ShowSpectrumDataType
        {
            // A data type other than the instrument default stays visible for every user.
            get { return m_parent.UserRole == UserRole.Advanced || SpectrumDataTypeMsMs != m_instrumentValues.SpectrumDataTypeDefault; }
        }

        [Category("dd-MS² / dd-SIM"), DisplayName("Spectrum data type"), DescriptionName("Spectrum data type"), ShowIf("ShowSpectrumDataType"), Lend(typeof(TopN_FullscanView), ParentCollect = true)]
        public SpectrumDataType SpectrumDataTypeMsMs
        {
            get { return m_parent.SpectrumDataType; }
            set { m_parent.SpectrumDataType = value; }
        }

        [Browsable(false)]
        public int MinimumAgcTargetMinimum
        {
            get { return m_instrumentValues.MinimumAgcTargetMinimum; }
        }

        [Browsable(false)]
        public int MinimumAgcTargetMaximum
        {
            // The upper limit is the current AGC target, so the minimum AGC target can never be
            // set above it.
            get { return m_parent.AgcTarget; }
        }

        [Category("dd Settings"), DisplayName("Minimum AGC target"), DescriptionName("Minimum AGC target"), Lend(typeof(TopN_FullscanView), ParentCollect = true), NumericCheck("MinimumAgcTargetMinimum", "MinimumAgcTargetMaximum", 2, Format="e+"), RefreshProperties(RefreshProperties.Repaint)]
        public int MinimumAgcTarget
        {
            get { return m_parent.MinimumAgcTarget; }
            set { m_parent.MinimumAgcTarget = value; }
        }

        [Browsable(false)]
        public decimal IntensityThresholdMaximum
        {
            get { return decimal.MaxValue; }
        }

        [Category("dd Settings"), DisplayName("Intensity threshold"), DescriptionName("Intensity threshold"), Lend(typeof(TopN_FullscanView), ParentCollect = true), NumericCheck("0", "IntensityThresholdMaximum", 1, Format="e+"), ReadOnly(true)]
        public decimal IntensityThreshold
        {
            // Read-only and derived: UnderfillRatio percent of the AGC target per millisecond of
            // inject time, times 1000; e.g. ratio 1, target 100000 and 50 ms gives 0.01 × 100000 /
            // 50 × 1000 = 20000.
            get { return m_parent.UnderfillRatio / 100m * AgcTargetMsMs / MaxInjectTimeMsMs * 1000m; }
        }

        [Category("dd Settings"), DisplayName("Apex trigger"), DescriptionName("Apex trigger"), Lend(typeof(TopN_FullscanView), ParentCollect = true)]
        public IUiRange LcHoldoff
        {
            // Built each read from the parent's LcHoldoff using the holdoff presenter, so dash or
            // blank entries become the zero range.
            get { return m_lcHoldoffTimeFactory.CreateFrom(m_parent.LcHoldoff); }
            set { m_parent.LcHoldoff.Set(value); }
        }

        [Browsable(false)]
        public decimal ChargeExclusionMaskMaximum
        {
            get { return m_instrumentValues.ChargeExclusionMaskMaximum; }
        }

        [Category("dd Settings"), DisplayName("Charge exclusion"), DescriptionName("Charge exclusion"), Lend(typeof(TopN_FullscanView), ParentCollect = true), NumericCheck("0", "ChargeExclusionMaskMaximum", 0), Editor(typeof(Editors.ChargeSetEditor), typeof(UITypeEditor)), Editor(typeof(Editors.ChargeSetConverter), typeof(TypeConverter))]
        public int ChargeExclusionMask
        {
            get { return m_parent.ChargeExclusionMask; }
            set { m_parent.ChargeExclusionMask = value; }
        }

        [Browsable(false)]
        public bool MultipleChargeStatesVisible
        {
            // Requires the instrument's HasLetterbox property; then a setting other than All is
            // shown to everyone and All only to Advanced users.
            get { return m_instrumentValues.InstrumentProperties.HasLetterbox && (m_parent.MultipleChargeStates != MultipleChargeStatesType.All || m_parent.UserRole == UserRole.Advanced); }
        }

        [Category("dd Settings"), DisplayName("Multiple charge states"), DescriptionName("Multiple charge states"), Lend(typeof(TopN_FullscanView), ParentCollect = true), ShowIf("MultipleChargeStatesVisible")]
        public MultipleChargeStatesType MultipleChargeStates
        {
            get { return m_parent.MultipleChargeStates; }
            set { m_parent.MultipleChargeStates = value; }
        }

        [Category("dd Settings"), DisplayName("Peptide match"), DescriptionName("Peptide match"), Lend(typeof(TopN_FullscanView), ParentCollect = true)]
        public PeptideMatchType RequirePeptideIsodistance
        {
            get { return m_parent.RequirePeptideIsodistance; }
            set { m_parent.RequirePeptideIsodistance = value; }
        }

        /// <summary>
        /// 0 or 1, shown as dash or on, like the other switch-style settings.
        /// </summary>
        [Category("dd Settings"), DisplayName("Exclude isotopes"), DescriptionName("Exclude isotopes"), Lend(typeof(TopN_FullscanView), ParentCollect = true), NumericSelection("0", "―"), NumericSelection("1", "on")]
        public int ExcludeIsotopes
        {
            get { return m_parent.ExcludeIsotopes; }
            set { m_parent.ExcludeIsotopes = value; }
        }

        [Browsable(false)]
        public decimal DynamicExclusionMaximum
        {
            get { return m_instrumentValues.DynamicExclusionMaximum; }
        }

        [Browsable(false)]
        public decimal DynamicExclusionMinimum
        {
            // Unlike most limits here, the lowest dynamic exclusion comes from the parent node
            // rather than from the instrument values.
            get { return m_parent.DynamicExclusionMinimum; }
        }

        [Browsable(false)]
        public decimal DynamicExclusionMinimumIncrement
        {
            get { return m_instrumentValues.DynamicExclusionEpsilon; }
        }

        /// <summary>
        /// At the minimum the grid shows auto; the dash and an empty entry both mean 0; the value
        /// is stored through the parent's DynamicExclusionGui.
        /// </summary>
        [Category("dd Settings"), DisplayName("Dynamic exclusion"), DescriptionName("Dynamic exclusion"), Lend(typeof(TopN_FullscanView), ParentCollect = true), NumericCheck("DynamicExclusionMinimum", "DynamicExclusionMaximum", 1, "1", "DynamicExclusionMinimumIncrement", Units = "s", MinimumSubstitutes = "auto", Substitutes = "―=0;=0")]
        public decimal DynamicExclusion
        {
            get { return m_parent.DynamicExclusionGui; }
            set { m_parent.DynamicExclusionGui = value; }
        }

        [Browsable(false)]
        internal bool ShowPickOtherIfIdle
        {
            // The idle choice matters only when inclusion or tags are on, which is why both of
            // those properties trigger a full refresh.
            get { return Inclusion == 1 || Tags == 1; }           
        }

        /// <summary>
        /// 0 means do not pick others and 1 means pick others.
        /// </summary>
        [Category("dd Settings"), DisplayName("If idle .."), DescriptionName("If idle .."), Lend(typeof(TopN_FullscanView), ParentCollect = true), NumericSelection("0", "do not pick others"), NumericSelection("1", "pick others"), ShowIf("ShowPickOtherIfIdle")]
        public int PickOtherIfIdle
        {
            get { return m_parent.PickOtherIfIdle; }
            set { m_parent.PickOtherIfIdle = value; }
        }        

        #region IReporting Members

        /// <summary>
        /// Reporting is not supported by this view: calling Inform always throws
        /// NotImplementedException.
        /// </summary>
        public override void Inform(Reporter reporter)
        {
            throw new NotImplementedException("This class should not have the need to implement this functionality.");
        }

        #endregion IReporting Members

        #region IPrometheusActionView Members

        [Browsable(false)]
        public override PrometheusAction Node
        {
            // The node this view edits is the TopN_MsMs passed to the constructor.
            get { return m_parent; }
        }

        #endregion IPrometheusActionView Members
    }
}
