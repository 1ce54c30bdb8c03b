// ITunefilesData: the tune file switches of a method, as the instrument validates them.
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Link.Data
{
    /// <summary>
    /// The list of tune file switches handed to IInstrumentValues.Validate.
    /// </summary>
    public interface ITunefilesData
    {
        ISignallingList<ITunefileData> Switches { get; }
    }
}
