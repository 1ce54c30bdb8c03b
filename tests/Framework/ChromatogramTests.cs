/*
 * Writes a small text scan file to the temp folder, loads it with RawfileLoader, waits up to ten
 * seconds for loading to finish, and builds a mass-range trace for the full-scan filter from it.
 */
using System.IO;
using Brimerel.MethodEditor.Framework.Platform;
using Brimerel.MethodEditor.Framework.RetractableControls.Chromatogram;
using Xunit;

namespace MethodEditor.Tests.Framework
{
    public class ChromatogramTests
    {
        private const string Scans =
            "RAWTEXT 1\n" +
            "scan 0.05 FTMS + p ESI Full ms [150.00-2000.00]\n" +
            "195.0877 12000\n" +
            "524.2648 85000\n" +
            "scan 0.10 FTMS + c ESI Full ms2 524.26@hcd35.00 [100.00-600.00]\n" +
            "506.2542 4000\n" +
            "scan 0.15 FTMS + p ESI Full ms [150.00-2000.00]\n" +
            "195.0877 10000\n" +
            "524.2648 60000\n";

        [Fact]
        public void TheLoaderReadsTheFileAndTheModelsTraceIsComputedFromIt()
        {
            string file = Path.Combine(Path.GetTempPath(), "chromatogram-" + System.Guid.NewGuid() + ".raw");
            File.WriteAllText(file, Scans);
            try
            {
                using (var loader = new RawfileLoader(file))
                {
                    Assert.True(loader.FinishedEvent.WaitOne(10000));
                    Assert.Equal(RawfileLoader.LoaderState.Loaded, loader.State);
                    // Two filters exist, full MS and MS2, because both full scans share one filter
                    // string.
                    Assert.Equal(2, loader.FilterStrings.Length);

                    var model = new ChromatogramSettingsModel();
                    model.Trace = ChromatogramSettingsModel.TraceType.MassRange;
                    model.FilterString = "FTMS + p ESI Full ms [150.00-2000.00]";
                    // The range 500-530 keeps only the 524.2648 peaks; 195.0877 falls outside it,
                    // and the MS2 scan at 0.10 is excluded by the filter, which leaves the points
                    // 0.05 and 0.15.
                    model.MassRangesString = "500-530";
                    ChromatogramData data = loader.Rawfile.GetChromatogramData(new[] { model.Settings });

                    Assert.Equal(new[] { 0.05, 0.15 }, data.PositionsArray[0]);
                    Assert.Equal(new[] { 85000.0, 60000.0 }, data.IntensitiesArray[0]);
                }
            }
            finally
            {
                // The temp file is deleted in finally, even when an assertion fails.
                File.Delete(file);
            }
        }
    }
}
