/*
 * Shows a Tmt_MsMs scan's settings in a property grid, grouped into the General, dd-MS² / dd-SIM
 * and dd Settings categories, and every visible property reads from and writes to the parent scan.
 * Numeric limits come from hidden members named in attribute strings. Most of them read the
 * InstrumentValues captured in the constructor, while others read the scan's current scan range or
 * AGC target, so those limits move as the scan changes. The constructor builds three range
 * presenters (runtime, apex trigger, scan range); each range getter wraps the scan's range with
 * CreateFrom, and each setter copies the edited range back with Set. Recheck clamps the isolation
 * window, fixed first mass and isolation offset back into their current limits, but only when the
 * scan sits under a Tmt_Fullscan.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Brimerel.MethodEditor.Generic;
using System.Drawing.Design;
using Brimerel.MethodEditor.Link.PropertyGrids;
using System.ComponentModel.Design;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Generic.Editors;
using Brimerel.MethodEditor.Deukalion.Editors;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Deukalion.TMT
{
	/// <summary>
	/// Property-grid view of a Tmt_MsMs scan. Each visible property forwards to the parent scan,
	/// and the ranges come from its InstrumentValues. Hidden (Browsable(false)) members supply
	/// bounds and visibility for the attribute checks by name, so renaming one breaks the attribute
	/// that names it.
	/// </summary>
	internal class Tmt_MsMsView : PrometheusActionView
	{

		#region Constructor

		/// <summary>
		/// The scan that every property forwards to. It is set once in the constructor and is also
		/// what Node returns.
		/// </summary>
		private Tmt_MsMs m_parent;
        /// <summary>
        /// Presenter for the Runtime range, built in the constructor and used by TimeRange on every
        /// read.
        /// </summary>
        private IUiRange m_timeFactory;
        /// <summary>
        /// Presenter for the apex trigger range, built in the constructor and used by LcHoldoff on
        /// every read.
        /// </summary>
        private IUiRange m_lcHoldoffTimeFactory;

        /// <summary>
        /// Read once from the parent in the constructor, so every limit derived from
        /// InstrumentValues uses this captured instance rather than re-reading the parent each
        /// time.
        /// </summary>
        InstrumentValues m_instrumentValues;
        /// <summary>
        /// Presenter for the MS/MS scan range. Its limits come from delegates, so they are read
        /// when the presenter needs them, not fixed at construction.
        /// </summary>
        private IUiRange m_massFactory;

        /// <summary>
        /// m_instrumentValues must be assigned before any presenter is built, because the three
        /// presenters read their limits, fractions and spans from it.
        /// </summary>
        internal Tmt_MsMsView(Tmt_MsMs parent)
		{
            m_parent = parent;
            m_instrumentValues = m_parent.InstrumentValues;

            // Runtime from 0 to the method maximum, with 2 decimals and the instrument's minimum
            // event duration, shown in minutes.
            m_timeFactory = m_parent.Toolbox.CreateTimeRangePresenter(0, m_instrumentValues.MethodTimeMaximum, 2, 
                                                                      m_instrumentValues.ScanEventTimeMinimumDuration,
                                                                      false, "min", null, null);
            // Seconds are the base unit; the others are factors of it, e.g. 2 min = 120 s.
            IList<IUnit> units = m_parent.Toolbox.CreateUnitList("s;ms=0.001;min=60;h=3600");
            // Shows 0 as "―" both ways, so an apex trigger of zero reads as "―" and typing "―"
            // stores 0.
            List<IValueReplacement> valueReplacements = new List<IValueReplacement>(new IValueReplacement[] { new ValueReplacement("―", 0) });
            // Limits and fraction digits come from the instrument, and the same replacement list
            // is passed twice for display and for input. With the unit list, an entry of 2 min is
            // stored as 120 seconds.
            m_lcHoldoffTimeFactory = m_parent.Toolbox.CreateRangePresenter(m_instrumentValues.LcHoldoffRangeMinimum,
                                                                           m_instrumentValues.LcHoldoffRangeMaximum, 
                                                                           m_instrumentValues.LcHoldoffRangeFractionsRange, 
                                                                           0, false, units, valueReplacements, valueReplacements, null, null);
            // Typing "―" or leaving the field empty both give the range 0 to 0.
            m_lcHoldoffTimeFactory.GetRangeNames().Add(new RangeReplacement("―", StringComparison.CurrentCultureIgnoreCase, 0, 0, false));

            m_lcHoldoffTimeFactory.GetRangeNames().Add(new RangeReplacement("", StringComparison.CurrentCultureIgnoreCase, 0, 0, false));

            // The limits are passed as delegates instead of values. The switching span doubles as
            // the minimum width.
            m_massFactory = new MassRangePresenterWithLowerCutOff(new ValueProxy(MassRangeMinimumMsMs), new ValueProxy(MassRangeMaximumMsMs), new ValueProxy(IsolationRangeMinimumCutOff), new ValueProxy(MinimumRangeWidth), m_instrumentValues.MassRangeFractionsRange, 
                                             m_instrumentValues.MassRangeRatioMaximum, true);
        }

        /// <summary>
        /// Passed through a ValueProxy as the lower limit of the scan range presenter.
        /// </summary>
        [Browsable(false)]
        private decimal MassRangeMinimumMsMs()
        {
            return m_instrumentValues.MassRangeMinimum;
        }

        /// <summary>
        /// Passed through a ValueProxy as the upper limit of the scan range presenter.
        /// </summary>
        [Browsable(false)]
        private decimal MassRangeMaximumMsMs()
        {
            return m_instrumentValues.MassRangeMaximum;
        }

        /// <summary>
        /// Passed through a ValueProxy as the lower cut-off of the scan range presenter.
        /// </summary>
        [Browsable(false)]
        private decimal IsolationRangeMinimumCutOff()
        {
            return m_instrumentValues.IsolationRangeMinimumCutOff;
        }

        /// <summary>
        /// Returns the switching span, the same value that caps IsolationWindowMaximum, and the
        /// presenter uses it as its minimum range width.
        /// </summary>
        [Browsable(false)]
        private decimal MinimumRangeWidth()
        {
            return m_instrumentValues.IsolationRangeSwitchingSpan;
        }

        /// <summary>
        /// Pulls stored values back into the ranges the grid checks against, since those ranges
        /// move with the scan range and instrument values. It only runs when the scan sits under a
        /// Tmt_Fullscan.
        /// </summary>
        internal void Recheck()
        {
            // When the parent is any other node, nothing is changed. Offset example: with an
            // instrument maximum of 2, an offset of 3 becomes Min(3, 2) = 2 and then Max(2, -2) =
            // 2.
            if (m_parent.Parent is Tmt_Fullscan)
            {
                // Clamped as Min(Max(x, low), high), so if the two bounds ever cross, the upper
                // one wins. Example: 0.2 with bounds 0.4 and 4 becomes 0.4.
                m_parent.IsolationRange.End = Math.Min(Math.Max(m_parent.IsolationRange.End, IsolationWindowMinimum), IsolationWindowMaximum);
                // The "off" first mass is kept as it is; clamping would turn it into a real mass.
                // Any other value is clamped, with the upper bound winning if the bounds cross.
                m_parent.DdFirstMass = m_parent.DdFirstMass == m_instrumentValues.DdFirstMassOff ? m_instrumentValues.DdFirstMassOff : Math.Min(Math.Max(m_parent.DdFirstMass, DdFirstMassMinimum), DdFirstMassMaximum);
                // Clamped in the reverse order, so here the lower bound wins if the bounds cross.
                m_parent.IsolationOffset = Math.Max(Math.Min(m_parent.IsolationOffset, IsolationOffsetMaximum), IsolationOffsetMinimum);
            }
        }

		#endregion

		#region General

        /// <summary>
        /// Each read builds a new presenter object around the scan's Runtime. Edits only reach the
        /// scan when the grid assigns the object back and the setter calls Set.
        /// </summary>
        [Category("General"), DisplayName("Runtime"), DescriptionName("Runtime")]
        [Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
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
		/// Plain pass-through; no check is applied here.
		/// </summary>
		[Category("General"), DisplayName("Polarity"), DescriptionName("Polarity")]
		[Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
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
		/// Reads the SourceEnergy property rather than the scan, so a null energy counts as 0.
		/// Example: for a standard user, 0 hides the row and 5 shows it.
		/// </summary>
		[Browsable(false)]
		internal bool ShowSourceEnergy
		{
			get
			{
                // Hidden when zero or null for ordinary users, but a non-zero value stays visible
                // so it can still be seen and reset.
                return (SourceEnergy > 0) || (m_parent.UserRole == UserRole.Advanced);
			}
		}

		/// <summary>
		/// The setter passes the value on unchanged, null included, so the scan can hold null even
		/// though the getter never returns it. Entries are checked from 0 to 100 eV with one
		/// decimal.
		/// </summary>
		[Category("General"), DisplayName("In-source CID"), DescriptionName("In-source CID")]
		[NumericCheck("0", "100", 1, Units = "eV"), ShowIf("ShowSourceEnergy")]
		[Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
        public decimal? SourceEnergy
		{
			get
			{
                // A null energy reads as 0, so the grid never sees null and ShowSourceEnergy
                // treats null like zero.
                return m_parent.SourceEnergy ?? 0m;
			}
			set
			{
                m_parent.SourceEnergy = value;
			}
		}

        /// <summary>
        /// Named as the upper limit in the NumericCheck on DefaultChargeState, so renaming it
        /// breaks that check.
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
		/// Checked from 1 to the instrument's maximum with no decimals.
		/// </summary>
		[Category("General"), DisplayName("Default charge state"), DescriptionName("Default charge state")]
		[Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
		[NumericCheck("1", "DefaultChargeStateMaximum", 0)]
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
		/// 0 shows as "―" and 1 as "on". RefreshProperties.All makes the grid re-query every
		/// property, which ShowPickOtherIfIdle depends on.
		/// </summary>
		[Category("General"), DisplayName("Inclusion"), DescriptionName("Inclusion")]
		[Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
        [NumericSelection("0", "―"), NumericSelection("1", "on")]
        [RefreshProperties(RefreshProperties.All)]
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
		/// Same 0/"―" and 1/"on" choice as Inclusion. No Show* flag in this view reads it, and it
		/// carries no RefreshProperties.
		/// </summary>
		[Category("General"), DisplayName("Exclusion"), DescriptionName("Exclusion")]
		[Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
        [NumericSelection("0", "―"), NumericSelection("1", "on")]
		public int Exclusion
		{
			get
			{
				return m_parent.Exclusion;
			}
			set
			{
				m_parent.Exclusion = value;
			}
		}

		/// <summary>
		/// RefreshProperties.All is needed because ShowPickOtherIfIdle reads Tags.
		/// </summary>
		[Category("General"), DisplayName("Tags"), DescriptionName("Tags")]
		[Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
        [NumericSelection("0", "―"), NumericSelection("1", "on")]
        [RefreshProperties(RefreshProperties.All)]
		public int Tags
		{
			get
			{
				return m_parent.Tags;
			}
			set
			{
				m_parent.Tags = value;
			}
		}

		#endregion
		#region dd-MS²

        /// <summary>
        /// Example: one microscan stays hidden for a standard user, while two or more are always
        /// shown.
        /// </summary>
        [Browsable(false)]
        internal bool ShowMicroscansMsMs
        {
            get
            {
                return (MicroscansMsMs > 1) || m_parent.UserRole == UserRole.Advanced;
            }
        }

		/// <summary>
		/// Checked from 1 to 10 with no decimals.
		/// </summary>
		[Category("dd-MS² / dd-SIM"), DisplayName("Microscans"), DescriptionName("Microscans")]
        [NumericCheck("1", "10", 0)]
		[Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
        [ShowIf("ShowMicroscansMsMs")]
        public int MicroscansMsMs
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
		/// Offered only when HasD20 is not "1", and the 280,000 choice only when
		/// HasEnhancedResolution allows it. The ShowIf conditions on this property and
		/// ResolutionD20MsMs are opposite, so exactly one of the two rows appears, and both edit
		/// the same Resolution.
		/// </summary>
		[Category("dd-MS² / dd-SIM"), DisplayName("Resolution"), DescriptionName("Resolution")]
		[NumericSelection(17500, "{0:N0}"),
		NumericSelection(35000, "{0:N0}"),
		NumericSelection(70000, "{0:N0}"),
		NumericSelection(140000, "{0:N0}"),
		NumericSelection(280000, "{0:N0}", If = "HasEnhancedResolution")]
		[Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
        [ShowIf("HasD20", ShowIfComparison.NotEqual, "1")]
		public decimal ResolutionMsMs
		{
			get
			{
				return m_parent.Resolution;
			}
			set
			{
				// The decimal from the grid is cast to int, so any fraction is dropped.
				m_parent.Resolution = (int)value;
			}
		}

        /// <summary>
        /// The choice list used when HasD20 is "1"; 7,500 is offered only with HasLetterbox. The
        /// setter truncates to int just like ResolutionMsMs.
        /// </summary>
        [Category("dd-MS² / dd-SIM"), DisplayName("Resolution"), DescriptionName("Resolution")]
        [NumericSelection(7500, "{0:N0}", If = "HasLetterbox"),
        NumericSelection(15000, "{0:N0}"),
        NumericSelection(30000, "{0:N0}"),
        NumericSelection(45000, "{0:N0}"),
        NumericSelection(60000, "{0:N0}"),
        NumericSelection(120000, "{0:N0}"),
        NumericSelection(240000, "{0:N0}")]
        [Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
        [ShowIf("HasD20", ShowIfComparison.Equal, "1")]
        public decimal ResolutionD20MsMs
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
		/// Choices display in 0e0 form, e.g. 100000 as 1e5. Repaint is needed because
		/// IntensityThreshold and MinimumAgcTargetMaximum are derived from this value.
		/// </summary>
		[Category("dd-MS² / dd-SIM"), DisplayName("AGC target"), DescriptionName("AGC target")]
		[NumericSelection(20000, "{0:0e0}"),
		NumericSelection(50000, "{0:0e0}"),
		NumericSelection(100000, "{0:0e0}"),
		NumericSelection(200000, "{0:0e0}"),
		NumericSelection(500000, "{0:0e0}"),
		NumericSelection(1000000, "{0:0e0}"),
		NumericSelection(3000000, "{0:0e0}"),
		NumericSelection(5000000, "{0:0e0}")]
		[Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
		[RefreshProperties(RefreshProperties.Repaint)]
        public int AgcTargetMsMs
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
        /// Named as the upper limit in the NumericCheck on MaxInjectTimeMsMs.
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
		/// Stored in ms; the unit list lets an entry in seconds be converted, with 1 s equal to
		/// 1000 ms. This value is the divisor in IntensityThreshold, and the check keeps entries at
		/// 1 or more.
		/// </summary>
		[Category("dd-MS² / dd-SIM"), DisplayName("Maximum IT"), DescriptionName("Maximum IT")]
        [NumericCheck("1", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000")]
		[Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
		[RefreshProperties(RefreshProperties.Repaint)]
        public decimal MaxInjectTimeMsMs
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
		/// Checked from 1 to 100. Repaint refreshes TopN, which multiplies by this value.
		/// </summary>
		[Category("dd-MS² / dd-SIM"), DisplayName("Loop count"), DescriptionName("Loop count")]
        [NumericCheck("1", "100", 0)]
		[Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
		[RefreshProperties(RefreshProperties.Repaint)]
        public int Loop_CountMsMs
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
        /// Example: an MSX count of 1 is hidden for a standard user, while 2 or more is always
        /// shown.
        /// </summary>
        [Browsable(false)]
        internal bool ShowMsxCount
        {
            get
            {
                return MsxCountMsMs > 1 || m_parent.UserRole == UserRole.Advanced;
            }
        }

        /// <summary>
        /// Named as the upper limit in the NumericCheck on MsxCountMsMs.
        /// </summary>
        [Browsable(false)]
        internal decimal MsxCountMaximum
        {
            get
            {
                return m_instrumentValues.MsxCountMaximum;
            }
        }

		/// <summary>
		/// RefreshProperties.All is needed because ShowMsxCount, ShowMassRangeMsms and TopN all
		/// read this value.
		/// </summary>
		[Category("dd-MS² / dd-SIM"), DisplayName("MSX count"), DescriptionName("MSX count")]
        [NumericCheck("1", "MsxCountMaximum", 0), ShowIf("ShowMsxCount")]
		[Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
		[RefreshProperties(RefreshProperties.All)]
        public int MsxCountMsMs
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
		/// Read-only in the grid and recomputed on each read from the two counts, so it is never
		/// stored on the scan.
		/// </summary>
		[Category("dd-MS² / dd-SIM"), DisplayName("TopN"), DescriptionName("TopN")]
		[Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
        [NumericCheck("0", "2000000000", 0), ReadOnly(true)]
		public int TopN_CountMsMs
		{
			get
			{
				// Derived value; the setter is empty, so anything the grid writes here is dropped.
				// Example: MSX count 2 with loop count 10 gives 20.
				return m_parent.MsxCount * m_parent.Loop_Count;
			}
			set
			{
			}
		}

        /// <summary>
        /// Named as the lower limit of the isolation window check and used as the lower clamp in
        /// Recheck.
        /// </summary>
        [Browsable(false)]
        public decimal IsolationWindowMinimum
        {
            get
            {
                // Both isolation bounds are capped by the scan range width, so a narrow scan range
                // narrows the allowed window. Example: width 2, minimum span 0.4, switching span 4
                // gives bounds 0.4 and 2.
                return Math.Min(m_parent.MassRange.Width, m_instrumentValues.IsolationRangeMinimumSpan);
            }
        }

        /// <summary>
        /// Named as the upper limit of the isolation window check and used as the upper clamp in
        /// Recheck.
        /// </summary>
        [Browsable(false)]
        public decimal IsolationWindowMaximum
        {
            get
            {
                return Math.Min(m_parent.MassRange.Width, m_instrumentValues.IsolationRangeSwitchingSpan);
            }
        }

		/// <summary>
		/// Only the End of IsolationRange is edited here, with one decimal in m/z.
		/// </summary>
		[Category("dd-MS² / dd-SIM"), DisplayName("Isolation window"), DescriptionName("Isolation window")]
		[NumericCheck("IsolationWindowMinimum", "IsolationWindowMaximum", 1, Units = "m/z")]
		[Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
		[RefreshProperties(RefreshProperties.Repaint)]
        public decimal IsolationWindowMsMs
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

        [Browsable(false)]
        public decimal IsolationOffsetMinimum
        {
            get
            {
                // The offset range is symmetric around zero, from minus to plus the instrument
                // maximum.
                return -m_instrumentValues.IsolationOffsetMaximum;
            }
        }

        /// <summary>
        /// Named as the upper limit of the isolation offset check and used as the upper clamp in
        /// Recheck.
        /// </summary>
        [Browsable(false)]
        public decimal IsolationOffsetMaximum
        {
            get
            {
                return m_instrumentValues.IsolationOffsetMaximum;
            }
        }

        [Browsable(false)]
        bool ShowIsolationOffset
        {
            get
            {
                // As with the other Show* flags, a non-default value stays visible to all users;
                // the default is only shown to service users.
                return IsolationOffsetMsMs != 0 || m_parent.UserRole == UserRole.Advanced;
            }
        }

		/// <summary>
		/// Checked with one decimal between minus and plus the instrument maximum.
		/// </summary>
		[Category("dd-MS² / dd-SIM"), DisplayName("Isolation offset"), DescriptionName("Isolation offset")]
		[Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
		[NumericCheck("IsolationOffsetMinimum", "IsolationOffsetMaximum", 1, Units = "m/z"), ShowIf("ShowIsolationOffset")]
        public decimal IsolationOffsetMsMs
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

        [Browsable(false)]
        internal bool ShowMassRangeMsms
        {
            get
            {
                // The scan range is only offered when no collision energies are set and the MSX
                // count is above 1.
                return m_parent.HcdEnergies.Count <= 0 && MsxCountMsMs > 1;
            }
        }

		/// <summary>
		/// The getter and setter work like TimeRange. A new scan range moves
		/// IsolationWindowMaximum, IsolationWindowMinimum and DdFirstMassMaximum, which Recheck
		/// then applies.
		/// </summary>
		[Category("dd-MS² / dd-SIM"), DisplayName("Scan range"), DescriptionName("Scan range"), ShowIf("ShowMassRangeMsms")]
		[Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
        public IUiRange MassRangeMsMs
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
        /// Named as the lower limit of the fixed first mass check and used as the lower clamp in
        /// Recheck.
        /// </summary>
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
                // The fixed first mass may not exceed the end of the scan range, so narrowing the
                // scan range lowers this bound.
                return Math.Min(m_parent.MassRange.End, m_instrumentValues.DdFirstMassMaximum);
            }
        }

		/// <summary>
		/// The substitutes map "―", an empty entry and "dynamic first mass" to 0; any other entry
		/// is checked against the current limits.
		/// </summary>
		[Category("dd-MS² / dd-SIM"), DisplayName("Fixed first mass"), DescriptionName("Fixed first mass")]
        [NumericCheck("DdFirstMassMinimum", "DdFirstMassMaximum", 1, Substitutes = "―=0;=0;dynamic first mass=0", Units = "m/z")]
		[Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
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
        /// Named in DefaultValueFor with Indirect = true on both collision energy properties, which
        /// gives them Tmt_MsMs.DefaultNce as the default for decimal entries.
        /// </summary>
        [Browsable(false)]
        internal decimal DefaultValueHcd
        {
            get
            {
                return Tmt_MsMs.DefaultNce;
            }
        }

        /// <summary>
        /// Shown when HasLabileCompoundSupport is not "True". RefreshProperties.All matters because
        /// ShowMassRangeMsms reads the number of energies.
        /// </summary>
        [Category("dd-MS² / dd-SIM"), DisplayName("(N)CE / stepped (N)CE"), DescriptionName("(N)CE / stepped (N)CE_MsMs", typeof(DeukalionDescriptions))]
        [Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
        [RefreshProperties(RefreshProperties.All), DefaultValueFor(typeof(decimal), "DefaultValueHcd", Indirect = true)]
		[Editor(typeof(CollisionEnergyEditor), typeof(UITypeEditor))]
        [Editor(typeof(CollisionEnergyConverter0), typeof(TypeConverter))]
        [ShowIf("HasLabileCompoundSupport", ShowIfComparison.NotEqual, "True")]
        public CollisionEnergies HcdEnergyMsMs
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
        /// The opposite ShowIf to HcdEnergyMsMs, so only one of the two rows appears. Both edit the
        /// same HcdEnergies and differ only in the type converter.
        /// </summary>
        [Category("dd-MS² / dd-SIM"), DisplayName("(N)CE / stepped (N)CE"), DescriptionName("(N)CE / stepped (N)CE_MsMs", typeof(DeukalionDescriptions))]
        [Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
        [RefreshProperties(RefreshProperties.All), DefaultValueFor(typeof(decimal), "DefaultValueHcd", Indirect = true)]
        [Editor(typeof(CollisionEnergyEditor), typeof(UITypeEditor))]
        [Editor(typeof(LowCollisionEnergyConverter0), typeof(TypeConverter))]
        [ShowIf("HasLabileCompoundSupport")]
        public CollisionEnergies HcdEnergyMsMsLow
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

        [Browsable(false)]
        internal bool ShowSpectrumDataType
        {
            get
            {
                // Shown to service users or whenever the type differs from the instrument default.
                return m_parent.UserRole == UserRole.Advanced || (SpectrumDataTypeMsMs != m_instrumentValues.SpectrumDataTypeDefault);
            }
        }

        /// <summary>
        /// Plain pass-through, shown according to ShowSpectrumDataType.
        /// </summary>
        [Category("dd-MS² / dd-SIM"), DisplayName("Spectrum data type"), DescriptionName("Spectrum data type"), ShowIf("ShowSpectrumDataType")]
        [Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
        public SpectrumDataType SpectrumDataTypeMsMs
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
		#region dd Settings

        /// <summary>
        /// Named as the lower limit of the MinimumAgcTarget check.
        /// </summary>
        [Browsable(false)]
        public int MinimumAgcTargetMinimum
        {
            get
            {
                return m_instrumentValues.MinimumAgcTargetMinimum;
            }
        }

        [Browsable(false)]
        public int MinimumAgcTargetMaximum
        {
            get
            {
                // The current AGC target is the upper bound, so the minimum AGC target can never
                // be checked above it.
                return m_parent.AgcTarget;
            }
        }

		/// <summary>
		/// Checked between the instrument minimum and the current AGC target, with two decimals in
		/// e+ format. Repaint redraws the grid after an edit.
		/// </summary>
		[Category("dd Settings"), DisplayName("Minimum AGC target"), DescriptionName("Minimum AGC target")]
		[Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
        [NumericCheck("MinimumAgcTargetMinimum", "MinimumAgcTargetMaximum", 2, Format = "e+")]
		[RefreshProperties(RefreshProperties.Repaint)]
		public int MinimumAgcTarget
		{
			get
			{
				return m_parent.MinimumAgcTarget;
			}
			set
			{
				m_parent.MinimumAgcTarget = value;
			}
		}

        /// <summary>
        /// decimal.MaxValue serves as the upper limit, so only the lower limit of 0 restricts the
        /// threshold.
        /// </summary>
        [Browsable(false)]
        public decimal IntensityThresholdMaximum
        {
            get
            {
                return decimal.MaxValue;
            }
        }

		/// <summary>
		/// Read-only and without a setter. It is recomputed from the underfill ratio, AGC target
		/// and Maximum IT on every read, and a Maximum IT of 0 would make the division throw
		/// DivideByZeroException.
		/// </summary>
		[Category("dd Settings"), DisplayName("Intensity threshold"), DescriptionName("Intensity threshold")]
		[Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
		[NumericCheck("0", "IntensityThresholdMaximum", 1, Format = "e+"), ReadOnly(true)]
		public decimal IntensityThreshold
		{
			get
			{
				// Threshold in counts per second: the underfill ratio is a percentage and Maximum
				// IT is in ms, hence the /100 and *1000. Example: ratio 1, AGC target 100000, IT
				// 100 ms gives 0.01 * 100000 / 100 * 1000 = 10000.
				return m_parent.UnderfillRatio / 100m * (decimal)AgcTargetMsMs / MaxInjectTimeMsMs * 1000m;
			}
		}

		/// <summary>
		/// Works like TimeRange but uses the presenter with seconds as the base unit and "―"
		/// meaning 0, so an apex trigger of 0 to 0 shows as "―".
		/// </summary>
		[Category("dd Settings"), DisplayName("Apex trigger"), DescriptionName("Apex trigger")]
		[Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
        public IUiRange LcHoldoff
        {
            get
            {
                return m_lcHoldoffTimeFactory.CreateFrom(m_parent.LcHoldoff);
            }
            set
            {
                m_parent.LcHoldoff.Set(value);
            }
        }

        /// <summary>
        /// Named as the upper limit in the NumericCheck on ChargeExclusionMask.
        /// </summary>
        [Browsable(false)]
        public decimal ChargeExclusionMaskMaximum
        {
            get
            {
                return m_instrumentValues.ChargeExclusionMaskMaximum;
            }
        }

		/// <summary>
		/// Stored as a single int, checked from 0 to the instrument maximum, and edited and
		/// displayed through ChargeSetEditor and ChargeSetConverter.
		/// </summary>
		[Category("dd Settings"), DisplayName("Charge exclusion"), DescriptionName("Charge exclusion")]
		[Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
		[NumericCheck("0", "ChargeExclusionMaskMaximum", 0)]
		[Editor(typeof(Editors.ChargeSetEditor), typeof(UITypeEditor))]
        [Editor(typeof(Editors.ChargeSetConverter), typeof(TypeConverter))]
        public int ChargeExclusionMask
		{
			get
			{
				return m_parent.ChargeExclusionMask;
			}
			set
			{
				m_parent.ChargeExclusionMask = value;
			}
		}

        /// <summary>
        /// Example: on an instrument with Letterbox and the setting at All, a standard user does
        /// not see the row; any other value shows it to everyone.
        /// </summary>
        [Browsable(false)]
        public bool MultipleChargeStatesVisible
        {
            get
            {
                // Only shown on instruments with Letterbox; there it is shown when the setting is
                // not Off, or to service users.
                return m_instrumentValues.InstrumentProperties.HasLetterbox && (m_parent.MultipleChargeStates != MultipleChargeStatesType.All || m_parent.UserRole == UserRole.Advanced );
            }
        }

        [Category("dd Settings"), DisplayName("Multiple charge states"), DescriptionName("Multiple charge states")]
		[Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
        [ShowIf("MultipleChargeStatesVisible")]
        public MultipleChargeStatesType MultipleChargeStates
		{
			get
			{
                return m_parent.MultipleChargeStates;
			}
			set
			{
                m_parent.MultipleChargeStates = value;
			}
		}

        /// <summary>
        /// Shown as "Peptide match"; plain pass-through with no visibility condition.
        /// </summary>
        [Category("dd Settings"), DisplayName("Peptide match"), DescriptionName("Peptide match")]
        [Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
        public PeptideMatchType RequirePeptideIsodistance
        {
            get
            {
                return m_parent.RequirePeptideIsodistance;
            }
            set
            {
                m_parent.RequirePeptideIsodistance = value;
            }
        }

		/// <summary>
		/// Same 0/"―" and 1/"on" choice as Inclusion.
		/// </summary>
		[Category("dd Settings"), DisplayName("Exclude isotopes"), DescriptionName("Exclude isotopes")]
		[Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
        [NumericSelection("0", "―"), NumericSelection("1", "on")]
        public int ExcludeIsotopes
		{
			get
			{
				return m_parent.ExcludeIsotopes;
			}
			set
			{
				m_parent.ExcludeIsotopes = value;
			}
		}

        /// <summary>
        /// Named as the upper limit of the DynamicExclusion check.
        /// </summary>
        [Browsable(false)]
        public decimal DynamicExclusionMaximum
        {
            get
            {
                return m_instrumentValues.DynamicExclusionMaximum;
            }
        }

        /// <summary>
        /// Unlike most limits, this one is read from the scan rather than from InstrumentValues.
        /// </summary>
        [Browsable(false)]
        public decimal DynamicExclusionMinimum
        {
            get
            {
                return m_parent.DynamicExclusionMinimum;
            }
        }

        /// <summary>
        /// Named as the increment argument of the DynamicExclusion check and read from the
        /// instrument's epsilon.
        /// </summary>
        [Browsable(false)]
        public decimal DynamicExclusionMinimumIncrement
        {
            get
            {
                return m_instrumentValues.DynamicExclusionEpsilon;
            }
        }

        /// <summary>
        /// Reads and writes DynamicExclusionGui on the scan, in seconds with one decimal; "―" and
        /// an empty entry substitute to 0.
        /// </summary>
        [Category("dd Settings"), DisplayName("Dynamic exclusion"), DescriptionName("Dynamic exclusion")]
        [Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
        [NumericCheck("DynamicExclusionMinimum", "DynamicExclusionMaximum", 1, "1", "DynamicExclusionMinimumIncrement", Units = "s", MinimumSubstitutes = "auto", Substitutes = "―=0;=0")]
        public decimal DynamicExclusion
        {
            get
            {
                return m_parent.DynamicExclusionGui;
            }
            set
            {
                m_parent.DynamicExclusionGui = value;
            }
        }

        [Browsable(false)]
        internal bool ShowPickOtherIfIdle
        {
            get
            {
                // Only relevant when inclusion or tags are on.
                return Inclusion == 1 || Tags == 1;
            }
        }

        /// <summary>
        /// 0 means "do not pick others" and 1 means "pick others"; the row is shown only while
        /// Inclusion or Tags is on.
        /// </summary>
        [Category("dd Settings"), DisplayName("If idle .."), DescriptionName("If idle ..")]
        [Lend(typeof(Tmt_FullscanView), ParentCollect = true)]
        [NumericSelection("0", "do not pick others"), NumericSelection("1", "pick others")]
        [ShowIf("ShowPickOtherIfIdle")]
        public int PickOtherIfIdle
        {
            get
            {
                return m_parent.PickOtherIfIdle;
            }
            set
            {
                m_parent.PickOtherIfIdle = value;
            }
        }

		#endregion

        #region Base classes

        /// <summary>
        /// Every call throws NotImplementedException, so no reporting can go through this view.
        /// </summary>
        public override void Inform(Reporter reporter)
        {
            throw new System.NotImplementedException("This class should not have the need to implement this functionality.");
        }

        /// <summary>
        /// Hidden from the grid; hands back the scan this view forwards to.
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
