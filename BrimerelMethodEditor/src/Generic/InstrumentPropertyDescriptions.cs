/*
 * Maps instrument-method property display names to the help text shown for them. A dictionary
 * subclass fills itself in its constructor from private constant strings. A public wrapper holds
 * one shared instance of that dictionary in a static field and answers lookups against it. Callers
 * pass the exact property name, and any name that is not registered yields an empty string rather
 * than an exception. The table is built by the static field initializer before that field is first
 * read, and every wrapper instance reads the same entries.
 */
using System.Collections.Generic;


namespace Brimerel.MethodEditor.Generic
{
    /// <summary>
    /// Keys use the default string comparer, so matching is ordinal and case-sensitive: "Scan
    /// range" matches but "scan range" does not, and spaces and punctuation must match exactly. The
    /// type is internal, so outside code reaches its contents only through the Lookup method of the
    /// public class below.
    /// </summary>
    class InstrumentPropertyDescriptions : Dictionary<string, string>
    {
        #region Message Strings

        /// <summary>
        /// Help texts are compile-time constants, and adjacent literals joined with + are folded
        /// into a single string. Splitting a text across source lines adds no space or break of its
        /// own, so any space between fragments has to be written inside a literal, as the fragments
        /// here do.
        /// </summary>
        private const string At = "Select the switching point [min]. The point in time of switching can also be changed by using the mouse on the 'contact closure' scheme in the experimental pane.";

        private const string BaseTunefile = "Select tunefile at acquisition start time.";

        private const string FlowRate = "Select the flow rate [µL/min].";

        private const string InnerDiameter = "Inner diameter of the syringe [mm]. If syringe is specified as " +
        "'other', this value is requested.";

        private const string InSourceCID = "Specify an optional in-source CID collision energy (eV) " +
        "[0.0 to 100.0].";

        private const string MassRanges =
    "Use a dash (-) between the first and the last mass of a mass range. Use a comma to specify multiple mass ranges.";

        private const string MethodDuration = "Duration of the whole method";

        private const string NeutralFragment = "Value of the neutral loss [m/z]";

        private const string NewTunefile = "Select tunefile at switching point in time";

        private const string Polarity =
    "Use this list box to toggle between positive ion and negative ion polarity.";

        private const string Rawfile =
            "Use a chromatogram to align timed events. Use the mouse or the mouse wheel to zoom in. " +
            "Use the mouse wheel to zoom out.";

        private const string ScanFilter = "Scan filter to apply for a chromatogram ranges";

        private const string StartInClosed = "Defines the initial state of the switch";

        private const string StartInOff = "Defines the initial state of the syringe pump";

        private const string StopAtEndOfRun = "Defines if syringe pump will stop at the end of the acquisition";

        private const string SwitchCount = "Defines the number of switching events";

        private const string SyringeType =
            "Type of the syringe allowing easy access for known types. If specified as "
            + "\"other\", the inner diameter information is needed.";

        private const string Tolerance = "Mass tolerance of range or value acceptance [ppm or mmu]";

        private const string TraceType = "Plot type of the chromatogram ranges";

        private const string Used =
            "Specify whether this feature is used in an experiment method or not.";

        private const string Volume = "Defines the standard volumes of the syringe type";

        private const string AGCtarget = "Automatic Gain Control: Desired number of charges in the Orbitrap " +
    "MS analyzer";

        private const string ApexTrigger = "Monitors the chromatographic peak in order to trigger a data dependent " +
    "scan close to the apex. Any value from 1 to 360 s is supported for minimum and maximum.";

        private const string ChargeExclusion = "Rejects individual charge states or undetermined charge states as precursors " +
    "for data dependent MS/MS scans.";

        private const string ChromFWHM = "Specify the estimated chromatographic peak width at full width half maximum " +
        "for the user’s chromatographic setup [s] (1 to 10,000).";

        private const string DefaultCS =
    "This default charge state will be used if the charge state of an m/z of interest can not be " +
    "determined during data acquisition.";

