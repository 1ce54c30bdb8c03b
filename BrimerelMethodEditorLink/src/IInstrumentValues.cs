/*
 * Gives the framework an instrument's names, limits, defaults and per-segment settings through one
 * contract. The EditorElements values Visible and Serialized select editor parts, and the list and
 * table methods below take one of those values to say which list or table they are asked about.
 * The two events tell listeners to ask GetIsolationWindow and the MSX group maxima again. For
 * segment settings, SetSegmentSettingsPrepare turns XML nodes into an ISerializationDictionary,
 * which is the type SetSegmentSettings takes for a segment number, while GetSegmentSettings
 * returns that type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// The instrument's limits and defaults that the framework asks for.
    /// </summary>
    public interface IInstrumentValues
    {
        int ScanElementIdStart { get; }
        int MassTableIdStart { get; }

        string InstrumentNameMethod { get; }
        string InstrumentNameUi { get; }
        /// <summary>
        /// Both are flag sets, so a part counts when its bit is set; a part can be visible without
        /// being serialized, or the reverse.
        /// </summary>
        EditorElements Visible { get; }
        EditorElements Serialized { get; }
        EditorProperties Properties { get; }
        bool SerializeFlat { get; }

        string TemplateName { get; }
        string ToolsName { get; }
        string SystemTemplatePath { get; }
        string UserTemplatePath { get; }

        decimal MethodTimeDefault { get; }
        decimal MethodTimeMinimum { get; }
        decimal MethodTimeMaximum { get; }

        decimal MassRangeMinimum { get; }
        decimal MassRangeMaximum { get; }
        decimal MassRangeMinimumAccompaniedByMassCalculator { get; }
        decimal MassRangeMaximumAccompaniedByMassCalculator { get; }
        decimal MassRangeDefaultMinimum { get; }
        int MassRangeFractionsValue { get; }
        decimal MassRangeIncrement { get; }

        object DeltaMzDefault { get; }
        decimal DeltaMzDefaultUi { get; }
        decimal DeltaMzMinimum { get; }
        decimal DeltaMzMaximum { get; }
        int DeltaMzFractions { get; }

        object SourceCidDefault { get; }
        decimal SourceCidDefaultUi { get; }
        decimal SourceCidMinimum { get; }
        decimal SourceCidMaximum { get; }
        int SourceCidFractions { get; }

        int ChargeStateDefaultUi { get; }
        int ChargeStateMaximum { get; }
        int MsxGroupIdDefaultUi { get; }
        int MsxGroupIdMaximum { get; }
        bool PolarityDefaultIsPositive { get; }

        /// <summary>
        /// A mode may hold both kinds (Hcd is Nce | Ce), so the getters below take a mode and
        /// answer for the kind asked, e.g. Nce for the normalized energy.
        /// </summary>
        CollisionEnergyMode CollisionEnergyMode { get; }
        CollisionEnergyMode CollisionEnergyModeDefault { get; }
        object GetCollisionEnergyDefault(CollisionEnergyMode mode);
        decimal GetCollisionEnergyDefaultUi(CollisionEnergyMode mode);
        decimal GetCollisionEnergyMinimum(CollisionEnergyMode mode);
        decimal GetCollisionEnergyMaximum(CollisionEnergyMode mode);
        int GetCollisionEnergyFractions(CollisionEnergyMode mode);

        event EventHandler IsolationWindowChanged;
        event EventHandler MsxGroupElementMaximumChanged;
        /// <summary>
        /// The returned width alone does not say how to read it; isAbsolute carries that.
        /// </summary>
        decimal GetIsolationWindow(EditorElements list, out bool isAbsolute);
        /// <summary>
        /// The current maximum can change at run time, as MsxGroupElementMaximumChanged signals,
        /// while the absolute maximum is the upper bound.
        /// </summary>
        int GetMsxGroupElementCurrentMaximum(EditorElements list);
        int GetMsxGroupElementAbsoluteMaximum(EditorElements list);
        string GetMsxGroupLimitingObjectName(EditorElements list);

        /// <summary>
        /// The framework passes its own column mask in standardValue and uses the TableField mask
        /// that comes back.
        /// </summary>
        TableField GetVisibleTableColumns(EditorElements table, TableField standardValue);
        /// <summary>
        /// Both counts are ref, so the caller's values stay when an implementation leaves them
        /// unchanged.
        /// </summary>
        void GetTableMaximumRowCount(Type tableType, ref int uncompressed, ref int compressed);
        string GetTableColumnText(CultureInfo culture, TableField field, TableColumnText portion, string standardValue);
        string[] GetAlternateColumnHeaderNames(TableField field);
        /// <summary>
        /// All six arrays and defaults are out parameters and must be assigned before return.
        /// </summary>
        void GetAdductsAndDefaults(out string[] positives, out string[] negatives, out string[] captions, out string[] inlineUnits,
                                   out string defaultPositive, out string defaultNegative);

        string TunefileSuffix { get; }
        ITuneInformationReference[] SelectableTunefileReferences { get; }
        /// <summary>
        /// Checks the switch at index of tunefiles.Switches and returns the message, with its kind
        /// in type.
        /// </summary>
        string Validate(ITunefilesData tunefiles, int index, out Cfr21Entry.Type type);

        IParentNode GetSegmentSettingsUi(int segmentNumber, object parent);
        ISerializationDictionary GetSegmentSettings(int segmentNumber);
        ISerializationDictionary SetSegmentSettingsPrepare(IList<XmlNode> xmlNodes);
        void SetSegmentSettings(int segmentNumber, ISerializationDictionary values);
        /// <summary>
        /// desired selects which kinds to report into items, and reset names the kinds whose state
        /// is reset.
        /// </summary>
        void GetStorageState(int segmentNumber, Cfr21Entry.Type desired, IList<Cfr21Entry> items, Cfr21Entry.Type reset);
        void Summarize(int segmentNumber, StringBuilder builder, CultureInfo culture, SummaryMode summaryMode, int indentionLevel);

        bool RequestHelp(IntPtr controlHandle, EditorElements element, INode hoveredElement);
    }
}
