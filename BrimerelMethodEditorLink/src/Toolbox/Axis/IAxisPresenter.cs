// IAxisPresenter: turns the mouse and keys of an axis view into zooming and panning of its model.
using System.Windows.Input;

namespace Brimerel.MethodEditor.Link.Toolbox.Axis
{
    /// <summary>
    /// Links an axis view to its model and zooms or pans with the mouse while the given modifier
    /// keys are held. Tick is the smallest data width per screen unit.
    /// </summary>
    public interface IAxisPresenter
    {
        IAxisModel Model { get; set; }
        IAxisView View { get; set; }
        bool AllowPanning { get; set; }
        bool AllowZooming { get; set; }
        ModifierKeys PanningKeys { get; set; }
        ModifierKeys ZoomingKeys { get; set; }
        decimal Tick { get; set; }
    }
}
