// Stand-in for the instrument software (Brimerel.Prometheus.Data): the hardware of an instrument, read from its settings
// file "Instruments/<instrument>.settings" next to Stubs.dll (format: see SettingsFile), which a user may edit to play
// another configuration. Keys: InstrumentType (a kind of InstrumentType), MassRange (a kind of MassRangeType), HasHcd,
// HasD20, HasLetterbox, HasIsolation and HasGc (true or false); all must be set.
namespace Brimerel.Prometheus.Data
{
    using System;
    using System.IO;

    /// <summary>
    /// The hardware of one instrument.
    /// </summary>
    public class InstrumentProperties
    {
        private static InstrumentProperties g_singleton;

        /// <summary>
        /// The mass ranges an instrument can be built for, in m/z.
        /// </summary>
        public enum MassRangeType
        {
            /// <summary>50 to 6000.</summary>
            Range50To6000,

            /// <summary>200 to 4000.</summary>
            Range200To4000,

            /// <summary>150 to 6000.</summary>
            Range150To6000
        }

        /// <summary>
        /// Reads the settings file of the named instrument (e.g. "Exactive").
        /// </summary>
        public InstrumentProperties(string instrument)
        {
            string folder = Path.GetDirectoryName(new Uri(typeof(InstrumentProperties).Assembly.CodeBase).LocalPath);
            SettingsFile settings = new SettingsFile(Path.Combine(folder, "Instruments", instrument + ".settings"));
            InstrumentType = settings.GetEnum<InstrumentType>("InstrumentType");
            MassRange = settings.GetEnum<MassRangeType>("MassRange");
            HasHcd = settings.GetBool("HasHcd");
            HasD20 = settings.GetBool("HasD20");
            HasLetterbox = settings.GetBool("HasLetterbox");
            HasIsolation = settings.GetBool("HasIsolation");
            HasGc = settings.GetBool("HasGc");
        }

        /// <summary>
        /// The properties of the instrument that this program serves, assigned by the host.
        /// </summary>
        public static InstrumentProperties Singleton
        {
            get
            {
                if (g_singleton == null)
                {
                    throw new InvalidOperationException("No instrument properties have been assigned.");
                }
                return g_singleton;
            }
            set
            {
                g_singleton = value;
            }
        }

        /// <summary>
        /// Whether the host has assigned the Singleton.
        /// </summary>
        public static bool SingletonAssigned => g_singleton != null;

        /// <summary>
        /// The kind of instrument.
        /// </summary>
        public InstrumentType InstrumentType { get; }

        /// <summary>
        /// The mass range the instrument is built for.
        /// </summary>
        public MassRangeType MassRange { get; }

        /// <summary>
        /// Whether the instrument has an HCD collision cell.
        /// </summary>
        public bool HasHcd { get; }

        /// <summary>
        /// Whether the instrument has the D20 analyser.
        /// </summary>
        public bool HasD20 { get; }

        /// <summary>
        /// Whether the instrument has the letterbox hardware.
        /// </summary>
        public bool HasLetterbox { get; }

        /// <summary>
        /// Whether the instrument can isolate precursors.
        /// </summary>
        public bool HasIsolation { get; }

        /// <summary>
        /// Whether the instrument has a gas chromatograph.
        /// </summary>
        public bool HasGc { get; }
    }
}
