namespace Brimerel.MethodEditor.Framework.PropertyGrids
{
	partial class NumberUnitEditorUi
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
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.TableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
			this.RadioButton1 = new System.Windows.Forms.RadioButton();
			this.RadioButton2 = new System.Windows.Forms.RadioButton();
			this.RadioButton3 = new System.Windows.Forms.RadioButton();
			this.RadioButton4 = new System.Windows.Forms.RadioButton();
			this.RadioButton5 = new System.Windows.Forms.RadioButton();
			this.RadioButton6 = new System.Windows.Forms.RadioButton();
			this.RadioButton7 = new System.Windows.Forms.RadioButton();
			this.RadioButton8 = new System.Windows.Forms.RadioButton();
			this.RadioButton9 = new System.Windows.Forms.RadioButton();
			this.RadioButtonNumber = new System.Windows.Forms.RadioButton();
			this.NumericUpDownWithCancelNumber = new NumericUpDownWithCancel();
			this.ComboBoxUnit = new System.Windows.Forms.ComboBox();
			this.TableLayoutPanelMain.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.NumericUpDownWithCancelNumber)).BeginInit();
			this.SuspendLayout();
			// 
			// TableLayoutPanelMain
			// 
			this.TableLayoutPanelMain.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.TableLayoutPanelMain.ColumnCount = 3;
			this.TableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.TableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.TableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.TableLayoutPanelMain.Controls.Add(this.RadioButton1, 0, 0);
			this.TableLayoutPanelMain.Controls.Add(this.RadioButton2, 0, 1);
			this.TableLayoutPanelMain.Controls.Add(this.RadioButton3, 0, 2);
			this.TableLayoutPanelMain.Controls.Add(this.RadioButton4, 0, 3);
			this.TableLayoutPanelMain.Controls.Add(this.RadioButton5, 0, 4);
			this.TableLayoutPanelMain.Controls.Add(this.RadioButton6, 0, 5);
			this.TableLayoutPanelMain.Controls.Add(this.RadioButton7, 0, 6);
			this.TableLayoutPanelMain.Controls.Add(this.RadioButton8, 0, 7);
			this.TableLayoutPanelMain.Controls.Add(this.RadioButton9, 0, 8);
			this.TableLayoutPanelMain.Controls.Add(this.RadioButtonNumber, 0, 9);
			this.TableLayoutPanelMain.Controls.Add(this.NumericUpDownWithCancelNumber, 1, 9);
			this.TableLayoutPanelMain.Controls.Add(this.ComboBoxUnit, 2, 9);
			this.TableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
			this.TableLayoutPanelMain.Margin = new System.Windows.Forms.Padding(0);
			this.TableLayoutPanelMain.Name = "TableLayoutPanelMain";
			this.TableLayoutPanelMain.Padding = new System.Windows.Forms.Padding(2);
			this.TableLayoutPanelMain.RowCount = 10;
			this.TableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.TableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.TableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.TableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.TableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.TableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.TableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.TableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.TableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.TableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.TableLayoutPanelMain.Size = new System.Drawing.Size(233, 245);
			this.TableLayoutPanelMain.TabIndex = 0;
			// 
			// RadioButton1
			// 
			this.RadioButton1.AutoSize = true;
			this.TableLayoutPanelMain.SetColumnSpan(this.RadioButton1, 3);
			this.RadioButton1.Location = new System.Drawing.Point(2, 2);
			this.RadioButton1.Margin = new System.Windows.Forms.Padding(0, 0, 0, 3);
			this.RadioButton1.Name = "RadioButton1";
			this.RadioButton1.Size = new System.Drawing.Size(31, 17);
			this.RadioButton1.TabIndex = 0;
			this.RadioButton1.TabStop = true;
			this.RadioButton1.Text = "?";
			this.RadioButton1.UseVisualStyleBackColor = true;
			this.RadioButton1.Click += new System.EventHandler(this.RadioButton_Click);
			this.RadioButton1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.RadioButton_KeyPress);
			this.RadioButton1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.RadioButton_MouseClick);
			// 
			// RadioButton2
			// 
			this.RadioButton2.AutoSize = true;
			this.TableLayoutPanelMain.SetColumnSpan(this.RadioButton2, 3);
			this.RadioButton2.Location = new System.Drawing.Point(2, 22);
			this.RadioButton2.Margin = new System.Windows.Forms.Padding(0, 0, 0, 3);
			this.RadioButton2.Name = "RadioButton2";
			this.RadioButton2.Size = new System.Drawing.Size(31, 17);
			this.RadioButton2.TabIndex = 1;
			this.RadioButton2.TabStop = true;
			this.RadioButton2.Text = "?";
			this.RadioButton2.UseVisualStyleBackColor = true;
			this.RadioButton2.Click += new System.EventHandler(this.RadioButton_Click);
			this.RadioButton2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.RadioButton_KeyPress);
			this.RadioButton2.MouseClick += new System.Windows.Forms.MouseEventHandler(this.RadioButton_MouseClick);
			// 
			// RadioButton3
			// 
			this.RadioButton3.AutoSize = true;
			this.TableLayoutPanelMain.SetColumnSpan(this.RadioButton3, 3);
			this.RadioButton3.Location = new System.Drawing.Point(2, 42);
			this.RadioButton3.Margin = new System.Windows.Forms.Padding(0, 0, 0, 3);
			this.RadioButton3.Name = "RadioButton3";
			this.RadioButton3.Size = new System.Drawing.Size(31, 17);
			this.RadioButton3.TabIndex = 2;
			this.RadioButton3.TabStop = true;
			this.RadioButton3.Text = "?";
			this.RadioButton3.UseVisualStyleBackColor = true;
			this.RadioButton3.Click += new System.EventHandler(this.RadioButton_Click);
			this.RadioButton3.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.RadioButton_KeyPress);
			this.RadioButton3.MouseClick += new System.Windows.Forms.MouseEventHandler(this.RadioButton_MouseClick);
			// 
			// RadioButton4
			// 
			this.RadioButton4.AutoSize = true;
			this.TableLayoutPanelMain.SetColumnSpan(this.RadioButton4, 3);
			this.RadioButton4.Location = new System.Drawing.Point(2, 62);
			this.RadioButton4.Margin = new System.Windows.Forms.Padding(0, 0, 0, 3);
			this.RadioButton4.Name = "RadioButton4";
			this.RadioButton4.Size = new System.Drawing.Size(31, 17);
			this.RadioButton4.TabIndex = 3;
			this.RadioButton4.TabStop = true;
			this.RadioButton4.Text = "?";
			this.RadioButton4.UseVisualStyleBackColor = true;
			this.RadioButton4.Click += new System.EventHandler(this.RadioButton_Click);
			this.RadioButton4.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.RadioButton_KeyPress);
			this.RadioButton4.MouseClick += new System.Windows.Forms.MouseEventHandler(this.RadioButton_MouseClick);
			// 
			// RadioButton5
			// 
			this.RadioButton5.AutoSize = true;
			this.TableLayoutPanelMain.SetColumnSpan(this.RadioButton5, 3);
			this.RadioButton5.Location = new System.Drawing.Point(2, 82);
			this.RadioButton5.Margin = new System.Windows.Forms.Padding(0, 0, 0, 3);
			this.RadioButton5.Name = "RadioButton5";
			this.RadioButton5.Size = new System.Drawing.Size(31, 17);
			this.RadioButton5.TabIndex = 4;
			this.RadioButton5.TabStop = true;
			this.RadioButton5.Text = "?";
			this.RadioButton5.UseVisualStyleBackColor = true;
			this.RadioButton5.Click += new System.EventHandler(this.RadioButton_Click);
			this.RadioButton5.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.RadioButton_KeyPress);
			this.RadioButton5.MouseClick += new System.Windows.Forms.MouseEventHandler(this.RadioButton_MouseClick);
			// 
			// RadioButton6
			// 
			this.RadioButton6.AutoSize = true;
			this.TableLayoutPanelMain.SetColumnSpan(this.RadioButton6, 3);
			this.RadioButton6.Location = new System.Drawing.Point(2, 102);
			this.RadioButton6.Margin = new System.Windows.Forms.Padding(0, 0, 0, 3);
			this.RadioButton6.Name = "RadioButton6";
			this.RadioButton6.Size = new System.Drawing.Size(31, 17);
			this.RadioButton6.TabIndex = 5;
			this.RadioButton6.TabStop = true;
			this.RadioButton6.Text = "?";
			this.RadioButton6.UseVisualStyleBackColor = true;
			this.RadioButton6.Click += new System.EventHandler(this.RadioButton_Click);
			this.RadioButton6.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.RadioButton_KeyPress);
			this.RadioButton6.MouseClick += new System.Windows.Forms.MouseEventHandler(this.RadioButton_MouseClick);
			// 
			// RadioButton7
			// 
			this.RadioButton7.AutoSize = true;
			this.TableLayoutPanelMain.SetColumnSpan(this.RadioButton7, 3);
			this.RadioButton7.Location = new System.Drawing.Point(2, 122);
			this.RadioButton7.Margin = new System.Windows.Forms.Padding(0, 0, 0, 3);
			this.RadioButton7.Name = "RadioButton7";
			this.RadioButton7.Size = new System.Drawing.Size(31, 17);
			this.RadioButton7.TabIndex = 6;
			this.RadioButton7.TabStop = true;
			this.RadioButton7.Text = "?";
			this.RadioButton7.UseVisualStyleBackColor = true;
			this.RadioButton7.Click += new System.EventHandler(this.RadioButton_Click);
			this.RadioButton7.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.RadioButton_KeyPress);
			this.RadioButton7.MouseClick += new System.Windows.Forms.MouseEventHandler(this.RadioButton_MouseClick);
			// 
			// RadioButton8
			// 
			this.RadioButton8.AutoSize = true;
			this.TableLayoutPanelMain.SetColumnSpan(this.RadioButton8, 3);
			this.RadioButton8.Location = new System.Drawing.Point(2, 142);
			this.RadioButton8.Margin = new System.Windows.Forms.Padding(0, 0, 0, 3);
			this.RadioButton8.Name = "RadioButton8";
			this.RadioButton8.Size = new System.Drawing.Size(31, 17);
			this.RadioButton8.TabIndex = 7;
			this.RadioButton8.TabStop = true;
			this.RadioButton8.Text = "?";
			this.RadioButton8.UseVisualStyleBackColor = true;
			this.RadioButton8.Click += new System.EventHandler(this.RadioButton_Click);
			this.RadioButton8.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.RadioButton_KeyPress);
			this.RadioButton8.MouseClick += new System.Windows.Forms.MouseEventHandler(this.RadioButton_MouseClick);
			// 
			// RadioButton9
			// 
			this.RadioButton9.AutoSize = true;
			this.TableLayoutPanelMain.SetColumnSpan(this.RadioButton9, 3);
			this.RadioButton9.Location = new System.Drawing.Point(2, 162);
			this.RadioButton9.Margin = new System.Windows.Forms.Padding(0, 0, 0, 3);
			this.RadioButton9.Name = "RadioButton9";
			this.RadioButton9.Size = new System.Drawing.Size(31, 17);
			this.RadioButton9.TabIndex = 8;
			this.RadioButton9.TabStop = true;
			this.RadioButton9.Text = "?";
			this.RadioButton9.UseVisualStyleBackColor = true;
			this.RadioButton9.Click += new System.EventHandler(this.RadioButton_Click);
			this.RadioButton9.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.RadioButton_KeyPress);
			this.RadioButton9.MouseClick += new System.Windows.Forms.MouseEventHandler(this.RadioButton_MouseClick);
			// 
			// RadioButtonNumber
			// 
			this.RadioButtonNumber.AutoSize = true;
			this.RadioButtonNumber.Checked = true;
			this.RadioButtonNumber.Location = new System.Drawing.Point(2, 186);
			this.RadioButtonNumber.Margin = new System.Windows.Forms.Padding(0, 4, 6, 0);
			this.RadioButtonNumber.Name = "RadioButtonNumber";
			this.RadioButtonNumber.Size = new System.Drawing.Size(14, 13);
			this.RadioButtonNumber.TabIndex = 9;
			this.RadioButtonNumber.TabStop = true;
			this.RadioButtonNumber.UseVisualStyleBackColor = true;
			this.RadioButtonNumber.CheckedChanged += new System.EventHandler(this.RadioButtonNumber_CheckedChanged);
			this.RadioButtonNumber.Click += new System.EventHandler(this.RadioButtonNumber_Click);
			this.RadioButtonNumber.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.RadioButtonNumber_KeyPress);
			this.RadioButtonNumber.MouseClick += new System.Windows.Forms.MouseEventHandler(this.RadioButtonNumber_MouseClick);
			// 
			// NumericUpDownWithCancelNumber
			// 
			this.NumericUpDownWithCancelNumber.AutoSize = true;
			this.NumericUpDownWithCancelNumber.Dock = System.Windows.Forms.DockStyle.Top;
			this.NumericUpDownWithCancelNumber.Location = new System.Drawing.Point(22, 184);
			this.NumericUpDownWithCancelNumber.Margin = new System.Windows.Forms.Padding(0, 2, 0, 0);
			this.NumericUpDownWithCancelNumber.MinimumIncrement = null;
			this.NumericUpDownWithCancelNumber.MinimumSize = new System.Drawing.Size(60, 0);
			this.NumericUpDownWithCancelNumber.Name = "NumericUpDownWithCancelNumber";
			this.NumericUpDownWithCancelNumber.Size = new System.Drawing.Size(112, 20);
			this.NumericUpDownWithCancelNumber.TabIndex = 10;
			this.NumericUpDownWithCancelNumber.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.NumericUpDownWithCancelNumber.ValueChanged += new System.EventHandler(this.NumericUpDownWithCancelNumber_ValueChanged);
			this.NumericUpDownWithCancelNumber.Click += new System.EventHandler(this.NumericEdit_Click);
			this.NumericUpDownWithCancelNumber.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumericUpDownWithCancelNumber_KeyDown);
			this.NumericUpDownWithCancelNumber.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.NumericEdit_PreviewKeyDown);
			// 
			// ComboBoxUnit
			// 
			this.ComboBoxUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.ComboBoxUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ComboBoxUnit.FormattingEnabled = true;
			this.ComboBoxUnit.Location = new System.Drawing.Point(137, 183);
			this.ComboBoxUnit.Margin = new System.Windows.Forms.Padding(3, 1, 0, 0);
			this.ComboBoxUnit.Name = "ComboBoxUnit";
			this.ComboBoxUnit.Size = new System.Drawing.Size(94, 21);
			this.ComboBoxUnit.TabIndex = 11;
			this.ComboBoxUnit.DropDown += new System.EventHandler(this.NumericEdit_Click);
			this.ComboBoxUnit.SelectedIndexChanged += new System.EventHandler(this.ComboBoxUnit_SelectedIndexChanged);
			this.ComboBoxUnit.Click += new System.EventHandler(this.NumericEdit_Click);
			this.ComboBoxUnit.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.NumericEdit_PreviewKeyDown);
			// 
			// NumberUnitEditorUi
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Controls.Add(this.TableLayoutPanelMain);
			this.Margin = new System.Windows.Forms.Padding(0);
			this.Name = "NumberUnitEditorUi";
			this.Size = new System.Drawing.Size(233, 245);
			this.TableLayoutPanelMain.ResumeLayout(false);
			this.TableLayoutPanelMain.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.NumericUpDownWithCancelNumber)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel TableLayoutPanelMain;
		private System.Windows.Forms.RadioButton RadioButton1;
		private System.Windows.Forms.RadioButton RadioButton2;
		private System.Windows.Forms.RadioButton RadioButton3;
		private System.Windows.Forms.RadioButton RadioButton4;
		private System.Windows.Forms.RadioButton RadioButton5;
		private System.Windows.Forms.RadioButton RadioButton6;
		private System.Windows.Forms.RadioButton RadioButton7;
		private System.Windows.Forms.RadioButton RadioButton8;
		private System.Windows.Forms.RadioButton RadioButton9;
		private System.Windows.Forms.RadioButton RadioButtonNumber;
		private NumericUpDownWithCancel NumericUpDownWithCancelNumber;
		private System.Windows.Forms.ComboBox ComboBoxUnit;
	}
}
