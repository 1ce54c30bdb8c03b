// MindTheGapValues: the instrument values of the GC instrument ("ExactiveGC"), with its GC global settings.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

using Brimerel.Prometheus.Data;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

using Brimerel.MethodEditor.Generic;

namespace Brimerel.MethodEditor.MindTheGap
{
  /// <summary>
  /// Limits and global settings of the GC instrument. The host builds it from the system template
  /// path and the instrument properties; the GC settings are kept with the method's global settings.
  /// </summary>
  public class MindTheGapValues : InstrumentValues, ICopyTo<MindTheGapValues>
  {
    #region enumerations

    /// <summary>
    /// How the ions are made: electron ionization or chemical ionization.
    /// </summary>
    public enum IonizationModeType
    {
      EI,
      CI
    }

    /// <summary>
    /// The reagent gas of chemical ionization; Tune assigns it to port A or B.
    /// </summary>
    public enum CiGasType
    {
      [Description("Methane")] Methane,
      [Description("Isobutane")] Isobutane,
      [Description("Ammonia")] Ammonia
    }

    /// <summary>
    /// The level to which the cal gas is turned on during the acquisition.
    /// </summary>
    public enum CalGasLevelType
    {
      [Description("Off")] Off,
      [Description("EI level")] EI,
      [Description("CI level")] CI
    }

    #endregion

    #region constants

    internal const CollisionEnergyMode CollisionEnergyModeConst = CollisionEnergyMode.Normalized;
    internal const CollisionEnergyMode CollisionEnergyModeDefaultConst = CollisionEnergyMode.Normalized;

    internal const decimal NormalizedCollisionEnergyMinimumConst = 10;
    internal const decimal NormalizedCollisionEnergyMaximumConst = 200;

    internal const string InstrumentName = "ExactiveGC";

    /// <summary>
    /// Scan range limits in m/z, as the scan-range help text gives them.
    /// </summary>
    internal const decimal MassRangeMinimumConst = 30;
    internal const decimal MassRangeMaximumConst = 3000;

    /// <summary>
    /// The resolutions of a GC instrument: the standard lists up to the GC maximum. The arrays are
    /// built once, so ResolutionValues keeps its cache.
    /// </summary>
    private static readonly NumericSelectionAttribute[] g_resolutionsD30 =
      Resolutions_D30.Where(n => n.Value <= ResolutionMaxGc_D30).ToArray();
    private static readonly NumericSelectionAttribute[] g_resolutionsD20 =
      Resolutions_D20.Where(n => n.Value <= ResolutionMaxGcMindTheGap_D20).ToArray();

    private static InstrumentType[] g_acceptedTuneFileInstrumentTypes = new InstrumentType[] { InstrumentType.Exactive };

    #endregion

    /// <summary>
    /// The GC settings; created before the base constructor runs, so that they exist whenever the
    /// values are read.
    /// </summary>
    private MindTheGapGlobalSettings m_gcSettings = new MindTheGapGlobalSettings();

    /// <summary>
    /// Snapshot of the settings as last saved; GetStorageState reports the changes against it.
    /// </summary>
    private MindTheGapValues m_backup;

    private MindTheGapValues(bool createCopy, string systemTemplatePath, InstrumentProperties properties)
      : base(properties)
    {
      SystemTemplatePath = systemTemplatePath;

      if (createCopy)
      {
        // The backup gets no backup of its own, so the constructor does not recurse.
        m_backup = new MindTheGapValues(false, systemTemplatePath, properties);
        CopyTo(m_backup);
      }
    }

    public MindTheGapValues(string systemTemplatePath, InstrumentProperties properties)
      : this(true, systemTemplatePath, properties)
    {
    }

