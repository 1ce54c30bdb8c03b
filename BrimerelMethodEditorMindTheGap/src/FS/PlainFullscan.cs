// PlainFullscan: the Full MS experiment of the GC instrument, one scan range.
using System;

using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.Prometheus;

using Brimerel.MethodEditor.Generic;

namespace Brimerel.MethodEditor.MindTheGap.FS
{
  /// <summary>
  /// A full MS scan: runtime, polarity, microscans, resolution, AGC target, maximum IT (with the
  /// automatic setting), scan range and spectrum data type.
  /// </summary>
  internal class PlainFullscan : CannedExperiment
  {
    internal const string ExperimentName = "Full MS";

    /// <summary>
    /// The action creates and owns one view for its whole life.
    /// </summary>
    private PlainFullscanView m_view;

    internal PlainFullscan(IToolbox toolbox, InstrumentValues instrumentValues)
      : base(toolbox, instrumentValues, Resources.MethodFullMs)
    {
      Relevant =
          PrometheusElements.MasterId
        | PrometheusElements.Runtime
        | PrometheusElements.MassRange
        | PrometheusElements.IsolationRange
        | PrometheusElements.Resolution
        | PrometheusElements.AgcTarget
        | PrometheusElements.Polarity
        | PrometheusElements.MaxInjectTime
        | PrometheusElements.Microscans
        | PrometheusElements.SpectrumDataType;

      m_view = new PlainFullscanView(this);

      // Attached last, so the constructor's own setup does not fire it.
      MassRange.Changed += MassRange_Changed;
    }

    protected override void Dispose(bool disposeEvenManagedStuff)
    {
      if (disposeEvenManagedStuff)
      {
        // Unsubscribing may throw during teardown; the error is swallowed so base disposal still
        // runs.
        try
        {
          MassRange.Changed -= MassRange_Changed;
        }
        catch
        {
        }
      }
      base.Dispose(disposeEvenManagedStuff);
    }

    /// <summary>
    /// The isolation range follows the scan range, so a full scan isolates what it scans.
    /// </summary>
    private void MassRange_Changed(object sender, EventArgs e)
    {
      IsolationRange.Set(MassRange);
    }

    /// <summary>
    /// Maximum injection time, kept in the automatic setting: the minimum is stored as -1.
    /// </summary>
    public override decimal MaxInjectTime
    {
      get { return MaxInjectTimeAuto; }
      set { MaxInjectTimeAuto = value; }
    }

    #region PrometheusAction overrides

    protected override string XmlName
    {
      get { return "Fullscan.1"; }
    }

    public override IPrometheusActionView CoreView
    {
      get { return m_view; }
    }

    protected override bool InheritParentsMasterId
    {
      get { return false; }
    }

    /// <summary>
    /// MasterId is never flagged as having a new version.
    /// </summary>
    public override PrometheusElements Check
    {
      get { return Relevant & ~PrometheusElements.MasterId; }
    }

    protected override PrometheusAction CreateNewInstance()
    {
      return new PlainFullscan(Toolbox, InstrumentValues);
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

    public override bool Accepts(INode orphan)
    {
      return false;
    }

    #endregion

    /// <summary>
    /// Reestablishes the defaults: no HCD and an AGC target of 3e6.
    /// </summary>
    public override void New()
    {
      using (GetDelayedUpdate())
      {
        base.New();

        HcdEnergies = new CollisionEnergies(InstrumentValues, new decimal[] { 0 });
        AgcTarget = 3000000;

        ResetModified();
      }
    }

    public override string PublicName
    {
      get { return ExperimentName; }
    }

    public override string Get(DescriptionType description)
    {
      if (description == DescriptionType.Description
        || description == DescriptionType.ShortDescription
        || description == DescriptionType.Tooltip)
      {
        return "Full MS scan";
      }

      return base.Get(description);
    }
  }
}
