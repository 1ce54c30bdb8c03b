/*
 * Models an MS/MS scan component that sits beneath a full-scan action and carries its own
 * acquisition settings. It follows its parent: on each parent content change it rechecks its view
 * and copies the parent's polarity and source energy, and its own content changes are forwarded up
 * to the parent. When the parent full scan itself sits beneath another full scan, the component
 * instead clones that grandparent's MS/MS component, copying its relevant data with inverted
 * polarity, and destroys itself when that source is disposed. Linking and parent syncing are
 * skipped while deserializing and are called again from FinishDeserialization. The component
 * paints nothing and lays out with an empty extent.
 */
namespace Brimerel.MethodEditor.Deukalion.Quant.FullMS
{
	using System;
	using System.Collections.Generic;
	using Link;
	using Link.Toolbox;
	using Link.Toolbox.Serialization;

	internal class QuantFullMS_MsMs : DeukalionAction
	{
		/// <summary>
		/// Created once in the constructor and returned as CoreView; it is rechecked on
		/// construction, on isolation range changes and on parent content changes.
		/// </summary>
		private QuantFullMS_MsMsView m_view = null;

		/// <summary>
		/// The source of clone data
		/// </summary>
		/// <remarks>
		/// Only same type siblings are accepted!
		/// </remarks>
		private QuantFullMS_MsMs m_cloneSource = null;
		#region constructors

		internal QuantFullMS_MsMs(IToolbox toolbox, Generic.InstrumentValues instrumentValues) : base(toolbox, instrumentValues)
		{
			// These flags set which elements this component owns; they also drive Check and the
			// mask used when copying from a clone source.
			Relevant =
				Generic.PrometheusElements.MassRange |
				Generic.PrometheusElements.IsolationRange |
				Generic.PrometheusElements.HcdEnergy |
				Generic.PrometheusElements.SteppedCollisionEnergy |
				Generic.PrometheusElements.Inclusion |
				Generic.PrometheusElements.Resolution |
				Generic.PrometheusElements.AgcTarget |
				Generic.PrometheusElements.MaxInjectTime |
				Generic.PrometheusElements.Loop_Count |
				Generic.PrometheusElements.DefaultChargeState |
				Generic.PrometheusElements.Microscans |
				Generic.PrometheusElements.MsxCount |
				Generic.PrometheusElements.LcHoldoff |
				Generic.PrometheusElements.UnderfillRatio |
				Generic.PrometheusElements.DynamicExclusion |
				Generic.PrometheusElements.IsolationOffset |
				Generic.PrometheusElements.DdFirstMass |
				Generic.PrometheusElements.SpectrumDataType |
				Generic.PrometheusElements.DdMasterId;

			m_view = new QuantFullMS_MsMsView(this);

			m_view.Recheck();

			// Own content changes are passed on to the parent through FireContentChanged.
			ContentChanged += new EventHandler(QuantFullMS_MsMs_ContentChanged);

			// Range_Changed calls Recheck on m_view without a null test, so this subscription
			// relies on the view created above.
			IsolationRange.Changed += new EventHandler(Range_Changed);
		}

		protected override void Dispose(bool disposeEvenManagedStuff)
		{
			if (disposeEvenManagedStuff)
			{
				// Unlinking first detaches the handlers from the clone source, so a later change
				// or disposal of the source no longer reaches this instance.
				UnlinkCloneSource();
				try
				{
					IsolationRange.Changed
						-= new EventHandler(Range_Changed);
					ContentChanged
						-= new EventHandler(QuantFullMS_MsMs_ContentChanged);
				}
				catch
				{
				}
			}

			base.Dispose(disposeEvenManagedStuff);
		}