        private const string DynamicExclusionTolerances = "Select a customized mass tolerance for dynamic exclusion m/z " +
        "[ppm] (0.1 to 1,000.0) or [mmu] (0.1 to 50,000).";

        private const string DynamicExclusion = "Enter a time (0.1 to 50000.0 s) to prevent an ion from triggering a subsequent Data Dependent " +
        "scan after this ion has already been triggered.";

        private const string ExcludeIsotopes = "The most intensive isotope of a cluster has been triggered. If set to 'on', " +
    "all isotopes of this cluster will then be excluded.";

        private const string Exclusion = "Enable the global exclusion masses list that is attached to the active " +
    "instrument method.";

        private const string ExclusionTolerance = "Select a customized mass tolerance for exclusion list m/z " +
            "[ppm] (0.1 to 1,000.0) or [mmu] (0.1 to 50,000).";

        private const string FixedFirstMass = "Specify whether to use a first mass of the data dependent scan. " +
        "If turned off (-), the first mass is set automatically.";

        private const string IfIdle = "If no further inclusion list entries are identified in a scan event: Select " +
    "if m/z other than inclusion list entries will be selected.";

        private const string Inclusion = "Enable the global inclusion masses list that is attached to the active " +
    "instrument method.";

        private const string InclusionTolerance = "Select a customized mass tolerance for inclusion list m/z " +
            "[ppm] (0.1 to 1,000.0) or [mmu] (0.1 to 50,000).";

        /// <summary>
        /// Describes a field whose value comes from two other properties, "Minimum AGC target" and
        /// "Maximum IT", which have entries of their own further down the table.
        /// </summary>
        private const string IntensityThreshold =
    "The intensity threshold value is greyed out, as it is a calculated value from "
    + "\"Minimum AGC Target\" and \"Maximum IT\". This value is for information only.";

        private const string IsolationWindow =
    "Isolation width in m/z for the parent ion of interest";

        private const string IsolationOffset = "Absolute offset in m/z by which the isolation window is shifted. Negative and positive values are supported.";

        private const string LockMasses = "Select a customized lock mass tolerance [ppm] (0.1 to 1,000.0) or [mmu] (0.1 to 50,000).";

        private const string LoopCount =
    "Number of repetitions of the corresponding scan event before continuing with the next scan event or experiment cycle.";

        private const string MassTags = "Select a customized mass tolerance for mass tag reference m/z " +
            "ppm] (0.1 to 1,000.0) or [mmu] (0.1 to 50,000).";

        private const string MaximumIT = "Limits the time of accumulating ions per scan event [ms]";

        private const string Microscans = "Number of averaged transients for one scan event";

        private const string MinimumAGCtarget =
    "If the mass peak of interest reaches this minimum AGC target within the maximum injection " +
    "time, a data dependent scan will be initiated. ";

        private const string MSXcount =
    "Maximum number of precursors to be multiplexed in a scan event";

        private const string MSXisochronous =
    "This field shows 'on' to indicate that for multiplexing scans, all isolated windows are " +
    "injected into the HCD cell with the same injection time.";

        private const string NeutralLoss = "Select a customized mass tolerance for neutral loss reference m/z " +
            "[ppm] (0.1 to 1,000.0) or [mmu] (0.1 to 50,000).";

        private const string NumberScanRanges =
    "Up to 8 scan ranges are selectable for one ms experiment. Scan ranges are injected and detected individually. " +
    "A potential data dependent decision is done upon the sum of scan events defined here.";

        private const string PeptideMatch = "Enable to select signals with peptide-like isotopic distributions for Data Dependent scanning";

        private const string Resolution = "Select instrument resolving power at m/z 200.";

        private const string Runtime = "Data acquisition start time and end time for selected MS experiment [min] (0.00 to 10,000.00)";

        /// <summary>
        /// One text serves the plain "Scan range" key and the eight numbered keys "Scan range 1" to
        /// "Scan range 8", so editing it changes the help for all nine entries.
        /// </summary>
        private const string ScanRange = "Scan range in m/z to be used (50 to 6000). Ratio of max/min cannot exceed factor 15. Minimum cannot be > 2,500 m/z. Scan range widths ≤ 50 m/z are defined as SIM scan.";

