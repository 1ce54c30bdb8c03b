// The columns of a table model's Essential mask that let the formula editor change a row's formula or charge.
using Brimerel.MethodEditor.Link;

namespace Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists
{
    /// <summary>
    /// Masks of <see cref="TableField"/> for the table model's Essential columns: a table without any of a mask's
    /// columns keeps the formula editor from changing that part of a row.
    /// </summary>
    internal static class ModelFlags
    {
        /// <summary>
        /// Columns that hold an element formula: the formula and the formula with species.
        /// </summary>
        internal const TableField ElementsAllowed = TableField.Formula | TableField.Cfr21Id;

        /// <summary>
        /// The charge state column.
        /// </summary>
        internal const TableField ChargeAllowed = TableField.ChargeState;
    }
}
