/*
 * Presents a PlainFullscan action as a property grid: each browsable property reads from and
 * writes to the parent action, while attributes choose its category, label, allowed values and the
 * condition under which it is shown. The constructor builds two range presenters from the parent's
 * InstrumentValues, and the time and mass range properties pass through them on every read. The
 * first scan range lives on the parent and ranges 2 to 8 live on its compound children, so
 * RangeCount is derived from the child count. Inform reports the same properties, plus additions
 * and deletions of child ranges, to a Reporter against their backup values.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.PropertyGrids;

namespace Brimerel.MethodEditor.Deukalion.FS
{
    [CategorySort("General;General;Full MS — SIM")]
    internal class PlainFullscanView : PrometheusActionView
    {
        internal const string TM = "General";
        private const string GEN = "General";
        /// <summary>
        /// Used both as a category name and, in Inform and CompoundChildrenModifications, as a
        /// group name and a segment of the Cfr21 entry path, so it must match the category text in
        /// the attributes.
        /// </summary>
        private const string FS = "Full MS — SIM";
        /// <summary>
        /// Every browsable property and Node go through this action, so the view keeps no setting
        /// values of its own.
        /// </summary>
        private PlainFullscan m_parent;
        /// <summary>
        /// Shared by all nine mass range properties, so every scan range gets the same limits.
        /// </summary>
        private IUiRange m_massFactory;
        private IUiRange m_timeFactory;
        private InstrumentValues m_instrumentValues;
        /// <summary>
        /// m_instrumentValues is assigned first because both presenters are built from it. The mass
        /// limits are handed over as the private methods below, each wrapped in a ValueProxy,
        /// rather than as plain numbers.
        /// </summary>
        internal PlainFullscanView(PlainFullscan parent)
        {
            m_parent = parent;
            m_instrumentValues = m_parent.InstrumentValues;
            m_massFactory = new MassRangePresenterWithLowerCutOff(new ValueProxy(MassRangeMinimum), new ValueProxy(MassRangeMaximum), new ValueProxy(IsolationRangeMinimumCutOff), new ValueProxy(MinimumRangeWidth), m_instrumentValues.MassRangeFractionsRange, m_instrumentValues.MassRangeRatioMaximum, true);
            // The time presenter is built by the toolbox from zero up to MethodTimeMaximum, with
            // ScanEventTimeMinimumDuration as one of its arguments.
            m_timeFactory = m_parent.Toolbox.CreateTimeRangePresenter(decimal.Zero, m_instrumentValues.MethodTimeMaximum, 2, m_instrumentValues.ScanEventTimeMinimumDuration, false, "min", null, null);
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
            return m_instrumentValues.IsolationRangeMinimumSpan;
        }

        /// <summary>
        /// Takes a one-based component number and indexes the zero-based CompoundChildren list. For
        /// example, Component(1) is CompoundChildren[0], which backs "Scan range 2", because scan
        /// range 1 is stored on the parent itself.
        /// </summary>
        private PlainFullscanComponent Component(int index)
        {
            return (PlainFullscanComponent)m_parent.CompoundChildren[index - 1];
        }

        #region Time Range
        [Category("General")]
        [DisplayName("Runtime")]
        [DescriptionName("Runtime")]
        [Lend(typeof(PlainFullscanView), ParentCollect = true)]
        public IUiRange TimeRange
        {
            get
            {
                // Each read builds a new UI range from the parent's Runtime. The setter writes
                // back through Runtime.Set on the existing object instead of replacing it.
                return m_timeFactory.CreateFrom(m_parent.Runtime);
            }
            set
            {
                m_parent.Runtime.Set(value);
            }
        }
        #endregion

        #region Polarity
        [Category("General")]
        [DisplayName("Polarity")]
        [DescriptionName("Polarity")]
        [Lend(typeof(PlainFullscanView), ParentCollect = true)]
        public InstrumentPolarity Polarity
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
        #endregion

        #region Source Energy
        [Browsable(false)]
        internal bool ShowSourceEnergy
        {
            get
            {
                // Non-advanced users see this field only while its value is above zero. Because
                // the getter maps null to 0, a null energy is hidden as well.
                return SourceEnergy > 0 || m_parent.UserRole == UserRole.Advanced;
            }
        }

        [Category("General")]
        [DisplayName("In-source CID")]
        [DescriptionName("In-source CID")]
        [NumericCheck("0", "100", 1, Units = "eV")]
        [ShowIf("ShowSourceEnergy")]
        [Lend(typeof(PlainFullscanView), ParentCollect = true)]
        public decimal? SourceEnergy
        {
            get
            {
                // A null parent value reads back as 0, so this nullable property never returns
                // null. The setter still passes null through to the parent unchanged.
                return m_parent.SourceEnergy ?? 0;
            }
            set
            {
                m_parent.SourceEnergy = value;
            }
        }
        #endregion

        #region Microscans
        [Browsable(false)]
        internal bool ShowMicroscans
        {
            get
            {
                // Hidden for non-advanced users while the value is 1 or less, so the usual single
                // microscan does not clutter the grid.
                return Microscans > 1 || m_parent.UserRole == UserRole.Advanced;
            }
        }

        [Category("Full MS — SIM")]
        [DisplayName("Microscans")]
        [DescriptionName("Microscans")]
        [NumericCheck("1", "10", 0)]
        [ShowIf("ShowMicroscans")]
        [Lend(typeof(PlainFullscanView), ParentCollect = true)]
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
        #endregion

        #region Resolution
        /// <summary>
        /// Only one of Resolution and ResolutionD20 is shown at a time, chosen by HasD20. Both read
        /// and write the same parent Resolution but offer different value lists. The 280000 entry
        /// is offered only when HasEnhancedResolution holds.
        /// </summary>
        [Category("Full MS — SIM")]
        [DisplayName("Resolution")]
        [DescriptionName("Resolution")]
        [NumericSelection(17500, "{0:N0}")]
        [NumericSelection(35000, "{0:N0}")]
        [NumericSelection(70000, "{0:N0}")]
        [NumericSelection(140000, "{0:N0}")]
        [NumericSelection(280000, "{0:N0}", If = "HasEnhancedResolution")]
        [Lend(typeof(PlainFullscanView), ParentCollect = true)]
        [ShowIf("HasD20", ShowIfComparison.NotEqualTo, "1")]
        public decimal Resolution
        {
            get
            {
                return m_parent.Resolution;
            }
            set
            {
                // The cast to int drops any fraction, for example 17500.9 becomes 17500. Every
                // listed selection is a whole number.
                m_parent.Resolution = (int)value;
            }
        }

        [Category("Full MS — SIM")]
        [DisplayName("Resolution")]
        [DescriptionName("Resolution")]
        [NumericSelection(7500, "{0:N0}", If = "HasLetterbox")]
        [NumericSelection(15000, "{0:N0}")]
        [NumericSelection(30000, "{0:N0}")]
        [NumericSelection(45000, "{0:N0}")]
        [NumericSelection(60000, "{0:N0}")]
        [NumericSelection(120000, "{0:N0}")]
        [NumericSelection(240000, "{0:N0}")]
        [Lend(typeof(PlainFullscanView), ParentCollect = true)]
        [ShowIf("HasD20", ShowIfComparison.EqualTo, "1")]
        public decimal ResolutionD20
        {
            get
            {
                return m_parent.Resolution;
            }
            set
            {
                m_parent.Resolution = (int)value;
            }
        }
        #endregion

        #region AGC Target
        [Category("Full MS — SIM")]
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
        [Lend(typeof(PlainFullscanView), ParentCollect = true)]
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

        #region Maximum IT
        /// <summary>
        /// Named as the upper bound in the NumericCheck on MaxInjectTime, so the limit comes from
        /// the instrument values instead of a fixed number.
        /// </summary>
        [Browsable(false)]
        internal decimal MaxInjectTimeMaximum
        {
            get
            {
                return m_instrumentValues.MaxInjectTimeMaximum;
            }
        }

        [Category("Full MS — SIM")]
        [DisplayName("Maximum IT")]
        [DescriptionName("Maximum IT")]
        [NumericCheck("1", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000")]
        [Lend(typeof(PlainFullscanView), ParentCollect = true)]
        public decimal MaxInjectTime
        {
            get
            {
                return m_parent.MaxInjectTime;
            }
            set
            {
                m_parent.MaxInjectTime = value;
            }
        }
        #endregion

        #region Ranges Count
        [Browsable(false)]
        internal bool ShowRangeCount
        {
            get
            {
                // Hidden for non-advanced users while there is only one range, so it appears once
                // extra ranges exist.
                return RangeCount > 1 || m_parent.UserRole == UserRole.Advanced;
            }
        }

        [Category("Full MS — SIM")]
        [DisplayName("Number of scan ranges")]
        [DescriptionName("Number of scan ranges")]
        [NumericCheck("1", "8", 0)]
        [ShowIf("ShowRangeCount")]
        [RefreshProperties(RefreshProperties.All)]
        public int RangeCount
        {
            get
            {
                // The parent's own MassRange counts as one range, so two children give 3. The
                // setter asks for value - 1 children, so the allowed range of 1 to 8 maps to 0 to
                // 7 children.
                return m_parent.CompoundChildren.Count + 1;
            }
            set
            {
                m_parent.SetCompoundChildren(value - 1);
            }
        }
        #endregion

        #region Mass Range
        /// <summary>
        /// MassRange and MassRange1 are bound to the same parent MassRange. Exactly one of them
        /// passes its ShowIf check, which changes the label from "Scan range" to "Scan range 1"
        /// once a second range exists.
        /// </summary>
        [Category("Full MS — SIM")]
        [DisplayName("Scan range")]
        [DescriptionName("Scan range")]
        [ShowIf("RangeCount", ShowIfComparison.LessThanOrEqualTo, "1")]
        public IUiRange MassRange
        {
            get
            {
                return m_massFactory.CreateFrom(m_parent.MassRange);
            }
            set
            {
                m_parent.MassRange.Set(value);
            }
        }

        [Category("Full MS — SIM")]
        [DisplayName("Scan range 1")]
        [DescriptionName("Scan range 1")]
        [ShowIf("RangeCount", ShowIfComparison.GreaterThan, "1")]
        public IUiRange MassRange1
        {
            get
            {
                return m_massFactory.CreateFrom(m_parent.MassRange);
            }
            set
            {
                m_parent.MassRange.Set(value);
            }
        }

        [Category("Full MS — SIM")]
        [DisplayName("Scan range 2")]
        [DescriptionName("Scan range 2")]
        [ShowIf("RangeCount", ShowIfComparison.GreaterThanOrEqualTo, "2")]
        public IUiRange MassRange2
        {
            get
            {
                return m_massFactory.CreateFrom(Component(1).MassRange);
            }
            set
            {
                Component(1).MassRange.Set(value);
            }
        }

        [Category("Full MS — SIM")]
        [DisplayName("Scan range 3")]
        [DescriptionName("Scan range 3")]
        [ShowIf("RangeCount", ShowIfComparison.GreaterThanOrEqualTo, "3")]
        public IUiRange MassRange3
        {
            get
            {
                return m_massFactory.CreateFrom(Component(2).MassRange);
            }
            set
            {
                Component(2).MassRange.Set(value);
            }
        }

        [Category("Full MS — SIM")]
        [DisplayName("Scan range 4")]
        [DescriptionName("Scan range 4")]
        [ShowIf("RangeCount", ShowIfComparison.GreaterThanOrEqualTo, "4")]
        public IUiRange MassRange4
        {
            get
            {
                return m_massFactory.CreateFrom(Component(3).MassRange);
            }
            set
            {
                Component(3).MassRange.Set(value);
            }
        }

        [Category("Full MS — SIM")]
        [DisplayName("Scan range 5")]
        [DescriptionName("Scan range 5")]
        [ShowIf("RangeCount", ShowIfComparison.GreaterThanOrEqualTo, "5")]
        public IUiRange MassRange5
        {
            get
            {
                return m_massFactory.CreateFrom(Component(4).MassRange);
            }
            set
            {
                Component(4).MassRange.Set(value);
            }
        }

        [Category("Full MS — SIM")]
        [DisplayName("Scan range 6")]
        [DescriptionName("Scan range 6")]
        [ShowIf("RangeCount", ShowIfComparison.GreaterThanOrEqualTo, "6")]
        public IUiRange MassRange6
        {
            get
            {
                return m_massFactory.CreateFrom(Component(5).MassRange);
            }
            set
            {
                Component(5).MassRange.Set(value);
            }
        }

        [Category("Full MS — SIM")]
        [DisplayName("Scan range 7")]
        [DescriptionName("Scan range 7")]
        [ShowIf("RangeCount", ShowIfComparison.GreaterThanOrEqualTo, "7")]
        public IUiRange MassRange7
        {
            get
            {
                return m_massFactory.CreateFrom(Component(6).MassRange);
            }
            set
            {
                Component(6).MassRange.Set(value);
            }
        }

        [Category("Full MS — SIM")]
        [DisplayName("Scan range 8")]
        [DescriptionName("Scan range 8")]
        [ShowIf("RangeCount", ShowIfComparison.GreaterThanOrEqualTo, "8")]
        public IUiRange MassRange8
        {
            get
            {
                return m_massFactory.CreateFrom(Component(7).MassRange);
            }
            set
            {
                Component(7).MassRange.Set(value);
            }
        }
        #endregion

        #region SpectrumDataType

        [Browsable(false)]
        internal bool ShowSpectrumDataType
        {
            get
            {
                // Shown to every user once the value differs from the instrument default, so a
                // non-default choice stays visible even outside the advanced role.
                return m_parent.UserRole == UserRole.Advanced || SpectrumDataType != m_instrumentValues.SpectrumDataTypeDefault;
            }
        }

        [Category("Full MS — SIM")]
        [DisplayName("Spectrum data type")]
        [DescriptionName("Spectrum data type")]
        [Lend(typeof(PlainFullscanView), ParentCollect = true)]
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

        /// <summary>
        /// Reports one child scan range for a zero-based child index by comparing the current child
        /// with the backup child at the same position. For example, index 0 yields the name
        /// "MassRange2", which matches the property that shows that child.
        /// </summary>
        private void CompoundChildrenModifications(Reporter reporter, int index)
        {
            var child = m_parent.CompoundChildren.ElementAtOrDefault(index) as DeukalionAction;
            var childBackup = m_parent.CompoundChildrenBackup.ElementAtOrDefault(index) as DeukalionAction;
            // Both lists are shorter than this index, so there is nothing to report.
            if(child == null && childBackup == null)
            {
                return;
            }

            // Formatted with the invariant culture so the name always matches the property name.
            var name = string.Format(System.Globalization.NumberFormatInfo.InvariantInfo, "MassRange{0}", 2 + index);
            if(child != null && childBackup != null)
            {
                // When both exist, the current range is compared with the backup child's saved
                // range.
                reporter.AddValue(this, name, child.MassRange, childBackup.MassRangeBackup);
            }
            else if(reporter.IsCfr21Reporter)
            {
                // Path of the Cfr21 entry: the parent's Cfr21 description, then the FS category,
                // then the property's display name.
                var root = m_parent.Get(DescriptionType.Cfr21) + "." +  FS + "." + reporter.GetDisplayName(this, name);
                // The cast depends on IsCfr21Reporter having just been checked as true.
                var cfrList = ((Cfr21Reporter)reporter).CfrList;
                if(child == null)
                {
                    // A child that exists only in the backup was removed, so a deleted entry is
                    // recorded.
                    cfrList.Add(new Link.Data.Cfr21Entry(Link.Data.Cfr21Entry.CauseDeleted, root));
                }
                else if(childBackup == null)
                {
                    string invariant;
                    // The added range's text is produced by the parent's invariant summary helper
                    // and stored with the added entry.
                    var value = m_parent.SummaryHelperInvariant.GetCfr21Text(child.MassRange, MassRange, GetType(), name, out invariant);
                    cfrList.Add(new Link.Data.Cfr21Entry(Link.Data.Cfr21Entry.CauseAdded, root, value));
                }
            }
            else if(child != null)
            {
                // For other reporters, an added child is compared against its own backup, and a
                // removed child is not reported at all.
                reporter.AddValue(this, name, child.MassRange, child.MassRangeBackup);
            }
        }

        /// <summary>
        /// Reports each setting under the name of the property that displays it, with the grouping
        /// calls placed around the entries they frame. Derived values such as RangeCount and the
        /// child ranges are reported explicitly.
        /// </summary>
        public override void Inform(Reporter reporter)
        {
            reporter.StackNewGroups(TM);
            // TimeRange is the only value reported between the calls for TM.
            reporter.AddValue("TimeRange", PrometheusElements.Runtime);
            reporter.PopStackNewGroups(TM);
            reporter.AddValue("Polarity", PrometheusElements.Polarity); 
            reporter.AddValue("SourceEnergy", PrometheusElements.SourceEnergy); 
            reporter.PopStackNewGroups(FS);
            reporter.AddValue("Microscans", PrometheusElements.Microscans); 
            // Uses the same HasD20 test as the ShowIf attributes, so the reported name matches the
            // resolution property that is visible.
            reporter.AddValue(HasD20 ? "ResolutionD20" : "Resolution", PrometheusElements.Resolution); 
            reporter.AddValue("AgcTarget", PrometheusElements.AgcTarget); 
            reporter.AddValue("MaxInjectTime", PrometheusElements.MaxInjectTime); 
            // RangeCount has no stored value, so both the current and backup counts are built here
            // with the same children + 1 rule.
            reporter.AddValue(this, "RangeCount", (decimal?)(m_parent.CompoundChildren.Count + 1), (decimal?)(m_parent.CompoundChildrenBackup.Count + 1)); 
            // Picks whichever of MassRange and MassRange1 is currently shown, since both hold the
            // parent's range.
            reporter.AddValue(RangeCount > 1 ? "MassRange1" : "MassRange", PrometheusElements.MassRange); 
            // Seven passes cover child indexes 0 to 6, that is MassRange2 to MassRange8, matching
            // the maximum of 8 ranges. Indexes that are absent from both lists return at once.
            for(var j = 0; j < 7; j++)
            {
                CompoundChildrenModifications(reporter, j);
            }
            reporter.AddValue("SpectrumDataType", PrometheusElements.SpectrumDataType); 
        }

        [Browsable(false)]
        public override PrometheusAction Node
        {
            // Hands back the PlainFullscan this view edits.
            get
            {
                return m_parent;
            }
        }
    }
}
