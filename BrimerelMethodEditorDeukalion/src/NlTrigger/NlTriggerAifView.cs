/*
 * Exposes one NlTriggerAif node to the property grid: each public property reads from and writes
 * to the owning node, so this view keeps no method values of its own beyond two range presenters.
 * Attributes give each property its category, label, allowed values and units, and ShowIf names
 * the internal bool properties below that decide visibility. Limits for the scan range come from
 * methods that look up the node's CompoundMaster each time they run, so they follow whichever
 * NlTriggerFullscan the node is linked to. The node calls Recheck whenever its master's content
 * changes, which clamps the node's mass range back into those limits.
 */
namespace Brimerel.MethodEditor.Deukalion.NlTrigger
{
using System.ComponentModel;
using System.Drawing.Design;
using Brimerel.MethodEditor.Deukalion.Editors;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Editors;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;

// dd-ms2 display names do not distinguish AIF from Full ms.  Here, we are the AIF props view.
internal class NlTriggerAifView : PrometheusActionView
{
    /// <summary>
    /// Owning node; every grid property below delegates to it, and the mass limit methods read its
    /// CompoundMaster.
    /// </summary>
    private NlTriggerAif m_parent;
    private MassRangePresenterWithLowerCutOff m_massFactory;
    private IUiRange m_timeFactory;
    private InstrumentValues m_instrumentValues;

    internal NlTriggerAifView(NlTriggerAif parent)
    {
        m_parent = parent;
        m_instrumentValues = m_parent.InstrumentValues;
        // Passes the limit methods rather than fixed numbers, so the lower bound and lower cut-off
        // can follow the current full scan; the final true is handed on to the presenter as is.
        m_massFactory = new MassRangePresenterWithLowerCutOff(
            new ValueProxy(MassRangeMinimum),
            new ValueProxy(MassRangeMaximum),
            new ValueProxy(IsolationRangeMinimumCutOff),                            
            new ValueProxy(MinimumRangeWidth),                            
            m_instrumentValues.MassRangeFractionsRange, 
            m_instrumentValues.MassRangeRatioMaximum, 
            true);
        // Runtime spans 0 to the instrument's method time maximum, with 2 decimals, the
        // instrument's minimum scan event duration and "min" as the unit.
        m_timeFactory = m_parent.Toolbox.CreateTimeRangePresenter(0, m_instrumentValues.MethodTimeMaximum, 
            2, m_instrumentValues.ScanEventTimeMinimumDuration, 
            false, "min", null, null);
    }

    [Browsable(false)]
    private decimal MassRangeMinimum()
    {
        // Lower bound is the full scan's upper end divided by the maximum range ratio, rounded to
        // MassRangeFractionsRange decimals, but never below the instrument minimum. Example: end
        // 1200, ratio 15, instrument minimum 50 gives max(50, 80) = 80.
        NlTriggerFullscan fullScan = m_parent.CompoundMaster as NlTriggerFullscan;
        if (fullScan != null)
        {
            return System.Math.Max(
                m_instrumentValues.MassRangeMinimum,
                System.Math.Round(fullScan.MassRange.End / (decimal)m_instrumentValues.MassRangeRatioMaximum,
                    m_instrumentValues.MassRangeFractionsRange)
                );
        }
        else
        {
            // Without a full scan master, such as before linking, only the instrument limit
            // applies.
            return m_instrumentValues.MassRangeMinimum;
        }
    }

    [Browsable(false)]
    private decimal MassRangeMaximum()
    {
        return m_instrumentValues.MassRangeMaximum;
    }

    [Browsable(false)]
    private decimal IsolationRangeMinimumCutOff()
    {
        // The lower cut-off is the start of the full scan's own mass range, so the AIF range is
        // checked against where the full scan begins.
        NlTriggerFullscan fullScan = m_parent.CompoundMaster as NlTriggerFullscan;
        if (fullScan != null)
        {
            return fullScan.MassRange.Start;
        }
        else
        {
            return m_instrumentValues.IsolationRangeMinimumCutOff;
        }
    }

    [Browsable(false)]
    private decimal MinimumRangeWidth()
    {
        return m_instrumentValues.IsolationRangeMinimumSpan;
    }

    /// <summary>
    /// Copies the range ends into locals because the presenter adjusts them by reference, then
    /// writes both back even when neither changed.
    /// </summary>
    internal void Recheck()
    {
        decimal small = m_parent.MassRange.Start;
        decimal large = m_parent.MassRange.End;
        m_massFactory.Recheck(ref small, ref large);
        m_parent.MassRange.Set(small, large);
    }
    
    #region Triggering parameters
    
    [Category("General")]
    [DisplayName("Runtime")]
    [DescriptionName("Runtime")]
    [Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]   
    public IUiRange TimeRange
    {
        get
        {
            // A fresh presenter object wraps the current Runtime on each read; the setter copies
            // into the existing Runtime via Set instead of replacing it.
            return m_timeFactory.CreateFrom(m_parent.Runtime);
        }
        set
        {
            m_parent.Runtime.Set(value);
        }
    }

