/*
 * Models the MS² child step of a TopN method. It declares the parameter sections it uses and fills
 * defaults in New. Whenever its TopN_Fullscan parent changes content, it copies that parent's
 * polarity and source energy. It links only under a TopN_Fullscan that is not a
 * TopN_FullscanComponent, and it accepts no children. Before serialization it stores the parent's
 * MasterId in DdMasterId. The isolation start is always taken from the instrument's dummy width,
 * while the end is the real, stored value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Deukalion.TopN
{
	internal class TopN_MsMs : DeukalionAction
	{
		#region Public Fields

		/// <summary>
		/// Used by New as the single initial HCD collision energy.
		/// </summary>
		[SuppressMessage("ReSharper", "UnusedMember.Global")]
		internal const decimal DefaultNce = 30m;

		#endregion

		#region Private Fields

		/// <summary>
		/// Built once in the constructor; Parent_ContentChanged checks it for null before asking it
		/// to recheck.
		/// </summary>
		private TopN_MsMsView m_view;

		#endregion

		#region Internal Constructors and Destructors

		internal TopN_MsMs(IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues)
		{
			// Sections this step uses; Check leaves IsolationRange out of validation, and
			// Serialize narrows the set only for the duration of the write.
			Relevant = PrometheusElements.Runtime |
				PrometheusElements.Polarity |
				PrometheusElements.SourceEnergy |
				PrometheusElements.DefaultChargeState |
				PrometheusElements.Inclusion |
				PrometheusElements.Exclusion |
				PrometheusElements.Tags |
				PrometheusElements.Microscans |
				PrometheusElements.Resolution |
				PrometheusElements.AgcTarget |
				PrometheusElements.MaxInjectTime |
				PrometheusElements.Loop_Count |
				PrometheusElements.MsxCount |
				PrometheusElements.IsolationRange |
				PrometheusElements.IsolationOffset |
				PrometheusElements.MassRange |
				PrometheusElements.DdFirstMass |
				PrometheusElements.HcdEnergy |
				PrometheusElements.SteppedCollisionEnergy |
				PrometheusElements.SpectrumDataType |
				PrometheusElements.UnderfillRatio |
				PrometheusElements.IntensityThresholdMinimum |
				PrometheusElements.IntensityThresholdMaximum |
				PrometheusElements.LcHoldoff |
				PrometheusElements.ChargeExclusionMask |
				PrometheusElements.MultipleChargeStates |
				PrometheusElements.RequirePeptideIsodistance |
				PrometheusElements.ExcludeIsotopes |
				PrometheusElements.DynamicExclusion |
				PrometheusElements.PickOtherIfIdle |
				PrometheusElements.DdMasterId;

			m_view = new TopN_MsMsView(this);

			// events --------
			IsolationRange.Changed += Range_Changed;

			// Runs the same recheck and parent sync as a parent change, so a newly built step
			// starts consistent.
			Parent_ContentChanged();
		}

		internal TopN_MsMs(TopN_MsMs source)
			: this(source.Toolbox, source.InstrumentValues)
		{
			// Only a source whose runtime type differs from the new object's is accepted, so this
			// converts one variant into another rather than cloning.
			if (source.GetType() == GetType())
			{
				throw new ArgumentException("Parameter must be of a derived class type.", "source");
			}

			source.CopyTo(this);
			// Keeping the source Guid preserves the step's identity across the conversion.
			Guid = source.Guid;

			// The source is disposed here, so callers must not use it afterwards.
			source.Dispose();
		}

		#endregion

		#region Protected Properties

		protected override String XmlName
		{
			get
			{
				// Versioned XML element name; subclasses such as TopN_MsMs1 return their own.
				return "TopN_MsMs.4";
			}
		}

		#endregion

		#region Public Properties

		public override IPrometheusActionView CoreView
		{
			get
			{
				return m_view;
			}
		}

		protected override bool InheritParentsMasterId
		{
			get
			{
				// The master id is not inherited; SerializationPrepare instead records the
				// parent's MasterId as DdMasterId.
				return false;
			}
		}

		public override PrometheusElements Check
		{
			get
			{
				return Relevant & ~(PrometheusElements.IsolationRange | PrometheusElements.None);
			}
		}

		#endregion

		#region Public Methods and Operators

		public override void CollectedFeatureRequirements(HashSet<String> requiredFeatures,
			HashSet<String> errorCausingFeatures)
		{
			base.CollectedFeatureRequirements(requiredFeatures, errorCausingFeatures);

			// Only the first energy is tested: a first entry of 8 adds LabileCompounds, while the
			// default 30 adds nothing.
			if (HcdEnergies.Count > 0 && HcdEnergies[0] < 10)
				requiredFeatures.Add("LabileCompounds");
		}

		protected override PrometheusAction CreateNewInstance()
		{
			return new TopN_MsMs(Toolbox, InstrumentValues);
		}

		public override Boolean CanCollapse()
		{
			return true;
		}

		public override Boolean CanExpand()
		{
			return false;
		}

		public override Boolean AcceptsInCompound(IAction orphan)
		{
			return false;
		}

		public override Boolean CanLinkTo(IAction parentCandidate)
		{
			if (parentCandidate == null)
			{
				return false;
			}

			if (parentCandidate is TopN_Fullscan && !(parentCandidate is TopN_FullscanComponent))
			{
				return true;
			}

			return false;
		}

		public override Boolean Accepts(INode orphan)
		{
			return false;
		}

		public override IAction Parent
		{
			get
			{
				return base.Parent;
			}

			set
			{
				// events --------
				if (Parent != null)
				{
					// The old parent is unsubscribed first so it stops pushing polarity into this
					// step.
					Parent.ContentChanged -= Parent_ContentChanged;
				}

				base.Parent = value;

				// events --------
				if (Parent != null)
				{
					Parent.ContentChanged += Parent_ContentChanged;
					// Syncs at once with the new parent rather than waiting for its next change
					// event.
					Parent_ContentChanged();
				}
			}
		}

		protected override void Dispose(Boolean disposeEvenManagedStuff)
		{
			if (disposeEvenManagedStuff)
			{
				// Failures while unsubscribing are swallowed so base disposal still runs.
				try
				{
					//events
					IsolationRange.Changed -= Range_Changed;
				}
				catch
				{
				}
			}

			base.Dispose(disposeEvenManagedStuff);
		}

		public override void Layout(IPosition upperLeft)
		{
			// All four bounds share this one range instead of a computed layout; the paint
			// overrides below draw nothing either.
			IRange range = Toolbox.CreateRange(-1, 0);

			CoreBounds.RangeX = range;
			CoreBounds.RangeY = range;
			Bounds.RangeX = range;
			Bounds.RangeY = range;
		}

		public override void New()
		{
			// Groups the default assignments under one delayed update; ResetModified at the end
			// keeps the defaults from counting as edits.
			using (GetDelayedUpdate())
			{
				base.New();

				HcdEnergies = new CollisionEnergies(InstrumentValues, new[]
				{
					DefaultNce
				});

				//Since Deukalion is the Tune master, keep TopN_MSMS resolution defaults as they are.
				if (HasD20)
				{
					// The default resolution depends on HasD20: 30000 with it, 17500 without.
					Resolution = 30000;
				}
				else
				{
					Resolution = 17500;
				}

				AgcTarget = 100000;
				MaxInjectTime = 50;

				Loop_Count = 5;

				MassRange.Set(200, 2000);

				// The start always holds the dummy width; only the end carries the real isolation
				// width.
				IsolationRange.Start = InstrumentValues.IsolationWidthDummy;
				IsolationRange.End = InstrumentValues.IsolationWidthDefault;

				ResetModified();
			}
		}

		public override String PublicName
		{
			get
			{
				return "Full MS / dd-MS² (TopN) MS² component";
			}
		}

		public override void SerializationPrepare(ICounter counter)
		{
			base.SerializationPrepare(counter);

			// give child scans a reference to the parent
			var parent = Parent as TopN_Fullscan;
			if (parent != null)
			{
				DdMasterId = parent.MasterId;
			}
		}

		public override XmlNode Serialize(XmlNode parent)
		{
			PrometheusElements oldRelevant = Relevant;

			if (HcdEnergies.Count > 0)
			{
				// Clears the None flag only while the base writes, when energies exist; the
				// original set is restored afterwards.
				Relevant &= ~PrometheusElements.None;
			}

			XmlNode result = base.Serialize(parent);

			Relevant = oldRelevant;

			return result;
		}

		protected override void DeserializeValues(ISerializationDictionary values)
		{
			base.DeserializeValues(values);

			// The start is reset to the dummy width rather than read back; the end comes from
			// "Isolation_high" in m/z.
			IsolationRange.Start = InstrumentValues.IsolationWidthDummy;

			ISerializationAttributes attributes;
			IsolationRange.End = values.RetrieveDecimal("Isolation_high", out attributes, UnitsMz);
		}

		public override Boolean FinishDeserialization()
		{
			base.FinishDeserialization();

			// Re-runs the parent sync and recheck that were skipped while InDeserialization held.
			Parent_ContentChanged();

			return true;
		}

		public override void PaintLink(Graphics g, IActivityNode parent, IActivityNode child, Region region, Decimal scale)
		{
		}

		public override void PaintItem(Graphics g, IActivityNode node, Region region, Decimal scale)
		{
		}

		public override void PaintIcon(Graphics g, IActivityNode node, IArea position, INodeVisualState state, Decimal scale)
		{
		}

		#endregion

		#region Private Methods

		private void Range_Changed(Object sender, EventArgs e)
		{
			// Isolation edits made during loading do not trigger a recheck.
			if (InDeserialization)
			{
				return;
			}

			m_view.Recheck();
		}

		private void Parent_ContentChanged()
		{
			if (InDeserialization)
			{
				return;
			}

			if (m_view != null)
			{
				m_view.Recheck();
			}

			// Only a TopN_Fullscan parent supplies Polarity and SourceEnergy; with any other
			// parent, or none, the current values stay.
			var parentFullscan = Parent as TopN_Fullscan;
			if (parentFullscan != null)
			{
				Polarity = parentFullscan.Polarity;
				SourceEnergy = parentFullscan.SourceEnergy;
			}
		}

		/// <summary>
		/// Event-signature adapter for ContentChanged, subscribed and unsubscribed in the Parent
		/// setter.
		/// </summary>
		private void Parent_ContentChanged(Object sender, EventArgs e)
		{
			Parent_ContentChanged();
		}

		#endregion
	}
}
