using System;
using System.Collections.Generic;

using System.Xml;

using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Generic;

using System.Drawing;



namespace Brimerel.MethodEditor.Deukalion.TMT
{
	/// <summary>
	/// Scan component for performing dependents MS2 scans.
	/// </summary>
	/// <remarks>
	/// A TMS scan consists of a parent datadependent component
	/// and this child (this child cannot exrcise data dependent
	/// scans itself).
	/// </remarks>
	internal class Tmt_MsMs : DeukalionAction
	{
		private Tmt_MsMsView m_view;


		/// <summary>
		/// Class constructor.
		/// </summary>
		/// <remarks>
		/// Performs all necessary initializations and instantiations.
		/// </remarks>
		internal Tmt_MsMs(Brimerel.MethodEditor.Link.Toolbox.IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues)
		{
			base.Relevant =
                    PrometheusElements.Runtime
                |   PrometheusElements.Polarity
                |   PrometheusElements.SourceEnergy
                |   PrometheusElements.DefaultChargeState
                |   PrometheusElements.Inclusion
                |   PrometheusElements.Exclusion
                |   PrometheusElements.Tags
                |   PrometheusElements.Microscans
                |   PrometheusElements.Resolution
                |   PrometheusElements.AgcTarget
                |   PrometheusElements.MaxInjectTime
                |   PrometheusElements.Loop_Count
                |   PrometheusElements.MsxCount
                |   PrometheusElements.IsolationRange
                |   PrometheusElements.IsolationOffset
                |   PrometheusElements.MassRange
                |   PrometheusElements.DdFirstMass
                |   PrometheusElements.HcdEnergy
                |   PrometheusElements.SteppedCollisionEnergy
                |   PrometheusElements.SpectrumDataType
                |   PrometheusElements.UnderfillRatio
                |   PrometheusElements.IntensityThresholdMinimum
                |   PrometheusElements.IntensityThresholdMaximum
                |   PrometheusElements.LcHoldoff
                |   PrometheusElements.ChargeExclusionMask
                |   PrometheusElements.MultipleChargeStates
                |   PrometheusElements.ChargeDetectionAlgorithm
                |   PrometheusElements.RequirePeptideIsodistance
                |   PrometheusElements.ExcludeIsotopes
                |   PrometheusElements.DynamicExclusion
                |   PrometheusElements.PickOtherIfIdle
                |   PrometheusElements.DdMasterId
                ;
			m_view = new Tmt_MsMsView(this);

			IsolationRange.Changed += new EventHandler(Range_Changed);

            // Runs before any parent is set, so at this point it only rechecks the view.
            Parent_ContentChanged();
        }


		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <remarks>
		/// <para>Performs a complete copy of the complete argument to this.</para>
		/// <para>It is crucial that there properties are carefully cloned
		/// not just the values themselves. The source object should be
		/// disposed to effectively complete a move if it is required (as
		/// is the cas in drag and drop processing for instance).</para>
		/// <para><see cref="PrometheusAction.Dispose"/> is called: this might or might not
		/// dispose of unmanaged operating system resources. In this Component
		/// there are none.</para>
		/// <para>On exit the <see cref="PrometheusAction.Guid"/> member must be the same
		/// as it was prior to the call.</para>
		/// </remarks>
		/// <param name="source">Object to copy.</param>
		internal Tmt_MsMs(Tmt_MsMs source)
			: this(source.Toolbox, source.InstrumentValues)
		{
			// Any instance whose runtime type is exactly Tmt_MsMs is rejected here, so this copy
			// constructor only completes for a source of a derived type.
			if (source.GetType() == GetType())
			{
				throw new ArgumentException("Parameter must be of a derived class type.", "source");
			}

			source.CopyTo(this);
			// The Guid is restored after CopyTo so the copy keeps the source's identity; the
			// source is then disposed so the copy acts as a move.
			Guid = source.Guid;
			source.Dispose();
		}


