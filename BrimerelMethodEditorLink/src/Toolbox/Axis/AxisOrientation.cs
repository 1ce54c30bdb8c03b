// AxisOrientation: the direction of a chart axis.
namespace Brimerel.MethodEditor.Link.Toolbox.Axis
{
    /// <summary>
    /// The direction of an axis.
    /// </summary>
    public enum AxisOrientation
    {
        Horizontal,
        Vertical
    }
}
