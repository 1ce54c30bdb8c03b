namespace Brimerel.MethodEditor.Link.PropertyGrids
{
    /// <summary>
    /// A range as the user edits it.
    /// </summary>
    public interface IUiRange
    {
        decimal Low { get; set; }
        decimal High { get; set; }
    }
}
