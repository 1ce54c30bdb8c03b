/*
 * Supplies the Deukalion instrument's method editor settings. Factories hands out a single
 * provider whose factory list holds one DeukalionFactory. DeukalionValues fixes the editor panes,
 * collision energy limits and accepted tune file types, and scans a method's tables to decide
 * whether the "LabileCompounds" feature is needed. Global settings are saved and loaded only for
 * segment 0. An internal backup copy, taken at construction and refreshed on request, is the
 * baseline against which GetStorageState reports parameter changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

using Brimerel.Prometheus.Data;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;


namespace Brimerel.MethodEditor.Deukalion
{
	public class Factories : Brimerel.MethodEditor.Link.Management.IFactoryProvider
	{
		/// <summary>
		/// Private, so providers are obtained only through Get.
		/// </summary>
		private Factories()
		{
		}

		/// <summary>
		/// Returns a new list holding exactly one new provider on each call.
		/// </summary>
		public static List<Brimerel.MethodEditor.Link.Management.IFactoryProvider> Get()
		{
			return new List<Brimerel.MethodEditor.Link.Management.IFactoryProvider>(
				new Brimerel.MethodEditor.Link.Management.IFactoryProvider[] { new Factories() });
		}

		/// <summary>
		/// Builds a new list on each read, so callers may change it without affecting later reads.
		/// </summary>
		public IList<Brimerel.MethodEditor.Link.Management.IFactory> MethodEditorFactories
		{
			get
			{
				var factories = new List<Brimerel.MethodEditor.Link.Management.IFactory>();

				factories.Add(new DeukalionFactory());

				return factories;
			}
		}
	}

	public class DeukalionValues : InstrumentValues, ICopyTo<DeukalionValues>
	{
		#region Class to handle links into the activity chart

		/// <summary>
		/// A global settings view that also exposes the parent node it was created for; the node is
		/// null when it comes from CreateGlobalSettingsView.
		/// </summary>
		private class Settings : GlobalSettingsView, IParentNode
		{
			private object m_parentNode;

			internal Settings(DeukalionValues parent, object parentNode)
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

		#endregion


		#region Constants

		/// <summary>
		/// Mode reported by CollisionEnergyMode; the default mode below differs from it.
		/// </summary>
		internal const CollisionEnergyMode CollisionEnergyModeConst = CollisionEnergyMode.CombinationFractions;
		internal const CollisionEnergyMode CollisionEnergyModeDefaultConst = CollisionEnergyMode.StepPercentage;

		internal static readonly decimal NormalizedCollisionEnergyMinimumConst = 10.0M;
		/// <summary>
		/// Lower limit used instead of the normal minimum of 10 when the method has labile
		/// compounds; SourceCID values in [1, 10) are what add that feature in FindMethodFeatures.
		/// </summary>
		internal static readonly decimal NormalizedCollisionEnergyLabileCompoundsMinimumConst = 1.0M;
		internal static readonly decimal NormalizedCollisionEnergyMaximumConst = 200.0M;

		internal const int NormalizedCollisionEnergyExperimentFractions = 1;
		internal const string InstrumentName = "Deukalion";

		#endregion


		/// <summary>
		/// Snapshot of the settings used as the baseline for change reporting; only instances built
		/// with createCopy set have one.
		/// </summary>
		private DeukalionValues m_backup;


		/// <summary>
		/// The backup is built with createCopy false, so it has no backup of its own and
		/// construction does not recurse. The peak width is set before the copy, so the backup
		/// starts with the same 15.0 value.
		/// </summary>
		private DeukalionValues(bool createCopy, string systemTemplatePath, InstrumentProperties properties)
			: base(properties)
		{
			GlobalSettings.ChromPeakWidth = 15.0M;

			SystemTemplatePath = systemTemplatePath;

			if (createCopy)
			{
				m_backup = new DeukalionValues(false, systemTemplatePath, properties);

				CopyTo(m_backup);
			}
		}

		public DeukalionValues(string systemTemplatePath, InstrumentProperties properties)
			: this(true, systemTemplatePath, properties)
		{
		}

		/// <summary>
		/// Exceptions from disposing the backup are swallowed so that base disposal still runs.
		/// </summary>
		protected override void Dispose(bool disposeEvenManagedStuff)
		{
			if (disposeEvenManagedStuff)
			{
				if (m_backup != null)
				{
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


		public void CopyTo(DeukalionValues o)
		{
			base.CopyTo(o);
		}

		/// <summary>
		/// Created on first read of Singleton with no backup, an empty template path and null
		/// instrument properties.
		/// </summary>
		private static DeukalionValues m_singleton = null;

		public static DeukalionValues Singleton
		{
			get
			{
				if (m_singleton == null)
				{
					m_singleton = new DeukalionValues(false, "", null);
				}

				return m_singleton;
			}
		}

		/// <summary>
		/// Adds "LabileCompounds" when any SourceCID cell in any table holds a value from 1 up to
		/// but not including 10. For example, 5.0 adds it, while 10.0 and 0.5 do not. Skipped
		/// entirely if the base call or the caller already required it.
		/// </summary>
		protected override void FindMethodFeatures(
			IMethod method,
			HashSet<string> requiredFeatures,
			HashSet<string> errorCausingFeatures)
		{
			base.FindMethodFeatures(method, requiredFeatures, errorCausingFeatures);

			if (!requiredFeatures.Contains("LabileCompounds"))
			{
				foreach (ITable table in NodeTools.FindLeaves<ITable>(method))
				{
					// Tables without a SourceCID column are skipped.
					IColumnInfo info = table.GetInfo().Where(n => n.Field == TableField.SourceCID).FirstOrDefault();

					if (info != null)
					{
						foreach (IRowData row in table.GetData())
						{
							ICellData cell = row.ColumnData[TableField.SourceCID];

							if ((cell != null) && (cell.Data != null))
							{
								Brimerel.MethodEditor.Link.Toolbox.INumberWithUnit number =
									cell.Data as Brimerel.MethodEditor.Link.Toolbox.INumberWithUnit;

								if (number != null)
								{
									if ((number.Number < 10.0M) && (number.Number >= 1.0M))
									{
										requiredFeatures.Add("LabileCompounds");

										// Ends only this table's row loop; later tables are still
										// scanned, and adding again to the set changes nothing.
										break;
									}
								}
								else
								{
									// Cell data that is not an INumberWithUnit must be a boxed
									// decimal, or the unboxing cast throws.
									decimal value = (decimal)(cell.Data);

									if ((value < 10.0M) && (value >= 1.0M))
									{
										requiredFeatures.Add("LabileCompounds");

										break;
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The same array instance is returned on every read of AcceptedTuneFileInstrumentTypes.
		/// </summary>
		private static InstrumentType[] g_acceptedTuneFileInstrumentTypes = 
			new InstrumentType[] { 
			InstrumentType.Orbitrap, 
			InstrumentType.LinearTrapQuadOrbitrap, 
			InstrumentType.Lumos, 
			InstrumentType.LumosFusion };

		public override InstrumentType[] AcceptedTuneFileInstrumentTypes
		{
			get
			{
				return g_acceptedTuneFileInstrumentTypes;
			}
		}

		public override string InstrumentNameMethod
		{
			get
			{
				return InstrumentName;
			}
		}

		public override string InstrumentNameUi
		{
			// return the name of the instrument as known to the user -> Method Editor only (can be overridden in the workflow)
			get
			{
				return SpecificInstrument.GetName(InstrumentProperties.InstrumentType);
			}
		}

		public override EditorElements Visible
		{
			get
			{
				// The editor's panes, the tune files and the global lists that the experiments read,
				// and the instrument's features.
				EditorElements visible =
					EditorElements.Summary | EditorElements.Method | EditorElements.Events |
					EditorElements.ExperimentsList | EditorElements.ExperimentsParameters | EditorElements.NodeSketch |
					EditorElements.Palette | EditorElements.Templates | EditorElements.Tunefile |
					EditorElements.InclusionList | EditorElements.ExclusionList | EditorElements.NeutralLoss | EditorElements.TagMasses |
					EditorElements.EditPanelForInjection |
					EditorElements.Rt |
					EditorElements.VialPosition |
					EditorElements.InjectionVolume |
					EditorElements.InjectionVolumeRelativeOption |
					EditorElements.SmartEditProgramming |
					EditorElements.DynamicPollingControl |
					EditorElements.WorkflowDataDirectory |
					EditorElements.CopyAcquisitonToStudyAfterAcquisition |
					EditorElements.WorkflowFilentemplate |
					EditorElements.WorkflowSi |
					EditorElements.GlobalLockMasses |
					EditorElements.GlobalMs2IncludeReactionTimeOption |
					EditorElements.GlobalMs3IncludeReactionTimeOption |
					EditorElements.GlobalOfflinemassCalibrationLowRes |
					EditorElements.GlobalOfflinemassCalibration |
					EditorElements.GlobalInternalMassCalibrationThreshold;

				// Calibration experiments hide the offline high resolution calibration, lock
				// masses and internal calibration threshold, which also drops them from
				// RelevantGlobalSettings.
				if (ExperimentSelection == Brimerel.Prometheus.Data.Experiment.Selection.Calibration)
				{
					visible &= ~(EditorElements.GlobalOfflinemassCalibration);
					visible &= ~EditorElements.GlobalLockMasses;
					visible &= ~EditorElements.GlobalInternalMassCalibrationThreshold;
				}

				return visible;
			}
		}

		public override EditorProperties Properties
		{
			get
			{
				return EditorProperties.ToolStripMask;
			}
		}

		public override CollisionEnergyMode CollisionEnergyMode
		{
			get
			{
				return CollisionEnergyModeConst;
			}
		}

		public override CollisionEnergyMode CollisionEnergyModeDefault
		{
			get
			{
				return CollisionEnergyModeDefaultConst;
			}
		}

		/// <summary>
		/// The mode is ignored. The minimum is 1.0 with labile compounds and 10.0 without; the
		/// maximum is always 200.0.
		/// </summary>
		public override decimal GetCollisionEnergyMinimum(CollisionEnergyMode mode)
		{
			if (HasLabileCompounds)
				return DeukalionValues.NormalizedCollisionEnergyLabileCompoundsMinimumConst;
			else
				return DeukalionValues.NormalizedCollisionEnergyMinimumConst;
		}

		public override decimal GetCollisionEnergyMaximum(CollisionEnergyMode mode)
		{
			return DeukalionValues.NormalizedCollisionEnergyMaximumConst;
		}

		/// <summary>
		/// The segment number is ignored; every segment gets a view tied to the given parent.
		/// </summary>
		public override IParentNode GetSegmentSettingsUi(int segmentNumber, object parent)
		{
			return new Settings(this, parent);
		}

		#region For backward compatibility serialization in FactoryMgr
		/// <summary>
		/// Returns null without a toolbox or for any segment but 0. Feature load sets are gathered
		/// first, then the global settings are added to the same list before it becomes one
		/// dictionary.
		/// </summary>
		public override ISerializationDictionary GetSegmentSettings(int segmentNumber)
		{
			if (Toolbox == null || segmentNumber != 0)
				return null;

			List<ISerializationObject> sets = new List<ISerializationObject>();

			GetFeatureLoadSets(sets);

			GlobalSettings.Serialize(sets, Toolbox);

			return Toolbox.SerializeToolbox.ToDictionary(sets);
		}
		#endregion

		#region For backward compatibility deserialization in FactoryMgr
		public override ISerializationDictionary SetSegmentSettingsPrepare(IList<XmlNode> xmlNodes)
		{
			return GlobalSettings.DeserializePrepare(xmlNodes, Toolbox);
		}

		/// <summary>
		/// Settings from the dictionary are applied on top of fresh defaults. Features are loaded
		/// before licenses are checked, and both happen before the global settings are read.
		/// </summary>
		public override void SetSegmentSettings(int segmentNumber, ISerializationDictionary values)
		{
			if (segmentNumber != 0)
				return;

			#region SPECIAL: for backward compatibility only
			// Copying a newly built instance resets every value, so the current toolbox is saved
			// and put back afterwards to keep it.
			Brimerel.MethodEditor.Link.Toolbox.IToolbox tb = m_toolbox;
			new DeukalionValues(SystemTemplatePath, InstrumentProperties).CopyTo(this);
			m_toolbox = tb;
			#endregion

			SetFeatureLoadSets(values);

			CheckLicenses();

			GlobalSettings.Deserialize(values, Toolbox);

			UserRole = default(UserRole);
		}

		#endregion

		/// <summary>
		/// Only segment 0 reports. The desired flags pick which kinds of entries are appended to
		/// items, and the reset flag decides whether the current state becomes the new baseline.
		/// </summary>
		public override void GetStorageState(
			int segmentNumber,
			Cfr21Entry.Type desired,
			IList<Cfr21Entry> items,
			Cfr21Entry.Type reset)
		{
			var culture = CultureInfo.InvariantCulture;

			if (segmentNumber != 0)
				return;

			if ((desired & Cfr21Entry.Type.FeaturesChanged) != 0)
			{
				ApplyFeatureErrorConditions(items);
			}

			if ((desired & Cfr21Entry.Type.ParametersChanged) != 0)
			{
				// Lists differences between the current global settings and the backup.
				GlobalSettings.GetModifications(m_backup.GlobalSettings, items, new SummaryHelper(culture, Toolbox), View);
			}

			// if requested, change state of backup copy
			if ((reset & Cfr21Entry.Type.ParametersChanged) != 0)
			{
				// After this, a later call reports only changes made from this point on.
				CopyTo(m_backup);
			}
		}

		public override void Summarize(int segmentNumber, StringBuilder builder, CultureInfo culture, SummaryMode summaryMode, int indentionLevel)
		{
			if (segmentNumber != 0)
				return;

			GlobalSettings.Summarize(builder, culture, summaryMode, indentionLevel, Toolbox, View);
		}

		/// <summary>
		/// ChromPeakWidth is always included; each other setting is included only while its editor
		/// element is visible. For a calibration experiment this leaves peak width, MS2/MS3
		/// reaction time and low resolution offline recalibration.
		/// </summary>
		protected override GlobalSettingsElements RelevantGlobalSettings
		{
			get
			{
				return
					GlobalSettingsElements.ChromPeakWidth |
					((((Visible & EditorElements.GlobalMs2IncludeReactionTimeOption) != 0)) ? GlobalSettingsElements.Ms2IncludeReactionTime : 0) |
					((((Visible & EditorElements.GlobalMs3IncludeReactionTimeOption) != 0)) ? GlobalSettingsElements.Ms3IncludeReactionTime : 0) |
					((((Visible & EditorElements.GlobalOfflinemassCalibrationLowRes) != 0)) ? GlobalSettingsElements.OfflineRecalibrationLowRes : 0) |
					((((Visible & EditorElements.GlobalOfflinemassCalibration) != 0)) ? GlobalSettingsElements.OfflineRecalibrationHighRes : 0) |
					((((Visible & EditorElements.GlobalInternalMassCalibrationThreshold) != 0)) ? GlobalSettingsElements.InternalCalibrationThreshold : 0) |
					0;
			}
		}

		protected override GlobalSettingsView CreateGlobalSettingsView()
		{
			return new Settings(this, null);
		}
	}
}