		/// <summary>
		/// The field is copied to a local and cleared before the handlers are removed from that
		/// same instance; a second call finds null and does nothing.
		/// </summary>
		internal void UnlinkCloneSource()
		{
			if (m_cloneSource != null)
			{
				QuantFullMS_MsMs source = m_cloneSource;

				m_cloneSource = null;

				if (source != null)
				{
					try
					{
						source.Disposing -= new EventHandler(CloneSource_Disposing);
						source.ContentChanged -= new EventHandler(CloneSource_ContentChanged);
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// Any existing link is dropped, then a source is looked up two levels up. Example: this
		/// sits under full scan A, which sits under full scan B, so B.MsMs becomes the source. No
		/// link is made if the parent or grandparent is not a full scan, if B has no MS/MS
		/// component, or if B.MsMs is this instance.
		/// </summary>
		internal void LinkCloneSource()
		{
			UnlinkCloneSource();

			QuantFullMS_Fullscan quantFullMS_Fullscan = Parent as QuantFullMS_Fullscan;

			if (quantFullMS_Fullscan != null)
			{
				quantFullMS_Fullscan = quantFullMS_Fullscan.Parent as QuantFullMS_Fullscan;

				if (quantFullMS_Fullscan != null)
				{
					QuantFullMS_MsMs msms = quantFullMS_Fullscan.MsMs;

					if (msms == this)
						return;

					if (msms != null)
					{
						// No link is made during deserialization; FinishDeserialization calls this
						// method again.
						if (!InDeserialization)
						{
							msms.Disposing += new EventHandler(CloneSource_Disposing);
							msms.ContentChanged += new EventHandler(CloneSource_ContentChanged);

							m_cloneSource = msms;

							// Copies the source's data at once, so the clone matches it without
							// waiting for the next change event.
							CloneSource_ContentChanged(msms);
						}
					}
				}
			}
		}

		/// <summary>
		/// When the source goes away, the clone removes itself through the toolbox instead of
		/// keeping its copied settings.
		/// </summary>
		private void CloneSource_Disposing(object sender, EventArgs e)
		{
			UnlinkCloneSource();
			Toolbox.Destroy(this);
		}

		/// <summary>
		/// The grandparent's MS/MS is resolved again on each call, and the link is dropped if the
		/// sender is null or no longer that component, for example after the tree was rearranged.
		/// Otherwise every relevant element except MasterId is copied from the source into this
		/// instance.
		/// </summary>
		private void CloneSource_ContentChanged(QuantFullMS_MsMs master)
		{
			QuantFullMS_MsMs msms = null;

			QuantFullMS_Fullscan quantFullMS_Fullscan = Parent as QuantFullMS_Fullscan;

			if (quantFullMS_Fullscan != null)
			{
				quantFullMS_Fullscan = quantFullMS_Fullscan.Parent as QuantFullMS_Fullscan;

				if (quantFullMS_Fullscan != null)
				{
					msms = quantFullMS_Fullscan.MsMs;
				}
			}

			if (master == null || !object.ReferenceEquals(master, msms))
			{
				UnlinkCloneSource();
				return;
			}

			master.CopyRelevantData(this, Relevant & ~Generic.PrometheusElements.MasterId);

			// Polarity is inverted: a Positive source gives Negative here, and any other source
			// polarity gives Positive.
			Polarity = (master.Polarity == Generic.InstrumentPolarity.Positive) ? Generic.InstrumentPolarity.Negative : Generic.InstrumentPolarity.Positive;
		}

		private void CloneSource_ContentChanged(object sender, EventArgs e)
		{
			CloneSource_ContentChanged(sender as QuantFullMS_MsMs);
		}

		private void Parent_ContentChanged()
		{
			// A cloned component takes its settings from the clone source, so parent syncing is
			// skipped; it is also skipped while deserializing.
			if (InDeserialization || m_cloneSource != null)
				return;

			if (m_view != null)
				m_view.Recheck();

			// Only a full-scan parent supplies polarity and source energy; with any other parent
			// both stay unchanged.
			QuantFullMS_Fullscan quantFullMS_Fullscan = Parent as QuantFullMS_Fullscan;

			if (quantFullMS_Fullscan != null)
			{
				Polarity = quantFullMS_Fullscan.Polarity;
				SourceEnergy = quantFullMS_Fullscan.SourceEnergy;
			}
		}

		private void Parent_ContentChanged(object sender, EventArgs e)
		{
			Parent_ContentChanged();
		}

		private void QuantFullMS_MsMs_ContentChanged(object sender, EventArgs e)
		{
			if (Parent != null)
			{
				Parent.FireContentChanged();
			}
		}
		#endregion /constructors

		#region event handler

		private void Range_Changed(object sender, EventArgs e)
		{
			if (InDeserialization)
				return;

			m_view.Recheck();
		}
		#endregion /event handler

		#region overridable properties and functions

		/// <summary>
		/// Get the minimum value of the LC holdoff (start or end value)
		/// </summary>
		public override decimal LcHoldoffRangeMinimum
		{
			// The epsilon is subtracted from the instrument minimum; LcHoldoff reports exactly
			// this lowered value as -1.
			get { return InstrumentValues.LcHoldoffRangeMinimum - InstrumentValues.LcHoldoffRangeEpsilon; }
		}

		/// <summary>
		/// Get or set the LC holdoff range
		/// </summary>
		public override IRange LcHoldoff
		{
			get
			{
				IRange result = base.LcHoldoff;

				// A start or end equal to LcHoldoffRangeMinimum reads as -1. For example, with a
				// minimum of 0 and an epsilon of 0.1, a stored start of -0.1 reads as -1.
				if (result.Start == LcHoldoffRangeMinimum)
					result.Start = -1;

				if (result.End == LcHoldoffRangeMinimum)
					result.End = -1;

				return result;
			}
		}

		/// <summary>
		/// Get the minimum max inject time
		/// </summary>
		public override decimal MaxInjectTimeMinimum
		{
			get { return InstrumentValues.MaxInjectTimeMinimum - InstrumentValues.MaxInjectTimeEpsilon; }
		}

		/// <summary>
		/// Get or set the max inject time in [ms]
		/// </summary>
		/// <remarks>
		/// -1 indicates automatic gathering.
		/// </remarks>
		public override decimal MaxInjectTime
		{
			get { return MaxInjectTimeAuto; }
			set { MaxInjectTimeAuto = value; }
		}

		/// <summary>
		/// Get the minimum minimum [%]
		/// </summary>
		public override decimal UnderfillMinimum
		{
			get { return InstrumentValues.UnderfillMinimum - InstrumentValues.UnderfillEpsilon; }
		}

		/// <summary>
		/// Get or set the minimum [%]
		/// </summary>
		/// <remarks>
		/// -1 indicates auto
		/// </remarks>
		public override decimal UnderfillRatio
		{
			get { return UnderfillRatioAuto; }
			set { UnderfillRatioAuto = value; }
		}

		#endregion /overridable properties and functions

		/// <summary>
		/// Used by New as the initial AGC target.
		/// </summary>
		internal int DefaultAgcTarget
		{
			get { return 200000; }
		}

		internal decimal DefaultSteppedCollisionEnergy
		{
			get { return 50m; }
		}

		internal const decimal DefaultNce = 30m;

		#region overridable properties and functions

		protected override string XmlName
		{
			get { return "Quant.FullMS.MsMs.1"; }
		}

		public override Generic.IPrometheusActionView CoreView
		{
			get { return m_view; }
		}

		/// <summary>
		/// The MasterId is not taken from the parent; instead, the parent's MasterId is written
		/// into DdMasterId by SerializationPrepare.
		/// </summary>
		protected override bool InheritParentsMasterId
		{
			get { return false; }
		}

		public override Generic.PrometheusElements Check
		{
			// Every relevant element is validated except DdMasterId.
			get { return Relevant & ~Generic.PrometheusElements.DdMasterId; }
		}

		public override void CollectedFeatureRequirements(HashSet<string> requiredFeatures, HashSet<string> errorCausingFeatures)
		{
			base.CollectedFeatureRequirements(requiredFeatures, errorCausingFeatures);

			// Labile compound protection comes into play whenever the smallest collision
			// energy value is lower than it.
			if (HcdEnergies.Count > 0 && HcdEnergies[0] < 10m)
				requiredFeatures.Add("LabileCompounds");
		}

		#endregion /overridable properties and functions

		protected override Generic.PrometheusAction CreateNewInstance()
		{
			return new QuantFullMS_MsMs(Toolbox, InstrumentValues);
		}

		public override bool CanCollapse()
		{
			return true;
		}

		public override bool CanExpand()
		{
			return false;
		}

		public override bool AcceptsInCompound(IAction orphan)
		{
			return false;
		}

		public override IAction Parent
		{
			get { return base.Parent; }
			// Detaches from the old parent and the clone source before switching, then subscribes
			// to the new parent, syncs from it at once and looks up a clone source relative to the
			// new position.
			set 
			{
				UnlinkCloneSource();

				if (Parent != null)
					Parent.ContentChanged -= new EventHandler(Parent_ContentChanged);

				base.Parent = value;

				if (Parent != null)
				{
					Parent.ContentChanged += new EventHandler(Parent_ContentChanged);
					Parent_ContentChanged();
				}

				LinkCloneSource();
			}
		}

		public override bool CanLinkTo(IAction parentCandidate)
		{
			if (parentCandidate == null)
				return false;

			// The types must match exactly, so a subclass of QuantFullMS_Fullscan is refused.
			if (parentCandidate.GetType() == typeof(QuantFullMS_Fullscan))
				return true;

			return false;
		}
		
		public override bool Accepts(INode orphan)
		{
			return false;
		}

		public override void Layout(IPosition upperLeft)
		{
			// Both axes of both bound sets get the range from -1 to 0, so the component takes no
			// visible area in the layout.
			IRange zeroheightRange = Toolbox.CreateRange(-1, 0);

			CoreBounds.RangeX = zeroheightRange;
			CoreBounds.RangeY = zeroheightRange;
			
			Bounds.RangeX = zeroheightRange;
			Bounds.RangeY = zeroheightRange;
		}

		public override void New()
		{
			using (GetDelayedUpdate())
			{
				base.New();

				HcdEnergies = new Generic.CollisionEnergies(InstrumentValues, new decimal[] {
					15.0m,
					30m,
					45.0m });

				// The default resolution depends on HasD20: 30000 when it is set, 17500 otherwise.
				if (HasD20)
				{
					Resolution = 30000;
				}
				else
				{
					Resolution = 17500;
				}

				AgcTarget = DefaultAgcTarget;
				MaxInjectTime = -1;
				Loop_Count = 1;

				MassRange.Set(200m, 2000m);

				// Start holds a placeholder width and only End carries the isolation width;
				// DeserializeValues restores the same split by reading End from "Isolation_high"
				// and resetting Start.
				IsolationRange.Start = InstrumentValues.IsolationWidthDummy;
				IsolationRange.End = InstrumentValues.QuantIsolationWidthDefault;

				LcHoldoff.Start = -1;
				LcHoldoff.End = -1;

				UnderfillRatio = -1;

				DynamicExclusion = -1;

				MsxCount = 1;
				Inclusion = 1;

				DefaultChargeState = 1;

				// Called last, so the defaults assigned above do not count as modifications.
				ResetModified();
			}
		}

		public override string PublicName
		{
			get { return "Full MS MS\u00B2 component"; }
		}

		public override void SerializationPrepare(ICounter counter)
		{
			base.SerializationPrepare(counter);

			QuantFullMS_Fullscan fullscan = Parent as QuantFullMS_Fullscan;
			
			if (fullscan != null)
			{
				// Records the parent full scan's MasterId in DdMasterId, so the serialized values
				// refer to the scan this component belongs to.
				DdMasterId = fullscan.MasterId;
			}
		}

		protected override void DeserializeValues(ISerializationDictionary values)
		{
			base.DeserializeValues(values);

			IsolationRange.Start = InstrumentValues.IsolationWidthDummy;

			ISerializationAttributes attributes;

			IsolationRange.End = values.RetrieveDecimal("Isolation_high", out attributes, UnitsMz);

			// Inclusion is forced to 1 after loading, whatever value base.DeserializeValues set.
			Inclusion = 1;
		}

		public override bool FinishDeserialization()
		{
			base.FinishDeserialization();
		
			// Both steps skip their work while InDeserialization is set and are called again here
			// after the base has finished. This method returns true whatever the base returned.
			Parent_ContentChanged();

			LinkCloneSource();

			return true;
		}

		#region paint suppression

		/// <summary>
		/// Nothing is painted for the link, the item or the icon, matching the empty layout bounds.
		/// </summary>
		public override void PaintLink(System.Drawing.Graphics g, IActivityNode parent, IActivityNode child, System.Drawing.Region region, decimal scale)
		{
			// put nothing
		}

		public override void PaintItem(System.Drawing.Graphics g, IActivityNode node, System.Drawing.Region region, decimal scale)
		{
			// put nothing
		}

		public override void PaintIcon(System.Drawing.Graphics g, IActivityNode node, IArea position, INodeVisualState state, decimal scale)
		{
			// put nothing
		}
		#endregion /paint suppression
	}
}
