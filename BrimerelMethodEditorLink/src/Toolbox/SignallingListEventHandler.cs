// SignallingListEventHandler<T>: the handler of ISignallingList<T>.Changed.
namespace Brimerel.MethodEditor.Link.Toolbox
{
    /// <summary>
    /// Handles a change of a signalling list.
    /// </summary>
    public delegate void SignallingListEventHandler<T>(object sender, ISignallingListEventArgs<T> e);
}
