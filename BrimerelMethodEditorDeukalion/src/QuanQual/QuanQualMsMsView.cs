/*
 * Exposes the settings of one QuanQualMsMs action as property grid rows, most of them thin getters
 * and setters that read and write the action directly. Beyond the action, the view holds only its
 * InstrumentValues and two range presenters. Visibility, limits and choice lists come from
 * attributes that name other properties of this view as strings, so hidden helpers such as
 * ShowSourceEnergy or IsolationWindowMinimum are found by name and must keep their names. Limits
 * come from the instrument values and from the action's current mass range and AGC target, so some
 * bounds move as those values change. Recheck can be called to pull isolation window, fixed first
 * mass and isolation offset back inside those limits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using Brimerel.MethodEditor.Deukalion.Editors;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Editors;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link.PropertyGrids;

namespace Brimerel.MethodEditor.Deukalion.QuanQual
{
    /// <summary>
    /// This View attaches to a <see cref="QuanQualMsMs"/> Action.
    /// </summary>
    internal class QuanQualMsMsView : PrometheusActionView
    {
        /// <summary>
        /// The action that every property reads and writes; set once in the constructor and also
        /// returned as Node.
        /// </summary>
        private QuanQualMsMs m_parent;

        // convenient access to factories
        private IUiRange m_timeFactory;
        // "LC Holdoff/Apex Trigger"
        private IUiRange m_lcHoldoffTimeFactory;
        // property source
        private InstrumentValues m_instrumentValues;

        /// <summary>
        /// Initializes a new instance of the <see cref="QuanQualMsMsView"/> class.
        /// </summary>
        /// <param name="parent">The parent Action View.</param>
        internal QuanQualMsMsView( QuanQualMsMs parent )
        {
            // Order matters: m_instrumentValues must be taken from the parent before the
            // presenters below are built, since both read their limits from it. The limits are
            // passed in as values here, when the view is constructed.
            this.m_parent = parent;
            m_instrumentValues = m_parent.InstrumentValues;

            // Runtime presenter spanning 0 to the instrument's method time maximum; TimeRange uses
            // it to wrap the action's Runtime on each read.
            m_timeFactory = m_parent.Toolbox.CreateTimeRangePresenter( 0, m_instrumentValues.MethodTimeMaximum, 2, m_instrumentValues.ScanEventTimeMinimumDuration );

            // Units offered for the apex trigger value, each given with a factor relative to
            // seconds, so for example 2 min stands for 120 s.
            IList<Link.Toolbox.Serialization.IUnit> lcHoldoffTimeUnits = m_parent.Toolbox.CreateUnitList( "s;ms=0.001;min=60;h=3600" );
            // A single replacement shows the dash for the value 0; the same list is passed for
            // both replacement parameters below.
            List<IValueReplacement> valueNones = new List<IValueReplacement>( new IValueReplacement[] { new ValueReplacement( "―", 0.0m ) } );
            m_lcHoldoffTimeFactory = m_parent.Toolbox.CreateRangePresenter( m_instrumentValues.LcHoldoffRangeMinimum, m_instrumentValues.LcHoldoffRangeMaximum, m_instrumentValues.LcHoldoffRangeFractionsRange, 0.0m, false, lcHoldoffTimeUnits, valueNones, valueNones );
            // The dash here and the empty string on the next line are added as range names with
            // zero bounds, compared case-insensitively, in line with the zero value shown as the
            // dash.
            m_lcHoldoffTimeFactory.GetRangeNames().Add( new RangeReplacement( "―", StringComparison.CurrentCultureIgnoreCase, 0, 0, false ) );
            m_lcHoldoffTimeFactory.GetRangeNames().Add( new RangeReplacement( "", StringComparison.CurrentCultureIgnoreCase, 0, 0, false ) );
        }

        /// <summary>
        /// Pulls three values back inside limits that depend on the action's mass range and the
        /// instrument values. The bounds are read at call time, so the clamps use the current mass
        /// range.
        /// </summary>
        internal void
        Recheck()
        {
            // Nothing is changed unless the action sits under a QuanQualFullscan. The fixed first
            // mass keeps its off value untouched and is otherwise clamped into DdFirstMassMinimum
            // to DdFirstMassMaximum, whose top falls with the mass range end. The isolation offset
            // is clamped into the symmetric band from minus to plus the instrument's offset
            // maximum.
            if( m_parent.Parent is QuanQualFullscan )
            {
                // Clamps the window into IsolationWindowMinimum to IsolationWindowMaximum. With a
                // mass range width of 1.0, a minimum span of 0.4 and a switching span of 4.0, the
                // bounds are 0.4 and 1.0, so an End of 2.0 becomes 1.0 and an End of 0.1 becomes
                // 0.4.
                m_parent.IsolationRange.End = Math.Min( Math.Max( m_parent.IsolationRange.End, this.IsolationWindowMinimum ), this.IsolationWindowMaximum );

                // adjust Fixed first mass
                m_parent.DdFirstMass = ( m_parent.DdFirstMass == m_instrumentValues.DdFirstMassOff ) ? m_instrumentValues.DdFirstMassOff : Math.Min( Math.Max( m_parent.DdFirstMass, this.DdFirstMassMinimum ), this.DdFirstMassMaximum );

                // adjust Isolation offset
                m_parent.IsolationOffset = Math.Max( Math.Min( m_parent.IsolationOffset, this.IsolationOffsetMaximum ), this.IsolationOffsetMinimum );
            }
        }

        /// <summary>
        /// Retrieves or sets the runtime for MSMS.
        /// </summary>
        [Category( "General" )]
        [DisplayName( "Runtime" )]
        [DescriptionName( "Runtime" )]
        [Lend( typeof( QuanQualFullscanView ), ParentCollect = true )]
        public IUiRange TimeRange
        {
            // Each read builds a new presenter object around the action's Runtime. The setter
            // calls Set on the existing Runtime instead of replacing it, so the action keeps the
            // same range object.
            get { return m_timeFactory.CreateFrom ( m_parent.Runtime ); }
            set { m_parent.Runtime.Set( value ); }
        }

        /// <summary>
        /// Retrieves or sets the polarity.
        /// </summary>
        [Category( "General" )]
        [DisplayName( "Polarity" )]
        [DescriptionName( "Polarity" )]
        [Lend( typeof( QuanQualFullscanView ), ParentCollect = true )]
        public InstrumentPolarity Polarity
        {
            get { return m_parent.Polarity; }
            set { m_parent.Polarity = value; }
        }

        [Browsable( false )]
        internal bool ShowSourceEnergy
        {
            // SourceEnergy turns a null energy into 0, so a null or zero energy hides the row from
            // non-advanced users; any positive value keeps it visible.
            get { return this.SourceEnergy > 0m || m_parent.UserRole == UserRole.Advanced; }
        }

        /// <summary>
        /// Gets or sets the in-source CID energy.
        /// </summary>
        [Category( "General" )]
        [DisplayName( "In-source CID" )]
        [DescriptionName( "In-source CID" )]
        [Lend( typeof( QuanQualFullscanView ), ParentCollect = true )]
        [NumericCheck( "0", "100", 1, Units = "eV" )]
        [ShowIf( "ShowSourceEnergy" )]
        public decimal? SourceEnergy
        {
            // Null on the action reads as 0 here, but the setter writes null through unchanged.
            get { return m_parent.SourceEnergy ?? 0; }
            set { m_parent.SourceEnergy = value; }
        }

        [Browsable( false )]
        public decimal DefaultChargeStateMaximum
        {
            // Upper bound named as a string by the NumericCheck on DefaultChargeState, whose lower
            // bound is 1.
            get { return m_instrumentValues.DefaultChargeStateMaximum; }
        }

        [Category( "General" )]
        [DisplayName( "Default charge state" )]
        [DescriptionName( "Default charge state" )]
        [Lend( typeof( QuanQualFullscanView ), ParentCollect = true )]
        [NumericCheck( "1", "DefaultChargeStateMaximum", 0 )]
        public int DefaultChargeState
        {
            get { return m_parent.DefaultChargeState; }
            set { m_parent.DefaultChargeState = value; }
        }
        
        [Category( "General" )]
        [DisplayName( "Inclusion" )]
        [DescriptionName( "Inclusion" )]
        [Lend( typeof( QuanQualFullscanView ), ParentCollect = true )]
        [NumericSelection( "0", "―" )]
        [NumericSelection( "1", "on" )]
        [Lend( typeof( QuanQualFullscanView ), ParentCollect = true )]
        [ReadOnly( true )]
        public int Inclusion
        {
            // Marked read-only, so the grid only shows the action's value, as the dash for 0 and
            // on for 1.
            get { return m_parent.Inclusion; }
            set { m_parent.Inclusion = value; }
        }


        [Browsable( false )]
        internal bool ShowMicroscansMsMs
        {
            // Visible when more than one microscan is set or for advanced users.
            get { return MicroscansMsMs > 1 || m_parent.UserRole == UserRole.Advanced; }
        }

        /// <summary>
        /// Gets or sets the instrument's microsacns for ddMSMS.
        /// </summary>
        [Category( "dd-MS²" )]
        [DisplayName( "Microscans" )]
        [DescriptionName( "Microscans" )]
        [NumericCheck( "1", "10", 0 )]
        [Lend( typeof( QuanQualFullscanView ), ParentCollect = true )]
        [ShowIf( "ShowMicroscansMsMs" )]
        public int MicroscansMsMs
        {
            get { return m_parent.Microscans; }
            set { m_parent.Microscans = value; }
        }
        
        /// <summary>
        /// Gets or sets the resolution of the ddMSMS scan events.
        /// </summary>
        [Category( "dd-MS²" )]
        [DisplayName( "Resolution" )]
        [DescriptionName( "Resolution" )]
        [NumericSelection( 17500, "{0:N0}" )]
        [NumericSelection( 35000, "{0:N0}" )]
        [NumericSelection( 70000, "{0:N0}" )]
        [NumericSelection( 140000, "{0:N0}" )]
        [NumericSelection( 280000, "{0:N0}", If = "HasEnhancedResolution" )]
        [Lend( typeof( QuanQualFullscanView ), ParentCollect = true )]
        [ShowIf( "HasD20", ShowIfComparison.NotEqual, "1" )]
        public decimal ResolutionMsMs
        {
            // ResolutionMsMs and ResolutionD20MsMs read and write the same Resolution. Their
            // ShowIf conditions on HasD20 are opposite, so a grid shows only one of the two choice
            // lists. The decimal is cast to int, which drops any fraction; the listed choices are
            // whole numbers.
            get { return m_parent.Resolution; }
            set { m_parent.Resolution = (int) value; }
        }
               
        /// <summary>
        /// Gets or sets the resolution of the ddMSMS scan events.
        /// </summary>
        [Category( "dd-MS²" )]
        [DisplayName( "Resolution" )]
        [DescriptionName( "Resolution" )]
        [NumericSelection( 7500, "{0:N0}", If = "HasLetterbox" )]
        [NumericSelection( 15000, "{0:N0}" )]
        [NumericSelection( 30000, "{0:N0}" )]
        [NumericSelection( 45000, "{0:N0}" )]
        [NumericSelection( 60000, "{0:N0}" )]
        [NumericSelection( 120000, "{0:N0}" )]
        [NumericSelection( 240000, "{0:N0}" )]
        [Lend( typeof( QuanQualFullscanView ), ParentCollect = true )]
        [ShowIf( "HasD20", ShowIfComparison.Equal, "1" )]
        public decimal ResolutionD20MsMs
        {
            // Same backing value as ResolutionMsMs, with the choice list used when HasD20 equals
            // 1. Here 7500 is offered only when HasLetterbox holds.
            get { return m_parent.Resolution; }
            set { m_parent.Resolution = (int) value; }
        }
        
        /// <summary>
        /// Gets or sets the automatic gain control target of MS^2 scan events.
        /// </summary>
        [Category( "dd-MS²" )]
        [DisplayName( "AGC target" )]
        [DescriptionName( "AGC target" )]
        [NumericSelection( 20000, "{0:0e0}" )]
        [NumericSelection( 50000, "{0:0e0}" )]
        [NumericSelection( 100000, "{0:0e0}" )]
        [NumericSelection( 200000, "{0:0e0}" )]
        [NumericSelection( 500000, "{0:0e0}" )]
        [NumericSelection( 1000000, "{0:0e0}" )]
        [NumericSelection( 3000000, "{0:0e0}" )]
        [NumericSelection( 5000000, "{0:0e0}" )]
        [Lend( typeof( QuanQualFullscanView ), ParentCollect = true )]
        [RefreshProperties( RefreshProperties.Repaint )]
        public int AgcTargetMsMs
        {
            // The current AGC target is also the upper bound of MinimumAgcTarget through
            // MinimumAgcTargetMaximum. It is a factor in IntensityThreshold too, and the Repaint
            // refresh lets the grid redraw those dependent rows.
            get { return m_parent.AgcTarget; }
            set { m_parent.AgcTarget = value; }
        }

        [Browsable( false )]
        internal decimal MaxInjectTimeMaximum
        {
            get { return m_instrumentValues.MaxInjectTimeMaximum; }
        }

        /// <summary>
        /// Gets or sets the maximum injection time for MS^2 scan events.
        /// </summary>
        [Category( "dd-MS²" )]
        [DisplayName( "Maximum IT" )]
        [DescriptionName( "Maximum IT" )]
        [NumericCheck( "1", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000" )]
        [Lend( typeof( QuanQualFullscanView ), ParentCollect = true )]
        public decimal MaxInjectTimeMsMs
        {
            // Stored in ms, as the Units of the check state. It is the divisor of
            // IntensityThreshold, so changing it changes that read-only value.
            get { return m_parent.MaxInjectTime; }
            set { m_parent.MaxInjectTime = value; }
        }


        /// <summary>
        /// Gets or sets the loop count of dd-MS^2 scan events.
        /// </summary>
        [Category( "dd-MS²" )]
        [DisplayName( "Loop count" )]
        [DescriptionName( "Loop count" )]
        [NumericCheck( "1", "100", 0 )]
        [Lend( typeof( QuanQualFullscanView ), ParentCollect = true )]
        [RefreshProperties( RefreshProperties.Repaint )]
        public int Loop_CountMsMs
        {
            // Loop count and MSX count together give TopN_CountMsMs, which is why both refresh the
            // grid when they change.
            get { return m_parent.Loop_Count; }
            set { m_parent.Loop_Count = value; }
        }


        [Browsable( false )]
        internal bool ShowMsxCount
        {
            // Visible when the MSX count is above 1 or for advanced users.
            get { return MsxCountMsMs > 1 || m_parent.UserRole == UserRole.Advanced; }
        }

        [Browsable( false )]
        internal decimal MsxCountMaximum
        {
            get { return m_instrumentValues.MsxCountMaximum; }
        }

        /// <summary>
        /// Gets or sets the msx count of dd-MS^2 scan events.
        /// </summary>
        [Category( "dd-MS²" )]
        [DisplayName( "MSX count" )]
        [DescriptionName( "MSX count" )]
        [NumericCheck( "1", "MsxCountMaximum", 0 )]
        [ShowIf( "ShowMsxCount" )]
        [Lend( typeof( QuanQualFullscanView ), ParentCollect = true )]
        [RefreshProperties( RefreshProperties.Repaint )]
        public int MsxCountMsMs
        {
            get { return m_parent.MsxCount; }
            set { m_parent.MsxCount = value; }
        }

        /// <summary>
        /// Gets or sets the total number of scans considered for dd-MS^2.
        /// </summary>
        [Category( "dd-MS²" )]
        [DisplayName( "TopN" )]
        [DescriptionName( "TopN" )]
        [Lend( typeof( QuanQualFullscanView ), ParentCollect = true )]
        [NumericCheck( "0", "2000000000", 0 )]
        [ReadOnly( true )]
        public int TopN_CountMsMs
        {
            // Derived as MSX count times loop count, for example 2 × 5 = 10. The setter ignores
            // any value, and the row is read-only.
            get { return m_parent.MsxCount * m_parent.Loop_Count; }
            set { }
        }

        [Browsable( false )]
        public decimal IsolationWindowMinimum
        {
            // Both window bounds are capped by the action's mass range width. A width of 0.3 that
            // lies below both instrument spans makes minimum and maximum 0.3, leaving only one
            // allowed window.
            get { return Math.Min( m_parent.MassRange.Width, m_instrumentValues.IsolationRangeMinimumSpan ); }
        }

        [Browsable( false )]
        public decimal IsolationWindowMaximum
        {
            // The upper bound uses the instrument's switching span where the lower bound uses its
            // minimum span.
            get { return Math.Min( m_parent.MassRange.Width, m_instrumentValues.IsolationRangeSwitchingSpan ); }
        }

        /// <summary>
        /// Gets or sets the isoaltion window width for ddMSMS scan events.
        /// </summary>
        [Category( "dd-MS²" )]
        [DisplayName( "Isolation window" )]
        [DescriptionName( "Isolation window" )]
        [NumericCheck( "IsolationWindowMinimum", "IsolationWindowMaximum", 1, Units = "m/z" )]
        [Lend( typeof( QuanQualFullscanView ), ParentCollect = true )]
        [RefreshProperties( RefreshProperties.Repaint )]
        public decimal IsolationWindowMsMs
        {
            // The window width is stored as the End of the action's IsolationRange; Recheck clamps
            // this same value.
            get { return m_parent.IsolationRange.End; }
            set { m_parent.IsolationRange.End = value; }
        }

        [Browsable( false )]
        public decimal IsolationOffsetMinimum
        {
            // Offset bounds are symmetric around zero: an instrument maximum of 2 allows -2 to 2.
            get { return -m_instrumentValues.IsolationOffsetMaximum; }
        }

        [Browsable( false )]
        public decimal IsolationOffsetMaximum
        {
            get { return m_instrumentValues.IsolationOffsetMaximum; }
        }


        [Browsable( false )]
        private bool ShowIsolationOffset
        {
            // A nonzero offset or the advanced role shows the row. The ShowIf attribute finds this
            // private property by its name.
            get { return this.IsolationOffsetMsMs != 0M || m_parent.UserRole == UserRole.Advanced; }
        }

        /// <summary>
        /// Gets or sets the isolation off.
        /// </summary>
        [Category( "dd-MS²" )]
        [DisplayName( "Isolation offset" )]
        [DescriptionName( "Isolation offset" )]
        [Lend( typeof( QuanQualFullscanView ), ParentCollect = true )]
        [NumericCheck( "IsolationOffsetMinimum", "IsolationOffsetMaximum", 1, Units = "m/z" )]
        [ShowIf( "ShowIsolationOffset" )]
        public decimal IsolationOffsetMsMs
        {
            get { return m_parent.IsolationOffset; }
            set { m_parent.IsolationOffset = value; }
        }

        [Browsable( false )]
        public decimal DdFirstMassMinimum
        {
            get { return m_instrumentValues.DdFirstMassMinimum; }
        }

        [Browsable( false )]
        public decimal DdFirstMassMaximum
        {
            // The top is the lower of the mass range end and the instrument maximum. A mass range
            // ending at 300 with an instrument maximum of 900 caps the first mass at 300.
            get { return Math.Min( m_parent.MassRange.End, m_instrumentValues.DdFirstMassMaximum ); }
        }

        /// <summary>
        /// Gets or sets the fixed first mass for ddMSMS scan events.
        /// </summary>
        [Category( "dd-MS²" )]
        [DisplayName( "Fixed first mass" )]
        [DescriptionName( "Fixed first mass" )]
        [NumericCheck( "DdFirstMassMinimum", "DdFirstMassMaximum", 1, Substitutes = "―=0;=0;dynamic first mass=0", Units = "m/z" )]
        [Lend( typeof( QuanQualFullscanView ), ParentCollect = true )]
        public decimal DdFirstMassMsMs
        {
            // The check's substitutes map the dash, the empty text and dynamic first mass to 0,
            // and Recheck leaves the off value alone.
            get { return m_parent.DdFirstMass; }
            set { m_parent.DdFirstMass = value; }
        }

        [Browsable( false )]
        internal decimal DefaultValueHcd
        {
            // Default collision energy offered through DefaultValueFor on both energy rows, taken
            // from QuanQualMsMs.DefaultNce.
            get { return QuanQualMsMs.DefaultNce; }
        }


        /// <summary>
        /// Gets or sets the HCD-collision energies.
        /// </summary>
        [Category( "dd-MS²" )]
        [DisplayName( "(N)CE / stepped (N)CE" )]
        [DescriptionName( "(N)CE / stepped (N)CE", typeof( DeukalionDescriptions ) )]
        [Lend( typeof( QuanQualFullscanView ), ParentCollect = true )]
        [Editor( typeof( CollisionEnergyEditor ), typeof( UITypeEditor ) )]
        [Editor( typeof( Editors.CollisionEnergyConverter ), typeof( TypeConverter ) )]
        [RefreshProperties( RefreshProperties.Repaint )]
        [DefaultValueFor( typeof( decimal ), "DefaultValueHcd", Indirect = true )]
        [ShowIf( "HasLabileCompoundSupport", ShowIfComparison.NotEqual, "True" )]
        public CollisionEnergies HcdEnergyMsMs
        {
            // HcdEnergyMsMs and HcdEnergyMsMsLow share the action's HcdEnergies and differ only in
            // their converter. HasLabileCompoundSupport equal to True shows the Low row; any other
            // value shows this one.
            get { return m_parent.HcdEnergies; }
            set { m_parent.HcdEnergies = value; }
        }


        /// <summary>
        /// Gets or sets the (N)CE / stepped (N)CE.
        /// </summary>
        [Category( "dd-MS²" )]
        [DisplayName( "(N)CE / stepped (N)CE" )]
        [DescriptionName( "(N)CE / stepped (N)CE", typeof( DeukalionDescriptions ) )]
        [Lend( typeof( QuanQualFullscanView ), ParentCollect = true )]
        [Editor( typeof( CollisionEnergyEditor ), typeof( UITypeEditor ) )]
        [Editor(typeof (LowCollisionEnergyConverter), typeof (TypeConverter))]
        [RefreshProperties( RefreshProperties.Repaint )]
        [DefaultValueFor( typeof( decimal ), "DefaultValueHcd", Indirect = true )]
        [ShowIf( "HasLabileCompoundSupport" )]
        public CollisionEnergies HcdEnergyMsMsLow
        {
            // Uses LowCollisionEnergyConverter and is the energy row shown when
            // HasLabileCompoundSupport holds.
            get { return m_parent.HcdEnergies; }
            set { m_parent.HcdEnergies = value; }
        }

        [Browsable( false )]
        internal bool ShowSpectrumDataType
        {
            // Hidden from non-advanced users only while the data type equals the instrument
            // default.
            get { return m_parent.UserRole == UserRole.Advanced || this.SpectrumDataTypeMsMs != m_instrumentValues.SpectrumDataTypeDefault; }
        }

        /// <summary>
        /// Gets or sets the spectrum data type for Msms scan events.
        /// </summary>
        [Category( "dd-MS²" )]
        [DisplayName( "Spectrum data type" )]
        [DescriptionName( "Spectrum data type" )]
        [ShowIf( "ShowSpectrumDataType" )]
        [Lend( typeof( QuanQualFullscanView ), ParentCollect = true )]
        public SpectrumDataType SpectrumDataTypeMsMs
        {
            get { return m_parent.SpectrumDataType; }
            set { m_parent.SpectrumDataType = value; }
        }


        [Browsable( false )]
        public int MinimumAgcTargetMinimum
        {
            // Lower bound for the minimum AGC target, taken from the instrument values.
            get { return m_instrumentValues.MinimumAgcTargetMinimum; }
        }


        [Browsable( false )]
        public int MinimumAgcTargetMaximum
        {
            // Tied to the current AGC target, so the minimum AGC target cannot be entered above
            // it.
            get { return m_parent.AgcTarget; }
        }

        /// <summary>
        /// Gets or sets the minimum target for fullscan scan events.
        /// </summary>
        [Category( "dd Settings" )]
        [DisplayName( "Minimum AGC target" )]
        [DescriptionName( "Minimum AGC target" )]
        [Lend( typeof( QuanQualFullscanView ), ParentCollect = true )]
        [NumericCheck( "MinimumAgcTargetMinimum", "MinimumAgcTargetMaximum", 2, Format = "e+" )]
        [RefreshProperties( RefreshProperties.Repaint )]
        public int MinimumAgcTarget
        {
            get { return m_parent.MinimumAgcTarget; }
            set { m_parent.MinimumAgcTarget = value; }
        }

        [Browsable( false )]
        public decimal IntensityThresholdMaximum
        {
            // decimal.MaxValue gives the NumericCheck on IntensityThreshold an upper bound to name
            // without setting a practical limit.
            get { return decimal.MaxValue; }
        }

        /// <summary>
        /// Gets the minimum intensity threshold for fullscan scan events.
        /// </summary>
        [Category( "dd Settings" )]
        [DisplayName( "Intensity threshold" )]
        [DescriptionName( "Intensity threshold" )]
        [Lend( typeof( QuanQualFullscanView ), ParentCollect = true )]
        [NumericCheck( "0", "IntensityThresholdMaximum", 1, Format = "e+" )]
        [ReadOnly( true )]
        public decimal IntensityThreshold
        {
            get
            {
                // Computed on every read and never stored: underfill ratio as a percentage, times
                // AGC target, divided by maximum injection time in ms, times 1000 to turn ms into
                // s. Evaluated left to right, a ratio of 1, a target of 100000 and 50 ms give
                // 1/100 × 100000 / 50 × 1000 = 20000.
                return
                    m_parent.UnderfillRatio      / 100m
                    * this.AgcTargetMsMs         /  MaxInjectTimeMsMs
                    * 1000m;
            }
        }


        /// <summary>
        /// Gets or sets the apex trigger / lc holdoff time
        /// </summary>
        [Category( "dd Settings" )]
        [DisplayName( "Apex trigger" )]
        [DescriptionName( "Apex trigger" )]
        [Lend( typeof( QuanQualFullscanView ), ParentCollect = true )]
        public IUiRange LcHoldoff
        {
            // Same pattern as TimeRange: wrapped anew on each read with the apex trigger presenter
            // built in the constructor, and written back with Set on the action's existing
            // LcHoldoff.
            get { return m_lcHoldoffTimeFactory.CreateFrom( m_parent.LcHoldoff ); }
            set { m_parent.LcHoldoff.Set( value ); }
        }

        [Browsable( false )]
        public decimal ChargeExclusionMaskMaximum
        {
            get { return m_instrumentValues.ChargeExclusionMaskMaximum; }
        }

        /// <summary>
        /// Gets or sets the ChargeExclusionMask MSMS scan events.
        /// </summary>
        [Category( "dd Settings" )]
        [DisplayName( "Charge exclusion" )]
        [DescriptionName( "Charge exclusion" )]
        [Lend( typeof( QuanQualFullscanView ), ParentCollect = true )]
        [Editor( typeof( Editors.ChargeSetEditor ), typeof( UITypeEditor ) )]
        [Editor(typeof(Editors.ChargeSetConverter), typeof(TypeConverter))]
        public int ChargeExclusionMask
        {
            get { return m_parent.ChargeExclusionMask; }
            set { m_parent.ChargeExclusionMask = value; }
        }

        [Browsable( false )]
        public bool MultipleChargeStatesVisible
        {
            // Never shown without the letterbox instrument property. With it, the row shows when
            // the setting differs from All or for advanced users.
            get { return m_instrumentValues.InstrumentProperties.HasLetterbox && ( m_parent.MultipleChargeStates != MultipleChargeStatesType.All || m_parent.UserRole == UserRole.Advanced ); }
        }

        /// <summary>
        /// Gets or sets the MultipleChargeStates MSMS scan events.
        /// </summary>
        [Category( "dd Settings" )]
        [DisplayName( "Multiple charge states" )]
        [DescriptionName( "Multiple charge states" )]
        [Lend( typeof( QuanQualFullscanView ), ParentCollect = true )]
        [ShowIf( "MultipleChargeStatesVisible" )]
        public MultipleChargeStatesType MultipleChargeStates
        {
            get { return m_parent.MultipleChargeStates; }
            set { m_parent.MultipleChargeStates = value; }
        }

        /// <summary>
        /// Gets or sets the peptide match mode.
        /// </summary>
        [Category( "dd Settings" )]
        [DisplayName( "Peptide match" )]
        [DescriptionName( "Peptide match" )]
        [Lend( typeof( QuanQualFullscanView ), ParentCollect = true )]
        public PeptideMatchType RequirePeptideIsodistance
        {
            get { return m_parent.RequirePeptideIsodistance; }
            set { m_parent.RequirePeptideIsodistance = value; }
        }

        /// <summary>
        /// Gets or sets the ExcludeIsotopes MSMS scan events.
        /// </summary>
        [Category( "dd Settings" )]
        [DisplayName( "Exclude isotopes" )]
        [DescriptionName( "Exclude isotopes" )]
        [Lend( typeof( QuanQualFullscanView ), ParentCollect = true )]
        [NumericSelection( "0", "―" )]
        [NumericSelection( "1", "on" )]
        public int ExcludeIsotopes
        {
            get { return m_parent.ExcludeIsotopes; }
            set { m_parent.ExcludeIsotopes = value; }
        }

        [Browsable( false )]
        public decimal DynamicExclusionMaximum
        {
            get { return m_instrumentValues.DynamicExclusionMaximum; }
        }

        [Browsable( false )]
        public decimal DynamicExclusionMinimum
        {
            // The lower bound of dynamic exclusion comes from the action, not from the instrument
            // values.
            get { return m_parent.DynamicExclusionMinimum; }
        }

        [Browsable( false )]
        public decimal DynamicExclusionMinimumIncrement
        {
            // Step size named by the DynamicExclusion check, taken from the instrument's epsilon.
            get { return m_instrumentValues.DynamicExclusionEpsilon; }
        }

        /// <summary>
        /// Gets or sets the DynamicExclusion MSMS scan events.
        /// </summary>
        [Category( "dd Settings" )]
        [DisplayName( "Dynamic exclusion" )]
        [DescriptionName( "Dynamic exclusion" )]
        [Lend( typeof( QuanQualFullscanView ), ParentCollect = true )]
        [NumericCheck( "DynamicExclusionMinimum", "DynamicExclusionMaximum", 1, "1", "DynamicExclusionMinimumIncrement", Units = "s", MinimumSubstitutes = "auto", Substitutes = "―=0;=0" )]
        public decimal DynamicExclusion
        {
            // Bound to DynamicExclusionGui on the action. The check maps the dash and the empty
            // text to 0, shows the minimum as auto and counts in seconds.
            get { return m_parent.DynamicExclusionGui; }
            set { m_parent.DynamicExclusionGui = value; }
        }

        /// <summary>
        /// Sets reporter settings and adds warnings and errors
        /// </summary>
        /// <param name="reporter">the reporter</param>
        public override void Inform( Reporter reporter )
        {
            throw new NotImplementedException( "This class should not have the need to implement this functionality." );
        }

        /// <summary>
        /// Gets a reference to the attached <see cref="QuanQualMsMs"/> Action.
        /// </summary>
        [Browsable( false )]
        public override PrometheusAction Node
        {
            // Returns the same action the view was constructed with.
            get { return m_parent; }
        }
    }
}
