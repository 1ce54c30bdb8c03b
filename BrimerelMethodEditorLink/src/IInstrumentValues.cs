namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// The instrument's limits and defaults that the framework asks for.
    /// </summary>
    public interface IInstrumentValues
    {
        int ScanElementIdStart { get; }
    }
}
