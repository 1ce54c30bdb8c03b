using System.ComponentModel;
using System.Windows.Forms;

namespace Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Views
{
  partial class ListView
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose( bool disposing )
    {
      Cleanup(disposing);
      if( disposing && (components != null) )
      {
        components.Dispose( );
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle10 = new System.Windows.Forms.DataGridViewCellStyle();
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle11 = new System.Windows.Forms.DataGridViewCellStyle();
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle14 = new System.Windows.Forms.DataGridViewCellStyle();
      this.MenuStripMain = new System.Windows.Forms.MenuStrip();
      this.ToolStripMenuItemFile = new System.Windows.Forms.ToolStripMenuItem();
      this.ToolStripMenuItemImport = new System.Windows.Forms.ToolStripMenuItem();
      this.ToolStripMenuItemExport = new System.Windows.Forms.ToolStripMenuItem();
      this.ToolStripMenuItemExportSelected = new System.Windows.Forms.ToolStripMenuItem();
      this.ToolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.ToolStripMenuItemExit = new System.Windows.Forms.ToolStripMenuItem();
      this.ToolStripMenuItemEdit = new System.Windows.Forms.ToolStripMenuItem();
      this.ToolStripMenuItemUndoUntilLastSave = new System.Windows.Forms.ToolStripMenuItem();
      this.ToolStripMenuItemCopy = new System.Windows.Forms.ToolStripMenuItem();
      this.ToolStripMenuItemReplaceByClipboard = new System.Windows.Forms.ToolStripMenuItem();
      this.ToolStripMenuItemHelp = new System.Windows.Forms.ToolStripMenuItem();
      this.ToolStripMenuItemMinimize = new System.Windows.Forms.ToolStripMenuItem();
      this.ToolStripContainerMenu = new System.Windows.Forms.ToolStripContainer();
      this.DataGridViewMain = new GlobalLists.Table.TableGridView();
      this.Mz = new GlobalLists.Table.TableGridViewColumn();
      this.DeltaMz = new GlobalLists.Table.TableGridViewColumn();
      this.FormulaWithSpecies = new GlobalLists.Table.TableGridViewColumn();
      this.Formula = new GlobalLists.Table.TableGridViewColumn();
      this.Species = new GlobalLists.Table.TableGridViewColumn();
      this.ChargeState = new GlobalLists.Table.TableGridViewColumn();
      this.Polarity = new GlobalLists.Table.TableGridViewColumn();
      this.Start = new GlobalLists.Table.TableGridViewColumn();
      this.End = new GlobalLists.Table.TableGridViewColumn();
      this.Nce = new GlobalLists.Table.TableGridViewColumn();
      this.MsxGroupId = new GlobalLists.Table.TableGridViewColumn();
      this.SourceCid = new GlobalLists.Table.TableGridViewColumn();
      this.Comment = new GlobalLists.Table.TableGridViewColumn();
      this.MenuStripMain.SuspendLayout();
      this.ToolStripContainerMenu.ContentPanel.SuspendLayout();
      this.ToolStripContainerMenu.TopToolStripPanel.SuspendLayout();
      this.ToolStripContainerMenu.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.DataGridViewMain)).BeginInit();
      this.SuspendLayout();
      // 
      // MenuStripMain
      // 
      this.MenuStripMain.Dock = System.Windows.Forms.DockStyle.None;
      this.MenuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItemFile,
            this.ToolStripMenuItemEdit,
            this.ToolStripMenuItemHelp,
            this.ToolStripMenuItemMinimize});
      this.MenuStripMain.Location = new System.Drawing.Point(0, 0);
      this.MenuStripMain.Name = "MenuStripMain";
      this.MenuStripMain.Size = new System.Drawing.Size(1135, 24);
      this.MenuStripMain.TabIndex = 0;
      this.MenuStripMain.Text = "menuStrip1";
      // 
      // ToolStripMenuItemFile
      // 
      this.ToolStripMenuItemFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItemImport,
            this.ToolStripMenuItemExport,
            this.ToolStripMenuItemExportSelected,
            this.ToolStripSeparator1,
            this.ToolStripMenuItemExit});
      this.ToolStripMenuItemFile.Name = "ToolStripMenuItemFile";
      this.ToolStripMenuItemFile.Size = new System.Drawing.Size(37, 20);
      this.ToolStripMenuItemFile.Text = "File";
      this.ToolStripMenuItemFile.DropDownOpening += new System.EventHandler(this.ToolStripMenuItemFile_DropDownOpening);
      // 
      // ToolStripMenuItemImport
      // 
      this.ToolStripMenuItemImport.Name = "ToolStripMenuItemImport";
      this.ToolStripMenuItemImport.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.I)));
      this.ToolStripMenuItemImport.Size = new System.Drawing.Size(234, 22);
      this.ToolStripMenuItemImport.Text = "Import...";
      this.ToolStripMenuItemImport.Click += new System.EventHandler(this.ToolStripMenuItemImport_Click);
      // 
      // ToolStripMenuItemExport
      // 
      this.ToolStripMenuItemExport.Name = "ToolStripMenuItemExport";
      this.ToolStripMenuItemExport.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
      this.ToolStripMenuItemExport.Size = new System.Drawing.Size(234, 22);
      this.ToolStripMenuItemExport.Text = "Export...";
      this.ToolStripMenuItemExport.Click += new System.EventHandler(this.ToolStripMenuItemExport_Click);
      // 
      // ToolStripMenuItemExportSelected
      // 
      this.ToolStripMenuItemExportSelected.Name = "ToolStripMenuItemExportSelected";
      this.ToolStripMenuItemExportSelected.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.S)));
      this.ToolStripMenuItemExportSelected.Size = new System.Drawing.Size(234, 22);
      this.ToolStripMenuItemExportSelected.Text = "Export selected...";
      this.ToolStripMenuItemExportSelected.Click += new System.EventHandler(this.ToolStripMenuItemExportSelected_Click);
      // 
      // ToolStripSeparator1
      // 
      this.ToolStripSeparator1.Name = "ToolStripSeparator1";
      this.ToolStripSeparator1.Size = new System.Drawing.Size(231, 6);
      // 
      // ToolStripMenuItemExit
      // 
      this.ToolStripMenuItemExit.Name = "ToolStripMenuItemExit";
      this.ToolStripMenuItemExit.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.F4)));
      this.ToolStripMenuItemExit.Size = new System.Drawing.Size(234, 22);
      this.ToolStripMenuItemExit.Text = "Minimize";
      this.ToolStripMenuItemExit.Click += new System.EventHandler(this.ToolStripMenuItemExit_Click);
      // 
      // ToolStripMenuItemEdit
      // 
      this.ToolStripMenuItemEdit.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItemUndoUntilLastSave,
            this.ToolStripMenuItemCopy,
            this.ToolStripMenuItemReplaceByClipboard});
      this.ToolStripMenuItemEdit.Name = "ToolStripMenuItemEdit";
      this.ToolStripMenuItemEdit.Size = new System.Drawing.Size(39, 20);
      this.ToolStripMenuItemEdit.Text = "Edit";
      // 
      // ToolStripMenuItemUndoUntilLastSave
      // 
      this.ToolStripMenuItemUndoUntilLastSave.Name = "ToolStripMenuItemUndoUntilLastSave";
      this.ToolStripMenuItemUndoUntilLastSave.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Z)));
      this.ToolStripMenuItemUndoUntilLastSave.Size = new System.Drawing.Size(225, 22);
      this.ToolStripMenuItemUndoUntilLastSave.Text = "Undo until last save";
      this.ToolStripMenuItemUndoUntilLastSave.Click += new System.EventHandler(this.ToolStripMenuItemUndoUntilLastSave_Click);
      // 
      // ToolStripMenuItemCopy
      // 
      this.ToolStripMenuItemCopy.Name = "ToolStripMenuItemCopy";
      this.ToolStripMenuItemCopy.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
      this.ToolStripMenuItemCopy.Size = new System.Drawing.Size(225, 22);
      this.ToolStripMenuItemCopy.Text = "Copy";
      this.ToolStripMenuItemCopy.Click += new System.EventHandler(this.ToolStripMenuItemCopy_Click);
      // 
      // ToolStripMenuItemReplaceByClipboard
      // 
      this.ToolStripMenuItemReplaceByClipboard.Name = "ToolStripMenuItemReplaceByClipboard";
      this.ToolStripMenuItemReplaceByClipboard.ShortcutKeyDisplayString = "";
      this.ToolStripMenuItemReplaceByClipboard.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.V)));
      this.ToolStripMenuItemReplaceByClipboard.Size = new System.Drawing.Size(225, 22);
      this.ToolStripMenuItemReplaceByClipboard.Text = "Replace by clipboard";
      this.ToolStripMenuItemReplaceByClipboard.Click += new System.EventHandler(this.ToolStripMenuItemReplaceByClipboard_Click);
      // 
      // ToolStripMenuItemHelp
      // 
      this.ToolStripMenuItemHelp.Name = "ToolStripMenuItemHelp";
      this.ToolStripMenuItemHelp.Size = new System.Drawing.Size(44, 20);
      this.ToolStripMenuItemHelp.Text = "Help";
      this.ToolStripMenuItemHelp.Click += new System.EventHandler(this.ToolStripMenuItemHelp_Click);
      // 
      // ToolStripMenuItemMinimize
      // 
      this.ToolStripMenuItemMinimize.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
      this.ToolStripMenuItemMinimize.AutoToolTip = true;
      this.ToolStripMenuItemMinimize.Image = global::Brimerel.MethodEditor.Framework.Properties.Resources.check;
      this.ToolStripMenuItemMinimize.Name = "ToolStripMenuItemMinimize";
      this.ToolStripMenuItemMinimize.Padding = new System.Windows.Forms.Padding(0);
      this.ToolStripMenuItemMinimize.Size = new System.Drawing.Size(55, 20);
      this.ToolStripMenuItemMinimize.Text = "Done";
      this.ToolStripMenuItemMinimize.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
      this.ToolStripMenuItemMinimize.ToolTipText = "Minimize table";
      this.ToolStripMenuItemMinimize.Click += new System.EventHandler(this.ToolStripMenuItemExit_Click);
      // 
      // ToolStripContainerMenu
      // 
      // 
      // ToolStripContainerMenu.ContentPanel
      // 
      this.ToolStripContainerMenu.ContentPanel.Controls.Add(this.DataGridViewMain);
      this.ToolStripContainerMenu.ContentPanel.Margin = new System.Windows.Forms.Padding(0);
      this.ToolStripContainerMenu.ContentPanel.Size = new System.Drawing.Size(1135, 446);
      this.ToolStripContainerMenu.Dock = System.Windows.Forms.DockStyle.Fill;
      this.ToolStripContainerMenu.Location = new System.Drawing.Point(0, 0);
      this.ToolStripContainerMenu.Margin = new System.Windows.Forms.Padding(0);
      this.ToolStripContainerMenu.Name = "ToolStripContainerMenu";
      this.ToolStripContainerMenu.Size = new System.Drawing.Size(1135, 470);
      this.ToolStripContainerMenu.TabIndex = 1;
      // 
      // ToolStripContainerMenu.TopToolStripPanel
      // 
      this.ToolStripContainerMenu.TopToolStripPanel.Controls.Add(this.MenuStripMain);
      // 
      // DataGridViewMain
      // 
      this.DataGridViewMain.AllowUserToOrderColumns = true;
      this.DataGridViewMain.AllowUserToResizeRows = false;
      dataGridViewCellStyle10.BackColor = System.Drawing.Color.Azure;
      this.DataGridViewMain.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle10;
      this.DataGridViewMain.BorderStyle = System.Windows.Forms.BorderStyle.None;
      dataGridViewCellStyle11.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
      dataGridViewCellStyle11.BackColor = System.Drawing.SystemColors.Control;
      dataGridViewCellStyle11.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      dataGridViewCellStyle11.ForeColor = System.Drawing.SystemColors.WindowText;
      dataGridViewCellStyle11.SelectionBackColor = System.Drawing.SystemColors.Highlight;
      dataGridViewCellStyle11.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
      dataGridViewCellStyle11.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
      this.DataGridViewMain.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle11;
      this.DataGridViewMain.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.DataGridViewMain.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Mz,
            this.DeltaMz,
            this.FormulaWithSpecies,
            this.Formula,
            this.Species,
            this.ChargeState,
            this.Polarity,
            this.Start,
            this.End,
            this.Nce,
            this.MsxGroupId,
            this.SourceCid,
            this.Comment});
      dataGridViewCellStyle14.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
      dataGridViewCellStyle14.BackColor = System.Drawing.SystemColors.Window;
      dataGridViewCellStyle14.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      dataGridViewCellStyle14.ForeColor = System.Drawing.SystemColors.ControlText;
      dataGridViewCellStyle14.SelectionBackColor = System.Drawing.SystemColors.Highlight;
      dataGridViewCellStyle14.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
      dataGridViewCellStyle14.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
      this.DataGridViewMain.DefaultCellStyle = dataGridViewCellStyle14;
      this.DataGridViewMain.Dock = System.Windows.Forms.DockStyle.Fill;
      this.DataGridViewMain.Location = new System.Drawing.Point(0, 0);
      this.DataGridViewMain.Margin = new System.Windows.Forms.Padding(0);
      this.DataGridViewMain.Name = "DataGridViewMain";
      this.DataGridViewMain.ShowRowErrors = false;
      this.DataGridViewMain.Size = new System.Drawing.Size(1135, 446);
      this.DataGridViewMain.TabIndex = 0;
      this.DataGridViewMain.VirtualMode = true;
      this.DataGridViewMain.PerformPaste += new System.EventHandler(this.DataGridViewMain_PerformPaste);
      this.DataGridViewMain.UserDeletedRows += new System.EventHandler<GlobalLists.Table.UserDeletedRowsEventArgs>(this.DataGridViewMain_UserDeletedRows);
      this.DataGridViewMain.CellErrorTextNeeded += new System.Windows.Forms.DataGridViewCellErrorTextNeededEventHandler(this.DataGridViewMain_CellErrorTextNeeded);
      this.DataGridViewMain.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.DataGridViewMain_CellFormatting);
      this.DataGridViewMain.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.DataGridViewMain_CellPainting);
      this.DataGridViewMain.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.DataGridViewMain_CellValueNeeded);
      this.DataGridViewMain.CellValuePushed += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.DataGridViewMain_CellValuePushed);
      this.DataGridViewMain.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.DataGridViewMain_ColumnHeaderMouseClick);
      this.DataGridViewMain.RowEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridViewMain_RowEnter);
      // 
      // Mz
      // 
      this.Mz.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
      this.Mz.HeaderText = "Mass [m/z]";
      this.Mz.Name = "Mz";
      this.Mz.Resizable = System.Windows.Forms.DataGridViewTriState.True;
      this.Mz.Width = 85;
      // 
      // DeltaMz
      // 
      this.DeltaMz.HeaderText = "∆ Mass [m/z]";
      this.DeltaMz.Name = "DeltaMz";
      this.DeltaMz.Width = 85;
      // 
      // FormulaWithSpecies
      // 
      this.FormulaWithSpecies.HeaderText = "Formula [M]";
      this.FormulaWithSpecies.Name = "FormulaWithSpecies";
      // 
      // Formula
      // 
      this.Formula.HeaderText = "Formula [M]";
      this.Formula.Name = "Formula";
      this.Formula.Width = 80;
      // 
      // Species
      // 
      this.Species.HeaderText = "Species";
      this.Species.Name = "Species";
      this.Species.Width = 50;
      // 
      // ChargeState
      // 
      this.ChargeState.HeaderText = "CS [z]";
      this.ChargeState.Name = "ChargeState";
      this.ChargeState.Width = 45;
      // 
      // Polarity
      // 
      this.Polarity.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
      this.Polarity.HeaderText = "Polarity";
      this.Polarity.Name = "Polarity";
      this.Polarity.Resizable = System.Windows.Forms.DataGridViewTriState.True;
      this.Polarity.Width = 70;
      // 
      // Start
      // 
      this.Start.HeaderText = "Start [min]";
      this.Start.Name = "Start";
      this.Start.Width = 70;
      // 
      // End
      // 
      this.End.HeaderText = "End [min]";
      this.End.Name = "End";
      this.End.Width = 70;
      // 
      // Nce
      // 
      this.Nce.HeaderText = "NCE";
      this.Nce.Name = "Nce";
      this.Nce.Width = 55;
      // 
      // MsxGroupId
      // 
      this.MsxGroupId.HeaderText = "MSX ID";
      this.MsxGroupId.Name = "MsxGroupId";
      this.MsxGroupId.Width = 55;
      // 
      // SourceCid
      // 
      this.SourceCid.HeaderText = "Source CID [eV]";
      this.SourceCid.Name = "SourceCid";
      this.SourceCid.Width = 90;
      // 
      // Comment
      // 
      this.Comment.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.Comment.HeaderText = "Comment";
      this.Comment.Name = "Comment";
      // 
      // ListView
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.ToolStripContainerMenu);
      this.Margin = new System.Windows.Forms.Padding(0);
      this.Name = "ListView";
      this.Size = new System.Drawing.Size(1135, 470);
      this.MenuStripMain.ResumeLayout(false);
      this.MenuStripMain.PerformLayout();
      this.ToolStripContainerMenu.ContentPanel.ResumeLayout(false);
      this.ToolStripContainerMenu.TopToolStripPanel.ResumeLayout(false);
      this.ToolStripContainerMenu.TopToolStripPanel.PerformLayout();
      this.ToolStripContainerMenu.ResumeLayout(false);
      this.ToolStripContainerMenu.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.DataGridViewMain)).EndInit();
      this.ResumeLayout(false);

    }

    #endregion

    private MenuStrip MenuStripMain;
    private ToolStripMenuItem ToolStripMenuItemFile;
    private ToolStripMenuItem ToolStripMenuItemExit;
    private ToolStripMenuItem ToolStripMenuItemImport;
    private ToolStripMenuItem ToolStripMenuItemHelp;
    private ToolStripMenuItem ToolStripMenuItemEdit;
    private ToolStripMenuItem ToolStripMenuItemUndoUntilLastSave;
    private ToolStripMenuItem ToolStripMenuItemCopy;
    private ToolStripMenuItem ToolStripMenuItemReplaceByClipboard;
    private ToolStripContainer ToolStripContainerMenu;
    private ToolStripSeparator ToolStripSeparator1;
    private Table.TableGridView DataGridViewMain;
    private ToolStripMenuItem ToolStripMenuItemExport;
    private ToolStripMenuItem ToolStripMenuItemExportSelected;
    private ToolStripMenuItem ToolStripMenuItemMinimize;
    private Table.TableGridViewColumn Mz;
    private Table.TableGridViewColumn DeltaMz;
    private Table.TableGridViewColumn FormulaWithSpecies;
    private Table.TableGridViewColumn Formula;
    private Table.TableGridViewColumn Species;
    private Table.TableGridViewColumn ChargeState;
    private Table.TableGridViewColumn Polarity;
    private Table.TableGridViewColumn Start;
    private Table.TableGridViewColumn End;
    private Table.TableGridViewColumn Nce;
    private Table.TableGridViewColumn MsxGroupId;
    private Table.TableGridViewColumn SourceCid;
    private Table.TableGridViewColumn Comment;
  }
}
