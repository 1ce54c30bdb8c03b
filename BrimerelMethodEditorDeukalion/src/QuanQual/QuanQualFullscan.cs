using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.Prometheus;

namespace Brimerel.MethodEditor.Deukalion.QuanQual {
  internal class QuanQualFullscan : CannedExperiment {
    #region fields
    /// <summary>
    /// the quanqual gui
    /// </summary>
    QuanQualFullscanView m_view;
    #endregion
    #region constants
    /// <summary>
    /// the experiment is called this in the node editor
    /// </summary>
    internal const string ExperimentName = "Targeted-SIM / dd-MS²";
    /// <summary>
    /// the templates where this experiment is available
    /// </summary>
    internal const string Templates = "General";
    #endregion
    #region ctor, copy, dispose
    /// <summary>
    /// standard constructor
    /// </summary>
    /// <param name="toolbox">the toolbox</param>
    /// <param name="instrumentValues">the instrument capabilities</param>
    internal QuanQualFullscan(IToolbox toolbox, InstrumentValues instrumentValues)
      : base(toolbox, instrumentValues, null) {
      Relevant = PrometheusElements.MasterId | PrometheusElements.Runtime | PrometheusElements.MassRange | PrometheusElements.IsolationRange |
        PrometheusElements.Resolution | PrometheusElements.AgcTarget | PrometheusElements.HcdEnergy | PrometheusElements.SourceEnergy |
        PrometheusElements.Polarity | PrometheusElements.MaxInjectTime | PrometheusElements.Microscans | PrometheusElements.Loop_Count |
        PrometheusElements.MsxCount | PrometheusElements.Inclusion | PrometheusElements.DdMasterId | PrometheusElements.SpectrumDataType |
        PrometheusElements.TargetSorting | PrometheusElements.MsxCountSuggestion | PrometheusElements.IsolationOffset;

      m_view = new QuanQualFullscanView(this);

      MassRange.Changed += Range_Changed;
      IsolationRange.Changed += Range_Changed;
    }

    /// <summary>
    /// copy ctor
    /// </summary>
    /// <param name="source">to be copied</param>
    internal QuanQualFullscan(QuanQualFullscan source)
      : this(source.Toolbox, source.InstrumentValues) {
      // The copy constructor rejects an exact QuanQualFullscan source and only takes a derived
      // type such as QuanQualFullscan1, so it serves to upgrade an older stored version into this
      // class; the source is disposed after copying and must not be used afterwards.
      if (source.GetType() == GetType())
        throw new ArgumentException("Parameter must be of a derived class type.", nameof(source));
      source.CopyTo(this);
      // The Guid is taken over explicitly so the upgraded node keeps the identity of the node it
      // replaces.
      Guid = source.Guid;
      source.Dispose();
    }

    /// <summary>
    /// Detaches the range events and releases the cached images.
    /// </summary>
    protected override void Dispose(bool disposeEvenManagedStuff) {
      // Each cleanup step has its own try block so that a failure in one step does not stop the
      // remaining steps or the call to the base class.
      if (disposeEvenManagedStuff) {
        try {
          MassRange.Changed -= Range_Changed;
          IsolationRange.Changed -= Range_Changed;
        } catch {
        }

        Image toBeDisposed;
        try {
          toBeDisposed = m_standardImage;
          // The field is cleared before the image is disposed, so the Image getter reloads a fresh
          // icon rather than returning a disposed one.
          m_standardImage = null;
          if (toBeDisposed != null)
            toBeDisposed.Dispose();
        } catch {
        }
        try {
          toBeDisposed = m_multipleInstancesImage;
          m_multipleInstancesImage = null;
          if (toBeDisposed != null)
            toBeDisposed.Dispose();
        } catch {
        }
      }
      base.Dispose(disposeEvenManagedStuff);
    }
    #endregion
    #region event handler
    void Range_Changed(object sender, EventArgs e) {
      // Range changes fired while values are restored are ignored; FinishDeserialization rechecks
      // the view once after all values are in place.
      if (InDeserialization)
        return;
      m_view.Recheck();
    }
    #endregion
    #region tree structure and class behavior
    #region Children
    /// <summary>
    /// Catch the ms/msn as a known type
    /// </summary>
    internal QuanQualMsMs MsMs {
      get {
        // Accepts allows only one QuanQualMsMs child, so the first child is always that type when
        // present; null means no dd-MS² node is attached yet.
        return Children.Count == 0 ? null : (QuanQualMsMs)Children[0];
      }
    }
    #endregion
    #region IsUsingLetterbox
    public override bool IsUsingLetterbox {
      get {
        // The letterbox is forced on as soon as the dd-MS² child uses any multiple charge states
        // setting other than zero.
        if (MsMs != null && MsMs.MultipleChargeStates != 0)
          return true;
        return base.IsUsingLetterbox;
      }
    }
    #endregion
    #endregion
    #region IGui
    #region Image
    Image m_standardImage, m_multipleInstancesImage;

