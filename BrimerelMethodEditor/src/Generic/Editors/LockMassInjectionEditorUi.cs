/*
 * A WinForms user control that edits a flag-style LockMassInjection value with one check box per
 * bit. Setting Converter builds CountMaximum check boxes in a single-column table, each tagged
 * with its bit and labelled by the converter, then fits the control height to the table. Setting
 * Value ticks the boxes whose bits it contains; reading Value ORs the bits of the ticked boxes.
 * Converter must be set before Value, because Value only touches rows that already exist. When
 * Escape is handled as a dialog key, the control reports Canceled and Value returns the last value
 * that was set instead of the check box state.
 */
using System;
using System.Collections.Generic;


using System.Windows.Forms;

namespace Brimerel.MethodEditor.Generic.Editors
    {
    /// <summary>
    /// use check boxes for selecting lock mass injection
    /// </summary>
    class LockMassInjectionEditorUi : System.Windows.Forms.UserControl
        {
        /// <summary>
        /// Holds one check box; m_rows keeps rows in bit order, so row i carries bit 1 &lt;&lt; i.
        /// </summary>
        private struct Row
            {
            public System.Windows.Forms.CheckBox CheckBox;
            }


        /// <summary>
        /// ctor
        /// </summary>
        public LockMassInjectionEditorUi()
            {
            m_canceled = false;
            // Starting at Off means a canceled read before any Value assignment returns Off.
            m_value = LockMassInjection.Off;
            InitializeComponent();
            }

        /// <summary>
        /// gets or sets Converter property
        /// this property is set before the value so that the controls can be initialized properly
        /// </summary>
        public LockMassInjectionConverter Converter
            {
            get
                {
                return m_converter;
                }
            set
                {
                if (m_converter != null)
                    {
                    m_rows.Clear ();
                    }

                m_converter = value;
                if (m_converter != null)
                    {
                    // create controls
                    m_rows.Clear ();
                    SuspendLayout();
                    TableLayoutPanelMain.SuspendLayout ();
                    // For example, CountMaximum 3 gives boxes tagged 1, 2 and 4 in table rows 0, 1
                    // and 2.
                    for (int i = 0; i < m_converter.CountMaximum; i++)
                        {
                        CheckBox checkBox = new CheckBox ();
                        checkBox.AutoSize = true;
                        checkBox.Name = "CheckBox " + i.ToString (System.Globalization.CultureInfo.InvariantCulture);

                        // The tag is this box's single bit; the Value getter and setter cast it
                        // back to LockMassInjection.
                        checkBox.Tag = 1 << i;
                        checkBox.Text = m_converter.ConvertToString (checkBox.Tag);
                        checkBox.Margin = new Padding (10, 5, 3, 3);

                        TableLayoutPanelMain.Controls.Add (checkBox, column: 0, row: i);

                        m_rows.Add (new Row { CheckBox = checkBox });
                        }

                    TableLayoutPanelMain.RowCount = m_converter.CountMaximum;

                    // The designer's two percent-sized row styles are replaced with one AutoSize
                    // style per row, so each row fits its check box.
                    TableLayoutPanelMain.RowStyles.Clear ();
                    for (int i = 0; i < m_converter.CountMaximum; i++)
                        {
                        TableLayoutPanelMain.RowStyles.Add (new RowStyle (System.Windows.Forms.SizeType.AutoSize));
                        }

                    TableLayoutPanelMain.ResumeLayout( performLayout: true);
                    // Read after the table's layout is resumed, so the preferred height includes
                    // the new rows.
                    Height = TableLayoutPanelMain.PreferredSize.Height;

                    ResumeLayout( performLayout: false );
                    }
                }
            }


        /// <summary>
        /// gets or sets Value property
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
        internal LockMassInjection Value
            {
            get
                {
                // After Escape, ticks changed since the last set are discarded and the stored
                // value is returned.
                if (Canceled)
                    {
                    return m_value;
                    }

                LockMassInjection value = LockMassInjection.Off; 
                foreach (Row row in m_rows)
                    {
                    if (row.CheckBox.Checked)
                        {
                        // For example, with the boxes tagged 1 and 4 ticked, the result carries
                        // bits 1 | 4 = 5.
                        value = value | (LockMassInjection)row.CheckBox.Tag;
                        }
                    }
                return value;
                }
            set
                {
                // Stored as the fallback that the getter returns after a cancel.
                m_value = value;
                foreach (Row row in m_rows)
                    {
                    row.CheckBox.Checked =
                        ( ((LockMassInjection)row.CheckBox.Tag) & m_value) != 0;
                    }
                }
            }


        public bool Canceled
            { 
            get
                {
                return m_canceled;
                }
            }


        /// <summary>
        /// see https://msdn.microsoft.com/en-us/library/system.windows.forms.control.processdialogkey(v=vs.110).aspx
        /// </summary>
        protected override
            bool ProcessDialogKey(Keys keyData)
            {
            bool canceled = (keyData & Keys.KeyCode) == Keys.Escape;

            // canceled when key escape without modifier is set
            // and the key has been processed
            bool ret = base.ProcessDialogKey(keyData);

            // Recomputed on every dialog key, so a later non-Escape key clears the canceled state;
            // Escape counts only if the base class handled it.
            m_canceled = canceled && ret;

            return ret;
            }


        protected override void Dispose(bool disposing)
            {
            if (disposing && (components != null))
                {
                components.Dispose();
                }
            base.Dispose(disposing);
            }


        #region Windows Form Designer generated code

        private List<Row> m_rows = new List<Row> ();
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.TableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
            this.SuspendLayout();
            // 
            // TableLayoutPanelMain
            // 
            this.TableLayoutPanelMain.ColumnCount = 1;
            this.TableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.TableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.TableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
            this.TableLayoutPanelMain.Name = "TableLayoutPanelMain";
            this.TableLayoutPanelMain.RowCount = 1;
            this.TableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.TableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.TableLayoutPanelMain.Size = new System.Drawing.Size(135, 105);
            this.TableLayoutPanelMain.TabIndex = 0;
            // 
            // LockMassInjectionEditorUi
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.TableLayoutPanelMain);
            this.Name = "LockMassInjectionEditorUi";
            this.Size = new System.Drawing.Size(135, 105);
            this.ResumeLayout(false);

        }
        #endregion





        #region Fields
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.TableLayoutPanel TableLayoutPanelMain;

        /// <summary>
        /// Written only in ProcessDialogKey.
        /// </summary>
        private bool m_canceled;


        /// <summary>
        /// base value, returned if canceled
        /// </summary>
        private LockMassInjection m_value;


        /// <summary>
        /// While this is null, no rows exist, and Value reads Off unless canceled.
        /// </summary>
        private LockMassInjectionConverter m_converter;


        #endregion


        }
    }
