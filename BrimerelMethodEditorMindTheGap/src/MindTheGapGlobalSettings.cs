// MindTheGapGlobalSettings: the GC settings of a method (filament, temperatures, ionization, CI gas, tune overrides,
// cal gas), written to and read from the method, audited and summarised.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

using Brimerel.MethodEditor.Generic;

namespace Brimerel.MethodEditor.MindTheGap
{
  /// <summary>
  /// The GC settings that hold for the whole method; the view that shows them gives the names and
  /// formats used in summaries and audit entries.
  /// </summary>
  internal class MindTheGapGlobalSettings : ICopyTo<MindTheGapGlobalSettings>
  {
    #region XML names and units

    // Element names in the method XML; renaming one makes stored values fall back to defaults on load.
    private const string XmlNameFilamentOnDelay = "Filament_on_delay";
    private const string XmlNameTransferLineTemperature = "MS_transfer_line_temp";
    private const string XmlNameIonSourceTemperature = "Ion_source_temp";
    private const string XmlNameIonizationMode = "Ionization_mode";
    private const string XmlNameCiGas = "CI_gas_type";
    private const string XmlNameCiGasFlow = "CI_gas_flow";
    private const string XmlNameUseTuneEmissionCurrent = "Use_tune_emission_current";
    private const string XmlNameEmissionCurrent = "Emission_current";
    private const string XmlNameUseTuneElectronEnergy = "Use_tune_electron_energy";
    private const string XmlNameElectronEnergy = "Electron_energy";
    private const string XmlNameUseTuneCTrapEnergyOffset = "Use_tune_CTrap_energy_offset";
    private const string XmlNameCTrapEnergyOffset = "CTrap_energy_offset";
    private const string XmlNameCalGasLevel = "Cal_gas_level";

    // Units, as written to the method and shown in the grid.
    internal const string UnitDelay = "min";
    internal const string UnitTemperature = "°C";
    internal const string UnitGasFlow = "mL/min";
    internal const string UnitEmissionCurrent = "µA";
    internal const string UnitElectronEnergy = "eV";
    internal const string UnitCTrapEnergyOffset = "V";

    /// <summary>
    /// Audit entries of these settings are located under this path.
    /// </summary>
    private const string AuditCategory = "Method.Global Settings";

    #endregion

    /// <summary>
    /// Sets the defaults: filament on at once, 250 °C transfer line, 280 °C source, EI, methane at
    /// 1.5 mL/min, every value taken from the tune file, cal gas off.
    /// </summary>
    public MindTheGapGlobalSettings()
    {
      FilamentOnDelay = 0m;
      TransferLineTemperature = 250m;
      IonSourceTemperature = 280m;
      IonizationMode = MindTheGapValues.IonizationModeType.EI;
      CiGas = MindTheGapValues.CiGasType.Methane;
      CiGasFlow = 1.5m;
      UseTuneEmissionCurrent = true;
      EmissionCurrent = 50m;
      UseTuneElectronEnergy = true;
      ElectronEnergy = 70m;
      UseTuneCTrapEnergyOffset = true;
      CTrapEnergyOffset = 0m;
      CalGasLevel = MindTheGapValues.CalGasLevelType.Off;
    }

    #region settings

    /// <summary>
    /// Time after the run starts before the filament is turned on, in minutes.
    /// </summary>
    public decimal FilamentOnDelay { get; set; }

    /// <summary>
    /// Transfer line temperature in °C.
    /// </summary>
    public decimal TransferLineTemperature { get; set; }

    /// <summary>
    /// Ion source temperature in °C.
    /// </summary>
    public decimal IonSourceTemperature { get; set; }

    public MindTheGapValues.IonizationModeType IonizationMode { get; set; }

    /// <summary>
    /// The CI gas; used only in CI mode.
    /// </summary>
    public MindTheGapValues.CiGasType CiGas { get; set; }

    /// <summary>
    /// The CI gas flow in mL/min; used only in CI mode.
    /// </summary>
    public decimal CiGasFlow { get; set; }

    public bool UseTuneEmissionCurrent { get; set; }