    /// <summary>
    /// Gets the Image of this node.
    /// </summary>
    /// <value>The Image.</value>
    public override Image Image {
      get {
        QuanQualMsMs msms = MsMs;
        // multiple charge states unfocused are only available for direct infusion; nevertheless we change the icon
        if (msms != null && msms.MsxCount * msms.Loop_Count > 1) {
          // Each icon is loaded once and cached until Dispose releases it.
          if (m_multipleInstancesImage == null)
            m_multipleInstancesImage = Resources.MethodQuanQuals; // QuanQual icon with multiple charge states feature
          return m_multipleInstancesImage;
        }
        if (m_standardImage == null)
          m_standardImage = Resources.MethodQuanQual;
        return m_standardImage; // QuanQual icon
      }
    }
    #endregion
    #endregion
    #region IStorable
    /// <summary>
    /// Gets the name under which this node is stored.
    /// </summary>
    /// <value>The storage name.</value>
    protected override string XmlName {
      // The ".4" suffix is the current storage version; older stored versions are read by
      // subclasses that override this name.
      get { return "QuanQualFullscan.4"; }
    }
    #endregion
    #region IActionNode
    #region CoreView
    /// <summary>
    /// Gets the view that is used in the right part of the experiment tree page.
    /// </summary>
    /// <value>The view.</value>
    public override IPrometheusActionView CoreView {
      get { return m_view; }
    }
    #endregion
    #region InheritParentsMasterId
    /// <summary>
    /// Gets a value indicating whether the node shall use the master id of the parent node.
    /// </summary>
    protected override bool InheritParentsMasterId {
      // This node uses its own master id and does not take the one from its parent.
      get { return false; }
    }
    #endregion
    #region Check
    /// <summary>
    /// Gets a <see cref="Brimerel.MethodEditor.Generic.PrometheusElements"/> bit vector that contains all flags that indicated
    /// that some of those settings are currently inconsistent and need to be checked and filled by the user.
    /// Ie. the end time setting in a time segment, whilst the "as needed" box is unchecked.
    /// Or the isolation offset, when the check box is checked and the isolation list value is set to e.g. 1.
    /// </summary>
    /// <value>The elements that need to be checked, filled or set by the user.</value>
    public override PrometheusElements Check { // this one is intensionally not marked with a condition attribute, since this knows it already and must not import further PrometheusElements flags into it
      get {
        // Relevant is masked so DdMasterId never shows up as a setting to check, even if a derived
        // class adds it to Relevant.
        return Relevant & ~PrometheusElements.DdMasterId;
      }
    }
    #endregion
    #region CreateNewInstance
    /// <summary>
    /// Creates a new instance of the derived class to be used for serialization/deserialization and for cloning.
    /// </summary>
    /// <returns>new instance</returns>
    protected override PrometheusAction CreateNewInstance() {
      return new QuanQualFullscan(Toolbox, InstrumentValues);
    }
    #endregion
    #region DeserializeValues
    /// <summary>
    /// Deserializes the previously saved values determined by <see cref="GetSignificantValues"/> or emitted by <see cref="SerializeValues"/>.
    /// This one (compared to <see cref="DeserializeAttributes"/>) works exclusevely without <see cref="ISerializationAttributes"/> in an <see cref="IDictionary{string,object}"/> directly.
    /// Implementations are required to cast to the respective object types ie. string, int, ...
    /// </summary>
    /// <param name="values">A dictionary containing objects mapped by strings to props/fields.</param>
    protected override void DeserializeValues(ISerializationDictionary values) {
      base.DeserializeValues(values);

      // The isolation start is never read back from storage; it is reset to the instrument
      // placeholder width, and only the end value carries the stored isolation width.
      IsolationRange.Start = InstrumentValues.IsolationWidthDummy; //0.4m standad value (ignored)
      ISerializationAttributes attributes;
      // Retrieving "Isolation_high" by its explicit name is needed so that JSON deserialization
      // succeeds, even though the attributes returned here are not used.
      IsolationRange.End = values.RetrieveDecimal("Isolation_high", out attributes, UnitsMz); // otherwise the json deserialization will fail due to the explicit naming, though it's not further required
    }
    #endregion
    #region FinishDeserialization
    /// <summary>
    /// Finishes the deserialization, this method is always called even if all properties
    /// could be restored and no further steps have to be taken by this method.
    /// </summary>
    /// <returns>true, iff Edit() shall be called automatically</returns>
    public override bool FinishDeserialization() {
      base.FinishDeserialization();
      m_view.Recheck();
      // Returning true asks for Edit() to be called automatically after loading.
      return true;
    }
    #endregion
    #region GetStorageState
    /// <summary>
    /// assess the content of this node
    /// </summary>
    /// <param name="desired">the criteria + states + severities to look for</param>
    /// <param name="items">the question marks appended if they match the desired criteria</param>
    /// <param name="reset">the cfr21 results that are reset at the start of one assessment</param>
    public override void GetStorageState(Cfr21Entry.Type desired, IList<Cfr21Entry> items, Cfr21Entry.Type reset) {

      // An empty inclusion list is only reported as an entity warning; if the method has no
      // inclusion table at all, nothing is reported.
      if ((desired & Cfr21Entry.Type.Entity) != 0) {
        ITableInclusion inclusion = NodeTools.FindLeaf<ITableInclusion>(Toolbox.FindUp<IMethod>(this));
        if (inclusion != null && inclusion.DataRows < 1)
          items.Add(new Cfr21Entry(Cfr21Entry.Type.Entity, "Inclusion list is empty", Get(DescriptionType.Action) + ".General." + SummaryHelperInvariant.GetName(typeof(QuanQualMsMsView), "Inclusion"))); // Inclusion List Empty
      }

      base.GetStorageState(desired, items, reset);
    }
    #endregion
    #region CanCollapse
    /// <summary>
    /// Determines whether this node can collapse from the tree view.
    /// </summary>
    /// <returns></returns>
    public override bool CanCollapse() {
      return true;
    }

