using System;
using System.Linq;
using System.Resources;
using System.Text;
using System.Globalization;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Table
{
    /// <summary>
    /// Grid column used in TableGridView.
    /// </summary>
    internal class TableGridViewColumn : DataGridViewTextBoxColumn
    {

        /// <summary>
        /// True if we are in clone method, so the CellTemplate setter allows a generic
        /// cell to be set.
        /// </summary>
        private bool m_inClone;

        /// <summary>
        /// Creates a new table grid view column.
        /// </summary>
        public TableGridViewColumn()
        {
        }

        /// <summary>
        /// Clones this column.
        /// </summary>
        /// <returns>The cloned column.</returns>
        public override object Clone()
        {
            try
            {
                // The base clone assigns the cell template through the setter below. The flag lets
                // that assignment pass the type check, and finally clears it even if cloning
                // throws.
                m_inClone = true;
                return base.Clone();
            }
            finally
            {
                m_inClone = false;
            }
        }

        /// <summary>
        /// The cell template of this column.
        /// </summary>
        public override DataGridViewCell CellTemplate
        {
            get
            {
                return base.CellTemplate;
            }
            set
            {
                // Outside Clone only a TableGridViewCell is accepted, so null is rejected as well.
                if (!m_inClone && !(value is TableGridViewCell))
                    throw new InvalidCastException("CellTemplate needs to be a TableGridViewCell");
                base.CellTemplate = value;
                // The column's ValueType follows the template cell's value type.
                if (value != null)
                    this.ValueType = value.ValueType;
            }
        }

        /// <summary>
        /// Retrieves a description of this column.
        /// </summary>
        /// <returns>A description of this column.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(64);
            sb.Append(GetType().Name + " { Name=");
            sb.Append(Name);
            sb.Append(", Index=");
            sb.Append(Index.ToString(CultureInfo.CurrentCulture));
            sb.Append(" }");
            return sb.ToString();
        }
    }

}