		/// <summary>
		/// Component object's destructor.
		/// </summary>
		/// <remarks>
		/// <para>The destructor should unwind anything that was built in
		/// the constructor and using any functionality that was not
		/// originally available through using object's Dispose method.
		/// The method call <see cref="SafeDispose"/> will call the destructor.</para>
		/// </remarks>
		/// <param name="disposeEvenManagedStuff">
		/// SafeDispose has been called -- Dispose managed members please.
		/// </param>
		protected override void Dispose(bool disposeEvenManagedStuff)
		{
			if (disposeEvenManagedStuff)
			{
				// Errors from removing the handler are swallowed so the rest of the dispose still
				// runs.
				try { IsolationRange.Changed -= new EventHandler(Range_Changed); }
				catch { }
			}
			base.Dispose(disposeEvenManagedStuff);
		}


		private void Range_Changed(object sender, EventArgs e)
		{
			// Events raised while values are being loaded do not trigger a view recheck.
			if (InDeserialization) { return; }
			m_view.Recheck();
		}


		private void Parent_ContentChanged()
		{
            // During deserialization the parent's values are not copied, so settings being loaded
            // are not overwritten; FinishDeserialization runs this again once loading is done.
            if (InDeserialization) { return; }

            if (m_view != null) { m_view.Recheck(); }

            // Only a Tmt_Fullscan parent supplies polarity and source energy; with any other
            // parent, or none, the current values stay.
            Tmt_Fullscan parent = Parent as Tmt_Fullscan;
            if (parent != null)
            {
				Polarity = parent.Polarity;
				SourceEnergy = parent.SourceEnergy;
			}
		}


		private void Parent_ContentChanged(object sender, EventArgs e)
		{
			Parent_ContentChanged();
		}
		#region CoreAction overrides
		protected override string XmlName
		{
			// The tag names this type in saved methods, so changing it stops older files from
			// loading.
			get { return "Tmt_MsMs.1"; }	// This Tag cannot change.
		}


		/// <summary>
		/// Generates the view object associated with this action. 
		/// </summary>
		/// <remarks><para>
		/// Example:<p>
		/// return new Fullscan_ZoomScanView(this);
		/// </p></para></remarks>
		/// <returns>The View object.</returns>
		public override IPrometheusActionView CoreView { get { return m_view; } }


		/// <summary>
		/// This step does not take its master id from the parent; SerializationPrepare instead
		/// stores the parent's MasterId as DdMasterId.
		/// </summary>
		protected override bool InheritParentsMasterId => false;


		/// <summary>
		/// Method used to determine the method's validity.
		/// </summary>
		/// <remarks>
		/// Return <see cref="PrometheusElements.None"/> if this action is
		/// valid.
		/// </remarks>
		/// <returns>The first invalide item or <see cref="PrometheusElements.None"/>
		///  if valid.
		/// </returns>
		public override PrometheusElements Check
		{
			get
			{
				// The check reports the relevant flags minus DdFirstMass and PeakProcessing, so
				// PeakProcessing, though relevant, is never reported here.
				return ((Relevant & ~PrometheusElements.DdFirstMass) & ~PrometheusElements.None);
			}
		}


		public override void CollectedFeatureRequirements(
			System.Collections.Generic.HashSet<string> requiredFeatures,
			System.Collections.Generic.HashSet<string> errorCausingFeatures)
		{
			base.CollectedFeatureRequirements(requiredFeatures, errorCausingFeatures);
			// An energy below 10 in the first entry, e.g. 8, marks the method as needing the
			// "LabileCompounds" feature; an empty list adds nothing.
			if (HcdEnergies.Count > 0 && HcdEnergies[0] < 10)
			{
				requiredFeatures.Add("LabileCompounds");
			}
		}


