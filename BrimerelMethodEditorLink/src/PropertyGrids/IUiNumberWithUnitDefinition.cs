// IUiNumberWithUnitDefinition: one unit of a number with unit, with its limits, format and names.
using System.Collections.Generic;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Link.PropertyGrids
{
    /// <summary>
    /// A unit in which a number with unit can be given: its limits, step and format, the names
    /// that stand for values, and the other units that translate into it.
    /// </summary>
    public interface IUiNumberWithUnitDefinition
    {
        string Name { get; }
        decimal Increment { get; }
        decimal MinimumIncrement { get; }
        int FractionalDigits { get; }
        decimal Minimum { get; }
        decimal Maximum { get; }
        IList<IValueReplacement> Substitutes { get; }
        IList<IFactor> Translations { get; }
        string Format { get; }
        string Description { get; set; }
        string Delimiter { get; }
        bool IsUnitPrefix { get; }
        bool? UppercaseUnit { get; }
    }
}
