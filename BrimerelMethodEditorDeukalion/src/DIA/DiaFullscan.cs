namespace Brimerel.MethodEditor.Deukalion.DIA
{
	using System;
	using System.Collections.Generic;
	using System.Text;

	using Brimerel.MethodEditor.Generic;
	using Brimerel.MethodEditor.Link;
	using Brimerel.MethodEditor.Link.Data;
	using Brimerel.MethodEditor.Link.Toolbox.Serialization;

	/// <summary>
	/// Data Independent Acquisition.
	/// </summary>
	/// <remarks>Internal to assembly.</remarks>
	internal class DiaFullscan : CannedExperiment
	{
		#region Declarations

		/// <summary>
		/// Default value for HCD-NCE.
		/// </summary>
		internal const decimal DefaultNce = 30M;

		/// <summary>
		/// Name of this experiment type.
		/// </summary>
		/// <remarks>Internal to assembly.</remarks>
		internal const string ExperimentName = "DIA";

		/// <summary>
		/// Well-known template names.
		/// </summary>
		/// <remarks>Internal to assembly.</remarks>
		internal const string Templates = "General";

		/// <summary>
		/// The view of this node.
		/// </summary>
		private DiaFullscanView m_view;

		/// <summary>
		/// Cycle time calculator, created on demand.
		/// </summary>
		internal CycleTimeCalculator m_cycleTimeCalculator;

		#endregion

		#region Construction and Serialization

		/// <summary>
		/// Constructor setting some default values.
		/// </summary>
		/// <param name="toolbox">Common Toolbox.</param>
		/// <param name="instrumentValues">Instrument data temporary access.</param>
		/// <remarks>Internal to assembly.</remarks>
		internal DiaFullscan(Link.Toolbox.IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues, Brimerel.Prometheus.Resources.MethodDia)
		{
			Relevant = PrometheusElements.MasterId |
												 PrometheusElements.LoopCount | PrometheusElements.HcdEnergy | PrometheusElements.SteppedCollisionEnergy |
												 PrometheusElements.Runtime | PrometheusElements.Inclusion | PrometheusElements.MassRange | PrometheusElements.Polarity | PrometheusElements.SourceEnergy |
												 PrometheusElements.Resolution | PrometheusElements.AgcTarget | PrometheusElements.MaxInjectTime | PrometheusElements.Microscans |
												 PrometheusElements.IsolationRange | PrometheusElements.TargetSorting | PrometheusElements.MsxCount | PrometheusElements.MsxIsochronousInjections |
												 PrometheusElements.DefaultChargeState | PrometheusElements.IsolationOffset | PrometheusElements.DdFirstMass | PrometheusElements.SpectrumDataType;

			// Instantiate the associated view object.
			m_view = new DiaFullscanView(this);
			MassRange.Changed += Range_Changed;
			IsolationRange.Changed += Range_Changed;
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="source">Object to copy from and dispose.</param>
		internal DiaFullscan(DiaFullscan source)
			: this(source.Toolbox, source.InstrumentValues)
		{
			if (source.GetType() == this.GetType())
			{
				// Throwing when the runtime types match means this copy constructor only accepts a
				// source whose exact type differs from the new object's type, for example a
				// base-typed DiaFullscan being turned into a derived type.
				throw new System.ArgumentException("Parameter must be of a derived class type.", "source");
			}

			source.CopyTo(this);
			this.Guid = source.Guid;
			// The source is disposed after its data are handed over, so the caller must not use
			// the source afterwards. Guid is copied explicitly so the new node keeps the identity
			// of the one it replaces.
			source.Dispose(); // Source is disposed. Data structures are not duplicated, merely handed over.
		}

		/// <summary>
		/// Dispose managed an unmanaged heap objects of this instance
		/// </summary>
		/// <param name="disposeEvenManagedStuff">Dispose also managed stuff.</param>
		protected override void Dispose(bool disposeEvenManagedStuff)
		{
			if (disposeEvenManagedStuff)
			{
				try
				{
					try
					{
						// Unsubscribing from both ranges stops a disposed node from rechecking its
						// view. Failures here and in disposing the calculator are swallowed so
						// that base.Dispose always runs.
						MassRange.Changed -= Range_Changed;
						IsolationRange.Changed -= Range_Changed;
					}
					catch
					{
					}

					if (null != m_cycleTimeCalculator)
					{
						try
						{
							m_cycleTimeCalculator.Dispose();
							m_cycleTimeCalculator = null;
						}
						catch
						{
						}
					}
				}
				catch
				{
				}
			}

			base.Dispose(disposeEvenManagedStuff);
		}

		/// <summary>
		/// Get entire state.
		/// </summary>
		/// <param name="values">Where to put state.</param>
		protected override void DeserializeValues(ISerializationDictionary values)
		{
			base.DeserializeValues(values);

			// Upgrading from MethodWriter: no values used for this dummy Range. 
			IsolationRange.Start = InstrumentValues.IsolationWidthDummy;
			ISerializationAttributes attributes;
			// Only the upper isolation value is read from storage; the start value is always the
			// instrument's dummy isolation width, matching what New() sets.
			IsolationRange.End = values.RetrieveDecimal("Isolation_high", out attributes, this.UnitsMz);
		}

		/// <summary>
		/// Finishing actions after deserialization.
		/// </summary>
		/// <returns>True if the object was amended during deserialization (needs saving).</returns>
		public override bool FinishDeserialization()
		{
			base.FinishDeserialization();
			m_view.Recheck();
			// Always reports the node as amended, so every loaded DIA experiment is marked as
			// needing saving.
			return true;
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Forwards precheck to view.
		/// </summary>
		/// <param name="sender">Who fired this.</param>
		/// <param name="e">Arguments.</param>
		private void Range_Changed(object sender, System.EventArgs e)
		{
			// During deserialization the ranges are set one value at a time, so rechecking here
			// would validate half-restored state; FinishDeserialization does a single recheck
			// afterwards.
			if (this.InDeserialization)
			{
				return;
			}

			m_view.Recheck();
		}

		/// <summary>
		/// Version identifier.
		/// </summary>
		protected override string XmlName
		{
			// This name identifies the serialized format version of this node.
			get { return "DiaFullscan.3"; }
		}

		/// <summary>
		/// Gets the view of this node.
		/// </summary>
		public override IPrometheusActionView CoreView
		{
			get
			{
				// lazy create if necessary
				if (null == m_cycleTimeCalculator) m_cycleTimeCalculator = new CycleTimeCalculator(Toolbox, this);
				return m_view;
			}
		}

		/// <summary>
		/// Overwrite in derived class for individual handling of masters in children.
		/// </summary>
		protected override bool InheritParentsMasterId
		{
			get { return false; }
		}

		/// <summary>
		/// Gets the elements to be checked for errors.
		/// </summary>
		/// <remarks>Never contains MasterId.</remarks>
		public override PrometheusElements Check
		{
			// MassRange, LoopCount and MsxIsochronousInjections stay relevant for display but are masked out of
			// error checking, and MasterId is removed so the check set never contains it.
			get { return Relevant &
													~PrometheusElements.MasterId &
													~PrometheusElements.MassRange &
													~PrometheusElements.LoopCount &
													~PrometheusElements.MsxIsochronousInjections; }
		}

		/// <summary>
		/// If any of method, experiment or experiment Set or method Set has special feature requirements,
		/// then Requirements are added to <paramref name="requiredFeatures"/>.
		/// If some features are the reason for the last error, then these are added to <paramref name="errorCausingFeatures"/>.
		/// </summary>
		/// <param name="requiredFeatures">All features are stepwise added.</param>
		/// <param name="errorCausingFeatures">All features that possibly create the most recent error are stepwise added.</param>
		public override void CollectedFeatureRequirements(HashSet<string> requiredFeatures, HashSet<string> errorCausingFeatures)
		{
			base.CollectedFeatureRequirements(requiredFeatures, errorCausingFeatures);
			// Only the first collision energy is tested: a first HCD value below 10, for example
			// 8, adds the LabileCompounds feature requirement, while an empty list adds nothing.
			if (HcdEnergies.Count > 0 && HcdEnergies[0] < 10M)
			{
				requiredFeatures.Add("LabileCompounds");
			}
		}

		/// <summary>
		/// Helper for Clone().
		/// Creates a new instance (not a clone) and returns it.
		/// </summary>
		/// <returns>New instance.</returns>
		protected override PrometheusAction CreateNewInstance()
		{
			return new DiaFullscan(this.Toolbox, this.InstrumentValues);
		}

		/// <summary>
		/// Gets detailed Cfr21 state of child values.
		/// </summary>
		/// <param name="desired">Required kind of read accesses leading to non-Consistent state.</param>
		/// <param name="items">List to add to any state but Consistent.</param>
		/// <param name="reset">Access state to claim that data are consistent.</param>
		public override void GetStorageState(Cfr21Entry.Type desired, IList<Cfr21Entry> items, Cfr21Entry.Type reset)
		{
			if (0 != (desired & Cfr21Entry.Type.Verification))
			{
				var table = NodeTools.FindLeaf<ITableInclusion>(Toolbox.FindUp<IMethod>(this));
				// A missing inclusion table raises no verification entry; only a table that exists
				// with zero data rows is reported as empty.
				if (null != table && 0 >= table.DataRows)
				{
					// The path is built from the invariant name, the template name and the
					// invariant name of the view's Inclusion element, so it stays the same
					// whatever the display language.
					string path = Get(DescriptionType.Invariant) + "." + Templates + "." + SummaryHelperInvariant.GetName(typeof(DiaFullscanView), "Inclusion");
					items.Add(new Cfr21Entry(Cfr21Entry.Type.Verification, "Inclusion list is empty", path));
				}
			}

			// The inclusion check runs before the base call, so its entry is added to items ahead
			// of any entries the base adds.
			base.GetStorageState(desired, items, reset);
		}

		/// <summary>
		/// Some nodes can expand another node for compaction of its display.
		/// </summary>
		/// <returns>True if expanded.</returns>
		/// <remarks>Internal to assembly.</remarks>
		public override bool CanCollapse()
		{
			return true;
		}

		/// <summary>
		/// Some nodes can expand another node for compaction of its display.
		/// </summary>
		/// <returns>True if expanded.</returns>
		/// <remarks>Internal to assembly.</remarks>
		public override bool CanExpand()
		{
			return false;
		}

		/// <summary>
		/// Determine if node <paramref name="orphan"/> ought to be added to this node when dropped.
		/// </summary>
		/// <param name="orphan">The candidate node being dropped.</param>
		/// <returns>True if dropping should be accepted.</returns>
		public override bool AcceptsInCompound(IAction orphan)
		{
			return false;
		}

		/// <summary>
		/// Inserts this parameter at the position of the hotspot indicated by mouse cursor.
		/// </summary>
		/// <param name="parentCandidate">Instrument method structure node to insert into.</param>
		/// <returns>True if node can be inserted safely at drop insert position.</returns>
		public override bool CanLinkTo(IAction parentCandidate)
		{
			return base.CanLinkTo(parentCandidate);
		}

		/// <summary>
		/// Determine if node <paramref name="orphan"/> ought to be added to this node when dropped.
		/// </summary>
		/// <param name="orphan">The candidate node being dropped.</param>
		/// <returns>True if dropping should be accepted.</returns>
		public override bool Accepts(INode orphan)
		{
			return false;
		}

		/// <summary>
		/// Set to default or missing values.
		/// </summary>
		public override void New()
		{
			// The delayed update groups all default assignments into one change, and ResetModified
			// at the end makes a fresh node start out unmodified.
			using (GetDelayedUpdate())
			{
				base.New();

				// dummy to force user selection
				Inclusion = 1; // needs so to create in lists

				UnderfillRatio = 0M;

				DynamicExclusion = 0M;

				Loop_Count = 1; // constant

				MassRange.Set(150M, 2000M);
				// Instruments with HasD20 default to a resolution of 30000; all others default to
				// 35000.
				if (this.HasD20) // lax check
				{
					Resolution = 30000;
				}
				else
				{
					Resolution = 35000;
				}
				AgcTarget = 200000;
				// A maximum injection time of -1 is written through the MaxInjectTime property,
				// which stores it in MaxInjectTimeAuto.
				MaxInjectTime = -1M;
				DdMasterId = 0; // template parameter is not accessible within this library
				IsolationRange.Start = InstrumentValues.IsolationWidthDummy;
				IsolationRange.End = InstrumentValues.QuantIsolationWidthDefault;
				TargetSorting = 0;
				MsxIsochronousInjections = 1;
				// The collision energy list starts with one entry, the default NCE of 30, which
				// does not trigger the LabileCompounds requirement.
				HcdEnergies = new CollisionEnergies(InstrumentValues, new [] { DefaultNce });

				ResetModified();
			}
		}

		/// <summary>
		/// Type of experiment for user.
		/// </summary>
		/// <value>Name of this experiment.</value>
		/// <remarks>Read-only.</remarks>
		public override string PublicName
		{
			get { return DiaFullscan.ExperimentName; }
		}

		/// <summary>
		/// Obtains textual representation of name.
		/// </summary>
		/// <param name="description">An extension of a textual description.</param>
		/// <returns>Some individual, maybe localized kind of name.</returns>
		public override string Get(DescriptionType description)
		{
			switch (description)
			{
				case DescriptionType.StatusBar:
				case DescriptionType.Requirement:
					StringBuilder resultLong = new StringBuilder();
					resultLong.Append("Data Independent Acquisition");
					string multiplicity = "";
					// The multiplexing count appears only in the status bar text, and only when
					// MsxCount is above 1, for example "multiplexed 3 times"; the requirement text
					// never includes it.
					if (description == DescriptionType.StatusBar && MsxCount > 1)
					{
						multiplicity = string.Format(" multiplexed {0} times", MsxCount);
					}
					resultLong.Append(multiplicity);
					resultLong.Append(" requires an inclusion list");
					return resultLong.ToString();
				case DescriptionType.Name:
					if (MsxCount > 1)
					{
						return string.Format("{0} multiplexed {1} times", DiaFullscan.ExperimentName, MsxCount);
					}
					// When MsxCount is 1 or less, the name falls through to the base
					// implementation.
					break;
			}

			return base.Get(description);
		}

		/// <summary>
		/// Lowest permitted maximum injection time, lowered by the instrument's tolerance.
		/// </summary>
		public override decimal MaxInjectTimeMinimum
		{
			// The instrument epsilon is subtracted so a value sitting right at the instrument
			// minimum is still accepted, despite decimal rounding.
			get { return InstrumentValues.MaxInjectTimeMinimum - InstrumentValues.MaxInjectTimeEpsilon; }
		}

		/// <summary>
		/// Maximum injection time, stored in the automatic setting.
		/// </summary>
		public override decimal MaxInjectTime
		{
			get { return MaxInjectTimeAuto; }
			set { MaxInjectTimeAuto = value; }
		}
		#endregion
	}
}
