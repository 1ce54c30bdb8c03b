using System;
using System.ComponentModel;
using Brimerel.MethodEditor.Exactive.Editors;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Editors;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.Prometheus;

namespace Brimerel.MethodEditor.Exactive.FS_AIF
{
    /// <summary>
    /// Class to handle the view of <see cref="FsAifFragmentation"/>.
    /// </summary>
    internal class FsAifFragmentationView : PrometheusActionView
    {
        #region Member variables.

        /// <summary>
        /// Parent class.
        /// </summary>
        private FsAifFragmentation m_parent;
        
        /// <summary>
        /// Mass range presenter, ensures all mass range constraints have been met.
        /// </summary>
        private MassRangePresenterWithLowerCutOff m_massFactory;

        /// <summary>
        /// Time range presenter, ensures all time range constraints have been met.
        /// </summary>
        private IUiRange m_timeFactory;
        
        /// <summary>
        /// Instrument values for range checks.
        /// </summary>
        private InstrumentValues m_instrumentValues;

        #endregion
        
        #region Constructors.
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent"><see cref="FsAifFragmentation"/> that is the parent.</param>
        internal FsAifFragmentationView(FsAifFragmentation parent)
        {
            m_parent = parent;
            m_instrumentValues = m_parent.InstrumentValues;
            
            // The lower bound, cut-off and width are passed as method groups rather than values,
            // so the presenter re-evaluates them on each use and follows later changes to the
            // master full scan's range.
            m_massFactory = 
                new MassRangePresenterWithLowerCutOff(
                    MassRangeMinimum, 
                    MassRangeMaximum, 
                    IsolationRangeMinimumCutOff,
                    MinimumRangeWidth,
                    m_instrumentValues.MassRangeFractionsRange,
                    m_instrumentValues.MassRangeRatioMaximum,
                    true);
            
            m_timeFactory =
                m_parent.Toolbox.CreateTimeRangePresenter(
                    0,
                    m_instrumentValues.MethodTimeMaximum,
                    2,
                    m_instrumentValues.ScanEventTimeMinimumDuration,
                    false,
                    "min",
                    null,
                    null);
        }
        
        #endregion
        
        #region Methods.
        
        /// <summary>
        /// Gets the minimum mass range.
        /// </summary>
        /// <returns>Minimum of range.</returns>
        [Browsable(false)]
        private decimal MassRangeMinimum()
        {
            // The master is read on every call; when it is not an FsAifFullscan (or not yet set),
            // the plain instrument minimum applies.
            FsAifFullscan fullScan = m_parent.CompoundMaster as FsAifFullscan;
            if (fullScan != null)
            {
                // The AIF start may not fall below the full scan's end divided by the maximum
                // range ratio, rounded to the instrument's decimal places. Example: end 1200,
                // ratio 15, 0 places gives 80, so a 50 instrument minimum is lifted to 80.
                return Math.Max(
                    m_instrumentValues.MassRangeMinimum, 
                    Math.Round(
                        fullScan.MassRange.End / (decimal)m_instrumentValues.MassRangeRatioMaximum,
                        m_instrumentValues.MassRangeFractionsRange));
            }
            
            return m_instrumentValues.MassRangeMinimum;
        }

        /// <summary>
        /// Gets the maximum mass range.
        /// </summary>
        /// <returns>Maximum of range.</returns>
        [Browsable(false)]
        private decimal MassRangeMaximum()
        {
            return m_instrumentValues.MassRangeMaximum;
        }

        /// <summary>
        /// Gets the isolation range min.
        /// </summary>
        /// <returns>Minimum of range.</returns>
        [Browsable(false)]
        private decimal IsolationRangeMinimumCutOff()
        {
            FsAifFullscan fullScan = m_parent.CompoundMaster as FsAifFullscan;
            if (fullScan != null)
            {
                // With a full-scan master, the cut-off is that scan's own start, so the AIF range
                // is bounded below by the full scan it follows.
                return fullScan.MassRange.Start;
            }
            
            return m_instrumentValues.IsolationRangeMinimumCutOff;
        }
        
        /// <summary>
        /// Gets the minimum range width in m/z.
        /// </summary>
        /// <returns>Minimum range width in m/z.</returns>
        [Browsable(false)]
        private decimal MinimumRangeWidth()
        {
            // The narrowest allowed width is the switching span plus the epsilon, so a range
            // exactly at the switching span is still rejected.
            return m_instrumentValues.IsolationRangeSwitchingSpan + m_instrumentValues.MassRangeEpsilonRange;
        }

