namespace Brimerel.MethodEditor.Link.Toolbox
{
    /// <summary>
    /// A width and a height.
    /// </summary>
    public interface ISpan
    {
        decimal Width { get; set; }
        decimal Height { get; set; }
        ISpan Clone();
        System.Drawing.Size Round();
        System.Drawing.SizeF ToSizeF();
    }
}
