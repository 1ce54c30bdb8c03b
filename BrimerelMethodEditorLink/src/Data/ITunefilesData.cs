// ITunefilesData: the tune file switches of a method, as the instrument validates them.
namespace Brimerel.MethodEditor.Link.Data
{
    /// <summary>
    /// Marks the list of tune file switches handed to IInstrumentValues.Validate.
    /// </summary>
    public interface ITunefilesData
    {
    }
}