        /// <summary>
        /// Checks the isolation range start and end and adjusts it to ensure it is valid.
        /// </summary>
        internal void Recheck()
        {
            // Start and end are copied out first because the presenter adjusts them by reference;
            // the range is only written back once, as a pair.
            decimal start = m_parent.MassRange.Start;
            decimal end = m_parent.MassRange.End;
            
            m_massFactory.Recheck(ref start, ref end);
            
            // Setting both ends in one call avoids an intermediate state where the new start
            // exceeds the old end.
            m_parent.MassRange.Set(start, end);
        }

        #endregion
    
        #region Overridden Properties.

        /// <summary>
        /// The time range.
        /// </summary>
        [Category("General")]
        [DisplayName("Runtime")]
        [DescriptionName("Runtime")]
        [Lend(typeof(FsAifFullscanView),ParentCollect=true)]
        public IUiRange TimeRange
        {
            // A fresh presenter-wrapped range is built on each read, so the grid always shows the
            // runtime with the current limits applied.
            get { return m_timeFactory.CreateFrom(m_parent.Runtime); }
            set { m_parent.Runtime.Set(value); }
        }
        
        /// <summary>
        /// Gets/sets the instrument polarity.
        /// </summary>
        [Category("General")]
        [DisplayName("Polarity")]
        [DescriptionName("Polarity")]
        [Lend(typeof(FsAifFullscanView), ParentCollect=true)]
        public InstrumentPolarity Polarity
        {
            get { return m_parent.Polarity; }
            set { m_parent.Polarity = value; }
        }

        /// <summary>
        /// Determines whether to show the source energy.
        /// </summary>
        [Browsable(false)]
        internal bool ShowSourceEnergy
        {
            get
            {
                // The field stays visible whenever a non-zero value is set, so a basic user can
                // still see and clear an energy an advanced user entered.
                return (SourceEnergy > 0) ||
                       (m_parent.UserRole == UserRole.Advanced);
            }
        }
        
        /// <summary>
        /// Gets/sets the source energy.
        /// </summary>
        [Category("General")]
        [DisplayName("In-source CID")]
        [DescriptionName("In-source CID")]
        [NumericCheck("0", "100", 1, Units= "eV")]
        [ShowIf("ShowSourceEnergy")]
        [Lend(typeof(FsAifFullscanView),ParentCollect=true)]
        public decimal? SourceEnergy
        {
            // Null is shown as 0 so the 0–100 check and the visibility test above have a number to
            // compare; writes still pass null through.
            get { return m_parent.SourceEnergy ?? 0; } 
            set { m_parent.SourceEnergy = value; }
        }

        /// <summary>
        /// Determines whether to show the micro-scans.
        /// </summary>
        [Browsable(false)]
        internal bool ShowMicroscansAif
        {
            get
            {
                // Only a value above the single-microscan default forces the field into view for
                // non-advanced users.
                return (MicroscansAif > 1) ||
                       (m_parent.UserRole == UserRole.Advanced);
            }
        }

        /// <summary>
        /// Gets/sets the value for <see cref="FsAifFragmentation.Microscans" />.
        /// </summary>
        [Category("AIF")]
        [DisplayName("Microscans")]
        [DescriptionName("Microscans")]
        [NumericCheck("1", "10", 0)]
        [Lend(typeof(FsAifFullscanView), ParentCollect = true)]
        [ShowIf("ShowMicroscansAif")]
        public int MicroscansAif
        {
            get { return m_parent.Microscans; }
            set { m_parent.Microscans = value; }
        }

        /// <summary>
        /// Gets/sets the value for <see cref="FsAifFragmentation.Resolution" />.
        /// </summary>
        [Category("AIF")]
        [DisplayName("Resolution")]
        [DescriptionName("Resolution")]
        [NumericSelection(17500, "{0:N0}")]
        [NumericSelection(35000, "{0:N0}")]
        [NumericSelection(70000, "{0:N0}")]
        [NumericSelection(140000, "{0:N0}")]
        [NumericSelection(280000, "{0:N0}", If = "HasEnhancedResolution")]
        [Lend(typeof(FsAifFullscanView), ParentCollect = true)]
        [ShowIf("HasD20", ShowIfComparison.NotEquals, "1")]
        public decimal ResolutionAif
        {
            // This and ResolutionD20Aif map to the same stored value; the ShowIf on HasD20 means
            // only one of the two selection lists is shown at a time.
            get { return (decimal)m_parent.Resolution; }
            // The cast truncates any fraction; the offered selections are all whole numbers.
            set { m_parent.Resolution = (int)value; }
        }

