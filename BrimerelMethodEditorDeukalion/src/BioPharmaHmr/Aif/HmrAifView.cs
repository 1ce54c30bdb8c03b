/*
 * A property-grid view over an HmrAif experiment in which each public property reads and writes
 * straight through to the parent action, while attributes set its category, label, allowed values
 * and when it is shown. The constructor caches the parent's instrument values and builds two range
 * presenters that turn the parent's runtime and mass range into grid-editable ranges on each read.
 * Hidden Show* and limit properties feed the ShowIf and NumericCheck attributes by name. Two pairs
 * of properties, Resolution/ResolutionD20 and HcdEnergy/HcdEnergyLow, edit one parent value each,
 * and Inform reports whichever member of each pair the same flag makes visible.
 */
using System.ComponentModel;
using System.Drawing.Design;
using g = Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Editors;
using Brimerel.MethodEditor.Deukalion.Editors;
using Brimerel.MethodEditor.Exactive.Editors;
using Brimerel.Prometheus;

namespace Brimerel.MethodEditor.Deukalion.BioPharmaHmr.Aif
{
    /// <summary>
    /// TM and GEN hold the same text, so the sort string lists "General" twice before "AIF".
    /// </summary>
    [CategorySort(TM + ";" + GEN + ";" + AIF)]
    internal class HmrAifView : PrometheusActionView
    {
        /// <summary>
        /// Runtime, Polarity and In-source CID use TM, and Inform groups them under GEN, so both
        /// constants must keep the same text for the grid and the report to agree.
        /// </summary>
        private const string TM = "General";
        private const string GEN = "General";
        private const string AIF = "AIF";

        /// <summary>
        /// Every public property delegates to this action; the view itself keeps no edited values.
        /// </summary>
        HmrAif m_parent;

        /// <summary>
        /// Presenters that wrap the parent's range objects into new IUiRange instances on each
        /// getter call.
        /// </summary>
        IUiRange m_massFactory;
        IUiRange m_timeFactory;
        InstrumentValues m_instrumentValues;

        /// <summary>
        /// Initializes a new instance of the <see cref="HmrAifView"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        internal HmrAifView(HmrAif parent)
        {
            m_parent = parent;
            m_instrumentValues = m_parent.InstrumentValues;
            // The mass presenter gets its minimum, maximum, lower cut-off and minimum width
            // through ValueProxy wrappers around the four private methods below, all read from the
            // Hmr-named instrument values; the fractions range, 100000 and true are passed as
            // given.
            m_massFactory = new MassRangePresenterWithLowerCutOff(
                new ValueProxy(this.MassRangeMinimum),
                new ValueProxy(this.MassRangeMaximum),
                new ValueProxy(this.IsolationRangeMinimumCutOff),
                new ValueProxy(this.MinimumRangeWidth),
                m_instrumentValues.MassRangeFractionsRange,
                100000,
                true);
            // Runtime is offered from 0 up to the instrument's method time maximum, with the scan
            // event minimum duration and "min" as units.
            m_timeFactory = m_parent.Toolbox.CreateTimeRangePresenter(0, m_instrumentValues.MethodTimeMaximum, 2, m_instrumentValues.ScanEventTimeMinimumDuration, false, "min");
        }

        /// <summary>
        /// Browsable(false) keeps these limit helpers off the grid; they exist only to be wrapped
        /// by ValueProxy in the constructor.
        /// </summary>
        [Browsable(false)]
        decimal MassRangeMinimum() { return m_instrumentValues.MassRangeHmrMinimum; }

        [Browsable(false)]
        decimal MassRangeMaximum() { return m_instrumentValues.MassRangeHmrMaximum; }

        [Browsable(false)]
        decimal IsolationRangeMinimumCutOff() { return m_instrumentValues.IsolationRangeMinimumCutOff; }

        [Browsable(false)]
        decimal MinimumRangeWidth() { return m_instrumentValues.MassRangeHmrMinimumSpan; }

