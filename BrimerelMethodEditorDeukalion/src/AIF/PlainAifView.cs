/*
 * Presents the settings of a PlainAif node in a property grid, where each public property reads
 * and writes straight through to the parent and its attributes set category, label, allowed values
 * and visibility. The constructor takes the instrument limits from the parent and builds two range
 * presenters, one for run time and one for mass range; the mass presenter gets its bounds from the
 * private limit methods. Predicates such as ShowSourceEnergy hide rarely changed settings unless
 * the user role is Advanced or the value is not at its usual setting. Inform reports each property
 * to a Reporter, choosing between paired variants by HasD20 and HasLabileCompoundSupport.
 */
namespace Brimerel.MethodEditor.Deukalion.AIF
{
    using Generic;
    using Generic.Editors;
    using Generic.Reporter;
    using Link.PropertyGrids;
    using Deukalion;
    using Deukalion.Editors;

    using System.ComponentModel;

    /// <summary>
    /// The properties grid associated with <see cref="PlainAif"/>.
    /// </summary>
    [CategorySortAttribute("General;General;AIF")]
    class PlainAifView : PrometheusActionView
    {
        /// <summary>
        /// The node that every property delegates to; Node also returns it.
        /// </summary>
        private PlainAif m_parent;
        /// <summary>
        /// Taken from the parent once at construction, and the limit methods and
        /// MaxInjectTimeMaximum read this field rather than the parent.
        /// </summary>
        private InstrumentValues m_instrumentValues;
        /// <summary>
        /// TM and GEN hold the same text, so Runtime, Polarity and In-source CID all land in one
        /// grid category.
        /// </summary>
        private const string TM = "General";
        private const string GEN = "General";
        private const string AIF = "AIF";

        /// <summary>
        /// Built once with fixed bounds, so the time limits are read only at construction.
        /// </summary>
        private Link.PropertyGrids.IUiRange m_timeFactory;
        /// <summary>
        /// Its bound methods are passed as method groups, which makes them delegates, so the
        /// presenter can read the current limits instead of values captured at construction.
        /// </summary>
        private MassRangePresenterWithLowerCutOff m_massFactory;

        internal PlainAifView(PlainAif parent)
        {
            m_parent = parent;
            m_instrumentValues = m_parent.InstrumentValues;

            // The range runs from 0 to MethodTimeMaximum, shows two decimals and keeps its ends at
            // least ScanEventTimeMinimumDuration apart; supportCenterWidth false leaves out the
            // centre and width form.
            m_timeFactory = m_parent.Toolbox.CreateTimeRangePresenter(0.0m,
                m_instrumentValues.MethodTimeMaximum,
                displayDigits: 2,
                minimumDistance: m_instrumentValues.ScanEventTimeMinimumDuration,
                supportCenterWidth: false);
            m_massFactory = new MassRangePresenterWithLowerCutOff(
                MassRangeMinimum,
                MassRangeMaximum,
                IsolationRangeMinimumCutOff,
                MinimumRangeWidth,
                m_instrumentValues.MassRangeFractionsRange,
                m_instrumentValues.MassRangeRatioMaximum,
                true);
        }

        [Browsable(false)]
        private decimal MassRangeMinimum()
        {
            return m_instrumentValues.MassRangeMinimum;
        }

        [Browsable(false)]
        private decimal MassRangeMaximum()
        {
            return m_instrumentValues.MassRangeMaximum;
        }

        [Browsable(false)]
        private decimal IsolationRangeMinimumCutOff()
        {
            return m_instrumentValues.IsolationRangeMinimumCutOff;
        }

        [Browsable(false)]
        private decimal MinimumRangeWidth()
        {
            // The smallest allowed range width is the switching span plus the epsilon range; with
            // a span of 1.0 and an epsilon of 0.4 a range must be at least 1.4 wide.
            return m_instrumentValues.IsolationRangeSwitchingSpan +
                m_instrumentValues.MassRangeEpsilonRange;
        }

        #region General

        #region TimeRange

        /// <summary>
        /// Integrated run-time.
        /// </summary>
        [Category(TM)]
        [DisplayName("Runtime")]
        [DescriptionName("Runtime")]
        public Link.PropertyGrids.IUiRange TimeRange
        {
            // Each read wraps the parent's Runtime in a new presenter range, while a write copies
            // the values into the existing Runtime object through Set instead of replacing it.
            get { return m_timeFactory.CreateFrom(m_parent.Runtime); }
            set { m_parent.Runtime.Set(value); }
        }
        #endregion

        #region Polarity

        /// <summary>
        /// The ion polarity.
        /// </summary>
        [Category(TM)]
        [DisplayName("Polarity")]
        [DescriptionName("Polarity")]
        public InstrumentPolarity Polarity
        {
            get { return m_parent.Polarity; }
            set { m_parent.Polarity = value; }
        }
        #endregion

        #region SourceEnergy

