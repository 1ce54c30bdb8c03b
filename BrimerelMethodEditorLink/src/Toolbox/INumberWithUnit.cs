namespace Brimerel.MethodEditor.Link.Toolbox
{
    /// <summary>
    /// A number with the name of its unit.
    /// </summary>
    public interface INumberWithUnit
    {
        decimal Number { get; set; }
        string Unit { get; set; }
        void Set(INumberWithUnit reference);
        void Set(Brimerel.MethodEditor.Link.PropertyGrids.IUiNumberWithUnit reference);
        void Set(decimal number, string unit);
    }
}