        /// <summary>
        /// Gets/sets the value for <see cref="FsAifFragmentation.Resolution" />.
        /// </summary>
        [Category("AIF")]
        [DisplayName("Resolution")]
        [DescriptionName("Resolution")]
        [NumericSelection(15000, "{0:N0}")]
        [NumericSelection(30000, "{0:N0}")]
        [NumericSelection(60000, "{0:N0}")]
        [NumericSelection(120000, "{0:N0}")]
        [NumericSelection(240000, "{0:N0}")]
        [Lend(typeof(FsAifFullscanView), ParentCollect = true)]
        [ShowIf("HasD20", ShowIfComparison.Equals, "1")]
        public decimal ResolutionD20Aif
        {
            get { return (decimal)m_parent.Resolution; }
            set { m_parent.Resolution = (int)value; }
        }

        /// <summary>
        /// Gets/sets the value for <see cref="FsAifFragmentation.AgcTarget" />.
        /// </summary>
        [Category("AIF")]
        [DisplayName("AGC target")]
        [DescriptionName("AGC target")]
        [NumericSelection(500000, "{0:0e0}")]
        [NumericSelection(1000000, "{0:0e0}")]
        [NumericSelection(3000000, "{0:0e0}")]
        [NumericSelection(5000000, "{0:0e0}")]
        [Lend(typeof(FsAifFullscanView), ParentCollect = true)]
        public int AgcTargetAif
        {
            get { return m_parent.AgcTarget; }
            set { m_parent.AgcTarget = value; }
        }

        /// <summary>
        /// Gets the maximum injection time.
        /// </summary>
        [Browsable(false)]
        internal decimal MaxInjectTimeMaximum
        {
            // Exposed by name so the NumericCheck on MaxInjectTimeAif can read an
            // instrument-dependent upper bound instead of a constant.
            get { return m_instrumentValues.MaxInjectTimeMaximum; }
        }

        /// <summary>
        /// Gets/sets the value for <see cref="FsAifFragmentation.MaxInjectTime" />.
        /// </summary>
        [Category("AIF")]
        [DisplayName("Maximum IT")]
        [DescriptionName("Maximum IT")]
        [NumericCheck("1", "MaxInjectTimeMaximum", 0, Units="ms;s=1000")]
        [Lend(typeof(FsAifFullscanView), ParentCollect = true)]
        public decimal MaxInjectTimeAif
        {
            get { return m_parent.MaxInjectTime; }
            set { m_parent.MaxInjectTime = value; }
        }

        /// <summary>
        /// Gets the HCD default energy.
        /// </summary>
        [Browsable(false)]
        internal decimal DefaultValueHcd
        {
            // Supplies the default collision energy through DefaultValueFor, using the
            // instrument's default mode.
            get { return m_instrumentValues.GetCollisionEnergyDefaultUi(m_instrumentValues.CollisionEnergyModeDefault); }
        }

        /// <summary>
        /// Gets/sets the value for <see cref="FsAifFragmentation.HcdEnergies" />.
        /// </summary>
        [Category("AIF")]
        [DisplayName("CE / stepped CE")]
        [DescriptionName("CE / stepped CE")]
        [Lend(typeof(FsAifFullscanView), ParentCollect = true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValueFor(typeof(decimal), "DefaultValueHcd", Indirect = true)]
        [Editor(typeof(CollisionEnergyEditor),typeof(System.Drawing.Design.UITypeEditor))]
        [Editor(typeof(Editors.CollisionEnergyConverter),typeof(TypeConverter))]
        public CollisionEnergies HcdEnergyAif
        {
            get { return m_parent.HcdEnergies; }
            set { m_parent.HcdEnergies = value; }
        }

        /// <summary>
        /// Gets/sets the value for <see cref="FsAifFragmentation.MassRange" />.
        /// </summary>
        [Category("AIF")]
        [DisplayName("Scan range")]
        [DescriptionName("Scan range")]
        [Lend(typeof(FsAifFullscanView), ParentCollect = true)]
        public IUiRange MassRangeAif
        {
            // Wrapped by the mass presenter so the master-dependent limits computed above are
            // applied when the grid reads the range.
            get { return m_massFactory.CreateFrom(m_parent.MassRange); }
            set { m_parent.MassRange.Set(value); }
        }

        /// <summary>
        /// Determines whether to show the spectrum data type.
        /// </summary>
        [Browsable(false)]
        internal bool ShowSpectrumDataType
        {
            get
            {
                // The field is shown to non-advanced users only when the value differs from the
                // instrument default, so a changed setting is never hidden.
                return (m_parent.UserRole == UserRole.Advanced) ||
                       (SpectrumDataTypeAif != m_instrumentValues.SpectrumDataTypeDefault);
            }
        }
        
        /// <summary>
        /// Gets/sets the value for <see cref="FsAifFragmentation.SpectrumDataType" />.
        /// </summary>
        [Category("AIF")]
        [DisplayName("Spectrum data type")]
        [DescriptionName("Spectrum data type")]
        [ShowIf("ShowSpectrumDataType")]
        [Lend(typeof(FsAifFullscanView), ParentCollect = true)]
        public SpectrumDataType SpectrumDataTypeAif
        {
            get { return m_parent.SpectrumDataType; }
            set { m_parent.SpectrumDataType = value; }
        }
        
        #endregion
        
        #region Interface Implementation of IPrometheusActionView

        /// <summary>
        /// Method provides way for view to inform the node of new information from the Reporter.
        /// </summary>
        /// <param name="reporter">The reporter.</param>
        public override void Inform(Brimerel.MethodEditor.Generic.Reporter.Reporter reporter)
        {
            // This view is not expected to receive reporter updates; any call throws.
            throw new NotImplementedException("This class should not have the need to implement this functionality.");
        }
        
        /// <summary>
        /// Gets the IPrometheusAction.
        /// </summary>
        [Browsable(false)]
        public override PrometheusAction Node
        {
            // The node reported is the fragmentation parent, not this view.
            get { return m_parent; }
        }
        
        #endregion
    }

