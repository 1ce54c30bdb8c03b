namespace Brimerel.MethodEditor.Deukalion.NlTrigger
{
using System;
using System.Collections.Generic;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;

/// <summary>
/// Editor node for the AIF scan attached to a full-scan NL trigger; it takes polarity, source
/// energy and isolation range from that parent scan.
/// </summary>
internal class NlTriggerAif : DeukalionAction
{
    private NlTriggerAifView m_view;
    internal NlTriggerAif(IToolbox toolbox, InstrumentValues instrumentValues) : base(toolbox, instrumentValues)
    {
        Relevant = (PrometheusElements.MasterId | PrometheusElements.Runtime | PrometheusElements.Polarity | PrometheusElements.SourceEnergy
                        | PrometheusElements.MassRange | PrometheusElements.IsolationRange | PrometheusElements.Resolution | PrometheusElements.AgcTarget
                        | PrometheusElements.MaxInjectTime | PrometheusElements.Microscans | PrometheusElements.HcdEnergy
                        | PrometheusElements.SteppedCollisionEnergy | PrometheusElements.SpectrumDataType
                            | PrometheusElements.NeutralLoss);

        m_view = new NlTriggerAifView(this);
        CompoundMaster_ContentChanged();
    }
    
    /// <summary>
    /// Converts a node of another type into this one. Passing a node of this same type throws. The
    /// source keeps its Guid but is disposed once copied, so callers must not use it afterwards.
    /// </summary>
    internal NlTriggerAif(NlTriggerAif source) : this(source.Toolbox, source.InstrumentValues)
    {
        if (source.GetType() == GetType())
        {
            throw new ArgumentException("Parameter must be of a derived class type.", "source");
        }
        source.CopyTo(this);
        Guid = source.Guid;
        source.Dispose();
    }
    
    /// <summary>
    /// Respect the field boundaries
    /// </summary>
    private void CompoundMaster_ContentChanged()
    {
        // Skipped while loading because the parent full scan may not exist yet;
        // FinishDeserialization runs this again once loading is done.
        if (InDeserialization)
        {
            return;
        }
        // m_view is still null if the CompoundMaster setter runs before the constructor has
        // assigned it.
        if (m_view != null)
        {
            // Clamps the scan range first, because its allowed limits depend on the parent full
            // scan.
            m_view.Recheck();
        }

        // Assert parent NlTrigger is full scan for AIF
        NlTriggerFullscan fullscan = CompoundMaster as NlTriggerFullscan;
        if (fullscan != null)
        {
            // copy parameters from full scan to AIF
            Polarity = fullscan.Polarity;
            SourceEnergy = fullscan.SourceEnergy;
            IsolationRange.Set(fullscan.IsolationRange);
        }
    }
    
    private void CompoundMaster_ContentChanged(object sender, System.EventArgs e)
    {
        CompoundMaster_ContentChanged();
    }
    
    protected override string XmlName
    {
        get { return "NlTriggerAif.4"; }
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
        // Relevant includes NeutralLoss, but this node is checked only against the AIF elements.
        get { return Relevant & ~PrometheusElements.NeutralLoss; }
    }
    
    public override void CollectedFeatureRequirements(HashSet<string> requiredFeatures, HashSet<string> errorCausingFeatures)
    {
        base.CollectedFeatureRequirements(requiredFeatures, errorCausingFeatures);
        // A first collision energy below 10 requires the LabileCompounds feature. An empty energy
        // list adds no requirement.
        if (HcdEnergies.Count > 0 && HcdEnergies[0] < 10m)
        {
            requiredFeatures.Add("LabileCompounds");
        }
    }
    
    protected override PrometheusAction CreateNewInstance()
    {
        return new NlTriggerAif(Toolbox, InstrumentValues);
    }
    
    // Called when deserialization of the node is done, but the complete method has not finished.
    // If the properties of the node depend on sibling nodes, xml property can not be set until they exist.
    // Since the parent node is flat in the xml document, 
    // the siblings always exist when FinishDeserialization is called.
    public override bool FinishDeserialization()
    {
        base.FinishDeserialization();
        CompoundMaster_ContentChanged();
        return true;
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

        // accept _only_ full scan as master compound
        if (parentCandidate is NlTriggerFullscan) 
        {
            return true;
        }

        return false;
    }

    public override bool Accepts(INode orphan)
    {
        return false;
    }
    
    /// <summary>
    /// Provides / Returns the master compound, without which the action can not exist.
    /// </summary>
    public override ICompoundMaster CompoundMaster
    {
        get { return base.CompoundMaster; }
        set
        {
            // Unsubscribe from the old parent before replacing it, so its changes stop reaching
            // this node.
            if (CompoundMaster != null)
            {
                ((INode)CompoundMaster).ContentChanged -= CompoundMaster_ContentChanged;
            }
            base.CompoundMaster = value;
            if (CompoundMaster != null)
            {
                ((INode)CompoundMaster).ContentChanged += CompoundMaster_ContentChanged;
                // Sync with the new parent at once rather than waiting for its next change.
                CompoundMaster_ContentChanged();
            }
        }
    }
    
    public override void New()
    {
        // Defaults are set inside one delayed update. ResetModified is called last so they do not
        // count as user edits.
        using (GetDelayedUpdate())
        {
            base.New();
            HcdEnergies = new CollisionEnergies(InstrumentValues, new decimal[] { DefaultNce });
            
            // 3e6, call it a day
            AgcTarget = 3000000;
                        
            // 80 to 1200
            MassRange.Set(80, 1200);

            // same as the scan range
            IsolationRange.Set(MassRange);

            ResetModified();
        }
    }

    internal const decimal DefaultNce = 35;
    public override string PublicName { get { return "Full MS / AIF / NL dd-MS² AIF component"; } }
}

internal class NlTriggerAif1 : NlTriggerAif2
{
    internal NlTriggerAif1(IToolbox toolbox, InstrumentValues instrumentValues) : base(
        toolbox, instrumentValues)
    {
        Relevant &= ~PrometheusElements.SteppedCollisionEnergy;
    }
    
    protected override PrometheusAction CreateNewInstance()
    {
        return new NlTriggerAif1(Toolbox, InstrumentValues);
    }
    protected override string XmlName
    {
        get { return "NlTriggerAif.1"; }
    }
}

}
