/*
 * Answers every ITableData request with fixed values and keeps no state between calls. Cell reads
 * give null with no warning, while pushes, row deletions, pastes, undo and toggling editability do
 * nothing. File, import, export and clipboard calls report success without reading or writing
 * anything. The properties describe an editable, dirty and modified table with one data row and no
 * row limit.
 */
#region using

using System.Collections.Generic;
using System.Collections.ObjectModel;

#endregion

namespace Brimerel.MethodEditor.Framework.Implementation.Tables
{
	#region using

	using Brimerel.MethodEditor.Link;
	using Brimerel.MethodEditor.Link.Data;

	#endregion

	internal class DumbTableDataProvider : ITableData
	{
		public object CellValueNeeded(int row, TableField column, out string warning)
		{
			warning = null;

			return null;
		}

		public void CellValuePushed(int row, TableField column, object value)
		{
		}

		#region ITableData implementation

		/// <summary>
		/// Hands back the caller's proposed value unchanged, so the caller alone decides the dirty
		/// state.
		/// </summary>
		public bool GetRowDirtyState(bool proposedValue)
		{
			return proposedValue;
		}

		public void UserDeletedRows(ReadOnlyCollection<int> rows)
		{
		}

		public void UndoUntilLastSave()
		{
		}

		#endregion

		// ReSharper disable ConvertToAutoPropertyWhenPossible
		public bool Editable => true;
		// ReSharper restore ConvertToAutoPropertyWhenPossible

		public void ToggleEditable()
		{
		}

		public bool OpenFile(string filename)
		{
			return true;
		}

		public bool Import(string filename, IList<int> rows, int currentCellRow, TableField currentCellColumn, CopyOperation operation, bool? reconcile)
		{
			return true;
		}

		public void Import(IList<IRowData> data, IList<int> rows, int currentCellRow, TableField currentCellColumn, CopyOperation operation, bool reconcile)
		{
		}

		/// <summary>
		/// A new empty list is made on each call, so a caller that changes it affects no later
		/// call.
		/// </summary>
		public IList<IRowData> GetData()
		{
			return new List<IRowData>();
		}

		public bool CheckFile(string filename)
		{
			return true;
		}

		public bool SaveFile(string filename)
		{
			return true;
		}

		public bool Export(string filename, IEnumerable<int> rows)
		{
			return true;
		}

		public bool ClipboardCopy(IEnumerable<int> rows)
		{
			return true;
		}

		public void ClipboardPaste(IList<int> rows, int currentCellRow, TableField currentCellColumn, CopyOperation operation)
		{
		}

		public string Title => "Not implemented";

		public string Filename => null;

		public string Suffix => "mstune";

		public bool Dirty => true;

		public bool IsModified => true;

		public int DataRows => 1;

		/// <summary>
		/// Returns false and leaves row as passed, so callers see that no sort took place.
		/// </summary>
		public bool Sort(TableField column, bool ascendenting, ref int row)
		{
			return false;
		}

		public int MaximumRowCount => int.MaxValue;
	}
}