		/// <summary>
		/// Clones a new instance based on a Deep copy of __this__ instance
		/// including any GUI elements that may require cloning. The copy
		/// constructor should be called to achieve the copy.
		/// </summary>
		/// <returns>Independent clone of __this__ object.</returns>
		protected override PrometheusAction CreateNewInstance()
		{
			// A fresh instance built from the toolbox and instrument values; copying the values
			// into it is left to the caller.
			return new Tmt_MsMs(Toolbox, InstrumentValues);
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


		/// <summary>
		/// Only a TMT full scan (but not a full scan component) may be the parent.
		/// </summary>
		public override bool CanLinkTo(IAction parentCandidate)
		{
			if (parentCandidate == null)
			{
				return false;
			}
			// A Tmt_FullscanComponent also counts as a Tmt_Fullscan, so it has to be excluded
			// explicitly.
			if (parentCandidate is Tmt_Fullscan && !(parentCandidate is Tmt_FullscanComponent))
			{
				return true;
			}
			return false;
		}


		public override bool Accepts(INode orphan)
		{
			return false;
		}


		public override IAction Parent
		{
			get { return base.Parent; }
			set
			{
				// The handler is detached from the old parent before the base setter replaces it,
				// so an earlier parent no longer pushes its changes into this step.
				if (Parent != null)
				{
					((INode)Parent).ContentChanged -= new EventHandler(Parent_ContentChanged);
				}
				base.Parent = value;
				if (Parent != null)
				{
					((INode)Parent).ContentChanged += new EventHandler(Parent_ContentChanged);
					// A newly set parent at once passes its polarity and source energy to this
					// step without waiting for a content change.
					Parent_ContentChanged();
				}
			}
		}


		public override void Layout(IPosition upperLeft)
		{
			// The range from -1 to 0 gives the step no area on the layout, to match it not being
			// drawn.
			IRange empty = Toolbox.CreateRange(-1m, 0m);
			CoreBounds.RangeX = empty;
			CoreBounds.RangeY = empty;
			Bounds.RangeX = empty;
			Bounds.RangeY = empty;
		}


		/// <summary>
		/// Performs initializations for a new instance.
		/// </summary>
		/// <remarks><para>Example:<p>
		/// HcdEnergies = new Brimerel.MethodEditor.Generic.CollisionEnergies(InstrumentValues);
		/// </p></para></remarks>
		public override void New()
		{
			// The delayed update groups all default settings into one update, and ResetModified at
			// the end keeps a new step from showing as changed.
			using (GetDelayedUpdate())
			{
				base.New();

				HcdEnergies = new Brimerel.MethodEditor.Generic.CollisionEnergies(
					InstrumentValues, new[] { 32m });
				Resolution = 45000;
				AgcTarget = 100000;
				MaxInjectTime = 96;
				Loop_Count = 20;
				MassRange.Set(350, 1500);
				IsolationRange.Start = InstrumentValues.IsolationWidthDummy;
				IsolationRange.End = 0.7M;
				DdFirstMass = 110;
				SpectrumDataType = SpectrumDataType.Centroid;
                MinimumAgcTarget = 10000;
                // Bits 0, 1 and 6 to 9 are set, giving a mask value of 963.
                ChargeExclusionMask =
					1 << 9 |
					1 << 8 |
					1 << 7 |
					1 << 6 |
					1 << 1 |
					1 << 0;
				DynamicExclusion = 20;
				ChargeDetectionAlgorithm = ChargeDetectionAlgorithmType.Classic;
				ResetModified();
            }
        }
		#endregion // CoreAction overrides

        /// <summary>
        /// The default value for the normalized collision energy of a MS/MS scan.
        /// </summary>
        internal const decimal DefaultNce = 30M;


		/// <summary>
		/// The public name of the action
		/// </summary>
		/// <remarks>
		/// Changing the return value for a given version and customization
		/// implies updates and <b>is backwards in compatible</b>.
		/// Therefore do not modify unless there is a serious issue.
		/// </remarks>
		public override string PublicName
		{
			get
			{
				return "TMT MS\u00b2 component";
				}
		}


		/// <summary>
		/// Prepares an action for serialization based on the information
		/// available in the counter.
		/// </summary>
		/// <param name="counter">
		/// Knows about this objects cross-references. Retrieves
		/// the id of the reference and the name for stage 1 of
		/// a serialization/deserialization round trip.
		/// </param>
		public override void SerializationPrepare(ICounter counter)
		{
			base.SerializationPrepare(counter);
            Tmt_Fullscan tmtParent = this.Parent as Tmt_Fullscan;
			if (tmtParent != null)
			{
                // Only a Tmt_Fullscan parent sets DdMasterId; otherwise the value already held is
                // kept.
                DdMasterId = tmtParent.MasterId;
			}
		}


		/// <summary>
		/// Serializes this method action.
		/// </summary>
		/// <remarks>
		/// <para>Serializes this method action and this action depth.</para>
		/// <para>Implementation is specific to specializing types. In general
		/// the name of the type is using during the round trip. The <b>XmlName</b>
		/// is that name; changing it impacts backwards support. Serialization of values
		/// begins with a call to <b>SerializeValues</b>.</para>
		/// </remarks>
		/// <param name="parent">This action's parent in the Xml node.</param>
		public override XmlNode Serialize(XmlNode parent)
		{
            // Make sure we have back compatibility (before SID we serialized HcdEnergy
            // with a tag of -1).
			var saved = Relevant;
			// While energies exist, Ce is cleared from Relevant only for this call so the base
			// serializer leaves it out; the saved flags are put back right after.
			if (HcdEnergies.Count > 0)
			{
				Relevant &= ~PrometheusElements.None;
			}

			XmlNode node = base.Serialize(parent);
            Relevant = saved;
			return node;
		}


		/// <summary>
		/// Method that deserializes the values.
		/// </summary>
		/// <param name="values">All values to set.</param>
		protected override void DeserializeValues(ISerializationDictionary values)
		{
			base.DeserializeValues(values);
			// The isolation start is not read from the saved values; it is always reset to the
			// instrument's IsolationWidthDummy, and only the upper value comes from
			// "Isolation_high" in m/z.
			this.IsolationRange.Start = this.InstrumentValues.IsolationWidthDummy;
            ISerializationAttributes unused;
			this.IsolationRange.End = values.RetrieveDecimal("Isolation_high", out unused, UnitsMz);
		}


		/// <summary>
		/// Concludes by deserializing any final items (ie parent/child) as required.
		/// </summary>
		public override bool FinishDeserialization()
		{
			base.FinishDeserialization();
			Parent_ContentChanged();
			return true;
		}


		#region Painting methods
		public override void PaintLink(System.Drawing.Graphics g,
							IActivityNode parent, IActivityNode child,
							System.Drawing.Region region, decimal scale)
		{
			// MS² components do not paint.
		}


		/// <summary>
		/// Does not paint anything for this action.
		/// </summary>
		/// <param name="g">The graphics object to draw into.</param>
		/// <param name="node">Position information for this method element</param>
		/// <param name="region">
		/// The display region (in <b>actual</b> coordinates -- not equation position).
		/// </param>
		/// <param name="scale">Display scale</param>
		public override void PaintItem(Graphics g, IActivityNode node, Region region, decimal scale)
		{
			// MS² components do not paint.
		}


		/// <summary>
		/// Does not paint an icon for this action.
		/// </summary>
		/// <param name="g">The graphics object to draw into.</param>
		/// <param name="node">The action that houses the component specific information.</param>
		/// <param name="position">Requested area information.</param>
		/// <param name="state">The visual state.</param>
		/// <param name="scale">Scale at which to render the icons.</param>
		public override void PaintIcon(Graphics g, IActivityNode node,
										IArea position, INodeVisualState state, decimal scale)
		{
			// MS² components do not paint.
		}
		#endregion // Painting methods
    }
}