    protected override void Dispose(bool disposeEvenManagedStuff)
    {
      if (disposeEvenManagedStuff)
      {
        if (m_backup != null)
        {
          // Errors while disposing the backup are swallowed, so base disposal still runs.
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
    /// Copies the common values and, into other GC values, the GC settings.
    /// </summary>
    public override void CopyTo(InstrumentValues o)
    {
      base.CopyTo(o);

      MindTheGapValues values = o as MindTheGapValues;
      if (values != null)
        m_gcSettings.CopyTo(values.m_gcSettings);
    }

    public void CopyTo(MindTheGapValues o)
    {
      CopyTo((InstrumentValues)o);
    }

    #region GC settings

    internal MindTheGapGlobalSettings GcSettings
    {
      get { return m_gcSettings; }
    }

    /// <summary>
    /// The ionization mode of the method; in EI the experiments show a fixed polarity.
    /// </summary>
    public IonizationModeType IonizationModeValue
    {
      get { return m_gcSettings.IonizationMode; }
      set { m_gcSettings.IonizationMode = value; }
    }

    #endregion

    #region instrument

    public override InstrumentType[] AcceptedTuneFileInstrumentTypes
    {
      get { return g_acceptedTuneFileInstrumentTypes; }
    }

    public override string InstrumentNameMethod
    {
      get { return InstrumentName; }
    }

    public override string InstrumentNameUi
    {
      get { return InstrumentName; }
    }

    /// <summary>
    /// The editor's panes, full MS and targeted SIM with its inclusion list.
    /// </summary>
    public override EditorElements Visible
    {
      get
      {
        return
            EditorElements.Summary | EditorElements.Method | EditorElements.Events
          | EditorElements.ExperimentsList | EditorElements.ExperimentsParameters | EditorElements.NodeSketch
          | EditorElements.Palette | EditorElements.Templates
          | EditorElements.FullScan
          | EditorElements.Rt
          | EditorElements.SelectedIonMonitoring
          | EditorElements.InclusionList;
      }
    }

    public override EditorProperties Properties
    {
      get { return EditorProperties.ToolStripMask; }
    }

    public override CollisionEnergyMode CollisionEnergyMode
    {
      get { return CollisionEnergyModeConst; }
    }

    public override CollisionEnergyMode CollisionEnergyModeDefault
    {
      get { return CollisionEnergyModeDefaultConst; }
    }

    public override decimal GetCollisionEnergyMinimum(CollisionEnergyMode mode)
    {
      return NormalizedCollisionEnergyMinimumConst;
    }

    public override decimal GetCollisionEnergyMaximum(CollisionEnergyMode mode)
    {
      return NormalizedCollisionEnergyMaximumConst;
    }

    public override decimal MassRangeMinimum
    {
      get { return MassRangeMinimumConst; }
    }

    public override decimal MassRangeMaximum
    {
      get { return MassRangeMaximumConst; }
    }

    /// <summary>
    /// The D20 list up to 60,000 or the D30 list up to 70,000, by the instrument's analyser.
    /// </summary>
    public override NumericSelectionAttribute[] Resolutions
    {
      get
      {
        bool d20 = InstrumentProperties != null
          ? InstrumentProperties.HasD20
          : Brimerel.Prometheus.Data.InstrumentProperties.SingletonAssigned && Brimerel.Prometheus.Data.InstrumentProperties.Singleton.HasD20;

        return d20 ? g_resolutionsD20 : g_resolutionsD30;
      }
    }

    /// <summary>
    /// The highest D20 resolution of this instrument.
    /// </summary>
    public override int ResolutionD20Default
    {
      get { return ResolutionMaxGcMindTheGap_D20; }
    }

    #endregion

    #region global settings

    public override IParentNode GetSegmentSettingsUi(int segmentNumber, object parent)
    {
      return new MindTheGapGlobalSettingsView(this, parent);
    }

    protected override GlobalSettingsView CreateGlobalSettingsView()
    {
      return new MindTheGapGlobalSettingsView(this, null);
    }

    /// <summary>
    /// Full scans, SIM and the inclusion list: the lock masses, the tolerances of the lists and the
    /// maximum injection times.
    /// </summary>
    protected override GlobalSettingsElements RelevantGlobalSettings
    {
      get
      {
        return GlobalSettingsElements.MaxInjectionTimes
          | ((EditorElements.FullScan & Visible) == 0 ? GlobalSettingsElements.None : GlobalSettingsElements.InFullScanLimited)
          | ((EditorElements.DataDependentScans & Visible) == 0 ? GlobalSettingsElements.None : GlobalSettingsElements.InDataDependentLimited)
          | ((EditorElements.SelectedIonMonitoring & Visible) == 0 ? GlobalSettingsElements.None : GlobalSettingsElements.InSelectedIonMonitoringLimited);
      }
    }

    /// <summary>
    /// Segment 0 carries the feature sets, the common global settings and the GC settings.
    /// </summary>
    public override ISerializationDictionary GetSegmentSettings(int segmentNumber)
    {
      if (Toolbox == null || segmentNumber != 0)
        return null;

      List<ISerializationObject> list = new List<ISerializationObject>();

      GetFeatureLoadSets(list);
      GlobalSettings.Serialize(list, Toolbox);
      m_gcSettings.Serialize(list, Toolbox);

      return Toolbox.SerializeToolbox.ToDictionary(list);
    }

    public override ISerializationDictionary SetSegmentSettingsPrepare(IList<XmlNode> xmlNodes)
    {
      return GlobalSettings.DeserializePrepare(xmlNodes, Toolbox);
    }

    /// <summary>
    /// Starts from the defaults, so a setting the method lacks gets its default value.
    /// </summary>
    public override void SetSegmentSettings(int segmentNumber, ISerializationDictionary values)
    {
      if (segmentNumber != 0)
        return;

      // Resetting to the defaults would drop the toolbox, so it is kept aside and restored.
      IToolbox toolbox = m_toolbox;
      new MindTheGapValues(SystemTemplatePath, InstrumentProperties).CopyTo(this);
      m_toolbox = toolbox;

      SetFeatureLoadSets(values);
      CheckLicenses();

      GlobalSettings.Deserialize(values, Toolbox);
      m_gcSettings.Deserialize(values, Toolbox);

      UserRole = UserRole.Standard;
    }

    public override void GetStorageState(int segmentNumber, Cfr21Entry.Type desired, IList<Cfr21Entry> items, Cfr21Entry.Type reset)
    {
      // Entries are written in the invariant culture.
      CultureInfo culture = CultureInfo.InvariantCulture;

      if (segmentNumber != 0)
        return;

      if ((Cfr21Entry.Type.FeatureErrorCondition & desired) != 0)
        ApplyFeatureErrorConditions(items);

      if ((Cfr21Entry.Type.Modification & desired) != 0)
      {
        SummaryHelper helper = new SummaryHelper(culture, Toolbox);
        GlobalSettings.GetModifications(m_backup.GlobalSettings, items, helper, View);
        m_gcSettings.GetModifications(m_backup.m_gcSettings, items, helper, View.GetType());
      }

      // After a reset the current state is the baseline of later change reports.
      if ((Cfr21Entry.Type.Modification & reset) != 0)
        CopyTo(m_backup);
    }

    /// <summary>
    /// The GC settings close the global settings part of the summary.
    /// </summary>
    public override void Summarize(int segmentNumber, StringBuilder builder, CultureInfo culture, SummaryMode summaryMode, int indentionLevel)
    {
      if (segmentNumber != 0)
        return;

      GlobalSettingsView view = View;
      GlobalSettings.Summarize(builder, culture, summaryMode, indentionLevel, Toolbox, view,
        (helper, level, position) =>
        {
          if (position == GlobalSettings.Position.EndGlobalSettings)
            m_gcSettings.Summarize(builder, summaryMode, helper, view.GetType(), level);
        });
    }

    #endregion
  }
}
