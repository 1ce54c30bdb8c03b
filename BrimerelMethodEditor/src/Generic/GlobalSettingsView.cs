/*
 * Exposes an instrument's global settings and user role as annotated properties for a property
 * grid, reading and writing straight through to the InstrumentValues passed to the constructor.
 * Most editable properties pair with a hidden internal bool, named as a string in their ShowIf
 * attribute, that combines GlobalSettings.IsRelevant for one element with, in several cases, the
 * user role. The tolerance properties convert between stored tolerance objects and UI
 * number-with-unit values through one presenter, MassToleranceUnitFactory, built lazily from the
 * parent's Toolbox. The chrom peak width getter remembers the last value it returned so that a
 * change made elsewhere notifies the method's segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Xml.Schema;
using System.ComponentModel;
using Brimerel.MethodEditor.Generic.Editors;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.MethodEditor.Link.Toolbox;
using System.Reflection;

namespace Brimerel.MethodEditor.Generic
{
    public class GlobalSettingsView
    {
        /// <summary>
        /// Category name shared by the general properties; the tolerance properties use
        /// CategoryCustomizedTolerances instead, so the grid shows them as two groups.
        /// </summary>
        public const string CategoryGlobalSettings = "Global Settings";  

        private InstrumentValues m_parent;
        /// <summary>
        /// Presenter cached by MassToleranceUnitFactory on first use; it stays null until the
        /// parent has a Toolbox, and the factory retries the build on every read until then.
        /// </summary>
        private IUiNumberWithUnit m_unitFactory;
        /// <summary>
        /// Last chrom peak width returned by the ChromPeakWidth getter, used to detect changes made
        /// to GlobalSettings by other code.
        /// </summary>
        private decimal m_lastChromPeakWidth;

        internal const string CategoryCustomizedTolerances = "Customized Tolerances (+/-)";

        public GlobalSettingsView(InstrumentValues parent)
        {
            this.m_parent = parent;
            // Seeding the cache here means the first read of ChromPeakWidth does not fire a
            // content change for an unchanged value.
            m_lastChromPeakWidth = parent.GlobalSettings.ChromPeakWidth;            
        }

        [Category(CategoryGlobalSettings), DisplayName("User Role"), DescriptionName("User Role")]
        [Lend(typeof(ISegmentView), ParentCollect = true), RefreshProperties(RefreshProperties.All)]
        public UserRole UserRole
        {
            get
            { return m_parent.UserRole; }
            set
            {
                m_parent.UserRole = value;

                // important to force global settings to reinit since many entries might be less important than before
                m_parent.Toolbox.SelectionUpdated(true);
            }
        }

        /// <summary>
        /// Hidden from the grid by Browsable(false); it is found only through the string in
        /// LockMasses' ShowIf attribute, so renaming it breaks that link.
        /// </summary>
        [Browsable(false)]
        internal bool ShowUseLockMass { get { return m_parent.GlobalSettings.IsRelevant(GlobalSettingsElements.HonourLockMasses); } }
        [Category(CategoryGlobalSettings), DisplayName("Use lock masses"), DescriptionName("Use lock masses"), Lend(typeof(ISegmentView),ParentCollect=true), ShowIf("ShowUseLockMass"), RefreshProperties(RefreshProperties.All)]
        public HonourLockMass LockMasses
        {
            get { return m_parent.GlobalSettings.HonourLockMasses; }
            set { m_parent.GlobalSettings.HonourLockMasses = value; }
        }

        /// <summary>
        /// Differs from ShowLockMassInjectionReadOnly only in the LockMasses test (not Off versus
        /// Off), so at most one of the two conditions is true at any time.
        /// </summary>
        [Browsable(false)]
        internal bool ShowLockMassInjection { get { return m_parent.GlobalSettings.IsRelevant(GlobalSettingsElements.LockMassInjection) && LockMasses != HonourLockMass.Off && m_parent.UserRole == UserRole.Advanced; } }
        [Browsable(false)]
        internal bool ShowLockMassInjectionReadOnly { get { return m_parent.GlobalSettings.IsRelevant(GlobalSettingsElements.LockMassInjection) && LockMasses == HonourLockMass.Off && m_parent.UserRole == UserRole.Advanced; } }
        [Category(CategoryGlobalSettings), DisplayName("Lock mass injection"), DescriptionName("Lock mass injection"), Lend(typeof(ISegmentView), ParentCollect = true)]
        [Editor(typeof(LockMassInjectionEditor), typeof(System.Drawing.Design.UITypeEditor)), Editor(typeof(LockMassInjectionConverter), typeof(TypeConverter))]
        [ShowIf("ShowLockMassInjection")]
        public LockMassInjection LockMassInjection
        {
            get { return m_parent.GlobalSettings.LockMassInjection; }
            set { m_parent.GlobalSettings.LockMassInjection = value; }
        }
        [Category(CategoryGlobalSettings), DisplayName("Lock mass injection"), DescriptionName("Lock mass injection"), Lend(typeof(ISegmentView),ParentCollect=true), ReadOnly(true)]
        [Editor(typeof(LockMassInjectionEditor), typeof(System.Drawing.Design.UITypeEditor)), Editor(typeof(LockMassInjectionConverter), typeof(TypeConverter))]
        [ShowIf("ShowLockMassInjectionReadOnly")]
        public LockMassInjection LockMassInjectionReadOnly
        {
            // Always Off; this read-only twin stands in for LockMassInjection when lock masses are
            // turned off and does not read the stored setting.
            get { return LockMassInjection.Off; }
        }

        /// <summary>
        /// Bounds looked up by name in ChromPeakWidth's NumericCheck attribute, giving a range of 1
        /// to 10000 in seconds.
        /// </summary>
        [Browsable(false)]
        internal decimal ChromPeakWidthMaximum { get { return 10000; } }
        [Browsable(false)]
        internal decimal ChromPeakWidthMinimum { get { return 1; } }
        [Browsable(false)]
        internal bool ShowChromPeakwidth { get { return this.m_parent.GlobalSettings.IsRelevant(GlobalSettingsElements.ChromPeakWidth); } }

        [Category(CategoryGlobalSettings), DisplayName("Chrom. peak width (FWHM)"), DescriptionName("Chrom. peak width (FWHM)"), Lend(typeof(ISegmentView), ParentCollect = true)]
        [NumericCheck("ChromPeakWidthMinimum", "ChromPeakWidthMaximum", 0,
             Units="s")]
        [ShowIf("ShowChromPeakwidth")]
        public decimal ChromPeakWidth
        {
            get
            {
                var current = m_parent.GlobalSettings.ChromPeakWidth;
                // Example: the constructor cached 20, other code sets the setting to 30; the next
                // read returns 30, stores it and fires once, and later reads of 30 fire nothing.
                if (current != m_lastChromPeakWidth)
                {
                    m_lastChromPeakWidth = current;
                    if (m_parent.Toolbox != null)
                    {
                        // FindChild yields null when the method has no ISegment child, which the
                        // following check handles; the IAction cast selects the action overload of
                        // NodeTools.FindChild.
                        var sg = NodeTools.FindChild<ISegment>((IAction)m_parent.Toolbox.GetMethod());
                        if (sg != null)
                        {
                            sg.FireContentChanged();
                        }
                    }
                }
                return current;
            }
            set
            {
                // The cache is not updated here, so the next get after an edit in the grid sees a
                // difference and also calls FireContentChanged.
                m_parent.GlobalSettings.ChromPeakWidth = value;
            }
        }

        [Browsable(false)]
        internal bool ShowLockMassTolerance { get { return m_parent.UserRole == UserRole.Advanced && m_parent.GlobalSettings.IsRelevant(GlobalSettingsElements.LockMassesTolerance); } }

        [Category(CategoryCustomizedTolerances), DisplayName("Lock Masses"), DescriptionName("Lock Masses"), Lend(typeof(ISegmentView), ParentCollect = true)]
        [ShowIf("ShowLockMassTolerance")]
        public IUiNumberWithUnit LockMassTolerance
        {
            get
            {
                // A fresh UI value is built from the stored tolerance on each read, so edits reach
                // the model only through the setter.
                return MassToleranceUnitFactory.CreateFrom(m_parent.GlobalSettings.LockMassTolerance);
            }
            set
            {
                // Copies the edited value into the existing tolerance object with Set rather than
                // replacing the object held by GlobalSettings.
                m_parent.GlobalSettings.LockMassTolerance.Set(value);
            }
        }

        [Browsable(false)]
        internal bool ShowInclusionTolerance { get { return m_parent.UserRole == UserRole.Advanced && m_parent.GlobalSettings.IsRelevant(GlobalSettingsElements.InclusionTolerance); } }

        [Category(CategoryCustomizedTolerances), DisplayName("Inclusion"), DescriptionName("InclusionTolerance"), Lend(typeof(ISegmentView), ParentCollect = true)]
        [ShowIf("ShowInclusionTolerance")]
        public IUiNumberWithUnit InclusionTolerance
        {
            get
            {
                return MassToleranceUnitFactory.CreateFrom(m_parent.GlobalSettings.InclusionTolerance);
            }
            set
            {
                m_parent.GlobalSettings.InclusionTolerance.Set(value);
            }
        }

        [Browsable(false)]
        internal bool ShowExclusionTolerance { get { return m_parent.UserRole == UserRole.Advanced && m_parent.GlobalSettings.IsRelevant(GlobalSettingsElements.ExclusionTolerance); } }

        [Category(CategoryCustomizedTolerances), DisplayName("Exclusion"), DescriptionName("ExclusionTolerance"), Lend(typeof(ISegmentView), ParentCollect = true)]
        [ShowIf("ShowExclusionTolerance")]
        public IUiNumberWithUnit ExclusionTolerance
        {
            get
            {
                return MassToleranceUnitFactory.CreateFrom(m_parent.GlobalSettings.ExclusionTolerance);
            }
            set
            {
                m_parent.GlobalSettings.ExclusionTolerance.Set(value);
            }
        }

        [Browsable(false)]
        internal bool ShowNeutralLossTolerance { get { return m_parent.UserRole == UserRole.Advanced && m_parent.GlobalSettings.IsRelevant(GlobalSettingsElements.NeutralLossTolerance); } }

        [Category(CategoryCustomizedTolerances), DisplayName("Neutral Loss"), DescriptionName("Neutral Loss Tolerances"), Lend(typeof(ISegmentView), ParentCollect = true)]
        [ShowIf("ShowNeutralLossTolerance")]
        public IUiNumberWithUnit NeutralLossTolerance
        {
            get
            {
                return MassToleranceUnitFactory.CreateFrom(m_parent.GlobalSettings.NeutralLossTolerance);
            }
            set
            {
                m_parent.GlobalSettings.NeutralLossTolerance.Set(value);
            }
        }

        [Browsable(false)]
        internal bool ShowMassTagsTolerance { get { return m_parent.UserRole == UserRole.Advanced && m_parent.GlobalSettings.IsRelevant(GlobalSettingsElements.MassTagsTolerance); } }

        [Category(CategoryCustomizedTolerances), DisplayName("Mass Tags"), DescriptionName("Mass Tags"), Lend(typeof(ISegmentView), ParentCollect = true)]
        [ShowIf("ShowMassTagsTolerance")]
        public IUiNumberWithUnit MassTagsTolerance
        {
            get
            {
                return MassToleranceUnitFactory.CreateFrom(m_parent.GlobalSettings.MassTagsTolerance);
            }
            set
            {
                m_parent.GlobalSettings.MassTagsTolerance.Set(value);
            }
        }

        [Browsable(false)]
        internal bool ShowDynamicExclusionTolerance { get { return m_parent.UserRole == UserRole.Advanced && m_parent.GlobalSettings.IsRelevant(GlobalSettingsElements.DynamicExclusionTolerance); } }

        [Category(CategoryCustomizedTolerances), DisplayName("Dynamic Exclusion"), DescriptionName("Dynamic Exclusion Tolerances"), Lend(typeof(ISegmentView), ParentCollect = true)]
        [ShowIf("ShowDynamicExclusionTolerance")]
        public IUiNumberWithUnit DynamicExclusionTolerance
        {
            get
            {
                return MassToleranceUnitFactory.CreateFrom(m_parent.GlobalSettings.DynamicExclusionTolerance);
            }
            set
            {
                m_parent.GlobalSettings.DynamicExclusionTolerance.Set(value);
            }
        }

        [Browsable(false)]
        internal IUiNumberWithUnit MassToleranceUnitFactory
        {
            get
            {
                // Builds the presenter once; the m_parent and Toolbox checks keep the build from
                // running before a Toolbox exists.
                if (m_unitFactory == null && m_parent != null && m_parent.Toolbox != null)
                {
                    // Three definitions: ppm and mmu, each with alias units whose factors match
                    // their size in that unit (1 % = 10000 ppm, 1 Da = 1000 mmu), and "default",
                    // whose replacement texts each map to 0.
                    m_unitFactory = m_parent.Toolbox.CreateNumberWithUnitPresenter(new List<IUiNumberWithUnitDefinition>(new[]
                    {
                        m_parent.Toolbox.CreateNumberWithUnitDefinition("ppm", 0.1m, 0.1m, 1, 0.1m, 1000, null, new[]
                        {
                            new Factor("%", 10000), new Factor("ppb", 0.001m), new Factor("ppt", 0.000001m)
                        }, "N" ),
                        m_parent.Toolbox.CreateNumberWithUnitDefinition("mmu", 0.1m, 0.1m, 1, 0.1m, 50000, null, new[]
                        {
                            new Factor("u", 1000), new Factor("mDa", 1), new Factor("Da", 1000), new Factor("mTh", 1), new Factor("Th", 1000), 
                        }, "N" ),
                        m_parent.Toolbox.CreateNumberWithUnitDefinition("default", 1, 1, 0, 0, 0, new[]
                        {
                            new ValueReplacement("―", StringComparison.InvariantCulture, 0, true),
                            new ValueReplacement("", StringComparison.InvariantCulture, 0, true),
                            new ValueReplacement("off", StringComparison.InvariantCulture, 0, true),
                            new ValueReplacement("-", StringComparison.InvariantCulture, 0, true),
                            new ValueReplacement("0", StringComparison.InvariantCulture, 0, true)
                        }, null, "F")
                }), new[] { "mmu", "ppm" });
                    // Starting values: the instrument's own ppm default and 500 mmu; the cast
                    // throws InvalidCastException if the Toolbox's instrument values are not
                    // IPrometheusInstrumentValues.
                    m_unitFactory.Defaults.Add(m_parent.Toolbox.CreateNumberWithUnit(((Brimerel.Prometheus.Data.IPrometheusInstrumentValues)m_parent.Toolbox.InstrumentValues).DefaultMassTolerancePpm, "ppm"));
                    m_unitFactory.Defaults.Add(m_parent.Toolbox.CreateNumberWithUnit(500, "mmu"));
                    // Better would be to first add values and then overwrite defaults but we cannot add a pointer to an entry that doesn't exist
                    foreach (IUiNumberWithUnitDefinition unit in m_unitFactory.UnitDefinitions.ToList())
                    {
                        if (unit.Name == "default")
                        {
                            unit.Description = "use instrument default";
                        }
                    }
                }
                return m_unitFactory;
            }
        }
    }
}
