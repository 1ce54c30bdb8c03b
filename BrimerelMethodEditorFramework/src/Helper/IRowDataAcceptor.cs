/*
 * Accepts row data by row index, with a reconcile flag.
 */
#region Using directives

using Brimerel.MethodEditor.Link.Data;

#endregion

namespace Brimerel.MethodEditor.Framework.Helper
{
	internal interface IRowDataAcceptor
	{
		void Import(int row, IRowData values, bool reconcile);
	}
}
