// IFrameworkElement: pairs the presenter of an editor element with its view.
namespace Brimerel.MethodEditor.Link.Toolbox
{
    /// <summary>
    /// A presenter with its view, and the view to use when none is set.
    /// </summary>
    public interface IFrameworkElement
    {
        INode Presenter { get; set; }
        object View { get; set; }

        object GetDefaultView();
    }
}
