namespace Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists
{
    partial class GlobalButtonBar
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            Cleanup(disposing);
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
        	this.MenuStripMain = new System.Windows.Forms.MenuStrip();
        	this.ToolStripMenuItemLockMasses = new System.Windows.Forms.ToolStripMenuItem();
        	this.ToolStripMenuItemInclusion = new System.Windows.Forms.ToolStripMenuItem();
        	this.ToolStripMenuItemExclusion = new System.Windows.Forms.ToolStripMenuItem();
        	this.ToolStripMenuItemNeutralLoss = new System.Windows.Forms.ToolStripMenuItem();
        	this.ToolStripMenuItemTagMasses = new System.Windows.Forms.ToolStripMenuItem();
        	this.MenuStripMain.SuspendLayout();
        	this.SuspendLayout();
        	// 
        	// MenuStripMain
        	// 
        	this.MenuStripMain.BackColor = System.Drawing.Color.White;
        	this.MenuStripMain.Dock = System.Windows.Forms.DockStyle.Fill;
        	this.MenuStripMain.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
        	this.MenuStripMain.ImageScalingSize = new System.Drawing.Size(24, 24);
        	this.MenuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.ToolStripMenuItemLockMasses,
			this.ToolStripMenuItemInclusion,
			this.ToolStripMenuItemExclusion,
			this.ToolStripMenuItemNeutralLoss,
			this.ToolStripMenuItemTagMasses});
        	this.MenuStripMain.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
        	this.MenuStripMain.Location = new System.Drawing.Point(0, 0);
        	this.MenuStripMain.Name = "MenuStripMain";
        	this.MenuStripMain.Size = new System.Drawing.Size(689, 114);
        	this.MenuStripMain.TabIndex = 1;
        	this.MenuStripMain.Text = "Globat Lists Buttons";
        	this.MenuStripMain.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.MenuStripMain_ItemClicked);
        	// 
        	// ToolStripMenuItemLockMasses
        	// 
        	this.ToolStripMenuItemLockMasses.Image = global::Brimerel.MethodEditor.Framework.Properties.Resources.GL_Lock_Masses_2_13;
        	this.ToolStripMenuItemLockMasses.Name = "ToolStripMenuItemLockMasses";
        	this.ToolStripMenuItemLockMasses.Size = new System.Drawing.Size(126, 36);
        	this.ToolStripMenuItemLockMasses.Tag = "LockMasses";
        	this.ToolStripMenuItemLockMasses.Text = "Lock Masses";
        	// 
        	// ToolStripMenuItemInclusion
        	// 
        	this.ToolStripMenuItemInclusion.Image = global::Brimerel.MethodEditor.Framework.Properties.Resources.GL_Inclusion1;
        	this.ToolStripMenuItemInclusion.Name = "ToolStripMenuItemInclusion";
        	this.ToolStripMenuItemInclusion.Size = new System.Drawing.Size(102, 36);
        	this.ToolStripMenuItemInclusion.Tag = "InclusionList";
        	this.ToolStripMenuItemInclusion.Text = "Inclusion";
        	// 
        	// ToolStripMenuItemExclusion
        	// 
        	this.ToolStripMenuItemExclusion.Image = global::Brimerel.MethodEditor.Framework.Properties.Resources.GL_Exclusion1;
        	this.ToolStripMenuItemExclusion.Name = "ToolStripMenuItemExclusion";
        	this.ToolStripMenuItemExclusion.Size = new System.Drawing.Size(105, 36);
        	this.ToolStripMenuItemExclusion.Tag = "ExclusionList";
        	this.ToolStripMenuItemExclusion.Text = "Exclusion";
        	// 
        	// ToolStripMenuItemNeutralLoss
        	// 
        	this.ToolStripMenuItemNeutralLoss.Image = global::Brimerel.MethodEditor.Framework.Properties.Resources.GL_NeutralLoss1;
        	this.ToolStripMenuItemNeutralLoss.Name = "ToolStripMenuItemNeutralLoss";
        	this.ToolStripMenuItemNeutralLoss.Size = new System.Drawing.Size(125, 36);
        	this.ToolStripMenuItemNeutralLoss.Tag = "NeutralLoss";
        	this.ToolStripMenuItemNeutralLoss.Text = "Neutral Loss";
        	// 
        	// ToolStripMenuItemTagMasses
        	// 
        	this.ToolStripMenuItemTagMasses.Image = global::Brimerel.MethodEditor.Framework.Properties.Resources.GL_Tag;
        	this.ToolStripMenuItemTagMasses.Name = "ToolStripMenuItemTagMasses";
        	this.ToolStripMenuItemTagMasses.Size = new System.Drawing.Size(122, 36);
        	this.ToolStripMenuItemTagMasses.Tag = "TagMasses";
        	this.ToolStripMenuItemTagMasses.Text = "Tag Masses";
        	// 
        	// GlobalButtonBar
        	// 
        	this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        	this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        	this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        	this.Controls.Add(this.MenuStripMain);
        	this.Name = "GlobalButtonBar";
        	this.Size = new System.Drawing.Size(689, 114);
        	this.MenuStripMain.ResumeLayout(false);
        	this.MenuStripMain.PerformLayout();
        	this.ResumeLayout(false);
        	this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.MenuStrip MenuStripMain;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemLockMasses;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemInclusion;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemExclusion;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemNeutralLoss;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemTagMasses;
    }
}
