// IAxisView: a view with an axis that an axis presenter zooms and pans.
using System;

namespace Brimerel.MethodEditor.Link.Toolbox.Axis
{
    /// <summary>
    /// The view side of an axis: it reports mouse, key and size events and shows the visible area
    /// and the zoom bar that the presenter gives it.
    /// </summary>
    public interface IAxisView
    {
        event EventHandler AxisZoomCanceled;
        event EventHandler AxisZoomSizeChanged;
        event EventHandler<MouseActionFormsEventArgs> MouseAction;
        event EventHandler<KeyActionFormsEventArgs> KeyAction;
        event EventHandler<AxisPresenterFindEventArgs> AxisPresenterSeeking;
        event PrepareContextMenuEventHandler PrepareContextMenu;
        AxisZoomState ZoomState { get; set; }
        void GetUsedGuiArea(IRange horizontalSketch, IRange verticalSketch, IRange horizontalZoomArea, IRange verticalZoomArea);
        void SetVisibleArea(IRange horizontalArea, IRange verticalArea);
        void PaintZoomBar(IRange horizontal, IRange vertical);
    }
}
