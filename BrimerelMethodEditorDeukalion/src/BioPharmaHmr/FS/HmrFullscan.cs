/*
 * Defines the canned HMR full-scan experiment. The constructor marks its relevant elements, builds
 * its view and subscribes to MassRange changes, which keeps IsolationRange equal to MassRange
 * until Dispose unsubscribes. New applies defaults inside a delayed-update block. Deserialization
 * clamps the loaded source energy and mass range into HMR limits. The experiment is a leaf node:
 * it collapses but never expands and accepts no children.
 */
#region Using directives
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Editors;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using System;
using System.Collections.Generic;
#endregion

namespace Brimerel.MethodEditor.Deukalion.BioPharmaHmr.FS
{
  [HmrExperiment]
  internal class HmrFullscan : CannedExperiment
  {
    /// <summary>
    /// New applies this AGC target to every fresh instance.
    /// </summary>
    internal const int AgcTargetDefault = 3000000;

    internal const string ExperimentName = "HMR – Full MS";
    internal const string Templates = "HMR";

    private HmrFullscanView m_view;
    #region PrometheusAction overrides

    protected internal HmrFullscan(IToolbox toolbox, InstrumentValues instrumentValues)
      : base(toolbox, instrumentValues, Brimerel.Prometheus.Resources.MethodHmrFullMs)
    {
      Relevant = PrometheusElements.MassRange | PrometheusElements.Runtime | PrometheusElements.Polarity | PrometheusElements.SourceEnergy | PrometheusElements.MaxInjectTime |
        PrometheusElements.AgcTarget | PrometheusElements.Resolution | PrometheusElements.LoopCount | PrometheusElements.Microscans | PrometheusElements.IsolationRange |
        PrometheusElements.HcdEnergy | PrometheusElements.SpectrumDataType;
      // The view is created before the MassRange handler is attached.
      m_view = new HmrFullscanView(this);
      ((IChanged)MassRange).Changed += MassRange_Changed;
    }

    protected override void Dispose(bool disposeEvenManagedStuff)
    {
      if (disposeEvenManagedStuff)
      {
        // The unsubscribe is wrapped so that any exception it throws cannot skip base.Dispose.
        try
        {
          ((IChanged)MassRange).Changed -= MassRange_Changed;
        }
        catch
        {
        }
      }
      base.Dispose(disposeEvenManagedStuff); // must be called regardless!
    }

    private void MassRange_Changed(object sender, EventArgs e)
    {
      // The whole mass range is copied into the isolation range on every change.
      IsolationRange.Set(MassRange);
    }

    public override void CollectedFeatureRequirements(HashSet<string> requiredFeatures, HashSet<string> errorCausingFeatures)
    {
      // HighMassRange is added before the base class adds its own requirements.
      requiredFeatures.Add("HighMassRange");
      base.CollectedFeatureRequirements(requiredFeatures, errorCausingFeatures);
    }

    #endregion

    #region CannedExperiment overrides

    protected override string XmlName { get { return "HmrFullscan.2"; } }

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
      // Check covers the relevant elements minus five of them: mass range, microscans, loop count,
      // HCD energy and source energy.
      get { return Relevant & ~(PrometheusElements.MassRange | PrometheusElements.Microscans | PrometheusElements.LoopCount | PrometheusElements.HcdEnergy | PrometheusElements.SourceEnergy); }
    }

    protected override PrometheusAction CreateNewInstance()
    {
      return new HmrFullscan(Toolbox, InstrumentValues);
    }

    public override void GetStorageState(Cfr21Entry.Type desired, IList<Cfr21Entry> items, Cfr21Entry.Type reset)
    {
      base.GetStorageState(desired, items, reset);
    }

    #region Value decode/encode

    protected override void DeserializeValues(ISerializationDictionary values)
    {
      base.DeserializeValues(values);

      // A null source energy stays null. Otherwise it is clamped into the range from
      // SourceCidSketchMinimum to SourceCidSketchHmrMaximum.
      if (SourceEnergy.HasValue)
        SourceEnergy = Math.Min(InstrumentValues.SourceCidSketchHmrMaximum, Math.Max(InstrumentValues.SourceCidSketchMinimum, SourceEnergy.Value));
      // Start is clamped into the HMR limits first. End is then held between the new Start and the
      // maximum. For example, with limits 350 and 8000, Start 200 and End 100 become Start 350 and
      // End 350.
      MassRange.Start = Math.Max(InstrumentValues.MassRangeHmrMinimum, Math.Min(MassRange.Start, InstrumentValues.MassRangeHmrMaximum));
      MassRange.End = Math.Min(InstrumentValues.MassRangeHmrMaximum, Math.Max(MassRange.Start, MassRange.End));
      // This realigns the isolation range with the clamped mass range after loading.
      IsolationRange.Set(MassRange);
    }

    #endregion

    /// <summary>
    /// The minimum is lowered by an epsilon, and New uses it as the default MaxInjectTime.
    /// </summary>
    public override decimal MaxInjectTimeMinimum { get { return InstrumentValues.MaxInjectTimeMinimum - InstrumentValues.MaxInjectTimeEpsilon; } }

    public override decimal MaxInjectTime
    {
      // MaxInjectTime reads and writes MaxInjectTimeAuto, so any value set here is stored as the
      // auto value.
      get { return MaxInjectTimeAuto; }
      set { MaxInjectTimeAuto = value; }
    }

    #endregion

    #region PrometheusAction overrides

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
      // The defaults are grouped in one delayed update, and the modified state is cleared once
      // they are all applied.
      using (GetDelayedUpdate())
      {
        base.New();
        // By default there is a single HCD energy of 0.
        HcdEnergies = new CollisionEnergies(InstrumentValues, new decimal[] { 0.0M });
        AgcTarget = AgcTargetDefault;
        MaxInjectTime = MaxInjectTimeMinimum;
        MassRange.Set(InstrumentValues.MassRangeHmrMinimum, InstrumentValues.MassRangeHmrMaximum);
        IsolationRange.Set(MassRange);
        // With HasD20 the default resolution is 15000; otherwise it is 17500.
        if (HasD20)
          Resolution = 15000;
        else
          Resolution = 17500;
        ResetModified();
      }
    }

    #endregion

    #region PrometheusAction implementation

    public override string PublicName
    {
      get { return ExperimentName; }
    }

    public override string Get(DescriptionType description)
    {
      // Help and Description both return the same fixed text; other kinds go to the base class.
      if (description == DescriptionType.Help || description == DescriptionType.Description)
        return "Full MS scan in high mass range mode";
      return base.Get(description);
    }
    #endregion
  }
}