    /// <summary>
    /// Emission current in µA; used only when the tune file's is not.
    /// </summary>
    public decimal EmissionCurrent { get; set; }

    public bool UseTuneElectronEnergy { get; set; }

    /// <summary>
    /// Electron energy in eV; used only when the tune file's is not.
    /// </summary>
    public decimal ElectronEnergy { get; set; }

    public bool UseTuneCTrapEnergyOffset { get; set; }

    /// <summary>
    /// C-Trap energy offset in V; used only when the tune file's is not.
    /// </summary>
    public decimal CTrapEnergyOffset { get; set; }

    public MindTheGapValues.CalGasLevelType CalGasLevel { get; set; }

    #endregion

    public void CopyTo(MindTheGapGlobalSettings o)
    {
      o.FilamentOnDelay = FilamentOnDelay;
      o.TransferLineTemperature = TransferLineTemperature;
      o.IonSourceTemperature = IonSourceTemperature;
      o.IonizationMode = IonizationMode;
      o.CiGas = CiGas;
      o.CiGasFlow = CiGasFlow;
      o.UseTuneEmissionCurrent = UseTuneEmissionCurrent;
      o.EmissionCurrent = EmissionCurrent;
      o.UseTuneElectronEnergy = UseTuneElectronEnergy;
      o.ElectronEnergy = ElectronEnergy;
      o.UseTuneCTrapEnergyOffset = UseTuneCTrapEnergyOffset;
      o.CTrapEnergyOffset = CTrapEnergyOffset;
      o.CalGasLevel = CalGasLevel;
    }

    #region serialization

    /// <summary>
    /// Writes every setting: numbers with their unit, switches as 1 or 0, choices by name.
    /// </summary>
    public void Serialize(IList<ISerializationObject> list, IToolbox toolbox)
    {
      ISerializeToolbox s = toolbox.SerializeToolbox;

      list.Add(s.Encapsulate(XmlNameFilamentOnDelay, FilamentOnDelay, s.Unit(UnitDelay)));
      list.Add(s.Encapsulate(XmlNameTransferLineTemperature, TransferLineTemperature, s.Unit(UnitTemperature)));
      list.Add(s.Encapsulate(XmlNameIonSourceTemperature, IonSourceTemperature, s.Unit(UnitTemperature)));
      list.Add(s.Encapsulate(XmlNameIonizationMode, IonizationMode.ToString()));
      list.Add(s.Encapsulate(XmlNameCiGas, CiGas.ToString()));
      list.Add(s.Encapsulate(XmlNameCiGasFlow, CiGasFlow, s.Unit(UnitGasFlow)));
      list.Add(s.Encapsulate(XmlNameUseTuneEmissionCurrent, UseTuneEmissionCurrent ? 1 : 0, null));
      list.Add(s.Encapsulate(XmlNameEmissionCurrent, EmissionCurrent, s.Unit(UnitEmissionCurrent)));
      list.Add(s.Encapsulate(XmlNameUseTuneElectronEnergy, UseTuneElectronEnergy ? 1 : 0, null));
      list.Add(s.Encapsulate(XmlNameElectronEnergy, ElectronEnergy, s.Unit(UnitElectronEnergy)));
      list.Add(s.Encapsulate(XmlNameUseTuneCTrapEnergyOffset, UseTuneCTrapEnergyOffset ? 1 : 0, null));
      list.Add(s.Encapsulate(XmlNameCTrapEnergyOffset, CTrapEnergyOffset, s.Unit(UnitCTrapEnergyOffset)));
      list.Add(s.Encapsulate(XmlNameCalGasLevel, CalGasLevel.ToString()));
    }

