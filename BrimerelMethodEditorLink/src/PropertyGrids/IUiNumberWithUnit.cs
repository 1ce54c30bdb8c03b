// IUiNumberWithUnit: a number with its unit as the user edits it, which makes more of its kind.
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Link.PropertyGrids
{
    /// <summary>
    /// A number with its unit as the user edits it.
    /// </summary>
    public interface IUiNumberWithUnit
    {
        decimal Number { get; set; }
        string Unit { get; set; }

        /// <summary>
        /// Makes an editable copy of a plain value with this one's unit definitions.
        /// </summary>
        IUiNumberWithUnit CreateFrom(INumberWithUnit value);
    }
}
