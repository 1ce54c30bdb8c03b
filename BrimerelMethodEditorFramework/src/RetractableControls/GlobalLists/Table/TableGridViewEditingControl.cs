using System.ComponentModel;
using System.Windows.Forms;

namespace Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Table
{
    /// <summary>
    /// Editing control for TableGridView.
    /// </summary>
    public class TableGridViewEditingControl : DataGridViewTextBoxEditingControl
    {

        private IContainer components;

        /// <summary>
        /// The container is created before the control styles are set, and both styles are switched
        /// off for every instance.
        /// </summary>
        public TableGridViewEditingControl()
        {
            this.InitializeComponent();
            SetStyle(ControlStyles.Selectable, false); // We do not allow selection, otherwise the whole Selected control would be selected if user stops editing.
            SetStyle(ControlStyles.StandardDoubleClick, false); // Let the TableGridView handle double click on the cell.
        }

        /// <summary>
        /// Disposes the designer container together with the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