    /// <summary>
    /// Full MS scan followed by All Ion Fragmentation scan.
    /// </summary>
    public class FsAifFullscan : CannedExperiment
    {
        #region Member variables.

        /// <summary>
        /// <see cref="FsAifFullscanView"/> that is the view of this class.
        /// </summary>
        private FsAifFullscanView m_view;

        #endregion

        #region Constants.

        /// <summary>
        /// Public name for this experiment.
        /// </summary>
        /// <remarks>This cannot be in Resources because the expret script relies onit in English.</remarks>
        internal const string ExperimentName = "Full MS / AIF";

        /// <summary>
        /// The templates that this class supports.
        /// </summary>
        internal const string Templates = "General";

        #endregion

        #region Constructors.

        /// <summary>
        /// Constructor for Prometheus FS_AIF constructor.
        /// </summary>
        /// <param name="toolbox">The perspective toolbox</param>
        /// <param name="instrumentValues">The instrument values for constraints.</param>
        protected internal FsAifFullscan(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues, Resources.MethodFullMs_Aif)
        {
            // Set what this node uses.
            Relevant = PrometheusElements.Runtime | PrometheusElements.MassRange | PrometheusElements.IsolationRange |
                       PrometheusElements.Resolution | PrometheusElements.AgcTarget | PrometheusElements.HcdEnergy | PrometheusElements.SourceEnergy |
                       PrometheusElements.Polarity | PrometheusElements.MaxInjectTime |
                       PrometheusElements.Microscans | PrometheusElements.SpectrumDataType;
            
            // Override default view.
            m_view = new FsAifFullscanView(this);

            // Set up other events needed.
            MassRange.Changed += MassRange_Changed;
        }

        /// <summary>
        /// IDisposable
        /// </summary>
	    protected override void Dispose(bool disposeEvenManagedStuff)
	    {
            // Handlers are detached only on an explicit dispose; during finalization the MassRange
            // object may already be gone.
            if (disposeEvenManagedStuff)
            {
                try
                {
	                // Errors while unhooking are swallowed so the base dispose below still runs.
	                MassRange.Changed -= MassRange_Changed;
                }
                catch
                {/* no action taken*/}
            }

            // Called last so the base class can release MassRange only after the handler has been
            // removed.
            base.Dispose(disposeEvenManagedStuff);
	    }
        
        #endregion

        #region Events.
        
        /// <summary>
        /// Updates the Isolation Range when the Mass Range changes.
        /// </summary>
        private void MassRange_Changed(object sender, EventArgs e)
        {
            // AIF isolation range matches 
            IsolationRange.Set(MassRange);
        }
        
        #endregion
        
        #region Non-overridden properties.

        /// <summary>
        /// Gets the aif <see cref="FsAifFragmentation"/>.
        /// </summary>
        internal FsAifFragmentation Aif
        {
            // Returns null when no child is attached yet; a child of another type would make the
            // cast throw, which AcceptsInCompound rules out.
            get { return CompoundChildren.Count == 0 ? null : (FsAifFragmentation)CompoundChildren[0]; }
        }
        
        #endregion

        #region Method Events.

