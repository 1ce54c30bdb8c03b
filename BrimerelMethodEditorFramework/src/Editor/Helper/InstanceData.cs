/*
 * Holds the table column texts for one editor instance, plus per-instance lookups, and owns image
 * managers that it disposes. The parameterless constructor builds Defaults, which maps each
 * TableField to its texts per TableColumnText, then fills in derived entries such as cell, caption
 * and combined "text [unit]" forms. The constructor taking IInstrumentValues runs that first. It
 * then builds a separate FieldNames map by asking the instrument about each non-null default, and
 * collects alternate header names per field. Lookups go through GetDefault, GetFieldName and the
 * two table getters, and Dispose clears everything while guarding against running twice.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using static Brimerel.MethodEditor.Framework.Implementation.ImageManager;
using Brimerel.MethodEditor.Framework.RetractableControls.Chromatogram;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Framework.Editor.Helper
{
    class InstanceData : IDisposable
    {
        internal InstanceData()
        {
            this.Defaults = new Dictionary<TableField, Dictionary<TableColumnText, string>>(23);
            // Mass has an explicit Cell, so after completion Cell is "Mass", CellUnit "m/z" and
            // ExtHeaderUnit "Mass [m/z]", while Caption falls back to the header "Value" and
            // ExtCaptionUnit becomes "Value [m/z]".
            this.Defaults[TableField.Mass] = new Dictionary<TableColumnText, string>(23) {
              {TableColumnText.Header, "Value"},
              {TableColumnText.Unit,   "m/z"},
              {TableColumnText.Cell,   "Mass"},
              {TableColumnText.ToolTip, "Mass over z of a peak for which the instrument has to do something."}
            };
            this.Defaults[TableField.Polarity] = new Dictionary<TableColumnText, string>(23) {
              {TableColumnText.Header, "Polarity"},
              {TableColumnText.Unit,   ""},
              {TableColumnText.ToolTip, "The polarity of the experiment that needs to be matched for peak detection."}
            };
            // Start gets Cell "Start" and ExtHeaderUnit "Start [min]" from Header and Unit; its
            // explicit Caption yields ExtCaptionUnit "Time: Start [min]".
            this.Defaults[TableField.Start] = new Dictionary<TableColumnText, string>(23) {
              {TableColumnText.Header, "Start"},
              {TableColumnText.Unit,   "min"},
              {TableColumnText.Caption, "Time: Start"},
              {TableColumnText.ToolTip, "Time since when the table entry is taken into account. A missing value means \"since acquisition start\"."}
            };
            this.Defaults[TableField.End] = new Dictionary<TableColumnText, string>(23) {
              {TableColumnText.Header, "End"},
              {TableColumnText.Unit,   "min"},
              {TableColumnText.Caption, "Time: End"},
              {TableColumnText.ToolTip, "Time until the table entry is taken into account. A missing value means \"until acquisition end\"."}
            };
            this.Defaults[TableField.Conditions] = new Dictionary<TableColumnText, string>(23) {
              {TableColumnText.Header, "FragmentationEnergy"},
              {TableColumnText.Unit,   ""},
              {TableColumnText.Cell,   "(N)CE"},
              {TableColumnText.Caption,   "Collision Energy"},
              {TableColumnText.ToolTip, "Overwrite the standard value of the experiment or the value taken from the tunefile."}
            };
            this.Defaults[TableField.MSxId] = new Dictionary<TableColumnText, string>(23) {
              {TableColumnText.Header, "MsxId"},
              {TableColumnText.Unit,   ""},
              {TableColumnText.Cell,   "MSX ID"},
              {TableColumnText.Caption,   "MSX ID"},
              {TableColumnText.ToolTip, "Elements with the same multiplexing group ID share some injection properties."}
            };
            // ChargeState sets CellUnit and CaptionUnit to "z" while Unit is empty, so the
            // composed texts become "CS [z]" and "Charge State [z]".
            this.Defaults[TableField.ChargeState] = new Dictionary<TableColumnText, string>(23) {
              {TableColumnText.Header, "ChargeState"},
              {TableColumnText.Unit,   ""},
              {TableColumnText.Cell,   "CS"},
              {TableColumnText.CellUnit, "z"},
              {TableColumnText.Caption, "Charge State"},
              {TableColumnText.CaptionUnit, "z"},
              {TableColumnText.ToolTip, "Charge of the peak must be assumed for processing. A missing entry means \"all change states\"."}
            };
            this.Defaults[TableField.DeltaMz] = new Dictionary<TableColumnText, string>(23) {
              {TableColumnText.Header, "DeltaMz"},
              {TableColumnText.Unit,   "m/z"},
              {TableColumnText.Cell,   "∆ Mass"},
              {TableColumnText.Caption,   "Delta"},
              {TableColumnText.ToolTip, "Difference to the mass over z for which the instrument has to do something"}
            };
            this.Defaults[TableField.SourceCid] = new Dictionary<TableColumnText, string>(23) {
              {TableColumnText.Header, "SourceCid"},
              {TableColumnText.Unit,   "eV"},
              {TableColumnText.Cell,   "Source CID"},
              {TableColumnText.Caption,   "Source CID"},
              {TableColumnText.ToolTip, "Overwrite the standard value of the experiment or from the tunefile."}
              };
            this.Defaults[TableField.Comment] = new Dictionary<TableColumnText, string>(23) {
              {TableColumnText.Header, "Comment"},
              {TableColumnText.Unit,   ""},
              {TableColumnText.ToolTip, "This can be arbitrary text."}
            };
            // Formula supplies both Ext texts, so they stay "Formula [M]" instead of being
            // composed from its empty unit.
            this.Defaults[TableField.Formula] = new Dictionary<TableColumnText, string>(23) {
              {TableColumnText.Header, HeaderFormulaWithSpeciesDescriptor},
              {TableColumnText.Unit,   ""},
              {TableColumnText.ExtHeaderUnit,   "Formula [M]"},
              {TableColumnText.ExtCaptionUnit,   "Formula [M]"},
              {TableColumnText.ToolTip, "Formula used to calculate the Mass.\nA charge value is required for calculation.\nAlso consider setting an adduct in the species column."}
            };
            this.Defaults[TableField.Species] = new Dictionary<TableColumnText, string>(23) {
              {TableColumnText.Header, "Species"},
              {TableColumnText.Unit,   ""},
              {TableColumnText.ToolTip, "Species can be an adduct or a IUPAC notation. Also set a formula."}
            };
            // All has null Header and Unit, so CellUnit, Caption, CaptionUnit and ExtCaptionUnit
            // end up null, and ExtHeaderUnit equals its Cell "Formula"; the instrument constructor
            // copies these nulls without asking.
            this.Defaults[TableField.All] = new Dictionary<TableColumnText, string>(23) {
              {TableColumnText.Header, null},
              {TableColumnText.Unit,   null},
              {TableColumnText.Cell,   HeaderFormulaWithSpeciesDescriptor},
              {TableColumnText.ToolTip, "Formula used to calculate the Mass, species are delimited by a space.\nSpecies can be an adduct or a IUPAC notation.\nA charge value is required for calculation."}
            };
            // Only the inner dictionaries are changed while Defaults.Values is enumerated;
            // Defaults itself is left unchanged, so the enumeration stays valid. Only missing keys
            // are filled, so explicit entries always win.
            foreach (Dictionary<TableColumnText, string> anyDict in this.Defaults.Values) {
                // Every field dictionary must contain Header and Unit keys; the indexer throws
                // KeyNotFoundException for a field that lacks one.
                string header = anyDict[TableColumnText.Header];
                string unit   = anyDict[TableColumnText.Unit];
                string caption, cell, cellUnit, captionUnit, text;
                if (!anyDict.TryGetValue(TableColumnText.Cell, out cell)) {
                    cell = header;
                    anyDict[TableColumnText.Cell] = cell;
                }
                if (!anyDict.TryGetValue(TableColumnText.CellUnit, out cellUnit)) {
                    cellUnit = unit;
                    anyDict[TableColumnText.CellUnit] = cellUnit;
                }
                if    (!anyDict.TryGetValue(TableColumnText.ExtHeaderUnit, out text)) {
                    // The bracketed form is used only when both parts are non-empty: Polarity,
                    // with an empty unit, gets just "Polarity". Invariant culture keeps the format
                    // independent of the thread culture.
                    if(String.IsNullOrEmpty(cell) || String.IsNullOrEmpty(cellUnit))
                        text = cell;
                    else
                        text = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} [{1}]", cell, cellUnit);
                    anyDict[TableColumnText.ExtHeaderUnit] = text;
                }
                if (!anyDict.TryGetValue(TableColumnText.Caption, out caption)) {
                    caption = header;
                    anyDict[TableColumnText.Caption] = caption;
                }
                if (!anyDict.TryGetValue(TableColumnText.CaptionUnit, out captionUnit)) {
                    captionUnit = unit;
                    anyDict[TableColumnText.CaptionUnit] = captionUnit;
                }
                // The same rule applies to captions; the Caption entry, explicit or copied from
                // Header, is what receives the unit.
                if    (!anyDict.TryGetValue(TableColumnText.ExtCaptionUnit, out text)) {
                    if(String.IsNullOrEmpty(caption) || String.IsNullOrEmpty(captionUnit))
                        text = caption;
                    else
                        text = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} [{1}]", caption, captionUnit);
                    anyDict[TableColumnText.ExtCaptionUnit] = text;
                }
            }
            // Without instrument values, FieldNames is the same dictionary object as Defaults, so
            // both lookups return the same texts and the same inner tables.
            this.FieldNames = this.Defaults;
            // Raw file keys compare case-insensitively under invariant culture rules.
            this.KnownRawfiles = new Dictionary<string, RawfileInfo>(StringComparer.InvariantCultureIgnoreCase);
            // Stays empty unless the instrument constructor fills it.
            this.AlternateColumnHeaderNames = new Dictionary<TableField, string[]>(23);
            this.ImageBunch = new Dictionary<Image, InnerImageManager>();
        }

        /// <summary>
        /// The parameterless constructor runs first, so Defaults is complete before any text is
        /// requested here; FieldNames is then replaced by a new map so Defaults keeps the built-in
        /// texts.
        /// </summary>
        internal InstanceData(IInstrumentValues instrumentValues)
            : this()
        {
            this.FieldNames = new Dictionary<TableField, Dictionary<TableColumnText, string>>(23);
            Dictionary<TableColumnText, System.Globalization.CultureInfo> notDefaultCultures = new Dictionary< TableColumnText, System.Globalization.CultureInfo>(23);
            // Every column is requested in invariant culture except Cell, CellUnit and
            // ExtHeaderUnit, which use the current culture.
            foreach (TableColumnText column in Enum.GetValues(typeof(TableColumnText))) {
                notDefaultCultures[column] = System.Globalization.CultureInfo.InvariantCulture;
            }
            notDefaultCultures[TableColumnText.Cell] = System.Globalization.CultureInfo.CurrentCulture;
            notDefaultCultures[TableColumnText.CellUnit] = System.Globalization.CultureInfo.CurrentCulture;
            notDefaultCultures[TableColumnText.ExtHeaderUnit] = System.Globalization.CultureInfo.CurrentCulture;
            foreach (KeyValuePair<TableField, Dictionary<TableColumnText, string>> fieldAndColomnsAndCaptions in this.Defaults) {
                TableField field = fieldAndColomnsAndCaptions.Key;
                Dictionary<TableColumnText, string> columnAndCaptions = fieldAndColomnsAndCaptions.Value;
                Dictionary<TableColumnText, string> fieldCaptions = new Dictionary<TableColumnText, string>(23);
                this.FieldNames[field] = fieldCaptions;
                foreach (KeyValuePair<TableColumnText, string> columnAndCaption in columnAndCaptions) {
                    TableColumnText column = columnAndCaption.Key;
                    string @default = columnAndCaption.Value;
                    if (@default == null) {
                        // Don't ask the instrument values for null captions.
                        fieldCaptions[column] = @default;
                    } else {
                        // The instrument receives the default text and may return a replacement,
                        // and a null answer falls back to the default. Composed entries such as
                        // ExtHeaderUnit are requested with their composed default; they are not
                        // rebuilt from the instrument's answers for Cell or CellUnit.
                        fieldCaptions[column] = instrumentValues.GetTableColumnText(notDefaultCultures[column], field, column, @default) ?? @default;
                    }
                }
                // Stored as returned, possibly null, for each field in Defaults.
                this.AlternateColumnHeaderNames[field] = instrumentValues.GetAlternateColumnHeaderNames(field);
            }
        }

        /// <summary>
        /// The finalizer skips the dictionaries but still disposes the image managers.
        /// </summary>
        ~InstanceData()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// This method is called from Dispose and from the destructor.
        /// </summary>
        /// <param name="disposeAlsoManagedStuff">
        /// If true, also managed stuff is disposed
        /// </param>
        protected virtual void Dispose(bool disposeAlsoManagedStuff) {
            // Defaults and FieldNames may be the same object; in that case clearing Defaults also
            // empties FieldNames, and its own Clear finds nothing left.
            if(disposeAlsoManagedStuff) {
                this.Defaults.Clear();
                this.Defaults = null;
                this.FieldNames.Clear();
                this.FieldNames = null;
                this.AlternateColumnHeaderNames.Clear();
                this.AlternateColumnHeaderNames = null;
                this.KnownRawfiles.Clear();
                this.KnownRawfiles = null;
            }
            // Unmanaged stuff
            if(this.ImageBunch != null) {
                // Image managers are disposed on both paths, then the map is cleared and dropped;
                // the null check makes a repeated call do nothing here.
                foreach(InnerImageManager stuffToKill in this.ImageBunch.Values)
                    stuffToKill.Dispose();
                this.ImageBunch.Clear();
            }
            this.ImageBunch = null;
        }

        /// <summary>
        /// Dispose of resources
        /// </summary>
        public void Dispose() {
            // Interlocked.Exchange sets the flag to 1 and returns the old value, so only the first
            // call, even among concurrent ones, reaches Dispose(true); later calls return at once.
            if(System.Threading.Interlocked.Exchange(ref this.m_disposed, 1) != default(int))
                return;
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }



        /// <summary>
        /// Defaults always holds the built-in, completed texts; FieldNames holds the texts in use,
        /// which the instrument may have replaced.
        /// </summary>
        private Dictionary<TableField, Dictionary<TableColumnText, string>> Defaults { get; set; }
        private Dictionary<TableField, Dictionary<TableColumnText, string>> FieldNames { get; set; }
        internal Dictionary<TableField, string[]> AlternateColumnHeaderNames { get; set; }
        /// <summary>
        /// Returns null both when the field or column is absent and when the stored text is null,
        /// as for the Header of All.
        /// </summary>
        internal string GetDefault(TableField field, TableColumnText column) {
            string text;
            Dictionary<TableColumnText, string> columnDict;
            if (this.Defaults.TryGetValue(field, out columnDict) && columnDict.TryGetValue(column, out text))
                return text;
            return null;
        }

        /// <summary>
        /// The same lookup as GetDefault, but on the texts in use.
        /// </summary>
        internal string GetFieldName(TableField field, TableColumnText column)  {
            string text;
            Dictionary<TableColumnText, string> columnDict;
            if(this.FieldNames.TryGetValue(field, out columnDict) && columnDict.TryGetValue(column, out text))
                return text;
            return null;
        }

        /// <summary>
        /// Returns the stored dictionary itself, so edits by the caller change what GetFieldName
        /// returns later; an unknown field yields a new empty dictionary that is not stored.
        /// </summary>
        internal Dictionary<TableColumnText, string> GetFieldTable(TableField field) {
            Dictionary<TableColumnText, string> columnDict;
            if(!this.FieldNames.TryGetValue(field, out columnDict))
                columnDict = new Dictionary<TableColumnText, string>();
            return columnDict;
        }

        /// <summary>
        /// Without instrument values, this returns the same object as GetFieldTable for a known
        /// field.
        /// </summary>
        internal Dictionary<TableColumnText, string> GetDefaultsTable(TableField field) {
            Dictionary<TableColumnText, string> columnDict;
            if(!this.Defaults.TryGetValue(field, out columnDict))
                columnDict = new Dictionary<TableColumnText, string>();
            return columnDict;
        }

        /// <summary>
        /// Used as the Formula header and as the cell text of All.
        /// </summary>
        private const string HeaderFormulaWithSpeciesDescriptor = "Formula";

        /// <summary>
        /// 0 until Dispose runs, then 1.
        /// </summary>
        private int m_disposed;
        internal Dictionary<string, RawfileInfo> KnownRawfiles { get; private set; }
        /// <summary>
        /// Keys are images and values are the managers this instance disposes.
        /// </summary>
        internal Dictionary<Image, InnerImageManager> ImageBunch { get; private set; }

    }
}