        /// <summary>
        /// Gets or sets the time range.
        /// </summary>
        /// <value>The time range.</value>
        [Category(TM)]
        [DisplayName("Runtime")]
        [DescriptionName("Runtime")]
        public IUiRange TimeRange
        {
            get
            {
                // Each read builds a new range from the parent's Runtime; an edited range reaches
                // the parent only through the setter, which calls Runtime.Set instead of replacing
                // the parent's range object.
                return this.m_timeFactory.CreateFrom(m_parent.Runtime);
            }
            set
            {
                m_parent.Runtime.Set(value);
            }
        }

        /// <summary>
        /// Gets or sets the polarity.
        /// </summary>
        /// <value>The polarity.</value>
        [Category(TM)]
        [DisplayName("Polarity")]
        [DescriptionName("Polarity")]
        public g.InstrumentPolarity Polarity
        {
            get
            {
                return m_parent.Polarity;
            }
            set
            {
                m_parent.Polarity = value;
            }
        }

        [Browsable(false)]
        internal bool ShowSourceEnergy
        {
            get
            {
                // Because the SourceEnergy getter turns null into 0, a parent with no source
                // energy counts as off: the row is hidden for non-Advanced users until a value
                // above 0 is entered.
                return SourceEnergy > 0m || this.m_parent.UserRole == UserRole.Advanced;
            }
        }

        [Browsable(false)]
        internal decimal SourceEnergyMaximum
        {
            get
            {
                return m_instrumentValues.SourceCidSketchHmrMaximum;
            }
        }

        /// <summary>
        /// Gets or sets the in-source CID energy.
        /// </summary>
        /// <value>The in-source CID energy.</value>
        [Category(TM)]
        [DisplayName("In-source CID")]
        [DescriptionName("In-source CID", typeof(HmrDescriptions))]
        [NumericCheck("0", "SourceEnergyMaximum", 1, Units = "eV")]
        [ShowIf("ShowSourceEnergy")]
        public decimal? SourceEnergy
        {
            get
            {
                // A null source energy shows as 0 in the grid, but the setter passes whatever the
                // grid sends, including null, straight to the parent.
                return m_parent.SourceEnergy ?? 0;
            }
            set
            {
                m_parent.SourceEnergy = value;
            }
        }

        [Browsable(false)]
        internal bool ShowMicroscans
        {
            get
            {
                // With the usual single microscan the row stays hidden unless the user role is
                // Advanced; a value of 2 or more makes it visible to everyone.
                return this.Microscans > 1 || this.m_parent.UserRole == UserRole.Advanced;
            }
        }

        /// <summary>
        /// Gets or sets the microscans.
        /// </summary>
        /// <value>The microscans.</value>
        [Category(AIF)]
        [DisplayName("Microscans")]
        [DescriptionName("Microscans")]
        [NumericCheck("1", "10", 0 )]
        [ShowIf("ShowMicroscans")]
        public int Microscans
        {
            get
            {
                return m_parent.Microscans;
            }
            set
            {
                m_parent.Microscans = value;
            }
        }

        /// <summary>
        /// Gets or sets the resolution.
        /// </summary>
        /// <value>The resolution.</value>
        [Category(AIF)]
        [DisplayName("Resolution")]
        [DescriptionName("Resolution")]
        [NumericSelection(17500, "{0:N0}")]
        [NumericSelection(35000, "{0:N0}")]
        [NumericSelection(70000, "{0:N0}")]
        [NumericSelection(140000, "{0:N0}")]
        [NumericSelection(280000, "{0:N0}", If="HasEnhancedResolution")]
        [ShowIf("HasD20", ShowIfComparison.NotEqual, "1")]
        public decimal Resolution
        {
            // This row and ResolutionD20 edit the same parent Resolution, and the opposite ShowIf
            // conditions on HasD20 let only one of them appear; 280000 is offered only when
            // HasEnhancedResolution holds.
            get
            {
                return (decimal)m_parent.Resolution;
            }
            set
            {
                // The grid works in decimal and the parent in int; the explicit cast truncates,
                // which loses nothing for the whole-number selections offered here.
                m_parent.Resolution = (int)value;
            }
        }

