// Stand-in for Brimerel.Xcalibur.VI_1_0: the HRESULT values that the method file access reports.
namespace Brimerel.Xcalibur.VI_1_0
{
    /// <summary>
    /// COM result codes.
    /// </summary>
    public static class HResults
    {
        /// <summary>
        /// Unspecified failure.
        /// </summary>
        public const uint E_FAIL = 0x80004005;
    }
}
