/*
 * Exposes a QuantTargetedHcd_Fullscan node as a property grid and writes the same settings to a
 * reporter. Each visible setting reads and writes straight through to the parent object. Hidden
 * properties supply limits, defaults and visibility flags, which the attributes look up by their
 * string names. The constructor caches the parent's InstrumentValues and builds a mass-range
 * presenter from four instrument-limit methods. Recheck clamps the isolation window and offset
 * back into range. Inform reports the General group and then the MS² group, choosing between
 * paired properties by the same flags the grid uses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Brimerel.MethodEditor;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Editors;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Deukalion.Editors;

namespace Brimerel.MethodEditor.Deukalion.Quant.TargetedHcd
{
    /// <summary>
    /// Orders the grid categories so General comes before MS²; the names must match the GEN and MS2
    /// constants.
    /// </summary>
    [CategorySort("General;MS²")]
    internal class QuantTargetedHcd_FullscanView : PrometheusActionView
    {
        #region "Fields"
        /// <summary>
        /// Used both in Category attributes and in Inform's group stacking, so the grid groups and
        /// the reported groups stay the same.
        /// </summary>
        private const String GEN = "General";
        private const String MS2 = "MS²";

        /// <summary>
        /// The node being edited and the only store of setting values; every settable property here
        /// writes to it, and Node returns it.
        /// </summary>
        private QuantTargetedHcd_Fullscan m_parent;
        /// <summary>
        /// Presenter built once in the constructor from the instrument's mass and isolation limits.
        /// </summary>
        private IUiRange m_massFactory;
        /// <summary>
        /// Instrument limits taken from the parent at construction; every bound property below
        /// reads from this cached reference.
        /// </summary>
        private InstrumentValues m_instrumentValues;
        #endregion
        #region "Constructors"
        internal QuantTargetedHcd_FullscanView(QuantTargetedHcd_Fullscan parent)
        {
            m_parent = parent;

            // Set before the presenter is built, because the limit methods passed to it read this
            // field.
            m_instrumentValues = m_parent.InstrumentValues;

            m_massFactory = new MassRangePresenterWithLowerCutOff(
                new ValueProxy(MassRangeMinimum),
                new ValueProxy(MassRangeMaximum),
                new ValueProxy(IsolationRangeMinimumCutOff),
                new ValueProxy(MinimumRangeWidth),
                m_instrumentValues.MassRangeFractionsRange,
                m_instrumentValues.MassRangeRatioMaximum,
                true);
        }
        #endregion
        #region "Properties"
        #region "(Random crap)"
        /// <summary>
        /// These four methods each return one current instrument limit and are handed to the
        /// presenter wrapped in ValueProxy. MinimumRangeWidth returns IsolationRangeMinimumSpan,
        /// the same value exposed as IsolationWindowMinimum.
        /// </summary>
        [Browsable(false)]
        private Decimal MassRangeMinimum()
        {
            return m_instrumentValues.MassRangeMinimum;
        }

        [Browsable(false)]
        private Decimal MassRangeMaximum()
        {
            return m_instrumentValues.MassRangeMaximum;
        }

        [Browsable(false)]
        private Decimal IsolationRangeMinimumCutOff()
        {
            return m_instrumentValues.IsolationRangeMinimumCutOff;
        }

        [Browsable(false)]
        private Decimal MinimumRangeWidth()
        {
            return m_instrumentValues.IsolationRangeMinimumSpan;
        }

        /// <summary>
        /// Clamps both isolation settings into their instrument limits. For example, with a window
        /// range of 0.4 to 4.0, an end of 5.0 becomes 4.0 and 0.2 becomes 0.4.
        /// </summary>
        internal void Recheck()
        {
            // Applies Max before Min, so if the limits ever cross, the maximum wins.
            m_parent.IsolationRange.End = Math.Min(Math.Max(m_parent.IsolationRange.End, this.IsolationWindowMinimum), this.IsolationWindowMaximum);
            // Applies Min before Max, so here the minimum wins if the limits cross; the offset
            // range is symmetric around zero.
            m_parent.IsolationOffset = Math.Max(Math.Min(m_parent.IsolationOffset, this.IsolationOffsetMaximum), this.IsolationOffsetMinimum);
        }
        #endregion
        #region "Settings"

        #region "General"
        /// <summary>
        /// Read-only pass-through of the parent's estimated cycle time string; Inform reports it
        /// only when the reporter lacks Cfr21 support.
        /// </summary>
        [Category(GEN),
        DisplayName("Cycle Time (estimated) @ RT"),
        Generic.DescriptionName("Cycle Time (estimated) @ RT"),
        ReadOnly(true)] //pointless but for consistency
        public String NominalCycleTime
        {
            get
            {
                return m_parent.NominalCycleTime;
            }
        }
        #endregion

        #region "MS²"

        /// <summary>
        /// Resolution and ResolutionD20 share m_parent.Resolution, and the HasD20 ShowIf conditions
        /// are exact opposites, so the grid shows only one of them. The 280000 option is offered
        /// only when HasEnhancedResolution holds.
        /// </summary>
        [Category(MS2),
        DisplayName("Resolution"),
        Generic.DescriptionName("Resolution"),
        NumericSelection(17500, "{0:N0}"),
        NumericSelection(35000, "{0:N0}"),
        NumericSelection(70000, "{0:N0}"),
        NumericSelection(140000, "{0:N0}"),
        NumericSelection(280000, "{0:N0}", If = "HasEnhancedResolution"),
        ShowIf("HasD20", ShowIfComparison.NotEqual, "1")]
        public Decimal Resolution
        {
            get
            {
                return (Decimal)m_parent.Resolution;
            }
            set
            {
                // The decimal-to-Int32 cast drops any fractional part and throws on values outside
                // Int32 range; every listed selection fits.
                m_parent.Resolution = (Int32)value;
            }
        }

        /// <summary>
        /// Offers the alternative resolution list for D20 instruments, stored in the same parent
        /// field.
        /// </summary>
        [Category(MS2),
        DisplayName("Resolution"),
        Generic.DescriptionName("Resolution"),
        NumericSelection(15000, "{0:N0}"),
        NumericSelection(30000, "{0:N0}"),
        NumericSelection(60000, "{0:N0}"),
        NumericSelection(120000, "{0:N0}"),
        NumericSelection(240000, "{0:N0}"),
        ShowIf("HasD20", ShowIfComparison.Equal, "1")]
        public Decimal ResolutionD20
        {
            get
            {
                return (Decimal)m_parent.Resolution;
            }
            set
            {
                m_parent.Resolution = (Int32)value;
            }
        }

        /// <summary>
        /// Named by string in IsolationWindow's NumericCheck and also used by Recheck and Inform,
        /// so renaming it breaks the lookup.
        /// </summary>
        [Browsable(false)]
        public Decimal IsolationWindowMinimum
        {
            get
            {
                return m_instrumentValues.IsolationRangeMinimumSpan;
            }
        }

        /// <summary>
        /// The upper window bound uses the extended maximum, not a plain window maximum.
        /// </summary>
        [Browsable(false)]
        public Decimal IsolationWindowMaximum
        {
            get
            {
                return m_instrumentValues.IsolationWindowExtendedMaximum;
            }
        }

        /// <summary>
        /// The window width is stored as the End of the parent's IsolationRange. Repaint makes the
        /// grid redraw after an edit.
        /// </summary>
        [Category(MS2),
        DisplayName("Isolation window"),
        Generic.DescriptionName("Isolation window"),
        NumericCheck("IsolationWindowMinimum", "IsolationWindowMaximum", 1, Units="m/z"),
        RefreshProperties(RefreshProperties.Repaint)]
        public Decimal IsolationWindow
        {
            get
            {
                return m_parent.IsolationRange.End;
            }
            set
            {
                m_parent.IsolationRange.End = value;
            }
        }

        /// <summary>
        /// Negates the instrument's offset maximum, so a maximum of 2 gives an allowed range of -2
        /// to 2.
        /// </summary>
        [Browsable(false)]
        public Decimal IsolationOffsetMinimum
        {
            get
            {
                return -m_instrumentValues.IsolationOffsetMaximum;
            }
        }

        [Browsable(false)]
        public Decimal IsolationOffsetMaximum
        {
            get
            {
                return m_instrumentValues.IsolationOffsetMaximum;
            }
        }

        /// <summary>
        /// Keeps a nonzero offset visible to non-advanced users so a value they cannot normally see
        /// never goes unnoticed; advanced users always see it.
        /// </summary>
        [Browsable(false)]
        private Boolean ShowIsolationOffset
        {
            get
            {
                return (IsolationOffset != 0m) || (m_parent.UserRole == UserRole.Advanced);
            }
        }

        [Category(MS2),
        DisplayName("Isolation offset"),
        Generic.DescriptionName("Isolation offset"),
        NumericCheck("IsolationOffsetMinimum", "IsolationOffsetMaximum", 1, Units="m/z"),
        ShowIf("ShowIsolationOffset")]
        public Decimal IsolationOffset
        {
            get
            {
                return m_parent.IsolationOffset;
            }
            set
            {
                m_parent.IsolationOffset = value;
            }
        }

        /// <summary>
        /// Supplies the default energy through the Indirect DefaultValueFor lookup by name; it
        /// reads the parent type's static DefaultNce.
        /// </summary>
        [Browsable(false)]
        internal Decimal DefaultValueHcd
        {
            get
            {
                return QuantTargetedHcd_Fullscan.DefaultNce;
            }
        }

        /// <summary>
        /// HcdEnergy and HcdEnergyLow share m_parent.HcdEnergies and differ only in their
        /// TypeConverter. Their ShowIf conditions on HasLabileCompoundSupport are opposite, so
        /// exactly one is shown.
        /// </summary>
        [Category(MS2),
        DisplayName("(N)CE / stepped (N)CE"),
        Generic.DescriptionName("(N)CE / stepped (N)CE", typeof(DeukalionDescriptions)),
        RefreshProperties(RefreshProperties.Repaint),
        DefaultValueFor(typeof(Decimal), "DefaultValueHcd", Indirect = true),
        Editor(typeof(CollisionEnergyEditor), typeof(UITypeEditor)),
        Editor(typeof(Editors.CollisionEnergyConverter), typeof(TypeConverter)),
        ShowIf("HasLabileCompoundSupport", ShowIfComparison.NotEqual, "True")]
        public CollisionEnergies HcdEnergy
        {
            get
            {
                return m_parent.HcdEnergies;
            }
            set
            {
                m_parent.HcdEnergies = value;
            }
        }

        [Category(MS2),
        DisplayName("(N)CE / stepped (N)CE"),
        Generic.DescriptionName("(N)CE / stepped (N)CE", typeof(DeukalionDescriptions)),
        RefreshProperties(RefreshProperties.Repaint),
        DefaultValueFor(typeof(Decimal), "DefaultValueHcd", Indirect = true),
        Editor(typeof(CollisionEnergyEditor), typeof(UITypeEditor)),
        Editor(typeof(LowCollisionEnergyConverter), typeof(TypeConverter)),
        ShowIf("HasLabileCompoundSupport")]
        public CollisionEnergies HcdEnergyLow
        {
            get
            {
                return m_parent.HcdEnergies;
            }
            set
            {
                m_parent.HcdEnergies = value;
            }
        }

        /// <summary>
        /// The Substitutes entries let the text "―", an empty entry or "dynamic first mass" be
        /// entered and shown as 0. The bounds are looked up through DdFirstMassMinimum and
        /// DdFirstMassMaximum.
        /// </summary>
        [Category(MS2),
        DisplayName("Fixed first mass"),
        Generic.DescriptionName("Fixed first mass"),
        NumericCheck("DdFirstMassMinimum", "DdFirstMassMaximum", 1, Substitutes="―=0;=0;dynamic first mass=0", Units = "m/z")]
        public Decimal DdFirstMassMsMs
        {
            get
            {
                return m_parent.DdFirstMass;
            }
            set
            {
                m_parent.DdFirstMass = value;
            }
        }

        /// <summary>
        /// Cast to Decimal so it can serve as the NumericCheck upper bound and as Inform's reported
        /// maximum.
        /// </summary>
        [Browsable(false)]
        public Decimal DefaultChargeStateMaximum
        {
            get
            {
                return (Decimal)m_instrumentValues.DefaultChargeStateMaximum;
            }
        }

        /// <summary>
        /// The lower bound is the literal 1, which matches the decimal.One passed in Inform; a
        /// precision of 0 allows whole charges only.
        /// </summary>
        [Category(MS2),
        DisplayName("Default charge state"),
        Generic.DescriptionName("Default charge state"),
        NumericCheck("1", "DefaultChargeStateMaximum", 0)]
        public Int32 DefaultChargeState
        {
            get
            {
                return m_parent.DefaultChargeState;
            }
            set
            {
                m_parent.DefaultChargeState = value;
            }
        }

        /// <summary>
        /// Shows the AGC target to advanced users, or to anyone once it differs from the parent's
        /// default.
        /// </summary>
        [Browsable(false)]
        internal Boolean ShowAgcTarget
        {
            get
            {
                return (AgcTarget != m_parent.DefaultAgcTarget) || (m_parent.UserRole == UserRole.Advanced);
            }
        }

        /// <summary>
        /// The "{0:0e0}" format shows the choices in exponent form, so 20000 appears as 2e4.
        /// </summary>
        [Category(MS2),
        DisplayName("AGC target"),
        Generic.DescriptionName("AGC target"),
        NumericSelection(20000, "{0:0e0}"),
        NumericSelection(50000, "{0:0e0}"),
        NumericSelection(100000, "{0:0e0}"),
        NumericSelection(200000, "{0:0e0}"),
        NumericSelection(500000, "{0:0e0}"),
        NumericSelection(1000000, "{0:0e0}"),
        ShowIf("ShowAgcTarget")]
        public Int32 AgcTarget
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
        internal Decimal MaxInjectTimeMaximum
        {
            get
            {
                return m_instrumentValues.MaxInjectTimeMaximum;
            }
        }

        /// <summary>
        /// Unlike the maximum, the minimum comes from the parent rather than from the instrument
        /// values.
        /// </summary>
        [Browsable(false)]
        internal Decimal MaxInjectTimeMinimum
        {
            get
            {
                return m_parent.MaxInjectTimeMinimum;
            }
        }

        /// <summary>
        /// Hidden from non-advanced users only while the value sits at the minimum, which
        /// MinimumSubstitutes displays as "auto".
        /// </summary>
        [Browsable(false)]
        internal Boolean ShowMaxInjectTime
        {
            get
            {
                return (m_parent.UserRole == UserRole.Advanced) || (MaxInjectTime != MaxInjectTimeMinimum);
            }
        }

        /// <summary>
        /// The unit string lists ms with a second unit, s, at factor 1000. A value equal to
        /// MaxInjectTimeMinimum is shown as "auto".
        /// </summary>
        [Category(MS2),
        DisplayName("Maximum IT"),
        Generic.DescriptionName("Maximum IT"),
        NumericCheck("MaxInjectTimeMinimum", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000", MinimumSubstitutes = "auto;"),
        ShowIf("ShowMaxInjectTime")]
        public Decimal MaxInjectTime
        {
            get
            {
                // Goes through the parent's MaxInjectTimeAutoGui rather than a raw inject-time
                // field.
                return m_parent.MaxInjectTimeAutoGui;
            }
            set
            {
                m_parent.MaxInjectTimeAutoGui = value;
            }
        }

        /// <summary>
        /// Shown when more than one microscan is set or the user is advanced; the allowed range is
        /// 1 to 10.
        /// </summary>
        [Browsable(false)]
        internal Boolean ShowMicroscans
        {
            get
            {
                return Microscans > 1 || m_parent.UserRole == UserRole.Advanced;
            }
        }

        [Category(MS2),
         DisplayName("Microscans"),
        Generic.DescriptionName("Microscans"),
        NumericCheck("1", "10", 0),
        ShowIf("ShowMicroscans")]
        public Int32 Microscans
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
        /// Shown when the in-source energy is above 0 or the user is advanced.
        /// </summary>
        [Browsable(false)]
        internal Boolean ShowSourceEnergy
        {
            get
            {
                return SourceEnergy > 0m || m_parent.UserRole == UserRole.Advanced;
            }
        }

        [Category(MS2),
        DisplayName("In-source CID"),
        Generic.DescriptionName("In-source CID"),
        NumericCheck("0", "100", 1, Units = "eV"),
        ShowIf("ShowSourceEnergy")]
        public Decimal? SourceEnergy
        {
            get
            {
                // Null from the parent is reported as 0, so the getter never returns null and
                // ShowSourceEnergy treats an unset energy as 0. The setter still passes null
                // through unchanged.
                Decimal? maybeDecimal = m_parent.SourceEnergy;
                return new Decimal?(maybeDecimal.HasValue ? maybeDecimal.GetValueOrDefault() : 0m);
            }
            set
            {
                m_parent.SourceEnergy = value;
            }
        }

        #region "(automagically determined)"
        /// <summary>
        /// Bounds for DdFirstMassMsMs; the maximum uses the quant-specific instrument value.
        /// </summary>
        [Browsable(false)]
        public Decimal DdFirstMassMinimum
        {
            get
            {
                return m_instrumentValues.DdFirstMassMinimum;
            }
        }

        [Browsable(false)]
        public Decimal DdFirstMassMaximum
        {
            get
            {
                return m_instrumentValues.QuantDdFirstMassMaximum;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Visible to advanced users, or whenever the type differs from the instrument's default.
        /// </summary>
        [Browsable(false)]
        internal Boolean ShowSpectrumDataType
        {
            get
            {
                return (m_parent.UserRole == UserRole.Advanced) || (SpectrumDataType != m_instrumentValues.SpectrumDataTypeDefault);
            }
        }

        [Category(MS2),
        DisplayName("Spectrum data type"),
        Generic.DescriptionName("Spectrum data type"),
        ShowIf("ShowSpectrumDataType")]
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
        #region "Functions"

        /// <summary>
        /// Reports the settings in grid order. StackNewGroups opens General, and PopStackNewGroups
        /// closes it and opens MS² for every value after it.
        /// </summary>
        public override void Inform(Reporter reporter)
        {
            reporter.StackNewGroups(new String[] { GEN });

            // The cycle-time estimate is left out of reports that support Cfr21.
            if (!reporter.SupportsCfr21)
            {
                reporter.AddValue(this, "NominalCycleTime", NominalCycleTime, (String)null, "", "");
            }

            reporter.PopStackNewGroups(new String[] { MS2 });

            // Reports whichever resolution property the grid is showing, chosen by the same HasD20
            // flag.
            reporter.AddValue(HasD20 ? "ResolutionD20" : "Resolution", PrometheusElements.Resolution);

            // The window is reported with its current value, the End of IsolationRangeBackup, and
            // both bounds, rather than by element lookup.
            reporter.AddValue(this, "IsolationWindow",
                new Decimal?(m_parent.IsolationRange.End),
                new Decimal?(m_parent.IsolationRangeBackup.End),
                IsolationWindowMinimum,
                IsolationWindowMaximum);

            // Passes the same symmetric bounds that the grid check and Recheck use.
            reporter.AddValue("IsolationOffset", PrometheusElements.IsolationOffset, IsolationOffsetMinimum, IsolationOffsetMaximum);
            // Picks the energy property variant that matches the one shown in the grid.
            reporter.AddValue(HasLabileCompoundSupport ? "HcdEnergyLow" : "HcdEnergy", PrometheusElements.HcdEnergy);

            reporter.AddValue(
                "DdFirstMassMsMs",
                PrometheusElements.DdFirstMass);

            reporter.AddValue(
                "DefaultChargeState",
                PrometheusElements.DefaultChargeState,
                decimal.One, DefaultChargeStateMaximum);

            reporter.AddValue("AgcTarget", PrometheusElements.AgcTarget);

            reporter.AddValue("MaxInjectTime", PrometheusElements.MaxInjectTime, MaxInjectTimeMinimum, MaxInjectTimeMaximum);

            reporter.AddValue("Microscans", PrometheusElements.Microscans);

            reporter.AddValue("SourceEnergy", PrometheusElements.SourceEnergy);
            reporter.AddValue("SpectrumDataType", PrometheusElements.SpectrumDataType);
        }

        /// <summary>
        /// Hidden from the grid; returns the parent node that this view edits.
        /// </summary>
        [Browsable(false)]
        public override PrometheusAction Node
        {
            get { return m_parent; }
        }

        #endregion
    }
}
