using System;
using System.Drawing;
using System.Collections.Generic;
using System.Text;

using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

using Brimerel.MethodEditor.Generic;

namespace Brimerel.MethodEditor.Deukalion.Quant.TargetedHcd
{
	[SingleInstanceExperiment]
	 class QuantTargetedHcd_Fullscan : CannedExperiment, IGanttItem
	{
		internal const string ExperimentName = "PRM";
		internal const string Templates = "Quantification";

		/// <summary>
		/// NCE used when creating a new instance if applicable.
		/// </summary>
		internal const decimal DefaultNce = 30;

		private QuantTargetedHcd_FullscanView m_view;
		private QuantTargetedHcd_Fullscan m_cloneSource;

		internal QuantTargetedHcd_Fullscan(IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues, Brimerel.Prometheus.Resources.MethodQuanPrm)
		{
			Relevant = PrometheusElements.MasterId | PrometheusElements.Runtime | PrometheusElements.MassRange | PrometheusElements.IsolationRange |
				PrometheusElements.Resolution | PrometheusElements.AgcTarget | PrometheusElements.HcdEnergy | PrometheusElements.SteppedCollisionEnergy |
				PrometheusElements.SourceEnergy | PrometheusElements.Polarity | PrometheusElements.MaxInjectTime | PrometheusElements.Microscans |
				PrometheusElements.Loop_Count | PrometheusElements.MsxCount | PrometheusElements.Inclusion | PrometheusElements.DdMasterId |
				PrometheusElements.SpectrumDataType | PrometheusElements.TargetSorting | PrometheusElements.MsxCountSuggestion | PrometheusElements.IsolationOffset |
				PrometheusElements.DefaultChargeState | PrometheusElements.DdFirstMass;

			m_view = new QuantTargetedHcd_FullscanView(this);

			MassRange.Changed += Range_Changed;
			IsolationRange.Changed += Range_Changed;
		}

		protected override void Dispose(bool disposeEvenManagedStuff)
		{
			if (disposeEvenManagedStuff)
			{
				try
				{
					MassRange.Changed -= Range_Changed;
					IsolationRange.Changed -= Range_Changed;
				}
				catch { }
				if (m_cycleTimeCalculator != null)
				{
					try
					{
						m_cycleTimeCalculator.Changed -= CycleTimeCalculator_Changed;
						m_cycleTimeCalculator.Dispose();
					}
					catch { }
				}
				UnlinkCloneSource();
			}
			base.Dispose(disposeEvenManagedStuff);
		}

		/// <summary>
		/// First experiment below the node to run with inverted polarity.
		/// </summary>
		internal QuantTargetedHcd_Fullscan PolarityCopy
		{
			get
			{
				foreach (IAction action in Children)
				{
					QuantTargetedHcd_Fullscan experiment = action as QuantTargetedHcd_Fullscan;
					if (experiment != null)
						return experiment;
				}
				return null;
			}
		}

		/// <summary>
		/// True if this node is on top of its experiment.
		/// </summary>
		internal bool IsExperimentHead
		{
			get
			{
				if (Parent is QuantTargetedHcd_Fullscan)
					return false;
				else
					return true;
			}
		}

		/// <summary>
		/// The default AGC target.
		/// </summary>
		internal int DefaultAgcTarget { get { return 200000; } }

