// Stand-in for the maker's raw-file reader (Brimerel.MethodEditor.Framework.Platform): reads a plain-text list of scans
// and computes chromatograms from it.
//
// File format (UTF-8 text; numbers with a dot as decimal separator; blank lines and lines starting with '#' are skipped):
//
//     RAWTEXT 1
//     acquiring                         (optional: the file is still being acquired)
//     scan <retention time in min> <scan filter>
//     <m/z> <intensity>
//     <m/z> <intensity>
//     scan <retention time in min> <scan filter>
//     ...
//
// The first line must be the header "RAWTEXT 1". Each "scan" line starts a scan, numbered from 1 in file order;
// the peak lines after it belong to it. The scan filter is written as ScanFilter describes, e.g.
// "FTMS + p ESI Full ms [150.00-2000.00]". Example:
//
//     RAWTEXT 1
//     scan 0.05 FTMS + p ESI Full ms [150.00-2000.00]
//     195.0877 12000
//     524.2648 85000
//     scan 0.10 FTMS + c ESI Full ms2 524.26@hcd35.00 [100.00-600.00]
//     506.2542 4000
namespace Brimerel.MethodEditor.Framework.Platform
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// A raw file of the text format above, with one mass spectrometer.
    /// </summary>
    public class RawFile : IDisposable
    {
        /// <summary>
        /// The first line of every raw text file.
        /// </summary>
        internal const string Header = "RAWTEXT 1";

        /// <summary>
        /// Half the width of the window around a precursor's fragment when a neutral-fragment trace has no mass
        /// ranges: filters give precursor masses to two decimals.
        /// </summary>
        private const double PrecursorHalfWidth = 0.005;

        private readonly List<Scan> m_scans = new List<Scan>();
        private bool m_selected;

        /// <summary>
        /// One scan: retention time, filter and peaks.
        /// </summary>
        private class Scan
        {
            internal double Time;
            internal ScanFilter Filter;
            internal readonly List<KeyValuePair<double, double>> Peaks = new List<KeyValuePair<double, double>>();
        }

        /// <summary>
        /// The name of the file opened.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Whether a line of the file could not be read; the scans before it are kept.
        /// </summary>
        public bool IsError { get; private set; }

        /// <summary>
        /// Whether the file holds scans.
        /// </summary>
        public bool IsThereMSData
        {
            get { return m_scans.Count > 0; }
        }

        /// <summary>
        /// Whether the file says that it is still being acquired.
        /// </summary>
        public bool InAcquisition { get; private set; }

        /// <summary>
        /// Number of the first scan; 0 without scans.
        /// </summary>
        public int FirstSpectrum
        {
            get { return m_scans.Count > 0 ? 1 : 0; }
        }

        /// <summary>
        /// Lowest mass of the file: of the filters' mass ranges, or of the peaks of scans without one.
        /// </summary>
        public double LowMass
        {
            get { return Bounds().Key; }
        }

        /// <summary>
        /// Highest mass of the file, as <see cref="LowMass"/>.
        /// </summary>
        public double HighMass
        {
            get { return Bounds().Value; }
        }

        /// <summary>
        /// Reads the file. False when it cannot be read or lacks the header; a bad line later on sets
        /// <see cref="IsError"/>. The file is only read, so <paramref name="flag"/> (NoSave) asks for nothing more.
        /// </summary>
        public bool Open(string fileName, OpenFlag flag)
        {
            m_scans.Clear();
            m_selected = false;
            IsError = false;
            InAcquisition = false;
            FileName = fileName;
            string[] lines;
            try
            {
                lines = File.ReadAllLines(fileName);
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }

            bool header = false;
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                if (!header)
                {
                    if (line != Header)
                    {
                        return false;
                    }
                    header = true;
                }
                else if (line == "acquiring")
                {
                    InAcquisition = true;
                }
                else if (!ReadLine(line))
                {
                    IsError = true;
                    break;
                }
            }
            return header;
        }

        /// <summary>
        /// Selects a device of the file; only the first mass spectrometer exists, and only when there are scans.
        /// </summary>
        public bool SelectInstrument(InstrumentType type, int index)
        {
            m_selected = type == InstrumentType.MassSpec && index == 1 && IsThereMSData;
            return m_selected;
        }

        /// <summary>
        /// The distinct filters of the scans, in the order they first occur.
        /// </summary>
        public ScanFilter[] GetAutoFilter()
        {
            CheckSelected();
            var result = new List<ScanFilter>();
            var seen = new HashSet<string>();
            foreach (var scan in m_scans)
            {
                if (seen.Add(scan.Filter.ToString()))
                {
                    result.Add(scan.Filter);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// The filter of a scan, or null when there is no such scan.
        /// </summary>
        public ScanFilter GetFilterForScanNumber(int scanNumber)
        {
            CheckSelected();
            return scanNumber >= 1 && scanNumber <= m_scans.Count ? m_scans[scanNumber - 1].Filter : null;
        }

        /// <summary>
        /// Computes one trace per settings object over the scans that pass its filter.
        /// </summary>
        public ChromatogramData GetChromatogramData(ChromatogramSettings[] settings)
        {
            CheckSelected();
            var positions = new double[settings.Length][];
            var intensities = new double[settings.Length][];
            for (int i = 0; i < settings.Length; ++i)
            {
                var used = m_scans.Where(s => settings[i].Filter == null || settings[i].Filter.Matches(s.Filter)).ToList();
                positions[i] = used.Select(s => s.Time).ToArray();
                intensities[i] = used.Select(s => Intensity(s, settings[i])).ToArray();
            }
            return new ChromatogramData(positions, intensities);
        }

        /// <summary>
        /// Forgets the scans.
        /// </summary>
        public void Dispose()
        {
            m_scans.Clear();
            m_selected = false;
        }

        /// <summary>
        /// Reads a scan line or a peak line; false when it is neither.
        /// </summary>
        private bool ReadLine(string line)
        {
            string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            double first, second;
            if (parts[0] == "scan")
            {
                if (parts.Length < 3 || !TryRead(parts[1], out first))
                {
                    return false;
                }
                string filter = string.Join(" ", parts.Skip(2));
                if (!ScanFilter.ValidateFilterString(filter))
                {
                    return false;
                }
                m_scans.Add(new Scan { Time = first, Filter = ScanFilter.FromString(filter) });
                return true;
            }
            if (m_scans.Count == 0 || parts.Length != 2 || !TryRead(parts[0], out first) || !TryRead(parts[1], out second))
            {
                return false;
            }
            m_scans[m_scans.Count - 1].Peaks.Add(new KeyValuePair<double, double>(first, second));
            return true;
        }

        private static bool TryRead(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// The value of a scan in a trace.
        /// </summary>
        private static double Intensity(Scan scan, ChromatogramSettings settings)
        {
            var ranges = settings.MassRanges.Where(r => r != null).ToList();
            IEnumerable<KeyValuePair<double, double>> peaks = scan.Peaks;
            switch (settings.Trace)
            {
                case ChromatogramSettings.TraceType.Tic:
                    return peaks.Sum(p => p.Value);
                case ChromatogramSettings.TraceType.NeutralFragment:
                    if (ranges.Count == 0)
                    {
                        double? precursor = scan.Filter.PrecursorMass;
                        if (!precursor.HasValue)
                        {
                            return 0;
                        }
                        ranges.Add(new Range(precursor.Value - PrecursorHalfWidth, precursor.Value + PrecursorHalfWidth));
                    }
                    // a fragment counts when it plus the loss lies in a range
                    return peaks.Where(p => ranges.Any(r => r.Contains(p.Key + settings.FragmentMass))).Sum(p => p.Value);
                default:
                    if (ranges.Count > 0)
                    {
                        peaks = peaks.Where(p => ranges.Any(r => r.Contains(p.Key)));
                    }
                    if (settings.Trace == ChromatogramSettings.TraceType.BasePeak)
                    {
                        return peaks.Select(p => p.Value).DefaultIfEmpty(0).Max();
                    }
                    return peaks.Sum(p => p.Value);
            }
        }

        /// <summary>
        /// Lowest and highest mass of the file; both 0 without scans.
        /// </summary>
        private KeyValuePair<double, double> Bounds()
        {
            CheckSelected();
            var masses = new List<double>();
            foreach (var scan in m_scans)
            {
                if (scan.Filter.MassRanges.Count > 0)
                {
                    masses.AddRange(scan.Filter.MassRanges.SelectMany(r => new[] { r.Low, r.High }));
                }
                else
                {
                    masses.AddRange(scan.Peaks.Select(p => p.Key));
                }
            }
            return masses.Count == 0 ? new KeyValuePair<double, double>(0, 0) : new KeyValuePair<double, double>(masses.Min(), masses.Max());
        }

        private void CheckSelected()
        {
            if (!m_selected)
            {
                throw new InvalidOperationException("No instrument of the raw file is selected.");
            }
        }
    }
}
