namespace Brimerel.MethodEditor.Link.PropertyGrids
{
    /// <summary>
    /// A number with its unit as the user edits it.
    /// </summary>
    public interface IUiNumberWithUnit
    {
        decimal Number { get; set; }
        string Unit { get; set; }
    }
}
