/*
 * Defines the TopN full-scan experiment, a canned experiment that holds at most one TopN_MsMs
 * child and describes itself as "Top" followed by that child's loop count. The constructor fixes
 * the relevant elements, creates the view and subscribes to mass-range changes, which copy the
 * mass range into the isolation range; Dispose removes that subscription. A copy constructor
 * converts an instance of a subclass into this type, taking over its values and Guid and disposing
 * the source. TopN_Fullscan1 is a variant that drops DdSettings from its relevant elements and
 * serializes under its own XML name.
 */
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Management;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.Prometheus;
using System;
using System.Text;

namespace Brimerel.MethodEditor.Exactive.TopN
{
	internal class TopN_Fullscan1 : TopN_Fullscan2
	{
		internal TopN_Fullscan1(IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues)
		{
			// Clears only the DdSettings bit and keeps whatever the base constructor set.
			base.Relevant &= ~PrometheusElements.DdSettings;
		}

		protected override PrometheusAction CreateNewInstance()
		{
			// Overridden so that clones keep this subclass type and its XmlName.
			return new TopN_Fullscan1(Toolbox, InstrumentValues);
		}

		protected override string XmlName
		{
			get
			{
				return "TopN.1";
			}
		}
	}

	public class TopN_Fullscan : CannedExperiment
	{
		private TopN_FullscanView m_view;

		internal const string ExperimentName = "Full MS / dd-AIF (TopN)";

		internal const string Templates = "General";

		internal TopN_MsMs MsMs
		{
			get
			{
				// Returns null when no child is attached. Accepts admits one child, and only a
				// TopN_MsMs, so the cast of index 0 holds for children added through it.
				if (Children.Count == 0)
				{
					return null;
				}
				return (TopN_MsMs)Children[0];
			}
		}

		protected override string XmlName
		{
			get
			{
				return "TopN.3";
			}
		}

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
				return false;
			}
		}

		public override PrometheusElements Check
		{
			get
			{
				// Runtime and LoopCount remain relevant but are left out of checking.
				return base.Relevant & ~(PrometheusElements.Runtime | PrometheusElements.LoopCount);
			}
		}

		protected internal TopN_Fullscan(IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues, Resources.MethodFullMs_ddAif)
		{
			base.Relevant = (PrometheusElements.MasterId | PrometheusElements.Runtime | PrometheusElements.MassRange | PrometheusElements.IsolationRange | PrometheusElements.Resolution | PrometheusElements.AgcTarget | PrometheusElements.HcdEnergy | PrometheusElements.SourceEnergy | PrometheusElements.Polarity | PrometheusElements.MaxInjectTime | PrometheusElements.Microscans | PrometheusElements.SpectrumDataType);
			m_view = new TopN_FullscanView(this);
			((IChanged)MassRange).Changed += MassRange_Changed;
		}

		internal TopN_Fullscan(TopN_Fullscan source)
			: this(source.Toolbox, source.InstrumentValues)
		{
			// The source must be a subclass instance. It is disposed after copying, so the caller
			// must not use it afterwards.
			if (source.GetType() == GetType())
			{
				throw new ArgumentException("Parameter must be of a derived class type.", "source");
			}
			source.CopyTo(this);
			base.Guid = source.Guid;
			source.Dispose();
		}

		protected override void Dispose(bool disposeEvenManagedStuff)
		{
			if (disposeEvenManagedStuff)
			{
				// Any failure while unsubscribing is swallowed so that base disposal still runs.
				try
				{
					((IChanged)MassRange).Changed -= MassRange_Changed;
				}
				catch
				{
				}
			}
			base.Dispose(disposeEvenManagedStuff);
		}

		private void MassRange_Changed(object sender, EventArgs e)
		{
			// For example, setting the mass range to 300–1500 sets the isolation range to
			// 300–1500.
			IsolationRange.Set(MassRange);
		}

		protected override PrometheusAction CreateNewInstance()
		{
			return new TopN_Fullscan(Toolbox, InstrumentValues);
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
			// Only segments or templates may be parents.
			if (parentCandidate is ISegment || parentCandidate is ITemplate)
			{
				return true;
			}
			return false;
		}

		public override bool Accepts(INode orphan)
		{
			if (orphan == null)
			{
				return false;
			}
			// A second child is refused even when it is a TopN_MsMs.
			if (Children.Count > 0)
			{
				return false;
			}
			if (orphan is TopN_MsMs)
			{
				return true;
			}
			return false;
		}

		public override void New()
		{
			// Changes are batched, and ResetModified runs last so that fresh defaults do not count
			// as user edits.
			using (GetDelayedUpdate())
			{
				base.New();
				// A one-element decimal array yields a single collision energy of 0.
				HcdEnergies = new CollisionEnergies(InstrumentValues, new decimal[1]);
				AgcTarget = 3000000;
				MassRange.Set(200m, 2000m);
				IsolationRange.Set(MassRange);
				ResetModified();
			}
		}

		public override string PublicName
		{
			get
			{
				return ExperimentName;
			}
		}

		public override string Get(DescriptionType description)
		{
			StringBuilder stringBuilder = new StringBuilder();
			// Stays "N" unless the child's Loop_Count is positive. With Loop_Count 5, ToString
			// gives "…(Top5)" and Templatable or Pooled give "Top5", while Long always shows
			// "(TopN)".
			string text = "N";
			if (Children.Count > 0)
			{
				TopN_MsMs topN_MsMs = Children[0] as TopN_MsMs;
				if (topN_MsMs != null && topN_MsMs.Loop_Count > 0)
				{
					text = topN_MsMs.Loop_Count.ToString();
				}
			}
			switch (description)
			{
			case DescriptionType.Long:
			case DescriptionType.ToString:
				if (description == DescriptionType.Long)
				{
					text = "N";
				}
				stringBuilder.Append("Full MS scan followed by data dependent All Ion Fragmentation scans (Top");
				stringBuilder.Append(text);
				stringBuilder.Append(')');
				break;
			// Other description types are delegated to the base class.
			default:
				return base.Get(description);
			case DescriptionType.Templatable:
			case DescriptionType.Pooled:
				stringBuilder.Append("Top");
				stringBuilder.Append(text);
				break;
			}
			return stringBuilder.ToString();
		}
	}
}