        [Browsable(false)]
        internal bool ShowSourceEnergy
        {
            get
            {
                // Since the getter turns null into 0, a node with no source energy hides this row
                // from users who are not Advanced.
                return (SourceEnergy > 0.0M) || (m_parent.UserRole == UserRole.Advanced);
            }
        }

        /// <summary>
        /// The voltage gradient across heated capillary between the Ion Sweep Cone and the source-side capillary aperture.
        /// </summary>
        [Category(GEN)]
        [DisplayName("In-source CID")]
        [DescriptionName("In-source CID")]
        [NumericCheck("0", "100", 1, Units = "eV")]
        [ShowIf("ShowSourceEnergy")]
        public decimal? SourceEnergy
        {
            get
            {
                decimal? energy = m_parent.SourceEnergy;
                // A null energy is shown as 0 rather than blank; the setter still passes whatever
                // the grid gives, null included, to the parent.
                return energy.HasValue ? energy : 0.0m;
            }
            set
            { 
                m_parent.SourceEnergy = value;
            }
        }
        #endregion
        #endregion
        #region AIF

        #region Microscans

        [Browsable(false)]
        internal bool ShowMicroscans
        {
            // The default single microscan stays hidden unless the user role is Advanced.
            get { return (Microscans > 1) || (m_parent.UserRole == UserRole.Advanced); }
        }

        /// <summary>
        /// Number of microscans.
        /// </summary>
        [Category(AIF)]
        [DisplayName("Microscans")]
        [DescriptionName("Microscans")]
        [NumericCheck("1", "10", 0)]
        [ShowIf("ShowMicroscans")]
        public int Microscans
        {
            get { return m_parent.Microscans; }
            set { m_parent.Microscans = value; }
        }
        #endregion

        #region MS1 resolution

        /// <summary>
        /// The resolving power of the detector at m/z=200 Th.
        /// </summary>
        [Category(AIF)]
        [DisplayName("Resolution")]
        [DescriptionName("Resolution")]
        [NumericSelection(17500, "{0:N0}")]
        [NumericSelection(35000, "{0:N0}")]
        [NumericSelection(70000, "{0:N0}")]
        [NumericSelection(140000, "{0:N0}")]
        [NumericSelection(280000, "{0:N0}", If = "HasEnhancedResolution")]
        [ShowIf("HasD20", ShowIfComparison.NotEqual, "1")]
        public decimal Resolution
        {
            // Resolution and ResolutionD20 both map to the parent's one Resolution value; their
            // ShowIf conditions on HasD20 are opposites, so only one list of choices shows at a
            // time.
            get { return m_parent.Resolution; }
            // The decimal-to-int cast drops any fraction, so 17500.0 is stored as 17500.
            set { m_parent.Resolution = (int)value; }
        }

        /// <summary>
        /// The resolving power of the detector at m/z=200 Th.
        /// </summary>
        [Category(AIF)]
        [DisplayName("Resolution")]
        [DescriptionName("Resolution")]
        [NumericSelection(7500, "{0:N0}", If = "HasLetterbox")]
        [NumericSelection(15000, "{0:N0}")]
        [NumericSelection(30000, "{0:N0}")]
        [NumericSelection(45000, "{0:N0}")]
        [NumericSelection(60000, "{0:N0}")]
        [NumericSelection(120000, "{0:N0}")]
        [NumericSelection(240000, "{0:N0}")]
        [ShowIf("HasD20", ShowIfComparison.Equal, "1")]
        public decimal ResolutionD20
        {
            // Same backing value as Resolution, offering the choice list used when HasD20 equals
            // 1; 7500 appears only when HasLetterbox holds.
            get { return m_parent.Resolution; }
            set { m_parent.Resolution = (int)value; }
        }
        #endregion

        #region AGC
        /// <summary>
        /// AGC target which is the estimate of the ion population that will fill the C-trap or
        /// CID multipole to 40% of the charge capacity.
        /// </summary>
        [Category(AIF)]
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
        public int AgcTarget
        {
            get
            {
                return m_parent.AgcTarget;
            }
            set
            {
                m_parent.AgcTarget = value;
            }
        }
        #endregion

        #region Maximum Injection Time
        [Browsable(false)]
        internal decimal MaxInjectTimeMaximum
        {
            // Named as the upper bound in the NumericCheck on MaxInjectTime, so the allowed range
            // runs from 1 to this instrument limit, entered in ms with s as a factor of 1000.
            get { return m_instrumentValues.MaxInjectTimeMaximum; }
        }

