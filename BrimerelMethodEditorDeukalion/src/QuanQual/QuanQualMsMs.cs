/*
 * Models the MS/MS child of a targeted-SIM / dd-MS² parent scan, which has no drawn shape and
 * accepts no children of its own. It links only under a QuanQualFullscan. Each time that parent's
 * content changes, the child asks its view to recheck and copies the parent's polarity and source
 * energy. Isolation range changes also trigger the recheck. Serialization records the parent's
 * MasterId, restores the fixed isolation start and re-inherits from the parent once loading
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Brimerel.MethodEditor.Deukalion.Editors;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Deukalion.QuanQual
{
	/// <summary>
	/// MS/MS child scan
	/// </summary>
	internal class QuanQualMsMs: DeukalionAction
	{
		#region Constants

		/// <summary>
		/// Default NCE value
		/// </summary>
		internal const decimal DefaultNce = 35;

		#endregion
		#region Fields
		#region Instance State

		/// <summary>
		/// Created in the constructor before any handler can call Recheck on it.
		/// </summary>
		private QuanQualMsMsView m_view;

		#endregion

		#endregion
		#region Constructor

		internal QuanQualMsMs( IToolbox toolbox, InstrumentValues instrumentValues) :
			base( toolbox, instrumentValues)
		{
			// Flags the elements this scan takes part in; Check reuses them minus one flag.
			Relevant= PrometheusElements.Runtime | PrometheusElements.Polarity | PrometheusElements.SourceEnergy | PrometheusElements.DefaultChargeState |
				PrometheusElements.Inclusion | PrometheusElements.Microscans | PrometheusElements.Resolution | PrometheusElements.AgcTarget |
				PrometheusElements.MaxInjectTime | PrometheusElements.Loop_Count | PrometheusElements.MsxCount | PrometheusElements.IsolationRange |
				PrometheusElements.IsolationOffset | PrometheusElements.DdFirstMass | PrometheusElements.HcdEnergy | PrometheusElements.SteppedCollisionEnergy |
				PrometheusElements.SpectrumDataType | PrometheusElements.UnderfillRatio | PrometheusElements.IntensityThresholdMinimum | PrometheusElements.IntensityThresholdMaximum |
				PrometheusElements.LcHoldoff | PrometheusElements.ChargeExclusionMask | PrometheusElements.MultipleChargeStates | PrometheusElements.RequirePeptideIsodistance |
				PrometheusElements.ExcludeIsotopes | PrometheusElements.DynamicExclusion | PrometheusElements.DdMasterId;
			// The view must exist before the Parent_ContentChanged call on the next line,
			// otherwise Recheck is skipped.
			m_view= new QuanQualMsMsView( this);
			Parent_ContentChanged();
			IsolationRange.Changed += Range_Changed;
		}

		/// <summary>
		/// Creates a copy of a not-yet-disposed action
		/// </summary>
		/// <param name="source">Source</param>
		internal QuanQualMsMs( QuanQualMsMs source)
			: this( source.Toolbox, source.InstrumentValues)
		{
			// Throws when the source's runtime type equals this instance's runtime type; otherwise
			// its values and Guid are copied and the source is disposed.
			if (source.GetType() == base.GetType())
			{
				throw new ArgumentException(
					"Parameter must be of a derived class type.", "source");
			}
			source.CopyTo( this);
			Guid = source.Guid;
			source.Dispose();
		}

		#endregion
		#region Methods

		protected override void Dispose( bool disposeEvenManagedStuff)
		{
			if (disposeEvenManagedStuff)
			{
				// Unhooks the isolation range handler; any exception during the unhook is
				// swallowed so base disposal still runs.
				try {
					IsolationRange.Changed -= Range_Changed;
				} catch {}
			}
			base.Dispose( disposeEvenManagedStuff);
		}

		private void Range_Changed( object sender, EventArgs e)
		{
			// No recheck while values are still being loaded; FinishDeserialization catches up
			// afterwards.
			if (InDeserialization) { return; }
			m_view.Recheck();
		}

		private void Parent_ContentChanged()
		{
			if (InDeserialization) { return; }
			if (m_view != null) // May be called from base constructor
			{
				m_view.Recheck();
			}
			QuanQualFullscan parent= // in case this ends up as orphan
				(Parent as QuanQualFullscan);
			if (parent != null)
			{
				// Polarity and source energy always follow the parent; nothing is copied when the
				// parent is not a QuanQualFullscan.
				Polarity = parent.Polarity;
				SourceEnergy = parent.SourceEnergy;
			}
		}

		private void Parent_ContentChanged( object sender, EventArgs e)
		{
			Parent_ContentChanged();
		}

		#endregion
		#region Properties

		protected override string XmlName { get { return ("QuanQualMsMs.4"); } }

		public override IPrometheusActionView CoreView
		{
			get { return m_view; }
		}

		/// <summary>
		/// Override to answer IAction.CompoundMasterId handling
		/// </summary>
		protected override bool InheritParentsMasterId
		{
			get { return false; }
		}

		public override PrometheusElements Check
		{
			// Choose_MS1_Or_MS2 is never checked for this child.
			get { return (Relevant & ~PrometheusElements.Choose_MS1_Or_MS2); }
		}

		public override void CollectedFeatureRequirements(
			HashSet<string> requiredFeatures, HashSet<string> errorCausingFeatures)
		{
			base.CollectedFeatureRequirements(
				requiredFeatures, errorCausingFeatures);
			const string labileCompounds= "LabileCompounds";
			// For example, a first HCD energy of 8 requires the LabileCompounds feature, while the
			// default of 35 does not; an empty energy list adds nothing.
			if ((HcdEnergies.Count > 0) && (HcdEnergies[0] < 10))
			{
				requiredFeatures.Add( labileCompounds);
			}
		}

		#endregion
		#region INodeEditor

		protected override PrometheusAction CreateNewInstance()
		{
			return new QuanQualMsMs(Toolbox, InstrumentValues);
		}

		public override bool CanCollapse() { return true; }
		public override bool CanExpand() { return false; } // May obscure information when analyst is at top level view

		/// <summary>
		/// Tells if a certain orphaned IAction or ILookUp instance might be durably consumed
		/// </summary>
		/// <param name="orphan">IAction or ILookUp instance to question</param>
		/// <returns>True if durably consumable outside a compound</returns>
		public override bool AcceptsInCompound( IAction orphan)
		{
			return false;
		}

		/// <summary>
		/// Only a QuanQualFullscan is a valid parent; null and any other type return false.
		/// </summary>
		public override bool CanLinkTo( IAction parentCandidate)
		{
			if (parentCandidate == null) { return false; }
			if (parentCandidate is QuanQualFullscan) { return true; }
			return false;
		}

		/// <summary>
		/// Tells whether an un-adopted INode will be understood as child
		/// </summary>
		/// <param name="orphan">Un-adopted INode to ask</param>
		/// <returns>Whether this INode accepts the other INode to become a child</returns>
		public override bool Accepts( INode orphan) { return false; }

		public override IAction Parent
		{
			get
			{
				return (base.Parent);
			}
			set
			{
				// The handler is removed from the old parent before the switch, so a moved child
				// stops reacting to its former parent.
				if (Parent != null)
				{
					Parent.ContentChanged -= Parent_ContentChanged;
				}
				base.Parent = value;
				if (Parent != null)
				{
					Parent.ContentChanged += Parent_ContentChanged;
					Parent_ContentChanged(); // Force very first inheritance run
				}
			}
		}

		public override void Layout( IPosition upperLeft)
		{
			// All four bound ranges get the same range built from -1 and 0, and the paint methods
			// below draw nothing.
			IRange emptySize= Toolbox.CreateRange( -1, 0);
			CoreBounds.RangeX= emptySize;
			CoreBounds.RangeY= emptySize;
			Bounds.RangeX= emptySize;
			Bounds.RangeY= emptySize;
		}

		#endregion
		#region IMutable

		public override void New()
		{
			// All defaults are set inside one delayed update, and the modified state is reset at
			// the end.
			using (GetDelayedUpdate())
			{
				base.New();
				HcdEnergies= new CollisionEnergies( InstrumentValues, new[] { DefaultNce });
				// Each default resolution is one of the choices offered by the matching resolution
				// property.
				if (HasD20)
				{
					Resolution = 60000;
				}
				else
				{
					Resolution = 35000;
				}
				AgcTarget= 200000;
				MaxInjectTime = 100;
				Inclusion= 1;
				Loop_Count= 5;
				// The start is always the instrument's placeholder width; only End holds the
				// user-visible isolation width.
				IsolationRange.Start= InstrumentValues.IsolationWidthDummy;
				IsolationRange.End= InstrumentValues.IsolationWidthDefault;
				ResetModified();
			}
		}

		public override string PublicName
		{
			get { return ("Targeted-SIM / dd-MS² MS² component"); }
		}

		#endregion
		#region ISerializable

		public override void SerializationPrepare( ICounter counter)
		{
			base.SerializationPrepare( counter);
			QuanQualFullscan parent= (Parent as QuanQualFullscan);
			if (parent != null)
			{
				// Stores the parent's MasterId as DdMasterId before writing, to link this child
				// with its parent.
				DdMasterId= parent.MasterId;
			}
		}

		protected override void DeserializeValues( ISerializationDictionary values)
		{
			base.DeserializeValues( values);
			// Start is not read back but reset to the placeholder width; End is read from
			// "Isolation_high" in m/z.
			IsolationRange.Start= InstrumentValues.IsolationWidthDummy;
			ISerializationAttributes isolationHighAttributes;
			IsolationRange.End = values.RetrieveDecimal( "Isolation_high", out isolationHighAttributes, UnitsMz);
		}

		public override bool FinishDeserialization()
		{
			base.FinishDeserialization();
			// Base finishing runs first, so inheritance from the parent and the view recheck
			// happen with the loaded values.
			Parent_ContentChanged();
			return (true);
		}

		#endregion
		#region IGraphical

		public override void PaintLink( Graphics g,
			IActivityNode parent, IActivityNode child, Region region, decimal scale) { }

		public override void PaintItem( Graphics g,
			IActivityNode node, Region region, decimal scale)
		{
		}

		public override void PaintIcon( Graphics g,
			IActivityNode node, IArea position, INodeVisualState state,
			decimal scale)
		{
		}

		#endregion
	}
}
