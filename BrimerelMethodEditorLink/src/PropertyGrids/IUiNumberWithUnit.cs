// IUiNumberWithUnit: a number with its unit as the user edits it, which makes more of its kind.
using System.Collections.Generic;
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
        /// The definitions of the units, in the order they are offered.
        /// </summary>
        IEnumerable<IUiNumberWithUnitDefinition> UnitDefinitions { get; }

        /// <summary>
        /// The units into which other units are translated, first choice first.
        /// </summary>
        IList<string> PreferredUnits { get; }

        /// <summary>
        /// The values offered when the unit changes, one per unit.
        /// </summary>
        IList<INumberWithUnit> Defaults { get; }

        bool TryGetUnitDefinition(string unit, out IUiNumberWithUnitDefinition definition);

        /// <summary>
        /// Translates number from unit into target; false when target has no translation for
        /// unit.
        /// </summary>
        bool TryTranslate(ref decimal number, string target, string unit);

        /// <summary>
        /// Makes an editable copy of a plain value with this one's unit definitions.
        /// </summary>
        IUiNumberWithUnit CreateFrom(INumberWithUnit value);
    }
}
