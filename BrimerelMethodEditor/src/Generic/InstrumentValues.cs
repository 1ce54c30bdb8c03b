/*
 * Supplies a method editor with an instrument's value limits, defaults and selectable resolution,
 * AGC and inject-time lists, plus tunefile validation and license checks, while segment handling
 * and a few ranges are left to derived classes. Assigning Toolbox fetches the method, subscribes
 * to its leaf list and content, rebuilds the set of experiment nodes being watched and locates the
 * timed-switch tunefile leaf. Later content or structure events recompute the APCI/APPI flags from
 * the base tunefile and the MSX count and isolation window maxima. Each recomputation raises
 * SelectionUpdated, MsxGroupElementMaximumChanged or IsolationWindowChanged only when a value
 * actually changes. Feature sets stored with a method are checked against the current instrument
 * on load, and Dispose runs its teardown at most once.
 */
namespace Brimerel.MethodEditor.Generic
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Resources;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml;
    using Brimerel.Exactive.Licensing;
    using Brimerel.MethodEditor.Link;
    using Brimerel.MethodEditor.Link.Data;
    using Brimerel.MethodEditor.Link.PropertyGrids;
    using Brimerel.MethodEditor.Link.Toolbox;
    using Brimerel.MethodEditor.Link.Toolbox.Serialization;
    using Brimerel.Prometheus;
    using Brimerel.Prometheus.Cmd;
    using Brimerel.Prometheus.Data;
    using Brimerel.Prometheus.Data.Experiment;
    using Brimerel.Prometheus.Privileges;

    /// <summary>
    /// Derived instruments supply names, visible elements, collision-energy ranges, segment
    /// serialization and RelevantGlobalSettings. Most limits here are virtual so a derived class
    /// can narrow them, and many non-virtual ones are built from the virtual ones, so an override
    /// also moves those.
    /// </summary>
    public abstract class InstrumentValues : Brimerel.MethodEditor.Link.Data.ICopyTo<Brimerel.MethodEditor.Generic.InstrumentValues>, Link.Data.ICombinedInstrumentValues, Link.IInstrumentValues, Brimerel.Prometheus.Data.IPrometheusInstrumentValues,
        IDisposable
    {
        /// <summary>
        /// Returned unchanged by TunefileSuffix.
        /// </summary>
        public const string TunefileSuffixConstant = "mstune";

        private const string SerializationUserRoleStandard = "standard";

        private const string SerializationUserRoleAdvanced = "advanced";

        public const string EnergyUnitEv = "eV";

        public const string SourceEnergyUnitString = EnergyUnitEv;

        /// <summary>
        /// Both explicit interface Dash properties near the end of the class return this same text,
        /// so changing it changes both.
        /// </summary>
        public const string Dash = "―";

        public const string Auto = "auto";

        public const string Default = "default";

        public const string MsxCountName = "MSX count";

        /// <summary>
        /// CategoryTime and CategoryGeneral hold the same text "General".
        /// </summary>
        public const string CategoryTime = "General";

        public const string CategoryGeneral = "General";

        public const string CategoryAif = "AIF";

        public const string CategoryFullScan = "Full MS";

        public const string CategorySim = "SIM";

        public const string CategoryTargetedSim = "Targeted-SIM";

        /// <summary>
        /// CategoryTargetedMSMS and CategoryMsMs hold the same text.
        /// </summary>
        public const string CategoryTargetedMSMS = "MS²";

        public const string CategoryMSMSConfirmation = "MS/MS Confirmation";

        public const string CategoryMsMs = "MS²";
        public const string CategoryDdMsMs = "dd-MS²";

        public const string CategoryDdSim = "dd-SIM";

        public const string CategoryDdAif = "dd-AIF";

        public const string CategoryDia = "DIA";

        public const string CategoryVdia = "variable DIA";

        public const string CategoryGlue = " / ";

        public const string CategoryDataDependent = "dd Settings";

        public const string CategoryDesolvationFragmentation = "Desolvation / Fragmentation";

        public const string DisplayNameCycleTimeEstimated = "Cycle Time (estimated) @ RT";

        public const string PolarityPositive = "positive";

        public const string PolarityNegative = "negative";

        public const string PolarityPosNegSwitching = "switching";

        /// <summary>
        /// N0 formatting adds group separators and drops decimals, so 70000 prints as "70,000"
        /// under an English culture; the separator follows the culture used for formatting.
        /// </summary>
        public const string ResolutionFormat = "{0:N0}";

        /// <summary>
        /// The custom format keeps one mantissa digit and an exponent, so 1000000 prints as "1e6"
        /// and 3000000 as "3e6".
        /// </summary>
        public const string AgcFormat = "{0:0e0}";

        /// <summary>
        /// AgcValue1 to AgcValue8 rise strictly, and AgcTargets lists them in that order;
        /// FindIndexGeometric needs ascending values, which ValuesFrom guarantees by sorting
        /// anyway.
        /// </summary>
        public const int AgcValue1 = 20000;

        public const int AgcValue2 = 50000;

        public const int AgcValue3 = 100000;

        public const int AgcValue4 = 200000;

        public const int AgcValue5 = 500000;

        public const int AgcValue6 = 1000000;

        public const int AgcValue7 = 3000000;

        public const int AgcValue8 = 5000000;

        /// <summary>
        /// Placeholder 0 takes the number with no decimals and placeholder 1 the unit, e.g. 50 with
        /// MaxItUnit gives "50 ms".
        /// </summary>
        public const string MaxItFormat = "{0:F0} {1}";

        public const string MaxItUnit = "ms";

        public const string MaxItUnits = "ms;s=1000";

        /// <summary>
        /// MaxItValue1 to MaxItValue3 also serve as plain numbers elsewhere: 50 for
        /// MassRangeMinimum, IsolationRangeSwitchingSpan and IsolationOffsetMaximum; 100 for
        /// SourceCidSketchMaximum, DeltaMzDefaultUi and ChargeStateMaximum; 200 for
        /// MaxInjectTimeDefault and CeresDdFirstMassMaximum. Changing one of them moves all of
        /// those limits too.
        /// </summary>
        public const int MaxItValue1 = 50;

        public const int MaxItValue2 = 100;

        public const int MaxItValue3 = 200;

        /// <summary>
        /// Each D30 value is double the one before it, except 2188, which is half of 4375 rounded
        /// up from 2187.5.
        /// </summary>
        public const int ResolutionValueM2_D30 = 2188;

        public const int ResolutionValueM1_D30 = 4375;

        public const int ResolutionValue1_D30 = 8750;

        public const int ResolutionValue2_D30 = 17500;

        public const int ResolutionValue3_D30 = 35000;

        public const int ResolutionValue4_D30 = 70000;

        public const int ResolutionValue5_D30 = 140000;

        public const int ResolutionValue6_D30 = 280000;

        /// <summary>
        /// The D30 maximums point into the series: 140000 for standard use and 70000 for GC.
        /// </summary>
        public const int ResolutionMaxStandard_D30 = ResolutionValue5_D30;

        public const int ResolutionMaxGc_D30 = ResolutionValue4_D30;

        public const decimal Resolution200To400Factor = 0.7142857142857142857142857143m;

        /// <summary>
        /// The plain D30 list starts at 17500; the lower D30 values are not offered. Resolutions
        /// returns it when the instrument has neither D20 nor letterbox and the EnhancedResolution
        /// license is absent.
        /// </summary>
        public static Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute[] Resolutions_D30 =
        {
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(ResolutionValue2_D30, ResolutionFormat), 
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(ResolutionValue3_D30, ResolutionFormat),
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(ResolutionValue4_D30, ResolutionFormat), 
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(ResolutionValue5_D30, ResolutionFormat), 
        };

        /// <summary>
        /// Same as Resolutions_D30 with 280000 added on top; chosen instead of it when
        /// HasEnhancedResolution is true.
        /// </summary>
        public static Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute[] Resolutions_D30_EnhancedResolution =
        {
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(ResolutionValue2_D30, ResolutionFormat), 
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(ResolutionValue3_D30, ResolutionFormat), 
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(ResolutionValue4_D30, ResolutionFormat), 
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(ResolutionValue5_D30, ResolutionFormat), 
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(ResolutionValue6_D30, ResolutionFormat), 
        };

        /// <summary>
        /// The D20 series doubles from 7500 up to 240000, with 45000 inserted between 30000 and
        /// 60000.
        /// </summary>
        public const int ResolutionValue1_D20 = 7500;

        public const int ResolutionValue2_D20 = 15000;

        public const int ResolutionValue3_D20 = 30000;

        public const int ResolutionValue3b_D20 = 45000;

        public const int ResolutionValue4_D20 = 60000;

        public const int ResolutionValue5_D20 = 120000;

        public const int ResolutionValue6_D20 = 240000;

        /// <summary>
        /// The D20 maximums step down one entry each: 240000 standard, 120000 GC, 60000 for the GC
        /// variant below.
        /// </summary>
        public const int ResolutionMaxStandard_D20 = ResolutionValue6_D20;

        public const int ResolutionMaxGc_D20 = ResolutionValue5_D20;

        public const int ResolutionMaxGcMindTheGap_D20 = ResolutionValue4_D20;

        /// <summary>
        /// The D20 list starts at 15000 and is chosen for D20 without letterbox, and also as the
        /// fallback when no instrument data exists.
        /// </summary>
        public static Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute[] Resolutions_D20 =
        {
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(ResolutionValue2_D20, ResolutionFormat), 
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(ResolutionValue3_D20, ResolutionFormat),
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(ResolutionValue3b_D20, ResolutionFormat),
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(ResolutionValue4_D20, ResolutionFormat), 
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(ResolutionValue5_D20, ResolutionFormat), 
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(ResolutionValue6_D20, ResolutionFormat), 
        };

        /// <summary>
        /// Adds 7500 below the plain D20 list; Resolutions returns it whenever letterbox is
        /// present, whatever the D20 flag says.
        /// </summary>
        public static Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute[] Resolutions_D20_Hfx =
        {
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(ResolutionValue1_D20, ResolutionFormat),
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(ResolutionValue2_D20, ResolutionFormat), 
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(ResolutionValue3_D20, ResolutionFormat),
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(ResolutionValue3b_D20, ResolutionFormat),
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(ResolutionValue4_D20, ResolutionFormat), 
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(ResolutionValue5_D20, ResolutionFormat), 
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(ResolutionValue6_D20, ResolutionFormat), 
        };

        /// <summary>
        /// The HMR constants are exposed unchanged through MassRangeHmrMinimumSpan,
        /// SourceCidSketchHmrMaximum, SourceCidSketchHmrHighFlowMaximum, MassRangeHmrMinimum and
        /// MassRangeHmrMaximum.
        /// </summary>
        public const decimal MassRangeHmrMinimumSpanConst = 50m;

        public const decimal SourceCidSketchHmrMaximumConst = 200m;

        public const decimal SourceCidSketchHmrHighFlowMaximumConst = 150m;

        public const decimal MassRangeHmrMinimumConst = 350m;

        public const decimal MassRangeHmrMaximumConst = 8000m;
        public const decimal CollisionEnergyLabileCompoundsMinimumConst = 1m;

        public const string DisplayNameSpectrumDataType = "Spectrum data type";
        public const string SpectrumDataTypeProfile = "Profile";
        public const string SpectrumDataTypeCentroid = "Centroid";

        public const string DisplayNameNCEs = "(N)CE / stepped (N)CE";
        public const string DisplayNameCEs = "CE / stepped CE";

        public const string RuntimePropertyName = "Runtime";

        public const int NoOctaveRule = 100000;

        /// <summary>
        /// Normally written through the Toolbox setter, which wires event handlers; CopyTo writes
        /// it directly, so a copy target gets the toolbox reference without any subscriptions.
        /// </summary>
        protected Brimerel.MethodEditor.Link.Toolbox.IToolbox m_toolbox;

        /// <summary>
        /// Disposed together with this object; CopyTo also checks it so that copying into the
        /// backup leaves the backup's toolbox untouched.
        /// </summary>
        private Brimerel.MethodEditor.Generic.InstrumentValues m_backup;

        /// <summary>
        /// Obtained from the toolbox in the Toolbox setter; it is the root searched for the
        /// tunefile leaf, the first segment and the feature requirements.
        /// </summary>
        private Brimerel.MethodEditor.Link.IMethod m_method;

        /// <summary>
        /// The tunefile leaf whose ContentChanged is currently subscribed; only
        /// TunefileStructureMayHaveChanged replaces it, detaching the old one first.
        /// </summary>
        private Brimerel.MethodEditor.Link.ITimedSwitchTunefiles m_tunefiles;

        /// <summary>
        /// m_apci and m_appi mirror the base tunefile and change only in Tunefiles_ContentChanged,
        /// which notifies the toolbox when either flips.
        /// </summary>
        private bool m_apci;

        private bool m_appi;

        /// <summary>
        /// The array reference m_resolutions was last built from; ResolutionValues rebuilds when
        /// Resolutions returns a different reference.
        /// </summary>
        private Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute[] m_currentResolutions = null;

        /// <summary>
        /// m_resolutions, m_agcTargets and m_maxInjectTimes start null and are filled on first read
        /// as sorted value arrays.
        /// </summary>
        private int[] m_resolutions;

        private int[] m_agcTargets;

        private decimal[] m_maxInjectTimes;

        /// <summary>
        /// Each epsilon field uses zero to mean not yet computed; FractionToEpsilon never yields
        /// zero for small digit counts, so each is computed once and then reused.
        /// </summary>
        private decimal m_massRangeEpsilonRange = decimal.Zero;

        private decimal m_maxInjectTimeEpsilon = decimal.Zero;

        private decimal m_underfillEpsilon = decimal.Zero;

        private decimal m_dynamicExclusionEpsilon = decimal.Zero;

        private decimal m_lcHoldoffRangeEpsilon = decimal.Zero;

        private decimal m_ddFirstMassEpsilonRange = decimal.Zero;

        private Brimerel.Prometheus.Data.InstrumentProperties m_properties;

        /// <summary>
        /// Holds every experiment node that currently has this object's handlers attached;
        /// UnlinkNodes removes exactly the handlers TraverseNode added, so the two must stay in
        /// step.
        /// </summary>
        private System.Collections.Generic.HashSet<IAction> m_currentExperimentNodes = new System.Collections.Generic.HashSet<IAction>();

        /// <summary>
        /// Null when no watched experiment has a relevant MSX count; consumers then fall back to
        /// MsxCountMaximum.
        /// </summary>
        private int? m_currentMsxCountMaximum = null;

        /// <summary>
        /// Null when no experiment qualifies; GetIsolationWindow then reports zero.
        /// </summary>
        private decimal? m_currentIsolationWindowMaximum = null;

        private Brimerel.MethodEditor.Generic.GlobalSettingsView m_globalSettingsView;

        private Brimerel.MethodEditor.Generic.GlobalSettings m_globalSettings;

        /// <summary>
        /// An int rather than a bool so Interlocked.Exchange can flip it; 0 means live and any
        /// other value disposed.
        /// </summary>
        private int m_disposed;

        public abstract Brimerel.Prometheus.Data.InstrumentType[] AcceptedTuneFileInstrumentTypes { get; }

        public abstract string InstrumentNameMethod { get; }

        public abstract string InstrumentNameUi { get; }

        public abstract Brimerel.MethodEditor.Link.EditorElements Visible { get; }

        public abstract Brimerel.MethodEditor.Link.EditorProperties Properties { get; }

        public abstract Brimerel.MethodEditor.Link.CollisionEnergyMode CollisionEnergyMode { get; }

        public abstract Brimerel.MethodEditor.Link.CollisionEnergyMode CollisionEnergyModeDefault { get; }

        /// <summary>
        /// Picks the resolution table from the instance's InstrumentProperties, or from the shared
        /// singleton when the instance has none. Example: letterbox false, D20 false and the
        /// EnhancedResolution license present yields Resolutions_D30_EnhancedResolution; letterbox
        /// true yields Resolutions_D20_Hfx no matter what D20 is.
        /// </summary>
        public virtual Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute[] Resolutions
        {
            get
            {
                Brimerel.Prometheus.Data.InstrumentProperties i = this.InstrumentProperties;
                // Instance properties win over the singleton, and the singleton is read only when
                // it has been assigned.
                if (i != null || Brimerel.Prometheus.Data.InstrumentProperties.SingletonAssigned)
                {
                    bool d20;
                    bool letterbox;

                    if (i != null)
                    {
                        d20 = i.HasD20;
                        letterbox = i.HasLetterbox;
                    }
                    else
                    {
                        d20 = Brimerel.Prometheus.Data.InstrumentProperties.Singleton.HasD20;
                        letterbox = Brimerel.Prometheus.Data.InstrumentProperties.Singleton.HasLetterbox;
                    }

                    if (!letterbox)
                    {
                        if (!d20)
                        {
                            return this.HasEnhancedResolution ? Resolutions_D30_EnhancedResolution : Resolutions_D30;
                        }
                        else
                        {
                            return Resolutions_D20;
                        }
                    }
                    return Resolutions_D20_Hfx;
                }
                else
                {
                    // With no instrument data at all, an attached debugger is stopped here;
                    // execution then continues with the D20 list, and without a debugger that list
                    // is returned silently.
                    if (System.Diagnostics.Debugger.IsAttached)
                    {
                        System.Diagnostics.Debugger.Break();
                    }

                    return Resolutions_D20;
                }
            }
        }

        /// <summary>
        /// Builds a fresh array on each call; AgcTargetValues converts only the first result and
        /// keeps it, so an override that varies over time is seen once.
        /// </summary>
        public virtual Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute[] AgcTargets => new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute[]
        {
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(AgcValue1, AgcFormat), new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(AgcValue2, AgcFormat), 
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(AgcValue3, AgcFormat), new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(AgcValue4, AgcFormat), 
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(AgcValue5, AgcFormat), new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(AgcValue6, AgcFormat), 
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(AgcValue7, AgcFormat), new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(AgcValue8, AgcFormat), 
        };

        /// <summary>
        /// Not virtual, unlike the other lists; each entry carries the millisecond unit so it
        /// formats through MaxItFormat, e.g. "100 ms".
        /// </summary>
        public Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute[] MaximumInjectTimes => new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute[]
        {
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(MaxItValue1, MaxItFormat){ Unit = MaxItUnit },
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(MaxItValue2, MaxItFormat){ Unit = MaxItUnit },
            new Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute(MaxItValue3, MaxItFormat){ Unit = MaxItUnit },
        };


        /// <summary>
        /// RelevantGlobalSettings is abstract and is read here, in the base constructor, so a
        /// derived override runs before the derived constructor body and must not depend on fields
        /// that body sets.
        /// </summary>
        public InstrumentValues(Brimerel.Prometheus.Data.InstrumentProperties properties)
        {
            this.m_properties = properties;

            // Both feature sets start empty and are refilled by SetFeatureLoadSets;
            // GetLicenseInformation, ApplyFeatureErrorConditions and CheckLicenses read them.
            this.RequiredFeaturesOnLoad = new System.Collections.Generic.HashSet<string>();
            this.ErrorCausingFeaturesOnLoad = new System.Collections.Generic.HashSet<string>();

            this.m_globalSettings = new Brimerel.MethodEditor.Generic.GlobalSettings(this.RelevantGlobalSettings);
        }

        /// <summary>
        /// Marks the object disposed so Dispose() will not run later, and calls Dispose(false),
        /// which here releases nothing; derived classes may override it for the finalizer path.
        /// </summary>
        ~InstrumentValues()
        {
            this.m_disposed = 1;
            this.Dispose(false);
        }

        /// <summary>
        /// Only the true branch does work; it releases references, detaches handlers and disposes
        /// owned objects, swallowing failures from the backup and tunefile teardown.
        /// </summary>
        protected virtual void Dispose(bool disposeEvenManagedStuff)
        {
            if (disposeEvenManagedStuff)
            {
                if (this.m_backup != null)
                {
                    try
                    {
                        this.m_backup.Dispose();
                    }
                    catch
                    {
                    }

                    this.m_backup = null;
                }

                // Clearing Toolbox first matters: its setter unlinks m_currentExperimentNodes and
                // detaches method handlers, which would fail once those fields are null. Because
                // m_disposed is already set, the setter's tunefile refresh also finds no tunefile
                // leaf and resets the APCI/APPI flags.
                this.Toolbox = null;
                this.m_currentExperimentNodes = null;
                this.m_method = null;
                this.m_properties = null;
                if (this.m_tunefiles != null)
                {
                    try
                    {
                        ((Brimerel.MethodEditor.Link.INode)this.m_tunefiles).ContentChanged -= new EventHandler(this.Tunefiles_ContentChanged);
                        ((System.IDisposable)this.m_tunefiles).Dispose();
                    }
                    catch
                    {
                    }

                    this.m_tunefiles = null;
                }

                this.m_currentResolutions = null;

                // The global settings object is owned by this instance and disposed with it.
                if (this.m_globalSettings != null)
                {
                    this.m_globalSettings.Dispose();
                    this.m_globalSettings = null;
                }

                this.m_globalSettingsView = null;

                // The feature sets become null, so GetLicenseInformation and the feature checks
                // throw if called after Dispose.
                this.RequiredFeaturesOnLoad = null;
                this.ErrorCausingFeaturesOnLoad = null;
                this.SystemTemplatePath = null;
                this.SelectableTunefileReferences = null;
                this.SelectableLicenses = null;
            }
        }

        /// <summary>
        /// True after Dispose() or finalization.
        /// </summary>
        public bool Disposed => this.m_disposed != 0;

        public void Dispose()
        {
            // Exchange sets the flag and returns the old value in one step, so only the first
            // caller, even under concurrent calls, reaches Dispose(true).
            if (Interlocked.Exchange(ref this.m_disposed, 1) != 0)
            {
                return;
            }

            this.Dispose(true);
            // Dispose(true) has done the cleanup, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Copies settings, selection lists and caches into o. Array caches and
        /// InstrumentProperties are assigned by reference, so both objects share the same arrays.
        /// o's toolbox field is written directly, without subscribing o to method or tunefile
        /// events, and is left alone when o is this object's backup.
        /// </summary>
        public virtual void CopyTo(InstrumentValues o)
        {
            this.GlobalSettings.CopyTo(o.GlobalSettings);
            o.SystemTemplatePath = this.SystemTemplatePath;
            // A null on this side does not overwrite a list or selection o already has.
            o.SelectableTunefileReferences = this.SelectableTunefileReferences ?? o.SelectableTunefileReferences;
            o.SelectableLicenses = this.SelectableLicenses ?? o.SelectableLicenses;
            o.ExperimentSelection = this.ExperimentSelection ?? o.ExperimentSelection;
            // Cached arrays and m_currentResolutions travel together, so o's ResolutionValues
            // stays valid until o's own Resolutions returns a different array.
            o.m_resolutions = this.m_resolutions;
            o.m_agcTargets = this.m_agcTargets;
            o.m_maxInjectTimes = this.m_maxInjectTimes;
            o.m_properties = this.m_properties;
            o.m_currentResolutions = this.m_currentResolutions;
            o.m_massRangeEpsilonRange = this.m_massRangeEpsilonRange;
            o.m_maxInjectTimeEpsilon = this.m_maxInjectTimeEpsilon;
            o.m_underfillEpsilon = this.m_underfillEpsilon;
            o.m_dynamicExclusionEpsilon = this.m_dynamicExclusionEpsilon;
            o.m_lcHoldoffRangeEpsilon = this.m_lcHoldoffRangeEpsilon;
            o.m_ddFirstMassEpsilonRange = this.m_ddFirstMassEpsilonRange;
            if (o != (object)this.m_backup)
            {
                o.m_toolbox = this.m_toolbox;
            }
        }

        /// <summary>
        /// Assigning a toolbox detaches handlers from the previous method and all watched nodes,
        /// then fetches the new method, subscribes to its leaf list and content, and rebuilds the
        /// watched node set. When the value is null, m_method keeps its previous reference but its
        /// handlers have been detached. The tunefile refresh runs in both cases.
        /// </summary>
        public virtual Brimerel.MethodEditor.Link.Toolbox.IToolbox Toolbox
        {
            get
            {
                return this.m_toolbox;
            }
            set
            {
                // Unlinking first ensures no handler from the old method tree stays attached after
                // the switch; the set is emptied too.
                this.UnlinkNodes(this.m_currentExperimentNodes);
                if (this.m_method != null)
                {
                    try
                    {
                        ((Brimerel.MethodEditor.Link.INode)this.m_method).ContentChanged -= new EventHandler(this.Method_ContentChanged);
                    }
                    catch
                    {
                    }
                    // Detaching is wrapped in empty catches so a partly torn-down method cannot
                    // stop the switch.
                    if (this.m_method.Leaves != null)
                    {
                        try
                        {
                            this.m_method.Leaves.Changed -= new Brimerel.MethodEditor.Link.Toolbox.SignallingListEventHandler<Brimerel.MethodEditor.Link.INode>(this.MethodLeaves_ContentChanged);
                        }
                        catch
                        {
                        }
                    }
                }

                this.m_toolbox = value;
                
                if (this.m_toolbox != null)
                {
                    // Subscribing to Leaves.Changed catches tunefile leaves being added or
                    // removed, while ContentChanged also refreshes MSX settings.
                    this.m_method = this.Toolbox.GetMethod();
                    if (this.m_method != null)
                    {
                        this.m_method.Leaves.Changed += new Brimerel.MethodEditor.Link.Toolbox.SignallingListEventHandler<Brimerel.MethodEditor.Link.INode>(this.MethodLeaves_ContentChanged);
                        ((Brimerel.MethodEditor.Link.INode)this.m_method).ContentChanged += new EventHandler(this.Method_ContentChanged);
                    }

                    // Only runs with a toolbox; with a null value the old set has already been
                    // unlinked and emptied above, so nothing stays watched.
                    this.RebuildExperimentSet();
                }

                // Runs even with a null toolbox so the tunefile subscription and APCI/APPI flags
                // follow the current method state.
                this.TunefileStructureMayHaveChanged();
            }
        }

        public Brimerel.Prometheus.Data.InstrumentProperties InstrumentProperties => this.m_properties;

        /// <summary>
        /// Derives the APCI and APPI flags from the first switch only, the base tunefile. Both
        /// flags reset to false when there is no switch or no readable file data. Any exception
        /// during reading leaves them false. The toolbox, if set, is told to refresh only when a
        /// flag actually flipped.
        /// </summary>
        private void Tunefiles_ContentChanged()
        {
            bool apci = false;
            bool appi = false;
            try
            {
                if (this.m_tunefiles != null && this.m_tunefiles.Switches.Count > 0)
                {
                    Brimerel.Prometheus.Data.ITuneDataInformation data = this.m_tunefiles.Switches[0].Reference as Brimerel.Prometheus.Data.ITuneDataInformation;
                    if (data == null)
                    {
                        data = new Brimerel.Prometheus.Data.TuneFileData(this.m_tunefiles.Switches[0].Reference == null ? null : this.m_tunefiles.Switches[0].Reference.Filename);
                    }
                    // Flags are read only when the presence mask includes a file; otherwise both
                    // stay false, the same as when no switch exists.
                    if ((data.Present & Prometheus.TuneDataPresence.File) != 0)
                    {
                        appi = data.Appi;
                        apci = data.Apci;
                    }
                }
            }
            catch
            {
            }

            // Toolbox.SelectionUpdated(true) runs only on an actual change, so repeated content
            // events with the same base tunefile cause no refresh.
            if (apci != this.m_apci || appi != this.m_appi)
            {
                this.m_appi = appi;
                this.m_apci = apci;
                if (this.Toolbox != null)
                {
                    this.Toolbox.SelectionUpdated(true);
                }
            }
        }

        /// <summary>
        /// Returns copies of the feature sets as they were last read by SetFeatureLoadSets; order
        /// follows HashSet enumeration.
        /// </summary>
        public void GetLicenseInformation(out string[] requiredLicenses, out string[] errorCausingLicenses)
        {
            requiredLicenses = this.RequiredFeaturesOnLoad.ToArray();
            errorCausingLicenses = this.ErrorCausingFeaturesOnLoad.ToArray();
        }

        protected HashSet<string> RequiredFeaturesOnLoad { get; private set; }

        protected HashSet<string> ErrorCausingFeaturesOnLoad { get; private set; }

        /// <summary>
        /// Replaces both feature sets from the comma-separated "RequiredLicenses" and
        /// "ErrorCausingLicenses" values. Example: "A, B ,,C" becomes {A, B, C}, empty entries
        /// dropped and names trimmed. A missing value is read as "" and leaves the set empty.
        /// </summary>
        protected void SetFeatureLoadSets(Link.Toolbox.Serialization.ISerializationDictionary values)
        {
            this.RequiredFeaturesOnLoad.Clear();
            this.ErrorCausingFeaturesOnLoad.Clear();

            Link.Toolbox.Serialization.ISerializationAttributes at;
            string l = values.OptRetrieveString("RequiredLicenses", out at) ?? "";
            // Splitting "" gives one empty entry, which the IsNullOrEmpty filter removes, so an
            // absent value yields no features.
            this.RequiredFeaturesOnLoad.UnionWith(from n in l.Split(',') select n.Trim() into n where !string.IsNullOrEmpty(n) select n);

            l = values.OptRetrieveString("ErrorCausingLicenses", out at) ?? "";
            this.ErrorCausingFeaturesOnLoad.UnionWith(from n in l.Split(',') select n.Trim() into n where !string.IsNullOrEmpty(n) select n);
        }

        /// <summary>
        /// Adds one error entry per required feature the instrument lacks and per error-causing
        /// feature it has; CheckLicenses makes the same two checks but throws instead of adding
        /// entries.
        /// </summary>
        protected void ApplyFeatureErrorConditions(IList<Link.Data.Cfr21Entry> items)
        {
            MethodValidationInstrumentProperties p = new MethodValidationInstrumentProperties(this);

            foreach (string s in this.RequiredFeaturesOnLoad)
            {
                if (!p.IsValid(s))
                {
                    items.Add(new Cfr21Entry(Link.Data.Cfr21Entry.Type.Error, "Missing software feature or hardware capability: " + s, "Method Setup"));
                }
            }
            foreach (string s in this.ErrorCausingFeaturesOnLoad)
            {
                if (p.IsValid(s))
                {
                    items.Add(new Cfr21Entry(Link.Data.Cfr21Entry.Type.Error, "Method invalid with present software feature or enabled hardware capability: " + s, "Method Setup"));
                }
            }
        }

        /// <summary>
        /// Walks the action tree depth first through Children and, for compound masters,
        /// CompoundChildren, letting each PrometheusAction add its own requirements to the two
        /// sets; duplicates merge because the sets are hash sets.
        /// </summary>
        protected void FindFeatures(IAction action, HashSet<string> requiredFeatures, HashSet<string> errorCausingFeatures)
        {
            if (action == null)
            {
                return;
            }

            PrometheusAction pa = action as PrometheusAction;
            ICompoundMaster cm = action as ICompoundMaster;
            if (pa != null)
            {
                pa.CollectedFeatureRequirements(requiredFeatures, errorCausingFeatures);
            }

            foreach (IAction x in action.Children)
            {
                this.FindFeatures(x, requiredFeatures, errorCausingFeatures);
            }

            if (cm != null)
            {
                foreach (IAction x in cm.CompoundChildren)
                {
                    this.FindFeatures(x, requiredFeatures, errorCausingFeatures);
                }
            }
        }

        /// <summary>
        /// Virtual so a derived instrument can add features from parts of the method outside this
        /// walk; the default walks from the method root.
        /// </summary>
        protected virtual void FindMethodFeatures(Link.IMethod method, HashSet<string> requiredFeatures, HashSet<string> errorCausingFeatures)
        {
            this.FindFeatures(method, requiredFeatures, errorCausingFeatures);
        }

        /// <summary>
        /// Collects features from the current method and stores them under the same keys
        /// SetFeatureLoadSets reads. It dereferences Toolbox.SerializeToolbox, so it needs a
        /// toolbox to be set.
        /// </summary>
        protected void GetFeatureLoadSets(List<Link.Toolbox.Serialization.ISerializationObject> list)
        {
            HashSet<string> requiredFeatures = new HashSet<string>();
            HashSet<string> errorCausingFeatures = new HashSet<string>();
            this.FindMethodFeatures(this.m_method, requiredFeatures, errorCausingFeatures);

            // Joining with ", " matches SetFeatureLoadSets, which splits on commas and trims, so a
            // saved set reads back as the same set; the order of names is not fixed.
            string rf = string.Join(", ", requiredFeatures.ToArray());
            string ef = string.Join(", ", errorCausingFeatures.ToArray());
            list.Add(this.Toolbox.SerializeToolbox.Encapsulate("RequiredLicenses", rf));
            list.Add(this.Toolbox.SerializeToolbox.Encapsulate("ErrorCausingLicenses", ef));
        }

        private void Tunefiles_ContentChanged(object sender, EventArgs e)
        {
            this.Tunefiles_ContentChanged();
        }

        /// <summary>
        /// Finds the method's timed-switch tunefile leaf and moves the ContentChanged subscription
        /// to it when it differs from the current one. A disposed leaf counts as none, and after
        /// disposal the lookup is skipped, so the result is always none.
        /// </summary>
        private void TunefileStructureMayHaveChanged()
        {
            Brimerel.MethodEditor.Link.ITimedSwitchTunefiles tunefiles = null;
            if (this.m_disposed == 0)
            {
                tunefiles = NodeTools.FindLeaf<Link.ITimedSwitchTunefiles>(this.m_method);
                if (tunefiles != null && tunefiles.Disposed)
                {
                    tunefiles = null;
                }
            }

            // Same reference means the subscription is already right and the flags were computed
            // for it, so nothing is recomputed.
            if (object.ReferenceEquals(this.m_tunefiles, tunefiles))
            {
                return;
            }

            if (this.m_tunefiles != null)
            {
                ((Brimerel.MethodEditor.Link.INode)this.m_tunefiles).ContentChanged -= new EventHandler(this.Tunefiles_ContentChanged);
            }

            this.m_tunefiles = tunefiles;

            if (this.m_tunefiles != null)
            {
                ((Brimerel.MethodEditor.Link.INode)this.m_tunefiles).ContentChanged += new EventHandler(this.Tunefiles_ContentChanged);
            }

            // Recomputes APCI/APPI immediately so the flags match the new leaf, or reset to false
            // when there is none.
            this.Tunefiles_ContentChanged();
        }

        /// <summary>
        /// Detaches the experiment handlers TraverseNode attached and then empties the set.
        /// Failures on a single node are swallowed so the remaining nodes are still detached.
        /// </summary>
        private void UnlinkNodes(
            HashSet<Brimerel.MethodEditor.Link.IAction> nodes)
        {
            foreach (Brimerel.MethodEditor.Link.IAction node in nodes)
            {
                try
                {
                    if (node is PrometheusAction)
                    {
                        ((Link.INode)node).ContentChanged -= new EventHandler(this.Experiment_ContentChanged);
                    }

                    if (node.Children != null)
                    {
                        node.Children.Changed -= new Link.Toolbox.SignallingListEventHandler<Link.IAction>(this.Experiment_StructureChanged);
                    }

                    Brimerel.MethodEditor.Link.ICompoundMaster cm = node as Brimerel.MethodEditor.Link.ICompoundMaster;
                    if (cm != null && cm.CompoundChildren != null)
                    {
                        cm.CompoundChildren.Changed -= new Link.Toolbox.SignallingListEventHandler<Link.IAction>(this.Experiment_StructureChanged);
                    }
                }
                catch
                {
                }
            }
            nodes.Clear();
        }

        /// <summary>
        /// Any content change in a watched PrometheusAction may alter MSX count or isolation
        /// settings, so only those maxima are recomputed.
        /// </summary>
        private void Experiment_ContentChanged(object sender, EventArgs e)
        {
            this.MsxSettingsMayHaveChanged();
        }

        /// <summary>
        /// A child list changed, so the watched set itself must be rebuilt, which also recomputes
        /// the maxima.
        /// </summary>
        private void Experiment_StructureChanged(object sender, ISignallingListEventArgs<Brimerel.MethodEditor.Link.IAction> e)
        {
            this.RebuildExperimentSet();
        }

        /// <summary>
        /// Visits children and compound children before the node itself. A node found in oldSet is
        /// already subscribed and is only moved to newSet; any other node gets its handlers
        /// attached. On return oldSet holds just the nodes no longer in the tree.
        /// </summary>
        private void TraverseNode(Link.IAction action, HashSet<Brimerel.MethodEditor.Link.IAction> oldSet, HashSet<Brimerel.MethodEditor.Link.IAction> newSet)
        {
            if (action == null)
            {
                return;
            }

            foreach (IAction x in action.Children)
            {
                this.TraverseNode(x, oldSet, newSet);
            }

            Brimerel.MethodEditor.Link.ICompoundMaster cm = action as Brimerel.MethodEditor.Link.ICompoundMaster;
            if (cm != null)
            {
                foreach (IAction x in cm.CompoundChildren)
                {
                    this.TraverseNode(x, oldSet, newSet);
                }
            }

            if (action != null)
            {
                // Remove succeeding proves the node's handlers are already attached, so attaching
                // again is skipped and each handler stays attached once.
                if (oldSet.Remove(action))
                {
                    newSet.Add(action);
                }
                else
                {
                    // ContentChanged is watched only on PrometheusAction nodes, the only ones
                    // MsxSettingsMayHaveChanged reads, while child lists are watched on every node
                    // so structure changes anywhere trigger a rebuild.
                    if (action is PrometheusAction)
                    {
                        ((Link.INode)action).ContentChanged += new EventHandler(this.Experiment_ContentChanged);
                    }
                    action.Children.Changed += new Link.Toolbox.SignallingListEventHandler<Link.IAction>(this.Experiment_StructureChanged);
                    if (cm != null)
                    {
                        cm.CompoundChildren.Changed += new Link.Toolbox.SignallingListEventHandler<Link.IAction>(this.Experiment_StructureChanged);
                    }
                    newSet.Add(action);
                }
            }
        }

        /// <summary>
        /// Diffs the current experiment tree against the watched set: TraverseNode moves kept nodes
        /// over and subscribes new ones, then UnlinkNodes detaches whatever is left in the old set.
        /// A missing or disposed method, or one with no segment, leaves the new set empty.
        /// </summary>
        private void RebuildExperimentSet()
        {
            HashSet<IAction> newSet = new HashSet<IAction>();

            if (this.m_method != null && !this.m_method.Disposed)
            {
                // Only the first segment under the method is walked.
                Link.ISegment segment = NodeTools.FindChild<Link.ISegment>(this.m_method);
                if (segment != null)
                {
                    this.TraverseNode(segment, this.m_currentExperimentNodes, newSet);
                }
            }

            // At this point the old set holds only nodes that vanished from the tree, so only they
            // lose their handlers.
            this.UnlinkNodes(this.m_currentExperimentNodes);
            this.m_currentExperimentNodes = newSet;

            this.MsxSettingsMayHaveChanged();
        }

        /// <summary>
        /// Takes the minimum MsxCount over watched PrometheusActions that mark MsxCount relevant.
        /// Among those, actions that also mark IsolationRange relevant and whose range has Start
        /// greater than End contribute End, and the largest End is kept. Example: counts 3 and 5
        /// give 3; Ends 2 and 4 give 4.
        /// </summary>
        private void MsxSettingsMayHaveChanged()
        {
            int? msxCountMaximum = null;
            decimal? isolationWindowMaximum = null;

            foreach (IAction node in this.m_currentExperimentNodes)
            {
                PrometheusAction pa = node as PrometheusAction;
                if (pa != null && (pa.Relevant & PrometheusElements.MsxCount) != 0)
                {
                    if (msxCountMaximum.HasValue)
                    {
                        msxCountMaximum = Math.Min(msxCountMaximum.Value, pa.MsxCount);
                    }
                    else
                    {
                        msxCountMaximum = pa.MsxCount;
                    }
                    // This check sits inside the MsxCount branch, so an action without a relevant
                    // MsxCount never contributes an isolation window.
                    if ((pa.Relevant & PrometheusElements.IsolationRange) != 0 && pa.IsolationRange.Start > pa.IsolationRange.End)
                    {
                        if (isolationWindowMaximum.HasValue)
                        {
                            isolationWindowMaximum = Math.Max(isolationWindowMaximum.Value, pa.IsolationRange.End);
                        }
                        else
                        {
                            isolationWindowMaximum = pa.IsolationRange.End;
                        }
                    }
                }
            }

            // Nullable Equals treats null-to-null as equal and null-to-value as a change, so
            // events fire when a maximum appears, disappears or changes value.
            bool msxFireMsxChange = !this.m_currentMsxCountMaximum.Equals(msxCountMaximum);
            this.m_currentMsxCountMaximum = msxCountMaximum;
            bool msxFireIsolationWindow = !this.m_currentIsolationWindowMaximum.Equals(isolationWindowMaximum);
            this.m_currentIsolationWindowMaximum = isolationWindowMaximum;

            // Both fields are stored before either event fires, so handlers already see the new
            // values through the getters.
            if (msxFireMsxChange)
            {
                this.FireMsxGroupElementMaximumChanged();
            }
            if (msxFireIsolationWindow)
            {
                this.FireIsolationWindowChanged();
            }
        }

        /// <summary>
        /// Content changes on the method can swap the tunefile leaf and alter experiment settings,
        /// so both are refreshed.
        /// </summary>
        private void Method_ContentChanged(object sender, EventArgs e)
        {
            this.TunefileStructureMayHaveChanged();
            this.MsxSettingsMayHaveChanged();
        }

        private void MethodLeaves_ContentChanged(object sender, Link.Toolbox.ISignallingListEventArgs<Link.INode> e)
        {
            this.TunefileStructureMayHaveChanged();
        }

        /// <summary>
        /// Forwards to GlobalSettings, so it works only while that object exists, i.e. before
        /// Dispose.
        /// </summary>
        public UserRole UserRole
        {
            get
            {
                return this.GlobalSettings.UserRole;
            }
            set
            {
                this.GlobalSettings.UserRole = value;
            }
        }

        /// <summary>
        /// Maps the two supported roles to their serialized names; any other role value throws
        /// instead of writing something unreadable.
        /// </summary>
        protected string GetUserRole(UserRole role)
        {
            switch (role)
            {
                default:
                    throw new SerializationException("Serializer is not smart enough.");
                case UserRole.Standard:
                    return SerializationUserRoleStandard;
                case UserRole.Advanced:
                    return SerializationUserRoleAdvanced;
            }
        }

        /// <summary>
        /// Returns 10 to the power of minus fractionDigits, e.g. 1 gives 0.1 and 0 gives 1; a zero
        /// or negative count gives 1. The division is exact in decimal for the small counts used
        /// here.
        /// </summary>
        protected decimal FractionToEpsilon(int fractionDigits)
        {
            decimal epsilon = decimal.One;
            for (int i = 0; i < fractionDigits; ++i)
            {
                epsilon = epsilon / 10;
            }

            return epsilon;
        }

        public bool HasAppi => this.m_appi;

        public bool HasApci => this.m_apci;

        /// <summary>
        /// Each Has... license flag is false while SelectableLicenses is null and otherwise only
        /// checks for the key, ignoring the stored description.
        /// </summary>
        public bool HasIncreasedResolution => 
            this.SelectableLicenses != null && this.SelectableLicenses.Keys.Contains("IncreasedResolution");

        public bool HasEnhancedResolution =>
            this.SelectableLicenses != null && this.SelectableLicenses.Keys.Contains("EnhancedResolution");

        public bool HasProteinMode =>
            this.SelectableLicenses != null && this.SelectableLicenses.Keys.Contains("ProteinMode");

        public bool HasVariableDia =>
            this.SelectableLicenses != null && this.SelectableLicenses.Keys.Contains("vDia");

        public bool HasHighMassRange =>
            this.SelectableLicenses != null && this.SelectableLicenses.Keys.Contains("HighMassRange");

        public bool HasLabileCompounds =>
            this.SelectableLicenses != null && this.SelectableLicenses.Keys.Contains("LabileCompounds");

        public bool HasExtraUserParameters =>
            this.SelectableLicenses != null && this.SelectableLicenses.Keys.Contains("ExtraUserParameters");

        /// <summary>
        /// Throws one SerializationException listing every missing required feature and every
        /// present error-causing feature, separated by CRLF. When a toolbox exists but reports no
        /// UI, the check is skipped; with no toolbox at all it runs.
        /// </summary>
        protected void CheckLicenses()
        {
            if (this.Toolbox != null && !this.Toolbox.UiAvailable)
            {
                return;
            }

            string msg = "";
            MethodValidationInstrumentProperties p = new MethodValidationInstrumentProperties(this);

            foreach (string s in this.RequiredFeaturesOnLoad)
            {
                if (!p.IsValid(s))
                {
                    if (!string.IsNullOrEmpty(msg))
                    {
                        msg += "\r\n";
                    }
                    msg += "Missing software feature or hardware capability: " + s;
                }
            }
            foreach (string s in this.ErrorCausingFeaturesOnLoad)
            {
                if (p.IsValid(s))
                {
                    if (!string.IsNullOrEmpty(msg))
                    {
                        msg += "\r\n";
                    }
                    msg += "Method invalid with present software feature or enabled hardware capability: " + s;
                }
            }

            // An empty message means no conflict, so loading continues.
            if (!string.IsNullOrEmpty(msg))
            {
                throw new SerializationException(msg);
            }
        }

        /// <summary>
        /// Extracts the numeric values and sorts them ascending; the cast to int drops any
        /// fraction, and an attribute without a value throws when its Value is read.
        /// </summary>
        protected int[] ValuesFrom(Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute[] attribs)
        {
            return
                (from n in
                    (from n in attribs select (int)n.Value.Value)
                         orderby n
                         select n).ToArray();
        }

        /// <summary>
        /// Same as ValuesFrom but keeps decimal values, so fractions survive.
        /// </summary>
        protected decimal[] DecimalValuesFrom(Brimerel.MethodEditor.Link.PropertyGrids.NumericSelectionAttribute[] attribs)
        {
            return
                (from n in
                     (from n in attribs select n.Value.Value)
                 orderby n
                 select n).ToArray();
        }

        /// <summary>
        /// Returns the index of the entry closest to lookup on a logarithmic scale in an ascending
        /// array. Example with AGC targets 20000, 50000, ...: the split point between them is
        /// sqrt(20000*50000), about 31623, so 30000 maps to index 0 and 40000 to index 1.
        /// </summary>
        protected int FindIndexGeometric(int[] array, decimal lookup)
        {
            // idx is the first entry not below lookup; -1 means lookup exceeds every entry.
            int idx = Array.FindIndex(array, n => n >= lookup);
            if (idx == -1)
            {
                // Values above the last entry clamp to it; an empty array makes this -1.
                return array.Length - 1;
            }
            // Values at or below the first entry map to it.
            if (idx == 0)
            {
                return 0;
            }

            if (lookup == array[idx])
            {
                return idx;
            }

            // Multiplying square roots rather than taking sqrt of the product avoids int overflow
            // for values up to 5000000, and the result is the geometric midpoint of the two
            // neighbours.
            double log = Math.Sqrt(array[idx - 1]) * Math.Sqrt(array[idx]);
            if ((double)lookup < log)
            {
                return idx - 1;
            }
            else
            {
                return idx;
            }
        }

        /// <summary>
        /// Replacing the settings disposes the previous instance unless the same object is assigned
        /// again.
        /// </summary>
        public Brimerel.MethodEditor.Generic.GlobalSettings GlobalSettings
        {
            get
            {
                return this.m_globalSettings;
            }
            protected set
            {
                if (this.m_globalSettings != null && (object)this.m_globalSettings != (object)value)
                {
                    this.m_globalSettings.Dispose();
                }

                this.m_globalSettings = value;
            }
        }

        /// <summary>
        /// Returns 50 through MaxItValue1; the isolation and dd-first-mass minimums default to this
        /// value.
        /// </summary>
        public virtual decimal MassRangeMinimum => MaxItValue1;

        public decimal MassRangeHmrMinimum => MassRangeHmrMinimumConst;

        public virtual decimal MassRangeMaximum => 6000;

        public decimal MassRangeHmrMaximum => MassRangeHmrMaximumConst;

        /// <summary>
        /// Defaults to MassRangeMinimum; IsolationRangeMinimumTune follows it.
        /// </summary>
        public virtual decimal MassRangeMinimumTune
        {
            get
            {
                return this.MassRangeMinimum;
            }
        }

        public virtual decimal MassRangeMinimumCutOff
        {
            get
            {
                return 2500m;
            }
        }

        public virtual decimal MassRangeMinimumSpan
        {
            get
            {
                // The decimal constructor takes the low, middle and high words, sign and scale, so
                // this is 4 with one decimal place, 0.4.
                return new decimal(4, 0, 0, false, 1);
            }
        }

        public decimal MassRangeHmrMinimumSpan => MassRangeHmrMinimumSpanConst;

        public virtual decimal MassRangeLowerStitchedScanMaximum
        {
            get
            {
                return this.MassRangeMinimum;
            }
        }

        public virtual int MassRangeRatioMaximum
        {
            get
            {
                return 15;
            }
        }

        public virtual decimal MassRangeMinimumAccompaniedByMassCalculator
        {
            get
            {
                // With ChargeStateMaximum at 100, Max picks 100, giving 1/100 = 0.01; a larger
                // charge limit would shrink this value.
                return 1m / Math.Max(MaxItValue2, this.ChargeStateMaximum);
            }
        }

        public virtual decimal MassRangeMaximumAccompaniedByMassCalculator
        {
            get
            {
                return 1e9m;
            }
        }

        public int MassRangeFractionsValue => 5;

        public int MassRangeFractionsRange => 1;

        /// <summary>
        /// With MassRangeFractionsRange at 1 this computes 0.1 once and caches it.
        /// </summary>
        public decimal MassRangeEpsilonRange
        {
            get
            {
                if (this.m_massRangeEpsilonRange == decimal.Zero)
                {
                    this.m_massRangeEpsilonRange = this.FractionToEpsilon(this.MassRangeFractionsRange);
                }
                return this.m_massRangeEpsilonRange;
            }
        }

        public decimal MassRangeIncrement => 1;

        public virtual decimal MassRangeDefaultMinimum => 150;

        public virtual decimal MassRangeDefaultMaximum => 2000;

        public decimal MethodTimeMinimum => 0.1m;

        public decimal MethodTimeMaximum => 10000;

        public virtual decimal MethodTimeDefault => 10;

        public bool PolarityDefaultIsPositive => true;

        /// <summary>
        /// The isolation range limits delegate to the mass range ones, so a derived override of a
        /// mass range limit moves the isolation limit too unless it overrides both.
        /// </summary>
        public virtual decimal IsolationRangeMinimum
        {
            get
            {
                return this.MassRangeMinimum;
            }
        }

        public virtual decimal IsolationRangeMinimumTune
        {
            get
            {
                return this.MassRangeMinimumTune;
            }
        }

        public virtual decimal IsolationRangeMaximum
        {
            get
            {
                return this.MassRangeMaximum;
            }
        }

        public int IsolationRangeFractionsRange => this.MassRangeFractionsRange;

        public virtual decimal IsolationRangeDefaultMinimum => this.MassRangeDefaultMinimum;

        public virtual decimal IsolationRangeDefaultMaximum => this.MassRangeDefaultMaximum;

        public virtual decimal IsolationRangeMinimumCutOff
        {
            get
            {
                return this.MassRangeMinimumCutOff;
            }
        }

        public decimal IsolationRangeMinimumSpan => this.MassRangeMinimumSpan;

        public virtual decimal IsolationRangeLowerStitchedScanMaximum
        {
            get
            {
                return this.MassRangeLowerStitchedScanMaximum;
            }
        }

        public int IsolationRangeRatioMaximum => this.MassRangeRatioMaximum;

        public virtual decimal IsolationRangeSwitchingSpan
        {
            get
            {
                return MaxItValue1;
            }
        }

        public decimal IsolationWindowExtendedMaximum => 800;

        public decimal IsolationWidthDummy => 40000;

        public virtual decimal IsolationWidthDefault => 4;

        public decimal QuantIsolationWidthDefault => 3;

        public decimal GetCollisionEnergyEpsilon(Brimerel.MethodEditor.Link.CollisionEnergyMode mode)
        {
            return this.FractionToEpsilon(this.GetCollisionEnergyFractions(mode));
        }

        /// <summary>
        /// MaxInjectTimeFractions is 0, so this caches 1.
        /// </summary>
        public decimal MaxInjectTimeEpsilon
        {
            get
            {
                if (this.m_maxInjectTimeEpsilon == decimal.Zero)
                {
                    this.m_maxInjectTimeEpsilon = this.FractionToEpsilon(this.MaxInjectTimeFractions);
                }
                return this.m_maxInjectTimeEpsilon;
            }
        }

        /// <summary>
        /// UnderfillFractions is 1, so this caches 0.1.
        /// </summary>
        public decimal UnderfillEpsilon
        {
            get
            {
                if (this.m_underfillEpsilon == decimal.Zero)
                {
                    this.m_underfillEpsilon = this.FractionToEpsilon(this.UnderfillFractions);
                }
                return this.m_underfillEpsilon;
            }
        }

        public decimal SourceCidSketchMinimum => 0m;

        public decimal SourceCidSketchMaximum => MaxItValue2;

        public decimal SourceCidSketchHmrMaximum => SourceCidSketchHmrMaximumConst;

        public decimal SourceCidSketchHmrHighFlowMaximum => SourceCidSketchHmrHighFlowMaximumConst;

        public decimal SourceCidExperimentDefault => 0m;

        public decimal ScanEventTimeMinimumDuration => 0.01m;

        /// <summary>
        /// Rebuilds the sorted array when none exists yet or when Resolutions returns a different
        /// array reference. The comparison is by reference, so the cache holds only while
        /// Resolutions keeps returning the same instance, as the static tables do.
        /// </summary>
        public int[] ResolutionValues
        {
            get
            {
                if (this.m_resolutions == null || this.m_currentResolutions != this.Resolutions)
                {
                    this.m_currentResolutions = this.Resolutions;
                    this.m_resolutions = this.ValuesFrom(this.m_currentResolutions);
                }
                return this.m_resolutions;
            }
        }

        /// <summary>
        /// Snaps a requested resolution to the nearest listed one on a log scale and returns its
        /// index, e.g. 100000 in Resolutions_D30 lies above sqrt(70000*140000), about 98995, and
        /// maps to 140000's index 3.
        /// </summary>
        public int FindResolution(int resolution)
        {
            return this.FindIndexGeometric(this.ResolutionValues, resolution);
        }

        public virtual int ResolutionDefault => ResolutionValue4_D30;

        public virtual int ResolutionD20Default => ResolutionValue5_D20; // == ResolutionMaxGc_D20

        /// <summary>
        /// Filled once from AgcTargets and never refreshed.
        /// </summary>
        public int[] AgcTargetValues
        {
            get
            {
                if (this.m_agcTargets == null)
                {
                    this.m_agcTargets = this.ValuesFrom(this.AgcTargets);
                }
                return this.m_agcTargets;
            }
        }

        /// <summary>
        /// Example: 30000 lies below the geometric midpoint of 20000 and 50000, so it maps to index
        /// 0; 9000000 clamps to the last index, 7.
        /// </summary>
        public int FindAgcTarget(int target)
        {
            return this.FindIndexGeometric(this.AgcTargetValues, target);
        }

        public int AgcTargetDefault => AgcValue6;

        /// <summary>
        /// Returns 0 for positive and 1 for negative. It accepts "0", "1", any case-insensitive
        /// prefix of "positive" or "negative", or a number equal to 0 or 1. A null input gives 0.
        /// "switching" or "2" throw FormatException.
        /// </summary>
        public int ParsePolarity(string polarity)
        {
            if (polarity == null)
            {
                return 0;
            }
            if (polarity == "0")
            {
                return 0;
            }
            if (polarity == "1")
            {
                return 1;
            }

            // Prefix matching means the empty string, which every string starts with, is read as
            // positive, and "p" or "POS" are too.
            if (PolarityPositive.StartsWith(polarity, StringComparison.InvariantCultureIgnoreCase))
            {
                return 0;
            }
            // Reached only when the input is not a prefix of "positive", so "n" or "Neg" give 1.
            if (PolarityNegative.StartsWith(polarity, StringComparison.InvariantCultureIgnoreCase))
            {
                return 1;
            }

            decimal o;
            // Parses with invariant culture and tolerant styles, so " 1.0 " and "1e0" are accepted
            // and give 1.
            if (!decimal.TryParse(polarity, NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign |
                                            NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands |
                                            NumberStyles.AllowExponent | NumberStyles.AllowLeadingWhite |
                                            NumberStyles.AllowTrailingWhite, NumberFormatInfo.InvariantInfo, out o) ||
                (o != 1m && o != 0m))
            {
                throw new FormatException("XML content for \"Polarity\" not evaluable");
            }
            else
            {
                return o != 0m ? 1 : 0;
            }
        }

        /// <summary>
        /// Sorted decimals from MaximumInjectTimes, computed once: 50, 100, 200.
        /// </summary>
        public decimal[] MaxInjectTimes
        {
            get
            {
                if (this.m_maxInjectTimes == null)
                {
                    this.m_maxInjectTimes = this.DecimalValuesFrom(this.MaximumInjectTimes);
                }
                return this.m_maxInjectTimes;
            }
        }

        public decimal MaxInjectTimeMinimum => 1;

        public virtual decimal MaxInjectTimeMaximum => 3000;

        public decimal MaxInjectTimeDefault => MaxItValue3;

        public int MaxInjectTimeFractions => 0;

        public int MicroscansMaximum => 10;

        public int MicroscansDefault => 1;

        public decimal? SteppedCollisionEnergyDefault => null;

        public int Loop_CountMaximum => 100;

        public int Loop_CountDefault => 1;

        public int MsxCountMaximum => 10;

        public int MsxCountDefault => 1;

        public decimal UnderfillMaximum => 100;

        public decimal UnderfillMinimum => 0m;

        public int UnderfillFractions => 1;

        public decimal UnderfillDefault => 1m;

        public virtual int MinimumAgcTargetMinimum => 0;

        public int MinimumAgcTargetFractions => 2;

        public virtual int MinimumAgcTargetDefault => 8000;

        public virtual int DefaultChargeStateMaximum => 100;

        public virtual int DefaultChargeStateDefault => 2;

        public decimal IntensityThresholdUpperMaximum => 1e15m;

        public decimal IntensityThresholdMinimumDefault => 0m;

        public decimal IntensityThresholdMaximumDefault => 0m;

        public int ExcludeIsotopesDefault => 1;

        public decimal DynamicExclusionMaximum => 50000;

        public decimal DynamicExclusionMinimum => 0m;

        public decimal DynamicExclusionDefault => 10;

        public int DynamicExclusionFractions => 1;

        /// <summary>
        /// DynamicExclusionFractions is 1, so this caches 0.1.
        /// </summary>
        public decimal DynamicExclusionEpsilon
        {
            get
            {
                if (this.m_dynamicExclusionEpsilon == decimal.Zero)
                {
                    this.m_dynamicExclusionEpsilon = this.FractionToEpsilon(this.DynamicExclusionFractions);
                }
                return this.m_dynamicExclusionEpsilon;
            }
        }

        public int ChargeSetBitLastVisible => 8;

        public int ChargeSetBitMaximum => 25;

        public int ChargeExclusionMaskMaximum => 67108863;

        public int ChargeExclusionMaskDefault => 0;

        public decimal LcHoldoffRangeMinimum => 0m;

        public decimal LcHoldoffRangeMaximum => 360;

        public int LcHoldoffRangeFractionsRange => 1;

        /// <summary>
        /// LcHoldoffRangeFractionsRange is 1, so this caches 0.1.
        /// </summary>
        public decimal LcHoldoffRangeEpsilon
        {
            get
            {
                if (this.m_lcHoldoffRangeEpsilon == decimal.Zero)
                {
                    this.m_lcHoldoffRangeEpsilon = this.FractionToEpsilon(this.LcHoldoffRangeFractionsRange);
                }
                return this.m_lcHoldoffRangeEpsilon;
            }
        }

        public decimal LcHoldoffRangeIncrement => 1;

        public decimal LcHoldoffRangeDefaultMinimum => 0m;

        public decimal LcHoldoffRangeDefaultMaximum => 0m;

        /// <summary>
        /// One step below the isolation cut-off so the value stays strictly under it: 2500 - 0.1 =
        /// 2499.9 with the defaults.
        /// </summary>
        public decimal DdFirstMassMaximum
        {
            get
            {
                return this.IsolationRangeMinimumCutOff - this.DdFirstMassEpsilonRange;
            }
        }

        public decimal QuantDdFirstMassMaximum => 2000;

        public decimal CeresDdFirstMassMaximum => MaxItValue3;

        public decimal DdFirstMassOff => 0m;

        public decimal DdFirstMassMinimum
        {
            get
            {
                return this.MassRangeMinimum;
            }
        }

        public int DdFirstMassFractions => 1;

        /// <summary>
        /// DdFirstMassFractions is 1, so this caches 0.1.
        /// </summary>
        public decimal DdFirstMassEpsilonRange
        {
            get
            {
                if (this.m_ddFirstMassEpsilonRange == decimal.Zero)
                {
                    this.m_ddFirstMassEpsilonRange = this.FractionToEpsilon(this.DdFirstMassFractions);
                }
                return this.m_ddFirstMassEpsilonRange;
            }
        }

        public decimal DdFirstMassDefault => this.DdFirstMassOff;

        public int PickOtherIfIdleDefault => 0;

        public int RequirePeptideIsodistanceDefault => 2;

        /// <summary>
        /// Accepts only the exact, case-sensitive strings "MW" (true) and "mz" (false); anything
        /// else, including null, throws FormatException.
        /// </summary>
        public bool ParseMwInsteadOfMz(string toggle)
        {
            if (toggle == "MW")
            {
                return true;
            }
            if (toggle == "mz")
            {
                return false;
            }
            throw new FormatException("XML content for \"DD_uses_MW_not_mz\" not evaluable");
        }

        public int MwInsteadOfMzDefault => 0;

        public SpectrumDataType SpectrumDataTypeDefault => SpectrumDataType.Profile;

        string Brimerel.Prometheus.Data.IPrometheusInstrumentValues.Dash => Brimerel.MethodEditor.Generic.InstrumentValues.Dash;

        string Link.Data.ICombinedInstrumentValues.Dash => Brimerel.MethodEditor.Generic.InstrumentValues.Dash;

        public virtual decimal IsolationOffsetMaximum => MaxItValue1;

        public Brimerel.Prometheus.Data.Experiment.Selection? ExperimentSelection { get; set; }

        public virtual bool SetIsolationToScanRangeIfNotFragmenting => true;

        public virtual bool CanTurnOffIsolation => false;

        /// <summary>
        /// "Runtime" is the only global value known here; each Get/Set/Help method matches it
        /// case-insensitively and throws ArgumentException for any other name.
        /// </summary>
        public virtual string[] GetGlobalValueNames()
        {
            return new[] { RuntimePropertyName };
        }

        /// <summary>
        /// Returns the canonical casing, so "RUNTIME" maps to "Runtime".
        /// </summary>
        public virtual string GetGlobalValueName(string name, CultureInfo culture)
        {
            if (name.Equals(RuntimePropertyName, StringComparison.InvariantCultureIgnoreCase))
            {
                return RuntimePropertyName;
            }
            throw new ArgumentException("The global value \"" + name + "\" is unknown.", "name");
        }

        /// <summary>
        /// Reads the duration of the method's first segment and supplies a DecimalConverter; throws
        /// InvalidOperationException when the method has no segment.
        /// </summary>
        public virtual object GetGlobalValue(string name, out TypeConverter converter)
        {
            if (name.Equals(RuntimePropertyName, StringComparison.InvariantCultureIgnoreCase))
            {
                Link.ISegment template = NodeTools.FindChild<Link.ISegment>(this.m_method);
                if (template == null)
                {
                    throw new InvalidOperationException("Cannot find runtime information block.");
                }

                converter = new DecimalConverter();
                return template.Duration;
            }
            throw new ArgumentException("The global value \"" + name + "\" is unknown.", "name");
        }

        /// <summary>
        /// Requires a boxed decimal, so an int such as 5 is rejected. It clamps the value into the
        /// method time range before writing it to the first segment.
        /// </summary>
        public virtual void SetGlobalValue(string name, object value)
        {
            if (name.Equals(RuntimePropertyName, StringComparison.InvariantCultureIgnoreCase))
            {
                if (!(value is decimal))
                {
                    throw new InvalidDataException("\"" + RuntimePropertyName + "\" expects a decimal value.");
                }

                decimal t = (decimal) value;
                // Clamping happens before the segment lookup, e.g. 0.05 becomes 0.1 and 20000
                // becomes 10000.
                t = Math.Min(Math.Max(t, this.MethodTimeMinimum), this.MethodTimeMaximum);
                Link.ISegment template = NodeTools.FindChild<Link.ISegment>(this.m_method);
                if (template == null)
                {
                    throw new InvalidOperationException("Cannot find runtime information block.");
                }

                template.Duration = t;
            }
            else
            {
                throw new ArgumentException("The global value \"" + name + "\" is unknown.", "name");
            }
        }

        public virtual string GetGlobalValueHelp(string name, CultureInfo culture)
        {
            if (name.Equals(RuntimePropertyName, StringComparison.InvariantCultureIgnoreCase))
            {
                return "";
            }

            throw new ArgumentException("The global value \"" + name + "\" is unknown.", "name");
        }

        public virtual decimal DefaultMassTolerancePpm => 10;

        /// <summary>
        /// Maps the editor element to a help anchor and shows it for the control behind the handle.
        /// Unlisted elements use the general setup anchor, several elements share anchors, and the
        /// method reports true in every case.
        /// </summary>
        public bool RequestHelp(IntPtr controlHandle, Link.EditorElements element, Link.INode hoveredElement)
        {
            string anchor = "MeInstrumentSetupWindow";
            switch (element)
            {
                case Link.EditorElements.Chromatogram:
                    anchor = "MeChromatogram";
                    break;
                case Link.EditorElements.ExternalDiagramDetector:
                    anchor = "MeExternalHardware";
                    break;
                case Link.EditorElements.ExclusionList:
                    anchor = "MeExclusionList";
                    break;
                case Link.EditorElements.ExternalDiagram:
                    anchor = "MeExternalHardware";
                    break;
                case Link.EditorElements.PrecursorMasses:
                    anchor = "MeInclusionList";
                    break;
                case Link.EditorElements.GlobalLists:
                    anchor = "MeGlobalLists";
                    break;
                case Link.EditorElements.LockMasses:
                    anchor = "MeLockMasses";
                    break;
                case Link.EditorElements.NeutralLosses:
                    anchor = "MeNeutralLosses";
                    break;
                case Link.EditorElements.RunTime:
                    anchor = "MeProperties";
                    break;
                case Link.EditorElements.ExperimentDescription:
                    anchor = "MeProperties";
                    break;
                case Link.EditorElements.Revision:
                    anchor = "MeProperties";
                    break;
                case Link.EditorElements.ScanEventGroups:
                    anchor = "MeScanGroups";
                    break;
                case Link.EditorElements.ScanEvents:
                    anchor = "MeGraph";
                    break;
                case Link.EditorElements.Methodseg:
                    anchor = "MeSummaryPage";
                    break;
                case Link.EditorElements.TriggerList:
                    anchor = "MeExternalHardware";
                    break;
                case Link.EditorElements.TagMasses:
                    anchor = "MeTagMasses";
                    break;
                case Link.EditorElements.WorkflowTargetedMSMS:
                    anchor = "MeWorkflows";
                    break;
                case Link.EditorElements.WorkflowShared:
                    anchor = "MeWorkflows";
                    break;
                case Link.EditorElements.WorkflowFullMS:
                    anchor = "MeWorkflows";
                    break;
                case Link.EditorElements.WorkflowDD:
                    anchor = "MeWorkflows";
                    break;
                case Link.EditorElements.WorkflowSetups:
                    anchor = "MeWorkflows";
                    break;
                case Link.EditorElements.TuneFiles:
                    anchor = "MeTuneFiles";
                    break;
                case Link.EditorElements.ExternalDiagramA:
                    anchor = "MeExternalHardware";
                    break;
                case Link.EditorElements.ExternalDiagramPump:
                    anchor = "MeExternalHardware";
                    break;
                case Link.EditorElements.CurrentTemplate:
                    anchor = "MeChangeTemplate";
                    break;
                case Link.EditorElements.SystemTemplate:
                    anchor = "Welcome";
                    break;
                default:
                    break;
            }

            // Control.FromHandle returns null when the handle does not belong to a managed
            // control.
            Hlp.Show(Control.FromHandle(controlHandle), anchor);
            return true;
        }

        /// <summary>
        /// Checks one tunefile entry on disk or through its tune data reference. Checks run in
        /// order and the first failure wins: empty name, missing file, no file data, wrong
        /// instrument type, HMR mismatch with the first experiment, APPI/APCI mismatch with the
        /// base entry, then illegal name characters. Any exception becomes an Error carrying its
        /// message.
        /// </summary>
        private string ValidateFileBased(List<Link.Data.ITunefileData> tunefiles, int index, out Link.Data.Cfr21Entry.Type type)
        {
            string path = "";
            if (tunefiles[index] != null && tunefiles[index].Reference != null)
            {
                path = (tunefiles[index].Reference.Filename ?? "").Trim();
            }

            // A name not yet set or a missing file is only Information, not Error, so it does not
            // block the method by itself.
            if (path == "")
            {
                type = Link.Data.Cfr21Entry.Type.Information;
                return "Filename not set";
            }

            try
            {
                // A reference that already carries tune data is used directly; the file system is
                // touched only when it does not.
                Brimerel.Prometheus.Data.ITuneDataInformation d = tunefiles[index].Reference as Brimerel.Prometheus.Data.ITuneDataInformation;
                if (d == null)
                {
                    if (!File.Exists(path))
                    {
                        type = Link.Data.Cfr21Entry.Type.Information;
                        return "File doesn't exist";
                    }

                    d = new Brimerel.Prometheus.Data.TuneFileData(path);
                }

                if ((d.Present & Brimerel.Prometheus.TuneDataPresence.File) == Brimerel.Prometheus.TuneDataPresence.Nothing)
                {
                    type = Link.Data.Cfr21Entry.Type.Error;
                    return "File is not a valid tunefile";
                }

                if (!this.AcceptedTuneFileInstrumentTypes.Contains(d.InstrumentType))
                {
                    type = Link.Data.Cfr21Entry.Type.Error;
                    return "Tunefile doesn't belong to " + this.InstrumentNameUi;
                }

                // Compares the tunefile's BioPharma mode with whether the first experiment in the
                // first segment carries the HMR attribute; a method without such an experiment
                // skips this check.
                PrometheusAction ss = NodeTools.FindChild<PrometheusAction>(NodeTools.FindChild<Link.ISegment>(this.m_method));
                if (ss != null)
                {
                    if (d.BioPharmaMode)
                    {
                        if (!ss.HasAttribute<HmrExperimentAttribute>())
                        {
                            type = Link.Data.Cfr21Entry.Type.Error;
                            return "Tunefile does not have set HighMassRange to 'off'";
                        }
                    }
                    else
                    {
                        if (ss.HasAttribute<HmrExperimentAttribute>())
                        {
                            type = Link.Data.Cfr21Entry.Type.Error;
                            return "Tunefile does not have set HighMassRange to 'on'";
                        }
                    }
                }

                // The base entry at index 0 is never compared with itself.
                if (index != 0)
                {
                    Brimerel.Prometheus.Data.ITuneDataInformation baseData = tunefiles[0].Reference as Brimerel.Prometheus.Data.ITuneDataInformation;
                    if (baseData == null)
                    {
                        // The base tunefile's name is kept apart from path, so the illegal-character
                        // check below tests this entry's name.
                        string basePath = (tunefiles[0].Reference.Filename ?? "").Trim();
                        if (File.Exists(basePath))
                        {
                            try
                            {
                                baseData = new Brimerel.Prometheus.Data.TuneFileData(basePath);
                            }
                            catch
                            {
                            }
                        }
                    }

                    if (baseData != null)
                    {
                        // This Warning returns before the illegal-character check, so an entry
                        // with both problems reports only the warning.
                        if (baseData.Apci != d.Apci || baseData.Appi != d.Appi)
                        {
                            type = Link.Data.Cfr21Entry.Type.Warning;
                            return "This tunefile does not have the same APPI/APCI characteristic as the Base Tunefile.";
                        }
                    }
                }
                if (!ServiceCommand.IsConformableText(path))
                {
                    type = Link.Data.Cfr21Entry.Type.Error;
                    return "Name of tunefile contains illegal characters for methods.";
                }


                type = Link.Data.Cfr21Entry.Type.Valid;
                return "";
            }
            catch (Exception e)
            {
                type = Link.Data.Cfr21Entry.Type.Error;
                return e.Message;
            }
        }

        /// <summary>
        /// Same rules and order as ValidateFileBased, but looks each reference up in the selectable
        /// table by Equals instead of reading files. A reference not in the table ends as an Error.
        /// </summary>
        private string ValidateTableBased(Link.Data.ITuneInformationReference[] table, List<Link.Data.ITunefileData> tunefiles, int index, out Link.Data.Cfr21Entry.Type type)
        {
            string path = "";
            if (tunefiles[index] != null && tunefiles[index].Reference != null)
            {
                path = (tunefiles[index].Reference.Filename ?? "").Trim();
            }

            if (path == "")
            {
                type = Link.Data.Cfr21Entry.Type.Information;
                return "Filename not set";
            }

            // The match must also be a Prometheus reference; an entry of another kind counts as
            // not found.
            IPrometheusTuneInformationReference s = table.FirstOrDefault(n => n != null && n.Equals(tunefiles[index].Reference)) as IPrometheusTuneInformationReference;
            if (s != null)
            {
                if ((s.Present & Brimerel.Prometheus.TuneDataPresence.File) == Brimerel.Prometheus.TuneDataPresence.Nothing)
                {
                    type = Link.Data.Cfr21Entry.Type.Error;
                    return "File is not a valid tunefile";
                }

                if (!this.AcceptedTuneFileInstrumentTypes.Contains(s.InstrumentType))
                {
                    type = Link.Data.Cfr21Entry.Type.Error;
                    return "Tunefile doesn't belong to " + this.InstrumentNameUi;
                }

                PrometheusAction ss = NodeTools.FindChild<PrometheusAction>(NodeTools.FindChild<Link.ISegment>(this.m_method));
                if (ss != null)
                {
                    if (s.BioPharmaMode)
                    {
                        if (!ss.HasAttribute<HmrExperimentAttribute>())
                        {
                            type = Link.Data.Cfr21Entry.Type.Error;
                            return "Tunefile does not have set HighMassRange to 'off'";
                        }
                    }
                    else
                    {
                        if (ss.HasAttribute<HmrExperimentAttribute>())
                        {
                            type = Link.Data.Cfr21Entry.Type.Error;
                            return "Tunefile does not have set HighMassRange to 'on'";
                        }
                    }
                }

                if (index != 0)
                {
                    // If the base reference is not in the table, the APPI/APCI comparison is
                    // skipped.
                    IPrometheusTuneInformationReference baseData = table.FirstOrDefault(n => n != null && n.Equals(tunefiles[0].Reference)) as IPrometheusTuneInformationReference;
                    if (baseData != null)
                    {
                        if (baseData.Apci != s.Apci || baseData.Appi != s.Appi)
                        {
                            type = Link.Data.Cfr21Entry.Type.Warning;
                            return "This tunefile does not have the same APPI/APCI characteristic as the Base Tunefile.";
                        }
                    }
                }

                if (!ServiceCommand.IsConformableText(path))
                {
                    type = Link.Data.Cfr21Entry.Type.Error;
                    return "Name of tunefile contains illegal characters for methods.";
                }


                type = Link.Data.Cfr21Entry.Type.Valid;
                return "";
            }

            type = Link.Data.Cfr21Entry.Type.Error;
            return "Invalid file or filename.";
        }

        /// <summary>
        /// Rejects an empty switch list or an out-of-range index first. It then validates against
        /// files when no selectable references are set, and against that table otherwise.
        /// </summary>
        public string Validate(Brimerel.MethodEditor.Link.Data.ITunefilesData tunefiles, int index, out Link.Data.Cfr21Entry.Type type)
        {
            if (tunefiles.Switches.Count == 0)
            {
                type = Link.Data.Cfr21Entry.Type.Error;
                return "Internal structure invalid";
            }
            if (index < 0 || index >= tunefiles.Switches.Count)
            {
                type = Link.Data.Cfr21Entry.Type.Error;
                return "Internal structure invalid: Unregistered item";
            }

            // Copies the switches into a list so both validators can index them.
            List<Link.Data.ITunefileData> list = new List<Link.Data.ITunefileData>(tunefiles.Switches);

            return 
                this.SelectableTunefileReferences == null ? 
                this.ValidateFileBased(list, index, out type) : 
                this.ValidateTableBased(this.SelectableTunefileReferences, list, index, out type);
        }

        /// <summary>
        /// Tri-state: true or false when the tune data records protein mode, null when the
        /// reference is missing, the file cannot be found or read, the data lacks a protein entry,
        /// or the table has no matching reference.
        /// </summary>
        public bool? GetProteinMode(Brimerel.MethodEditor.Link.Data.ITunefileData tunefile)
        {
            if (tunefile == null || tunefile.Reference == null)
            {
                return null;
            }

            string path = (tunefile.Reference.Filename ?? "").Trim();

            // Without a selectable table the mode comes from the reference itself or from the
            // file; read errors are swallowed and end as null.
            if (this.SelectableTunefileReferences == null)
            {
                try
                {
                    Brimerel.Prometheus.Data.ITuneDataInformation d = tunefile.Reference as Brimerel.Prometheus.Data.ITuneDataInformation;
                    if (d == null)
                    {
                        if (string.IsNullOrEmpty(path) || !File.Exists(path))
                        {
                            return null;
                        }

                        d = new Brimerel.Prometheus.Data.TuneFileData(path);
                    }
                    if ((d.Present & Brimerel.Prometheus.TuneDataPresence.Protein) == Brimerel.Prometheus.TuneDataPresence.Nothing)
                    {
                        return null;
                    }

                    return d.ProteinMode;
                }
                catch
                {
                }
            }
            else
            {
                IPrometheusTuneInformationReference s = this.SelectableTunefileReferences.FirstOrDefault(n => n != null && n.Equals(tunefile.Reference)) as IPrometheusTuneInformationReference;
                if (s != null)
                {
                    if ((s.Present & Brimerel.Prometheus.TuneDataPresence.Protein) == Brimerel.Prometheus.TuneDataPresence.Nothing)
                    {
                        return null;
                    }

                    return s.ProteinMode;
                }
            }

            return null;
        }

        /// <summary>
        /// Same lookup as GetProteinMode, but reads the BioPharma presence bit and mode; null when
        /// it cannot be determined.
        /// </summary>
        public bool? GetHighMassRangeMode(Brimerel.MethodEditor.Link.Data.ITunefileData tunefile)
        {
            if (tunefile == null || tunefile.Reference == null)
            {
                return null;
            }

            string path = (tunefile.Reference.Filename ?? "").Trim();

            if (this.SelectableTunefileReferences == null)
            {
                try
                {
                    Brimerel.Prometheus.Data.ITuneDataInformation d = tunefile.Reference as Brimerel.Prometheus.Data.ITuneDataInformation;
                    if (d == null)
                    {
                        if (string.IsNullOrEmpty(path) || !File.Exists(path))
                        {
                            return null;
                        }

                        d = new Brimerel.Prometheus.Data.TuneFileData(path);
                    }
                    if ((d.Present & Brimerel.Prometheus.TuneDataPresence.BioPharma) == Brimerel.Prometheus.TuneDataPresence.Nothing)
                    {
                        return null;
                    }

                    return d.BioPharmaMode;
                }
                catch
                {
                }
            }
            else
            {
                IPrometheusTuneInformationReference s = this.SelectableTunefileReferences.FirstOrDefault(n => n != null && n.Equals(tunefile.Reference)) as IPrometheusTuneInformationReference;
                if (s != null)
                {
                    if ((s.Present & Brimerel.Prometheus.TuneDataPresence.BioPharma) == Brimerel.Prometheus.TuneDataPresence.Nothing)
                    {
                        return null;
                    }

                    return s.BioPharmaMode;
                }
            }

            return null;
        }

        public string TunefileSuffix => TunefileSuffixConstant;

        public Link.Data.ITuneInformationReference[] SelectableTunefileReferences { get; set; }

        public LicenseDescriptionDictionary SelectableLicenses { get; set; }

        public virtual Image InstrumentImage70x70 => Brimerel.Prometheus.Resources.Exactive70;

        public string SystemTemplatePath { get; protected set; }

        public string UserTemplatePath => null;

        /// <summary>
        /// Everything visible is also serialized.
        /// </summary>
        public Link.EditorElements Serialized  => 
            this.Visible;

        /// <summary>
        /// The base instrument shows no extra table columns, whatever standardValue is; derived
        /// classes may override.
        /// </summary>
        public virtual Brimerel.MethodEditor.Link.TableField GetVisibleTableColumns(Brimerel.MethodEditor.Link.EditorElements table, Brimerel.MethodEditor.Link.TableField standardValue)
        {
            return Brimerel.MethodEditor.Link.TableField.None;
        }

        public virtual string GetTableColumnText(CultureInfo culture, Brimerel.MethodEditor.Link.TableField field, Brimerel.MethodEditor.Link.TableColumnText portion, string standardValue)
        {
            return null;
        }

        public virtual string[] GetAlternateColumnHeaderNames(TableField field)
        {
            return null;
        }

        /// <summary>
        /// Keeps the compressed row limit only when it exceeds the uncompressed one and the
        /// basic-editor role's license is present; otherwise it sets the compressed limit to 0.
        /// Example: 100 and 500 with that license stay as they are; without it, or with 500 and
        /// 100, compressed becomes 0.
        /// </summary>
        public virtual void GetTableMaximumRowCount(Type tableType, ref int uncompressed, ref int compressed)
        {
            LicenseDescription l;
            if (compressed > uncompressed && 
                this.SelectableLicenses != null &&
                this.SelectableLicenses.TryGetValue(Role.GetMachineNameOf(Role.Set.BasicEditor), out l))
            {
                return;
            }

            compressed = 0;
        }

        public string ToolsName => null;

        public string TemplateName => null;

        public event EventHandler MsxGroupElementMaximumChanged;

        /// <summary>
        /// Reading the field once into a local would avoid a race if a handler is removed between
        /// the check and the call; here it is read twice.
        /// </summary>
        protected void FireMsxGroupElementMaximumChanged()
        {
            if (this.MsxGroupElementMaximumChanged != null)
            {
                this.MsxGroupElementMaximumChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Falls back to the absolute maximum of 10 when no experiment limits the count.
        /// </summary>
        public int GetMsxGroupElementCurrentMaximum(Link.EditorElements list)
        {
            return this.m_currentMsxCountMaximum ?? this.MsxCountMaximum;
        }

        public int GetMsxGroupElementAbsoluteMaximum(Link.EditorElements list)
        {
            return this.MsxCountMaximum;
        }

        public string GetMsxGroupLimitingObjectName(Link.EditorElements list)
        {
            return MsxCountName;
        }

        public virtual void GetAdductsAndDefaults(out string[] adductsPositive, out string[] lossesPositive, out string[] adductsNegative, out string[] lossesNegative,
                                                  out string defaultPositive, out string defaultNegative)
        {
            adductsPositive = null;
            lossesPositive = null;
            adductsNegative = null;
            lossesNegative = null;
            defaultPositive = null;
            defaultNegative = null;
        }

        public event EventHandler IsolationWindowChanged;

        protected void FireIsolationWindowChanged()
        {
            if (this.IsolationWindowChanged != null)
            {
                this.IsolationWindowChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Half the largest qualifying isolation window, reported as an absolute value, e.g. a
        /// window End of 4 gives 2; zero when none qualifies.
        /// </summary>
        public decimal GetIsolationWindow(Link.EditorElements list, out bool isAbsolute)
        {
            isAbsolute = true;
            return (this.m_currentIsolationWindowMaximum ?? decimal.Zero) / 2;
        }

        public int MsxGroupIdMaximum => 999999999;

        public object MsxGroupIdDefault => null;

        public int MsxGroupIdDefaultUi => 0;
        
        public abstract decimal GetCollisionEnergyMinimum(Brimerel.MethodEditor.Link.CollisionEnergyMode mode);

        public abstract decimal GetCollisionEnergyMaximum(Brimerel.MethodEditor.Link.CollisionEnergyMode mode);

        /// <summary>
        /// No collision energy default is stored, while the UI default is 35 for every mode.
        /// </summary>
        public object GetCollisionEnergyDefault(Brimerel.MethodEditor.Link.CollisionEnergyMode mode)
        {
            return null;
        }

        public decimal GetCollisionEnergyDefaultUi(Brimerel.MethodEditor.Link.CollisionEnergyMode mode)
        {
            return 35;
        }

        /// <summary>
        /// Zero fraction digits, so GetCollisionEnergyEpsilon returns 1 for every mode.
        /// </summary>
        public int GetCollisionEnergyFractions(Brimerel.MethodEditor.Link.CollisionEnergyMode mode)
        {
            return 0;
        }

        public virtual decimal DeltaMzMinimum => -4000;
        public virtual decimal DeltaMzMaximum => 4000;
        public int DeltaMzFractions => 5;
        public object DeltaMzDefault => null;
        public decimal DeltaMzDefaultUi => MaxItValue2;

        public decimal SourceCidMinimum => 1;
        public virtual decimal SourceCidMaximum => 100;
        public int SourceCidFractions => 1;
        public object SourceCidDefault => 35m;
        public decimal SourceCidDefaultUi => 35;

        /// <summary>
        /// 100 through MaxItValue2; it also feeds MassRangeMinimumAccompaniedByMassCalculator.
        /// </summary>
        public int ChargeStateMaximum => MaxItValue2;
        public object ChargeStateDefault => null;
        public int ChargeStateDefaultUi => 0;

        public bool SerializeFlat => true;

        public int ScanElementIdStart => 1;

        public int MassTableIdStart => 1;

        public bool MassTableIdShared => false;

        /// <summary>
        /// Created on first use through the virtual factory and then kept; Dispose clears it.
        /// </summary>
        protected GlobalSettingsView View
        {
            get
            {
                return this.m_globalSettingsView ?? (this.m_globalSettingsView = this.CreateGlobalSettingsView());
            }
        }

        /// <summary>
        /// Override to return a derived view; it is called once per instance, from View.
        /// </summary>
        protected virtual GlobalSettingsView CreateGlobalSettingsView()
        {
            return new GlobalSettingsView(this);
        }

        /// <summary>
        /// Per-segment storage, UI, serialization and summary operations are supplied by each
        /// concrete instrument.
        /// </summary>
        public abstract void GetStorageState(int segmentNumber, Link.Data.Cfr21Entry.Type desired, IList<Link.Data.Cfr21Entry> items, Link.Data.Cfr21Entry.Type reset);

        public abstract Brimerel.MethodEditor.Link.PropertyGrids.IParentNode GetSegmentSettingsUi(int segmentNumber, object parent);

        public abstract Brimerel.MethodEditor.Link.Toolbox.Serialization.ISerializationDictionary GetSegmentSettings(int segmentNumber);

        public abstract Brimerel.MethodEditor.Link.Toolbox.Serialization.ISerializationDictionary SetSegmentSettingsPrepare(IList<XmlNode> xmlNodes);

        public abstract void SetSegmentSettings(int segmentNumber, Brimerel.MethodEditor.Link.Toolbox.Serialization.ISerializationDictionary values);

        public abstract void Summarize(int segmentNumber, StringBuilder builder, CultureInfo culture, Link.SummaryMode summaryMode, int indentionLevel);

        /// <summary>
        /// Read once, from the base constructor, to build GlobalSettings.
        /// </summary>
        protected abstract Brimerel.MethodEditor.Generic.GlobalSettingsElements RelevantGlobalSettings { get; }
    }
}
