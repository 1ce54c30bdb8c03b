/*
 * Holds every setting of one action and reports edits through a single Changed event. The
 * constructor fills the settings from the toolbox's time ranges and the given instrument defaults.
 * Each property setter hands its old and new values to a HasChanged overload. That overload
 * compares them and raises Changed only when the value differs and the element's flag is set in
 * Relevant. The four range properties are watched instead through their own Changed events, with a
 * shadow copy supplying the old bounds. CopyTo pushes every value into another instance inside
 * that instance's delayed-update scope, and PrometheusActionView forwards its feature queries to
 * the action node supplied by a subclass.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

using Brimerel.MethodEditor.Generic.Editors;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using ILink = Brimerel.MethodEditor.Link;

namespace Brimerel.MethodEditor.Generic
{
	/// <summary>Contains all data of a <see cref="PrometheusAction"/></summary>
	public class PrometheusActionData: Link.Data.ICopyTo<PrometheusActionData>, ILink.IDelayedUpdate, IChanged
	{
		#region Fields
		/// <summary>
		/// Source of the ranges, the instrument values and the delayed-update adapter used by this
		/// instance.
		/// </summary>
		private ILink.Toolbox.IToolbox							m_toolbox;
		/// <summary>
		/// Adapter created for this instance, and the object behind GetDelayedUpdate.
		/// </summary>
		private ILink.Toolbox.IDelayedUpdateAdapter				m_events;

		/// <summary>
		/// Flag set of elements whose edits raise Changed; starts at 0, so nothing is reported
		/// until a caller assigns it.
		/// </summary>
		private PrometheusElements								m_relevant;
		private ILink.Toolbox.IRange							m_runtime;
		/// <summary>
		/// Each shadow range holds the bounds its live range had at the last notification, so the
		/// handler can report the previous start and end after the live range has already moved.
		/// </summary>
		private ILink.Toolbox.IRange							m_runtimeShadow;
		private ILink.Toolbox.IRange							m_massRange;
		private ILink.Toolbox.IRange							m_massRangeShadow;
		private ILink.Toolbox.IRange							m_isolationRange;
		private ILink.Toolbox.IRange							m_isolationRangeShadow;
		private ILink.Toolbox.IRange							m_lcHoldoff;
		private ILink.Toolbox.IRange							m_lcHoldoffShadow;
		private int												m_resolution;
		private int												m_agcTarget;
		private CollisionEnergies								m_hcdEnergies;
		private decimal?										m_sourceEnergy;
		private InstrumentPolarity								m_polarity;
		/// <summary>
		/// -1 is the initial value here, as for the two dd ids below.
		/// </summary>
		private int												m_masterId;
		private decimal											m_maxInjectTime;
		private int												m_microscans;
		private int												m_loop_Count;
		private int												m_msxCount;
		private decimal											m_underfillRatio;
		private int												m_defaultChargeState;
		private decimal											m_intensityThresholdMinimum;
		private decimal											m_intensityThresholdMaximum;
		private int												m_isotopicPattern;
		private int												m_tags;
		private int												m_productIons;
		private int												m_inclusion;
		private int												m_exclusion;
		private int												m_excludeIsotopes;
		private decimal											m_dynamicExclusion;
		private int												m_chargeExclusionMask;
		private decimal											m_ddFirstMass;
		private int												m_pickOtherIfIdle;
		private PeptideMatchType								m_requirePeptideIsodistance;
		private int												m_ddMasterId;
		private int												m_mwInsteadOfMz;
		private int												m_ddCompareId;
		private int												m_neutralLoss;
		private SpectrumDataType								m_spectrumDataType;
		private int												m_targetSorting;
		private int												m_msxIsochronousInjections;
		private int												m_msxCountSuggestion;
		private decimal											m_isolationOffset;
		private decimal											m_autoMsxDetectMassRange;
		private MultipleChargeStatesType						m_multipleChargeStates;
		private OnOffType										m_dynamicRt;
		private ChargeDetectionAlgorithmType					m_chargeDetectionAlgorithm;
		private decimal											m_desolvationVoltage;
		#endregion

		#region Constructor
		/// <summary>
		/// Builds the ranges first, then scalar defaults, then the shadows and range handlers. The
		/// shadows are copied from ranges that are already set, so the first real edit is compared
		/// against the constructed bounds.
		/// </summary>
		public PrometheusActionData(ILink.Toolbox.IToolbox toolbox, InstrumentValues instrumentValues)
		{
			m_toolbox	= toolbox;
			// The adapter is handed this instance before any field is set.
			m_events	= m_toolbox.CreateDelayedUpdateAdapter(this);

			ILink.Toolbox.IRange globalRuntimeEnd, localRuntimeMax;
			// Only the local maximum is used, as the initial runtime range.
			m_toolbox.GetMethodTimeCoreRanges(out globalRuntimeEnd, out localRuntimeMax);
			m_runtime					= m_toolbox.CreateRange(localRuntimeMax);
			m_massRange					= m_toolbox.CreateRange(instrumentValues.MassRangeDefaultMinimum, instrumentValues.MassRangeDefaultMaximum);
			// Built from the mass range created on the line above, so the mass range has to exist
			// first.
			m_isolationRange			= m_toolbox.CreateRange(m_massRange);
			m_lcHoldoff					= m_toolbox.CreateRange(instrumentValues.LcHoldoffRangeDefaultMinimum, instrumentValues.LcHoldoffRangeDefaultMaximum);

			// With HasD20 set, the D20 resolution default is used instead of the plain one.
			if (instrumentValues.InstrumentProperties.HasD20)
				m_resolution			= instrumentValues.ResolutionD20Default;
			else
				m_resolution			= instrumentValues.ResolutionDefault;
			m_agcTarget					= instrumentValues.AgcTargetDefault;
			m_hcdEnergies				= new CollisionEnergies(instrumentValues);
			m_sourceEnergy				= instrumentValues.SourceCidExperimentDefault;
			m_polarity					= (instrumentValues.PolarityDefaultIsPositive ? InstrumentPolarity.Positive : InstrumentPolarity.Negative);

			m_masterId					= -1;

			m_maxInjectTime				= instrumentValues.MaxInjectTimeDefault;
			m_microscans				= instrumentValues.MicroscansDefault;
			m_loop_Count				= instrumentValues.Loop_CountDefault;
			m_msxCount					= instrumentValues.MsxCountDefault;
			m_msxCountSuggestion		= instrumentValues.MsxCountDefault;
			// Uses m_agcTarget, so the AGC target has to be assigned before this line.
			m_underfillRatio			= PrometheusAction.CalculateUnderfillRatioFromMinimumAgcTarget(instrumentValues.MinimumAgcTargetDefault, m_agcTarget);
			m_defaultChargeState		= instrumentValues.DefaultChargeStateDefault;

			m_intensityThresholdMinimum	= instrumentValues.IntensityThresholdMinimumDefault;
			m_intensityThresholdMaximum	= instrumentValues.IntensityThresholdMaximumDefault;

			m_isotopicPattern			= 0;
			m_tags						= 0;
			m_productIons				= 0;
			m_inclusion					= 0;
			m_exclusion					= 0;
			m_excludeIsotopes			= instrumentValues.ExcludeIsotopesDefault;
			m_dynamicExclusion			= instrumentValues.DynamicExclusionDefault;
			m_chargeExclusionMask		= instrumentValues.ChargeExclusionMaskDefault;
			m_ddFirstMass				= instrumentValues.DdFirstMassDefault;
			m_pickOtherIfIdle			= instrumentValues.PickOtherIfIdleDefault;
			m_requirePeptideIsodistance	= (PeptideMatchType)instrumentValues.RequirePeptideIsodistanceDefault;
			m_ddMasterId				= -1;
			m_mwInsteadOfMz				= instrumentValues.MwInsteadOfMzDefault;
			m_ddCompareId				= -1;
			m_neutralLoss				= 0;
			m_spectrumDataType			= SpectrumDataType.Profile;
			m_targetSorting				= 0;
			m_msxIsochronousInjections	= 0;
			m_isolationOffset			= 0.0M;
			m_autoMsxDetectMassRange	= 0.0M;
			m_multipleChargeStates		= MultipleChargeStatesType.All;
			m_dynamicRt					= OnOffType.Off;
			// Charge detection starts as Simple only when the instrument has isolation, D20 and
			// letterbox all at once; if any one is missing it starts as None.
			bool hasNewLabile			= instrumentValues.InstrumentProperties.HasIsolation && instrumentValues.InstrumentProperties.HasD20 && instrumentValues.InstrumentProperties.HasLetterbox;
			m_chargeDetectionAlgorithm	= (hasNewLabile) ? ChargeDetectionAlgorithmType.Simple : ChargeDetectionAlgorithmType.None;
			m_desolvationVoltage		= 0.0M;


			// Zero relevance mutes every HasChanged call until Relevant is set from outside.
			m_relevant					= 0;
			// Each shadow is created before its handler is attached, so building the shadow cannot
			// trigger the handler.
			m_runtimeShadow				= m_toolbox.CreateRange(m_runtime); m_runtime.Changed += Runtime_Changed;
			m_massRangeShadow			= m_toolbox.CreateRange(m_massRange); m_massRange.Changed += MassRange_Changed;
			m_isolationRangeShadow		= m_toolbox.CreateRange(m_isolationRange); m_isolationRange.Changed += IsolationRange_Changed;
			m_lcHoldoffShadow			= m_toolbox.CreateRange(m_lcHoldoff); m_lcHoldoff.Changed += LcHoldoff_Changed;
		}
		#endregion

		#region Methods

		/// <summary>
		/// Range handler: reads the previous bounds from the shadow, syncs the shadow to the live
		/// range, then compares the previous bounds with the synced shadow. For example, a mass
		/// range moved from 100–1500 to 200–1500 is reported as "100-1500" to "200-1500". The three
		/// handlers below follow the same order.
		/// </summary>
		private void Runtime_Changed(object sender, EventArgs e)
		{
			decimal oldStart = m_runtimeShadow.Start;
			decimal oldEnd = m_runtimeShadow.End;
			// The shadow must be updated after the old bounds are read, or the comparison would
			// see no difference.
			m_runtimeShadow.Set(m_runtime);
			HasChanged(PrometheusElements.Runtime, oldStart, oldEnd, m_runtimeShadow);
		}
		private void MassRange_Changed(object sender, EventArgs e)
		{
			decimal oldStart = m_massRangeShadow.Start;
			decimal oldEnd = m_massRangeShadow.End;
			m_massRangeShadow.Set(m_massRange);
			HasChanged(PrometheusElements.MassRange, oldStart, oldEnd, m_massRangeShadow);
		}
		private void IsolationRange_Changed(object sender, EventArgs e)
		{
			decimal oldStart = m_isolationRangeShadow.Start;
			decimal oldEnd = m_isolationRangeShadow.End;
			m_isolationRangeShadow.Set(m_isolationRange);
			HasChanged(PrometheusElements.IsolationRange, oldStart, oldEnd, m_isolationRangeShadow);
		}
		private void LcHoldoff_Changed(object sender, EventArgs e)
		{
			decimal oldStart = m_lcHoldoffShadow.Start;
			decimal oldEnd = m_lcHoldoffShadow.End;
			m_lcHoldoffShadow.Set(m_lcHoldoff);
			HasChanged(PrometheusElements.LcHoldoff, oldStart, oldEnd, m_lcHoldoffShadow);
		}

		#endregion

		#region Properties
		/// <summary>
		/// Plain setter: changing relevance raises no event itself.
		/// </summary>
		public PrometheusElements Relevant
		{
			set { m_relevant = value; }
			get { return m_relevant; }
		}
		/// <summary>
		/// Assigning MasterId raises no Changed event; DdMasterId and DdCompareId behave the same
		/// way.
		/// </summary>
		public int MasterId
		{
			set { m_masterId = value; }
			get { return m_masterId; }
		}
		/// <summary>
		/// Exposes the live range objects; callers change them in place, and the matching handler
		/// picks up the change.
		/// </summary>
		public ILink.Toolbox.IRange Runtime { get { return m_runtime; } }
		public ILink.Toolbox.IRange MassRange { get { return m_massRange; } }
		public ILink.Toolbox.IRange IsolationRange { get { return m_isolationRange; } }
		internal ILink.Toolbox.IRange LcHoldoff { get { return m_lcHoldoff; } }
		public int Resolution
		{
			// Reads the old value through the getter before assigning, then lets HasChanged decide
			// whether anything changed. Most setters below follow this pattern.
			set { int oldValue = Resolution; m_resolution = value; HasChanged(PrometheusElements.Resolution, oldValue, Resolution); }
			get { return m_resolution; }
		}
		public int AgcTarget
		{
			set { int oldValue = AgcTarget; m_agcTarget = value; HasChanged(PrometheusElements.AgcTarget, oldValue, AgcTarget); }
			get { return m_agcTarget; }
		}
		/// <summary>
		/// The getter returns a new CollisionEnergies built from the stored one, not the stored
		/// instance.
		/// </summary>
		public CollisionEnergies HcdEnergies
		{
			get { return new CollisionEnergies(m_hcdEnergies); }
			set
			{
				CollisionEnergies newEnergies;

				// A null value becomes an empty set built from the toolbox's instrument values and
				// then cleared, so the field never holds null after a set.
				if (value == null)
				{
					newEnergies = new CollisionEnergies(m_toolbox.InstrumentValues);
					newEnergies.Clear();
				}
				else
				{
					// The incoming object is copied into a new CollisionEnergies before it is
					// stored.
					newEnergies = new CollisionEnergies(value);
				}

				// Compared with Equals before anything is replaced. An equal set leaves the old
				// object in place and raises nothing.
				if (!newEnergies.Equals(m_hcdEnergies))
				{
					// Both sides are rendered with the invariant text converter and passed to the
					// string overload of HasChanged, which does no comparison of its own; the
					// comparison is the Equals check above.
					string oldEnergies = CollisionEnergyTextConverter.ToInvariantString(m_hcdEnergies, null);
					m_hcdEnergies = newEnergies;
					string newEnergiesString = CollisionEnergyTextConverter.ToInvariantString(m_hcdEnergies, null);
					HasChanged(PrometheusElements.HcdEnergy, oldEnergies, newEnergiesString);
				}
			}
		}
		public decimal? SourceEnergy
		{
			// Takes the nullable overload, so a change between null and a number is also reported.
			set { decimal? oldValue = SourceEnergy; m_sourceEnergy = value; HasChanged(PrometheusElements.SourceEnergy, oldValue, SourceEnergy); }
			get { return m_sourceEnergy; }
		}
		public InstrumentPolarity Polarity
		{
			// An enum value goes to the object overload, where boxed values are compared with
			// Equals.
			set { InstrumentPolarity oldValue = Polarity; m_polarity = value; HasChanged(PrometheusElements.Polarity, oldValue, Polarity); }
			get { return m_polarity; }
		}
		public decimal MaxInjectTime
		{
			set { decimal oldValue = MaxInjectTime; m_maxInjectTime = value; HasChanged(PrometheusElements.MaxInjectTime, oldValue, MaxInjectTime); }
			get { return m_maxInjectTime; }
		}
		public int Microscans
		{
			set { int oldValue = Microscans; m_microscans = value; HasChanged(PrometheusElements.Microscans, oldValue, Microscans); }
			get { return m_microscans; }
		}

		public int Loop_Count
		{
			set { int oldValue = Loop_Count; m_loop_Count = value; HasChanged(PrometheusElements.Loop_Count, oldValue, Loop_Count); }
			get { return m_loop_Count; }
		}

		public int MsxCount
		{
			set { int oldValue = this.MsxCount; m_msxCount = value; HasChanged(PrometheusElements.MsxCount, oldValue, MsxCount); }
			get { return m_msxCount; }
		}
		public decimal UnderfillRatio
		{
			set { decimal oldValue = UnderfillRatio; m_underfillRatio = value; HasChanged(PrometheusElements.UnderfillRatio, oldValue, UnderfillRatio); }
			get { return m_underfillRatio; }
		}
		public int DefaultChargeState
		{
			set { int oldValue = DefaultChargeState; m_defaultChargeState = value; HasChanged(PrometheusElements.DefaultChargeState, oldValue, DefaultChargeState); }
			get { return m_defaultChargeState; }
		}
		public decimal IntensityThresholdMinimum
		{
			set { decimal oldValue = IntensityThresholdMinimum; m_intensityThresholdMinimum = value; HasChanged(PrometheusElements.IntensityThresholdMinimum, oldValue, IntensityThresholdMinimum); }
			get { return m_intensityThresholdMinimum; }
		}
		public decimal IntensityThresholdMaximum
		{
			set { decimal oldValue = IntensityThresholdMaximum; m_intensityThresholdMaximum = value; HasChanged(PrometheusElements.IntensityThresholdMaximum, oldValue, IntensityThresholdMaximum); }
			get { return m_intensityThresholdMaximum; }
		}
		public int IsotopicPattern
		{
			set { int oldValue = IsotopicPattern; m_isotopicPattern = value; HasChanged(PrometheusElements.IsotopicPattern, oldValue, IsotopicPattern); }
			get { return m_isotopicPattern; }
		}
		public int Tags
		{
			set { int oldValue = Tags; m_tags = value; HasChanged(PrometheusElements.Tags, oldValue, Tags); }
			get { return m_tags; }
		}
		public int ProductIons
		{
			set { int oldValue = ProductIons; m_productIons = value; HasChanged(PrometheusElements.ProductIons, oldValue, ProductIons); }
			get { return m_productIons; }
		}
		public int Inclusion
		{
			set { int oldValue = Inclusion; m_inclusion = value; HasChanged(PrometheusElements.Inclusion, oldValue, Inclusion); }
			get { return m_inclusion; }
		}
		public int Exclusion
		{
			set { int oldValue = Exclusion; m_exclusion = value; HasChanged(PrometheusElements.Exclusion, oldValue, Exclusion); }
			get { return m_exclusion; }
		}
		public int ExcludeIsotopes
		{
			set { int oldValue = ExcludeIsotopes; m_excludeIsotopes = value; HasChanged(PrometheusElements.ExcludeIsotopes, oldValue, ExcludeIsotopes); }
			get { return m_excludeIsotopes; }
		}
		public decimal DynamicExclusion
		{
			set { decimal oldValue = DynamicExclusion; m_dynamicExclusion = value; HasChanged(PrometheusElements.DynamicExclusion, oldValue, DynamicExclusion); }
			get { return m_dynamicExclusion; }
		}
		public int ChargeExclusionMask
		{
			set { int oldValue = ChargeExclusionMask; m_chargeExclusionMask = value; HasChanged(PrometheusElements.ChargeExclusionMask, oldValue, ChargeExclusionMask); }
			get { return m_chargeExclusionMask; }
		}
		public decimal DdFirstMass
		{
			set { decimal oldValue = DdFirstMass; m_ddFirstMass = value; HasChanged(PrometheusElements.DdFirstMass, oldValue, DdFirstMass); }
			get { return m_ddFirstMass; }
		}
		public int PickOtherIfIdle
		{
			set { int oldValue = PickOtherIfIdle; m_pickOtherIfIdle = value; HasChanged(PrometheusElements.PickOtherIfIdle, oldValue, PickOtherIfIdle); }
			get { return m_pickOtherIfIdle; }
		}
		public PeptideMatchType RequirePeptideIsodistance
		{
			set { PeptideMatchType oldValue = RequirePeptideIsodistance; m_requirePeptideIsodistance = value; HasChanged(PrometheusElements.RequirePeptideIsodistance, oldValue, RequirePeptideIsodistance); }
			get { return m_requirePeptideIsodistance; }
		}
		public int DdMasterId
		{
			set { m_ddMasterId = value; }
			get { return m_ddMasterId; }
		}
		public int MwInsteadOfMz
		{
			set { int oldValue = MwInsteadOfMz; m_mwInsteadOfMz = value; HasChanged(PrometheusElements.MwInsteadOfMz, oldValue, MwInsteadOfMz); }
			get { return m_mwInsteadOfMz; }
		}
		public int DdCompareId
		{
			set { m_ddCompareId = value; }
			get { return m_ddCompareId; }
		}
		public int NeutralLoss
		{
			set { int oldValue = NeutralLoss; m_neutralLoss = value; HasChanged(PrometheusElements.NeutralLoss, oldValue, NeutralLoss); }
			get { return m_neutralLoss; }
		}
		public SpectrumDataType SpectrumDataType
		{
			set { SpectrumDataType oldValue = this.SpectrumDataType; m_spectrumDataType = value; HasChanged(PrometheusElements.SpectrumDataType, oldValue, this.SpectrumDataType); }
			get { return m_spectrumDataType; }
		}
		public int TargetSorting
		{
			set { int oldValue = TargetSorting; m_targetSorting = value; HasChanged(PrometheusElements.TargetSorting, oldValue, TargetSorting); }
			get { return m_targetSorting; }
		}
		public int MsxIsochronousInjections
		{
			set { int oldValue = MsxIsochronousInjections; m_msxIsochronousInjections = value; HasChanged(PrometheusElements.MsxIsochronousInjections, oldValue, MsxIsochronousInjections); }
			get { return m_msxIsochronousInjections; }
		}
		public int MsxCountSuggestion
		{
			set { int oldValue = MsxCountSuggestion; m_msxCountSuggestion = value; HasChanged(PrometheusElements.MsxCountSuggestion, oldValue, MsxCountSuggestion); }
			get { return m_msxCountSuggestion; }
		}
		public decimal IsolationOffset
		{
			set { decimal oldValue = IsolationOffset; m_isolationOffset = value; HasChanged(PrometheusElements.IsolationOffset, oldValue, IsolationOffset); }
			get { return m_isolationOffset; }
		}
		public decimal AutoMsxDetectMassRange
		{
			set { decimal oldValue = AutoMsxDetectMassRange; m_autoMsxDetectMassRange = value; HasChanged(PrometheusElements.AutoMsxDetectMassRange, oldValue, AutoMsxDetectMassRange); }
			get { return m_autoMsxDetectMassRange; }
		}
		public MultipleChargeStatesType MultipleChargeStates
		{
			set { MultipleChargeStatesType oldValue = MultipleChargeStates; m_multipleChargeStates = value; HasChanged(PrometheusElements.MultipleChargeStates, oldValue, MultipleChargeStates); }
			get { return m_multipleChargeStates; }
		}
		public OnOffType DynamicRt
		{
			set { OnOffType oldValue = DynamicRt; m_dynamicRt = value; HasChanged(PrometheusElements.DynamicRt, oldValue, DynamicRt); }
			get { return m_dynamicRt; }
		}
		public ChargeDetectionAlgorithmType ChargeDetectionAlgorithm
		{
			set { ChargeDetectionAlgorithmType oldValue = ChargeDetectionAlgorithm; m_chargeDetectionAlgorithm = value; HasChanged(PrometheusElements.ChargeDetectionAlgorithm, oldValue, ChargeDetectionAlgorithm); }
			get { return m_chargeDetectionAlgorithm; }
		}
		public decimal DesolvationVoltage
		{
			set { decimal oldValue = DesolvationVoltage; m_desolvationVoltage = value; HasChanged(PrometheusElements.DesolvationVoltage, oldValue, DesolvationVoltage); }
			get { return m_desolvationVoltage; }
		}
		#endregion

		#region Link.Data.ICopyTo<PrometheusActionData> Members

		/// <summary>
		/// Copies every setting into o through o's public setters and range Set calls, so o's own
		/// HasChanged logic and range handlers run for each value that differs. Everything happens
		/// inside o's delayed-update scope, which is disposed when the block ends.
		/// </summary>
		public void CopyTo(PrometheusActionData o)
		{
			using (o.GetDelayedUpdate()) {
				// Set on the live range is what fires o's range handlers; replacing the range
				// objects would bypass them.
				o.Runtime.Set(Runtime);
				o.MassRange.Set(MassRange);
				o.IsolationRange.Set(IsolationRange);
				o.LcHoldoff.Set(LcHoldoff);
				o.Resolution				= Resolution;
				o.AgcTarget					= AgcTarget;
				// The getter already hands over a copy, and the setter copies again, so the two
				// instances never share an energies object.
				o.HcdEnergies				= HcdEnergies;
				o.SourceEnergy				= SourceEnergy;
				o.Polarity					= Polarity;
				// MasterId and the two dd ids copy silently, because their setters raise nothing.
				o.MasterId					= MasterId;
				o.MaxInjectTime				= MaxInjectTime;
				o.Microscans				= Microscans;
				o.Loop_Count				= this.Loop_Count;
				o.MsxCount					= MsxCount;
				o.UnderfillRatio			= UnderfillRatio;
				o.DefaultChargeState		= DefaultChargeState;
				o.IntensityThresholdMinimum	= IntensityThresholdMinimum;
				o.IntensityThresholdMaximum	= IntensityThresholdMaximum;
				o.IsotopicPattern			= IsotopicPattern;
				o.Tags						= Tags;
				o.ProductIons				= ProductIons;
				o.Inclusion					= Inclusion;
				o.Exclusion					= Exclusion;
				o.ExcludeIsotopes			= ExcludeIsotopes;
				o.DynamicExclusion			= DynamicExclusion;
				o.ChargeExclusionMask		= ChargeExclusionMask;
				o.DdFirstMass				= DdFirstMass;
				o.PickOtherIfIdle			= PickOtherIfIdle;
				o.RequirePeptideIsodistance	= RequirePeptideIsodistance;
				o.DdMasterId				= DdMasterId;
				o.MwInsteadOfMz				= MwInsteadOfMz;
				o.DdCompareId				= DdCompareId;
				o.NeutralLoss				= NeutralLoss;
				o.SpectrumDataType			= SpectrumDataType;
				o.TargetSorting				= TargetSorting;
				o.MsxIsochronousInjections	= MsxIsochronousInjections;
				o.MsxCountSuggestion		= MsxCountSuggestion;
				o.IsolationOffset			= IsolationOffset;
				o.AutoMsxDetectMassRange	= AutoMsxDetectMassRange;
				o.MultipleChargeStates		= MultipleChargeStates;
				o.DynamicRt					= DynamicRt;
				o.ChargeDetectionAlgorithm	= ChargeDetectionAlgorithm;
				o.DesolvationVoltage		= DesolvationVoltage;
			}
		}

		#endregion

		#region ILink.IDelayedUpdate Members

		/// <summary>
		/// Returns the scope provided by the toolbox adapter; dispose it to end the scope, as the
		/// using block in CopyTo does.
		/// </summary>
		public IDisposable GetDelayedUpdate() { return ((ILink.IDelayedUpdate)m_events).GetDelayedUpdate(); }

		#endregion

		#region IChanged Members

		public event EventHandler Changed;

		/// <summary>
		/// Final step for every overload: raises Changed only if element shares a bit with Relevant
		/// and a handler is attached. The before and now strings do not affect the decision. For
		/// example, with Relevant set to Resolution | AgcTarget, a Polarity edit returns here
		/// silently.
		/// </summary>
		private void HasChanged(PrometheusElements element, string before, string now)
		{
			if ((element & Relevant) == 0 || Changed == null)
				return;
			Changed(this, EventArgs.Empty);
		}
		private void HasChanged(PrometheusElements element, bool before, bool now)
		{
			if (before == now)
				return;
			HasChanged(element, before.ToString(NumberFormatInfo.InvariantInfo), now.ToString(NumberFormatInfo.InvariantInfo));
		}
		/// <summary>
		/// Integers are compared before formatting, so assigning the current value raises nothing.
		/// </summary>
		private void HasChanged(PrometheusElements element, int before, int now)
		{
			if (before == now)
				return;
			HasChanged(element, before.ToString(NumberFormatInfo.InvariantInfo), now.ToString(NumberFormatInfo.InvariantInfo));
		}
		/// <summary>
		/// Decimal == compares numeric value, so changing 1.0 to 1.00 counts as no change even
		/// though the two strings would differ.
		/// </summary>
		private void HasChanged(PrometheusElements element, decimal before, decimal now)
		{
			if (before == now)
				return;
			HasChanged(element, before.ToString(NumberFormatInfo.InvariantInfo), now.ToString(NumberFormatInfo.InvariantInfo));
		}
		/// <summary>
		/// Both null, or both holding equal values, means no change. Otherwise a missing side is
		/// rendered as "(null)".
		/// </summary>
		private void HasChanged(PrometheusElements element, decimal? before, decimal? now)
		{
			if (before == now
			 || (before != null && now != null && before.Value == now.Value))
				return;
			string b = (before != null ? before.Value.ToString(NumberFormatInfo.InvariantInfo) : "(null)");
			string n = (now != null ? now.Value.ToString(NumberFormatInfo.InvariantInfo) : "(null)");
			HasChanged(element, b, n);
		}
		/// <summary>
		/// Range overload: the previous bounds come from the handler, and the new ones from the
		/// freshly synced shadow. Both are formatted as invariant "start-end" text.
		/// </summary>
		private void HasChanged(PrometheusElements element, decimal lowerBefore, decimal higherBefore, ILink.Toolbox.IRange now)
		{
			// A Changed event from the range that leaves both bounds as they were is swallowed
			// here.
			if (lowerBefore == now.Start && higherBefore == now.End)
				return;
			string before = string.Format(NumberFormatInfo.InvariantInfo, "{0}-{1}", lowerBefore, higherBefore);
			string n = string.Format(NumberFormatInfo.InvariantInfo, "{0}-{1}", now.Start, now.End);
			HasChanged(element, before, n);
		}
		/// <summary>
		/// Catch-all for enums and other reference or boxed values: both null means equal,
		/// otherwise Equals on the old value decides. ToString supplies the text, with "(null)" for
		/// a missing side.
		/// </summary>
		private void HasChanged(PrometheusElements element, object before, object now)
		{
			if ((before == null && now == null)
				|| (before != null && before.Equals(now)))
				return;
			string b = (before != null ? before.ToString() : "(null)");
			string n = (now != null ? now.ToString() : "(null)");
			HasChanged(element, b, n);
		}
		#endregion
	} // end class

	/// <summary>
	/// Base for views of an action. Every feature flag is read from the Node that a subclass must
	/// provide.
	/// </summary>
	public abstract class PrometheusActionView : IPrometheusActionView, IParentNode
	{
		#region Fields
		#endregion
		#region Constructors
		protected PrometheusActionView() {}
		#endregion

		#region Methods
		/// <summary>
		/// Each subclass supplies its own report through the given reporter.
		/// </summary>
		public abstract void Inform(Reporter.Reporter reporter);
		/// <summary>
		/// Forwards the feature query to Node unchanged, so Node must not be null when this is
		/// called.
		/// </summary>
		public bool Has(string feature)
		{
			return Node.Has(feature);
		}
		#endregion

		#region Properties

		/// <summary>
		/// Browsable(false) keeps these flags out of property-grid display while they stay
		/// available to code.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public bool HasD20 { get { return Node.HasD20; } }
		[System.ComponentModel.Browsable(false)]
		public bool HasIncreasedResolution { get { return Node.HasIncreasedResolution; } }
		[System.ComponentModel.Browsable(false)]
		public bool HasEnhancedResolution { get { return Node.HasEnhancedResolution; } }
		[System.ComponentModel.Browsable(false)]
		public bool HasLabileCompoundSupport { get { return Node.HasLabileCompoundSupport; } }
		[System.ComponentModel.Browsable(false)]
		public bool HasLetterbox { get { return Node.HasLetterbox; } }

		/// <summary>True.</summary>
		[System.ComponentModel.Browsable(false)]
		public bool True { get { return true; } }

		[System.ComponentModel.Browsable(false)]
		public abstract PrometheusAction Node { get; }
		/// <summary>
		/// Explicit IParentNode member that returns the same Node typed as object.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		object IParentNode.Node { get { return Node; } }
		#endregion
	} // end class
} // end namespace
