/*
 * Represents one table row as a map from column field to cell, which starts empty and is filled
 * through ColumnData.
 */
namespace Brimerel.MethodEditor.Framework.Implementation.Tables
{
	using System.Collections.Generic;

	using Brimerel.MethodEditor.Link;
	using Brimerel.MethodEditor.Link.Data;

	internal class SimpleRow : IRowData
	{
		public SimpleRow()
		{
			ColumnData = new Dictionary<TableField, ICellData>(17);
		}

		public IDictionary<TableField, ICellData> ColumnData { get; private set; }
	}
}
