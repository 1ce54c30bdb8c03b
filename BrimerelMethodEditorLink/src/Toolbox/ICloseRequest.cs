// ICloseRequest: content of a closing host that saves its changes before it is closed.
namespace Brimerel.MethodEditor.Link.Toolbox
{
    /// <summary>
    /// Content that knows its host and saves its changes before closing.
    /// </summary>
    public interface ICloseRequest
    {
        IClosingHost Host { set; }
        bool Modified { get; }

        bool Save();
    }
}
