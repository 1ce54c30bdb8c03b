// MindTheGapGlobalSettingsView: the global settings page of the GC instrument, the common settings plus the GC ones.
using System.ComponentModel;

using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.PropertyGrids;

using Brimerel.MethodEditor.Generic;

namespace Brimerel.MethodEditor.MindTheGap
{
  /// <summary>
  /// Property-grid view over the global settings of MindTheGapValues; the GC entries take their help
  /// texts from MindTheGapDescriptions, and the entries that depend on a mode or switch are shown
  /// only while they are in effect.
  /// </summary>
  internal class MindTheGapGlobalSettingsView : GlobalSettingsView, IParentNode
  {
    /// <summary>
    /// The values whose GC settings this view reads and writes. The view keeps no copy of its own,
    /// so every edit here lands in the same settings object that MindTheGapValues serializes and
    /// summarizes.
    /// </summary>
    private MindTheGapValues m_values;

    /// <summary>
    /// The node of the segment whose page shows these settings; null for the view of the values.
    /// </summary>
    private object m_parentNode;

    /// <summary>
    /// MindTheGapValues passes the segment's parent node from GetSegmentSettingsUi, and null from
    /// CreateGlobalSettingsView. The base class receives the same values for the common settings.
    /// </summary>
    internal MindTheGapGlobalSettingsView(MindTheGapValues values, object parentNode)
      : base(values)
    {
      m_values = values;
      m_parentNode = parentNode;
    }

    /// <summary>
    /// Hidden from the grid; it exists only to satisfy IParentNode by returning the node given at
    /// construction.
    /// </summary>
    [Browsable(false)]
    public object Node
    {
      get { return m_parentNode; }
    }

    /// <summary>
    /// Resolved through m_values on every access rather than cached. SetSegmentSettings copies
    /// defaults and loaded values into the settings object that GcSettings returns, and each entry
    /// here reads whatever that object holds at the time.
    /// </summary>
    private MindTheGapGlobalSettings Gc
    {
      get { return m_values.GcSettings; }
    }

    /// <summary>
    /// Accepts 0 to 10000 in the delay unit that MindTheGapGlobalSettings declares.
    /// </summary>
    [Category(CategoryGlobalSettings), DisplayName("Filament on delay"), DescriptionName("Filament on delay", typeof(MindTheGapDescriptions))]
    [Lend(typeof(ISegmentView), ParentCollect = true)]
    [NumericCheck("0", "10000", 2, Units = MindTheGapGlobalSettings.UnitDelay)]
    public decimal FilamentOnDelay
    {
      get { return Gc.FilamentOnDelay; }
      set { Gc.FilamentOnDelay = value; }
    }

    /// <summary>
    /// The transfer line and ion source temperatures share the same 100 to 350 range and
    /// temperature unit.
    /// </summary>
    [Category(CategoryGlobalSettings), DisplayName("MS transfer line temp"), DescriptionName("MS transfer line temp", typeof(MindTheGapDescriptions))]
    [Lend(typeof(ISegmentView), ParentCollect = true)]
    [NumericCheck("100", "350", 0, Units = MindTheGapGlobalSettings.UnitTemperature)]
    public decimal TransferLineTemperature
    {
      get { return Gc.TransferLineTemperature; }
      set { Gc.TransferLineTemperature = value; }
    }

    [Category(CategoryGlobalSettings), DisplayName("Ion source temp"), DescriptionName("Ion source temp", typeof(MindTheGapDescriptions))]
    [Lend(typeof(ISegmentView), ParentCollect = true)]
    [NumericCheck("100", "350", 0, Units = MindTheGapGlobalSettings.UnitTemperature)]
    public decimal IonSourceTemperature
    {
      get { return Gc.IonSourceTemperature; }
      set { Gc.IonSourceTemperature = value; }
    }

    /// <summary>
    /// The mode decides the polarity the experiments show and which CI entries appear, so a change
    /// makes the editor rebuild what it shows.
    /// </summary>
    [Category(CategoryGlobalSettings), DisplayName("Ionization mode"), DescriptionName("Ionization mode", typeof(MindTheGapDescriptions))]
    [Lend(typeof(ISegmentView), ParentCollect = true), RefreshProperties(RefreshProperties.All)]
    public MindTheGapValues.IonizationModeType IonizationMode
    {
      get { return Gc.IonizationMode; }
      // RefreshProperties.All makes the grid read every entry again, which re-evaluates ShowCiGas.
      // The toolbox call then refreshes what the editor shows outside this grid.
      set
      {
        Gc.IonizationMode = value;

        // Toolbox may not be assigned yet; in that case only the stored mode changes and nothing
        // is refreshed.
        if (m_values.Toolbox != null)
          m_values.Toolbox.SelectionUpdated(true);
      }
    }

    [Browsable(false)]
    internal bool ShowCiGas
    {
      // True only in CI mode, so in EI the two CI gas entries are hidden. Switching to EI does not
      // reset CiGas or CiGasFlow, so their last values stay in the settings.
      get { return Gc.IonizationMode == MindTheGapValues.IonizationModeType.CI; }
    }

    [Category(CategoryGlobalSettings), DisplayName("CI gas type"), DescriptionName("CI gas type", typeof(MindTheGapDescriptions))]
    [Lend(typeof(ISegmentView), ParentCollect = true)]
    [ShowIf("ShowCiGas")]
    public MindTheGapValues.CiGasType CiGas
    {
      get { return Gc.CiGas; }
      set { Gc.CiGas = value; }
    }