        /// <summary>
        /// Gets or sets the resolution on D20 instruments.
        /// </summary>
        /// <value>The resolution.</value>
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
            // Same parent value as Resolution, with its own list of choices; 7500 is offered only
            // when HasLetterbox holds.
            get
            {
                return (decimal)m_parent.Resolution;
            }
            set
            {
                m_parent.Resolution = (int)value;
            }
        }

        /// <summary>
        /// HmrAif.AgcTargetDefault is the AGC target that New sets, so the field is hidden again
        /// after a reset.
        /// </summary>
        [Browsable(false)]
        internal bool ShowAgcTarget
        {
            get
            {
                // Comparison is exact, so any AGC target other than the default, for example
                // 1000000 against a different default, reveals the row for every user role.
                return (this.AgcTarget != HmrAif.AgcTargetDefault || this.m_parent.UserRole == UserRole.Advanced);
            }
        }

        /// <summary>
        /// Gets or sets the AGC target.
        /// </summary>
        /// <value>The AGC target.</value>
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
        [ShowIf("ShowAgcTarget")]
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

        [Browsable(false)]
        internal bool ShowMaxInjectTime
        {
            get
            {
                // The row stays hidden while the inject time equals the minimum, which the
                // NumericCheck on MaxInjectTime substitutes with the text "auto", and appears once
                // any other value is set or the user is Advanced.
                return (this.MaxInjectTime != MaxInjectTimeMinimum || this.m_parent.UserRole == UserRole.Advanced);
            }
        }

        [Browsable(false)]
        internal decimal MaxInjectTimeMaximum
        {
            get
            {
                return m_instrumentValues.MaxInjectTimeMaximum;
            }
        }

        [Browsable(false)]
        internal decimal MaxInjectTimeMinimum
        {
            get
            {
                // The minimum comes from the parent action, unlike the maximum, which comes from
                // the instrument values.
                return m_parent.MaxInjectTimeMinimum;
            }
        }

