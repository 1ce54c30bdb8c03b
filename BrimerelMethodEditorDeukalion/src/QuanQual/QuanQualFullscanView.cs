/*
 * Presents one targeted-SIM / dd-MS² parent scan in the property grid and reports its settings.
 * Every visible property reads and writes through to the QuanQualFullscan held in m_parent, and
 * limits come from that parent's InstrumentValues. Several ShowIf flags hide a setting unless the
 * user role is Advanced or the value differs from its usual default. Inform walks the SIM values
 * and then, if the first child is a QuanQualMsMs, its dd-MS² and dd values, pulling ranges from
 * the child's QuanQualMsMsView. Recheck clamps the parent's isolation width and offset into the
 * current limits.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.PropertyGrids;

namespace Brimerel.MethodEditor.Deukalion.QuanQual
{
	/// <summary>
	/// The sort string lists "General" twice because TM and GEN both resolve to that name, so
	/// runtime and the general settings fall into one grid category.
	/// </summary>
	[CategorySort("General;General;SIM;dd-MS²;dd Settings")]
	internal class QuanQualFullscanView : PrometheusActionView
	{
		#region Fields

		#region Categories

		/// <summary>
		/// TM and GEN carry the same text, so properties tagged with either land in the same
		/// category.
		/// </summary>
		internal const string TM = "General";

		internal const string GEN = "General";

		internal const string SIM = "SIM";

		internal const string MS2 = "dd-MS²";

		internal const string DD = "dd Settings";

		#endregion
		#region Instance State

		/// <summary>
		/// Owning scan whose values every public property forwards to; it is assigned once in the
		/// constructor.
		/// </summary>
		private QuanQualFullscan m_parent;

		#endregion
		#region Variable Elements

		/// <summary>
		/// Builds the editable scan-range object from the parent's mass range, with limits taken
		/// from the proxy methods below.
		/// </summary>
		private IUiRange m_massFactory;

		/// <summary>
		/// Builds the editable runtime object, running from zero to the instrument's
		/// MethodTimeMaximum.
		/// </summary>
		private IUiRange m_timeFactory;

		/// <summary>
		/// Instrument values
		/// </summary>
		private InstrumentValues m_instrumentValues;

		/// <summary>
		/// Turns a charge exclusion mask into text; Inform uses it with two different cultures.
		/// </summary>
		private readonly Editors.ChargeSetConverter m_chargeStateConverter =
			new Editors.ChargeSetConverter();

		#endregion

		#endregion
		#region Constructor

		/// <summary>
		/// m_instrumentValues must be read from the parent before the presenters are built, because
		/// their arguments come from it.
		/// </summary>
		internal QuanQualFullscanView(QuanQualFullscan parent)
		{
			m_parent = parent;
			m_instrumentValues = m_parent.InstrumentValues;

			// The four limits are handed over as ValueProxy wrappers around the private methods
			// below rather than as plain numbers.
			m_massFactory = new MassRangePresenterWithLowerCutOff(
				new ValueProxy( MassRangeMinimum), new ValueProxy( MassRangeMaximum),
				new ValueProxy( IsolationRangeMinimumCutOff), new ValueProxy( MinimumRangeWidth),
				m_instrumentValues.MassRangeFractionsRange, m_instrumentValues.MassRangeRatioMaximum,
				true);
			m_timeFactory = m_parent.Toolbox.CreateTimeRangePresenter( decimal.Zero,
				m_instrumentValues.MethodTimeMaximum, 2,
				m_instrumentValues.ScanEventTimeMinimumDuration, false, "min", null, null);
		}

		#endregion
		#region Methods

		#region Proxies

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
		/// Sum of the switching span and the epsilon; for example a span of 4 and an epsilon of
		/// 0.01 give 4.01.
		/// </summary>
		[Browsable(false)]
		private decimal MinimumRangeWidth()
		{
			return m_instrumentValues.IsolationRangeSwitchingSpan
				+ m_instrumentValues.MassRangeEpsilonRange;
		}

		#endregion
		/// <summary>
		/// Clamps the isolation width into [IsolationWindowMinimum, IsolationWindowMaximum] and the
		/// offset into [IsolationOffsetMinimum, IsolationOffsetMaximum]. For example, a width of
		/// 0.2 with limits 0.4 to 4 becomes 0.4, and an offset of 5 with a maximum of 2 becomes 2.
		/// </summary>
		internal void Recheck()
		{
			// The maximum is applied last, so if a narrow scan range pushes the maximum below the
			// minimum, the maximum wins.
			m_parent.IsolationRange.End = Math.Min( Math.Max( m_parent.IsolationRange.End,
				IsolationWindowMinimum), IsolationWindowMaximum);
			// Here the minimum is applied last; because the minimum is the negated maximum, the
			// two only cross if the instrument maximum is negative.
			m_parent.IsolationOffset = Math.Max( Math.Min( m_parent.IsolationOffset,
				IsolationOffsetMaximum), IsolationOffsetMinimum);
		}

		#endregion
		#region Properties

		#region General

		#region Main

		/// <summary>
		/// Gets or sets fullscan runtime
		/// </summary>
		[Category(TM)]
		[DisplayName("Runtime")]
		[DescriptionName("Runtime")]
		public IUiRange TimeRange
		{
			// A fresh range object is built from the parent's runtime on every read; writes copy
			// the edited value back with Set.
			get { return ( m_timeFactory.CreateFrom( m_parent.Runtime)); }
			set { m_parent.Runtime.Set( value); }
		}

		[Category(GEN)]
		[DisplayName("Polarity")]
		[DescriptionName("Polarity")]
		public InstrumentPolarity Polarity
		{
			get { return ( m_parent.Polarity); }
			set { m_parent.Polarity = value; }
		}

		/// <summary>
		/// The ShowIf attribute on SourceEnergy finds this property by its name string, so renaming
		/// either one breaks the link.
		/// </summary>
		[Browsable(false)]
		internal bool ShowSourceEnergy
		{
			get
			{
				decimal? userValue = SourceEnergy;
				// True for Advanced users, or whenever the energy is above zero, so a set energy
				// stays visible to other roles.
				return (((userValue > decimal.Zero) && userValue.HasValue)
					|| (m_parent.UserRole == UserRole.Advanced));
			}
		}

		/// <summary>
		/// Gets or sets source CID energy
		/// </summary>
		[Category(GEN)]
		[DisplayName("In-source CID")]
		[DescriptionName("In-source CID")]
		[NumericCheck( "0", "100", 1, Units="eV")]
		[ShowIf( "ShowSourceEnergy")]
		public decimal? SourceEnergy
		{
			// A null parent energy is shown as zero; the setter passes values, including null,
			// through unchanged.
			get
			{
				decimal? energy = m_parent.SourceEnergy;
				return (energy.HasValue? energy.Value: decimal.Zero);
			}
			set { m_parent.SourceEnergy = value; }
		}

		#endregion

		#region SIM

		[Browsable(false)]
		internal bool ShowMicroscans
		{
			get
			{
				// Other roles see microscans only when the value is above the minimum of 1.
				return ((Microscans > 1)
					|| (m_parent.UserRole == UserRole.Advanced));
			}
		}

		[Category(SIM)]
		[DisplayName("Microscans")]
		[DescriptionName("Microscans")]
		[NumericCheck( "1", "10", 0)]
		[ShowIf( "ShowMicroscans")]
		public int Microscans
		{
			get { return ( m_parent.Microscans); }
			set { m_parent.Microscans = value; }
		}

		/// <summary>
		/// Gets or sets resolution
		/// </summary>
		[Category(SIM)]
		[DisplayName("Resolution")]
		[DescriptionName("Resolution")]
		[NumericSelection( 17500, "{0:N0}")]
		[NumericSelection( 35000, "{0:N0}")]
		[NumericSelection( 70000, "{0:N0}")]
		[NumericSelection( 140000, "{0:N0}")]
		[NumericSelection(280000, "{0:N0}", If = "HasEnhancedResolution")]
		[ShowIf("HasD20", ShowIfComparison.NotEqual, "1")]
		public decimal Resolution
		{
			// The getter and setter share m_parent.Resolution with ResolutionD20; ShowIf on HasD20
			// shows exactly one of the two.
			get
			{
				return ( m_parent.Resolution);
			}
			set
			{
				// The cast truncates, so 17500.9 would be stored as 17500.
				m_parent.Resolution = ((int)value);
			}
		}

		/// <summary>
		/// Gets or sets resolution
		/// </summary>
		[Category(SIM)]
		[DisplayName("Resolution")]
		[DescriptionName("Resolution")]
		[NumericSelection(  7500, "{0:N0}", If = "HasLetterbox")]
		[NumericSelection( 15000, "{0:N0}")]
		[NumericSelection( 30000, "{0:N0}")]
		[NumericSelection( 45000, "{0:N0}")]
		[NumericSelection( 60000, "{0:N0}")]
		[NumericSelection(120000, "{0:N0}")]
		[NumericSelection(240000, "{0:N0}")]
		[ShowIf("HasD20", ShowIfComparison.Equal, "1")]
		public decimal ResolutionD20
		{
			// Same stored value as Resolution, but offered from the D20 list; 7500 is listed only
			// when HasLetterbox holds.
			get
			{
				return ( m_parent.Resolution);
			}
			set
			{
				m_parent.Resolution = ((int)value);
			}
		}

		/// <summary>
		/// Gets or sets AGC target
		/// </summary>
		[Category(SIM)]
		[DisplayName("AGC target")]
		[DescriptionName("AGC target")]
		[NumericSelection(  20000, "{0:0e0}")]
		[NumericSelection(  50000, "{0:0e0}")]
		[NumericSelection( 100000, "{0:0e0}")]
		[NumericSelection( 200000, "{0:0e0}")]
		[NumericSelection( 500000, "{0:0e0}")]
		[NumericSelection(1000000, "{0:0e0}")]
		[NumericSelection(3000000, "{0:0e0}")]
		[NumericSelection(5000000, "{0:0e0}")]
		public int AgcTarget
		{
			// The "{0:0e0}" format shows the choices in exponent form, so 200000 appears as 2e5.
			get { return ( m_parent.AgcTarget); }
			set { m_parent.AgcTarget = value; }
		}

		/// <summary>
		/// Gets current configuration's maximum IT
		/// </summary>
		[Browsable(false)]
		internal decimal MaxInjectTimeMaximum
		{
			// Named as a string in MaxInjectTime's NumericCheck, which reads the upper bound from
			// this property.
			get { return ( m_instrumentValues.MaxInjectTimeMaximum); }
		}

		[Category(SIM)]
		[DisplayName("Maximum IT")]
		[DescriptionName("Maximum IT")]
		[NumericCheck( "1", "MaxInjectTimeMaximum", 0, Units="ms;s=1000")]
		public decimal MaxInjectTime
		{
			get { return ( m_parent.MaxInjectTime); }
			set { m_parent.MaxInjectTime = value; }
		}

		[Category(SIM)]
		[DisplayName("Loop count")]
		[DescriptionName("Loop count")]
		[NumericCheck( "1", "100", 0)]
		[Lend( typeof( QuanQualFullscanView), ParentCollect= true)]
		public int Loop_Count // weird pascal_case just to prevent currently existing bind-constants
		{
			get { return ( m_parent.Loop_Count); }
			set { m_parent.Loop_Count = value; }
		}

		[Browsable(false)]
		internal bool ShowMsxCount
		{
			get
			{
				// The same rule as ShowMicroscans: hidden for other roles while the count is 1.
				return ((MsxCount > 1)
					|| (m_parent.UserRole == UserRole.Advanced));
			}
		}

		[Browsable(false)]
		internal int MsxCountMaximum
		{ get { return ( m_instrumentValues.MsxCountMaximum); } }

		/// <summary>
		/// RefreshProperties.All is needed because ShowMsxCount and ShowMassRange both depend on
		/// this value, so other rows can appear or vanish.
		/// </summary>
		[Category(SIM)]
		[DisplayName("MSX count")]
		[DescriptionName("MSX count")]
		[NumericCheck( "1", "MsxCountMaximum", 0)]
		[ShowIf( "ShowMsxCount")]
		[RefreshProperties( RefreshProperties.All)]
		public int MsxCount
		{
			get { return ( m_parent.MsxCount); }
			set { m_parent.MsxCount = value; }
		}

		/// <summary>
		/// Gets current configuration's minimum isolation window
		/// </summary>
		[Browsable(false)]
		public decimal IsolationWindowMinimum
		{
			// Both bounds are capped by the scan range width. For example, a width of 2 with a
			// minimum span of 0.4 and a switching span of 4 gives limits of 0.4 to 2.
			get { return ( Math.Min( m_parent.MassRange.Width,
				m_instrumentValues.IsolationRangeMinimumSpan)); }
		}

		/// <summary>
		/// Gets current configuration's maximum isolation window
		/// </summary>
		[Browsable(false)]
		public decimal IsolationWindowMaximum
		{
			get { return ( Math.Min( m_parent.MassRange.Width,
				m_instrumentValues.IsolationRangeSwitchingSpan)); }
		}

		/// <summary>
		/// Gets or sets isolation window
		/// </summary>
		[Category(SIM)]
		[DisplayName("Isolation window")]
		[DescriptionName("Isolation window")]
		[NumericCheck( "IsolationWindowMinimum", "IsolationWindowMaximum", 1,
			Units="m/z")]
		[RefreshPropertiesAttribute( RefreshProperties.Repaint)]
		public decimal IsolationWindow
		{
			// Only End is edited here; the isolation range start is set elsewhere.
			get { return ( m_parent.IsolationRange.End); }
			set { m_parent.IsolationRange.End = value; }
		}

		/// <summary>
		/// Gets current configuration's minimum isolation offset
		/// </summary>
		[Browsable(false)]
		public decimal IsolationOffsetMinimum
		{
			// The offset range is symmetric around zero, for example -2 to 2 when the maximum is
			// 2.
			get { return ( -m_instrumentValues.IsolationOffsetMaximum); }
		}

		/// <summary>
		/// Gets current configuration's maximum isolation offset
		/// </summary>
		[Browsable(false)]
		public decimal IsolationOffsetMaximum
		{
			get { return ( m_instrumentValues.IsolationOffsetMaximum); }
		}

		[Browsable(false)]
		private bool ShowIsolationOffset
		{
			get
			{
				return ((IsolationOffset != decimal.Zero)
					|| (m_parent.UserRole == UserRole.Advanced));
			}
		}

		/// <summary>
		/// Gets or sets isolation window offset
		/// </summary>
		[Category(SIM)]
		[DisplayName("Isolation offset")]
		[DescriptionName("Isolation offset")]
		[NumericCheck( "IsolationOffsetMinimum", "IsolationOffsetMaximum", 1, Units="m/z")]
		[ShowIf( "ShowIsolationOffset")]
		public decimal IsolationOffset
		{
			get { return ( m_parent.IsolationOffset); }
			set { m_parent.IsolationOffset = value; }
		}

		/// <summary>
		/// Hide this if it is too simple
		/// </summary>
		[Browsable(false)]
		internal bool ShowMassRange
		{
			get
			{
				// The scan range is shown only for more than one MSX scan and is hidden otherwise,
				// whatever the user role.
				return ( MsxCount > 1);
			}
		}

		/// <summary>
		/// Mass range
		/// </summary>
		[Category(SIM)]
		[DisplayName("Scan range")]
		[DescriptionName("Scan range")]
		[ShowIf( "ShowMassRange")]
		[RefreshProperties( RefreshProperties.Repaint)]
		public IUiRange MassRange
		{
			// The Repaint refresh exists because the isolation window limits depend on this
			// range's width.
			get { return ( m_massFactory.CreateFrom( m_parent.MassRange)); }
			set { m_parent.MassRange.Set( value); }
		}

		[Browsable(false)]
		internal bool ShowSpectrumDataType
		{
			get
			{
				// Also visible whenever the stored type differs from the instrument's default.
				return ((m_parent.UserRole == UserRole.Advanced)
					|| (SpectrumDataType != m_instrumentValues.SpectrumDataTypeDefault));
			}
		}

		/// <summary>
		/// Specifies which data stages to transfer to data system
		/// </summary>
		[Category(SIM)]
		[DisplayName("Spectrum data type")]
		[DescriptionName("Spectrum data type")]
		[ShowIf( "ShowSpectrumDataType")]
		public SpectrumDataType SpectrumDataType
		{
			get { return ( m_parent.SpectrumDataType); }
			set { m_parent.SpectrumDataType = value; }
		}

		#endregion

		#endregion

		#endregion

		#region Integration

		/// <summary>
		/// Gathers all user-specifiable properties for reporting
		/// </summary>
		/// <param name="reporter">Integration state</param>
		public override void Inform( Reporter reporter)
		{
			// Only the first child is examined; if it is missing or of another type, msMs and
			// msMsView stay null and the dd-MS² and dd sections are skipped.
			QuanQualMsMs msMs=
				(m_parent.Children.FirstOrDefault() as QuanQualMsMs);
			QuanQualMsMsView msMsView= null;
			if (msMs != null)
			{
				msMsView= (msMs.PropertyContent as QuanQualMsMsView);
			}
			reporter.StackNewGroups(GEN);
			reporter.AddValue( "TimeRange", PrometheusElements.Runtime);
			reporter.PopStackNewGroups(GEN);
			reporter.AddValue( "Polarity", PrometheusElements.Polarity);
			reporter.AddValue("SourceEnergy", PrometheusElements.SourceEnergy);
			if (msMsView != null) // hide if disabled
			{
				reporter.AddValue( msMs, "DefaultChargeState",
					PrometheusElements.DefaultChargeState,
					decimal.One, msMsView.DefaultChargeStateMaximum);
				if (!reporter.SupportsCfr21)
				{
					reporter.AddValue( msMs, "Inclusion",
						PrometheusElements.Inclusion);
				}
			}

			reporter.PopStackNewGroups(SIM);
			reporter.AddValue( "Microscans", PrometheusElements.Microscans);
			// Reports whichever resolution property the grid shows, chosen the same way as the
			// ShowIf attributes choose.
			reporter.AddValue( (HasD20? "ResolutionD20": "Resolution"),
				PrometheusElements.Resolution);
			reporter.AddValue( "AgcTarget", PrometheusElements.AgcTarget);

			reporter.AddValue( "MaxInjectTime",
				PrometheusElements.MaxInjectTime);

			reporter.AddValue( "Loop_Count",
				PrometheusElements.Loop_Count);
			reporter.AddValue( "MsxCount", PrometheusElements.MsxCount,
				decimal.One, MsxCountMaximum);
			// Isolation width is passed as current and backup end values with explicit limits,
			// rather than by element flag.
			reporter.AddValue( this, "IsolationWindow", m_parent.IsolationRange.End,
				m_parent.IsolationRangeBackup.End, IsolationWindowMinimum, IsolationWindowMaximum);
	
			reporter.AddValue( "IsolationOffset",
				PrometheusElements.IsolationOffset,
				IsolationOffsetMinimum, IsolationOffsetMaximum);

			reporter.AddValue( "MassRange", PrometheusElements.MassRange);

            reporter.AddValue( "SpectrumDataType", PrometheusElements.SpectrumDataType); 
			// Everything below comes from the child scan and its view, so limits such as
			// MsxCountMaximum come from msMsView, not from this class.
			if (msMsView != null) // hide if disabled
			{
				reporter.PopStackNewGroups(MS2);

				reporter.AddValue( msMs, "MicroscansMsMs",
					PrometheusElements.Microscans);
				
				reporter.AddValue( msMs,
					(HasD20? "ResolutionD20MsMs": "ResolutionMsMs"),
					PrometheusElements.Resolution);
				reporter.AddValue( msMs, "AgcTargetMsMs",
					PrometheusElements.AgcTarget);
				reporter.AddValue( msMs, "MaxInjectTimeMsMs",
					PrometheusElements.MaxInjectTime);
				reporter.AddValue( msMs, "Loop_CountMsMs",
					PrometheusElements.Loop_Count);
				reporter.AddValue( msMs, "MsxCountMsMs",
					PrometheusElements.MsxCount,
					decimal.One, msMsView.MsxCountMaximum);
				if (!reporter.SupportsCfr21) // CFR-21 does not support dd-MS² stuff anyway
				{
					reporter.AddValue( msMsView, "TopN_CountMsMs",
						(decimal?)null, null); // no action view member
				}
				reporter.AddValue( msMsView, "IsolationWindowMsMs",
					msMs.IsolationRange.End, msMs.IsolationRangeBackup.End, msMsView.IsolationWindowMinimum,
					msMsView.IsolationWindowMaximum);
				reporter.AddValue( msMsView, "IsolationOffsetMsMs",
					PrometheusElements.IsolationOffset,
					msMsView.IsolationOffsetMinimum, msMsView.IsolationOffsetMaximum);
				reporter.AddValue( msMs, "DdFirstMassMsMs",
					PrometheusElements.DdFirstMass);
				// Picks the low-energy HCD property name when HasLabileCompoundSupport is true.
				reporter.AddValue( msMs,
					(HasLabileCompoundSupport? "HcdEnergyMsMsLow": "HcdEnergyMsMs"),
					PrometheusElements.HcdEnergy);
                reporter.AddValue(msMs, "SpectrumDataTypeMsMs",
                    PrometheusElements.SpectrumDataType);
				reporter.PopStackNewGroups(DD);
				reporter.AddValue( msMsView, "MinimumAgcTarget",
					msMs.MinimumAgcTarget, msMs.MinimumAgcTargetBackup);
				if (!reporter.SupportsCfr21) // CFR-21 does not support dd-MS² stuff anyway
				{
					reporter.AddValue( msMsView, "IntensityThreshold",
						(decimal?)null, null); // no action view member
				}
				reporter.AddValue( msMs, "LcHoldoff",
					PrometheusElements.LcHoldoff);
				// culture independent data format for version control
				string oldExlusion = m_chargeStateConverter.ConvertToString(
					null, CultureInfo.InvariantCulture, msMs.ChargeExclusionMask);
				string newExlusion = m_chargeStateConverter.ConvertToString(
					null, CultureInfo.InvariantCulture, msMs.ChargeExclusionMaskBackup);
				string exclusionDisplayValue = m_chargeStateConverter
					.ConvertToString( null, reporter.Culture, msMsView.ChargeExclusionMask);
				reporter.AddValue( msMsView, "ChargeExclusionMask",
					exclusionDisplayValue, null, oldExlusion, newExlusion);
				reporter.AddValue( msMs, "MultipleChargeStates",
					PrometheusElements.MultipleChargeStates);
				reporter.AddValue( msMs, "RequirePeptideIsodistance",
					PrometheusElements.RequirePeptideIsodistance);
                reporter.AddValue( msMs, "ExcludeIsotopes",
					PrometheusElements.ExcludeIsotopes);
				// Dynamic exclusion is bounded from 0 to the child view's maximum.
				reporter.AddValue( msMs, "DynamicExclusion",
					PrometheusElements.DynamicExclusion,
					0.0m, msMsView.DynamicExclusionMaximum);
			}
		}
		#endregion
		#region Properties

		/// <summary>
		/// Exposes the owning scan as this view's node.
		/// </summary>
		[Browsable(false)]
		public override PrometheusAction Node { get { return m_parent; } }

		#endregion
	}
}
