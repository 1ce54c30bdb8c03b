/*
 * Models a full MS or SIM scan as a canned experiment whose scan range can be split into extra
 * range components linked beneath it as compound children. The constructor fixes which instrument
 * elements apply and keeps the isolation range in step with the mass range through a change
 * handler that Dispose later detaches. SetCompoundChildren grows or shrinks the child list through
 * the toolbox, creating each child with the overridable CreateComponent. The descriptions report
 * the range count, and the two numbered variants at the end swap in their own component type, XML
 * element name and narrower relevant elements.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.Prometheus;

namespace Brimerel.MethodEditor.Deukalion.FS
{
// --------------------------------------------------------------------------------------------------------------
/// <summary>Defines a full MS scan (resolution, MS AGC, scan range/microscan).</summary>
  class PlainFullscan : CannedExperiment
  {
// --------------------------------------------------------------------------------------------------------------
/// <summary>For window title.</summary>
      /** Property overrides base. */
      internal const string
        ExperimentName = "Full MS — SIM";
      /** A list of templates this class is enlisted with. */
      internal new const string Templates =
              PlainFullscanView.TM;

// --------------------------------------------------------------------------------------------------------------
      PlainFullscanView
      m_view;

// --------------------------------------------------------------------------------------------------------------
/// <summary>Creates an empty instance by invoking the base class. Must update RelevantData and create View.
/// </summary>
      internal PlainFullscan(IToolbox toolbox, InstrumentValues instrumentValues) :
        base(toolbox, instrumentValues, Resources.MethodFullMs)
      {
        // These flags decide which elements this experiment carries, and Check derives its result
        // from whatever Relevant holds when it is read. A derived constructor can therefore clear
        // a flag after this runs, as the numbered variants below do with SpectrumDataType.
        Relevant =
                PrometheusElements.Polarity
              | PrometheusElements.SourceEnergy    | PrometheusElements.HcdEnergy
              | PrometheusElements.Microscans      | PrometheusElements.Resolution
              | PrometheusElements.AgcTarget       | PrometheusElements.MaxInjectTime
              | PrometheusElements.MasterId        | PrometheusElements.IsolationRange
              | PrometheusElements.MassRange       | PrometheusElements.Runtime
              | PrometheusElements.SpectrumDataType
              ;

        m_view = new PlainFullscanView(this);
        // The handler is detached again in Dispose; without that, MassRange would keep a reference
        // to this instance after disposal.
        MassRange.Changed += MassRange_Changed;
      }
// --------------------------------------------------------------------------------------------------------------
/// <summary>Copies relevant content from source to this.</summary>
      internal PlainFullscan(PlainFullscan source) : this(source.Toolbox, source.InstrumentValues)
      {
        // The check compares runtime types. It throws when source has exactly the same runtime
        // type as the object being built, so this constructor only converts from a different class
        // in the hierarchy.
        if (source.GetType() == GetType())
          throw new ArgumentException("Parameter must be of a derived class type.", nameof(source));
#pragma warning disable EEC0000, EEC0009 //  Class constructor in influenceable constructor exit path
        // The new object gets its content from the source's CopyTo, then takes over its Guid so it
        // keeps the source's identity.
        source.CopyTo(this);
#pragma warning restore EEC0000, EEC0009
        Guid = source.Guid;
        // The source is disposed here, so it is consumed by the conversion and must not be used by
        // the caller afterwards.
        source.Dispose();
      }

// --------------------------------------------------------------------------------------------------------------
/// <summary>Unchecks.</summary>
      protected override void Dispose(bool disposeEvenManagedStuff)
      {
        // The handler is removed only on an explicit dispose, and any exception from the removal
        // is swallowed. This ensures base.Dispose still runs.
        if (disposeEvenManagedStuff)
          try
          {
            MassRange.Changed -= MassRange_Changed;
          }
          catch
          {}
        base.Dispose(disposeEvenManagedStuff);
      }
      void MassRange_Changed(object sender, EventArgs e)
      {
        // The isolation range is overwritten with the mass range on every change. Any separate
        // edit to IsolationRange lasts only until the mass range changes next.
        IsolationRange.Set(MassRange);
      }

// --------------------------------------------------------------------------------------------------------------
/// <summary>Creates a new scan range component.</summary>
      virtual protected PlainFullscanComponent CreateComponent()
      {
        // SetCompoundChildren calls this for each range it adds. Overriding it, as PlainFullscan1
        // does, changes the type of every new child.
        return new PlainFullscanComponent(Toolbox, InstrumentValues);
      }