    [Category("General")]
    [DisplayName("Polarity")]
    [DescriptionName("Polarity")]
    [Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
    public InstrumentPolarity Polarity
    {
        get { return m_parent.Polarity; }
        set { m_parent.Polarity = value; }
    }
    #endregion

    #region General

    /// <summary>
    /// Controling GUI visibilty is currently done by "ShowIf"s
    /// This is only used for ShowIfs 
    /// </summary>
    [Browsable(false)]
    internal bool ShowSourceEnergy
    {
        get
        {
            // In-source CID stays visible for non-advanced users only once it is above 0, so a
            // value that was set is never hidden.
            return SourceEnergy > 0 || m_parent.UserRole == UserRole.Advanced;
        }
    }
    
    [Category("General")]
    [DisplayName("In-source CID")]
    [DescriptionName("In-source CID")]
    [NumericCheck("0", "100", 1, Units = "eV")]
    [ShowIf("ShowSourceEnergy")]
    [Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
    public decimal? SourceEnergy
    {
        // A null source energy shows as 0 in the grid, while the setter passes null through to the
        // node unchanged.
        get { return m_parent.SourceEnergy ?? 0; }
        set { m_parent.SourceEnergy = value; }
    }
    #endregion

    #region AIF view

    /// <summary>
    /// Controling GUI visibilty is currently done by "ShowIf"s
    /// This is only used for ShowIfs 
    /// </summary>
    [Browsable(false)]
    internal bool ShowMicroscansAif
    {
        get
        {
            // At the default of 1 microscan the field is hidden unless the user role is Advanced.
            return MicroscansAif > 1 || m_parent.UserRole == UserRole.Advanced;
        }
    }
    [Category("AIF")]
    [DisplayName("Microscans")]
    [DescriptionName("Microscans")]
    [NumericCheck("1", "10", 0)]
    [Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
    [ShowIf("ShowMicroscansAif")]
    public int MicroscansAif
    {
        get { return m_parent.Microscans; }
        set { m_parent.Microscans = value; }
    }

    /// <summary>
    /// This and ResolutionD20Aif share one label and both edit Resolution; the HasD20 ShowIf
    /// conditions are opposite, so exactly one of them is visible. The setter casts to int,
    /// dropping any fraction.
    /// </summary>
    [Category("AIF")]
    [DisplayName("Resolution")]
    [DescriptionName("Resolution")]
    [NumericSelection(17500, "{0:N0}")]
    [NumericSelection(35000, "{0:N0}")]
    [NumericSelection(70000, "{0:N0}")]
    [NumericSelection(140000, "{0:N0}")]
    [NumericSelection(280000, "{0:N0}", If = "HasEnhancedResolution")]
    [Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
    [ShowIf("HasD20", ShowIfComparison.NotEqual, "1")]
    public decimal ResolutionAif
    {
        get { return m_parent.Resolution; }
        set { m_parent.Resolution = (int)value; }
    }

    /// <summary>
    /// Offers the value list for the HasD20 case; 7500 appears only when HasLetterbox holds.
    /// </summary>
    [Category("AIF")]
    [DisplayName("Resolution")]
    [DescriptionName("Resolution")]
    [NumericSelection(7500, "{0:N0}", If = "HasLetterbox")]
    [NumericSelection(15000, "{0:N0}")]
    [NumericSelection(30000, "{0:N0}")]
    [NumericSelection(45000, "{0:N0}")]
    [NumericSelection(60000, "{0:N0}")]
    [NumericSelection(120000, "{0:N0}")]
    [NumericSelection(240000, "{0:N0}")]
    [Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
    [ShowIf("HasD20", ShowIfComparison.Equal, "1")]
    public decimal ResolutionD20Aif
    {
        get { return m_parent.Resolution; }
        set { m_parent.Resolution = (int)value; }
    }
    
    /// <summary>
    /// Straight row of values.
    /// </summary>
    [Category("AIF")]
    [DisplayName("AGC target")]
    [DescriptionName("AGC target")]
    [NumericSelection(20000, "{0:0e0}")]
    [NumericSelection(50000, "{0:0e0}")]
    [NumericSelection(100000, "{0:0e0}")]
    [NumericSelection(200000, "{0:0e0}")]
    [NumericSelection(500000, "{0:0e0}")]
    [NumericSelection(1000000, "{0:0e0}")]
    [NumericSelection(3000000, "{0:0e0}")]
    [NumericSelection(5000000, "{0:0e0}")]
    [Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
    public int AgcTargetAif
    {
        // The 3000000 that NlTriggerAif.New sets is one of the listed selections, so a new node
        // starts on a valid entry.
        get { return m_parent.AgcTarget; }
        set { m_parent.AgcTarget = value; }
    }

    /// <summary>
    /// The maximum value is configurable
    /// </summary>
    [Browsable(false)]
    internal decimal MaxInjectTimeMaximum
    {
        get { return m_instrumentValues.MaxInjectTimeMaximum; }
    }

    [Category("AIF")]
    [DisplayName("Maximum IT")]
    [DescriptionName("Maximum IT")]
    [NumericCheck("1", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000")]
    [Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
    public decimal MaxInjectTimeAif
    {
        get { return m_parent.MaxInjectTime; }
        set { m_parent.MaxInjectTime = value; }
    }

    /// <summary>   
    /// Tells the user where the default HCD energies are defined.
    /// </summary>
    [Browsable(false)]
    internal decimal DefaultValueHcd { get { return NlTriggerAif.DefaultNce; } }

    /// <summary>
    /// This and HcdEnergyAifLow edit the same HcdEnergies and are switched by
    /// HasLabileCompoundSupport; only the converter differs. NlTriggerAif adds the
    /// "LabileCompounds" feature requirement when the first energy is below 10.
    /// </summary>
    [Category("AIF")]
    [DisplayName("(N)CE / stepped (N)CE")]
    [DescriptionName("(N)CE / stepped (N)CE", typeof(DeukalionDescriptions))]
    [Lend(typeof(NlTriggerFullscanView), ParentCollect = true)] 
    [RefreshProperties(RefreshProperties.Repaint)]
    [DefaultValueFor(typeof(decimal), "DefaultValueHcd", Indirect = true)]
    [Editor(typeof(CollisionEnergyEditor), typeof(UITypeEditor))]
    [Editor(typeof(Editors.CollisionEnergyConverter), typeof(TypeConverter))]
    [ShowIf("HasLabileCompoundSupport", ShowIfComparison.NotEqual, "True")]
    public CollisionEnergies HcdEnergyAif
    {
        get { return m_parent.HcdEnergies; }
        set { m_parent.HcdEnergies = value; }
    }
    [Category("AIF")]
    [DisplayName("(N)CE / stepped (N)CE")]
    [DescriptionName("(N)CE / stepped (N)CE", typeof(DeukalionDescriptions))]
    [Lend(typeof(NlTriggerFullscanView), ParentCollect = true)] 
    [RefreshProperties(RefreshProperties.Repaint)]
    [DefaultValueFor(typeof(decimal), "DefaultValueHcd", Indirect = true)]
    [Editor(typeof(CollisionEnergyEditor), typeof(UITypeEditor))]
    [Editor(typeof(LowCollisionEnergyConverter), typeof(TypeConverter))]
    [ShowIf("HasLabileCompoundSupport")]
    public CollisionEnergies HcdEnergyAifLow
    {
        get { return m_parent.HcdEnergies; }
        set { m_parent.HcdEnergies = value; }
    }

    [Category("AIF")]
    [DisplayName("Scan range")]
    [DescriptionName("Scan range")]
    [Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
    public IUiRange MassRangeAif
    {
        get 
        { 
            // Reading through the mass presenter applies the limits computed above, which depend
            // on the linked full scan.
            return m_massFactory.CreateFrom(m_parent.MassRange);
        }
        set
        {
            m_parent.MassRange.Set(value);
        }
    }
    
    /// <summary>
    /// According to the view specs used to be "ShowOnDemand" to prevent casual users from switching them off. 
    /// However, to keep them as well as all other properties visible later on whilst having the expert mode available at 
    /// runtime, it seems better to use a boolean property that is then used for ShowIfs.
    /// However, ShowIfs visibility changes seem to be effective only at redraws that are triggered by the ui. 
    /// </summary>
    [Browsable(false)]
    internal bool ShowSpectrumDataType
    {
        // Spectrum data type shows for Advanced users, or for anyone once it differs from the
        // instrument's default, so a changed value stays visible.
        get { return m_parent.UserRole == UserRole.Advanced || SpectrumDataTypeAif != m_instrumentValues.SpectrumDataTypeDefault; }
    }

    /// <summary>
    /// Prometheus is not able to display NamedEnumerations properly, converting them to localized strings.  This one is not
    /// in the same assembly as the other named enumerations, so it doesn't get converted when loaded.
    /// </summary>
    [Category("AIF")]
    [DisplayName("Spectrum data type")]
    [DescriptionName("Spectrum data type")]
    [ShowIf("ShowSpectrumDataType")]
    [Lend(typeof(NlTriggerFullscanView), ParentCollect = true)]
    public SpectrumDataType SpectrumDataTypeAif
    {
        get { return m_parent.SpectrumDataType; }
        set { m_parent.SpectrumDataType = value; }
    }

    #endregion
   
    /// <summary>
    /// Every call throws, so this view adds nothing to a report.
    /// </summary>
    public override void Inform(Reporter reporter)
    {
        throw new System.NotImplementedException("This class should not have the need to implement this functionality.");
    }

    /// <summary>
    /// Preferrably internal. But then it does not compile, WHY?
    /// </summary>
    [Browsable(false)]
    public override PrometheusAction Node
    {
        // Returns the owning NlTriggerAif that every property of this view edits.
        get { return m_parent; }    
    }
}
}
