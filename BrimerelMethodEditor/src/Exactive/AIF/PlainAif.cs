/*
 * Defines the AIF canned experiment, whose description is All Ion Fragmentation of the whole scan
 * range. The constructor fixes the relevant elements, builds the property view and ties the
 * isolation range to the mass range through the Changed event, which Dispose detaches again. New
 * fills in defaults inside one delayed update. The link rules let the experiment sit only under a
 * segment or template and accept no children.
 */
namespace Brimerel.MethodEditor.Exactive.AIF
{
	using Brimerel.MethodEditor.Generic;
	using Brimerel.MethodEditor.Generic.Reporter;
	using Brimerel.MethodEditor.Link;
	using Brimerel.MethodEditor.Link.Toolbox;

	public class PlainAif : CannedExperiment
	{
		private readonly PlainAifView m_view;
		internal const string ExperimentName = "AIF";
		internal const string Templates = "General";

		protected internal PlainAif(IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues, Brimerel.Prometheus.Resources.MethodAif)
		{
			// Check returns this same set, and PlainAif1 clears SpectrumDataType from it after
			// this constructor runs.
			Relevant = PrometheusElements.Runtime
			           | PrometheusElements.MassRange
			           | PrometheusElements.IsolationRange
			           | PrometheusElements.Resolution
			           | PrometheusElements.AgcTarget
			           | PrometheusElements.HcdEnergy
			           | PrometheusElements.SourceEnergy
			           | PrometheusElements.Polarity
			           | PrometheusElements.MaxInjectTime
			           | PrometheusElements.Microscans
			           | PrometheusElements.SteppedCollisionEnergy
			           | PrometheusElements.DefaultChargeState
			           | PrometheusElements.SpectrumDataType;
			m_view = new PlainAifView(this);
			// From here on, every change of MassRange is copied into IsolationRange.
			MassRange.Changed += MassRange_Changed;
		}

		protected override void Dispose(bool disposeEvenManagedStuff)
		{
			if (disposeEvenManagedStuff)
			{
				try
				{
					// Any exception while detaching is swallowed so that base disposal still runs.
					MassRange.Changed -= MassRange_Changed;
				}
				catch
				{
				}
			}
			base.Dispose(disposeEvenManagedStuff);
		}

		private void MassRange_Changed(object sender, System.EventArgs e)
		{
			IsolationRange.Set(MassRange);
		}

		protected override string XmlName
		{
			get { return "Aif.2"; }
		}

		public override IPrometheusActionView CoreView
		{
			get { return m_view; }
		}

		protected override bool InheritParentsMasterId
		{
			get { return false; }
		}

		public override PrometheusElements Check
		{
			get { return Relevant; }
		}

		protected override PrometheusAction CreateNewInstance()
		{
			// A copy gets the same toolbox and instrument values but builds its own view and
			// subscribes its own handler.
			return new PlainAif(Toolbox, InstrumentValues);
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

		public override bool CanLinkTo(IAction parentCandidate)
		{
			if (parentCandidate == null)
			{
				return false;
			}
			// Null and every other kind of action are refused as parents.
			if (parentCandidate is ISegment || parentCandidate is ITemplate)
			{
				return true;
			}
			return false;
		}

		public override bool Accepts(INode orphan)
		{
			return false;
		}

		public override void New()
		{
			using (GetDelayedUpdate())
			{
				// Defaults are an AGC target of 3000000, a scan range of 80 to 1200 with the
				// isolation range copied from it, and charge state 1. ResetModified runs last so
				// that these settings count as unmodified.
				base.New();
				AgcTarget = 3000000;
				MassRange.Set(80m, 1200m);
				IsolationRange.Set(MassRange);
				this.DefaultChargeState = 1;
				ResetModified();
			}
		}

		public override string PublicName
		{
			get { return ExperimentName; }
		}

		public override string Get(DescriptionType description)
		{
			if (description == DescriptionType.Short || description == DescriptionType.Long)
			{
				return "All Ion Fragmentation of whole scan range";
			}
			return base.Get(description);
		}
	}
}
