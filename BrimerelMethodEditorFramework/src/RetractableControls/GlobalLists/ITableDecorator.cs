using Brimerel.MethodEditor.Link;

namespace Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists
{
	/// <summary>
	/// GetCellDecoration may return null, so callers must handle cells that have no decoration.
	/// </summary>
	internal interface ITableDecorator
	{
		/// <summary>
		/// Get the cell properties needed to decorate the associated cell.
		/// </summary>
		/// <param name="row">The index of the row to get the properties of.</param>
		/// <param name="column">The column of the value to get the properties of.</param>
		/// <returns>
		/// <b>null</b> or a <see cref="CellDecoration"/>, which conveys information about
		/// whether a specific cell is readonly, naturally boolean, or contains an enum value.
		/// </returns>
		CellDecoration GetCellDecoration(int row, TableField column);
	}
}
