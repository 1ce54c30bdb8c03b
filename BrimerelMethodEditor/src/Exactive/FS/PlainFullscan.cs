using System;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.Prometheus;

namespace Brimerel.MethodEditor.Exactive.FS
{
  /// <summary>
  /// The % experiment-specific attributes for FS %FS experiment TM% experiment %
  /// Trap Settings: % AGC, Trap Source, Maximum IT %
  /// </summary>
  public class PlainFullscan : CannedExperiment
  {
    /// <summary>
    /// The action creates and owns one view for its whole life; CoreView always hands back this
    /// instance.
    /// </summary>
    private PlainFullscanView m_view;

    internal const string ExperimentName = "Full MS";
    internal const string Templates = "General";

    /// <summary>
    /// Ctor.
    /// </summary>
    /// <param name="toolbox">provides tools used by properties</param>
    /// <param name="instrumentValues">properties belonging to an instrument and an instrument method</param>
    protected internal PlainFullscan(IToolbox toolbox, InstrumentValues instrumentValues)
      : base(toolbox, instrumentValues, Resources.MethodFullMs)
    {
      // Relevant is a flag set of the elements this experiment stores; Check uses it minus
      // MasterId, and derived revisions may clear further flags.
      Relevant = 
          PrometheusElements.MasterId
        | PrometheusElements.Runtime
        | PrometheusElements.MassRange
        | PrometheusElements.IsolationRange
        | PrometheusElements.Resolution
        | PrometheusElements.AgcTarget
        | PrometheusElements.HcdEnergy
        | PrometheusElements.SourceEnergy
        | PrometheusElements.Polarity
        | PrometheusElements.MaxInjectTime
        | PrometheusElements.Microscans
        | PrometheusElements.SpectrumDataType;

      // The view has to be created after Relevant is set, and the handler is attached last, so the
      // constructor's own setup does not fire it.
      m_view = new PlainFullscanView(this);

      ((IChanged)MassRange).Changed += MassRange_Changed;
    }

    /// <summary>
    /// Dispose this instance.
    /// </summary>
    /// <param name="disposeEvenManagedStuff">
    /// True to dispose also managed data.
    /// </param>
    protected override void Dispose(bool disposeEvenManagedStuff)
    {
      if (disposeEvenManagedStuff)
      {
        // Unsubscribing may throw during teardown; the error is swallowed so base disposal still
        // runs.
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
      // The isolation range is kept equal to the scan range, so a full scan isolates exactly what
      // it scans.
      IsolationRange.Set(MassRange);
    }

    /// <summary>
    /// The % master id: %ML.FtOrbPlainFullMs% for ML.FtOrbPlainFullMs %revision% 2
    /// </summary>
    protected override string XmlName
    {
      // The revision suffix picks which stored format this class maps to; PlainFullscan1 overrides
      // it with "Fullscan.1".
      get { return "Fullscan.2"; }
    }

    /// <summary>
    /// Gets the the view of this action.
    /// </summary>
    public override IPrometheusActionView CoreView
    {
      get { return m_view; }
    }

    /// <summary>
    /// Gets True if no "auto"-based %target% property is being handled, that is
    /// slaved to the master ML node upon a %XML file% -> %Method% -> %Rescan% 
    /// operation. False otherwise.
    /// </summary>
    protected override bool InheritParentsMasterId
    {
      get { return false; }
    }

    /// <summary>
    /// Gets those properties that will be checked for new versions.
    /// </summary>
    public override PrometheusElements Check
    {
      // MasterId is left out so it is never flagged as having a new version.
      get { return Relevant & ~PrometheusElements.MasterId; }
    }

    /// <summary>
    /// Create an action composed of the same properties and attributes.
    /// </summary>
    /// <returns>The new action.</returns>
    protected override PrometheusAction CreateNewInstance()
    {
      return new PlainFullscan(Toolbox, InstrumentValues);
    }

    /// <returns>True if this action can be collapsed.</returns>
    public override bool CanCollapse()
    {
      return true;
    }

    /// <returns>True if this action can be expanded.</returns>
    public override bool CanExpand()
    {
      return false;
    }

    /// <summary>
    /// Returns True if the action is capable of accepting as parameter as action as a sublevel.
    /// Returns False otherwise.
    /// </summary>
    /// <param name="orphan">Action to be integrated as a sublevel.</param>
    public override bool AcceptsInCompound(IAction orphan)
    {
      return false;
    }

    /// <summary>
    /// Returns True if this action can be linked to the action indicated as parameter.
    /// Returns False otherwise.
    /// </summary>
    /// <param name="parentCandidate">: Action the current one wants to link to.</param>
    public override bool CanLinkTo(IAction parentCandidate)
    {
      // The action may link only to a segment or a template; anything else, including null, is
      // refused.
      if (parentCandidate == null)
      {
        return false;
      }

      if (parentCandidate is ISegment || parentCandidate is ITemplate)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Returns True if this action is capable of accepting the indicated one to be one of it's children.
    /// Returns False otherwise.
    /// </summary>
    /// <param name="orphan">Action to be integrated as a sublevel.</param>
    public override bool Accepts(INode orphan)
    {
      return false;
    }

    /// <summary>
    /// Reestablishes default values of all properties of this action.
    /// </summary>
    public override void New()
    {
      // The delayed update groups the resets into one notification; ResetModified comes last so
      // the defaults do not count as user edits.
      using (GetDelayedUpdate())
      {
        base.New();

        // The collision energy is set to one value of 0, so no HCD is applied, which matches the
        // description "without HCD".
        HcdEnergies = new CollisionEnergies(InstrumentValues, new decimal[] { 0 });

        AgcTarget = 3000000;

        ResetModified();
      }
    }

    /// <summary>
    /// Gets the displayed experiment type/xml-file name of this instance.
    /// </summary>
    public override string PublicName
    {
      get
      {
        return ExperimentName;
      }
    }

    /// <summary>
    /// Gets string representation for instances and fields with
    /// respect to the description type indicated as parameter.
    /// </summary>
    /// <param name="description">properties of short and long descriptions</param>
    public override string Get(DescriptionType description)
    {
      if (description == DescriptionType.Description
        || description == DescriptionType.ShortDescription)
      {
        return "Full MS or SIM scan without HCD";
      }

      return base.Get(description);
    }
  }
}
