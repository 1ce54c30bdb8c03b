using System;
using System.Text;
using System.Collections.Generic;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;


namespace Brimerel.MethodEditor.Deukalion.TargetedSim
{
	// ==========================================================================================
	//  TgtSimFullscan 
	// ==========================================================================================
	/// <summary>
	/// The master object.
	/// </summary>
	internal class TargetedSimFullscan : CannedExperiment
	{
		// *******************************************************************************
		// Fields
		// *******************************************************************************
		#region fields and constants

		private TargetedSimFullscanView m_view;
		/// <summary>
		/// Shown as PublicName and used as the Name text, which gets the multiplex count added when
		/// MsxCount is above 1.
		/// </summary>
		internal const string ExperimentName = "Targeted-SIM";
		internal const string Templates = "General";

		#endregion



		#region constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="toolbox">Toolbox object (to get a view, ...)</param>
		/// <param name="instrumentValues">Instrument dependent Limits</param>
		internal TargetedSimFullscan(IToolbox toolbox, InstrumentValues instrumentValues) : base (toolbox, instrumentValues, Brimerel.Prometheus.Resources.MethodTargetedSimFullMs)
		{
			// These are the elements this experiment uses. Check reports the same set without
			// DdMasterId, and TargetedSimFullscan1 clears SpectrumDataType after this constructor has
			// run.
			Relevant = PrometheusElements.MasterId | PrometheusElements.Runtime | PrometheusElements.MassRange | PrometheusElements.IsolationRange
				     | PrometheusElements.Resolution | PrometheusElements.AgcTarget | PrometheusElements.HcdEnergy | PrometheusElements.SourceEnergy
			              | PrometheusElements.Polarity | PrometheusElements.MaxInjectTime | PrometheusElements.Microscans | PrometheusElements.Loop_Count
				        | PrometheusElements.MsxCount | PrometheusElements.Inclusion | PrometheusElements.DdMasterId | PrometheusElements.SpectrumDataType
				        | PrometheusElements.TargetSorting | PrometheusElements.MsxCountSuggestion | PrometheusElements.IsolationOffset;

			// The view must exist before the handlers below are attached, because Range_Changed
			// calls into it.
			m_view = new TargetedSimFullscanView(this);

			// catch changes to ranges
			MassRange.Changed     += Range_Changed;
			// Both ranges share one handler. The isolation window bounds depend on the mass range
			// width, so a change to either range needs a recheck.
			IsolationRange.Changed += Range_Changed;
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="source">source object to copy from (must be derived and has to dispose consumed master)</param>
		internal TargetedSimFullscan(TargetedSimFullscan source) : this (source.Toolbox, source.InstrumentValues)
		{
			// Only conversion between different concrete types is allowed. A source of exactly
			// this object's runtime type throws.
			if (source.GetType() == GetType())
				throw new ArgumentException("Parameter must be of a derived class type.", "source");

			// value copy
			source.CopyTo(this);
			// Guid is assigned after CopyTo so the new object keeps the source's identity.
			Guid = source.Guid;
			// The source is consumed here. Disposing it also detaches its range handlers, so the
			// caller must not use it again.
			source.Dispose();
		}


		/// <summary>
		/// Dispose.
		/// </summary>
		/// <param name="disposeEvenManagedStuff">dispose even managed references</param>
		protected override void Dispose(bool disposeEvenManagedStuff)
		{
			if (disposeEvenManagedStuff)
			{
				// A failure while detaching is swallowed so that base.Dispose below still runs.
				try
				{
					// unregister
					MassRange.Changed -= Range_Changed;
					IsolationRange.Changed -= Range_Changed;
				}
				catch
				{
					// ignore
				}
			}
			base.Dispose(disposeEvenManagedStuff);
		}



		/// <summary>received status change notification</summary>
		private void Range_Changed(object sender, EventArgs e)
		{
			// While loading, the ranges arrive one value at a time and would be clamped against
			// incomplete data. FinishDeserialization runs a single Recheck instead.
			if (InDeserialization)
				return;

			m_view.Recheck();
		}
		#endregion






		#region abstracts and overrides
		/// <summary>
		/// XML tag
		/// </summary>
		protected override string XmlName { get { return "TargetedSimFullscan.4"; } }



		/// <summary>The one-and-only view the object permits</summary>
		public override IPrometheusActionView CoreView { get { return m_view; } }


		/// Stop master id cascade.
		protected override bool InheritParentsMasterId { get { return false; } }


		/// <summary>Declare checks of the scan</summary>
		public override PrometheusElements Check { get { return base.Relevant & ~PrometheusElements.DdMasterId; } }


		/// <summary>
		/// Create a new instance of the same object type.
		/// </summary>
		/// <returns>A new instance</returns>
		protected override PrometheusAction CreateNewInstance()
		{
			return new TargetedSimFullscan(Toolbox, InstrumentValues);
		}


		/// <summary>
		/// Look for validation issue relating to CFR 21.
		/// Reports an empty inclusion list.
		/// </summary>
		/// <param name="desired">Desired CFR21 state (i.e. what to we want to see?).</param>
		/// <param name="items">List to a well-defined list.</param>
		/// <param name="reset">Resets the state.</param>
		public override void GetStorageState(Cfr21Entry.Type desired, IList<Cfr21Entry> items, Cfr21Entry.Type reset)
		{
			if ((desired & Cfr21Entry.Type.INCOMPLETE_SETTING) != 0)
			{
				// If there is no enclosing method or no inclusion table, this gives null and
				// nothing is reported.
				var im = NodeTools.FindLeaf<ITableInclusion>(Toolbox.FindUp<IMethod>(this));
				if (im != null && im.DataRows < 1)
				{
					// This is the address of the Inclusion property. The ".General." segment
					// matches that property's category in the view.
					var where = Get(DescriptionType.Addressing) + ".General." + SummaryHelperInvariant.GetName(typeof(TargetedSimFullscanView), "Inclusion");
					items.Add(new Cfr21Entry(Cfr21Entry.Type.INCOMPLETE_SETTING, "Inclusion list is empty", where));
				}
			}
			base.GetStorageState(desired, items, reset);
		}
		#endregion







		#region toolbox interaction

		/// <summary>
		/// Decide whether this instance is collapsible at all.
		/// This applies to all records that describe a scanning activity.
		/// </summary>
		/// <returns>boolean</returns>
		public override bool CanCollapse() { return true; }



		/// <summary>
		/// Decide whether this instance is expandable at all.
		/// This applies to all records that describe an action.
		/// </summary>
		/// <remarks>We could always allow if converter checks at conversion time!</remarks>
		/// <returns>boolean</returns>
		public override bool CanExpand() { return false; }



		/// <summary>
		/// Decide whether a certain item is accepted.
		/// This applies to all records.
		/// </summary>
		/// <param name="orphan">Child candidate</param>
		/// <returns>boolean</returns>
		public override bool AcceptsInCompound(IAction orphan)
		{
			return false;
		}




		/// <summary>
		/// Decide whether this instance can be linked to a certain parent candidate
		/// i.e. whether <c>this</c> is an accepted child.
		/// This applies to all records.
		/// </summary>
		/// <param name="parentCandidate">Parentcandidate.</param>
		/// <returns>boolean</returns>
		public override bool CanLinkTo(IAction parentCandidate)
		{
			return base.CanLinkTo(parentCandidate);
		}




		/// <summary>
		/// Decide whether a certain infrastructure item is accepted.
		/// This applies to all experiments only.
		/// </summary>
		/// <param name="orphan">Child candidate</param>
		/// <returns>True or null</returns>
		public override bool Accepts(INode orphan)
		{
			return false;
		}
		#endregion




		#region New Experiment

		/// <summary>
		/// Create a new one.
		/// </summary>
		public override void New()
		{
			using (GetDelayedUpdate())
			{
				base.New();

					HcdEnergies              = new CollisionEnergies(InstrumentValues, new Decimal[] { 0 });
					// The view shows Inclusion read-only, so new methods start with the list
					// switched on.
					Inclusion		         = (int)OnOffType.On;
					UnderfillRatio           = 0;
					DynamicExclusion         = 0;
					Loop_Count               = 1;
					// Outside deserialization each range change runs Recheck, so the isolation
					// window is clamped against this 150 to 2000 range (width 1850).
					MassRange.Set(150, 2000);
					AgcTarget                = 50000;
					DdMasterId               = 0;
					// Only End holds the isolation window the view edits. Start is set to
					// IsolationWidthDummy here and again on load.
					IsolationRange.Start     = InstrumentValues.IsolationWidthDummy;
					IsolationRange.End       = InstrumentValues.IsolationWidthDefault;
					TargetSorting			 = 0;
					AutoMsxDetectMassRange	 = 0;


				// Called last, inside the delayed update, so assigning the defaults does not leave
				// a fresh method marked as modified.
				ResetModified();
			}
		}
		#endregion



		#region property grid

		/// <summary>
		/// Get the Showable type name.
		/// </summary>
		/// <returns>string</returns>
		public override string PublicName { get { return ExperimentName; } }



		/// <summary>
		/// Get the Human Readable Text.
		/// </summary>
		/// <param name="description">Type of texzt requested</param>
		/// <returns>string</returns>
		public override string Get(DescriptionType description)
		{
			switch (description)
			{
				case DescriptionType.Content:
				case DescriptionType.Tooltip:
					var sb = new StringBuilder();
					sb.Append("Targeted Single Ion Monitoring");
					// With MsxCount 3 this gives "Targeted Single Ion Monitoring multiplexed 3
					// times with optional HCD requires an inclusion list". At 1 the middle phrase
					// is dropped.
					if (MsxCount > 1)
						sb.AppendFormat(" multiplexed {0} times", MsxCount);
					sb.Append(" with optional HCD requires an inclusion list");
					return sb.ToString();

				case DescriptionType.Name:
					// Only a multiplexed scan gets its own name, e.g. "Targeted-SIM multiplexed 3
					// times". Otherwise the base text is returned.
					if (MsxCount > 1)
						return string.Format("{0} multiplexed {1} times", ExperimentName, MsxCount);
					break;
			}
			return base.Get(description);
		}
		#endregion






		#region (De)serialization
		/// <summary>
		/// Deserialize
		/// </summary>
		/// <param name="values">parsed data</param>
		protected override void DeserializeValues(ISerializationDictionary values)
		{
			base.DeserializeValues(values);

			// some migration	
			IsolationRange.Start = InstrumentValues.IsolationWidthDummy;
			// Start is reset whatever the file holds, and End is read from Isolation_high in m/z.
			// Range_Changed skips these writes, so clamping waits for FinishDeserialization.
			ISerializationAttributes denominator;
			IsolationRange.End = values.RetrieveDecimal("Isolation_high", out denominator, UnitsMz);
		}



		/// <summary>
		/// Deserialization called once all data have been pulled into the model graph.
		/// </summary>
		public override bool FinishDeserialization()
		{
			// deserialize this first (base may inform our view!)
			base.FinishDeserialization();

			// rectify
			m_view.Recheck();
			// Base runs first because it may notify the view. The recheck then clamps the loaded
			// isolation window and offset.
			return true;
		}
		#endregion
	}
}