        /// <summary>
        /// Maximum ion accumulation time for the C-trap.
        /// </summary>
        [Category(AIF)]
        [DisplayName("Maximum IT")]
        [DescriptionName("Maximum IT")]
        [NumericCheck("1", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000")]
        public decimal MaxInjectTime
        {
            get { return m_parent.MaxInjectTime;}
            set { m_parent.MaxInjectTime = value; }
        }
        #endregion

        #region HCD Energy
        [Browsable(false)]
        internal decimal DefaultValueHcd
        {
            // Named indirectly by the DefaultValueFor attributes on both HCD energy properties, so
            // the grid's default is PlainAif.DefaultNce.
            get { return PlainAif.DefaultNce; }
        }
        /// <summary>
        /// The HCD collision energy setting to be applied to the precursor ions inside the HCD multipole.
        /// </summary>
        [Category(AIF)]
        [DisplayName("(N)CE / stepped (N)CE")]
        [DescriptionName("(N)CE / stepped (N)CE", typeof(DeukalionDescriptions))]
        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValueFor(typeof(decimal), "DefaultValueHcd", Indirect = true)]
        [Editor(typeof(CollisionEnergyEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Editor(typeof(Editors.CollisionEnergyConverter), typeof(TypeConverter))]
        [ShowIf("HasLabileCompoundSupport", ShowIfComparison.NotEqual, "True")]
        public CollisionEnergies HcdEnergy
        {
            // HcdEnergy and HcdEnergyLow share the parent's HcdEnergies and differ only in their
            // type converter; their ShowIf conditions on HasLabileCompoundSupport are opposites,
            // so exactly one is visible.
            get { return m_parent.HcdEnergies; }
            set { m_parent.HcdEnergies = value; }
        }

        [Category(AIF)]
        [DisplayName("(N)CE / stepped (N)CE")]
        [DescriptionName("(N)CE / stepped (N)CE", typeof(DeukalionDescriptions))]
        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValueFor(typeof(decimal), "DefaultValueHcd", Indirect = true)]
        [Editor(typeof(CollisionEnergyEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Editor(typeof(LowCollisionEnergyConverter), typeof(TypeConverter))]
        [ShowIf("HasLabileCompoundSupport")]
        public CollisionEnergies HcdEnergyLow
        {
            get { return m_parent.HcdEnergies; }
            set { m_parent.HcdEnergies = value; }
        }

        #endregion

        #region MassRange

        /// <summary>
        /// MS1 scan range.
        /// </summary>
        [Category(AIF)]
        [DisplayName("Scan range")]
        [DescriptionName("Scan range")]
        public Link.PropertyGrids.IUiRange MassRange
        {
            // Works like TimeRange, but the presenter also applies the isolation lower cut-off and
            // the minimum width from the limit methods.
            get { return m_massFactory.CreateFrom(m_parent.MassRange); }
            set { m_parent.MassRange.Set(value); }
        }
        #endregion

        #region DataType
        [Browsable(false)]
        internal bool ShowSpectrumDataType
        {
            get
            {
                // The row appears for Advanced users, or for any user once the type differs from
                // the instrument default, so a changed value is never hidden.
                return (m_parent.UserRole == UserRole.Advanced)
                    || (SpectrumDataType != m_instrumentValues.SpectrumDataTypeDefault);
            }
        }

        [Category(AIF)]
        [DisplayName("Spectrum data type")]
        [DescriptionName("Spectrum data type")]
        [ShowIf("ShowSpectrumDataType")]
        public SpectrumDataType SpectrumDataType
        {
            get
            {
                return m_parent.SpectrumDataType;
            }
            set
            {
                m_parent.SpectrumDataType = value;
            }
        }
        #endregion
        #endregion

        #region Inform implementation

        public override void Inform(Reporter reporter)
        {
            // TimeRange is reported inside the GEN group opened here and closed right after;
            // Polarity and SourceEnergy are added after that group has been closed.
            reporter.StackNewGroups(GEN);
            reporter.AddValue("TimeRange", PrometheusElements.Runtime);
            reporter.PopStackNewGroups(GEN);

            reporter.AddValue("Polarity", PrometheusElements.Polarity);
            reporter.AddValue("SourceEnergy", PrometheusElements.SourceEnergy);

            // The property names reported below are the ones in the AIF category, and each string
            // matches a property name in this class.
            reporter.PopStackNewGroups(AIF);
            reporter.AddValue("Microscans", PrometheusElements.Microscans);
            // Reports whichever resolution variant the grid shows, using the same HasD20 test as
            // the ShowIf attributes.
            reporter.AddValue(HasD20 ? "ResolutionD20" : "Resolution", PrometheusElements.Resolution);
            reporter.AddValue("AgcTarget", PrometheusElements.AgcTarget);
            reporter.AddValue("MaxInjectTime", PrometheusElements.MaxInjectTime);
            // Likewise picks the visible HCD variant through the same HasLabileCompoundSupport
            // test as the ShowIf attributes.
            reporter.AddValue(HasLabileCompoundSupport ? "HcdEnergyLow" : "HcdEnergy", PrometheusElements.HcdEnergy);
            reporter.AddValue("MassRange", PrometheusElements.MassRange);
            reporter.AddValue("SpectrumDataType", PrometheusElements.SpectrumDataType);
        }

        #endregion

        [Browsable(false)]
        public override PrometheusAction Node
        {
            // Gives the parent action, so code holding only the view can reach the edited node.
            get { return m_parent; }
        }
    }
}