		/// <summary>
		/// The minimum value for <see cref="MaxInjectTime"/> during configuration.
		/// </summary>
		public override decimal MaxInjectTimeMinimum { get { return InstrumentValues.MaxInjectTimeMinimum - InstrumentValues.MaxInjectTimeEpsilon; } }
		/// <summary>
		/// The configured Automatic maximum injection time. Can be -1 (= Auto) or a number between <see cref="MaxInjectTimeMinimum"/> and <see cref="Brimerel.MethodEditor.Generic.InstrumentValues.MaxInjectTimeMaximum"/>.
		/// </summary>
		public override decimal MaxInjectTime { get { return MaxInjectTimeAuto; } set { MaxInjectTimeAuto = value; } }
		internal CycleTimeCalculator m_cycleTimeCalculator;
		private void CycleTimeCalculator_Changed(object sender, EventArgs e) { CycleTimeCalculator_Changed(); }
		private void CycleTimeCalculator_Changed()
		{
			if (m_cycleTimeCalculator.CycleTime == 0)
			{
				NominalCycleTime = "―";
			}
			else
			{
				NominalCycleTime = string.Format(System.Globalization.NumberFormatInfo.CurrentInfo, "{0:F0}ms({1:F1}Hz) @ {2:F2}min", m_cycleTimeCalculator.CycleTime, m_cycleTimeCalculator.CycleRate, m_cycleTimeCalculator.ReferenceRT);
			}
			Toolbox.SelectionUpdated(false);
		}
		/// <summary>For UI binding.</summary>
		public string NominalCycleTime { get; private set; }

		/// <summary>
		/// For PS eperiments, returns which polarities are set.
		/// </summary>
		public override PolarityState PolarityState
		{
			get
			{
				if (Parent is QuantTargetedHcd_Fullscan)
					return PolarityState.NegativeSlave;
				else
				{
					if (PolarityCopy != null)
						return PolarityState.PositiveMaster;
					else
						return base.PolarityState;
				}
			}
			set
			{
				if (Parent is QuantTargetedHcd_Fullscan)
					;
				else
				{
					if (value == PolarityState)
						return;
					switch (value)
					{
						case PolarityState.Negative:
						case PolarityState.Positive:
							switch (PolarityState)
							{
								case PolarityState.Negative:
								case PolarityState.Positive:
									base.PolarityState = value;
									return;
							}
							break;
						case PolarityState.NegativeSlave:
							return;
					}
					if (PolarityState == PolarityState.NegativeSlave)
						return;
					using (GetDelayedUpdate())
					{
						if (PolarityCopy != null)
						{
							Toolbox.Destroy(PolarityCopy);
							base.PolarityState = value;
						}
						else
						{
							base.PolarityState = PolarityState.Negative;
							Toolbox.EstablishLink(this, CreateNewInstance(), false);
							FireContentChanged();
						}
					}
				}
			}
		}

		/// <summary>
		/// For PS experiments, returns the essential properties of <see cref="PolarityState"/> or none of these is set, returns <see cref="PolaritySwitching"/>.
		/// </summary>
		public override PolaritySwitching PolaritySwitching
		{
			get
			{
				return PolarityHelper.AsSwitching(PolarityState);
			}
			set
			{
				if (!IsExperimentHead)
					return; // !! a simple ganged property cannot control this node
				switch (value)
				{
					default:
						return; // PolaritySwitching.Missing
					case PolaritySwitching.Negative:
						PolarityState = PolarityState.Negative;
						return;
					case PolaritySwitching.Positive:
						PolarityState = PolarityState.Positive;
						return;
					case PolaritySwitching.Switching:
						PolarityState = PolarityState.PositiveMaster;
						return;
				}
			}
		}

		/// <summary>
		/// The PolaritySwitching state representing this action previous to any copy or other.
		/// </summary>
		public override PolaritySwitching PolaritySwitchingBackup
		{
			get
			{
				if (Parent is QuantTargetedHcd_Fullscan)
					return PolaritySwitching.Switching;
				foreach (IAction child in ChildrenBackup)
					if (child is QuantTargetedHcd_Fullscan)
						return PolaritySwitching.Switching;
				return PolarityHelper.AsSwitching(PolarityBackup);
			}
		}

		protected override string XmlName { get { return "Quant.TargetedHcd.Fullscan.1"; } }

		/// <summary>
		/// The <see cref="IPrometheusActionView"/> for this action if editable in the Tuner.
		/// </summary>
		public override IPrometheusActionView CoreView
		{
			get
			{
				if (IsExperimentHead || (Parent is QuantTargetedHcd_Fullscan && ((QuantTargetedHcd_Fullscan)Parent).IsExperimentHead))
				{
					if (m_cycleTimeCalculator == null)
					{
						m_cycleTimeCalculator = new CycleTimeCalculator(Toolbox, this);
						m_cycleTimeCalculator.Changed += CycleTimeCalculator_Changed;
						CycleTimeCalculator_Changed();
					}
					return m_view;
				}
				else
					return null;
			}
		}

