// IClosingHost: a window that closes when its content asks it to.
namespace Brimerel.MethodEditor.Link.Toolbox
{
    /// <summary>
    /// Hosts content that may ask to be closed.
    /// </summary>
    public interface IClosingHost
    {
        void RequestClose();
    }
}
