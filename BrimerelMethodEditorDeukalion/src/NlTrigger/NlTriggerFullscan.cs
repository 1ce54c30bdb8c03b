/*
 * Defines a canned experiment: a full MS scan with at most one compound child (an NlTriggerAif
 * scan) and at most one regular child (an NlTriggerMsMs scan). The constructor picks the relevant
 * elements, creates the view and subscribes to MassRange.Changed so the isolation range follows
 * the mass range. Dispose removes that subscription and frees the cached icons. New fills in
 * defaults, and GetStorageState adds a notice for protein or high mass tunefile modes and a
 * warning for an empty neutral loss table.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.Prometheus;


namespace Brimerel.MethodEditor.Deukalion.NlTrigger
{
	/// <summary>Full MS scan followed by an AIF scan and neutral loss triggered dd-MS2 scans.
	/// </summary>
	internal class NlTriggerFullscan : CannedExperiment
	{
		#region Constructors

		internal NlTriggerFullscan(Link.Toolbox.IToolbox toolbox,
			Generic.InstrumentValues instrumentValues) : base(toolbox, instrumentValues, null) {
			// These are the elements this experiment edits; Check reports the same set minus
			// MasterId.
			Relevant = PrometheusElements.MasterId | PrometheusElements.Runtime | PrometheusElements.MassRange | PrometheusElements.IsolationRange |
				PrometheusElements.Resolution | PrometheusElements.AgcTarget | PrometheusElements.HcdEnergy | PrometheusElements.SourceEnergy |
				PrometheusElements.Polarity | PrometheusElements.MaxInjectTime | PrometheusElements.Microscans | PrometheusElements.SpectrumDataType;
			m_view = new NlTriggerFullscanView(this);
			// Keeps IsolationRange equal to MassRange after every change; Dispose removes this
			// handler.
			MassRange.Changed += MassRange_Changed;
		}

		/// <summary>
		/// The source's runtime type must differ from the new object's type, otherwise
		/// ArgumentException is thrown. The new object copies the source, takes over its Guid and
		/// then disposes it, so the caller must not use the source afterwards.
		/// </summary>
		internal NlTriggerFullscan(NlTriggerFullscan source)
			: this(source.Toolbox, source.InstrumentValues) {
			if (source.GetType() == GetType()) {
				throw new ArgumentException("Parameter must be of a derived class type.", "source");
			}
			source.CopyTo(this);
			Guid = source.Guid;
			source.Dispose();
		}

		/// <summary>
		/// Each step has its own try, so a failure in one does not skip the rest. The fields are
		/// nulled before disposing, so a second call finds nothing left to dispose.
		/// </summary>
		protected override void Dispose(bool disposeEvenManagedStuff) {
			if (disposeEvenManagedStuff) {
				try {
					MassRange.Changed -= MassRange_Changed;
				} catch { }

				Image image;

				try {
					image = m_standardImage;
					m_standardImage = null;
					if (image != null) {
						image.Dispose();
					}
				} catch { }

				try {
					image = m_multipleInstancesImage;
					m_multipleInstancesImage = null;
					if (image != null) {
						image.Dispose();
					}
				} catch { }
			}
			base.Dispose(disposeEvenManagedStuff);
		}

		private void MassRange_Changed(object sender, EventArgs e) {
			IsolationRange.Set(MassRange);
		}

		#endregion Constructors

		#region Member Variables

		private NlTriggerFullscanView m_view;

		#endregion Member Variables

		#region Properties


		/// <summary>
		/// The cast throws InvalidCastException if the first child is of another type;
		/// AcceptsInCompound and Accepts admit only one child of the matching type.
		/// </summary>
		internal NlTriggerAif Aif						{ get { return (CompoundChildren.Count == 0) ? null : (NlTriggerAif)CompoundChildren[0]; } }
		internal NlTriggerMsMs MsMs						{ get { return (Children.Count == 0) ? null : (NlTriggerMsMs)Children[0]; } }

		public override bool IsUsingLetterbox {
			get {
				// The letterbox is needed when the MS/MS child limits charge states to anything
				// other than All.
				if (MsMs != null && MsMs.MultipleChargeStates != Generic.MultipleChargeStatesType.All) {
					return true;
				}
				return base.IsUsingLetterbox;
			}
		}

		public override System.Drawing.Image Image {
			get {
				NlTriggerMsMs msMs = MsMs;
				if (msMs != null) {
					// The plural icon is used when MsxCount × Loop_Count exceeds 1 (e.g. 2 × 1 =
					// 2); 1 × 1 keeps the standard icon. Each icon is loaded once and cached until
					// Dispose.
					if (msMs.MsxCount * msMs.Loop_Count > 1) {
						if (m_multipleInstancesImage == null) {
							m_multipleInstancesImage = Brimerel.Prometheus.Resources.MethodNlTriggers;
						}
						return m_multipleInstancesImage;
					}
				}
				if (m_standardImage == null) {
					m_standardImage = Brimerel.Prometheus.Resources.MethodNlTrigger;
				}
				return m_standardImage;
			}
		}

		/// <summary>
		/// NlTriggerFullscan1 overrides this with ".1".
		/// </summary>
		protected override string XmlName { get { return "NlTriggerFullscan.4"; } }

		private System.Drawing.Image m_standardImage;
		private System.Drawing.Image m_multipleInstancesImage;

		#endregion Properties

		#region Actions

		public override IPrometheusActionView CoreView { get { return m_view; } }

		protected override bool InheritParentsMasterId { get { return false; } }

		public override PrometheusElements Check {
			get { return Relevant & ~PrometheusElements.MasterId; }
		}

		protected override PrometheusAction CreateNewInstance() {
			return new NlTriggerFullscan(Toolbox, InstrumentValues);
		}

		public override void GetStorageState(Cfr21Entry.Type desired, IList<Cfr21Entry> items,
			Cfr21Entry.Type reset) {
			// Switch tf covers the span from its SwitchingTime to the next switch's time; the last
			// switch is open-ended. Overlap is strict, so a runtime that only touches a boundary
			// does not count. The loop stops at the first overlapping switch with either mode, and
			// protein mode is tested first, so at most one notice is added.
			if ((desired & Cfr21Entry.Type.Notify) != 0) {
				bool isProtein = false;
				bool isHighMass = false;
				if (InstrumentValues.HasProteinMode || InstrumentValues.HasHighMassRange) {
					var tunefileParameters = NodeTools.FindLeaf<ITimedSwitchTunefiles>(Toolbox.FindUp<IMethod>(this));
					if (tunefileParameters != null) {
						for (int tf = 0; tf < tunefileParameters.Switches.Count; tf++) {
							decimal tunefileEndTime = tf + 1 >= tunefileParameters.Switches.Count ? decimal.MaxValue : tunefileParameters.Switches[tf + 1].SwitchingTime;
							decimal tunefileStartTime = tunefileParameters.Switches[tf].SwitchingTime;
							if (Runtime.Start < tunefileEndTime && Runtime.End > tunefileStartTime) {
								if (InstrumentValues.GetProteinMode(tunefileParameters.Switches[tf]) == true) {
									isProtein = true;
									break;
								} else if (InstrumentValues.GetHighMassRangeMode(tunefileParameters.Switches[tf]) == true) {
									isHighMass = true;
									break;
								}
							}
						}
						if (isProtein) {
							string location = Get(DescriptionType.Name);
							items.Add(new Cfr21Entry(Cfr21Entry.Type.Notify, "Protein Mode active in the tunefile related to this experiment.", location));
						}
						if (isHighMass) {
							string location = Get(DescriptionType.Name);
							items.Add(new Cfr21Entry(Cfr21Entry.Type.Notify, "High Mass Range active in the tunefile related to this experiment.", location));
						}
					}
				}
			}


			if ((desired & Cfr21Entry.Type.Attention) != 0) {
				ITableNeutralLoss nlSetting = NodeTools.FindLeaf<ITableNeutralLoss>(Toolbox.FindUp<IMethod>(this));
				// A missing table adds nothing; only a table that exists with zero rows is
				// flagged.
				if (nlSetting != null && nlSetting.DataRows < 1) {
					string location = Get(DescriptionType.Name) + ".General." + SummaryHelperInvariant.GetName(typeof(NlTriggerMsMsView), "NeutralLoss");
					items.Add(new Cfr21Entry(Cfr21Entry.Type.Attention, "Neutral loss list is empty", location));
				}
			}
			// The base class adds its own entries after these.
			base.GetStorageState(desired, items, reset);
		}

		public override bool CanCollapse() {
			return true;
		}

		public override bool CanExpand() {
			return false;
		}

		/// <summary>
		/// Null is rejected, and only one compound child is allowed, which must be an NlTriggerAif.
		/// </summary>
		public override bool AcceptsInCompound(Link.IAction orphan) {
			if (orphan == null) {
				return false;
			}
			if (CompoundChildren.Count > 0) {
				return false;
			}
			if (orphan is NlTriggerAif) {
				return true;
			}
			return false;
		}

		public override bool CanLinkTo(Link.IAction parentCandidate) {
			return base.CanLinkTo(parentCandidate);
		}

		/// <summary>
		/// Same rule for regular children: one NlTriggerMsMs at most.
		/// </summary>
		public override bool Accepts(Link.INode orphan) {
			if (orphan == null) {
				return false;
			}
			if (Children.Count > 0) {
				return false;
			}
			if (orphan is NlTriggerMsMs) {
				return true;
			}
			return false;
		}

		public override void New() {
			// The delayed update groups the default settings together. ResetModified runs last, so
			// the defaults do not leave the experiment marked as modified.
			using (GetDelayedUpdate()) {
				base.New();
				// Sets one HCD collision energy of 0, then a mass range of 120–1200 that the
				// isolation range copies.
				HcdEnergies = new CollisionEnergies(InstrumentValues, new decimal[] { 0 });
				AgcTarget = 3000000;
				MassRange.Set(120, 1200);
				IsolationRange.Set(MassRange);
				ResetModified();
			}
		}

		#endregion Actions


		/// <summary>The public name.</summary>
		internal const string ExperimentName = "Full MS / AIF / NL dd-MS²";
		internal const string Templates = "General";

		#region Strings

		public override string PublicName { get { return ExperimentName; } }

		/// <summary>
		/// Mouse-over and help share one fixed text; every other description comes from the base
		/// class.
		/// </summary>
		public override string Get(DescriptionType description) {
			if (description == DescriptionType.MouseOver ||
				description == DescriptionType.Help) {
				return "MS scan followed by an All Ion Fragmentation scan to detect neutral losses; if neutral loss is detected these are followed by data dependent MS/MS scans.";
			}
			return base.Get(description);
		}

		#endregion Strings
	}
}