    /// <summary>
    /// Flow is limited to 0 to 5 in the gas-flow unit and is shown under the same condition as the
    /// gas type.
    /// </summary>
    [Category(CategoryGlobalSettings), DisplayName("CI gas flow"), DescriptionName("CI gas flow", typeof(MindTheGapDescriptions))]
    [Lend(typeof(ISegmentView), ParentCollect = true)]
    [NumericCheck("0", "5", 1, Units = MindTheGapGlobalSettings.UnitGasFlow)]
    [ShowIf("ShowCiGas")]
    public decimal CiGasFlow
    {
      get { return Gc.CiGasFlow; }
      set { Gc.CiGasFlow = value; }
    }

    /// <summary>
    /// The switches are shown as True and False; the converter also gives those texts to summaries
    /// and audit entries.
    /// </summary>
    [Category(CategoryGlobalSettings), DisplayName("Use tune emission current"), DescriptionName("Use tune emission current", typeof(MindTheGapDescriptions))]
    [Lend(typeof(ISegmentView), ParentCollect = true), RefreshProperties(RefreshProperties.All)]
    [Editor(typeof(BooleanConverter), typeof(TypeConverter))]
    public bool UseTuneEmissionCurrent
    {
      get { return Gc.UseTuneEmissionCurrent; }
      // The setter only stores the switch. The grid refresh that follows re-reads
      // ShowEmissionCurrent, so the manual entry appears or disappears at once.
      set { Gc.UseTuneEmissionCurrent = value; }
    }

    [Browsable(false)]
    internal bool ShowEmissionCurrent
    {
      // The inverse of the switch. With UseTuneEmissionCurrent true, this is false and
      // EmissionCurrent is hidden; the hidden value is still kept.
      get { return !Gc.UseTuneEmissionCurrent; }
    }

    [Category(CategoryGlobalSettings), DisplayName("Emission current"), DescriptionName("Emission current", typeof(MindTheGapDescriptions))]
    [Lend(typeof(ISegmentView), ParentCollect = true)]
    [NumericCheck("0", "100", 0, Units = MindTheGapGlobalSettings.UnitEmissionCurrent)]
    [ShowIf("ShowEmissionCurrent")]
    public decimal EmissionCurrent
    {
      get { return Gc.EmissionCurrent; }
      set { Gc.EmissionCurrent = value; }
    }

    [Category(CategoryGlobalSettings), DisplayName("Use tune electron energy"), DescriptionName("Use tune electron energy", typeof(MindTheGapDescriptions))]
    [Lend(typeof(ISegmentView), ParentCollect = true), RefreshProperties(RefreshProperties.All)]
    [Editor(typeof(BooleanConverter), typeof(TypeConverter))]
    public bool UseTuneElectronEnergy
    {
      get { return Gc.UseTuneElectronEnergy; }
      set { Gc.UseTuneElectronEnergy = value; }
    }

    [Browsable(false)]
    internal bool ShowElectronEnergy
    {
      // Follows the same pattern as ShowEmissionCurrent: choosing the tune value hides the manual
      // ElectronEnergy entry.
      get { return !Gc.UseTuneElectronEnergy; }
    }

    /// <summary>
    /// Unlike the other numeric entries here, the lower bound is 5, not 0, so the range is 5 to
    /// 100.
    /// </summary>
    [Category(CategoryGlobalSettings), DisplayName("Electron energy"), DescriptionName("Electron energy", typeof(MindTheGapDescriptions))]
    [Lend(typeof(ISegmentView), ParentCollect = true)]
    [NumericCheck("5", "100", 0, Units = MindTheGapGlobalSettings.UnitElectronEnergy)]
    [ShowIf("ShowElectronEnergy")]
    public decimal ElectronEnergy
    {
      get { return Gc.ElectronEnergy; }
      set { Gc.ElectronEnergy = value; }
    }

    [Category(CategoryGlobalSettings), DisplayName("Use tune file C-Trap energy offset"), DescriptionName("Use tune file C-Trap energy offset", typeof(MindTheGapDescriptions))]
    [Lend(typeof(ISegmentView), ParentCollect = true), RefreshProperties(RefreshProperties.All)]
    [Editor(typeof(BooleanConverter), typeof(TypeConverter))]
    public bool UseTuneCTrapEnergyOffset
    {
      get { return Gc.UseTuneCTrapEnergyOffset; }
      set { Gc.UseTuneCTrapEnergyOffset = value; }
    }

    [Browsable(false)]
    internal bool ShowCTrapEnergyOffset
    {
      // False while the tune file offset is used, which hides CTrapEnergyOffset.
      get { return !Gc.UseTuneCTrapEnergyOffset; }
    }

    /// <summary>
    /// The only entry that accepts negative values; for example, -20 and 20 are both within range.
    /// </summary>
    [Category(CategoryGlobalSettings), DisplayName("C-Trap energy offset"), DescriptionName("C-Trap energy offset", typeof(MindTheGapDescriptions))]
    [Lend(typeof(ISegmentView), ParentCollect = true)]
    [NumericCheck("-20", "20", 1, Units = MindTheGapGlobalSettings.UnitCTrapEnergyOffset)]
    [ShowIf("ShowCTrapEnergyOffset")]
    public decimal CTrapEnergyOffset
    {
      get { return Gc.CTrapEnergyOffset; }
      set { Gc.CTrapEnergyOffset = value; }
    }

    /// <summary>
    /// Has no ShowIf condition, so it stays visible in both ionization modes; the CI level can be
    /// chosen while the mode is EI.
    /// </summary>
    [Category(CategoryGlobalSettings), DisplayName("Cal gas level"), DescriptionName("Cal gas level", typeof(MindTheGapDescriptions))]
    [Lend(typeof(ISegmentView), ParentCollect = true)]
    public MindTheGapValues.CalGasLevelType CalGasLevel
    {
      get { return Gc.CalGasLevel; }
      set { Gc.CalGasLevel = value; }
    }
  }
}
