using Brimerel.MethodEditor.Framework.Helper;
using Brimerel.MethodEditor.Framework.PropertyGrids;
using Brimerel.MethodEditor.Framework.RetractableControls;
using Subframe = Brimerel.MethodEditor.Framework.Helper.Subframe;

namespace Brimerel.MethodEditor.Framework.Editor {
	partial class EditorUi {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			Cleanup(disposing);
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.TabControlMain = new System.Windows.Forms.TabControl();
			this.TabPageExperiment = new System.Windows.Forms.TabPage();
			this.SplitContainerMain = new DecoratedSplitter();
			this.ElementHostTimeTables = new System.Windows.Forms.Integration.ElementHost();
			this.CatalogXamlMain = new CatalogXaml();
			this.SubframeProperties = new Subframe();
			this.SplitContainerPropertiesMain = new DecoratedSplitter();
			this.SubframePropertyMethod = new Subframe();
			this.PropertyGridMethod = new PropertyGridMe();
			this.SubframePropertyScanEvent = new Subframe();
			this.PropertyGridScanEvent = new PropertyGridMe();
			this.TabPageSummary = new System.Windows.Forms.TabPage();
			this.RichTextBoxSummary = new System.Windows.Forms.RichTextBox();
			this.TabControlMain.SuspendLayout();
			this.TabPageExperiment.SuspendLayout();
			this.SplitContainerMain.Panel1.SuspendLayout();
			this.SplitContainerMain.Panel2.SuspendLayout();
			this.SplitContainerMain.SuspendLayout();
			this.SubframeProperties.SuspendLayout();
			this.SplitContainerPropertiesMain.Panel1.SuspendLayout();
			this.SplitContainerPropertiesMain.Panel2.SuspendLayout();
			this.SplitContainerPropertiesMain.SuspendLayout();
			this.SubframePropertyMethod.SuspendLayout();
			this.SubframePropertyScanEvent.SuspendLayout();
			this.TabPageSummary.SuspendLayout();
			this.SuspendLayout();
			// 
			// TabControlMain
			// 
			this.TabControlMain.Alignment = System.Windows.Forms.TabAlignment.Bottom;
			this.TabControlMain.Controls.Add(this.TabPageExperiment);
			this.TabControlMain.Controls.Add(this.TabPageSummary);
			this.TabControlMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TabControlMain.HotTrack = true;
			this.TabControlMain.Location = new System.Drawing.Point(0, 0);
			this.TabControlMain.Margin = new System.Windows.Forms.Padding(0);
			this.TabControlMain.Name = "TabControlMain";
			this.TabControlMain.SelectedIndex = 0;
			this.TabControlMain.ShowToolTips = true;
			this.TabControlMain.Size = new System.Drawing.Size(787, 548);
			this.TabControlMain.TabIndex = 4;
			this.TabControlMain.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.TabControlMain_Selecting);
			this.TabControlMain.Selected += new System.Windows.Forms.TabControlEventHandler(this.TabControlMain_Selected);
			// 
			// TabPageExperiment
			// 
			this.TabPageExperiment.BackColor = System.Drawing.Color.White;
			this.TabPageExperiment.Controls.Add(this.SplitContainerMain);
			this.TabPageExperiment.Location = new System.Drawing.Point(4, 4);
			this.TabPageExperiment.Margin = new System.Windows.Forms.Padding(0);
			this.TabPageExperiment.Name = "TabPageExperiment";
			this.TabPageExperiment.Size = new System.Drawing.Size(779, 522);
			this.TabPageExperiment.TabIndex = 1;
			this.TabPageExperiment.Text = "Experiment Setup";
			this.TabPageExperiment.ToolTipText = "This page allows the modification of the current method.";
			this.TabPageExperiment.UseVisualStyleBackColor = true;
			// 
			// SplitContainerMain
			// 
			this.SplitContainerMain.Cursor = System.Windows.Forms.Cursors.Default;
			this.SplitContainerMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.SplitContainerMain.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
			this.SplitContainerMain.Location = new System.Drawing.Point(0, 0);
			this.SplitContainerMain.Margin = new System.Windows.Forms.Padding(0);
			this.SplitContainerMain.Name = "SplitContainerMain";
			// 
			// SplitContainerMain.Panel1
			// 
			this.SplitContainerMain.Panel1.AutoScroll = true;
			this.SplitContainerMain.Panel1.Controls.Add(this.ElementHostTimeTables);
			this.SplitContainerMain.Panel1.SizeChanged += new System.EventHandler(this.SplitContainerMainPanel1_SizeChanged);
			this.SplitContainerMain.Panel1MinSize = 160;
			// 
			// SplitContainerMain.Panel2
			// 
			this.SplitContainerMain.Panel2.Controls.Add(this.SubframeProperties);
			this.SplitContainerMain.Panel2MinSize = 125;
			this.SplitContainerMain.Size = new System.Drawing.Size(779, 522);
			this.SplitContainerMain.SplitterDistance = 520;
			this.SplitContainerMain.SplitterWidth = 10;
			this.SplitContainerMain.TabIndex = 0;
			// 
			// ElementHostTimeTables
			// 
			this.ElementHostTimeTables.AutoSize = true;
			this.ElementHostTimeTables.Dock = System.Windows.Forms.DockStyle.Top;
			this.ElementHostTimeTables.Location = new System.Drawing.Point(0, 0);
			this.ElementHostTimeTables.Margin = new System.Windows.Forms.Padding(0);
			this.ElementHostTimeTables.Name = "ElementHostTimeTables";
			this.ElementHostTimeTables.Size = new System.Drawing.Size(520, 398);
			this.ElementHostTimeTables.TabIndex = 1;
			this.ElementHostTimeTables.Text = "elementHost1";
			this.ElementHostTimeTables.Child = this.CatalogXamlMain;
			// 
			// SubframeProperties
			// 
			this.SubframeProperties.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.SubframeProperties.Controls.Add(this.SplitContainerPropertiesMain);
			this.SubframeProperties.Dock = System.Windows.Forms.DockStyle.Fill;
			this.SubframeProperties.Location = new System.Drawing.Point(0, 0);
			this.SubframeProperties.Margin = new System.Windows.Forms.Padding(0);
			this.SubframeProperties.Name = "SubframeProperties";
			((System.Windows.Forms.Control)this.SubframeProperties).Padding = new System.Windows.Forms.Padding(0, 34, 0, 0);
			this.SubframeProperties.Size = new System.Drawing.Size(249, 522);
			this.SubframeProperties.TabIndex = 1;
			this.SubframeProperties.Text = "Properties";
			this.SubframeProperties.TitleAlignment = System.Drawing.StringAlignment.Center;
			this.SubframeProperties.TitleFont = new System.Drawing.Font("Tahoma", 16F);
			// 
			// SplitContainerPropertiesMain
			// 
			this.SplitContainerPropertiesMain.Cursor = System.Windows.Forms.Cursors.Default;
			this.SplitContainerPropertiesMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.SplitContainerPropertiesMain.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.SplitContainerPropertiesMain.Location = new System.Drawing.Point(0, 34);
			this.SplitContainerPropertiesMain.Margin = new System.Windows.Forms.Padding(0);
			this.SplitContainerPropertiesMain.Name = "SplitContainerPropertiesMain";
			this.SplitContainerPropertiesMain.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// SplitContainerPropertiesMain.Panel1
			// 
			this.SplitContainerPropertiesMain.Panel1.Controls.Add(this.SubframePropertyMethod);
			// 
			// SplitContainerPropertiesMain.Panel2
			// 
			this.SplitContainerPropertiesMain.Panel2.Controls.Add(this.SubframePropertyScanEvent);
			this.SplitContainerPropertiesMain.Size = new System.Drawing.Size(249, 488);
			this.SplitContainerPropertiesMain.SplitterDistance = 163;
			this.SplitContainerPropertiesMain.SplitterWidth = 10;
			this.SplitContainerPropertiesMain.TabIndex = 0;
			// 
			// SubframePropertyMethod
			// 
			this.SubframePropertyMethod.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.SubframePropertyMethod.Controls.Add(this.PropertyGridMethod);
			this.SubframePropertyMethod.Dock = System.Windows.Forms.DockStyle.Fill;
			this.SubframePropertyMethod.Location = new System.Drawing.Point(0, 0);
			this.SubframePropertyMethod.Margin = new System.Windows.Forms.Padding(0);
			this.SubframePropertyMethod.Name = "SubframePropertyMethod";
			((System.Windows.Forms.Control)this.SubframePropertyMethod).Padding = new System.Windows.Forms.Padding(0, 26, 0, 0);
			this.SubframePropertyMethod.Size = new System.Drawing.Size(249, 163);
			this.SubframePropertyMethod.TabIndex = 0;
			this.SubframePropertyMethod.Text = "Properties of the method";
			this.SubframePropertyMethod.TitleFont = new System.Drawing.Font("Tahoma", 12F);
			// 
			// PropertyGridMethod
			// 
			this.PropertyGridMethod.Dock = System.Windows.Forms.DockStyle.Fill;
			this.PropertyGridMethod.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.PropertyGridMethod.HelpBackColor = System.Drawing.Color.White;
			this.PropertyGridMethod.HelpForeColor = System.Drawing.Color.FromArgb(0, 138, 158, 153);
			this.PropertyGridMethod.HelpPaneHeight = 55;
			this.PropertyGridMethod.HelpVisible = false;
			this.PropertyGridMethod.Location = new System.Drawing.Point(0, 26);
			this.PropertyGridMethod.Margin = new System.Windows.Forms.Padding(0);
			this.PropertyGridMethod.Name = "PropertyGridMethod";
			this.PropertyGridMethod.PropertySort = System.Windows.Forms.PropertySort.Categorized;
			this.PropertyGridMethod.Size = new System.Drawing.Size(249, 137);
			this.PropertyGridMethod.TabIndex = 0;
			this.PropertyGridMethod.ToolbarVisible = false;
			this.PropertyGridMethod.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.PropertyGridMethod_HelpRequested);
			// 
			// SubframePropertyScanEvent
			// 
			this.SubframePropertyScanEvent.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.SubframePropertyScanEvent.Controls.Add(this.PropertyGridScanEvent);
			this.SubframePropertyScanEvent.Dock = System.Windows.Forms.DockStyle.Fill;
			this.SubframePropertyScanEvent.Location = new System.Drawing.Point(0, 0);
			this.SubframePropertyScanEvent.Margin = new System.Windows.Forms.Padding(0);
			this.SubframePropertyScanEvent.Name = "SubframePropertyScanEvent";
			((System.Windows.Forms.Control)this.SubframePropertyScanEvent).Padding = new System.Windows.Forms.Padding(0, 26, 0, 0);
			this.SubframePropertyScanEvent.Size = new System.Drawing.Size(249, 315);
			this.SubframePropertyScanEvent.TabIndex = 1;
			this.SubframePropertyScanEvent.Text = "Scan Event";
			this.SubframePropertyScanEvent.TitleFont = new System.Drawing.Font("Tahoma", 12F);
			// 
			// PropertyGridScanEvent
			// 
			this.PropertyGridScanEvent.Dock = System.Windows.Forms.DockStyle.Fill;
			this.PropertyGridScanEvent.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.PropertyGridScanEvent.HelpBackColor = System.Drawing.Color.White;
			this.PropertyGridScanEvent.HelpForeColor = System.Drawing.Color.FromArgb(0, 138, 158, 153);
			this.PropertyGridScanEvent.HelpPaneHeight = 55;
			this.PropertyGridScanEvent.HelpVisible = false;
			this.PropertyGridScanEvent.Location = new System.Drawing.Point(0, 26);
			this.PropertyGridScanEvent.Margin = new System.Windows.Forms.Padding(0);
			this.PropertyGridScanEvent.Name = "PropertyGridScanEvent";
			this.PropertyGridScanEvent.PropertySort = System.Windows.Forms.PropertySort.Categorized;
			this.PropertyGridScanEvent.Size = new System.Drawing.Size(249, 289);
			this.PropertyGridScanEvent.TabIndex = 0;
			this.PropertyGridScanEvent.ToolbarVisible = false;
			this.PropertyGridScanEvent.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.PropertyGridScanEvent_HelpRequested);
			// 
			// TabPageSummary
			// 
			this.TabPageSummary.Controls.Add(this.RichTextBoxSummary);
			this.TabPageSummary.Location = new System.Drawing.Point(4, 4);
			this.TabPageSummary.Margin = new System.Windows.Forms.Padding(0);
			this.TabPageSummary.Name = "TabPageSummary";
			this.TabPageSummary.Size = new System.Drawing.Size(779, 522);
			this.TabPageSummary.TabIndex = 2;
			this.TabPageSummary.Text = "Summary";
			this.TabPageSummary.ToolTipText = "This page contains a summary of the method in readable form.";
			this.TabPageSummary.UseVisualStyleBackColor = true;
			this.TabPageSummary.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.TabPageSummary_HelpRequested);
			// 
			// RichTextBoxSummary
			// 
			this.RichTextBoxSummary.BackColor = System.Drawing.Color.White;
			this.RichTextBoxSummary.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.RichTextBoxSummary.Dock = System.Windows.Forms.DockStyle.Fill;
			this.RichTextBoxSummary.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.RichTextBoxSummary.Location = new System.Drawing.Point(0, 0);
			this.RichTextBoxSummary.Margin = new System.Windows.Forms.Padding(0);
			this.RichTextBoxSummary.Name = "RichTextBoxSummary";
			this.RichTextBoxSummary.ReadOnly = true;
			this.RichTextBoxSummary.Size = new System.Drawing.Size(779, 522);
			this.RichTextBoxSummary.TabIndex = 1;
			this.RichTextBoxSummary.Text = "";
			this.RichTextBoxSummary.WordWrap = false;
			// 
			// EditorUi
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.TabControlMain);
			this.DoubleBuffered = true;
			this.Margin = new System.Windows.Forms.Padding(0);
			this.Name = "EditorUi";
			this.Size = new System.Drawing.Size(787, 548);
			this.TabControlMain.ResumeLayout(false);
			this.TabPageExperiment.ResumeLayout(false);
			this.SplitContainerMain.Panel1.ResumeLayout(false);
			this.SplitContainerMain.Panel1.PerformLayout();
			this.SplitContainerMain.Panel2.ResumeLayout(false);
			this.SplitContainerMain.ResumeLayout(false);
			this.SubframeProperties.ResumeLayout(false);
			this.SplitContainerPropertiesMain.Panel1.ResumeLayout(false);
			this.SplitContainerPropertiesMain.Panel2.ResumeLayout(false);
			this.SplitContainerPropertiesMain.ResumeLayout(false);
			this.SubframePropertyMethod.ResumeLayout(false);
			this.SubframePropertyScanEvent.ResumeLayout(false);
			this.TabPageSummary.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private DecoratedSplitter SplitContainerMain;
		private DecoratedSplitter SplitContainerPropertiesMain;
		private Subframe SubframePropertyScanEvent;
		private PropertyGridMe PropertyGridScanEvent;
		private Subframe SubframeProperties;
		private Subframe SubframePropertyMethod;
		private PropertyGridMe PropertyGridMethod;
		private System.Windows.Forms.TabControl TabControlMain;
		private System.Windows.Forms.TabPage TabPageExperiment;
		private System.Windows.Forms.TabPage TabPageSummary;
		private System.Windows.Forms.Integration.ElementHost ElementHostTimeTables;
		private CatalogXaml CatalogXamlMain;
		private System.Windows.Forms.RichTextBox RichTextBoxSummary;
	}
}