/// <summary>Sets the number of scan range components by creating respectively deleting component objects.</summary>
      internal void SetCompoundChildren(Int32 count)
      {
        // A negative count is treated as zero, which removes all children.
        count = Math.Max(count, 0);
        var previousCount = CompoundChildren.Count;
        // Children are destroyed from the last index downwards, so the indices still to be visited
        // stay valid. With 3 existing children and count 1, indices 2 and 1 are destroyed and
        // index 0 remains.
        for (var i = previousCount - 1; i >= count; --i)
        {
          Toolbox.Destroy(CompoundChildren[i]);
        }

        // The flag becomes true only if the second loop adds at least one child. Shrinking the
        // list, or leaving it unchanged, reports false to SelectionUpdated.
        var selected = false;
        for (var i = previousCount; i < count; ++i)
        {
          selected = true;
          var child = CreateComponent();
          // The parent's relevant data is copied before the link is made, so a new child starts
          // with the parent's current settings. With 1 existing child and count 3, two children
          // are created this way.
          CopyRelevantData(child);
          Toolbox.EstablishLink(this, child, true);
        }
        // The content change is fired after all destroys and links are done, so it fires once per
        // call, even when the count did not change.
        FireContentChanged();
        Toolbox.SelectionUpdated(selected);
      }

#region PrometheusAction overrides
// --------------------------------------------------------------------------------------------------------------
/// <summary>Name of the XML element.</summary>
      protected override string XmlName
      {
        // This element name tells the class apart from the variants below, which write
        // "Fullscan.1" and "FullscanComponent.1".
        get { return "Fullscan.4"; }
      }

// --------------------------------------------------------------------------------------------------------------
/// <summary>Returns the property view.</summary>
      public override IPrometheusActionView CoreView { get { return m_view; } }

// --------------------------------------------------------------------------------------------------------------
/// <summary>Returns false.</summary>
      protected override bool InheritParentsMasterId
      {
        get { return false; }
      }

      /// <summary>
      /// Because the mask is applied to Relevant on every read, flags removed from Relevant by a
      /// derived class drop out of Check as well.
      /// </summary>
      public override PrometheusElements Check
      {
        // The master id and HCD energy are not checked for the full scan.
        get { return Relevant & ~(PrometheusElements.MasterId | PrometheusElements.HcdEnergy); }
      }

#region abstract methods to work with compounds
// --------------------------------------------------------------------------------------------------------------
/// <summary>Returns a new instance.</summary>
      protected override PrometheusAction CreateNewInstance()
      {
        return new PlainFullscan(Toolbox, InstrumentValues);
      }

// --------------------------------------------------------------------------------------------------------------
/// <summary>See interface IAction.</summary>
      public override bool CanCollapse()
      {
        return true;
      }

// --------------------------------------------------------------------------------------------------------------
/// <summary>See interface IAction.</summary>
      public override bool CanExpand()
      {
        return false;
      }

// --------------------------------------------------------------------------------------------------------------
/// <summary>See interface IAction.</summary>
      public override bool AcceptsInCompound(IAction orphan)
      {
        // Only scan range components, including derived types such as PlainFullscanComponent1, may
        // join the compound; null is refused.
        return orphan == null ? false : orphan is PlainFullscanComponent;
      }
// --------------------------------------------------------------------------------------------------------------
/// <summary>See interface INode.</summary>
      public override bool CanLinkTo(IAction parentCandidate)
      {
        return base.CanLinkTo(parentCandidate);
      }
// --------------------------------------------------------------------------------------------------------------
/// <summary>See interface INode.</summary>
      public override bool Accepts(INode orphan)
      {
        // No node can be attached through this path; range components are added by the compound
        // mechanism instead.
        return false;
      }
#endregion abstract methods to work with compounds
#endregion PrometheusAction overrides
// --------------------------------------------------------------------------------------------------------------
/// <summary>Configures this run.</summary>
      public override void New()
      {
        // The defaults are set inside one delayed-update scope so that the changes below are
        // grouped together.
        using (GetDelayedUpdate())
        {
          base.New();
          // The HCD energy list is set to a single value of zero.
          HcdEnergies = new CollisionEnergies(InstrumentValues, new[] {0.0M});
          AgcTarget = 3000000;

          // Modification tracking is reset last, so the defaults set above do not count as user
          // edits.
          ResetModified();
        }
      }

