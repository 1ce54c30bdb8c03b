namespace Brimerel.MethodEditor.Deukalion.BioPharmaHmr.Aif
{
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

#endregion

///
/// Inherits from CannedExperiment
///
[HmrExperiment]
internal class HmrAif : CannedExperiment
{
	#region Private Variables

	private readonly HmrAifView m_view;

	#endregion

	#region Internal Constants

	/// The HmrAif AgcTarget number
	internal const int AgcTargetDefault = 3000000;

	/// The name of the experiment type
	[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields",
			Justification = "This field is used in Native/Preons/BioPharmaHmr/Experiment/Aif/hmr_aif.mdef.xml.")]
	internal const string ExperimentName = "HMR - AIF";

	[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields",
			Justification = "This field is used in Native/Preons/BioPharmaHmr/Experiment/Aif/hmr_aif.mdef.xml.")]
	internal const string Templates = @"HMR";

	/// The default normalized collision energy
	internal static readonly decimal DefaultNce = 35;

	#endregion

	#region Constructor, Dispose

	internal HmrAif(IToolbox toolbox, InstrumentValues instrumentValues)
		: base(toolbox, instrumentValues, Brimerel.Prometheus.Resources.MethodHmrAif)
	{
		// The elements that the AIF view edits, with the isolation range that follows the scan
		// range.
		Relevant = PrometheusElements.Runtime | PrometheusElements.MassRange | PrometheusElements.IsolationRange | PrometheusElements.Resolution |
		           PrometheusElements.AgcTarget | PrometheusElements.HcdEnergy | PrometheusElements.SteppedCollisionEnergy | PrometheusElements.SourceEnergy |
		           PrometheusElements.Polarity | PrometheusElements.MaxInjectTime | PrometheusElements.Microscans | PrometheusElements.SpectrumDataType;
		
		m_view = new HmrAifView(this);

		// The scan range drives the isolation range, and Dispose has to unhook this handler.
		MassRange.Changed += MassRange_Changed;
	}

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
				// ignore exceptions when clearing up
			}
		}

		base.Dispose(disposeEvenManagedStuff);
	}

	// Ensure that the isolation range follows the mass range of the experiment.
	private void MassRange_Changed(object sender, EventArgs e)
	{
		IsolationRange.Set(MassRange);
	}

	#endregion

	#region Methods of 'PrometheusAction'

	public override void CollectedFeatureRequirements(HashSet<string> requiredFeatures, HashSet<string> errorCausingFeatures)
	{
		base.CollectedFeatureRequirements(requiredFeatures, errorCausingFeatures);

		requiredFeatures.Add("HighMassRange");

		// Use feature "LabileCompounds" if the activation energy is below 10% CE
		if (HcdEnergies.Count > 0 && HcdEnergies[0] < 10)
		{
			requiredFeatures.Add("LabileCompounds");
		}
	}

	#endregion

	#region Protected Variables

	/// The output tree nodename
	protected override string XmlName
	{
		get { return "HmrAif.2"; }
	}

	#endregion

	#region Methods of 'PrometheusAction'

	public override IPrometheusActionView CoreView
	{
		get { return m_view; }
	}

	/// Overrides normal property behavior. We want to hide the master method ID in this canned experiment
	///
	protected override bool InheritParentsMasterId
	{
		get { return false; }
	}

	public override PrometheusElements Check
	{
		get
		{
			// These elements are excluded from checking because they are either derived, like the
			// isolation range, or clamped when loading.
			return Relevant & ~(PrometheusElements.MassRange | PrometheusElements.IsolationRange |
			                    PrometheusElements.HcdEnergy | PrometheusElements.SourceEnergy);
		}
	}

	#region New

	protected override PrometheusAction CreateNewInstance()
	{
		return new HmrAif(Toolbox, InstrumentValues);
	}

	public override void GetStorageState(Cfr21Entry.Type desired, IList<Cfr21Entry> items,
		Cfr21Entry.Type reset)
	{
		base.GetStorageState(desired, items, reset);
	}

	#endregion

	/// Called between calls of <see cref="IPrometheus.New(NodeData)" /> and <see
	/// cref="PrometheusAction.New()" /> in order to ensure that the property values are not messed up.
	protected override void DeserializeValues(ISerializationDictionary values)
	{
		base.DeserializeValues(values);

		if (SourceEnergy != null)
		{
			// A stored energy is clamped into the range [SourceCidSketchMinimum,
			// SourceCidSketchHmrMaximum], while a null energy stays null.
			SourceEnergy = Math.Min(InstrumentValues.SourceCidSketchHmrMaximum, Math.Max(InstrumentValues.SourceCidSketchMinimum, SourceEnergy.Value));
		}

		// Assert the valid bounds of the scan range:
		MassRange.Start = Math.Max(InstrumentValues.MassRangeHmrMinimum, Math.Min(MassRange.Start, InstrumentValues.MassRangeHmrMaximum));
		// The start is clamped first, so the end can be raised to meet it. For example, with HMR
		// limits of 350–6000, a stored range of 7000–100 becomes 6000–6000.
		MassRange.End = Math.Min(InstrumentValues.MassRangeHmrMaximum, Math.Max(MassRange.Start, MassRange.End));

		// Ensure that the isolation range follows the mass range of the experiment.
		IsolationRange.Set(MassRange);
	}

	public override decimal MaxInjectTimeMinimum
	{
		// Lying one epsilon below the real minimum, this value marks "auto" injection time, as
		// distinct from any value the user enters.
		get { return InstrumentValues.MaxInjectTimeMinimum - InstrumentValues.MaxInjectTimeEpsilon; }
	}

	public override decimal MaxInjectTime
	{
		get { return MaxInjectTimeAuto; }
		set { MaxInjectTimeAuto = value; }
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
		return base.CanLinkTo(parentCandidate);
	}

	public override bool Accepts(INode orphan)
	{
		return false;
	}

	public override void New()
	{
		// The delayed update groups all the defaults into a single notification, and ResetModified
		// at the end stops a new experiment from counting as edited.
		using (GetDelayedUpdate())
		{
			base.New();
			HcdEnergies = new CollisionEnergies(new List<decimal> { DefaultNce }, CollisionEnergies.EnergyType.Nce);
			AgcTarget = AgcTargetDefault;
			// Starting at the minimum makes the injection time default to "auto".
			MaxInjectTime = MaxInjectTimeMinimum;

			MassRange.Set(InstrumentValues.MassRangeHmrMinimum, InstrumentValues.MassRangeHmrMaximum);
			// The mass range handler may not have run yet inside the delayed update, so the
			// isolation range is set here directly.
			IsolationRange.Set(MassRange);

			if (HasD20)
			{
				Resolution = 15000;
			}
			else
			{
				Resolution = 17500;
			}

			ResetModified();
		}
	}

	public override string PublicName
	{
		get { return HmrAif.ExperimentName; }
	}

	public override string Get(DescriptionType description)
	{
		if (description == DescriptionType.Summary || description == DescriptionType.Description)
		{
			return "All Ion Fragmentation of whole scan range in high mass range mode";
		}

		return base.Get(description);
	}

	#endregion
}
}