        private const string SpectrumDataType = "Select data type: Profile mode or centroid mode. Centroid mode reduces the data volume.";

        private const string SteppedNCE = "Collision energies are normalized to m/z 500, z=1. For stepped NCE, up to 3 values are "
                                          +
                                          "selectable. A switch to absolute collision energies (CE) [eV] is possible. Enter \"-\" " +
                                          "for data dependent SIM scans (TopN experiment only).";

        /// <summary>
        /// Describes a derived read-only value: for example, a loop count of 5 and an MSX count of
        /// 2 give a TopN of 10.
        /// </summary>
        private const string TopN =
    "This read-only field displays the product of the selected values for Loop count and MSX count "
    + "as maximum number of the most abundant precursors that will be selected.";

        private const string UseLockMasses =
    "Select lock mass correction mode for internal mass calibration.";

        private const string UserRole = "Select the current user role";

        private const string LockMassInjection = "Select scan types for lock mass injection";

        /// <summary>
        /// Paragraph breaks are embedded as "\n\n" between the explanations of the two values, so
        /// the text shows as three paragraphs only where the displaying control renders newline
        /// characters.
        /// </summary>
        private const string MultipleChargeStates =
    "The property \"Multiple charge states\" has two values:" + "\n\n" +
    "\"all\": all charge states of a charge envelope are triggered, as long all other criteria " +
    "for dd-MS2 properties are met." + "\n\n" +
    "\"one charge state only\": only the most intense charge state of a charge envelope " +
    "is triggered, as long all other criteria for dd-MS2 properties are met.";

        private const string DynamicRt = "When the property \"Dynamic RT\" is switched to \"on\" for PRM experiments, "
                                         + "the Pierce™ Peptide Retention Time Calibration Mixture can be used for on-the-fly correction "
                                         + "of scheduled retention time windows.";
        #endregion


