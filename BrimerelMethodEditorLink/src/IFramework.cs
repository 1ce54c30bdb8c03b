// IFramework: the entry point through which the host creates method editors.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// Creates method editors for an instrument.
    /// </summary>
    public interface IFramework
    {
        IMethodEditor CreateEditor(IInstrumentValues instrumentValues);
        IFormsMethodEditor CreateFormsEditor(IInstrumentValues instrumentValues);
    }
}
