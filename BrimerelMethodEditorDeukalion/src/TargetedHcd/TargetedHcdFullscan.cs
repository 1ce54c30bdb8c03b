/*
 * Defines the parallel reaction monitoring experiment, named "PRM", as a canned experiment. The
 * constructor picks the Prometheus elements it exposes, creates its view, and subscribes to
 * changes of the mass and isolation ranges so the view rechecks itself, except during
 * deserialization. New() fills in defaults. DeserializeValues and FinishDeserialization restore
 * the isolation range and rebuild the view. The copy constructor moves the settings of a
 * derived-type instance into this type and disposes the source, while the other overrides supply
 * names, tooltips, required features, storage notices and linking rules.
 */
using System;
using System.Text;
using System.Collections.Generic;

using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

using Brimerel.Prometheus.Data;

using Brimerel.MethodEditor.Generic;

namespace Brimerel.MethodEditor.Deukalion.TargetedHcd
{
	internal class TargetedHcdFullscan : CannedExperiment
	{
		#region Constants

		internal const string ExperimentName = "PRM";
		internal const string Templates = "General";

		/// <summary>
		/// New() uses this as the single initial HCD collision energy.
		/// </summary>
		internal const decimal DefaultNce = 35m;

		#endregion

		#region Construction and disposal

		internal TargetedHcdFullscan(IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues, Prometheus.Resources.MethodQuanPrm) {
			// Relevant lists every element this experiment exposes, and Check later derives its
			// own set from it.
			Relevant = PrometheusElements.DefaultChargeState | PrometheusElements.Runtime | PrometheusElements.Polarity | PrometheusElements.SourceEnergy
				| PrometheusElements.MassRange | PrometheusElements.Inclusion | PrometheusElements.DynamicRt | PrometheusElements.HcdEnergy
				| PrometheusElements.SteppedCollisionEnergy | PrometheusElements.Microscans | PrometheusElements.Loop_Count | PrometheusElements.MsxCount
				| PrometheusElements.MsxIsochronousInjections | PrometheusElements.Resolution | PrometheusElements.AgcTarget | PrometheusElements.MaxInjectTime
				| PrometheusElements.IsolationRange | PrometheusElements.IsolationOffset | PrometheusElements.DdFirstMass | PrometheusElements.TargetSorting
				| PrometheusElements.SpectrumDataType | PrometheusElements.DdMasterId;
			// The view must exist before the handlers are attached, because Range_Changed calls
			// m_view.Recheck.
			m_view = new TargetedHcdFullscanView(this);
			MassRange.Changed += new EventHandler(this.Range_Changed);
			IsolationRange.Changed += new EventHandler(this.Range_Changed);
		}

		internal TargetedHcdFullscan(TargetedHcdFullscan source)
			: this(source.Toolbox, source.InstrumentValues) {
			// Only an instance of a derived type is accepted, and a source of exactly this runtime
			// type throws ArgumentException.
			if (source.GetType() == GetType())	// Do not copy abstract stuff!
				throw new ArgumentException("Parameter must be of a derived class type.", "source");
			// The order is fixed: copy the settings, keep the source's Guid, then dispose the
			// source, which unhooks its range handlers, so the caller must not use it afterwards.
			source.CopyTo(this);
			Guid = source.Guid;
			source.Dispose();
		}

		protected override void Dispose(bool disposeEvenManagedStuff) {
			if (disposeEvenManagedStuff) {
				// The catch-all swallows any exception from unsubscribing so that base.Dispose
				// still runs. Removing a fresh EventHandler works because delegates compare equal
				// by target and method.
				try {
					MassRange.Changed -= new EventHandler(this.Range_Changed);
					IsolationRange.Changed -= new EventHandler(this.Range_Changed);
				} catch { }
			}
			base.Dispose(disposeEvenManagedStuff);
		}

		#endregion

		private void Range_Changed(object sender, EventArgs e) {
			// Range events fired while values are being restored are ignored, and
			// FinishDeserialization rechecks the view once at the end.
			if (InDeserialization)
				return;
			m_view.Recheck();
		}

		#region Custom features

		/// <summary>
		/// Returns true for exactly the three listed instrument types and false for all others.
		/// </summary>
		internal bool IsDynamicRtInstrument {
			get {
				switch (InstrumentValues.InstrumentProperties.InstrumentType) {
				case InstrumentType.AquariusOrbi:
				case InstrumentType.AquariusQTrap:
				case InstrumentType.SantaCruz:
					return true;
				}
				return false;
			}
		}

		#endregion

		/// <summary>
		/// Compiles a list of features that are required by this experiment.
		/// </summary>
		public override void CollectedFeatureRequirements(HashSet<string> requiredFeatures, HashSet<string> errorCausingFeatures) {
			base.CollectedFeatureRequirements(requiredFeatures, errorCausingFeatures);
			// The Count test avoids indexing an empty list. A first energy of 8 adds
			// "LabileCompounds", while a first energy of 10 does not.
			if (HcdEnergies.Count > 0 && HcdEnergies[0] < 10)
				requiredFeatures.Add("LabileCompounds");
			// "RTC" is required only when the instrument supports dynamic RT and the setting is
			// On.
			if (IsDynamicRtInstrument && DynamicRt == OnOffType.On)
				requiredFeatures.Add("RTC");
		}

		#region Implementation