    /// <summary>
    /// Reads the settings that the method holds; a missing one keeps its current value.
    /// </summary>
    public void Deserialize(ISerializationDictionary values, IToolbox toolbox)
    {
      FilamentOnDelay = RetrieveDecimal(values, XmlNameFilamentOnDelay, UnitDelay, FilamentOnDelay, toolbox);
      TransferLineTemperature = RetrieveDecimal(values, XmlNameTransferLineTemperature, UnitTemperature, TransferLineTemperature, toolbox);
      IonSourceTemperature = RetrieveDecimal(values, XmlNameIonSourceTemperature, UnitTemperature, IonSourceTemperature, toolbox);
      IonizationMode = RetrieveEnum(values, XmlNameIonizationMode, IonizationMode);
      CiGas = RetrieveEnum(values, XmlNameCiGas, CiGas);
      CiGasFlow = RetrieveDecimal(values, XmlNameCiGasFlow, UnitGasFlow, CiGasFlow, toolbox);
      UseTuneEmissionCurrent = RetrieveSwitch(values, XmlNameUseTuneEmissionCurrent, UseTuneEmissionCurrent);
      EmissionCurrent = RetrieveDecimal(values, XmlNameEmissionCurrent, UnitEmissionCurrent, EmissionCurrent, toolbox);
      UseTuneElectronEnergy = RetrieveSwitch(values, XmlNameUseTuneElectronEnergy, UseTuneElectronEnergy);
      ElectronEnergy = RetrieveDecimal(values, XmlNameElectronEnergy, UnitElectronEnergy, ElectronEnergy, toolbox);
      UseTuneCTrapEnergyOffset = RetrieveSwitch(values, XmlNameUseTuneCTrapEnergyOffset, UseTuneCTrapEnergyOffset);
      CTrapEnergyOffset = RetrieveDecimal(values, XmlNameCTrapEnergyOffset, UnitCTrapEnergyOffset, CTrapEnergyOffset, toolbox);
      CalGasLevel = RetrieveEnum(values, XmlNameCalGasLevel, CalGasLevel);
    }

    private static decimal RetrieveDecimal(ISerializationDictionary values, string name, string unit, decimal defaultValue, IToolbox toolbox)
    {
      ISerializationAttributes attr;
      return values.OptRetrieveDecimal(name, out attr, toolbox.CreateUnitList(unit)) ?? defaultValue;
    }

    private static bool RetrieveSwitch(ISerializationDictionary values, string name, bool defaultValue)
    {
      ISerializationAttributes attr;
      int? value = values.OptRetrieveInt(name, out attr, null);
      return value.HasValue ? value.Value != 0 : defaultValue;
    }

    /// <summary>
    /// A name that is not a member of T stops loading, as an unknown lock-mass mode does.
    /// </summary>
    private static T RetrieveEnum<T>(ISerializationDictionary values, string name, T defaultValue) where T : struct
    {
      ISerializationAttributes attr;
      string text = values.OptRetrieveString(name, out attr);
      if (text == null)
        return defaultValue;

      T value;
      if (!Enum.TryParse(text.Trim(), false, out value) || !Enum.IsDefined(typeof(T), value))
        throw new SerializationException("Unknown " + name + " value \"" + text + "\".");
      return value;
    }

    #endregion

    #region audit and summary

    /// <summary>
    /// Adds an edit entry for every setting that differs from the backup, with the new value first.
    /// </summary>
    public void GetModifications(MindTheGapGlobalSettings backup, IList<Cfr21Entry> items, SummaryHelper summaryHelper, Type view)
    {
      Compare(items, FilamentOnDelay, backup.FilamentOnDelay, view, "FilamentOnDelay", summaryHelper);
      Compare(items, TransferLineTemperature, backup.TransferLineTemperature, view, "TransferLineTemperature", summaryHelper);
      Compare(items, IonSourceTemperature, backup.IonSourceTemperature, view, "IonSourceTemperature", summaryHelper);
      Compare(items, IonizationMode, backup.IonizationMode, view, "IonizationMode", summaryHelper);
      Compare(items, CiGas, backup.CiGas, view, "CiGas", summaryHelper);
      Compare(items, CiGasFlow, backup.CiGasFlow, view, "CiGasFlow", summaryHelper);
      Compare(items, UseTuneEmissionCurrent, backup.UseTuneEmissionCurrent, view, "UseTuneEmissionCurrent", summaryHelper);
      Compare(items, EmissionCurrent, backup.EmissionCurrent, view, "EmissionCurrent", summaryHelper);
      Compare(items, UseTuneElectronEnergy, backup.UseTuneElectronEnergy, view, "UseTuneElectronEnergy", summaryHelper);
      Compare(items, ElectronEnergy, backup.ElectronEnergy, view, "ElectronEnergy", summaryHelper);
      Compare(items, UseTuneCTrapEnergyOffset, backup.UseTuneCTrapEnergyOffset, view, "UseTuneCTrapEnergyOffset", summaryHelper);
      Compare(items, CTrapEnergyOffset, backup.CTrapEnergyOffset, view, "CTrapEnergyOffset", summaryHelper);
      Compare(items, CalGasLevel, backup.CalGasLevel, view, "CalGasLevel", summaryHelper);
    }

