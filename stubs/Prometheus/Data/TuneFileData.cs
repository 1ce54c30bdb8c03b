// Stand-in for the instrument software (Brimerel.Prometheus.Data): the data of a tune file, read from a plain tune file
// of "key = value" lines (format: see SettingsFile). A file is a tune file when it sets InstrumentType (a kind of
// InstrumentType). Further keys, each optional:
//     Apci, Appi                      true or false; unset means false
//     ProteinMode                     true or false; sets the part Protein
//     BioPharmaMode                   true or false; sets the part BioPharma
//     ResolutionSettingCoefficient, PerScanOverhead, PerInjectionOverhead, AgcPrescanOverhead, AgcPrescanTargetLimit,
//     PolaritySwitchingTime           numbers, set all six or none; they set the part Mass
// Example:
//     InstrumentType = Exactive
//     Apci = false
//     ProteinMode = false
namespace Brimerel.Prometheus.Data
{
    /// <summary>
    /// The tune data of one tune file.
    /// </summary>
    public class TuneFileData : ITuneDataInformation
    {
        /// <summary>
        /// Reads the tune file at path; an unreadable file or value throws.
        /// </summary>
        public TuneFileData(string path)
        {
            SettingsFile file = new SettingsFile(path);
            if (file.Contains("InstrumentType"))
            {
                Present |= TuneDataPresence.File;
                InstrumentType = file.GetEnum<InstrumentType>("InstrumentType");
                Apci = file.Contains("Apci") && file.GetBool("Apci");
                Appi = file.Contains("Appi") && file.GetBool("Appi");
            }
            if (file.Contains("ProteinMode"))
            {
                Present |= TuneDataPresence.Protein;
                ProteinMode = file.GetBool("ProteinMode");
            }
            if (file.Contains("BioPharmaMode"))
            {
                Present |= TuneDataPresence.BioPharma;
                BioPharmaMode = file.GetBool("BioPharmaMode");
            }
            if (file.Contains("ResolutionSettingCoefficient"))
            {
                Present |= TuneDataPresence.Mass;
                ResolutionSettingCoefficient = file.GetDecimal("ResolutionSettingCoefficient");
                PerScanOverhead = file.GetDecimal("PerScanOverhead");
                PerInjectionOverhead = file.GetDecimal("PerInjectionOverhead");
                AgcPrescanOverhead = file.GetDecimal("AgcPrescanOverhead");
                AgcPrescanTargetLimit = file.GetDecimal("AgcPrescanTargetLimit");
                PolaritySwitchingTime = file.GetDecimal("PolaritySwitchingTime");
            }
        }

        /// <inheritdoc/>
        public TuneDataPresence Present { get; }

        /// <inheritdoc/>
        public InstrumentType InstrumentType { get; }

        /// <inheritdoc/>
        public bool Apci { get; }

        /// <inheritdoc/>
        public bool Appi { get; }

        /// <inheritdoc/>
        public bool ProteinMode { get; }

        /// <inheritdoc/>
        public bool BioPharmaMode { get; }

        /// <inheritdoc/>
        public decimal ResolutionSettingCoefficient { get; }

        /// <inheritdoc/>
        public decimal PerScanOverhead { get; }

        /// <inheritdoc/>
        public decimal PerInjectionOverhead { get; }

        /// <inheritdoc/>
        public decimal AgcPrescanOverhead { get; }

        /// <inheritdoc/>
        public decimal AgcPrescanTargetLimit { get; }

        /// <inheritdoc/>
        public decimal PolaritySwitchingTime { get; }
    }
}