        /// <summary>
        /// Gets the xml name.
        /// </summary>
        protected override string XmlName
        {
            // The ".2" suffix separates this layout from FsAifFullscan1's ".1", so each is read
            // back by its own class.
            get { return "FsAifFullscan.2"; }
        }

        /// <summary>
        /// Get the default view of this object.
        /// </summary>
        public override IPrometheusActionView CoreView
        {
            get { return m_view; }
        }

        /// <summary>
        /// Determines whether the sibling props and master Id are included on children.
        /// </summary>
        protected override bool InheritParentsMasterId
        {
            // Children do not take the master Id or sibling properties from this experiment.
            get { return false; }
        }

        /// <summary>
        /// Checks this segments properties against all templates.
        /// </summary>
        /// <returns>Invalid properties.</returns>
        public override PrometheusElements Check
        {
            // Every relevant element is checked except the extended properties.
            get { return Relevant & ~PrometheusElements.ExtendedProperties; }
        }

        /// <summary>
        /// Returns a new empty instance of this object
        /// </summary>
        /// <returns>A new instance</returns>
        protected override PrometheusAction CreateNewInstance()
        {
            // Used for cloning; a subclass that does not override this would get a base
            // FsAifFullscan back.
            return new FsAifFullscan(Toolbox, InstrumentValues);
        }

        /// <summary>
        /// Determines whether the children can be collapsed.
        /// </summary>
        /// <returns>True if it can, otherwise false.</returns>
        public override bool CanCollapse()
        {
            return true;
        }

        /// <summary>
        /// Whether it can expand the children.
        /// </summary>
        /// <returns>True if it can, otherwise false.</returns>
        public override bool CanExpand()
        {
            return false;
        }

        /// <summary>
        /// Whether the orphan is accepted within the compound.
        /// </summary>
        /// <param name="orphan">The orphan.</param>
        /// <returns>True if it can, otherwise false.</returns>
        public override bool AcceptsInCompound(IAction orphan)
        {
            if (orphan == null) return false;
            // Only a single child is allowed; once one is attached, every other is refused.
            if (CompoundChildren.Count > 0) return false;// Only one.
            // An exact type match is used, so subclasses such as FsAifFragmentation1 are rejected
            // here and handled by FsAifFullscan1 instead.
            if (orphan.GetType() == typeof(FsAifFragmentation)) return true;
            return false;
        }

        /// <summary>
        /// Determines whether this object can be linked to the potential parent.
        /// </summary>
        /// <param name="parentCandidate">The potential parent.</param>
        /// <returns>True if it can, otherwise false.</returns>
        public override bool CanLinkTo(IAction parentCandidate)
        {
            if (parentCandidate == null) return false;
            // This experiment may only sit directly under a segment or a template.
            if (parentCandidate is ISegment || parentCandidate is ITemplate) return true;
            return false;
        }

        /// <summary>
        /// Determines whether this instance can accept the specified orphan.
        /// </summary>
        /// <param name="orphan">The orphan.</param>
        /// <returns>True if accepted, otherwise false.</returns>
        public override bool Accepts(INode orphan)
        {
            // Plain node drops are always refused; the one child is added through
            // AcceptsInCompound.
            return false;
        }

        /// <summary>
        /// Adds defaults for a new one.
        /// </summary>
        public override void New()
        {
            // Change notifications are held until the block ends, so the defaults arrive as one
            // update.
            using (GetDelayedUpdate())
            {
                base.New();

                // A single collision energy of 0 is the starting value.
                HcdEnergies = new CollisionEnergies(InstrumentValues, new decimal[]{0});
                AgcTarget = 3000000;
                // Setting MassRange raises Changed, which already copies it into IsolationRange;
                // the explicit copy below keeps them equal even while updates are delayed.
                MassRange.Set(120, 1200);
                IsolationRange.Set(MassRange);
                
                // Marked unmodified so freshly applied defaults do not count as user edits.
                ResetModified();
            }
        }

        /// <summary>
        /// Gets the public name.
        /// </summary>
        public override string PublicName
        {
            get { return ExperimentName; }
        }

        /// <summary>
        /// Gets the specified description.
        /// </summary>
        /// <param name="description">The type of description desired.</param>
        /// <returns>THe description string.</returns>
        public override string Get(DescriptionType description)
        {
            if (description == DescriptionType.BlockIdentifier ||
                description == DescriptionType.TreeComponent)
            {
                // This fixed English text is returned for both block identifier and tree
                // component; other description types go to the base.
                return"Full MS scan followed by All Ion Fragmentation scan";
            }
            
            return base.Get(description);
        }
        
        #endregion
    }
}
