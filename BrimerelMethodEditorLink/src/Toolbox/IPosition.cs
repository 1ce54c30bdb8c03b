namespace Brimerel.MethodEditor.Link.Toolbox
{
    /// <summary>
    /// A point in the editor's coordinates.
    /// </summary>
    public interface IPosition
    {
        decimal X { get; set; }
        decimal Y { get; set; }
        System.Drawing.Point Round();
        System.Drawing.PointF ToPointF();
    }
}