// --------------------------------------------------------------------------------------------------------------
/// <summary>See interface IAction.</summary>
      public override string PublicName { get { return ExperimentName; } }

#region description
// --------------------------------------------------------------------------------------------------------------
/// <summary>See interface INode.</summary>
      public override string Get(DescriptionType description)
      {
        switch (description)
        {
        case DescriptionType.Text: // most verbose
        // The Text and Graph descriptions share one base sentence. Only Graph adds the range
        // count.
        case DescriptionType.Graph: // one line
          {
            var builder = new StringBuilder();
            builder.Append("Full MS or SIM scan without HCD");
            var rangeCountSuffix = "";
            // The count includes the parent's own range plus one per child. With 2 children the
            // Graph text ends in " in 3 scan ranges"; with none, nothing is appended.
            if ((DescriptionType.Graph == description) && (0 != CompoundChildren.Count))
              rangeCountSuffix = string.Format(" in {0} scan ranges",
                CompoundChildren.Count + 1);
            builder.Append(rangeCountSuffix);
            return builder.ToString();
          }
        case DescriptionType.Name:
          // With children, the name carries the range count, for example "Full MS — SIM in 2 scan
          // ranges" for one child. Without children, or for any other description type, the base
          // result is used.
          if (CompoundChildren.Count > 0)
            return string.Format("{0} in {1} scan ranges", ExperimentName, CompoundChildren.Count + 1);
          break;
        } // switch
        return base.Get(description);
      }
#endregion

  } // class PlainFullscan

/**<summary>Scan range component created by PlainFullscan1.</summary>*/
  class PlainFullscanComponent1 : PlainFullscanComponent2
  {
// --------------------------------------------------------------------------------------------------------------
/// <summary>Creates an empty instance by invoking the base class. Must update RelevantData and create View.
/// </summary>
      internal PlainFullscanComponent1(IToolbox toolbox, InstrumentValues instrumentValues) :
        base(toolbox, instrumentValues)
      {
        // SpectrumDataType is removed from the flags set up by the base constructor, so this
        // component no longer carries that element.
        Relevant &= ~PrometheusElements.SpectrumDataType;
      }

#region PrometheusAction overrides
// --------------------------------------------------------------------------------------------------------------
/// <summary>Returns a new instance.</summary>
      protected override PrometheusAction CreateNewInstance()
      {
        // This creates the same component type rather than the base type, so new instances keep
        // the narrowed Relevant flags.
        return new PlainFullscanComponent1(Toolbox, InstrumentValues);
      }

      /** Name of the XML element. */
      protected override string XmlName
      {
        get { return "FullscanComponent.1"; }
      }
#endregion
  }

/**<summary>Full scan variant whose scan range components are PlainFullscanComponent1.</summary>*/
  class PlainFullscan1 : PlainFullscan2
  {
// --------------------------------------------------------------------------------------------------------------
/// <summary>Creates an empty instance by invoking the base class. Must update RelevantData and create View.
/// </summary>
      internal PlainFullscan1(IToolbox toolbox, InstrumentValues instrumentValues) :
        base(toolbox, instrumentValues)
      {
        // The parent drops SpectrumDataType just as its components do. Because Check masks
        // Relevant, the flag leaves Check as well, provided the base class computes Check as
        // PlainFullscan does.
        Relevant &= ~ PrometheusElements.SpectrumDataType;
      }

// --------------------------------------------------------------------------------------------------------------
/// <summary>Creates a new scan range component.</summary>
      protected override PlainFullscanComponent CreateComponent()
      {
        // This override makes SetCompoundChildren add PlainFullscanComponent1 children to this
        // variant.
        return new PlainFullscanComponent1(Toolbox, InstrumentValues);
      }

#region PrometheusAction overrides
// --------------------------------------------------------------------------------------------------------------
/// <summary>Returns a new instance.</summary>
      protected override PrometheusAction CreateNewInstance()
      {
        return new PlainFullscan1(Toolbox, InstrumentValues);
      }

      /** Name of the XML element. */
      protected override string XmlName
      {
        // This element name is distinct from the "Fullscan.4" used by PlainFullscan.
        get { return "Fullscan.1"; }
      }
#endregion
  } // class PlainFullscan1 : PlainFullscan2
}