        /// <summary>
        /// Dictionary.Add throws ArgumentException on a repeated key, so registering a name twice
        /// here makes construction fail. Because the instance in InstrumentDescriptions is created
        /// by a static initializer, that failure surfaces as a TypeInitializationException when
        /// that class is first used.
        /// </summary>
        public InstrumentPropertyDescriptions()
        {
            // Keys are the display names callers pass to Lookup and can differ from the constant
            // names: "Chrom. peak width (FWHM)" maps to ChromFWHM. Renaming a property label
            // therefore means changing the key string here, not the constant.
            Add("At", At);
            Add("Base Tunefile", BaseTunefile);
            Add("Flow rate", FlowRate);
            Add("Inner diameter", InnerDiameter);
            Add("In-source CID", InSourceCID);
            Add("Mass Ranges", MassRanges);
            Add("Method duration", MethodDuration);
            Add("Neutral Fragment", NeutralFragment);
            Add("New Tunefile", NewTunefile);
            Add("Polarity", Polarity);
            Add("Rawfile", Rawfile);
            Add("Scan filter", ScanFilter);
            Add("Start in Closed", StartInClosed);
            Add("Start in Off", StartInOff);
            Add("Stop at end of run", StopAtEndOfRun);
            Add("Switch Count", SwitchCount);
            Add("Syringe type", SyringeType);
            Add("Tolerance", Tolerance);
            Add("Trace Type", TraceType);
            Add("Used", Used);
            Add("Volume", Volume);

            Add("AGC target", AGCtarget);
            Add("Apex trigger", ApexTrigger);
            Add("Charge exclusion", ChargeExclusion);
            Add("Chrom. peak width (FWHM)", ChromFWHM);
            Add("Default charge state", DefaultCS);
            Add("Dynamic exclusion", DynamicExclusion);
            Add("Dynamic Exclusion Tolerances", DynamicExclusionTolerances);
            // This entry, "Tags" and "Neutral loss" use inline literals instead of constants, but
            // they are registered and looked up exactly like the others.
            Add("CE / stepped CE",
                "Absolute collision energies [eV]. For stepped CE, up to 3 values are selectable.");
            Add("Exclude isotopes", ExcludeIsotopes);
            Add("Exclusion", Exclusion);
            // This key and "InclusionTolerance" have no space between the words, unlike "Dynamic
            // Exclusion Tolerances". A lookup for "Exclusion Tolerance" therefore finds nothing
            // and returns an empty string.
            Add("ExclusionTolerance", ExclusionTolerance);
            Add("Fixed first mass", FixedFirstMass);
            // The key includes the space and the two trailing dots, and a caller must pass them
            // exactly to get this text.
            Add("If idle ..", IfIdle);
            Add("Inclusion", Inclusion);
            Add("InclusionTolerance", InclusionTolerance);
            Add("Intensity threshold", IntensityThreshold);
            Add("Isolation window", IsolationWindow);
            Add("Isolation offset", IsolationOffset);
            Add("Lock Masses", LockMasses);
            Add("Loop count", LoopCount);
            Add("Mass Tags", MassTags);
            Add("Maximum IT", MaximumIT);
            Add("Microscans", Microscans);
            Add("Minimum AGC target", MinimumAGCtarget);
            Add("MSX count", MSXcount);
            Add("MSX isochronous ITs", MSXisochronous);
            Add("Neutral Loss Tolerances", NeutralLoss);
            Add("Number of scan ranges", NumberScanRanges);
            Add("Peptide match", PeptideMatch);
            Add("Resolution", Resolution);
            Add("Runtime", Runtime);
            Add("Scan range", ScanRange);
            // The numbered keys cover ranges 1 through 8, matching the eight scan ranges the
            // NumberScanRanges text allows for one experiment.
            Add("Scan range 1", ScanRange);
            Add("Scan range 2", ScanRange);
            Add("Scan range 3", ScanRange);
            Add("Scan range 4", ScanRange);
            Add("Scan range 5", ScanRange);
            Add("Scan range 6", ScanRange);
            Add("Scan range 7", ScanRange);
            Add("Scan range 8", ScanRange);
            Add("Spectrum data type", SpectrumDataType);
            Add("Tags", "Select \"on\" to activate a tag masses list");
            // "Neutral loss", "Neutral Loss Tolerances" and "Neutral Fragment" are three separate
            // keys with different texts. Changing one of them does not affect the others.
            Add("Neutral loss", "This read-only field indicates that this method requires a Global List \"Neutral Loss\".");
            Add("TopN", TopN);
            Add("Use lock masses", UseLockMasses);
            Add("User Role", UserRole);
            Add("Lock mass injection", LockMassInjection);
            Add("Multiple charge states", MultipleChargeStates);
            Add("Dynamic RT", DynamicRt);
        }
    }

    /// <summary>
    /// Public entry point to the table. It holds no per-instance state, so every instance answers
    /// identically unless a subclass overrides Lookup.
    /// </summary>
    public class InstrumentDescriptions
    {
        /// <summary>
        /// Static, so the table is built once and shared by all instances and subclasses. The code
        /// here only reads it after construction.
        /// </summary>
        static InstrumentPropertyDescriptions m_descriptions = new InstrumentPropertyDescriptions();

        /// <summary>
        /// Returns the registered help text for an exact key, or an empty string when the key is
        /// absent. For example, Lookup("Resolution") returns the resolving-power text, while
        /// Lookup("resolution") returns "" because matching is case-sensitive. A null key is not
        /// handled here, and Dictionary.TryGetValue throws ArgumentNullException for it.
        /// </summary>
        public virtual string Lookup(string key)
        {
            string description;

            // A single TryGetValue call both tests for the key and fetches its text, so an unknown
            // key never raises the KeyNotFoundException that the indexer would.
            if (m_descriptions.TryGetValue(key, out description) == false)
            {
                // An empty string rather than null is returned, so every non-null key yields a
                // non-null string, whether or not help text is registered for it.
                return "";
            }

            return description;
        }
    }
}
