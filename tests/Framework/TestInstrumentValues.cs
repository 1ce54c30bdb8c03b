/*
 * Supplies the limits, names and hooks the editor framework asks an instrument for, all fixed so
 * tests get a predictable method. Examples are masses from 50 to 2000, method times from 0 to 100
 * with a default of 10, and a collision energy of 35 in NCE mode. Resolution is the one setting
 * that changes, and it moves in a loop: GetSegmentSettings wraps it for saving,
 * SetSegmentSettingsPrepare turns read XML nodes into untyped entries, SetSegmentSettings parses
 * the value back, and Summarize prints it. Serialized is settable so a test can narrow what is
 * saved, while the tune-file, help, storage-state and segment-UI hooks do nothing or give null or
 * false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace MethodEditor.Tests.Framework
{
    /// <summary>
    /// The instrument values of a plain test instrument: the framework's defaults, every list and
    /// switch serialized, and one instrument setting ("Resolution") held per segment.
    /// </summary>
    internal class TestInstrumentValues : IInstrumentValues
    {
        /// <summary>
        /// This is an internal field, so a test can set it in an object initializer, as
        /// SummaryTests does with 35000. Reading a method that carries the setting overwrites it
        /// through SetSegmentSettings.
        /// </summary>
        internal decimal Resolution = 70000m;

        public int ScanElementIdStart => 1;
        public int MassTableIdStart => 1;
        public string InstrumentNameMethod => "TestInstrument";
        public string InstrumentNameUi => "Test instrument";
        /// <summary>
        /// Casting -1L sets every bit of the flags enum, so every editor element counts as visible,
        /// including bits that have no name.
        /// </summary>
        public EditorElements Visible => (EditorElements)(-1L);
        /// <summary>
        /// Serialized has the same all-bits default as Visible. TimedSwitchTests narrows it to
        /// DivertValve alone to change what the serializer writes.
        /// </summary>
        public EditorElements Serialized { get; set; } = (EditorElements)(-1L);
        public EditorProperties Properties => EditorProperties.None;
        public bool SerializeFlat => false;
        public string TemplateName => "Templates";
        public string ToolsName => "Tools";
        public string SystemTemplatePath => null;
        public string UserTemplatePath => null;
        public decimal MethodTimeDefault => 10m;
        public decimal MethodTimeMinimum => 0m;
        public decimal MethodTimeMaximum => 100m;
        public decimal MassRangeMinimum => 50m;
        public decimal MassRangeMaximum => 2000m;
        public decimal MassRangeMinimumAccompaniedByMassCalculator => 50m;
        public decimal MassRangeMaximumAccompaniedByMassCalculator => 2000m;
        public decimal MassRangeDefaultMinimum => 100m;
        public int MassRangeFractionsValue => 4;
        public decimal MassRangeIncrement => 1m;
        public object DeltaMzDefault => 10m;
        public decimal DeltaMzDefaultUi => 10m;
        public decimal DeltaMzMinimum => 0.1m;
        public decimal DeltaMzMaximum => 100m;
        public int DeltaMzFractions => 2;
        public object SourceCidDefault => 0m;
        public decimal SourceCidDefaultUi => 0m;
        public decimal SourceCidMinimum => 0m;
        public decimal SourceCidMaximum => 100m;
        public int SourceCidFractions => 1;
        public int ChargeStateDefaultUi => 1;
        public int ChargeStateMaximum => 8;
        public int MsxGroupIdDefaultUi => 1;
        public int MsxGroupIdMaximum => 10;
        public bool PolarityDefaultIsPositive => true;
        public CollisionEnergyMode CollisionEnergyMode => CollisionEnergyMode.Nce;
        public CollisionEnergyMode CollisionEnergyModeDefault => CollisionEnergyMode.Nce;
        public object GetCollisionEnergyDefault(CollisionEnergyMode mode) => 35m;
        public decimal GetCollisionEnergyDefaultUi(CollisionEnergyMode mode) => 35m;
        public decimal GetCollisionEnergyMinimum(CollisionEnergyMode mode) => 0m;
        public decimal GetCollisionEnergyMaximum(CollisionEnergyMode mode) => 200m;
        public int GetCollisionEnergyFractions(CollisionEnergyMode mode) => 1;
        public event EventHandler IsolationWindowChanged { add { } remove { } }
        public event EventHandler MsxGroupElementMaximumChanged { add { } remove { } }
        /// <summary>
        /// Every list gets an absolute isolation window of 2.
        /// </summary>
        public decimal GetIsolationWindow(EditorElements list, out bool isAbsolute) { isAbsolute = true; return 2m; }
        public int GetMsxGroupElementCurrentMaximum(EditorElements list) => 10;
        public int GetMsxGroupElementAbsoluteMaximum(EditorElements list) => 10;
        public string GetMsxGroupLimitingObjectName(EditorElements list) => "test";
        public TableField GetVisibleTableColumns(EditorElements table, TableField standardValue) => TableField.None;
        /// <summary>
        /// Both counts are left as the caller passed them in.
        /// </summary>
        public void GetTableMaximumRowCount(Type tableType, ref int uncompressed, ref int compressed) { }
        public string GetTableColumnText(CultureInfo culture, TableField field, TableColumnText portion, string standardValue) => null;
        public string[] GetAlternateColumnHeaderNames(TableField field) => null;
        /// <summary>
        /// There is one adduct per polarity, each of which is also that polarity's default, and no
        /// inline units.
        /// </summary>
        public void GetAdductsAndDefaults(out string[] positives, out string[] negatives, out string[] captions, out string[] inlineUnits,
                                          out string defaultPositive, out string defaultNegative)
        {
            positives = new[] { "+H" };
            negatives = new[] { "-H" };
            captions = new[] { "M+H", "M-H" };
            inlineUnits = new string[0];
            defaultPositive = "+H";
            defaultNegative = "-H";
        }
        public string TunefileSuffix => "tune";
        public ITuneInformationReference[] SelectableTunefileReferences => null;
        public string Validate(ITunefilesData tunefiles, int index, out Cfr21Entry.Type type) { type = Cfr21Entry.Type.None; return null; }
        public IParentNode GetSegmentSettingsUi(int segmentNumber, object parent) => null;

        /// <summary>
        /// Wraps the current Resolution in a one-entry dictionary under the name SetSegmentSettings
        /// looks up. The segment number is not used, so all segments read and write the same field.
        /// </summary>
        public ISerializationDictionary GetSegmentSettings(int segmentNumber)
        {
            return new SerializationDictionary(new List<ISerializationObject> { new SerializationObject("Resolution", Resolution, null) });
        }

        /// <summary>
        /// Builds untyped entries from the read XML elements, keyed by the element name and its
        /// FullInternalName attribute. Elements that TryCreateEmpty refuses are skipped, and the
        /// text of each accepted element is kept for typed parsing later.
        /// </summary>
        public ISerializationDictionary SetSegmentSettingsPrepare(IList<XmlNode> xmlNodes)
        {
            var values = new List<ISerializationObject>();
            foreach (XmlNode element in xmlNodes)
            {
                SerializationObject value;
                if (SerializationObject.TryCreateEmpty(element.Name, element.Attributes["FullInternalName"].Value, null, out value))
                {
                    value.Text = element.InnerText;
                    values.Add(value);
                }
            }
            return new SerializationDictionary(values);
        }

        public void SetSegmentSettings(int segmentNumber, ISerializationDictionary values)
        {
            ISerializationAttributes attributes;
            // OptRetrieveDecimal gives null when no Resolution entry was read, and ?? then keeps
            // the current value, so a method without the setting leaves Resolution unchanged.
            Resolution = values.OptRetrieveDecimal("Resolution", out attributes, null) ?? Resolution;
        }

        public void GetStorageState(int segmentNumber, Cfr21Entry.Type desired, IList<Cfr21Entry> items, Cfr21Entry.Type reset) { }

        public void Summarize(int segmentNumber, StringBuilder builder, CultureInfo culture, SummaryMode summaryMode, int indentionLevel)
        {
            // Writes the value in the summary's culture. Under the invariant culture 35000m prints
            // as "Resolution 35000", which SummaryTests looks for.
            builder.AppendLine("Resolution " + Resolution.ToString(culture));
        }

        public bool RequestHelp(IntPtr controlHandle, EditorElements element, INode hoveredElement) => false;
    }
}
