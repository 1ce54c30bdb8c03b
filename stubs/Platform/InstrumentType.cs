// Stand-in for the maker's raw-file reader (Brimerel.MethodEditor.Framework.Platform): the kinds of device whose data a raw file holds.
namespace Brimerel.MethodEditor.Framework.Platform
{
    /// <summary>
    /// Device kinds of a raw file.
    /// </summary>
    public enum InstrumentType
    {
        /// <summary>The mass spectrometer, whose scans the file lists.</summary>
        MassSpec
    }
}