    /// <summary>
    /// Determines whether this node can expand its children in the tree view.
    /// </summary>
    /// <returns></returns>
    public override bool CanExpand() {
      // Children are never expanded in the tree; the dd-MS² child stays hidden under this node.
      return false;
    }
    #endregion
    #region AcceptsInCompound
    /// <summary>
    /// Determines whether this node can move the orphans to its child compounds
    /// </summary>
    /// <param name="orphan">The orphan.</param>
    /// <returns>
    /// 	<c>true</c> if this instance can reparent the specified orphan to its child compound parent; otherwise, <c>false</c>.
    /// </returns>
    public override bool AcceptsInCompound(IAction orphan) {
      return false;
    }
    #endregion
    #region CanLinkTo
    /// <summary>
    /// Determines whether whether this instance can link to the specified parent candidate
    /// </summary>
    /// <param name="parentCandidate">The parent candidate.</param>
    /// <returns>
    /// 	<c>true</c> if this instance [can link to] the specified parent candidate; otherwise, <c>false</c>.
    /// </returns>
    public override bool CanLinkTo(IAction parentCandidate) {
      return base.CanLinkTo(parentCandidate);
    }
    #endregion
    #region Accepts
    /// <summary>
    /// the only accepted child: a single dd-MS² node
    /// </summary>
    /// <param name="orphan">the child to be validated</param>
    /// <returns>true, if the child shall be accepted by the tree structure</returns>
    public override bool Accepts(INode orphan) {
      // A second child is refused once one exists, which keeps the cast in MsMs valid.
      if (orphan == null || Children.Count > 0)
        return false;

      if (orphan is QuanQualMsMs)
        return true;

      return false;
    }
    #endregion
    #region New
    /// <summary>
    /// Set the parameters to their default values
    /// </summary>
    public override void New() {
      // The delayed update gathers all default assignments into one notification rather than one
      // per property.
      using (GetDelayedUpdate()) {
        base.New();

        MassRange.Set(150, 2000);
        AgcTarget = 50000;
        Loop_Count = 5;
        Inclusion = 1;

        MaxInjectTime = 100; // Maximum injection time
        DdMasterId = 0; // Most intense peak

        HcdEnergies = new CollisionEnergies(InstrumentValues, new decimal[] { 0 });

        // The start value is a placeholder that the instrument ignores; the end value holds the
        // actual default isolation width.
        IsolationRange.Start = InstrumentValues.IsolationWidthDummy; //0.4m standad value (ignored)
        IsolationRange.End = InstrumentValues.IsolationWidthDefault; //2m standard value

        TargetSorting = 0; // Intensity
        AutoMsxDetectMassRange = 0;

        // Resetting the modified flag makes a freshly defaulted node count as unchanged.
        ResetModified();
      }
    }
    #endregion
    #endregion
    #region Get
    /// <summary>
    /// Gets the public name of the experiment.
    /// </summary>
    /// <value>The public name.</value>
    public override string PublicName { get { return ExperimentName; } }

    /// <summary>
    /// Gets the specified description type.
    /// </summary>
    /// <param name="description">The description type.</param>
    /// <returns>text</returns>
    public override string Get(DescriptionType description) {
      switch (description) {
        case DescriptionType.ExperimentFilter:
        case DescriptionType.ExperimentToolTip:
          return "Targeted-SIM scan followed by data dependent MS/MS scans";
        default:
          return base.Get(description);
      }
    }
    #endregion
  }
  /// <summary>
  /// When the integration has taken part some versions after its development, we
  /// can no longer serialize and deserialize into the storage format that has been
  /// fixed. Then, with this class, the method is deserializable as earlier method
  /// versions and additionally the new features can be made available, when the
  /// method is opened by a future method version (older than 23 Mar 2010).
  /// </summary>
  internal class QuanQualFullscan1 : QuanQualFullscan2 {
    internal QuanQualFullscan1(IToolbox toolbox, InstrumentValues instrumentValues) : base(toolbox, instrumentValues) {
      // This older storage version drops the Fno element from the relevant settings.
      Relevant &= ~PrometheusElements.None; // no flags
    }
    protected override PrometheusAction CreateNewInstance() {
      return new QuanQualFullscan1(Toolbox, InstrumentValues);
    }
    protected override string XmlName {
      // Methods stored under version 1 are loaded through this class and can then be copied into
      // the current version with the copy constructor.
      get { return "QuanQualFullscan.1"; }
    }
  }
}
