using System.Collections.Generic;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link;

namespace Brimerel.MethodEditor.Framework.Implementation.Tables
{
    /// <summary>
    /// Provides sorting for rows, using the specified sorting on the specified data
    /// </summary>
    class TableRowIndirectComparer : IComparer<int>
    {
        private TableRowComparer m_comparer;

        private TableModel m_table;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="column">column to sort on</param>
        /// <param name="ascendenting">whether the sort should be ascendenting or not</param>
        internal TableRowIndirectComparer(TableField column, bool ascendenting, TableModel table)
        {
            m_table = table;
            m_comparer = new TableRowComparer(column, ascendenting);
        }

        /// <summary>
        /// x and y are row indices into the table. Rows are looked up on every call, so the table
        /// must stay unchanged while a sort using this comparer runs.
        /// </summary>
        public int Compare(int x, int y)
        {
            return m_comparer.Compare(m_table[x], m_table[y]);
        }
    }
}
