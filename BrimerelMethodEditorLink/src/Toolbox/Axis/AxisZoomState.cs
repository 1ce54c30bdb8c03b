// AxisZoomState: what a zoom or pan of an axis is doing, as presenter and view see it.
namespace Brimerel.MethodEditor.Link.Toolbox.Axis
{
    /// <summary>
    /// The state of zooming and panning on an axis. Inactive, the presenter's resting state, is
    /// the view's Idle.
    /// </summary>
    public enum AxisZoomState
    {
        Inactive,
        Idle = Inactive,
        PossibleZoom,
        PreZoom,
        Zoom,
        Unzoom,
        PossiblePan,
        Pan,
        ZoomInHorizontalLowerEnd,
        ZoomInHorizontalUpperEnd,
        ZoomInHorizontalInterior,
        ZoomingInHorizontal,
        ZoomingOutHorizontal,
        ZoomingChangingHorizontal
    }
}
