/*
 * Abstract base for a node in a method tree that holds one set of scan parameters in a live data
 * object, beside a backup copy that marks the last saved or reset state. Subclasses choose which
 * parameters apply through the Relevant flags and which ones are clamped on load through Check.
 * Serialize writes only relevant elements, and DeserializeValues reads them back, clamping them to
 * InstrumentValues limits when checked. The backup data and backup child lists feed the
 * audit-trail Compare overloads and GetStorageState, which can make the current state the new
 * baseline. Loading takes two calls in order: Deserialize reads the values and keeps the guid
 * text, then FinishDeserialization applies the guid and clears InDeserialization.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Brimerel.MethodEditor.Generic.Editors;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.Prometheus.Data;

namespace Brimerel.MethodEditor.Generic
{
	/// <summary>
	/// Subclasses supply the XML name, the property view, the Check flags, the link rules and the
	/// instance factory. This base class owns the parameter data, the child, compound child and
	/// leaf lists, the change events, the painting and the XML round trip. Every constructor ends
	/// by calling New, so subclass fields that New relies on are not yet set when it first runs.
	/// </summary>
	public abstract class PrometheusAction : ITimedAction, IAction, IActivityNode, INode, IDisposable, ICloneable, ISerialization, IDelayedUpdate, IGanttItem, IPaintForms, ICompoundMaster
	{
		/// <summary>
		/// Element names used in the method XML. Serialize and DeserializeValues spell out the same
		/// strings as literals instead of using these constants, so a renamed element must be
		/// changed in both places. The names are matched exactly as written, so changing their
		/// spelling would make existing files unreadable.
		/// </summary>
		protected const string XmlNameRuntimeStart = "Start";

		protected const string XmlNameRuntimeEnd = "End";

		protected const string XmlNameMassRangeStart = "First_mass";

		protected const string XmlNameMassRangeEnd = "Last_mass";

		protected const string XmlNameIsolationRangeStart = "Isolation_low";

		protected const string XmlNameIsolationRangeEnd = "Isolation_high";

		protected const string XmlNameResolution = "Resolution";

		protected const string XmlNameAgcTarget = "AGC_target";

		protected const string XmlNameHcdEnergy = "Fragmentation_HCD";

		protected const string XmlNameSourceEnergy = "Fragmentation_Source";

		protected const string XmlNamePolarity = "Polarity";

		protected const string XmlNameMasterId = "Master_id";

		protected const string XmlNameMaxInjectTime = "Max_inject_time";

		protected const string XmlNameMicroscans = "Microscans";

		protected const string XmlNameSteppedCollisionEnergy = "Stepped_HCD_factors";

		protected const string XmlNameLoop_Count = "Repeat_count";

		protected const string XmlNameMsxCount = "Depend_count";

		protected const string XmlNameUnderfillRatio = "Underfill_ratio";

		protected const string XmlNameDefaultChargeState = "Default_charge_state";

		protected const string XmlNameIntensityThresholdMinimum = "Intensity_threshold_min";

		protected const string XmlNameIntensityThresholdMaximum = "Intensity_threshold_max";

		protected const string XmlNameIsotopicPattern = "Isopattern_enable";

		protected const string XmlNameTags = "Mass_tag_enable";

		protected const string XmlNameProductIons = "ProductIons_enable";

		protected const string XmlNameInclusion = "DD_include_id";

		protected const string XmlNameExclusion = "DD_exclude_id";

		protected const string XmlNameExcludeIsotopes = "DD_exclude_isotopes";

		protected const string XmlNameDynamicExclusion = "DD_dyn_exclusion_sec";

		protected const string XmlNameChargeExclusionMask = "DD_charge_exclusion_mask";

		protected const string XmlNameLcHoldoffMinimum = "DD_LC_min_holdoff_s";

		protected const string XmlNameLcHoldoffMaximum = "DD_LC_max_holdoff_s";

		protected const string XmlNameDdFirstMass = "DD_first_mass";

		protected const string XmlNamePickOtherIfIdle = "DD_pick_others_if_idle";

		protected const string XmlNameRequirePeptideIsodistance = "DD_reqire_peptide_isodist";

		protected const string XmlNameDdMasterId = "DD_master_id";

		protected const string XmlNameMwInsteadOfMz = "DD_uses_MW_not_mz";

		protected const string XmlNameDdCompareId = "DD_compare_id";

		protected const string XmlNameNeutralLoss = "Neutral_loss_enable";

		protected const string XmlSpectrumDataType = "Spectrum_data_type";

		protected const string XmlTargetSorting = "Inclusion_list_sorting";

		protected const string XmlMsxIsochronousInjections = "Isochronous_MSX_injections";

		protected const string XmlMsxCountSuggestion = "Depend_count_suggestion";

		protected const string XmlNameIsolationOffset = "Isolation_offset";

		protected const string XmlAutoMsxDetectMassRange = "Auto_MSX_DetectMassRange";

		protected const string XmlMultipleChargeStates = "DD_multiple_charge_states";

		protected const string XmlDynamicRt = "DD_LC_dynamic_RT";

		protected const string XmlChargeDetectionAlgorithm = "Charge_Detection_Algorithm";

		protected const string XmlDesolvationVoltage = "IST_desolvation_voltage";

		/// <summary>
		/// Serialization unit attributes, created lazily by the Unit properties below. They are
		/// static, so every instance shares the first object created, whichever toolbox built it.
		/// </summary>
		private static ISerializationAttributes m_unitMz;

		private static ISerializationAttributes m_unitMinutes;

		private static ISerializationAttributes m_unitMilliseconds;

		private static ISerializationAttributes m_unitSourceEnergy;

		private static ISerializationAttributes m_unitEnergyTypeAbsolute;

		private static ISerializationAttributes m_unitEnergyTypeNormalized;

		private static ISerializationAttributes m_unitSeconds;

		private static ISerializationAttributes m_unitPercent;

		/// <summary>
		/// Unit lists that OptRetrieve calls use to convert values written with other units into
		/// the base unit. The Units properties build them lazily, and all instances share them.
		/// </summary>
		private static IList<IUnit> m_unitsTimeToMinutes;

		private static IList<IUnit> m_unitsTimeToSeconds;

		private static IList<IUnit> m_unitsTimeToMilliseconds;

		private static IList<IUnit> m_unitsMz;

		private static IList<IUnit> m_unitsEnergy;

		private static IList<IUnit> m_unitsPercent;

		/// <summary>
		/// Guid text taken from the guid attribute by Deserialize and held until
		/// FinishDeserialization parses it. An empty string means the node had no usable attribute.
		/// </summary>
		private string m_guidString = "";

		/// <summary>
		/// Created on first use by SummaryHelperInvariant and released in Dispose.
		/// </summary>
		private SummaryHelper m_summaryHelper;

		private IToolbox m_toolbox;

		/// <summary>
		/// Instrument limits and value tables that drive clamping on load, the feature checks and
		/// the default data.
		/// </summary>
		private InstrumentValues m_instrumentValues;

		/// <summary>
		/// Live child actions. Changes here trigger layout and refresh through Children_Changed.
		/// </summary>
		private ISignallingList<IAction> m_children;

		private ISignallingList<IAction> m_compoundChildren;

		/// <summary>
		/// Snapshots of the child lists taken at the last Modified reset in GetStorageState. They
		/// only hold references and are never disposed by this class.
		/// </summary>
		private ISignallingList<IAction> m_childrenBackup;

		private ISignallingList<IAction> m_compoundChildrenBackup;

		/// <summary>
		/// Leaf nodes attached to this action. GetStorageState reports any leaf as a Missing entry.
		/// </summary>
		private ISignallingList<INode> m_leaves;

		private IAction m_parent;

		private ICompoundMaster m_compoundMaster;

		/// <summary>
		/// Zero while alive and one after Dispose or finalization. It is an int so
		/// Interlocked.Exchange can switch it exactly once.
		/// </summary>
		private int m_disposed;

		/// <summary>
		/// Both areas are replaced by Layout, and both are cloned by CopyTo.
		/// </summary>
		private IArea m_bounds;

		private IArea m_coreBounds;

		private IImageManager m_imageManager;

		private object m_tag;

		private INodeVisualState m_state;

		/// <summary>
		/// Custom display name. Null means UserName falls back to PublicName.
		/// </summary>
		private string m_name;

		/// <summary>
		/// Current parameter values. Every property without the Backup suffix reads or writes this
		/// object.
		/// </summary>
		private PrometheusActionData m_data;

		/// <summary>
		/// Baseline values that the Backup properties return. ResetModified, New and a Modified
		/// reset copy m_data into it.
		/// </summary>
		private PrometheusActionData m_dataBackup;

		private string m_id;

		/// <summary>
		/// Dispatcher for the named events ContentChanged, LayoutNeeded and RefreshNeeded. It is
		/// set to null on dispose, which is why the fire and unsubscribe paths check Disposed
		/// first.
		/// </summary>
		private IDelayedUpdateAdapter m_events;

		private bool m_expanded;

		/// <summary>
		/// True from the start of Deserialize until FinishDeserialization. Subclasses can read it
		/// through InDeserialization to tell loading apart from user edits.
		/// </summary>
		private bool m_inDeserialization;

		/// <summary>
		/// Answers the feature queries made through Has. It is built once in the constructor from
		/// the resolved InstrumentValues.
		/// </summary>
		private MethodValidationInstrumentProperties m_validation;

		/// <summary>
		/// Element name for this action type. FullInternalName appends it to the instrument's
		/// method name.
		/// </summary>
		protected abstract string XmlName { get; }

		public abstract IPrometheusActionView CoreView { get; }

		/// <summary>
		/// When true, SerializationPrepare copies the MasterId of the parent or compound master
		/// instead of using the action's own counter value.
		/// </summary>
		protected abstract bool InheritParentsMasterId { get; }

		/// <summary>
		/// Flags of the elements whose loaded values are clamped. A relevant element without its
		/// Check flag loads exactly as stored.
		/// </summary>
		public abstract PrometheusElements Check { get; }

		/// <summary>
		/// Must return a new instance of the same concrete type, because Clone passes the result to
		/// CopyTo, which writes its private fields.
		/// </summary>
		protected abstract PrometheusAction CreateNewInstance();

		public abstract bool Accepts(INode orphan);

		public abstract string PublicName { get; }

		/// <summary>
		/// Raised once by the first Dispose call, before the children are torn down. It is not
		/// raised when the finalizer runs.
		/// </summary>
		public event EventHandler Disposing;

		public IToolbox Toolbox => m_toolbox;

		/// <summary>
		/// A new Guid is assigned in the constructor. Clone (for actions under a method) and
		/// FinishDeserialization replace it, and it appears in the verbose description and the guid
		/// XML attribute.
		/// </summary>
		public Guid Guid { get; protected set; }

		/// <summary>
		/// The flags live in the data object, so CopyTo copies them along with the values, and New
		/// keeps them while resetting everything else.
		/// </summary>
		public PrometheusElements Relevant
		{
			get
			{
				return m_data.Relevant;
			}
			protected set
			{
				m_data.Relevant = value;
			}
		}

		public bool InDeserialization => m_inDeserialization;

		/// <summary>
		/// Example: with Relevant set to MassRange alone, IsRelevant(MassRange | Resolution) is
		/// false even though MassRange is set.
		/// </summary>
		public bool IsRelevant(PrometheusElements flags)
		{
			// All bits in flags must be set, not just one of them.
			return (Relevant & flags) == flags;
		}

		/// <summary>
		/// Uses the same all-bits rule as IsRelevant, but against the subclass's Check flags.
		/// </summary>
		public bool MustCheck(PrometheusElements flags)
		{
			return (Check & flags) == flags;
		}

		public InstrumentValues InstrumentValues => m_instrumentValues;

		public UserRole UserRole => m_instrumentValues.UserRole;

		/// <summary>
		/// Every Has query goes to the validation object, so the Has properties below report
		/// instrument features, not the action's settings.
		/// </summary>
		public bool Has(string feature)
		{
			return m_validation.IsValid(feature);
		}

		/// <summary>
		/// These feature names are the same strings that CollectedFeatureRequirements adds to its
		/// result sets.
		/// </summary>
		public bool HasD20 => Has("D20");

		public bool HasIncreasedResolution => Has("IncreasedResolution");

		public bool HasEnhancedResolution => Has("EnhancedResolution");

		public bool HasLabileCompoundSupport => Has("LabileCompounds");

		public bool HasExtraUserParameters => Has("ExtraUserParameters");

		public bool HasLetterbox => Has("Letterbox");

		/// <summary>
		/// Example on a non-TSQ instrument that reports HasGc: with D20, a resolution of 120000 is
		/// not increased because the test is strict, but 240000 is. Without D20, 120000 already
		/// counts as increased.
		/// </summary>
		public bool IsUsingIncreasedResolution
		{
			get
			{
				if (!InstrumentValues.InstrumentProperties.HasGc)
				{
					return false;
				}
				if (!IsRelevant(PrometheusElements.Resolution))
				{
					return false;
				}
				if (InstrumentValues.InstrumentProperties.InstrumentType == InstrumentType.Tsq)
				{
					// TSQ instruments use lower thresholds with D20: more than 60000 counts as
					// increased, against 120000 on other types. Without D20 both use 70000.
					return Resolution > (HasD20 ? 60000 : 70000);
				}
				return Resolution > (HasD20 ? 120000 : 70000);
			}
		}

		/// <summary>
		/// Virtual so subclasses can change the rule. CollectedFeatureRequirements calls it through
		/// the override.
		/// </summary>
		public virtual bool IsUsingLetterbox
		{
			get
			{
				// Letterbox applies only to instruments without GC that have D20, and only at a
				// resolution of exactly 7500.
				if (InstrumentValues.InstrumentProperties.HasGc || !InstrumentValues.InstrumentProperties.HasD20)
				{
					return false;
				}
				if (!IsRelevant(PrometheusElements.Resolution))
				{
					return false;
				}
				return Resolution == 7500;
			}
		}

		/// <summary>
		/// Example: with D20, a resolution of 240000 gives false and a higher one gives true.
		/// Without D20 the limit is 140000, again strict.
		/// </summary>
		public bool IsUsingEnhancedResolution
		{
			get
			{
				if (IsRelevant(PrometheusElements.Resolution))
				{
					// With D20 the threshold is 240000, and without it 140000.
					return Resolution > (HasD20 ? 240000 : 140000);
				}
				return false;
			}
		}

		/// <summary>
		/// Reads the tables from the whole method reached through the toolbox, not from this
		/// action's own leaves, so every action with the flag relevant gives the same answer.
		/// </summary>
		public bool IsUsingLongListSupport
		{
			get
			{
				if (!IsRelevant(PrometheusElements.Inclusion) && !IsRelevant(PrometheusElements.Exclusion))
				{
					return false;
				}
				// The method is taken from InstrumentValues.Toolbox, not from the toolbox field of
				// this action.
				IMethod method = InstrumentValues.Toolbox.GetMethod();
				ITableInclusion tableInclusion = null;
				ITableExclusion tableExclusion = null;
				// Only the first inclusion and the first exclusion table among the method's leaves
				// are considered.
				foreach (INode leaf in method.Leaves)
				{
					tableInclusion = (tableInclusion ?? (leaf as ITableInclusion));
					tableExclusion = (tableExclusion ?? (leaf as ITableExclusion));
				}
				// More than 5000 rows in a relevant table requires long-list support.
				if (IsRelevant(PrometheusElements.Inclusion) && tableInclusion != null && tableInclusion.DataRows > 5000)
				{
					return true;
				}
				if (IsRelevant(PrometheusElements.Exclusion) && tableExclusion != null && tableExclusion.DataRows > 5000)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Both sets belong to the caller and are only added to, so passing the same sets to many
		/// actions collects their needs. Apart from D20, a feature that is not in use is simply
		/// left out and not marked as error-causing.
		/// </summary>
		public virtual void CollectedFeatureRequirements(HashSet<string> requiredFeatures, HashSet<string> errorCausingFeatures)
		{
			// D20 is required when present and marked as error-causing when absent, so exactly one
			// of the two sets receives it.
			if (HasD20)
			{
				requiredFeatures.Add("D20");
			}
			else
			{
				errorCausingFeatures.Add("D20");
			}
			if (IsUsingEnhancedResolution)
			{
				requiredFeatures.Add("EnhancedResolution");
			}
			if (IsUsingIncreasedResolution)
			{
				requiredFeatures.Add("IncreasedResolution");
			}
			if (IsUsingLetterbox)
			{
				requiredFeatures.Add("Letterbox");
			}
			if (IsUsingLongListSupport)
			{
				requiredFeatures.Add("LongListSupport");
			}
		}

		/// <summary>
		/// PolarityState and PolaritySwitching are two views of the single Polarity value,
		/// converted by PolarityHelper. Setting either one replaces Polarity and so raises the
		/// data's change event.
		/// </summary>
		public virtual PolarityState PolarityState
		{
			get
			{
				return PolarityHelper.AsState(Polarity);
			}
			set
			{
				Polarity = PolarityHelper.AsPolarity(value);
			}
		}

		public virtual PolaritySwitching PolaritySwitching
		{
			get
			{
				return PolarityHelper.AsSwitching(Polarity);
			}
			set
			{
				Polarity = PolarityHelper.AsPolarity(value);
			}
		}

		public virtual PolaritySwitching PolaritySwitchingBackup => PolarityHelper.AsSwitching(PolarityBackup);

		/// <summary>
		/// Each Backup property reads the same field from m_dataBackup, which holds the values as
		/// of construction, New, ResetModified or the last Modified reset.
		/// </summary>
		public IRange RuntimeBackup => m_dataBackup.Runtime;

		public virtual int MasterId
		{
			get
			{
				return m_data.MasterId;
			}
			protected set
			{
				m_data.MasterId = value;
			}
		}

		public virtual int MasterIdBackup => m_dataBackup.MasterId;

		/// <summary>
		/// The range properties return the live IRange objects. Callers change them in place, as
		/// DeserializeValues does with Start and End, and there is no setter.
		/// </summary>
		public virtual IRange MassRange => m_data.MassRange;

		public virtual IRange MassRangeBackup => m_dataBackup.MassRange;

		public virtual IRange IsolationRange => m_data.IsolationRange;

		public virtual IRange IsolationRangeBackup => m_dataBackup.IsolationRange;

		public virtual IRange LcHoldoff => m_data.LcHoldoff;

		public virtual IRange LcHoldoffBackup => m_dataBackup.LcHoldoff;

		public virtual int Resolution
		{
			get
			{
				return m_data.Resolution;
			}
			set
			{
				m_data.Resolution = value;
			}
		}

		public virtual int ResolutionBackup => m_dataBackup.Resolution;

		/// <summary>
		/// The setter is virtual. An override that skips the base setter also skips the step that
		/// keeps the minimum AGC target.
		/// </summary>
		public virtual int AgcTarget
		{
			get
			{
				return m_data.AgcTarget;
			}
			set
			{
				int minimumAgcTarget = MinimumAgcTarget;
				// The old minimum AGC target is captured before the target changes. The underfill
				// ratio is then recomputed so the absolute minimum is kept, but never above the
				// new target.
				m_data.AgcTarget = value;
				// Example: target 100000 with ratio 10% gives a minimum of 10000. A new target of
				// 50000 keeps 10000 and sets the ratio to 20%. A new target of 5000 gives a
				// minimum of 5000 and a ratio of 100%.
				MinimumAgcTarget = Math.Min(minimumAgcTarget, m_data.AgcTarget);
			}
		}

		public virtual int AgcTargetBackup => m_dataBackup.AgcTarget;

		public virtual CollisionEnergies HcdEnergies
		{
			get
			{
				return m_data.HcdEnergies;
			}
			set
			{
				m_data.HcdEnergies = value;
			}
		}

		public virtual CollisionEnergies HcdEnergiesBackup => m_dataBackup.HcdEnergies;

		public virtual decimal? SourceEnergy
		{
			get
			{
				return m_data.SourceEnergy;
			}
			set
			{
				m_data.SourceEnergy = value;
			}
		}

		public virtual decimal? SourceEnergyBackup => m_dataBackup.SourceEnergy;

		public virtual InstrumentPolarity Polarity
		{
			get
			{
				return m_data.Polarity;
			}
			set
			{
				m_data.Polarity = value;
			}
		}

		public virtual InstrumentPolarity PolarityBackup => m_dataBackup.Polarity;

		public virtual decimal MaxInjectTime
		{
			get
			{
				return m_data.MaxInjectTime;
			}
			set
			{
				m_data.MaxInjectTime = value;
			}
		}

		public virtual decimal MaxInjectTimeBackup => m_dataBackup.MaxInjectTime;

		public virtual int Microscans
		{
			get
			{
				return m_data.Microscans;
			}
			set
			{
				m_data.Microscans = value;
			}
		}

		public virtual int MicroscansBackup => m_dataBackup.Microscans;

		public virtual int Loop_Count
		{
			get
			{
				return m_data.Loop_Count;
			}
			set
			{
				m_data.Loop_Count = value;
			}
		}

		public virtual int Loop_CountBackup => m_dataBackup.Loop_Count;

		public virtual int MsxCount
		{
			get
			{
				return m_data.MsxCount;
			}
			set
			{
				m_data.MsxCount = value;
			}
		}

		public virtual int MsxCountBackup => m_dataBackup.MsxCount;

		/// <summary>
		/// Stored as a percentage of AgcTarget. MinimumAgcTarget is derived from it and is not
		/// stored.
		/// </summary>
		public virtual decimal UnderfillRatio
		{
			get
			{
				return m_data.UnderfillRatio;
			}
			set
			{
				m_data.UnderfillRatio = value;
			}
		}

		public virtual decimal UnderfillRatioBackup => m_dataBackup.UnderfillRatio;

		/// <summary>
		/// The Gui variants forward to the main properties, so an override of either the main or
		/// the Gui property shapes what the property grid edits.
		/// </summary>
		public virtual decimal UnderfillRatioGui
		{
			get
			{
				return UnderfillRatio;
			}
			set
			{
				UnderfillRatio = value;
			}
		}

		public static int CalculateMinimumAgcTargetFromUnderfillRatio(decimal underfillRatio, int agcTarget)
		{
			// The result is truncated toward zero by the int cast. Example: 100000 at 2.5% gives
			// 2500.
			return (int)((decimal)agcTarget * underfillRatio / 100m);
		}

		public static decimal CalculateUnderfillRatioFromMinimumAgcTarget(int minimumAgcTarget, int agcTarget)
		{
			// An agcTarget of zero throws a division by zero.
			return (decimal)minimumAgcTarget * 100m / (decimal)agcTarget;
		}

		/// <summary>
		/// Computed from ratio and target on each read. Changing AgcTarget alone would shift it,
		/// which the AgcTarget setter offsets by rewriting the ratio.
		/// </summary>
		public int MinimumAgcTarget
		{
			get
			{
				return CalculateMinimumAgcTargetFromUnderfillRatio(m_data.UnderfillRatio, m_data.AgcTarget);
			}
			set
			{
				// Values below the instrument's MinimumAgcTargetMinimum are raised to it before
				// conversion, and the value is stored as a ratio, not as an absolute number.
				m_data.UnderfillRatio = CalculateUnderfillRatioFromMinimumAgcTarget(Math.Max(m_instrumentValues.MinimumAgcTargetMinimum, value), m_data.AgcTarget);
			}
		}

		/// <summary>
		/// Derived from the backup ratio and target in the same way, so it matches the value the
		/// getter returned at the last baseline.
		/// </summary>
		public int MinimumAgcTargetBackup => CalculateMinimumAgcTargetFromUnderfillRatio(m_dataBackup.UnderfillRatio, m_dataBackup.AgcTarget);

		public virtual decimal IntensityThresholdMinimum
		{
			get
			{
				return m_data.IntensityThresholdMinimum;
			}
			set
			{
				m_data.IntensityThresholdMinimum = value;
			}
		}

		public virtual decimal IntensityThresholdMinimumBackup => m_dataBackup.IntensityThresholdMinimum;

		public virtual decimal IntensityThresholdMinimumGui
		{
			get
			{
				return IntensityThresholdMinimum;
			}
			set
			{
				IntensityThresholdMinimum = value;
			}
		}

		public virtual decimal IntensityThresholdMaximum
		{
			get
			{
				return m_data.IntensityThresholdMaximum;
			}
			set
			{
				m_data.IntensityThresholdMaximum = value;
			}
		}

		public virtual decimal IntensityThresholdMaximumBackup => m_dataBackup.IntensityThresholdMaximum;

		public virtual decimal IntensityThresholdMaximumGui
		{
			get
			{
				return IntensityThresholdMaximum;
			}
			set
			{
				IntensityThresholdMaximum = value;
			}
		}

		/// <summary>
		/// The int switches from here on are read back through DeserializeFlag01. When checked they
		/// load as 0 or 1, even though the property accepts any int.
		/// </summary>
		public virtual int DefaultChargeState
		{
			get
			{
				return m_data.DefaultChargeState;
			}
			set
			{
				m_data.DefaultChargeState = value;
			}
		}

		public virtual int DefaultChargeStateBackup => m_dataBackup.DefaultChargeState;

		public virtual int IsotopicPattern
		{
			get
			{
				return m_data.IsotopicPattern;
			}
			set
			{
				m_data.IsotopicPattern = value;
			}
		}

		public virtual int IsotopicPatternBackup => m_dataBackup.IsotopicPattern;

		public virtual int Tags
		{
			get
			{
				return m_data.Tags;
			}
			set
			{
				m_data.Tags = value;
			}
		}

		public virtual int TagsBackup => m_dataBackup.Tags;

		public virtual int ProductIons
		{
			get
			{
				return m_data.ProductIons;
			}
			set
			{
				m_data.ProductIons = value;
			}
		}

		public virtual int ProductIonsBackup => m_dataBackup.ProductIons;

		public virtual int Inclusion
		{
			get
			{
				return m_data.Inclusion;
			}
			set
			{
				m_data.Inclusion = value;
			}
		}

		public virtual int InclusionBackup => m_dataBackup.Inclusion;

		public virtual int Exclusion
		{
			get
			{
				return m_data.Exclusion;
			}
			set
			{
				m_data.Exclusion = value;
			}
		}

		public virtual int ExclusionBackup => m_dataBackup.Exclusion;

		public virtual int ExcludeIsotopes
		{
			get
			{
				return m_data.ExcludeIsotopes;
			}
			set
			{
				m_data.ExcludeIsotopes = value;
			}
		}

		public virtual int ExcludeIsotopesBackup => m_dataBackup.ExcludeIsotopes;

		public virtual decimal DynamicExclusion
		{
			get
			{
				return m_data.DynamicExclusion;
			}
			set
			{
				m_data.DynamicExclusion = value;
			}
		}

		public virtual decimal DynamicExclusionBackup => m_dataBackup.DynamicExclusion;

		/// <summary>
		/// Loaded with clamping to 0 through ChargeExclusionMaskMaximum when checked.
		/// </summary>
		public virtual int ChargeExclusionMask
		{
			get
			{
				return m_data.ChargeExclusionMask;
			}
			set
			{
				m_data.ChargeExclusionMask = value;
			}
		}

		public virtual int ChargeExclusionMaskBackup => m_dataBackup.ChargeExclusionMask;

		/// <summary>
		/// Loaded within the DdFirstMass limits, but the DdFirstMassOff value is let through
		/// unclamped.
		/// </summary>
		public virtual decimal DdFirstMass
		{
			get
			{
				return m_data.DdFirstMass;
			}
			set
			{
				m_data.DdFirstMass = value;
			}
		}

		public virtual decimal DdFirstMassBackup => m_dataBackup.DdFirstMass;

		public virtual int PickOtherIfIdle
		{
			get
			{
				return m_data.PickOtherIfIdle;
			}
			set
			{
				m_data.PickOtherIfIdle = value;
			}
		}

		public virtual int PickOtherIfIdleBackup => m_dataBackup.PickOtherIfIdle;

		/// <summary>
		/// Written to XML as its int value and loaded back with clamping to 0 through 2 when
		/// checked.
		/// </summary>
		public virtual PeptideMatchType RequirePeptideIsodistance
		{
			get
			{
				return m_data.RequirePeptideIsodistance;
			}
			set
			{
				m_data.RequirePeptideIsodistance = value;
			}
		}

		public virtual PeptideMatchType RequirePeptideIsodistanceBackup => m_dataBackup.RequirePeptideIsodistance;

		/// <summary>
		/// DdMasterId and DdCompareId are loaded without any clamping, even when checked.
		/// </summary>
		public virtual int DdMasterId
		{
			get
			{
				return m_data.DdMasterId;
			}
			set
			{
				m_data.DdMasterId = value;
			}
		}

		public virtual int DdMasterIdBackup => m_dataBackup.DdMasterId;

		public virtual int MwInsteadOfMz
		{
			get
			{
				return m_data.MwInsteadOfMz;
			}
			set
			{
				m_data.MwInsteadOfMz = value;
			}
		}

		public virtual int MwInsteadOfMzBackup => m_dataBackup.MwInsteadOfMz;

		public virtual int DdCompareId
		{
			get
			{
				return m_data.DdCompareId;
			}
			set
			{
				m_data.DdCompareId = value;
			}
		}

		public virtual int DdCompareIdBackup => m_dataBackup.DdCompareId;

		public virtual int NeutralLoss
		{
			get
			{
				return m_data.NeutralLoss;
			}
			set
			{
				m_data.NeutralLoss = value;
			}
		}

		public virtual int NeutralLossBackup => m_dataBackup.NeutralLoss;

		public virtual SpectrumDataType SpectrumDataType
		{
			get
			{
				return m_data.SpectrumDataType;
			}
			set
			{
				m_data.SpectrumDataType = value;
			}
		}

		public virtual SpectrumDataType SpectrumDataTypeBackup => m_dataBackup.SpectrumDataType;

		public virtual int TargetSorting
		{
			get
			{
				return m_data.TargetSorting;
			}
			set
			{
				m_data.TargetSorting = value;
			}
		}

		public virtual int TargetSortingBackup => m_dataBackup.TargetSorting;

		public virtual int MsxIsochronousInjections
		{
			get
			{
				return m_data.MsxIsochronousInjections;
			}
			set
			{
				m_data.MsxIsochronousInjections = value;
			}
		}

		public virtual int MsxIsochronousInjectionsBackup => m_dataBackup.MsxIsochronousInjections;

		public virtual int MsxCountSuggestion
		{
			get
			{
				return m_data.MsxCountSuggestion;
			}
			set
			{
				m_data.MsxCountSuggestion = value;
			}
		}

		public virtual int MsxCountSuggestionBackup => m_dataBackup.MsxCountSuggestion;

		/// <summary>
		/// Not virtual. Serialize writes it only when it is non-zero, and DeserializeValues resets
		/// it to zero when the element is missing.
		/// </summary>
		public decimal IsolationOffset
		{
			get
			{
				return m_data.IsolationOffset;
			}
			set
			{
				m_data.IsolationOffset = value;
			}
		}

		public decimal IsolationOffsetBackup => m_dataBackup.IsolationOffset;

		/// <summary>
		/// Loaded without a relevance check. A missing element sets it to zero.
		/// </summary>
		public virtual decimal AutoMsxDetectMassRange
		{
			get
			{
				return m_data.AutoMsxDetectMassRange;
			}
			set
			{
				m_data.AutoMsxDetectMassRange = value;
			}
		}

		public virtual decimal AutoMsxDetectMassRangeBackup => m_dataBackup.AutoMsxDetectMassRange;

		/// <summary>
		/// Written as the text "all" or "most_intense". Any other stored text makes
		/// DeserializeValues throw.
		/// </summary>
		public virtual MultipleChargeStatesType MultipleChargeStates
		{
			get
			{
				return m_data.MultipleChargeStates;
			}
			set
			{
				m_data.MultipleChargeStates = value;
			}
		}

		public virtual MultipleChargeStatesType MultipleChargeStatesBackup => m_dataBackup.MultipleChargeStates;

		/// <summary>
		/// Written as "on" or "off" and parsed back through ParseOnOff.
		/// </summary>
		public virtual OnOffType DynamicRt
		{
			get
			{
				return m_data.DynamicRt;
			}
			set
			{
				m_data.DynamicRt = value;
			}
		}

		public virtual OnOffType DynamicRtBackup => m_dataBackup.DynamicRt;

		public virtual ChargeDetectionAlgorithmType ChargeDetectionAlgorithm
		{
			get
			{
				return m_data.ChargeDetectionAlgorithm;
			}
			set
			{
				m_data.ChargeDetectionAlgorithm = value;
			}
		}

		public virtual ChargeDetectionAlgorithmType ChargeDetectionAlgorithmBackup => m_dataBackup.ChargeDetectionAlgorithm;

		/// <summary>
		/// Serialize writes it only when relevant, but DeserializeValues always assigns it, using
		/// zero when the element is absent.
		/// </summary>
		public virtual decimal DesolvationVoltage
		{
			get
			{
				return m_data.DesolvationVoltage;
			}
			set
			{
				m_data.DesolvationVoltage = value;
			}
		}

		public virtual decimal DesolvationVoltageBackup => m_dataBackup.DesolvationVoltage;

		/// <summary>
		/// Read through to the shared global settings on each call and not stored per action.
		/// </summary>
		public decimal ChromPeakWidth => InstrumentValues.GlobalSettings.ChromPeakWidth;

		/// <summary>
		/// When instrumentValues is null the toolbox's InstrumentValues must be of the concrete
		/// InstrumentValues type, or the cast throws. A new Guid is made for every instance, cloned
		/// ones included, before Clone may replace it.
		/// </summary>
		protected PrometheusAction(IToolbox toolbox, InstrumentValues instrumentValues)
		{
			Guid = Guid.NewGuid();
			m_toolbox = toolbox;
			// When instrumentValues is null, the toolbox value is used, for the data and for the
			// validation object.
			m_instrumentValues = (instrumentValues ?? ((InstrumentValues)toolbox.InstrumentValues));
			// Must come after m_instrumentValues is set, because the InstrumentValues property
			// reads that field.
			m_validation = new MethodValidationInstrumentProperties(InstrumentValues);
			m_events = Toolbox.CreateDelayedUpdateAdapter(this);
			m_children = Toolbox.CreateList<IAction>();
			m_compoundChildren = Toolbox.CreateList<IAction>();
			m_childrenBackup = Toolbox.CreateList<IAction>();
			m_compoundChildrenBackup = Toolbox.CreateList<IAction>();
			m_leaves = Toolbox.CreateList<INode>();
			m_bounds = Toolbox.CreateArea();
			m_coreBounds = Toolbox.CreateArea();
			m_state = Toolbox.CreateVisualState(this);
			// List events are hooked before New runs, so the nodes New destroys still raise layout
			// and refresh through these handlers.
			m_children.Changed += Children_Changed;
			m_compoundChildren.Changed += CompoundChildren_Changed;
			m_leaves.Changed += Leaves_Changed;
			m_data = new PrometheusActionData(toolbox, InstrumentValues);
			// The backup starts as a separate default object. New below copies the live data into
			// it, so a new action starts with no changes.
			m_dataBackup = new PrometheusActionData(toolbox, InstrumentValues);
			// Only the live data raises ContentChanged. Writes to the backup raise nothing.
			m_data.Changed += Data_Changed;
			// New is called last because it relies on the lists, data and event adapter created
			// above.
			New();
		}

		/// <summary>
		/// Dispose(false) does no cleanup in this class, because all release work sits behind the
		/// managed flag. A subclass override can act on the false case.
		/// </summary>
		~PrometheusAction()
		{
			// The finalizer marks the object disposed first, so that the public Dispose and event
			// accessors treat it as gone.
			m_disposed = 1;
			Dispose(false);
		}

		/// <summary>
		/// Copies only the parameter data. The child backup lists keep their last snapshot, so
		/// child changes are still visible after this call.
		/// </summary>
		protected void ResetModified()
		{
			m_data.CopyTo(m_dataBackup);
		}

		/// <summary>
		/// Every change in the live data becomes a ContentChanged event, and through
		/// FireContentChanged also a RefreshNeeded event.
		/// </summary>
		private void Data_Changed(object sender, EventArgs e)
		{
			FireContentChanged();
		}

		/// <summary>
		/// Virtual so subclasses can add to the reaction. An override that skips the base call no
		/// longer asks for layout and refresh.
		/// </summary>
		protected virtual void Leaves_Changed(object sender, ISignallingListEventArgs<INode> e)
		{
			FireLayoutNeeded();
			FireRefreshNeeded();
		}

		protected virtual void Children_Changed(object sender, ISignallingListEventArgs<IAction> e)
		{
			FireLayoutNeeded();
			FireRefreshNeeded();
		}

		protected virtual void CompoundChildren_Changed(object sender, ISignallingListEventArgs<IAction> e)
		{
			FireLayoutNeeded();
			FireRefreshNeeded();
		}

		protected internal void CopyRelevantData(PrometheusAction target, PrometheusElements elements)
		{
			// A field is copied only when requested and relevant on the target, so properties the
			// target does not use keep their values. Setters that derive values, such as AgcTarget
			// adjusting the underfill ratio, still run.
			if ((elements & PrometheusElements.MasterId) != 0 && target.IsRelevant(PrometheusElements.MasterId))
			{
				target.MasterId = MasterId;
			}
			if ((elements & PrometheusElements.Runtime) != 0 && target.IsRelevant(PrometheusElements.Runtime))
			{
				// Set copies the source bounds into the target's own range object, so the two
				// actions do not share one range.
				target.Runtime.Set(Runtime);
			}
			if ((elements & PrometheusElements.MassRange) != 0 && target.IsRelevant(PrometheusElements.MassRange))
			{
				target.MassRange.Set(MassRange);
			}
			if ((elements & PrometheusElements.IsolationRange) != 0 && target.IsRelevant(PrometheusElements.IsolationRange))
			{
				target.IsolationRange.Set(IsolationRange);
			}
			if ((elements & PrometheusElements.LcHoldoff) != 0 && target.IsRelevant(PrometheusElements.LcHoldoff))
			{
				target.LcHoldoff.Set(LcHoldoff);
			}
			if ((elements & PrometheusElements.Resolution) != 0 && target.IsRelevant(PrometheusElements.Resolution))
			{
				target.Resolution = Resolution;
			}
			if ((elements & PrometheusElements.AgcTarget) != 0 && target.IsRelevant(PrometheusElements.AgcTarget))
			{
				// The target's AgcTarget setter recomputes its underfill ratio here. When
				// UnderfillRatio is also copied further down, that copy replaces the recomputed
				// ratio.
				target.AgcTarget = AgcTarget;
			}
			if ((elements & PrometheusElements.HcdEnergy) != 0 && target.IsRelevant(PrometheusElements.HcdEnergy))
			{
				// The energy set is assigned by reference, not copied element by element.
				target.HcdEnergies = HcdEnergies;
			}
			if ((elements & PrometheusElements.SourceEnergy) != 0 && target.IsRelevant(PrometheusElements.SourceEnergy))
			{
				target.SourceEnergy = SourceEnergy;
			}
			if ((elements & PrometheusElements.Polarity) != 0 && target.IsRelevant(PrometheusElements.Polarity))
			{
				target.Polarity = Polarity;
			}
			if ((elements & PrometheusElements.MaxInjectTime) != 0 && target.IsRelevant(PrometheusElements.MaxInjectTime))
			{
				target.MaxInjectTime = MaxInjectTime;
			}
			if ((elements & PrometheusElements.Microscans) != 0 && target.IsRelevant(PrometheusElements.Microscans))
			{
				target.Microscans = Microscans;
			}
			if ((elements & PrometheusElements.Loop_Count) != 0 && target.IsRelevant(PrometheusElements.Loop_Count))
			{
				target.Loop_Count = Loop_Count;
			}
			if ((elements & PrometheusElements.MsxCount) != 0 && target.IsRelevant(PrometheusElements.MsxCount))
			{
				target.MsxCount = MsxCount;
			}
			if ((elements & PrometheusElements.UnderfillRatio) != 0 && target.IsRelevant(PrometheusElements.UnderfillRatio))
			{
				target.UnderfillRatio = UnderfillRatio;
			}
			if ((elements & PrometheusElements.DefaultChargeState) != 0 && target.IsRelevant(PrometheusElements.DefaultChargeState))
			{
				target.DefaultChargeState = DefaultChargeState;
			}
			if ((elements & PrometheusElements.IntensityThresholdMinimum) != 0 && target.IsRelevant(PrometheusElements.IntensityThresholdMinimum))
			{
				target.IntensityThresholdMinimum = IntensityThresholdMinimum;
			}
			if ((elements & PrometheusElements.IntensityThresholdMaximum) != 0 && target.IsRelevant(PrometheusElements.IntensityThresholdMaximum))
			{
				target.IntensityThresholdMaximum = IntensityThresholdMaximum;
			}
			if ((elements & PrometheusElements.IsotopicPattern) != 0 && target.IsRelevant(PrometheusElements.IsotopicPattern))
			{
				target.IsotopicPattern = IsotopicPattern;
			}
			if ((elements & PrometheusElements.Tags) != 0 && target.IsRelevant(PrometheusElements.Tags))
			{
				target.Tags = Tags;
			}
			if ((elements & PrometheusElements.ProductIons) != 0 && target.IsRelevant(PrometheusElements.ProductIons))
			{
				target.ProductIons = ProductIons;
			}
			if ((elements & PrometheusElements.Inclusion) != 0 && target.IsRelevant(PrometheusElements.Inclusion))
			{
				target.Inclusion = Inclusion;
			}
			if ((elements & PrometheusElements.Exclusion) != 0 && target.IsRelevant(PrometheusElements.Exclusion))
			{
				target.Exclusion = Exclusion;
			}
			if ((elements & PrometheusElements.ExcludeIsotopes) != 0 && target.IsRelevant(PrometheusElements.ExcludeIsotopes))
			{
				target.ExcludeIsotopes = ExcludeIsotopes;
			}
			if ((elements & PrometheusElements.DynamicExclusion) != 0 && target.IsRelevant(PrometheusElements.DynamicExclusion))
			{
				target.DynamicExclusion = DynamicExclusion;
			}
			if ((elements & PrometheusElements.ChargeExclusionMask) != 0 && target.IsRelevant(PrometheusElements.ChargeExclusionMask))
			{
				target.ChargeExclusionMask = ChargeExclusionMask;
			}
			if ((elements & PrometheusElements.DdFirstMass) != 0 && target.IsRelevant(PrometheusElements.DdFirstMass))
			{
				target.DdFirstMass = DdFirstMass;
			}
			if ((elements & PrometheusElements.PickOtherIfIdle) != 0 && target.IsRelevant(PrometheusElements.PickOtherIfIdle))
			{
				target.PickOtherIfIdle = PickOtherIfIdle;
			}
			if ((elements & PrometheusElements.RequirePeptideIsodistance) != 0 && target.IsRelevant(PrometheusElements.RequirePeptideIsodistance))
			{
				target.RequirePeptideIsodistance = RequirePeptideIsodistance;
			}
			if ((elements & PrometheusElements.DdMasterId) != 0 && target.IsRelevant(PrometheusElements.DdMasterId))
			{
				target.DdMasterId = DdMasterId;
			}
			if ((elements & PrometheusElements.MwInsteadOfMz) != 0 && target.IsRelevant(PrometheusElements.MwInsteadOfMz))
			{
				target.MwInsteadOfMz = MwInsteadOfMz;
			}
			if ((elements & PrometheusElements.DdCompareId) != 0 && target.IsRelevant(PrometheusElements.DdCompareId))
			{
				target.DdCompareId = DdCompareId;
			}
			if ((elements & PrometheusElements.NeutralLoss) != 0 && target.IsRelevant(PrometheusElements.NeutralLoss))
			{
				target.NeutralLoss = NeutralLoss;
			}
			if ((elements & PrometheusElements.SpectrumDataType) != 0 && target.IsRelevant(PrometheusElements.SpectrumDataType))
			{
				target.SpectrumDataType = SpectrumDataType;
			}
			if ((elements & PrometheusElements.TargetSorting) != 0 && target.IsRelevant(PrometheusElements.TargetSorting))
			{
				target.TargetSorting = TargetSorting;
			}
			if ((elements & PrometheusElements.MsxIsochronousInjections) != 0 && target.IsRelevant(PrometheusElements.MsxIsochronousInjections))
			{
				target.MsxIsochronousInjections = MsxIsochronousInjections;
			}
			if ((elements & PrometheusElements.MsxCountSuggestion) != 0 && target.IsRelevant(PrometheusElements.MsxCountSuggestion))
			{
				target.MsxCountSuggestion = MsxCountSuggestion;
			}
			if ((elements & PrometheusElements.IsolationOffset) != 0 && target.IsRelevant(PrometheusElements.IsolationOffset))
			{
				target.IsolationOffset = IsolationOffset;
			}
			if ((elements & PrometheusElements.AutoMsxDetectMassRange) != 0 && target.IsRelevant(PrometheusElements.AutoMsxDetectMassRange))
			{
				target.AutoMsxDetectMassRange = AutoMsxDetectMassRange;
			}
			if ((elements & PrometheusElements.MultipleChargeStates) != 0 && target.IsRelevant(PrometheusElements.MultipleChargeStates))
			{
				target.MultipleChargeStates = MultipleChargeStates;
			}
			if ((elements & PrometheusElements.DynamicRt) != 0 && target.IsRelevant(PrometheusElements.DynamicRt))
			{
				target.DynamicRt = DynamicRt;
			}
		}

		/// <summary>
		/// Uses this action's Relevant flags as the request, and each branch then also tests
		/// relevance on the target, so the two flag sets are intersected.
		/// </summary>
		protected void CopyRelevantData(PrometheusAction target)
		{
			CopyRelevantData(target, Relevant);
		}

		/// <summary>
		/// Static form for callers that hold both actions. It only swaps the receiver.
		/// </summary>
		protected static void CopyRelevantData(PrometheusAction source, PrometheusAction target, PrometheusElements elements)
		{
			source.CopyRelevantData(target, elements);
		}

		/// <summary>
		/// The helper uses the invariant culture, so the audit text it builds for the Compare
		/// overloads does not change with the user's locale.
		/// </summary>
		public SummaryHelper SummaryHelperInvariant
		{
			get
			{
				if (m_summaryHelper == null)
				{
					m_summaryHelper = new SummaryHelper(CultureInfo.InvariantCulture, m_toolbox);
				}
				return m_summaryHelper;
			}
		}

		/// <summary>
		/// Each Compare overload appends at most one CauseEdited entry to items, holding the
		/// rendered new and old values and a key built from the verbose name, the category and the
		/// suffix the helper returns.
		/// </summary>
		public void Compare(string category, IList<Cfr21Entry> items, decimal? current, decimal? previous, Type view, string propertyName)
		{
			// Nullable equality treats two nulls as equal, so only real changes are logged.
			if (current == previous)
			{
				return;
			}
			string invariant = SummaryHelperInvariant.GetCfr21Text(current, view, propertyName, out string suffix);
			// The suffix from the first call is overwritten by the second, so the key uses the
			// suffix rendered for the previous value.
			string invariant2 = SummaryHelperInvariant.GetCfr21Text(previous, view, propertyName, out suffix);
			// The entry key has the form "verbose name.category.suffix", and it uses invariant
			// text so the audit trail does not depend on locale.
			items.Add(new Cfr21Entry(Cfr21Entry.CauseEdited, Get(DescriptionType.Verbose) + "." + category + "." + suffix, invariant, invariant2));
		}

		/// <summary>
		/// When current is null and previous is not, the Equals test is skipped and the text
		/// comparison below decides.
		/// </summary>
		public void Compare(string category, IList<Cfr21Entry> items, object current, object previous, Type view, string propertyName)
		{
			if (current == null && previous == null)
			{
				return;
			}
			if (current != null && current.Equals(previous))
			{
				return;
			}
			string invariant = SummaryHelperInvariant.GetCfr21Text(current, view, propertyName, out string suffix);
			string invariant2 = SummaryHelperInvariant.GetCfr21Text(previous, view, propertyName, out suffix);
			// Values that differ as objects but render to the same invariant text are not logged.
			if (invariant.Equals(invariant2, StringComparison.InvariantCulture))
			{
				return;
			}
			items.Add(new Cfr21Entry(Cfr21Entry.CauseEdited, Get(DescriptionType.Verbose) + "." + category + "." + suffix, invariant, invariant2));
		}

		/// <summary>
		/// Passes the bounds to the text renderer along with the values. Equal values, including
		/// two nulls, add nothing.
		/// </summary>
		public void Compare(string category, IList<Cfr21Entry> items, decimal? current, decimal? previous, Type view, string propertyName, decimal minimum, decimal maximum)
		{
			if (current == previous)
			{
				return;
			}
			string invariant = SummaryHelperInvariant.GetCfr21Text(current, view, propertyName, minimum, maximum, out string suffix);
			string invariant2 = SummaryHelperInvariant.GetCfr21Text(previous, view, propertyName, minimum, maximum, out suffix);
			items.Add(new Cfr21Entry(Cfr21Entry.CauseEdited, Get(DescriptionType.Verbose) + "." + category + "." + suffix, invariant, invariant2));
		}

		/// <summary>
		/// Equals is called on current, so current must not be null. Range and number overloads
		/// render through the given UI presenter.
		/// </summary>
		public void Compare(string category, IList<Cfr21Entry> items, IRange current, IRange previous, IUiRange presenter, Type view, string propertyName)
		{
			if (current.Equals(previous))
			{
				return;
			}
			string invariant = SummaryHelperInvariant.GetCfr21Text(current, presenter, view, propertyName, out string suffix);
			string invariant2 = SummaryHelperInvariant.GetCfr21Text(previous, presenter, view, propertyName, out suffix);
			items.Add(new Cfr21Entry(Cfr21Entry.CauseEdited, Get(DescriptionType.Verbose) + "." + category + "." + suffix, invariant, invariant2));
		}

		public void Compare(string category, IList<Cfr21Entry> items, INumberWithUnit current, INumberWithUnit previous, IUiNumberWithUnit presenter, Type view, string propertyName)
		{
			if (current.Equals(previous))
			{
				return;
			}
			string invariant = SummaryHelperInvariant.GetCfr21Text(current, presenter, view, propertyName, out string suffix);
			string invariant2 = SummaryHelperInvariant.GetCfr21Text(previous, presenter, view, propertyName, out suffix);
			items.Add(new Cfr21Entry(Cfr21Entry.CauseEdited, Get(DescriptionType.Verbose) + "." + category + "." + suffix, invariant, invariant2));
		}

		/// <summary>
		/// Public entry point. The finalizer sets the flag directly and never reaches this method,
		/// so Disposing is raised only from here.
		/// </summary>
		public void Dispose()
		{
			// Interlocked.Exchange makes Dispose run at most once, even when it is called from
			// several threads.
			if (Interlocked.Exchange(ref m_disposed, 1) != 0)
			{
				return;
			}
			if (this.Disposing != null)
			{
				// Subscribers are told before the children are torn down, so they can still read
				// this action.
				this.Disposing(this, EventArgs.Empty);
			}
			// Suppressing finalization after managed cleanup keeps the finalizer from running
			// Dispose(false) later.
			Dispose(disposeEvenManagedStuff: true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Virtual so subclasses can release their own resources. Overrides should call this base
		/// method to tear down the lists and fields.
		/// </summary>
		protected virtual void Dispose(bool disposeEvenManagedStuff)
		{
			if (disposeEvenManagedStuff)
			{
				if (m_leaves != null)
				{
					// Each list is snapshotted and cleared before its items are disposed. A
					// failure in one child is swallowed so the rest are still disposed.
					List<INode> list = new List<INode>(m_leaves);
					m_leaves.Clear();
					m_leaves = null;
					foreach (INode item in list)
					{
						try
						{
							item.Dispose();
						}
						catch
						{
						}
					}
				}
				if (m_children != null)
				{
					List<IAction> list2 = new List<IAction>(m_children);
					m_children.Clear();
					m_children = null;
					foreach (IAction item2 in list2)
					{
						try
						{
							item2.Dispose();
						}
						catch
						{
						}
					}
				}
				if (m_compoundChildren != null)
				{
					List<IAction> list3 = new List<IAction>(m_compoundChildren);
					m_compoundChildren.Clear();
					m_compoundChildren = null;
					foreach (IAction item3 in list3)
					{
						try
						{
							item3.Dispose();
						}
						catch
						{
						}
					}
				}
				// Backup lists hold references to children that are disposed through the live
				// lists or elsewhere, so they are only cleared.
				if (m_childrenBackup != null)
				{
					m_childrenBackup.Clear();
					m_childrenBackup = null;
				}
				if (m_compoundChildrenBackup != null)
				{
					m_compoundChildrenBackup.Clear();
					m_compoundChildrenBackup = null;
				}
				// After this, any member that reaches the toolbox, data or event adapter fails.
				// The Fire methods and event removers check Disposed to avoid that.
				m_toolbox = null;
				m_parent = null;
				m_compoundMaster = null;
				m_bounds = null;
				m_coreBounds = null;
				m_tag = null;
				ImageManager = null;
				m_state = null;
				m_name = null;
				m_events = null;
				// m_dataBackup and m_instrumentValues stay set, so the Backup properties can still
				// be read after dispose.
				m_data = null;
				m_summaryHelper = null;
			}
		}

		public bool Disposed => m_disposed != 0;

		/// <summary>
		/// The copy comes from CreateNewInstance, so it is built through the constructor and starts
		/// with empty lists before CopyTo fills them.
		/// </summary>
		public virtual object Clone()
		{
			PrometheusAction prometheusAction = CreateNewInstance();
			CopyTo(prometheusAction);
			// A clone keeps the original Guid only when the original sits somewhere under an
			// IMethod. A clone of a detached action gets a fresh Guid from its constructor.
			IAction action = Parent ?? CompoundMaster;
			// Walks up through Parent, and where that is null through CompoundMaster, until an
			// IMethod is found or the chain ends.
			while (action != null)
			{
				if (action is IMethod)
				{
					prometheusAction.Guid = Guid;
					break;
				}
				action = (action.Parent ?? action.CompoundMaster);
			}
			return prometheusAction;
		}

		/// <summary>
		/// Items are added to the target's lists, so the target should be new. Any children it
		/// already had stay beside the cloned ones.
		/// </summary>
		protected void CopyTo(PrometheusAction target)
		{
			target.m_name = m_name;
			// Children, compound children and leaves are deep-cloned, and each clone is re-pointed
			// to the new target. Tag is shared by reference, and the bounds are cloned.
			target.m_state.State = m_state.State;
			// The backup data is copied as well, so a clone reports the same modifications as its
			// source.
			m_data.CopyTo(target.m_data);
			// The child backup lists are not copied, so the target keeps whatever backup lists it
			// already has.
			m_dataBackup.CopyTo(target.m_dataBackup);
			foreach (IAction compoundChild in m_compoundChildren)
			{
				IAction action = (IAction)compoundChild.Clone();
				target.m_compoundChildren.Add(action);
				action.CompoundMaster = target;
			}
			foreach (IAction child in m_children)
			{
				IAction action2 = (IAction)child.Clone();
				target.m_children.Add(action2);
				action2.Parent = target;
			}
			foreach (INode leaf in Leaves)
			{
				INode node = (INode)leaf.Clone();
				target.m_leaves.Add(node);
				node.Parent = target;
			}
			target.m_tag = m_tag;
			target.m_bounds = m_bounds.Clone();
			target.m_coreBounds = m_coreBounds.Clone();
		}

		/// <summary>
		/// Both explicit interface factories route to the abstract one, so subclasses implement a
		/// single method.
		/// </summary>
		INode INode.CreateNewInstance()
		{
			return CreateNewInstance();
		}

		IActivityNode IActivityNode.CreateNewInstance()
		{
			return CreateNewInstance();
		}

		/// <summary>
		/// Resets the action to defaults. The delayed-update scope holds back the events the
		/// destroyed nodes and data changes raise until it is disposed.
		/// </summary>
		public virtual void New()
		{
			using (GetDelayedUpdate())
			{
				// The list is collected first because Toolbox.Destroy may change these lists while
				// they are being walked.
				List<INode> list = new List<INode>();
				list.AddRange(CompoundChildren.OfType<INode>());
				list.AddRange(Children.OfType<INode>());
				list.AddRange(Leaves);
				foreach (INode item in list)
				{
					// Destroying goes through the toolbox instead of Dispose, so the toolbox can
					// also detach each node from this action's lists.
					Toolbox.Destroy(item);
				}
				// Fresh default data that keeps only the current Relevant flags replaces all
				// values. ResetModified then makes the backup equal, so a new action reports no
				// changes.
				new PrometheusActionData(Toolbox, InstrumentValues)
				{
					Relevant = Relevant
				}.CopyTo(m_data);
				// Clearing UserName makes the display name fall back to PublicName, and clearing
				// Id leaves it unset until the next SerializationPrepare.
				Tag = null;
				Id = null;
				UserName = null;
				ResetModified();
			}
		}

		/// <summary>
		/// Both explicit CopyTo forms cast the target. A target that is not a PrometheusAction
		/// throws InvalidCastException.
		/// </summary>
		void INode.CopyTo(INode target)
		{
			CopyTo((PrometheusAction)target);
		}

		void IActivityNode.CopyTo(IActivityNode target)
		{
			CopyTo((PrometheusAction)target);
		}

		public ISignallingList<IAction> CompoundChildren => m_compoundChildren;

		/// <summary>
		/// Only stored. Nothing here reads it, and it is not copied by CopyTo.
		/// </summary>
		public bool Expanded
		{
			get
			{
				return m_expanded;
			}
			set
			{
				m_expanded = value;
			}
		}

		/// <summary>
		/// Linking goes through the toolbox, which decides how this action is attached. The null
		/// third argument leaves that option unset.
		/// </summary>
		public void LinkTo(IAction parentCandidate)
		{
			Toolbox.EstablishLink(parentCandidate, this, default(bool?));
		}

		/// <summary>
		/// Only stores the reference. The parent's Children list is not changed here, so callers
		/// keep the two in step.
		/// </summary>
		public virtual IAction Parent
		{
			get
			{
				return m_parent;
			}
			set
			{
				m_parent = value;
			}
		}

		public virtual ISignallingList<IAction> Children => m_children;

		public virtual ICompoundMaster CompoundMaster
		{
			get
			{
				return m_compoundMaster;
			}
			set
			{
				m_compoundMaster = value;
			}
		}

		public event EventHandler LayoutNeeded
		{
			add
			{
				m_events.Register("LayoutNeeded", value);
			}
			remove
			{
				// Unsubscribing after dispose is ignored, because the event adapter has been
				// released.
				if (!Disposed)
				{
					m_events.Unregister("LayoutNeeded", value);
				}
			}
		}

		/// <summary>
		/// Only real changes raise RefreshNeeded. Setting the same name, or clearing an already
		/// empty custom name, raises nothing.
		/// </summary>
		public string UserName
		{
			get
			{
				return m_name ?? PublicName;
			}
			set
			{
				string text = value;
				// Assigning the public name or an empty string clears the custom name, so UserName
				// falls back to PublicName.
				if (text == PublicName || text == "")
				{
					text = null;
				}
				if (m_name != text)
				{
					m_name = text;
					FireRefreshNeeded();
				}
			}
		}

		/// <summary>
		/// Does nothing after dispose. Callers need no guard of their own.
		/// </summary>
		public void FireLayoutNeeded()
		{
			if (!Disposed)
			{
				m_events.Fire("LayoutNeeded");
			}
		}

		/// <summary>
		/// A typed view of Children through ToType, for callers that only know IActivityNode.
		/// </summary>
		ISignallingList<IActivityNode> IActivityNode.Children => Children.ToType<IActivityNode>();

		public abstract bool CanCollapse();

		public abstract bool CanExpand();

		public abstract bool AcceptsInCompound(IAction orphan);

		public ISignallingList<INode> Leaves => m_leaves;

		public abstract bool CanLinkTo(IAction parentCandidate);

		public IArea CoreBounds => m_coreBounds;

		public IArea Bounds => m_bounds;

		/// <summary>
		/// Bounds and core bounds are replaced by one new area at upperLeft, sized from the image
		/// manager's source size. The image is built lazily on first layout.
		/// </summary>
		public virtual void Layout(IPosition upperLeft)
		{
			if (ImageManager == null)
			{
				ISpan itemSize = Toolbox.ItemSize;
				// The default image is twice the toolbox item width.
				itemSize.Width *= 2m;
				CreateNewImageManager(itemSize);
			}
			_ = ImageManager.SourceSize;
			IArea area2 = Toolbox.CreateArea(upperLeft, ImageManager.SourceSize);
			m_coreBounds = area2;
			// Bounds and core bounds are the same area, which is sized from the image.
			m_bounds = area2;
		}

		/// <summary>
		/// Hit testing goes through the toolbox, which receives this node and the position.
		/// </summary>
		public IActivityNode HitTest(IPosition position)
		{
			return Toolbox.HitTest(this, position);
		}

		/// <summary>
		/// The action paints itself, so painting callers use the same object.
		/// </summary>
		public IPaintForms Painter => this;

		public INodeVisualState State => m_state;

		public event EventHandler ContentChanged
		{
			add
			{
				m_events.Register("ContentChanged", value);
			}
			remove
			{
				if (!Disposed)
				{
					m_events.Unregister("ContentChanged", value);
				}
			}
		}

		public event EventHandler RefreshNeeded
		{
			add
			{
				m_events.Register("RefreshNeeded", value);
			}
			remove
			{
				if (!Disposed)
				{
					m_events.Unregister("RefreshNeeded", value);
				}
			}
		}

		public event PrepareContextMenuEventHandler PrepareContextMenu;

		public bool CanLinkTo(IActivityNode parentCandidate)
		{
			return CanLinkTo(parentCandidate as IAction);
		}

		public virtual void LinkTo(IActivityNode parentCandidate)
		{
			LinkTo((IAction)parentCandidate);
		}

		/// <summary>
		/// cancel is passed by reference, so a handler can stop the menu. With no subscribers the
		/// menu and cancel stay unchanged.
		/// </summary>
		public virtual void OnPrepareContextMenu(IPosition position, IList<IMenuItem> menu, ref bool cancel)
		{
			if (this.PrepareContextMenu != null)
			{
				this.PrepareContextMenu(this, position, menu, ref cancel);
			}
		}

		/// <summary>
		/// ContentChanged always goes with RefreshNeeded, so listeners that only redraw need just
		/// the refresh event.
		/// </summary>
		public void FireContentChanged()
		{
			if (!Disposed)
			{
				m_events.Fire("ContentChanged");
				FireRefreshNeeded();
			}
		}

		public void FireRefreshNeeded()
		{
			if (!Disposed)
			{
				m_events.Fire("RefreshNeeded");
			}
		}

		/// <summary>
		/// Virtual so subclasses can give richer texts. Short, Long, hint and tooltip all return
		/// PublicName here.
		/// </summary>
		public virtual string Get(DescriptionType description)
		{
			switch (description)
			{
			case DescriptionType.Short:
			case DescriptionType.Long:
			case DescriptionType.HintText:
			case DescriptionType.ToolTipText:
				return PublicName;
			case DescriptionType.Verbose:
				// The verbose text appends the Guid in braces, which keeps audit keys unique
				// between actions of the same type.
				return PublicName + Guid.ToString("B", CultureInfo.InvariantCulture);
			default:
				// Any other description type yields an empty string, not an exception.
				return "";
			}
		}

		/// <summary>
		/// The cast means a non-IAction parent throws InvalidCastException, and null passes
		/// through.
		/// </summary>
		IActivityNode INode.Parent
		{
			get
			{
				return Parent;
			}
			set
			{
				Parent = (IAction)value;
			}
		}

		/// <summary>
		/// The property grid edits the subclass's view of this action.
		/// </summary>
		public virtual IParentNode PropertyContent => CoreView;

		public object Tag
		{
			get
			{
				return m_tag;
			}
			set
			{
				m_tag = value;
			}
		}

		public ISignallingList<IAction> ChildrenBackup => m_childrenBackup;

		public ISignallingList<IAction> CompoundChildrenBackup => m_compoundChildrenBackup;

		/// <summary>
		/// Only canned experiments report field changes. The view walks its own fields and the
		/// Cfr21Reporter turns differences into entries in items.
		/// </summary>
		protected virtual void GetModifications(IList<Cfr21Entry> items)
		{
			if (this is ICannedExperiment)
			{
				using (global::Brimerel.MethodEditor.Generic.Reporter.Reporter target = new Cfr21Reporter(items, this))
				{
					CoreView.Inform(target);
				}
			}
		}

		protected virtual void GetStorageStateChildren(Cfr21Entry.Type desired, IList<Cfr21Entry> items, Cfr21Entry.Type reset)
		{
			// Modified, LockedExcept and ReadOnly are evaluated per node and not pushed down.
			// Children are visited only when another type or a reset remains.
			desired &= ~(Cfr21Entry.Type.Modified | Cfr21Entry.Type.LockedExcept | Cfr21Entry.Type.ReadOnly);
			if (desired != 0 || reset != 0)
			{
				foreach (IAction compoundChild in CompoundChildren)
				{
					compoundChild.GetStorageState(desired, items, reset);
				}
				foreach (IAction child in Children)
				{
					child.GetStorageState(desired, items, reset);
				}
				foreach (INode leaf in Leaves)
				{
					leaf.GetStorageState(desired, items, reset);
				}
			}
		}

		/// <summary>
		/// Entry point for storage checks. Missing and Modified entries are produced per node, then
		/// the walk goes on to children, and the reset is applied afterwards.
		/// </summary>
		public virtual void GetStorageState(Cfr21Entry.Type desired, IList<Cfr21Entry> items, Cfr21Entry.Type reset)
		{
			if ((desired & Cfr21Entry.Type.Missing) != 0)
			{
				// A root action without parent or compound master, and any action holding leaves,
				// are reported as missing items.
				if (Parent == null && CompoundMaster == null)
				{
					items.Add(new Cfr21Entry(Cfr21Entry.Type.Missing, "Parent required", Get(DescriptionType.Verbose)));
				}
				if (Leaves.Count > 0)
				{
					items.Add(new Cfr21Entry(Cfr21Entry.Type.Missing, "Leaves detected", Get(DescriptionType.Verbose)));
				}
			}
			// Skipped when items is null, so callers can pass null to only apply a reset.
			if ((desired & Cfr21Entry.Type.Modified) != 0 && items != null)
			{
				GetModifications(items);
			}
			// Children handle their own reset inside this call, so a reset runs from the leaves up
			// before this action makes its own baseline.
			GetStorageStateChildren(desired, items, reset);
			// A Modified reset makes the current data and child lists the new baseline for later
			// change reports.
			if ((reset & Cfr21Entry.Type.Modified) != 0)
			{
				m_data.CopyTo(m_dataBackup);
				m_childrenBackup.Clear();
				foreach (IAction child in m_children)
				{
					m_childrenBackup.Add(child);
				}
				m_compoundChildrenBackup.Clear();
				foreach (IAction compoundChild in m_compoundChildren)
				{
					m_compoundChildrenBackup.Add(compoundChild);
				}
			}
		}

		/// <summary>
		/// Non-canned actions add no text. Verbose mode frames the report with blank lines, and
		/// other modes use the indented reporter with indentionLevel.
		/// </summary>
		public virtual void Summarize(StringBuilder builder, CultureInfo culture, SummaryMode summaryMode, int indentionLevel)
		{
			if (this is ICannedExperiment)
			{
				if (summaryMode == SummaryMode.Verbose)
				{
					builder.AppendLine();
					using (global::Brimerel.MethodEditor.Generic.Reporter.Reporter target = new SummaryReporter(builder, culture, Toolbox, this))
					{
						CoreView.Inform(target);
					}
					builder.AppendLine();
				}
				else
				{
					using (global::Brimerel.MethodEditor.Generic.Reporter.Reporter target2 = new ChromeleonReporter(builder, culture, Toolbox, this, indentionLevel))
					{
						CoreView.Inform(target2);
					}
				}
			}
		}

		/// <summary>
		/// The returned object holds back events until it is disposed, so it must be used in a
		/// using block, as New does.
		/// </summary>
		public IDisposable GetDelayedUpdate()
		{
			// Throws once disposed, because the event adapter is gone.
			if (Disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
			return m_events.GetDelayedUpdate();
		}

		/// <summary>
		/// Null until Layout or PaintIcon creates one. Set to null on dispose.
		/// </summary>
		protected IImageManager ImageManager
		{
			get
			{
				return m_imageManager;
			}
			set
			{
				m_imageManager = value;
			}
		}

		/// <summary>
		/// Each Add overload tests relevance with any matching bit, unlike IsRelevant, which needs
		/// all bits. This matters only when element holds several flags.
		/// </summary>
		protected void Add(IList<ISerializationObject> list, PrometheusElements element, int value, string name, ISerializationAttributes unit)
		{
			// An element is written only when its flag is relevant for this action, so irrelevant
			// fields are missing from the XML. On load they then keep their current values.
			if ((m_data.Relevant & element) != 0)
			{
				list.Add(m_toolbox.SerializeToolbox.Encapsulate(name, value, unit));
			}
		}

		protected void Add(IList<ISerializationObject> list, PrometheusElements element, decimal value, string name, ISerializationAttributes unit)
		{
			if ((m_data.Relevant & element) != 0)
			{
				list.Add(m_toolbox.SerializeToolbox.Encapsulate(name, value, unit));
			}
		}

		protected void Add(IList<ISerializationObject> list, PrometheusElements element, decimal? value, string name, ISerializationAttributes unit)
		{
			if ((m_data.Relevant & element) != 0)
			{
				list.Add(m_toolbox.SerializeToolbox.Encapsulate(name, value, unit));
			}
		}

		protected void Add(IList<ISerializationObject> list, PrometheusElements element, string value, string name, ISerializationAttributes unit)
		{
			if ((m_data.Relevant & element) != 0)
			{
				list.Add(m_toolbox.SerializeToolbox.Encapsulate(name, value, unit));
			}
		}

		/// <summary>
		/// Each Unit property builds its attribute set once from the SerializeToolbox of the first
		/// instance that asks.
		/// </summary>
		protected ISerializationAttributes UnitMinutes
		{
			get
			{
				// The unit caches are static and built once from the first instance's toolbox, so
				// all instances share them.
				if (m_unitMinutes == null)
				{
					m_unitMinutes = m_toolbox.SerializeToolbox.Unit("min");
				}
				return m_unitMinutes;
			}
		}

		protected ISerializationAttributes UnitMilliseconds
		{
			get
			{
				if (m_unitMilliseconds == null)
				{
					m_unitMilliseconds = m_toolbox.SerializeToolbox.Unit("ms");
				}
				return m_unitMilliseconds;
			}
		}

		protected ISerializationAttributes UnitSeconds
		{
			get
			{
				if (m_unitSeconds == null)
				{
					m_unitSeconds = m_toolbox.SerializeToolbox.Unit("s");
				}
				return m_unitSeconds;
			}
		}

		protected ISerializationAttributes UnitMz
		{
			get
			{
				if (m_unitMz == null)
				{
					m_unitMz = m_toolbox.SerializeToolbox.Unit("m/z");
				}
				return m_unitMz;
			}
		}

		protected ISerializationAttributes UnitSourceEnergy
		{
			get
			{
				if (m_unitSourceEnergy == null)
				{
					m_unitSourceEnergy = m_toolbox.SerializeToolbox.Unit("eV");
				}
				return m_unitSourceEnergy;
			}
		}

		/// <summary>
		/// Carries the eV unit plus an absolute energy type. Serialize picks it for Ce and FixedCe
		/// energies, and on load the eV unit makes a non-fixed default type FixedCe.
		/// </summary>
		protected ISerializationAttributes UnitEnergyTypeAbsolute
		{
			get
			{
				if (m_unitEnergyTypeAbsolute == null)
				{
					m_unitEnergyTypeAbsolute = m_toolbox.SerializeToolbox.Unit("eV");
					// A shared static object is modified here, but only once when it is created.
					m_unitEnergyTypeAbsolute.Add("EnergyType", "absolute");
				}
				return m_unitEnergyTypeAbsolute;
			}
		}

		/// <summary>
		/// Holds only the energy type and no unit attribute, so a value written with it reads back
		/// through the branch of DeserializeValues that finds no unit.
		/// </summary>
		protected ISerializationAttributes UnitEnergyTypeNormalized
		{
			get
			{
				if (m_unitEnergyTypeNormalized == null)
				{
					m_unitEnergyTypeNormalized = m_toolbox.SerializeToolbox.CreateEmptyAttributes();
					m_unitEnergyTypeNormalized.Add("EnergyType", "normalized");
				}
				return m_unitEnergyTypeNormalized;
			}
		}

		protected ISerializationAttributes UnitPercent
		{
			get
			{
				if (m_unitPercent == null)
				{
					m_unitPercent = m_toolbox.SerializeToolbox.Unit("%");
				}
				return m_unitPercent;
			}
		}

		/// <summary>
		/// Unit lists are likewise built once and shared. Each entry converts a value written in
		/// that unit into the list's base unit when it is read.
		/// </summary>
		protected IList<IUnit> UnitsTimeToMinutes
		{
			get
			{
				if (m_unitsTimeToMinutes == null)
				{
					IList<IUnit> list = m_toolbox.CreateUnitList("min");
					// Each factor converts one unit into the list's base unit. Example: 1 s is
					// 1/60 min, and 1 h is 60 min.
					list.Add(m_toolbox.CreateUnit("s", 0.0166666666666666666666666667m, StringComparison.InvariantCultureIgnoreCase));
					list.Add(m_toolbox.CreateUnit("h", 60, StringComparison.InvariantCultureIgnoreCase));
					m_unitsTimeToMinutes = list;
				}
				return m_unitsTimeToMinutes;
			}
		}

		/// <summary>
		/// Example: a stored 2 min reads as 120 s, and 500 ms reads as 0.5 s.
		/// </summary>
		protected IList<IUnit> UnitsTimeToSeconds
		{
			get
			{
				if (m_unitsTimeToSeconds == null)
				{
					IList<IUnit> list = m_toolbox.CreateUnitList("s");
					list.Add(m_toolbox.CreateUnit("ms", 0.001m, StringComparison.InvariantCultureIgnoreCase));
					list.Add(m_toolbox.CreateUnit("min", 60, StringComparison.InvariantCultureIgnoreCase));
					list.Add(m_toolbox.CreateUnit("h", 3600, StringComparison.InvariantCultureIgnoreCase));
					m_unitsTimeToSeconds = list;
				}
				return m_unitsTimeToSeconds;
			}
		}

		/// <summary>
		/// Example: a stored 0.05 s reads as 50 ms.
		/// </summary>
		protected IList<IUnit> UnitsTimeToMilliseconds
		{
			get
			{
				if (m_unitsTimeToMilliseconds == null)
				{
					IList<IUnit> list = m_toolbox.CreateUnitList("ms");
					list.Add(m_toolbox.CreateUnit("s", 1000, StringComparison.InvariantCultureIgnoreCase));
					m_unitsTimeToMilliseconds = list;
				}
				return m_unitsTimeToMilliseconds;
			}
		}

		/// <summary>
		/// Holds only the m/z base unit, so no unit conversion applies to masses.
		/// </summary>
		protected IList<IUnit> UnitsMz
		{
			get
			{
				if (m_unitsMz == null)
				{
					m_unitsMz = m_toolbox.CreateUnitList("m/z");
				}
				return m_unitsMz;
			}
		}

		/// <summary>
		/// Built as a plain list with factor one for eV and for no unit, so a unitless value and an
		/// eV value read the same.
		/// </summary>
		protected IList<IUnit> UnitsEnergy
		{
			get
			{
				if (m_unitsEnergy == null)
				{
					m_unitsEnergy = new List<IUnit>
					{
						Toolbox.CreateUnit("eV", decimal.One, StringComparison.InvariantCultureIgnoreCase),
						Toolbox.CreateUnit("", decimal.One, StringComparison.InvariantCultureIgnoreCase)
					};
				}
				return m_unitsEnergy;
			}
		}

		protected IList<IUnit> UnitsPercent
		{
			get
			{
				if (m_unitsPercent == null)
				{
					IList<IUnit> list = m_toolbox.CreateUnitList("%");
					// A unitless value is scaled by 100 into percent. Example: 0.2 becomes 20 %.
					list.Add(m_toolbox.CreateUnit("", 100, StringComparison.InvariantCultureIgnoreCase));
					m_unitsPercent = list;
				}
				return m_unitsPercent;
			}
		}

		/// <summary>
		/// The average becomes the main Fragmentation_HCD value and the text becomes
		/// Stepped_HCD_factors. ParseSteppedCollisionEnergyFactors reverses this on load.
		/// </summary>
		protected string GetSteppedCollisionFactors(IList<decimal> value, out decimal? averageValue)
		{
			if (value.Count == 0)
			{
				averageValue = null;
				return null;
			}
			if (value.Count == 1)
			{
				averageValue = value[0];
				return null;
			}
			// The average is written as the main HCD energy, and each step is written as its ratio
			// to that average. Example: 20, 30 and 40 give an average of 30 and factors 0.666…, 1
			// and 1.333…. An empty list yields neither value, and a single value yields only the
			// average.
			decimal average = value.Average();
			averageValue = average;
			// The values are formatted with the invariant culture so the text reads back the same
			// on any machine locale. A zero average would throw a division by zero.
			return "[" + string.Join(CultureInfo.InvariantCulture.TextInfo.ListSeparator + " ", value.Select((decimal n) => (n / average).ToString("G", NumberFormatInfo.InvariantInfo)).ToArray()) + "]";
		}

		/// <summary>
		/// The limits depend on the mode, so the same number can clamp differently for Ce and Nce
		/// energies.
		/// </summary>
		private decimal CheckedHcdEnergy(decimal value, CollisionEnergyMode? mode = null)
		{
			// An energy of 0 means no HCD (the full scans), so it is not clamped into the HCD range.
			if (MustCheck(PrometheusElements.HcdEnergy) && value != 0)
			{
				decimal collisionEnergyMinimum = m_instrumentValues.GetCollisionEnergyMinimum(mode ?? m_instrumentValues.CollisionEnergyModeDefault);
				// Clamping uses the limits of the given mode, or the instrument default mode when
				// none is given.
				value = Math.Min(m_instrumentValues.GetCollisionEnergyMaximum(mode ?? m_instrumentValues.CollisionEnergyModeDefault), Math.Max(collisionEnergyMinimum, value));
			}
			// The energy is always rounded to one decimal, even when it is not clamped.
			value = Math.Round(value, 1);
			return value;
		}

		protected CollisionEnergies ParseSteppedCollisionEnergyFactors(string optCollisionEnergyFactors, decimal hcdEnergy, CollisionEnergies.EnergyType hcdType)
		{
			// Fixed and plain Ce types use the Ce limits. Every other type uses the Nce limits.
			CollisionEnergyMode mode = (hcdType == CollisionEnergies.EnergyType.FixedCe || hcdType == CollisionEnergies.EnergyType.Ce) ? CollisionEnergyMode.Ce : CollisionEnergyMode.Nce;
			if (optCollisionEnergyFactors == null)
			{
				// Without a factor text, the single energy is checked and rounded and keeps the
				// file's energy type.
				return new CollisionEnergies(new decimal[1] { CheckedHcdEnergy(hcdEnergy, mode) }, hcdType);
			}
			// The factors in the file are ratios to hcdEnergy, so the instrument energy limits are
			// divided by hcdEnergy to bound them. Example: with limits 10 to 200 and an energy of
			// 40, factors may range from 0.25 to 5. A zero hcdEnergy divides by zero here.
			decimal min = m_instrumentValues.GetCollisionEnergyMinimum(mode) / hcdEnergy;
			decimal max = m_instrumentValues.GetCollisionEnergyMaximum(mode) / hcdEnergy;
			// The literal 28 is passed through to the converter unchanged.
			CollisionEnergies factors = CollisionEnergyConverter.FromInvariantString(optCollisionEnergyFactors, min, max, 28, null, hcdType);
			// If no factor survives parsing, a default energy set from InstrumentValues is
			// returned instead of an empty list.
			if (factors.Count == 0)
			{
				return new CollisionEnergies(InstrumentValues, null);
			}
			// The result keeps the type the converter returned with the factors, which can differ
			// from hcdType.
			CollisionEnergies energies = new CollisionEnergies(null, factors.Type);
			for (int i = 0; i < factors.Count; i++)
			{
				// Each factor is turned back into an absolute energy, clamped when HcdEnergy is
				// checked, and rounded to one decimal. Example: a factor of 1.25 times an energy
				// of 30 gives 37.5.
				energies.Add(CheckedHcdEnergy(factors[i] * hcdEnergy, mode));
			}
			return energies;
		}

		/// <summary>
		/// A null input also returns null, so callers supply their own default through a
		/// null-coalescing test.
		/// </summary>
		protected bool? ParseOnOff(string optOnOff, string name)
		{
			if (optOnOff != null)
			{
				switch (optOnOff.ToLowerInvariant().Trim())
				{
				// Whitespace-only text counts as unset. The comparison ignores case and
				// surrounding spaces.
				case "":
					return null;
				case "on":
				case "yes":
				case "true":
					return true;
				case "off":
				case "no":
				case "false":
					return false;
				default:
					// Any other text fails the whole load.
					throw new SerializationException("Element " + name + " is expected to be a boolean.");
				}
			}
			return null;
		}

		/// <summary>
		/// The value is converted to the base unit through units before the relevance and clamping
		/// tests.
		/// </summary>
		protected decimal DeserializeValue(ISerializationDictionary values, PrometheusElements element, string xmlName, IList<IUnit> units, decimal min, decimal max, decimal backupValue, params decimal[] specialValues)
		{
			decimal? opt = values.OptRetrieveDecimal(xmlName, out ISerializationAttributes attributes, units);
			if (opt.HasValue && IsRelevant(element))
			{
				// Values listed in specialValues bypass clamping, so sentinel values such as
				// DdFirstMassOff survive a load even though they lie outside min and max.
				if (MustCheck(element) && !specialValues.Contains(opt.Value))
				{
					return Math.Min(max, Math.Max(min, opt.Value));
				}
				return opt.Value;
			}
			// An absent or irrelevant element returns backupValue, which callers pass as the
			// current value, so the property stays unchanged.
			return backupValue;
		}

		/// <summary>
		/// Same rules as the decimal overload, with OptRetrieveInt doing the read.
		/// </summary>
		protected int DeserializeValue(ISerializationDictionary values, PrometheusElements element, string xmlName, IList<IUnit> units, int min, int max, int backupValue, params int[] specialValues)
		{
			int? opt = values.OptRetrieveInt(xmlName, out ISerializationAttributes attributes, units);
			if (opt.HasValue && IsRelevant(element))
			{
				if (MustCheck(element) && !specialValues.Contains(opt.Value))
				{
					return Math.Min(max, Math.Max(min, opt.Value));
				}
				return opt.Value;
			}
			return backupValue;
		}

		protected int DeserializeFlag01(ISerializationDictionary values, PrometheusElements element, string xmlName, int backupValue)
		{
			// Flag fields are clamped to 0..1 when checked. Example: a stored 3 loads as 1.
			return DeserializeValue(values, element, xmlName, null, 0, 1, backupValue);
		}

		/// <summary>
		/// Runs before Serialize to number the whole tree from one shared counter. Compound
		/// children, then children, then leaves, each take values in that order.
		/// </summary>
		public virtual void SerializationPrepare(ICounter counter)
		{
			// Each action takes the next counter value as its Id before its children do, so ids
			// follow a parent-first, depth-first order.
			int id = counter.GetNext();
			Id = id.ToString(NumberFormatInfo.InvariantInfo);
			if (InheritParentsMasterId)
			{
				PrometheusAction prometheusAction = Parent as PrometheusAction;
				if (prometheusAction == null)
				{
					prometheusAction = (CompoundMaster as PrometheusAction);
				}
				// A MasterId of -1 on the parent counts as unset. The action then uses its own
				// counter value instead of inheriting.
				if (prometheusAction != null && prometheusAction.MasterId != -1)
				{
					id = prometheusAction.MasterId;
				}
			}
			MasterId = id;
			foreach (IAction compoundChild in CompoundChildren)
			{
				ISerialization serialization = (ISerialization)compoundChild;
				// Children are prepared after this action's MasterId is set, because a child that
				// inherits reads the parent's MasterId during its own preparation.
				serialization.SerializationPrepare(counter);
				((PrometheusAction)serialization).Runtime.Set(Runtime);
			}
			foreach (IAction child in Children)
			{
				ISerialization serialization2 = (ISerialization)child;
				serialization2.SerializationPrepare(counter);
				((PrometheusAction)serialization2).Runtime.Set(Runtime);
			}
			foreach (INode leaf in Leaves)
			{
				((ISerialization)leaf).SerializationPrepare(counter);
			}
		}

		/// <summary>
		/// Writes one element for this action with a guid attribute and then fills it with the
		/// value list. SerializationPrepare should run first so Id and MasterId are current.
		/// </summary>
		public virtual XmlNode Serialize(XmlNode parent)
		{
			ISerializeToolbox serializeToolbox = Toolbox.SerializeToolbox;
			ISerializationAttributes serializationAttributes = serializeToolbox.CreateEmptyAttributes();
			// The D format gives the hyphenated form, which FinishDeserialization parses back on
			// load.
			serializationAttributes["guid"] = Guid.ToString("D");
			// The first toolbox call creates the element for this action under parent. The second
			// call at the end appends the collected values to it.
			XmlNode xmlNode = serializeToolbox.Serialize(parent, this, serializationAttributes);
			IList<ISerializationObject> list = new List<ISerializationObject>();
			// Actions under a segment or template write no runtime. Otherwise a start of zero and
			// an end at or beyond MethodTimeMaximum are left out, so only non-default bounds are
			// stored.
			if (!(Parent != null && (Parent is ISegment || Parent is ITemplate)))
			{
				if (Runtime.Start != Decimal.Zero)
				{
					Add(list, PrometheusElements.Runtime, Runtime.Start, "Start", UnitMinutes);
				}
				if (Runtime.End < InstrumentValues.MethodTimeMaximum)
				{
					Add(list, PrometheusElements.Runtime, Runtime.End, "End", UnitMinutes);
				}
			}
			Add(list, PrometheusElements.MassRange, MassRange.Start, "First_mass", UnitMz);
			Add(list, PrometheusElements.MassRange, MassRange.End, "Last_mass", UnitMz);
			Add(list, PrometheusElements.IsolationRange, IsolationRange.Start, "Isolation_low", UnitMz);
			Add(list, PrometheusElements.IsolationRange, IsolationRange.End, "Isolation_high", UnitMz);
			if (IsolationOffset != 0m)
			{
				Add(list, PrometheusElements.IsolationOffset, IsolationOffset, "Isolation_offset", UnitMz);
			}
			// Resolution and AGC target carry no unit, and the load side reads them as plain ints.
			Add(list, PrometheusElements.Resolution, Resolution, "Resolution", null);
			Add(list, PrometheusElements.AgcTarget, AgcTarget, "AGC_target", null);
			decimal? averageValue;
			string steppedCollisionFactors = GetSteppedCollisionFactors(HcdEnergies, out averageValue);
			// HCD energy is written only when the list is non-empty. It carries an "eV" absolute
			// unit for Ce types and a normalized attribute otherwise, which is what
			// DeserializeValues inspects through the "unit" attribute.
			if (averageValue.HasValue)
			{
				Add(list, PrometheusElements.HcdEnergy, averageValue, "Fragmentation_HCD", (HcdEnergies.Type == CollisionEnergies.EnergyType.FixedCe || HcdEnergies.Type == CollisionEnergies.EnergyType.Ce) ? UnitEnergyTypeAbsolute : UnitEnergyTypeNormalized);
			}
			if (SourceEnergy.HasValue)
			{
				Add(list, PrometheusElements.SourceEnergy, SourceEnergy, "Fragmentation_Source", UnitSourceEnergy);
			}
			// Polarity is written as its integer value in invariant text.
			Add(list, PrometheusElements.Polarity, ((int)Polarity).ToString(NumberFormatInfo.InvariantInfo), "Polarity", null);
			// MasterId is written as set by SerializationPrepare, so a parent-inherited value
			// appears as the same number in parent and child.
			Add(list, PrometheusElements.MasterId, MasterId, "Master_id", null);
			Add(list, PrometheusElements.MaxInjectTime, MaxInjectTime, "Max_inject_time", UnitMilliseconds);
			Add(list, PrometheusElements.Microscans, Microscans, "Microscans", null);
			// The factors element appears only for two or more energies, because
			// GetSteppedCollisionFactors returns null for zero or one.
			if (!string.IsNullOrEmpty(steppedCollisionFactors))
			{
				Add(list, PrometheusElements.SteppedCollisionEnergy, steppedCollisionFactors, "Stepped_HCD_factors", null);
			}
			Add(list, PrometheusElements.Loop_Count, Loop_Count, "Repeat_count", null);
			Add(list, PrometheusElements.MsxCount, MsxCount, "Depend_count", null);
			Add(list, PrometheusElements.MsxCountSuggestion, MsxCountSuggestion, "Depend_count_suggestion", null);
			Add(list, PrometheusElements.UnderfillRatio, UnderfillRatio, "Underfill_ratio", UnitPercent);
			Add(list, PrometheusElements.DefaultChargeState, DefaultChargeState, "Default_charge_state", null);
			Add(list, PrometheusElements.IntensityThresholdMinimum, IntensityThresholdMinimum, "Intensity_threshold_min", null);
			Add(list, PrometheusElements.IntensityThresholdMaximum, IntensityThresholdMaximum, "Intensity_threshold_max", null);
			Add(list, PrometheusElements.LcHoldoff, LcHoldoff.Start, "DD_LC_min_holdoff_s", UnitSeconds);
			Add(list, PrometheusElements.LcHoldoff, LcHoldoff.End, "DD_LC_max_holdoff_s", UnitSeconds);
			Add(list, PrometheusElements.IsotopicPattern, IsotopicPattern, "Isopattern_enable", null);
			Add(list, PrometheusElements.Tags, Tags, "Mass_tag_enable", null);
			Add(list, PrometheusElements.ProductIons, ProductIons, "ProductIons_enable", null);
			Add(list, PrometheusElements.Inclusion, Inclusion, "DD_include_id", null);
			Add(list, PrometheusElements.Exclusion, Exclusion, "DD_exclude_id", null);
			Add(list, PrometheusElements.ExcludeIsotopes, ExcludeIsotopes, "DD_exclude_isotopes", null);
			Add(list, PrometheusElements.DynamicExclusion, DynamicExclusion, "DD_dyn_exclusion_sec", UnitSeconds);
			Add(list, PrometheusElements.ChargeExclusionMask, ChargeExclusionMask, "DD_charge_exclusion_mask", null);
			Add(list, PrometheusElements.DdFirstMass, DdFirstMass, "DD_first_mass", UnitMz);
			Add(list, PrometheusElements.PickOtherIfIdle, PickOtherIfIdle, "DD_pick_others_if_idle", null);
			// Enum values are written as their int values, so reordering PeptideMatchType or
			// SpectrumDataType would change how existing files load.
			Add(list, PrometheusElements.RequirePeptideIsodistance, (int)RequirePeptideIsodistance, "DD_reqire_peptide_isodist", null);
			Add(list, PrometheusElements.DdMasterId, DdMasterId, "DD_master_id", null);
			Add(list, PrometheusElements.MwInsteadOfMz, MwInsteadOfMz, "DD_uses_MW_not_mz", null);
			Add(list, PrometheusElements.DdCompareId, DdCompareId, "DD_compare_id", null);
			Add(list, PrometheusElements.NeutralLoss, NeutralLoss, "Neutral_loss_enable", null);
			Add(list, PrometheusElements.SpectrumDataType, (int)SpectrumDataType, "Spectrum_data_type", null);
			Add(list, PrometheusElements.TargetSorting, TargetSorting, "Inclusion_list_sorting", null);
			Add(list, PrometheusElements.MsxIsochronousInjections, MsxIsochronousInjections, "Isochronous_MSX_injections", null);
			Add(list, PrometheusElements.AutoMsxDetectMassRange, AutoMsxDetectMassRange, "Auto_MSX_DetectMassRange", null);
			// Text encodings here must match the parsing cases in DeserializeValues, or files
			// written by this method fail to load.
			Add(list, PrometheusElements.MultipleChargeStates, (MultipleChargeStates == MultipleChargeStatesType.All) ? "all" : "most_intense", "DD_multiple_charge_states", null);
			Add(list, PrometheusElements.DynamicRt, (DynamicRt == OnOffType.On) ? "on" : "off", "DD_LC_dynamic_RT", null);
			// Every value other than APD is written as "Classic".
			Add(list, PrometheusElements.ChargeDetectionAlgorithm, (ChargeDetectionAlgorithm != ChargeDetectionAlgorithmType.APD) ? "Classic" : "APD", "Charge_Detection_Algorithm", null);
			Add(list, PrometheusElements.DesolvationVoltage, DesolvationVoltage, "IST_desolvation_voltage", null);
			serializeToolbox.Serialize(xmlNode, list);
			return xmlNode;
		}

		/// <summary>
		/// Built from the instrument's method name and the subclass's XmlName, joined by a dot.
		/// </summary>
		public string FullInternalName => InstrumentValues.InstrumentNameMethod + "." + XmlName;

		/// <summary>
		/// Set to the counter value by SerializationPrepare and cleared by New. Nothing in this
		/// class reads it back.
		/// </summary>
		public string Id
		{
			get
			{
				return m_id;
			}
			set
			{
				m_id = value;
			}
		}

		/// <summary>
		/// Order matters: each range start is set before its end, because the checked end is raised
		/// to at least the new start. AgcTarget is read before Underfill_ratio, so the stored ratio
		/// wins.
		/// </summary>
		protected virtual void DeserializeValues(ISerializationDictionary values)
		{
			PrometheusElements element = PrometheusElements.Runtime;
			decimal? start = values.OptRetrieveDecimal("Start", out ISerializationAttributes attributes, UnitsTimeToMinutes);
			if (start.HasValue && IsRelevant(element))
			{
				// Example: with MethodTimeMaximum at 60, a stored start of -1 loads as 0 and a
				// start of 75 loads as 60 when checked.
				Runtime.Start = (MustCheck(element) ? Math.Max(Decimal.Zero, Math.Min(start.Value, InstrumentValues.MethodTimeMaximum)) : start.Value);
			}
			decimal? end = values.OptRetrieveDecimal("End", out attributes, UnitsTimeToMinutes);
			if (end.HasValue && IsRelevant(element))
			{
				// Example: a start of 5 and a stored end of 3 load as an end of 5 when checked.
				Runtime.End = (MustCheck(element) ? Math.Min(InstrumentValues.MethodTimeMaximum, Math.Max(Runtime.Start, end.Value)) : end.Value);
			}
			element = PrometheusElements.MassRange;
			decimal? firstMass = values.OptRetrieveDecimal("First_mass", out attributes, UnitsMz);
			if (firstMass.HasValue && IsRelevant(element))
			{
				MassRange.Start = (MustCheck(element) ? Math.Max(InstrumentValues.MassRangeMinimum, Math.Min(firstMass.Value, InstrumentValues.MassRangeMaximum)) : firstMass.Value);
			}
			decimal? lastMass = values.OptRetrieveDecimal("Last_mass", out attributes, UnitsMz);
			if (lastMass.HasValue && IsRelevant(element))
			{
				MassRange.End = (MustCheck(element) ? Math.Min(InstrumentValues.MassRangeMaximum, Math.Max(MassRange.Start, lastMass.Value)) : lastMass.Value);
			}
			element = PrometheusElements.IsolationRange;
			decimal? isolationLow = values.OptRetrieveDecimal("Isolation_low", out attributes, UnitsMz);
			if (isolationLow.HasValue && IsRelevant(element))
			{
				IsolationRange.Start = (MustCheck(element) ? Math.Max(InstrumentValues.MassRangeMinimum, Math.Min(isolationLow.Value, InstrumentValues.MassRangeMaximum)) : isolationLow.Value);
			}
			decimal? isolationHigh = values.OptRetrieveDecimal("Isolation_high", out attributes, UnitsMz);
			if (isolationHigh.HasValue && IsRelevant(element))
			{
				IsolationRange.End = (MustCheck(element) ? Math.Min(InstrumentValues.MassRangeMaximum, Math.Max(IsolationRange.Start, isolationHigh.Value)) : isolationHigh.Value);
			}
			element = PrometheusElements.Resolution;
			int? number = values.OptRetrieveInt("Resolution", out attributes, null);
			if (number.HasValue && IsRelevant(element))
			{
				// When checked, the stored resolution is replaced by the entry at the index
				// FindResolution returns, so only values from the instrument's list can load.
				Resolution = (MustCheck(element) ? InstrumentValues.ResolutionValues[InstrumentValues.FindResolution(number.Value)] : number.Value);
			}
			element = PrometheusElements.AgcTarget;
			number = values.OptRetrieveInt("AGC_target", out attributes, null);
			if (number.HasValue && IsRelevant(element))
			{
				// Snaps to the instrument's AGC table like resolution. The AgcTarget setter also
				// rewrites the underfill ratio, which the Underfill_ratio read below can replace.
				AgcTarget = (MustCheck(element) ? InstrumentValues.AgcTargetValues[InstrumentValues.FindAgcTarget(number.Value)] : number.Value);
			}
			element = PrometheusElements.HcdEnergy;
			// This value is only kept here. It is applied after Stepped_HCD_factors is read
			// further down, because both values are needed to rebuild HcdEnergies.
			decimal? energy = values.OptRetrieveDecimal("Fragmentation_HCD", out attributes, null);
			// The energy type starts from the instrument default. A "unit" attribute of "eV" turns
			// a non-fixed default into FixedCe, and any other unit turns it into FixedNce. Without
			// a unit attribute, Nce and Ce both become Nce. Fixed defaults are never changed.
			CollisionEnergies.EnergyType energyType = CollisionEnergyConverter.CalculateDefaultEnergyType(InstrumentValues);
			if (attributes.TryGetValue("unit", out string text))
			{
				switch (energyType)
				{
				case CollisionEnergies.EnergyType.Nce:
				case CollisionEnergies.EnergyType.Ce:
					energyType = ((text == "eV") ? CollisionEnergies.EnergyType.FixedCe : CollisionEnergies.EnergyType.FixedNce);
					break;
				case CollisionEnergies.EnergyType.FixedNce:
				case CollisionEnergies.EnergyType.FixedCe:
					break;
				}
			}
			else
			{
				switch (energyType)
				{
				case CollisionEnergies.EnergyType.Nce:
				case CollisionEnergies.EnergyType.Ce:
					energyType = CollisionEnergies.EnergyType.Nce;
					break;
				case CollisionEnergies.EnergyType.FixedNce:
				case CollisionEnergies.EnergyType.FixedCe:
					break;
				}
			}
			element = PrometheusElements.SourceEnergy;
			decimal? sourceEnergy = values.OptRetrieveDecimal("Fragmentation_Source", out attributes, null);
			if (sourceEnergy.HasValue && IsRelevant(element))
			{
				SourceEnergy = (MustCheck(element) ? Math.Min(InstrumentValues.SourceCidSketchMaximum, Math.Max(InstrumentValues.SourceCidSketchMinimum, sourceEnergy.Value)) : sourceEnergy.Value);
			}
			else
			{
				// Unlike most fields, a missing or irrelevant source energy clears the value to
				// null instead of keeping it.
				SourceEnergy = null;
			}
			element = PrometheusElements.Polarity;
			text = values.OptRetrieveString("Polarity", out attributes);
			if (text != null && IsRelevant(PrometheusElements.Polarity))
			{
				// Only Positive and Negative are taken from the file. Any other parsed polarity
				// leaves the current value unchanged.
				switch (InstrumentValues.ParsePolarity(text))
				{
				case (int)InstrumentPolarity.Positive:
					Polarity = InstrumentPolarity.Positive;
					break;
				case (int)InstrumentPolarity.Negative:
					Polarity = InstrumentPolarity.Negative;
					break;
				}
			}
			element = PrometheusElements.MasterId;
			number = values.OptRetrieveInt("Master_id", out attributes, null);
			// MasterId is taken exactly as stored, without clamping.
			if (number.HasValue && IsRelevant(PrometheusElements.MasterId))
			{
				MasterId = number.Value;
			}
			// The bounds come from the virtual limit properties, so a subclass can narrow the load
			// range by overriding them.
			MaxInjectTime = DeserializeValue(values, PrometheusElements.MaxInjectTime, "Max_inject_time", UnitsTimeToMilliseconds, MaxInjectTimeMinimum, MaxInjectTimeMaximum, MaxInjectTime);
			Microscans = DeserializeValue(values, PrometheusElements.Microscans, "Microscans", null, 1, InstrumentValues.MicroscansMaximum, Microscans);
			element = PrometheusElements.SteppedCollisionEnergy;
			text = values.OptRetrieveString("Stepped_HCD_factors", out attributes);
			// HcdEnergies is rebuilt only when Fragmentation_HCD is present and relevant.
			// Otherwise it becomes an empty set, so a file without the element clears any previous
			// energies.
			if (energy.HasValue && IsRelevant(PrometheusElements.HcdEnergy))
			{
				if (IsRelevant(element))
				{
					HcdEnergies = ParseSteppedCollisionEnergyFactors(text, energy.Value, energyType);
				}
				else
				{
					CollisionEnergyMode mode = (energyType == CollisionEnergies.EnergyType.FixedCe || energyType == CollisionEnergies.EnergyType.Ce) ? CollisionEnergyMode.Ce : CollisionEnergyMode.Nce;
					HcdEnergies = new CollisionEnergies(new decimal[1] { CheckedHcdEnergy(energy.Value, mode) }, energyType);
				}
			}
			else
			{
				// The empty set still takes its defaults from InstrumentValues, unlike the null
				// instrument values used for a parsed set.
				HcdEnergies = new CollisionEnergies(InstrumentValues, new decimal[0]);
			}
			Loop_Count = DeserializeValue(values, PrometheusElements.Loop_Count, "Repeat_count", null, 1, InstrumentValues.Loop_CountMaximum, Loop_Count);
			MsxCount = DeserializeValue(values, PrometheusElements.MsxCount, "Depend_count", null, MsxCountMinimum, MsxCountMaximum, MsxCount);
			MsxCountSuggestion = DeserializeValue(values, PrometheusElements.MsxCountSuggestion, "Depend_count_suggestion", null, MsxCountSuggestionMinimum, MsxCountSuggestionMaximum, MsxCountSuggestion);
			// Read after AgcTarget, so a stored ratio replaces the one the AgcTarget setter
			// computed.
			UnderfillRatio = DeserializeValue(values, PrometheusElements.UnderfillRatio, "Underfill_ratio", UnitsPercent, UnderfillMinimum, InstrumentValues.UnderfillMaximum, UnderfillRatio);
			DefaultChargeState = DeserializeValue(values, PrometheusElements.DefaultChargeState, "Default_charge_state", null, 1, InstrumentValues.DefaultChargeStateMaximum, DefaultChargeState);
			IntensityThresholdMinimum = DeserializeValue(values, PrometheusElements.IntensityThresholdMinimum, "Intensity_threshold_min", null, 0m, InstrumentValues.IntensityThresholdUpperMaximum, IntensityThresholdMinimum);
			IntensityThresholdMaximum = DeserializeValue(values, PrometheusElements.IntensityThresholdMaximum, "Intensity_threshold_max", null, 0m, InstrumentValues.IntensityThresholdUpperMaximum, IntensityThresholdMaximum);
			element = PrometheusElements.LcHoldoff;
			decimal? minHoldoff = values.OptRetrieveDecimal("DD_LC_min_holdoff_s", out attributes, UnitsTimeToSeconds);
			decimal? maxHoldoff = values.OptRetrieveDecimal("DD_LC_max_holdoff_s", out attributes, UnitsTimeToSeconds);
			// Both holdoff bounds must be present. A file with only one of them leaves the range
			// unchanged.
			if (minHoldoff.HasValue && maxHoldoff.HasValue && IsRelevant(element))
			{
				if (MustCheck(element))
				{
					LcHoldoff.Start = Math.Max(LcHoldoffRangeMinimum, Math.Min(minHoldoff.Value, InstrumentValues.LcHoldoffRangeMaximum));
					// Start is clamped first, then End is kept between the new Start and the
					// maximum. Example: with bounds 0 to 60, stored values 10 and 5 load as 10 and
					// 10.
					LcHoldoff.End = Math.Min(InstrumentValues.LcHoldoffRangeMaximum, Math.Max(LcHoldoff.Start, maxHoldoff.Value));
				}
				else
				{
					LcHoldoff.Set(minHoldoff.Value, maxHoldoff.Value);
				}
			}
			IsotopicPattern = DeserializeFlag01(values, PrometheusElements.IsotopicPattern, "Isopattern_enable", IsotopicPattern);
			Tags = DeserializeFlag01(values, PrometheusElements.Tags, "Mass_tag_enable", Tags);
			ProductIons = DeserializeFlag01(values, PrometheusElements.ProductIons, "ProductIons_enable", ProductIons);
			Inclusion = DeserializeFlag01(values, PrometheusElements.Inclusion, "DD_include_id", Inclusion);
			Exclusion = DeserializeFlag01(values, PrometheusElements.Exclusion, "DD_exclude_id", Exclusion);
			ExcludeIsotopes = DeserializeFlag01(values, PrometheusElements.ExcludeIsotopes, "DD_exclude_isotopes", ExcludeIsotopes);
			DynamicExclusion = DeserializeValue(values, PrometheusElements.DynamicExclusion, "DD_dyn_exclusion_sec", UnitsTimeToSeconds, DynamicExclusionMinimum, InstrumentValues.DynamicExclusionMaximum, DynamicExclusion);
			ChargeExclusionMask = DeserializeValue(values, PrometheusElements.ChargeExclusionMask, "DD_charge_exclusion_mask", null, 0, InstrumentValues.ChargeExclusionMaskMaximum, ChargeExclusionMask);
			// DdFirstMassOff is passed as a special value, so that setting survives even though it
			// lies outside the first-mass limits.
			DdFirstMass = DeserializeValue(values, PrometheusElements.DdFirstMass, "DD_first_mass", UnitsMz, InstrumentValues.DdFirstMassMinimum, InstrumentValues.DdFirstMassMaximum, DdFirstMass, InstrumentValues.DdFirstMassOff);
			PickOtherIfIdle = DeserializeFlag01(values, PrometheusElements.PickOtherIfIdle, "DD_pick_others_if_idle", PickOtherIfIdle);
			// The match type is clamped to 0..2 when checked, before the cast to PeptideMatchType.
			RequirePeptideIsodistance = (PeptideMatchType)DeserializeValue(values, PrometheusElements.RequirePeptideIsodistance, "DD_reqire_peptide_isodist", null, 0, 2, (int)RequirePeptideIsodistance);
			element = PrometheusElements.DdMasterId;
			number = values.OptRetrieveInt("DD_master_id", out attributes, null);
			if (number.HasValue && IsRelevant(PrometheusElements.DdMasterId))
			{
				DdMasterId = number.Value;
			}
			MwInsteadOfMz = DeserializeFlag01(values, PrometheusElements.MwInsteadOfMz, "DD_uses_MW_not_mz", MwInsteadOfMz);
			element = PrometheusElements.DdCompareId;
			number = values.OptRetrieveInt("DD_compare_id", out attributes, null);
			if (number.HasValue && IsRelevant(PrometheusElements.DdCompareId))
			{
				DdCompareId = number.Value;
			}
			NeutralLoss = DeserializeFlag01(values, PrometheusElements.NeutralLoss, "Neutral_loss_enable", NeutralLoss);
			// The spectrum data type is read as a 0/1 flag, so when checked only the first two
			// enum values can load.
			SpectrumDataType = (SpectrumDataType)DeserializeFlag01(values, PrometheusElements.SpectrumDataType, "Spectrum_data_type", (int)SpectrumDataType);
			TargetSorting = DeserializeFlag01(values, PrometheusElements.TargetSorting, "Inclusion_list_sorting", TargetSorting);
			MsxIsochronousInjections = DeserializeFlag01(values, PrometheusElements.MsxIsochronousInjections, "Isochronous_MSX_injections", MsxIsochronousInjections);
			decimal? isolationOffset = values.OptRetrieveDecimal("Isolation_offset", out attributes, UnitsMz);
			// The isolation offset is read without a relevance check and falls back to zero. This
			// matches Serialize, which omits the element when the offset is zero.
			IsolationOffset = isolationOffset.GetValueOrDefault();
			// A missing element yields zero, not the previous value.
			AutoMsxDetectMassRange = (values.OptRetrieveDecimal("Auto_MSX_DetectMassRange", out attributes, null)).GetValueOrDefault();
			// When relevant, a missing element resets the value to All, so old files without it do
			// not keep a previous choice.
			if (IsRelevant(PrometheusElements.MultipleChargeStates))
			{
				text = values.OptRetrieveString("DD_multiple_charge_states", out attributes);
				if (text == null)
				{
					MultipleChargeStates = MultipleChargeStatesType.All;
				}
				else
				{
					switch (text.ToLowerInvariant().Trim())
					{
					case "all":
						MultipleChargeStates = MultipleChargeStatesType.All;
						break;
					case "most_intense":
						MultipleChargeStates = MultipleChargeStatesType.MostIntense;
						break;
					default:
						throw new SerializationException("Element DD_multiple_charge_states is expected to be either \"all\" or \"most_intense\".");
					}
				}
			}
			if (IsRelevant(PrometheusElements.DynamicRt))
			{
				// A missing or empty element reads as Off. Unrecognised text throws inside
				// ParseOnOff.
				DynamicRt = (((ParseOnOff(values.OptRetrieveString("DD_LC_dynamic_RT", out attributes), "DD_LC_dynamic_RT")) ?? false) ? OnOffType.On : OnOffType.Off);
			}
			if (IsRelevant(PrometheusElements.ChargeDetectionAlgorithm))
			{
				text = values.OptRetrieveString("Charge_Detection_Algorithm", out attributes);
				if (text == null)
				{
					// APD is the default only when the instrument reports isolation, D20 and
					// letterbox together. Otherwise the default is Classic.
					ChargeDetectionAlgorithm = ((!m_instrumentValues.InstrumentProperties.HasIsolation || !m_instrumentValues.InstrumentProperties.HasD20 || !m_instrumentValues.InstrumentProperties.HasLetterbox) ? ChargeDetectionAlgorithmType.Classic : ChargeDetectionAlgorithmType.APD);
				}
				else
				{
					switch (text.ToLowerInvariant().Trim())
					{
					case "classic":
						ChargeDetectionAlgorithm = ChargeDetectionAlgorithmType.Classic;
						break;
					case "apd":
						ChargeDetectionAlgorithm = ChargeDetectionAlgorithmType.APD;
						break;
					default:
						throw new SerializationException("Element Charge_Detection_Algorithm is expected to be either \"classic\" or \"apd\".");
					}
				}
			}
			decimal? desolvationVoltage = values.OptRetrieveDecimal("IST_desolvation_voltage", out attributes, null);
			// A missing voltage is treated as zero, again without a relevance check.
			DesolvationVoltage = desolvationVoltage.GetValueOrDefault();
		}

		/// <summary>
		/// Always returns this action. The caller must still call FinishDeserialization, or
		/// InDeserialization stays true and the stored Guid is not applied.
		/// </summary>
		public virtual INode Deserialize(XmlNode node)
		{
			m_inDeserialization = true;
			ISerializationDictionary serializationDictionary = Toolbox.SerializeToolbox.Deserialize(this, node);
			XmlAttribute xmlAttribute = node.Attributes["guid"];
			// The guid attribute is only stored here. It is applied in FinishDeserialization after
			// the rest of the load.
			m_guidString = ((xmlAttribute == null) ? "" : (xmlAttribute.InnerText ?? ""));
			DeserializeValues(serializationDictionary);
			return this;
		}

		/// <summary>
		/// Guid text that fails to parse is ignored, so the action keeps the Guid from its
		/// constructor. The method always reports success.
		/// </summary>
		public virtual bool FinishDeserialization()
		{
			if (m_guidString != "")
			{
				try
				{
					Guid = new Guid(m_guidString);
				}
				catch
				{
				}
			}
			// InDeserialization stays true from Deserialize until this call.
			m_inDeserialization = false;
			return true;
		}

		/// <summary>
		/// The live range object. SerializationPrepare copies a parent's runtime into each child
		/// through it.
		/// </summary>
		public virtual IRange Runtime => m_data.Runtime;

		/// <summary>
		/// Fill and text colors are used by the icon and the badge. Subclasses override them to
		/// tell action types apart.
		/// </summary>
		public virtual Color FillColor => Color.AntiqueWhite;

		public virtual Color TextColor => Color.Black;

		/// <summary>
		/// Defaults to the short description, which is PublicName unless Get is overridden.
		/// </summary>
		public virtual string GanttDescription => Get(DescriptionType.Short);

		/// <summary>
		/// The icon contains the current UserName. Later renames do not change it until the image
		/// manager is replaced.
		/// </summary>
		protected virtual void CreateNewImageManager(ISpan size)
		{
			ImageManager = Toolbox.CreateImageManager();
			using (Bitmap value = Toolbox.PaintToolbox.CreateStandardIcon(UserName, size, Color.Black, FillColor, TextColor))
			{
				ImageManager.Initialize(value);
			}
		}

		/// <summary>
		/// Every link from this action is drawn as the toolbox's standard horizontal link.
		/// </summary>
		public virtual void PaintLink(Graphics g, IActivityNode parent, IActivityNode child, Region region, decimal scale)
		{
			Toolbox.PaintStandardLink(g, parent, child, Orientation.Horizontal, region, scale);
		}

		/// <summary>
		/// Draws UserName centered in the small font, scaled by the given factor.
		/// </summary>
		protected virtual void PaintText(Graphics g, IArea inner, decimal scale)
		{
			Toolbox.PaintToolbox.Draw(UserName, Toolbox.PaintToolbox.Small, g, inner, scale, TextColor, StringAlignment.Center, StringAlignment.Center);
		}

		/// <summary>
		/// The badge frame takes its look from the node's visual state. The text area is shrunk by
		/// the feedback border plus the frame pen width on each side.
		/// </summary>
		public virtual void PaintItem(Graphics g, IActivityNode node, Region region, decimal scale)
		{
			IArea area = CoreBounds.Clone();
			Toolbox.PaintToolbox.Badge(g, area, Color.Black, FillColor, scale, node.State.State, region);
			float inset = Toolbox.PaintToolbox.FeedbackBorder + Toolbox.PaintToolbox.FramePenWidth;
			area.Inflate(-inset, -inset);
			PaintText(g, area, scale);
			// The drawn area is removed from the region so later painting does not draw over it.
			region.Exclude(Toolbox.Scale(CoreBounds, scale).ToRectangeF());
		}

		/// <summary>
		/// Draws at the given position, or at CoreBounds when position is null, and builds a new
		/// icon when there is none.
		/// </summary>
		public virtual void PaintIcon(Graphics g, IActivityNode node, IArea position, INodeVisualState state, decimal scale)
		{
			IArea area = position ?? CoreBounds;
			if (ImageManager == null)
			{
				CreateNewImageManager(area.Span);
			}
			else
			{
				decimal targetAspect = area.Width / area.Height;
				decimal imageAspect = ImageManager.SourceSize.Width / ImageManager.SourceSize.Height;
				// The icon is rebuilt when the target aspect ratio differs from the cached image
				// by more than 20%. Example: 2.0 against 1.5 gives about 0.33, so it is rebuilt.
				if (Math.Abs(targetAspect / imageAspect - Decimal.One) > 0.2m)
				{
					CreateNewImageManager(area.Span);
				}
			}
			// Scaling happens after the aspect check, so the comparison uses unscaled sizes, and
			// scale alone never forces a rebuild.
			area = Toolbox.Scale(area, scale);
			Image image = ImageManager.Get(state.State, area.Span);
			g.DrawImage(image, area.Location.ToPointF());
		}

		/// <summary>
		/// Virtual load limits. DeserializeValues clamps through these, so subclasses can tighten
		/// them without changing the instrument values.
		/// </summary>
		public virtual decimal MaxInjectTimeMinimum => InstrumentValues.MaxInjectTimeMinimum;

		public virtual decimal MaxInjectTimeMaximum => InstrumentValues.MaxInjectTimeMaximum;

		public virtual decimal LcHoldoffRangeMinimum => InstrumentValues.LcHoldoffRangeMinimum;

		/// <summary>
		/// Dynamic exclusion loads from zero up to the instrument maximum unless a subclass raises
		/// this floor.
		/// </summary>
		public virtual decimal DynamicExclusionMinimum => Decimal.Zero;

		public virtual int MsxCountMinimum => 1;

		public virtual int MsxCountMaximum => InstrumentValues.MsxCountMaximum;

		public virtual int MsxCountSuggestionMinimum => 1;

		/// <summary>
		/// By default the suggestion shares the MSX count ceiling, so an override of
		/// MsxCountMaximum also moves this one.
		/// </summary>
		public virtual int MsxCountSuggestionMaximum => MsxCountMaximum;

		public virtual decimal UnderfillMinimum => InstrumentValues.UnderfillMinimum;

		/// <summary>
		/// Both cycle-time methods hand the work to the calculator's default routines. Subclasses
		/// override them for their own timing.
		/// </summary>
		public virtual decimal CycleTime(CycleTimeCalculator ctc)
		{
			return ctc.DefaultCycleTime(this);
		}

		public virtual decimal SummedCycleTime(CycleTimeCalculator ctc)
		{
			return ctc.DefaultSummedCycleTime(this);
		}

		static PrometheusAction()
		{
		}
	}
}
