/*
 * Holds the Exactive instrument settings on top of the generic instrument values: fixed normalized
 * collision energy limits, AGC target choices, which editor elements and table columns show, and
 * how global settings are serialized, restored, summarized and audited. A backup copy made at
 * construction is the baseline for reporting modifications in GetStorageState, and it is refreshed
 * there when a reset is requested. Only segment 0 carries settings; the segment methods return
 * null or do nothing for any other number. A lazily created singleton has no properties and an
 * empty template path.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Brimerel.Prometheus.Data;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Management;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Generic;

namespace Brimerel.MethodEditor.Exactive
{
	public class PrometheusValues : Generic.InstrumentValues, ICopyTo<PrometheusValues>
	{
		/// <summary>
		/// Both the current and the default mode are fixed to Normalized; the two mode getters
		/// below return these constants.
		/// </summary>
		internal const CollisionEnergyMode CollisionEnergyModeConst =
			CollisionEnergyMode.Normalized;

		internal const CollisionEnergyMode CollisionEnergyModeDefaultConst =
			CollisionEnergyMode.Normalized;

		/// <summary>
		/// These limits are returned for every mode, since GetCollisionEnergyMinimum and
		/// GetCollisionEnergyMaximum ignore their argument.
		/// </summary>
		internal const decimal NormalizedCollisionEnergyMinimumConst = 10;
		internal const decimal NormalizedCollisionEnergyMaximumConst = 200;

		internal const int NormalizedCollisionEnergyExperimentFractions = 1;

		/// <summary>
		/// This name is written into the method through InstrumentNameMethod; the UI name comes
		/// from SpecificInstrument instead.
		/// </summary>
		internal const string InstrumentName = "Exactive";

		private static PrometheusValues m_singleton = null;

		/// <summary>
		/// Snapshot of the values at construction, used as the baseline by GetStorageState. It is
		/// set only when the constructor runs with createCopy true.
		/// </summary>
		private PrometheusValues m_backup;

		/// <summary>
		/// Initializes a new instance of the <see cref="PrometheusValues"/> class.
		/// </summary>
		/// <param name="createCopy">if set to <c>true</c> [create copy].</param>
		/// <param name="properties">The properties.</param>
		private PrometheusValues(bool createCopy, InstrumentProperties properties)
			: base(properties)
		{
			// The backup itself is built with createCopy false, so it has no backup of its own and
			// the nesting stops after one level.
			if (createCopy)
			{
				m_backup = new PrometheusValues(false, properties);
				// The backup is taken before the public constructor sets SystemTemplatePath.
				CopyTo(m_backup);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PrometheusValues"/> class.
		/// </summary>
		/// <param name="systemTemplatePath">The system template path.</param>
		public PrometheusValues(string systemTemplatePath, InstrumentProperties properties)
			: this(true, properties)
		{
			this.SystemTemplatePath = systemTemplatePath;
		}

		/// <override/>
		protected override void Dispose(bool disposeEvenManagedStuff)
		{
			if (disposeEvenManagedStuff)
			{
				// m_backup is null for instances built with createCopy false, such as the
				// singleton and the backup itself.
				if (null != m_backup)
				{
					// Errors from disposing the backup are swallowed, so the field is still
					// cleared and base disposal still runs.
					try
					{
						m_backup.Dispose();
					}
					catch
					{
					}

					m_backup = null;
				}
			}

			base.Dispose(disposeEvenManagedStuff);
		}

		/// <summary>
		/// Copies to.
		/// </summary>
		/// <param name="o">The o.</param>
		public void CopyTo(PrometheusValues o)
		{
			// Only base-class state is copied; the private backup field of the target is left as
			// it is.
			base.CopyTo(o);
		}

		public static PrometheusValues Singleton
		{
			get
			{
				// The singleton is built with createCopy false and null properties, so it has no
				// backup and Visible gives it only the non-HCD elements.
				if (null == m_singleton)
				{
					m_singleton =
						new PrometheusValues(
							false,
							null);
					m_singleton.SystemTemplatePath = String.Empty;
				}

				return m_singleton;
			}
		}

		/// <summary>
		/// The same array instance is returned to every caller of AcceptedTuneFileInstrumentTypes.
		/// </summary>
		private static InstrumentType[] g_acceptedTuneFileInstrumentTypes = new InstrumentType[] { InstrumentType.Exactive };

		/// <override/>
		public override InstrumentType[] AcceptedTuneFileInstrumentTypes
		{
			get
			{
				return g_acceptedTuneFileInstrumentTypes;
			}
		}

		/// <override/>
		public override string InstrumentNameMethod
		{
			get
			{
				return InstrumentName;
			}
		}

		/// <override/>
		public override string InstrumentNameUi
		{
			get
			{
				return SpecificInstrument.GetName(InstrumentType.Exactive);
			}
		}

		/// <override/>
		public override NumericSelectionAttribute[] AgcTargets
		{
			get
			{
				// A new array is built on each read, with four choices from 500000 to 5000000, all
				// formatted with AgcFormat.
				return
					new NumericSelectionAttribute[]
					{
						new NumericSelectionAttribute(500000, AgcFormat),
						new NumericSelectionAttribute(1000000, AgcFormat),
						new NumericSelectionAttribute(3000000, AgcFormat),
						new NumericSelectionAttribute(5000000, AgcFormat),
					};
			}
		}

		/// <override/>
		public override EditorElements Visible
		{
			get
			{
				// These elements are always shown: the editor's panes and the instrument's
				// features. Data dependent scans with the exclusion and tag lists that TopN reads,
				// and SIM, are added only when the instrument properties report HCD.
				EditorElements visible =
					EditorElements.Summary | EditorElements.Method | EditorElements.Events
					| EditorElements.ExperimentsList | EditorElements.ExperimentsParameters | EditorElements.NodeSketch
					| EditorElements.Palette | EditorElements.Templates
					| EditorElements.FullScan
					| EditorElements.Rt
					| EditorElements.Fragmentation
					| EditorElements.Ncd
					| EditorElements.Stepped;

				// The null check lets instances without properties, such as the singleton, fall
				// back to the base set.
				if (null != this.InstrumentProperties && this.InstrumentProperties.HasHcd)
				{
					visible |= EditorElements.DataDependentScans | EditorElements.ExclusionList | EditorElements.TagMasses
						| EditorElements.SelectedIonMonitoring;
				}

				return visible;
			}
		}

		/// <override/>
		public override TableField GetVisibleTableColumns(EditorElements table, TableField standardValue)
		{
			// For the data dependent table, the charge set column is cleared from the caller's
			// mask. For example, a standard value containing ChargeSet and Ce yields only Ce.
			// Other tables use the base rule.
			if (table == EditorElements.DataDependentScans)
			{
				TableField result = standardValue;
				result &= ~TableField.ChargeSet;

				return result;
			}

			return base.GetVisibleTableColumns(table, standardValue);
		}

		/// <override/>
		public override string GetTableColumnText(
			System.Globalization.CultureInfo culture,
			TableField field,
			TableColumnText portion,
			string standardValue)
		{
			// Only the CE column gets text here. Every other field, and every other portion of CE,
			// returns null rather than standardValue.
			if (field == TableField.Ce)
			{
				switch (portion)
				{
					case TableColumnText.Table:
					case TableColumnText.PerformanceIndicator:
						return "CE";
					case TableColumnText.Tooltip:
						return "Collision Energy";
					default:
						break;
				}
			}

			return null;
		}

		/// <override/>
		public override EditorProperties Properties
		{
			get
			{
				return EditorProperties.AbsoluteCollisionEnergy | EditorProperties.ToolStripMask;
			}
		}

		/// <override/>
		public override CollisionEnergyMode CollisionEnergyMode
		{
			get
			{
				return CollisionEnergyModeConst;
			}
		}
		
		/// <override/>
		public override CollisionEnergyMode CollisionEnergyModeDefault
		{
			get
			{
				return CollisionEnergyModeDefaultConst;
			}
		}

		/// <override/>
		public override decimal GetCollisionEnergyMinimum(CollisionEnergyMode mode)
		{
			return NormalizedCollisionEnergyMinimumConst;
		}

		/// <override/>
		public override decimal GetCollisionEnergyMaximum(CollisionEnergyMode mode)
		{
			return NormalizedCollisionEnergyMaximumConst;
		}

		/// <override/>
		public override IParentNode GetSegmentSettingsUi(
				int segmentNumber,
				object parent)
		{
            // segmentNumber is ignored; each call wraps this instance in a new Settings view with
            // the given parent node.
            return new Settings(this, parent);
		}

		/// <override/>
		public override ISerializationDictionary GetSegmentSettings(int segmentNumber)
		{
			// Serializing needs a toolbox, and only segment 0 carries settings; otherwise null is
			// returned.
			if ((null == this.Toolbox) || (segmentNumber != 0))
			{
				return null;
			}

			List<ISerializationObject> serList = new List<ISerializationObject>();

			// Feature load sets go into the list before the global settings are serialized into
			// it.
			GetFeatureLoadSets(serList);
			
			GlobalSettings.Serialize(
					serList,
					this.Toolbox);

			// The toolbox turns the collected objects into the dictionary that SetSegmentSettings
			// later reads back.
			return this.Toolbox.SerializeToolbox.ToDictionary(serList);
		}

		/// <override/>
		public override ISerializationDictionary SetSegmentSettingsPrepare(
					IList<XmlNode> xmlNodes)
		{
			return GlobalSettings.DeserializePrepare(xmlNodes, this.Toolbox);
		}

		/// <override/>
		public override void SetSegmentSettings(int segmentNumber, ISerializationDictionary values)
		{
			if (segmentNumber != 0)
			{
				return;
			}

			// Store current toolbox
			IToolbox toolbox = m_toolbox;
			
			// Copy the default values
			new PrometheusValues(this.SystemTemplatePath,this.InstrumentProperties).CopyTo(this);

			// Set back the toolbox
			m_toolbox = toolbox;

			// Before this point the values are reset from a freshly constructed instance. Feature
			// load sets are then applied and licenses checked before the global settings are read
			// from the dictionary.
			SetFeatureLoadSets(values);
			CheckLicenses();

			GlobalSettings.Deserialize(values, this.Toolbox);

			// Loading settings always ends by setting the standard user role.
			this.UserRole = UserRole.Standard;
		}

		/// <override/>
		public override void GetStorageState(
			int segmentNumber,
			Cfr21Entry.Type desired,
			IList<Cfr21Entry> items,
			Cfr21Entry.Type reset)
		{
			CultureInfo culture = CultureInfo.InvariantCulture;

			if (segmentNumber != 0)
			{
				return;
			}
			
			// desired and reset are flag masks; each entry type is handled only when its bit is
			// set.
			if ((Cfr21Entry.Type.FeatureErrorCondition & desired) != 0)
			{
				ApplyFeatureErrorConditions(items);
			}
			
			if ((Cfr21Entry.Type.Modification & desired) != 0)
			{
				// Modifications are gathered relative to the backup's global settings, so m_backup
				// must exist. It does for instances built through the public constructor.
				GlobalSettings.GetModifications(m_backup.GlobalSettings,
										items,
										new SummaryHelper(culture, this.Toolbox),
										this.View);
			}

			if ((Cfr21Entry.Type.Modification & reset) != 0)
			{
				// A reset copies the current state into the backup, so the next report lists only
				// changes made after this call.
				this.CopyTo(m_backup);
			}
		}

		/// <override/>
		public override void Summarize(
			int segmentNumber,
			System.Text.StringBuilder builder, System.Globalization.CultureInfo culture, SummaryMode summaryMode, int indentionLevel)
		{
			if (segmentNumber != 0)
			{
				return;
			}

			GlobalSettings.Summarize(
				builder,
				culture,
				summaryMode,
				indentionLevel,
				this.Toolbox,
				this.View);
		}

		/// <override/>
		protected override GlobalSettingsElements RelevantGlobalSettings
		{
			get
			{
				// MaxInjectionTimes is always relevant; each limited group is added only when its
				// editor element is visible. For example, without HCD this gives MaxInjectionTimes
				// plus InFullScanLimited, since this class's Visible never includes Generic.
				return GlobalSettingsElements.MaxInjectionTimes
						| ((EditorElements.FullScan & this.Visible) == 0 ? GlobalSettingsElements.None : GlobalSettingsElements.InFullScanLimited)
						| ((EditorElements.DataDependentScans & this.Visible) == 0 ? GlobalSettingsElements.None : GlobalSettingsElements.InDataDependentLimited)
						| ((EditorElements.SelectedIonMonitoring & this.Visible) == 0 ? GlobalSettingsElements.None : GlobalSettingsElements.InSelectedIonMonitoringLimited)
						| ((EditorElements.Generic & this.Visible) == 0 ? GlobalSettingsElements.None : GlobalSettingsElements.InGenericLimited);

			}
		}

		/// <override/>
		protected override GlobalSettingsView CreateGlobalSettingsView()
		{
			// This settings view has no parent node.
			return new Settings(this, null);
		}

		/// <summary>
		/// A global settings view that also carries the parent node handed to GetSegmentSettingsUi,
		/// exposed through Node.
		/// </summary>
		private class Settings : GlobalSettingsView, IParentNode
		{
			private object m_parentNode = null;

			internal Settings(PrometheusValues parent, object parentNode)
				: base(parent)
			{
				m_parentNode = parentNode;
			}

			public object Node
			{
				get
				{
					return m_parentNode;
				}
			}
		}
	}
}