    private static void Compare(IList<Cfr21Entry> items, object current, object previous, Type view, string propertyName, SummaryHelper summaryHelper)
    {
      if (current.Equals(previous))
        return;

      string name;
      string currentValue = summaryHelper.GetCfr21Text(current, view, propertyName, out name);
      string previousValue = summaryHelper.GetCfr21Text(previous, view, propertyName, out name);
      items.Add(new Cfr21Entry(Cfr21Entry.CauseEdited, AuditCategory + "." + name, currentValue, previousValue));
    }

    /// <summary>
    /// Writes the settings in effect into the global settings part of a summary: the CI gas only in
    /// CI mode, and a value that overrides the tune file only while its switch is off.
    /// </summary>
    public void Summarize(StringBuilder builder, SummaryMode summaryMode, SummaryHelper helper, Type view, int indentionLevel)
    {
      Summarize(builder, summaryMode, helper, view, "FilamentOnDelay", FilamentOnDelay, indentionLevel);
      Summarize(builder, summaryMode, helper, view, "TransferLineTemperature", TransferLineTemperature, indentionLevel);
      Summarize(builder, summaryMode, helper, view, "IonSourceTemperature", IonSourceTemperature, indentionLevel);
      Summarize(builder, summaryMode, helper, view, "IonizationMode", IonizationMode, indentionLevel);
      if (IonizationMode == MindTheGapValues.IonizationModeType.CI)
      {
        Summarize(builder, summaryMode, helper, view, "CiGas", CiGas, indentionLevel);
        Summarize(builder, summaryMode, helper, view, "CiGasFlow", CiGasFlow, indentionLevel);
      }
      Summarize(builder, summaryMode, helper, view, "UseTuneEmissionCurrent", UseTuneEmissionCurrent, indentionLevel);
      if (!UseTuneEmissionCurrent)
        Summarize(builder, summaryMode, helper, view, "EmissionCurrent", EmissionCurrent, indentionLevel);
      Summarize(builder, summaryMode, helper, view, "UseTuneElectronEnergy", UseTuneElectronEnergy, indentionLevel);
      if (!UseTuneElectronEnergy)
        Summarize(builder, summaryMode, helper, view, "ElectronEnergy", ElectronEnergy, indentionLevel);
      Summarize(builder, summaryMode, helper, view, "UseTuneCTrapEnergyOffset", UseTuneCTrapEnergyOffset, indentionLevel);
      if (!UseTuneCTrapEnergyOffset)
        Summarize(builder, summaryMode, helper, view, "CTrapEnergyOffset", CTrapEnergyOffset, indentionLevel);
      Summarize(builder, summaryMode, helper, view, "CalGasLevel", CalGasLevel, indentionLevel);
    }

    /// <summary>
    /// One line in the RTF summary, one property in the Chromeleon export.
    /// </summary>
    private static void Summarize(StringBuilder builder, SummaryMode summaryMode, SummaryHelper helper, Type view, string propertyName, object value, int indentionLevel)
    {
      if (summaryMode == SummaryMode.RTF)
        builder.AppendLine(helper.GetSummaryText(value, view, propertyName));
      else
        helper.EmitChromeleonComponents(value, view, propertyName, indentionLevel);
    }

    #endregion
  }
}