        /// <summary>
        /// Gets or sets the maximum inject time.
        /// </summary>
        /// <value>The maximum inject time.</value>
        [Category(AIF)]
        [DisplayName("Maximum IT")]
        [DescriptionName("Maximum IT")]
        [NumericCheck("MaxInjectTimeMinimum", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000", MinimumSubstitutes = "auto;")]
        [ShowIf("ShowMaxInjectTime")]
        public decimal MaxInjectTime
        {
            get
            {
                // Binds to the parent's MaxInjectTimeAutoGui rather than a raw inject time, so any
                // mapping between "auto" and a number stays in the parent.
                return m_parent.MaxInjectTimeAutoGui;
            }
            set
            {
                m_parent.MaxInjectTimeAutoGui = value;
            }
        }

        /// <summary>
        /// HmrAif.DefaultNce, so the editor's default matches the value a new experiment gets.
        /// </summary>
        [Browsable(false)]
        internal decimal DefaultValueHcd
        {
            get 
            {
                return HmrAif.DefaultNce;
            }
        }
        
        /// <summary>
        /// Gets or sets the HCD collision energies.
        /// </summary>
        /// <value>The HCD collision energies.</value>
        [Category(AIF)]
        [DisplayName("CE / stepped CE")]
        [DescriptionName("CE / stepped CE")]
        [RefreshProperties ( RefreshProperties.Repaint )]
        [DefaultValueFor(typeof(decimal), "DefaultValueHcd", Indirect = true)]
        [Editor(typeof(CollisionEnergyEditor), typeof(UITypeEditor))]
        [Editor(typeof(Exactive.Editors.CollisionEnergyConverter), typeof(TypeConverter))]
        [ShowIf("HasLabileCompoundSupport", ShowIfComparison.NotEqual, "True")]
        public CollisionEnergies HcdEnergy
        {
            // Reads and writes the same HcdEnergies collection as HcdEnergyLow;
            // HasLabileCompoundSupport decides which of the two rows shows, and they differ only
            // in their type converter.
            get { return this.m_parent.HcdEnergies; }
            set { this.m_parent.HcdEnergies = value; }
        }

        /// <summary>
        /// Gets or sets the HCD collision energies, allowing low absolute values.
        /// </summary>
        /// <value>The HCD collision energies.</value>
        [Category(AIF)]
        [DisplayName("CE / stepped CE")]
        [DescriptionName("CE / stepped CE")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValueFor(typeof(decimal), "DefaultValueHcd", Indirect = true)]
        [Editor(typeof(CollisionEnergyEditor), typeof(UITypeEditor))]
        [Editor(typeof(LowAbsoluteCollisionEnergyConverter), typeof(TypeConverter))]
        [ShowIf("HasLabileCompoundSupport")]
        public CollisionEnergies HcdEnergyLow
        {
            // Twin of HcdEnergy using LowAbsoluteCollisionEnergyConverter, shown only when
            // HasLabileCompoundSupport is true.
            get { return this.m_parent.HcdEnergies; }
            set { this.m_parent.HcdEnergies = value; }
        }

        /// <summary>
        /// Gets or sets the mass range.
        /// </summary>
        /// <value>The mass range.</value>
        [Category(AIF)]
        [DisplayName("Scan range")]
        [DescriptionName("Scan range", typeof(HmrDescriptions))]
        public IUiRange MassRange
        {
            get
            {
                // As with TimeRange, each read builds a fresh range and the setter writes back
                // through MassRange.Set, so the parent keeps its own range object.
                return this.m_massFactory.CreateFrom(m_parent.MassRange);
            }
            set
            {
                m_parent.MassRange.Set(value);
            }
        }

        [Browsable(false)]
        internal bool ShowSpectrumDataType
        {
            get
            {
                // Shown to Advanced users, or to anyone once the data type differs from the
                // instrument's SpectrumDataTypeDefault.
                return this.m_parent.UserRole == UserRole.Advanced ||
                    this.SpectrumDataType != this.m_instrumentValues.SpectrumDataTypeDefault;
            }
        }

        /// <summary>
        /// Indicate either the data shall be profile or centroid.
        /// </summary>
        /// <value>The spectrum data type.</value>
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



        /// <summary>
        /// Informs the specified reporter.
        /// </summary>
        /// <param name="reporter">The reporter.</param>
        public override void Inform(Generic.Reporter.Reporter reporter)
        {

            // Each AddValue names a property of this view by string, so renaming a property here
            // needs the matching string changed; the call order sets the report order.
            reporter.StackNewGroups(GEN);

            reporter.AddValue("TimeRange", g.PrometheusElements.Runtime);


            reporter.PopStackNewGroups(GEN);
            reporter.AddValue("Polarity", g.PrometheusElements.Polarity) ;
            reporter.AddValue("SourceEnergy", g.PrometheusElements.SourceEnergy);


            reporter.PopStackNewGroups(AIF);



            reporter.AddValue("Microscans", g.PrometheusElements.Microscans);
            // Uses the same HasD20 flag that drives the ShowIf pair, so the report names whichever
            // resolution row the grid displays.
            reporter.AddValue(HasD20 ? "ResolutionD20" : "Resolution", g.PrometheusElements.Resolution);
            reporter.AddValue("AgcTarget", g.PrometheusElements.AgcTarget); 
            // Passes the same minimum and maximum that the NumericCheck on MaxInjectTime uses, so
            // the report sees the grid's limits.
            reporter.AddValue("MaxInjectTime", g.PrometheusElements.MaxInjectTime,
                MaxInjectTimeMinimum, MaxInjectTimeMaximum);
            // Picks between the two collision-energy rows by HasLabileCompoundSupport, matching
            // their ShowIf attributes.
            reporter.AddValue(HasLabileCompoundSupport ? "HcdEnergyLow" : "HcdEnergy", g.PrometheusElements.HcdEnergy);
            reporter.AddValue("MassRange", g.PrometheusElements.MassRange);
            reporter.AddValue("SpectrumDataType", g.PrometheusElements.SpectrumDataType);
        }

        /// <summary>
        /// Gets the node.
        /// </summary>
        /// <value>The node.</value>
        [Browsable(false)]
        public override PrometheusAction Node { get { return this.m_parent; } }
    }
}
