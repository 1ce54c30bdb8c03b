// TargetedSimFullscan: the targeted SIM experiment of the GC instrument, which isolates the masses of an inclusion list.
using System;
using System.Collections.Generic;
using System.Text;

using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

using Brimerel.MethodEditor.Generic;

namespace Brimerel.MethodEditor.MindTheGap.TargetedSim
{
  /// <summary>
  /// Targeted SIM: the masses come from the inclusion list, each isolated with the isolation window
  /// and offset; loop and multiplex counts; the scan range matters only when multiplexing.
  /// </summary>
  internal class TargetedSimFullscan : CannedExperiment
  {
    /// <summary>
    /// Shown as PublicName; the Name text adds the multiplex count when MsxCount is above 1.
    /// </summary>
    internal const string ExperimentName = "Targeted-SIM";

    private TargetedSimFullscanView m_view;

    internal TargetedSimFullscan(IToolbox toolbox, InstrumentValues instrumentValues)
      : base(toolbox, instrumentValues, Brimerel.Prometheus.Resources.MethodTargetedSimFullMs)
    {
      Relevant =
          PrometheusElements.MasterId
        | PrometheusElements.Runtime
        | PrometheusElements.MassRange
        | PrometheusElements.IsolationRange
        | PrometheusElements.SpectrumDataType
        | PrometheusElements.Resolution
        | PrometheusElements.Microscans
        | PrometheusElements.AgcTarget
        | PrometheusElements.MaxInjectTime
        | PrometheusElements.Polarity
        | PrometheusElements.Inclusion
        | PrometheusElements.Loop_Count
        | PrometheusElements.MsxCount
        | PrometheusElements.IsolationOffset;

      // The view must exist before the handlers are attached, because Range_Changed calls it.
      m_view = new TargetedSimFullscanView(this);

      // The isolation window bounds depend on the scan range width, so a change to either range
      // needs a recheck.
      MassRange.Changed += Range_Changed;
      IsolationRange.Changed += Range_Changed;
    }

    /// <summary>
    /// Takes over the values and identity of an older version, which is disposed afterwards.
    /// </summary>
    internal TargetedSimFullscan(TargetedSimFullscan source)
      : this(source.Toolbox, source.InstrumentValues)
    {
      // Only conversion between different types is allowed.
      if (source.GetType() == GetType())
        throw new ArgumentException("Parameter must be of a derived class type.", "source");

      source.CopyTo(this);
      Guid = source.Guid;
      source.Dispose();
    }

    protected override void Dispose(bool disposeEvenManagedStuff)
    {
      if (disposeEvenManagedStuff)
      {
        // A failure while detaching is swallowed so that base.Dispose still runs.
        try
        {
          MassRange.Changed -= Range_Changed;
          IsolationRange.Changed -= Range_Changed;
        }
        catch
        {
        }
      }
      base.Dispose(disposeEvenManagedStuff);
    }

    /// <summary>
    /// While loading, the ranges arrive one value at a time; FinishDeserialization runs one recheck
    /// instead.
    /// </summary>
    private void Range_Changed(object sender, EventArgs e)
    {
      if (InDeserialization)
        return;

      m_view.Recheck();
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
      get { return "TargetedSimFullscan.2"; }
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
      get { return Relevant & ~PrometheusElements.MasterId; }
    }

    protected override PrometheusAction CreateNewInstance()
    {
      return new TargetedSimFullscan(Toolbox, InstrumentValues);
    }

    /// <summary>
    /// Reports an empty inclusion list as a missing setting.
    /// </summary>
    public override void GetStorageState(Cfr21Entry.Type desired, IList<Cfr21Entry> items, Cfr21Entry.Type reset)
    {
      if ((desired & Cfr21Entry.Type.Missing) != 0)
      {
        // Without an enclosing method or inclusion table nothing is reported.
        ITableInclusion inclusion = NodeTools.FindLeaf<ITableInclusion>(Toolbox.FindUp<IMethod>(this));
        if (inclusion != null && inclusion.DataRows < 1)
        {
          string where = Get(DescriptionType.Verbose) + ".General." + SummaryHelperInvariant.GetName(typeof(TargetedSimFullscanView), "Inclusion");
          items.Add(new Cfr21Entry(Cfr21Entry.Type.Missing, "Inclusion list is empty", where));
        }
      }
      base.GetStorageState(desired, items, reset);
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
    /// Reestablishes the defaults: inclusion on, one loop, 150 to 2000 m/z, AGC target 5e4 and the
    /// instrument's default isolation window.
    /// </summary>
    public override void New()
    {
      using (GetDelayedUpdate())
      {
        base.New();

        HcdEnergies = new CollisionEnergies(InstrumentValues, new decimal[] { 0 });
        // The view shows Inclusion read-only, so new methods start with the list switched on.
        Inclusion = 1;
        Loop_Count = 1;
        MassRange.Set(150, 2000);
        AgcTarget = 50000;
        // Only End holds the isolation window; Start is a dummy, here and on load.
        IsolationRange.Start = InstrumentValues.IsolationWidthDummy;
        IsolationRange.End = InstrumentValues.IsolationWidthDefault;

        ResetModified();
      }
    }

    public override string PublicName
    {
      get { return ExperimentName; }
    }

    public override string Get(DescriptionType description)
    {
      switch (description)
      {
        case DescriptionType.Description:
        case DescriptionType.Tooltip:
          StringBuilder sb = new StringBuilder();
          sb.Append("Targeted Single Ion Monitoring");
          if (MsxCount > 1)
            sb.AppendFormat(" multiplexed {0} times", MsxCount);
          sb.Append(" requires an inclusion list");
          return sb.ToString();

        case DescriptionType.Name:
          // Only a multiplexed scan gets its own name.
          if (MsxCount > 1)
            return string.Format("{0} multiplexed {1} times", ExperimentName, MsxCount);
          break;
      }
      return base.Get(description);
    }

    #region (de)serialization

    /// <summary>
    /// The isolation window is read from Isolation_high as it is; its Start is the dummy again.
    /// </summary>
    protected override void DeserializeValues(ISerializationDictionary values)
    {
      base.DeserializeValues(values);

      IsolationRange.Start = InstrumentValues.IsolationWidthDummy;
      ISerializationAttributes attributes;
      IsolationRange.End = values.RetrieveDecimal("Isolation_high", out attributes, UnitsMz);
    }

    /// <summary>
    /// One recheck clamps the loaded isolation window and offset.
    /// </summary>
    public override bool FinishDeserialization()
    {
      base.FinishDeserialization();

      m_view.Recheck();
      return true;
    }

    #endregion
  }
}