		protected override bool InheritParentsMasterId { get { return false; } } // default master ID is always 0

		/// <summary>
		/// Inverts filter on Isolation offset, HCD
		/// </summary>
		public override PrometheusElements Check
		{
			get { return Relevant & ~(PrometheusElements.IsolationOffset | PrometheusElements.HcdEnergy); }
		}

		public override void CollectedFeatureRequirements(HashSet<string> requiredFeatures, HashSet<string> errorCausingFeatures)
		{
			base.CollectedFeatureRequirements(requiredFeatures, errorCausingFeatures);
			if (HcdEnergies.Count > 0 && HcdEnergies[0] < 10M)
				requiredFeatures.Add("LabileCompounds");
		}

		protected override PrometheusAction CreateNewInstance() { return new QuantTargetedHcd_Fullscan(Toolbox, InstrumentValues); }

		/// <summary>
		/// Collects log messages for features stored in but not supported by the configured instrument
		/// in the given collection.
		/// </summary>
		/// <param name="desired">The <see cref="Cfr21Entry.Type"/>(s) to dump. Can specify several by ORing the values together.</param>
		/// <param name="items">The collection to report the entries in.</param>
		/// <param name="reset">
		/// The <see cref="Cfr21Entry.Type"/>(s) to clear from the dumper before running through the tree.
		/// Type <see cref="Cfr21Entry.Type.StructureContent"/> is ignored here, so no current entries can be cleared.
		/// </param>
		public override void GetStorageState(Cfr21Entry.Type desired, IList<Cfr21Entry> items, Cfr21Entry.Type reset)
		{
			if ((desired & Cfr21Entry.Type.RisksDataGeneration) != 0)
			{
				ITableInclusion tableInclusion = NodeTools.FindLeaf<ITableInclusion>(Toolbox.FindUp<IMethod>(this));
				if (tableInclusion != null && tableInclusion.DataRows < 1)
					items.Add(new Cfr21Entry(Cfr21Entry.Type.RisksDataGeneration, "Inclusion list is empty", Get(DescriptionType.Title)));
			}
			base.GetStorageState(desired, items, reset);
		}

		/// <summary>
		/// Returns the summed cycle time computed with the given CycleTimeCalculator.
		/// </summary>
		/// <param name="ctc">The CycleTimeCalculator build. Supplies the MaxNumIncEntries field and the DefaultCycleTime property.</param>
		/// <returns>The summed cycle time computed.</returns>
		public override decimal SummedCycleTime(CycleTimeCalculator ctc)
		{
			decimal cycleTime = 0; // per slice cycle might be int-rounded
			decimal sumCycleTime = 0; // multiplied slice cycle

			if (IsRelevant(PrometheusElements.MsxCount)
			    && ctc.MaxNumIncEntries[(int) ctc.PolarityOfMaxEntries] > 0)
			{
				sumCycleTime = cycleTime = ctc.DefaultCycleTime(this);
				int numSlices = 0;
				int numAdditionalSwitchingPoints = 0;

				if (MsxCount >= 1)
				{
					if (MsxCount>1)
					{
						numSlices = (int) Math.Ceiling((((double) ctc.MaxNumIncEntries[(int) ctc.PolarityOfMaxEntries]) / MsxCount));
						numAdditionalSwitchingPoints = numSlices;
					}
					else
					{
						numSlices = ctc.MaxNumIncEntries[(int) ctc.PolarityOfMaxEntries] + ctc.MaxNumIncEntries[(int) ctc.PolarityOfMinEntries];
						numAdditionalSwitchingPoints = ctc.NumSwitchingPoints(ctc.PolarityOrder);
					}
					sumCycleTime *= numSlices;

					if (ctc.MaxNumIncEntries[(int) ctc.PolarityOfMinEntries] > 0)
					{
						sumCycleTime += numAdditionalSwitchingPoints * ctc.CurrentCycleTimeInfo.PolaritySwitchingTime;

						if (MsxCount > 1)
							sumCycleTime *= 2;
					}

					if (sumCycleTime * 3 > ctc.AgcPeriodicPSCylceTime)
					{
						decimal minPolaritySwitches = Math.Ceiling(sumCycleTime / ctc.AgcPeriodicPSCylceTime);
						decimal minCycleTime = Math.Floor(sumCycleTime / cycleTime);
						decimal maxInjTime = MaxInjectTime > 0 ? (MaxInjectTime + 10) * MsxCount : cycleTime;
						decimal agcOverhead = Math.Min(MsxCount * 200M, maxInjTime);
						sumCycleTime += Math.Min(minPolaritySwitches, minCycleTime) * agcOverhead;
					}
				}
			}
			return sumCycleTime;
		}

