namespace Brimerel.MethodEditor.Link.Toolbox
{
    /// <summary>
    /// The framework's services, handed to the plug-ins.
    /// </summary>
    public interface IToolbox
    {
        IInstrumentValues InstrumentValues { get; }
    }
}