		protected override PrometheusAction CreateNewInstance() {
			return new TargetedHcdFullscan(Toolbox, InstrumentValues);
		}

		public override IPrometheusActionView CoreView {
			get { return m_view; }
		}

		protected override String XmlName {
			get { return "TargetedHcdFullscan.6"; }
		}

		protected override bool InheritParentsMasterId {
			get { return false; }
		}

		private TargetedHcdFullscanView m_view;

		#endregion

		#region Observables

		public override PrometheusElements Check {
			// Returns the same elements as Relevant but without DefaultChargeState.
			get { return Relevant & ~PrometheusElements.DefaultChargeState; }
		}

		#endregion

		#region Actions

		public override void GetStorageState(Cfr21Entry.Type desired, IList<Cfr21Entry> items, Cfr21Entry.Type reset) {
			// When the method's inclusion table is found and has no rows, a Notice is added,
			// addressed by the full name plus ".General." plus the view's Inclusion entry. The
			// base entries follow.
			if ((desired & Cfr21Entry.Type.CanManipulateAndShow) != 0) // Warn if inclusion list is empty
			{
				ITableInclusion inclusionList = Toolbox.FindUp<IMethod>(this).FindLeaf<ITableInclusion>();
				if (inclusionList != null && inclusionList.DataRows < 1)
					items.Add(new Cfr21Entry(Cfr21Entry.Type.Notice, "Inclusion list is empty", Get(DescriptionType.FullName) + ".General." + SummaryHelperInvariant.GetName(typeof(TargetedHcdFullscanView), "Inclusion")));
			}
			base.GetStorageState(desired, items, reset);
		}

		/// <summary>
		/// The node can collapse but never expands, and it accepts no child nodes or compound
		/// actions.
		/// </summary>
		public override bool CanCollapse() {
			return true;
		}

		public override bool CanExpand() {
			return false;
		}

		public override bool AcceptsInCompound(IAction orphan) {
			return false;
		}

		public override bool CanLinkTo(IAction parentCandidate) {
			return base.CanLinkTo(parentCandidate);
		}

		public override bool Accepts(INode orphan) {
			return false;
		}

		#endregion

		#region Interface IPersistentSimple

		public override void New() {
			// Inside the delayed update, the defaults are set after base.New(), and ResetModified
			// comes last so the defaults do not count as user edits.
			using (GetDelayedUpdate()) {
				base.New();
				// set to defaults
				HcdEnergies = new CollisionEnergies(InstrumentValues, new[] { DefaultNce });
				Inclusion = 1;
				UnderfillRatio = 0.0m;
				DynamicExclusion = 0.0m;
				Loop_Count = 1;
				MassRange.Set(150m, 2000m);
				// The default resolution is 30000 when HasD20 is true and 17500 otherwise.
				if (HasD20)
					Resolution = 30000;
				else
					Resolution = 17500;
				AgcTarget = 200000;
				MaxInjectTime = 100m;
				DdMasterId = 0;
				// The isolation start is the instrument's dummy width and the end is its default
				// width.
				IsolationRange.Start = InstrumentValues.IsolationWidthDummy;
				IsolationRange.End = InstrumentValues.IsolationWidthDefault;
				TargetSorting = 0;
				MsxIsochronousInjections = 1;
				ResetModified();
			}
		}

		#endregion

		#region Interface INamed

		public override String PublicName {
			get { return ExperimentName; }
		}

		public override String Get(DescriptionType description) {
			switch (description) {
			case DescriptionType.Tooltip:	// Toolbox's description
			case DescriptionType.Overview: {
					StringBuilder tooltip = new StringBuilder();
					tooltip.Append("Parallel Reaction Monitoring");
					String multiplexed = "";
					// Only the Overview text gets the multiplex count. For example, with MsxCount
					// 3 it reads "Parallel Reaction Monitoring multiplexed 3 times requires an
					// inclusion list", while Tooltip omits the count.
					if (description == DescriptionType.Overview) {
						if (MsxCount > 1)
							multiplexed = string.Format(" multiplexed {0} times", MsxCount);
					}
					tooltip.Append(multiplexed);
					tooltip.Append(" requires an inclusion list");
					return tooltip.ToString();
				}

			case DescriptionType.FullName:
				// With MsxCount 3 this gives "PRM multiplexed 3 times". With MsxCount 1 or less,
				// the call falls through to base.Get.
				if (MsxCount > 1)
					return string.Format("{0} multiplexed {1} times", ExperimentName, MsxCount);
				break;
			}
			return base.Get(description);
		}

		#endregion

		#region Overrides

		/// <summary>
		/// In addition to updating the properties, resets Isolation_low to match the instrument's dummy value.
		/// </summary>
		protected override void DeserializeValues(ISerializationDictionary values) {
			base.DeserializeValues(values);

			// The stored low value is ignored and the start is always reset to the dummy width.
			// The end is read from "Isolation_high" in m/z units, and its attributes are
			// discarded.
			IsolationRange.Start = InstrumentValues.IsolationWidthDummy;
			ISerializationAttributes _;
			IsolationRange.End = values.RetrieveDecimal("Isolation_high", out _, UnitsMz);
		}

		public override bool FinishDeserialization() {
			base.FinishDeserialization();	// might very well have failed, but hopefully didn't

			m_view.Recheck();	// rebuild GUI in case by column is missing or no longer needed

			return true;	// always - there's no quality assessment
		}

		#endregion
	}

}
