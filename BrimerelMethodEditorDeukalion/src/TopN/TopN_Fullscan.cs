/*
 * Implements the full scan node of a Full MS / dd-MS² TopN experiment. The node accepts at most
 * one child, the TopN_MsMs step, whose loop count and MSx count drive the node's image and
 * description. It can also hold compound components that add scan ranges; SetCompoundChildren
 * grows or shrinks these through the toolbox. The isolation range follows the mass range through a
 * change handler that is subscribed at construction and removed on disposal. New instances and
 * components come from virtual factory methods, so derived classes can substitute their own types.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Deukalion.TopN
{
	#region TopN_Fullscan

	internal class TopN_Fullscan : CannedExperiment
	{
		private TopN_FullscanView m_view;

		/// <summary>
		/// Display name returned by PublicName.
		/// </summary>
		internal const string ExperimentName = "Full MS / dd-MS² (TopN)";
		internal const string Templates = "General";


		#region Constructors

		internal TopN_Fullscan(IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues, null)
		{
			Relevant =
				PrometheusElements.MasterId |
				PrometheusElements.Runtime |
				PrometheusElements.MassRange |
				PrometheusElements.IsolationRange |
				PrometheusElements.Resolution |
				PrometheusElements.AgcTarget |
				PrometheusElements.MaxInjectTime |
				PrometheusElements.HcdEnergy |
				PrometheusElements.SourceEnergy |
				PrometheusElements.Polarity |
				PrometheusElements.Microscans |
				PrometheusElements.SpectrumDataType |
				PrometheusElements.DdSettings |
				0;

			m_view = new TopN_FullscanView(this);

			MassRange.Changed += MassRange_Changed;
		}

		/// <summary>
		/// Converts another node into this type. The source must differ in runtime type from the
		/// new object, or an ArgumentException is thrown. The source's data and Guid are taken
		/// over, and the source is disposed, so it must not be used afterwards.
		/// </summary>
		internal TopN_Fullscan(TopN_Fullscan source)
			: this(source.Toolbox, source.InstrumentValues)
		{
			if (source.GetType() == GetType())
				throw new ArgumentException("Parameter must be of a derived class type.", "source");

			source.CopyTo(this);

			Guid = source.Guid;

			source.Dispose();
		}

		#endregion


		/// <summary>
		/// Each step is wrapped so that a failure in one still lets the others and the base
		/// disposal run. The cached images are cleared before they are disposed.
		/// </summary>
		protected override void Dispose(bool disposeEvenManagedStuff)
		{
			if (disposeEvenManagedStuff)
			{
				try
				{
					MassRange.Changed -= MassRange_Changed;
				}
				catch
				{
				}

				Image image;

				try
				{
					image = m_standardImage;

					m_standardImage = null;

					if (image != null)
					{
						image.Dispose();
					}
				}
				catch
				{
				}

				try
				{
					image = m_multipleInstancesImage;

					m_multipleInstancesImage = null;

					if (image != null)
					{
						image.Dispose();
					}
				}
				catch
				{
				}
			}
			base.Dispose(disposeEvenManagedStuff);
		}

		/// <summary>
		/// Keeps the isolation range equal to the mass range whenever the mass range changes.
		/// </summary>
		private void MassRange_Changed(object sender, EventArgs e)
		{
			IsolationRange.Set(MassRange);
		}

		/// <summary>
		/// Overridden in derived classes to create their own component type.
		/// </summary>
		protected virtual TopN_FullscanComponent CreateComponent()
		{
			return new TopN_FullscanComponent(Toolbox, InstrumentValues);
		}

		/// <summary>
		/// Negative counts become 0. Extra components are destroyed starting from the last one, and
		/// missing ones are created from this node's relevant data and linked as compound children.
		/// A full redraw is requested only when components were added. For example, going from 3 to
		/// 1 destroys indices 2 and 1 with no full redraw, while going from 1 to 3 creates two and
		/// redraws fully.
		/// </summary>
		internal void SetCompoundChildren(int count)
		{
			count = Math.Max(count, 0);

			int oldCount = CompoundChildren.Count;

			for (int i = oldCount - 1; i >= count; --i)
				Toolbox.Destroy(CompoundChildren[i]);

			// if the number of components changed (add), everything has to be redrawn

			bool full = false;

			for (int i = oldCount; i < count; ++i)
			{
				full = true;

				TopN_FullscanComponent component = CreateComponent();

				CopyRelevantData(component);

				Toolbox.EstablishLink(this, component, true);
			}

			FireContentChanged();

			Toolbox.SelectionUpdated(full);
		}

		/// <summary>
		/// The first child, or null when there is none; Accepts allows only a TopN_MsMs as the
		/// single child.
		/// </summary>
		internal TopN_MsMs MsMs
		{
			get
			{
				if (this.Children.Count == 0)
				{
					return null;
				}
				else
				{
					return (TopN_MsMs)this.Children[0];
				}
			}
		}

		public override bool IsUsingLetterbox
		{
			get
			{
				if ((MsMs != null) && (MsMs.MultipleChargeStates != MultipleChargeStatesType.All))
				{
					return true;
				}
				return base.IsUsingLetterbox;
			}
		}

		private Image m_standardImage;
		private Image m_multipleInstancesImage;

		/// <summary>
		/// The multiple-instances image is used when MsxCount times Loop_Count exceeds 1. For
		/// example, 1 × 5 gives 5 and selects it, while 1 × 1 keeps the standard image. Each image
		/// is fetched once and cached until disposal.
		/// </summary>
		public override Image Image
		{
			get
			{
				TopN_MsMs msms = MsMs;
				if (msms != null)
				{
					if (msms.MsxCount * msms.Loop_Count > 1)
					{
						// 'multiple MSns to be performed per cycle'-image

						if (m_multipleInstancesImage == null)
						{
							m_multipleInstancesImage = Brimerel.Prometheus.Resources.MethodTopNs;
						}

						return m_multipleInstancesImage;
					}
				}

				// 'single MSms-to-be-performed per cycle'-image

				if (m_standardImage == null)
				{
					m_standardImage = Brimerel.Prometheus.Resources.MethodTopN;
				}

				return m_standardImage;
			}
		}

		protected override String XmlName
		{
			get
			{
				return "TopN.4";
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

		/// <summary>
		/// Validation covers every relevant element except MasterId.
		/// </summary>
		public override PrometheusElements Check
		{
			get
			{
				return
					Relevant & ~PrometheusElements.MasterId;
			}
		}

		protected override PrometheusAction CreateNewInstance()
		{
			return new TopN_Fullscan(Toolbox, InstrumentValues);
		}

		public override Boolean CanCollapse()
		{
			return true;
		}

		public override Boolean CanExpand()
		{
			return false;
		}

		/// <summary>
		/// Accepts the base component type and any class derived from it.
		/// </summary>
		public override Boolean AcceptsInCompound(IAction orphan)
		{
			if (orphan == null)
			{
				return false;
			}

			if (orphan is TopN_FullscanComponent)
			{
				return true;
			}

			return false;
		}

		public override Boolean CanLinkTo(IAction parentCandidate)
		{
			return base.CanLinkTo(parentCandidate);
		}

		public override Boolean Accepts(INode orphan)
		{
			if (orphan == null)
			{
				return false;
			}

			// Once a child exists, no further child is accepted.
			if (Children.Count > 0)
				return false;

			if (orphan is TopN_MsMs)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Runs inside a delayed update so the defaults are applied as one change. ResetModified
		/// clears the modified state, so these defaults do not count as user edits.
		/// </summary>
		public override void New()
		{
			using (GetDelayedUpdate())
			{
				base.New();

				// deviation from Standard.. ID/TS virtually all children must have one Collision Energy only
				HcdEnergies = new CollisionEnergies(InstrumentValues, new decimal[] { 0 });
				AgcTarget = 3000000;
				MaxInjectTime = 100;
				MassRange.Set(200, 2000);
				IsolationRange.Set(MassRange);

				ResetModified();
			}
		}

		public override String PublicName
		{
			get
			{
				return ExperimentName;
			}
		}

		/// <summary>
		/// "N" is replaced by the MS/MS loop count when it is positive. The range count adds one
		/// for this node's own range to the number of components. For example, a loop count of 10
		/// with 2 components gives "Full MS / data dependent Top10 in 3 scan ranges".
		/// </summary>
		public override String Get(DescriptionType description)
		{
			StringBuilder message = new StringBuilder();

			String strTopNumber = "N";

			if (Children.Count > 0)
			{
				TopN_MsMs msms = Children[0] as TopN_MsMs;

				if (msms != null)
				{
					if (msms.Loop_Count > 0)
						strTopNumber = msms.Loop_Count.ToString();
				}
			}

			switch (description)
			{
				case DescriptionType.Tree:
					return "Full MS / data dependent TopN";

				case DescriptionType.Feedback:
					message.Append("Full MS / data dependent Top");
					message.Append(strTopNumber);

					if (CompoundChildren.Count > 0)
					{
						message.AppendFormat(
							" in {0} scan ranges",
							CompoundChildren.Count + 1);
					}

					return message.ToString();

				case DescriptionType.Summary:
					message.Append("Top");
					message.Append(strTopNumber);

					if (CompoundChildren.Count > 0)
					{
						message.AppendFormat(
							" in {0} scan ranges",
							CompoundChildren.Count + 1);
					}

					return message.ToString();

			}

			return base.Get(description);
		}
	}

	#endregion


}
