#region Using directives

using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Views;
using System.Collections.Generic;
using System.Globalization;

#endregion

namespace Brimerel.MethodEditor.Framework.Implementation.Tables
{
	/// <summary>
	/// This interface provides access to the table sub-columns of
	/// a labeling column.
	/// </summary>
	public interface ITableSplitColumnInfo : ITableColumnInfo
	{
		/// <summary>
		/// <em>true</em> if sub-columns require translation, in which case
		/// the sub-columns will replace the column header and object cells.
		/// Otherwise the primary column will be added first, and then the
		/// sub-columns will be added.
		/// </summary>
		bool NeedsTranslation { get; }

		/// <summary>
		/// Access to all of the sub-columns for spreading the known column
		/// data out into the table during import, export, or HTML display.
		/// </summary>
		ITableColumnHeaderInfo[] SubColumns { get; }

		/// <summary>
		/// Extracts the value of a given subcolumn from the given data cell.
		/// </summary>
		/// <param name="culture">Contextual culture info governing the active language.</param>
		/// <param name="item">The cell data to parse for the given subcolumn.</param>
		/// <param name="subColumn">The known subcolumn to extract from the cell data.</param>
		/// <returns>The subcolumn string on success, or <em>null</em></returns>
		string GetPiece(CultureInfo culture, ICellData item, ITableColumnHeaderInfo subColumn);

		/// <summary>
		/// Assembles or re-assembles a cell data item from a collection of subcolumn names and values.
		/// This is somewhat the reverse of <see cref="GetPiece"/> but it allows a cell to be built
		/// piecemeal so that the host editor's mechanism for handling ChangeEvents (and the editor re-entrancy
		/// designated by them) will remain simple enough to support.
		/// </summary>
		/// <param name="culture">Contextual culture info governing the active language.</param>
		/// <param name="set">A key-value pair listing of the sub-columns and their new values that should be merged into the item.</param>
		/// <returns>The re-assembled cell data.</returns>
		ICellData Merge(CultureInfo culture, List<KeyValuePair<ITableColumnHeaderInfo, string>> set);
	}
}