		/// <summary>
		/// Always true.
		/// This node does not support collapsing even when it can not expand (hence is collapsed).
		/// It deliberately hides this feature to prevent confusion.
		/// </summary>
		/// <returns>True</returns>
		public override bool CanCollapse() { return true; }
		/// <summary>
		/// Always false.
		/// This node does not support collapsing even when it can not expand (hence is collapsed).
		/// It deliberately hides this feature to prevent confusion.
		/// </summary>
		/// <returns>False</returns>
		public override bool CanExpand() { return false; }
		public override bool AcceptsInCompound(IAction orphan) { return false; }
		public override IAction Parent
		{
			get { return base.Parent; }
			set
			{
				if (Parent != value)
				{
					UnlinkCloneSource();
					base.Parent = value;
					LinkCloneSource();
				}
			}
		}

		public override bool CanLinkTo(IAction parentCandidate)
		{
			QuantTargetedHcd_Fullscan experiment = parentCandidate as QuantTargetedHcd_Fullscan;
			if (experiment != null)
				return experiment.IsExperimentHead && experiment.PolarityCopy == null;
			else
				return base.CanLinkTo(parentCandidate);
		}

		/// <summary>
		/// True if this node is happy to accept a passed node when establishing a link.
		/// </summary>
		public override bool Accepts(INode orphan)
		{
			if (orphan == null)
				return false;
			QuantTargetedHcd_Fullscan p = orphan as QuantTargetedHcd_Fullscan;
			if (p != null)
			{
				if (PolarityCopy != null || p.PolarityCopy != null)
					return false;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Initializes a newly created instance after the default constructor was invoked.
		/// The parameters are filled with suitable default values.
		/// </summary>
		public override void New()
		{
			using (GetDelayedUpdate())
			{
				base.New();
				// parameter defaults set the desired default values
				HcdEnergies = new CollisionEnergies(InstrumentValues, new decimal[] { DefaultNce });
				Loop_Count = 1;
				MassRange.Set(150, 2500);
				if (HasD20)
					Resolution = 60000;
				else
					Resolution = 35000;
				AgcTarget = DefaultAgcTarget;
				MaxInjectTime = -1;
				DdMasterId = 0;
				IsolationRange.Start = InstrumentValues.IsolationWidthDummy;
				IsolationRange.End = InstrumentValues.QuantIsolationWidthDefault;
				Runtime.Set(0, InstrumentValues.MethodTimeMaximum);
				DefaultChargeState = 1;
				Inclusion = 1;
				TargetSorting = 0;

				ResetModified();
			}
		}

		/// <summary>
		/// The node's type this will appear in structure tree and node dialog headers.
		/// Typical values are "Experiment", "Ms" or "Method".
		/// </summary>
		public override string PublicName { get { return ExperimentName; } }

		/// <summary>
		/// Gets various descriptions for the object.
		/// </summary>
		/// <param name="description">The type of description required.</param>
		/// <returns>The requested description for the parent and its children.</returns>
		public override string Get(DescriptionType description)
		{
			switch (description)
			{
				case DescriptionType.Status:
				case DescriptionType.StatusEx:
					{
						StringBuilder builder = new StringBuilder();
						builder.Append("Parallel Reaction Monitoring");
						string multiplexing = "";
						if (description == DescriptionType.Status && MsxCount > 1)
							multiplexing = string.Format(" multiplexed {0} times", MsxCount);
						builder.Append(multiplexing);
						builder.Append(" requires an inclusion list");
						return builder.ToString();
					}

				case DescriptionType.Name:
					if (MsxCount > 1)
						return string.Format("{0} multiplexed {1} times", ExperimentName, MsxCount);
					break;
			}
			return base.Get(description);
		}

		protected override void DeserializeValues(ISerializationDictionary values)
		{
			base.DeserializeValues(values);
			IsolationRange.Start = InstrumentValues.IsolationWidthDummy; // keep backwards compatibility
			ISerializationAttributes sa;
			IsolationRange.End = values.RetrieveDecimal("Isolation_high", out sa, UnitsMz);
		}

		/// <summary>
		/// Invoked after the entire tree was deserialized.
		/// <para>
		/// This method is particularly well suited for:
		///		Hooking up events on other (already loaded) nodes seen as a "master node"
		///		Getting/linking to parent nodes that are not stored with the node.
		///	</para>
		/// <para>
		///	A return value of false indicates that the node is in an invalid state
		///	and that the method editor should simply drop it.
		///	A warning about an invalid node being ignored is optional.
		///	</para>
		/// </summary>
		public override bool FinishDeserialization()
		{
			base.FinishDeserialization();
			m_view.Recheck();

			LinkCloneSource();

			return true;
		}

		#region Cloning clone sources

		private void UnlinkCloneSource()
		{
			if (m_cloneSource != null)
			{
				QuantTargetedHcd_Fullscan source = m_cloneSource;
				m_cloneSource = null;
				if (source != null)
				{
					try
					{
						source.Disposing -= CloneSource_Disposing;
						source.ContentChanged -= CloneSource_ContentChanged;
					}
					catch { }
				}
			}
		}

		private void LinkCloneSource()
		{
			UnlinkCloneSource();
			QuantTargetedHcd_Fullscan source = Parent as QuantTargetedHcd_Fullscan;
			if (source != null && !InDeserialization)
			{
				source.Disposing += CloneSource_Disposing;
				source.ContentChanged += CloneSource_ContentChanged;
				m_cloneSource = source;
				CloneSource_ContentChanged(source);
			}
		}
		private void CloneSource_Disposing(object sender, EventArgs e)
		{
			UnlinkCloneSource();
			Toolbox.Destroy(this);
		}
		private void CloneSource_ContentChanged(QuantTargetedHcd_Fullscan master)
		{
			if (master == null || master != Parent)
			{
				UnlinkCloneSource();
				return;
			}
			master.CopyRelevantData(this, Relevant & ~PrometheusElements.MasterId); // synchronize all but MasterId
			Polarity = master.Polarity == InstrumentPolarity.Positive ? InstrumentPolarity.Negative : InstrumentPolarity.Positive; // actually synchronize the polarity
		}
		private void CloneSource_ContentChanged(object sender, EventArgs e)
		{
			CloneSource_ContentChanged(sender as QuantTargetedHcd_Fullscan);
		}

		#endregion // Cloning clone sources

		private void Range_Changed(object sender, EventArgs e)
		{
			if (InDeserialization)
				return;
			m_view.Recheck();
		}

		IRange IGanttItem.Runtime { get { return Toolbox.CreateRange(Runtime); } }

		public override void PaintLink(Graphics g, IActivityNode parent, IActivityNode child, Region region, decimal scale)
		{
			if (IsExperimentHead)
				base.PaintLink(g, parent, child, region, scale);
		}
		public override void PaintItem(Graphics g, IActivityNode node, Region region, decimal scale)
		{
			if (IsExperimentHead)
				base.PaintItem(g, node, region, scale);
		}
		public override void PaintIcon(Graphics g, IActivityNode node, IArea position, INodeVisualState state, decimal scale)
		{
			if (IsExperimentHead)
				base.PaintIcon(g, node, position, state, scale);
		}
	}
}
