/*
 * Dialog that edits an ITemplate's user title, description, folder type and icon, and writes the
 * edits back only when it closes with OK. The caller sets Toolbox, which decides whether the
 * folder box is shown, may set TemplateDescription to reword the folder label, then sets Node and
 * shows the dialog. The Node setter fills the controls, and text-change handlers keep OK enabled
 * only while both title and description have text. The icon buttons go through SetIcon, which owns
 * the preview bitmap and any icon loaded from a file. OnClosed then copies the edited values into
 * the template.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml.XPath;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Framework.Helper;

namespace Brimerel.MethodEditor.Framework.Editor {
    /// <summary>
    /// Dialog to add a segment as tool.<br/>
    /// Set <see cref="Node"/> before you call <see cref="Form.ShowDialog()"/>.<br/>
    /// For finetuning also use <see cref="TemplateDescription"/>.
    /// </summary>
    public class ToolAddForm : Form {

        /// <summary>
        /// Shared resource icon shown when the template has none; SetIcon and OnClosed never
        /// dispose it, and a template whose icon is this default ends up storing null.
        /// </summary>
        private static readonly Icon DefaultIcon = Framework.Properties.Resources.component;

        /// <summary>Instrument property flag: templates may be sorted into folders.</summary>
        private const int TemplateFolderProperty = 8;

        private ITemplate m_template;
        /// <summary>
        /// Icon currently chosen in the dialog; null stands for the default or for no icon.
        /// </summary>
        private Icon m_icon;
        /// <summary>
        /// Preview bitmap drawn from the chosen icon; SetIcon recreates and disposes it each time.
        /// </summary>
        private Bitmap m_iconImage;
        /// <summary>
        /// Lower-case form is used inside sentences, the capitalised field below in labels.
        /// </summary>
        private string m_templateDescription = "template";
        private string m_TemplateDescription = "Template";
        private Implementation.Toolbox m_toolbox;

        private IContainer components;
        private TextBox TextBoxTitle;
        private Label LabelTitle;
        private Button ButtonOk;
        private Button ButtonCancel;
        private TableLayoutPanel TableLayoutPanelMain;
        private TableLayoutPanel TableLayoutPanelTitle;
        private TableLayoutPanel TableLayoutPanelButtons;
        private GroupBox GroupBoxDescription;
        private TextBox TextBoxDescription;
        private Panel PanelFrame;
        private TableLayoutPanel TableLayoutPanelProperties;
        private Label LabelIcon;
        private Button ButtonIconSelect;
        private Button ButtonIconDefault;
        private Label LabelTemplates;
        private TextBox TextBoxTemplateFolders;
        private ToolTip ToolTipMain;

        /// <summary>Construct.</summary>
        public ToolAddForm() {
            InitializeComponent();
            // Starting at Cancel means any close other than the OK button, including the title-bar
            // close, leaves OnClosed writing nothing back.
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        private void Cleanup(bool disposeAlsoManagedStuff) {
            if (disposeAlsoManagedStuff) {
                this.m_toolbox = null;
            }
            // Passing null disposes the preview bitmap and any icon that is neither the default
            // nor the template's own.
            this.SetIcon(null);
        }

        internal Implementation.Toolbox Toolbox {
            get { return this.m_toolbox; }
            set {
                this.m_toolbox = value;
                bool showFolderSelector = false;
                // Bit 8 of the instrument properties turns the folder box on; for example a value
                // of 12 gives 12 & 8 = 8 and shows it, while 4 hides it, as does a null toolbox.
                if ((this.m_toolbox != null) && (((int)this.m_toolbox.InstrumentValues.Properties & TemplateFolderProperty) != 0)) {

                    showFolderSelector = true;
                }
                this.LabelTemplates.Visible = showFolderSelector;
                this.TextBoxTemplateFolders.Visible = showFolderSelector;
                
            }
        }

        /// <summary>
        /// We override Help to show help related to your picked node.
        /// </summary>
        protected override void OnHelpRequested(HelpEventArgs hevent) {
            if (this.Toolbox != null) {
                Helper.Hlp.Fire(this.Toolbox, this.Handle, EditorElements.TemplateEditor, this.Node);
            }
            // Marked handled even without a toolbox, so the default help handling never runs.
            hevent.Handled = true;
        }

        /// <summary>
        /// Set to "script", "playback", ... if this doesn't fit software strategy.
        /// </summary>
        internal string TemplateDescription {
            set {
                string text = value;
                // Null or blank input is ignored and the previous wording stays; this also
                // guarantees index 0 exists below.
                text = (text ?? "").Trim();
                if (text == "") {
                    return;
                }
                this.m_templateDescription = text;
                // Example: " script " becomes "script", the label reads "Script Folder", and the
                // tooltip reads "empty for user scripts, ...".
                text = char.ToUpperInvariant(this.m_templateDescription[0]) + this.m_templateDescription.Substring(1);
                this.m_TemplateDescription = text;
                this.LabelTemplates.Text = this.m_TemplateDescription + " Folder";
                this.ToolTipMain.SetToolTip(this.TextBoxTemplateFolders, "empty for user " + this.m_templateDescription + "s, 'system' for customer system " + this.m_templateDescription + "s, anything else for groups (comma-separated)");
            }
        }

        /// <summary>
        /// Set the method template you want to edit.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        internal ITemplate Node {
            get { return this.m_template; }
            set {
                this.m_template = value;
                if (this.m_template == null) {
                    this.SetIcon(null);
                    this.GroupBoxDescription.Enabled = false;
                    this.TableLayoutPanelTitle.Enabled = false;
                    this.TextBoxDescription.Text = "";
                    this.TextBoxTitle.Text = "";
                    this.TextBoxTemplateFolders.Text = "";
                    this.ButtonOk.Enabled = false;
                    this.ButtonIconSelect.Enabled = false;
                    this.ButtonIconDefault.Enabled = false;
                    return;
                }
                // The template's own icon is kept in m_icon but stays owned by the template, so
                // SetIcon will not dispose it later.
                this.SetIcon(this.m_template.Icon ?? DefaultIcon);
                this.LabelIcon.Image = this.m_iconImage;
                this.GroupBoxDescription.Enabled = true;
                this.TableLayoutPanelTitle.Enabled = true;
                string title = this.m_template.UserName;
                // A user name equal to the public name counts as unset, so the title box starts
                // empty and OK stays disabled until a title is typed.
                if (title == this.m_template.PublicName) {
                    title = "";
                }
                this.TextBoxTitle.Text = title;
                this.TextBoxDescription.Text = this.m_template.TemplateDescription;
                this.TextBoxTemplateFolders.Text = TemplateConverter.ToString(this.m_template.TemplateType);
                this.ButtonIconSelect.Enabled = true;
                this.ButtonIconDefault.Enabled = true;
                // Runs last because setting the text boxes above already fired the change
                // handlers.
                this.CheckOkEnabled();
            }
        }

        private void SetIcon(Icon icon) {
            if (this.m_iconImage != null) {
                this.m_iconImage.Dispose();
                this.m_iconImage = null;
            }
            // IMO a non-custom image does not need to be disposed.
            if ((this.m_icon != null) && (this.m_icon != DefaultIcon) && ((this.m_template == null) || (this.m_icon != this.m_template.Icon))) {
                this.m_icon.Dispose();
                this.m_icon = null;
            }
            if (icon == null) {
                this.LabelIcon.Image = null;
                return;
            }
            // Storing null for the default lets OnClosed detect "reset to default" by comparing
            // against the template's icon.
            this.m_icon = (icon == DefaultIcon) ? null : icon;
            // Square bitmap as tall as the label, 24 by 24 at the designed size, so the icon
            // scales to fit.
            this.m_iconImage = new Bitmap(this.LabelIcon.Height, this.LabelIcon.Height);
            using (Graphics drawer = Graphics.FromImage(this.m_iconImage)) {
                drawer.CompositingQuality = CompositingQuality.HighQuality;
                drawer.InterpolationMode = InterpolationMode.High;
                drawer.PixelOffsetMode = PixelOffsetMode.HighQuality;
                drawer.DrawIcon(icon, new Rectangle(Point.Empty, this.m_iconImage.Size));
            }
            this.LabelIcon.Image = this.m_iconImage;
        }

        protected override void OnClosed(EventArgs e) {
            if ((this.m_template != null) && (this.DialogResult == DialogResult.OK)) {
                string userName = this.TextBoxTitle.Text;
                // Example: public name "Mix" typed as the title is stored as "Mix " so that the
                // Node setter does not treat it as unset next time.
                if (userName == this.m_template.PublicName) {
                    userName += " ";    // to distinguish from it
                }
                this.m_template.UserName = userName;
                this.m_template.TemplateDescription = this.TextBoxDescription.Text;
                this.m_template.TemplateType = TemplateConverter.FromString(this.TextBoxTemplateFolders.Text);
                if (this.m_icon == DefaultIcon) {
                    this.m_icon = null;
                }
                // When the choice changed, the template's old icon is disposed and replaced;
                // m_icon is cleared so Cleanup does not dispose the icon now owned by the
                // template. Choosing Default stores null, and the Node setter then shows
                // DefaultIcon again.
                if (this.m_icon != this.m_template.Icon) {
                    if (this.m_template.Icon != null) {
                        this.m_template.Icon.Dispose();
                    }
                    this.m_template.Icon = this.m_icon;
                    this.m_icon = null;
                }
            }
            base.OnClosed(e);
        }

        private void CheckOkEnabled() {
            string text = this.TextBoxTitle.Text.Trim();
            // The title is trimmed, so spaces alone do not enable OK, while the description only
            // has to be non-empty.
            this.ButtonOk.Enabled = (text != "") && (this.TextBoxDescription.Text != "");
        }
        private void TextBoxTitle_TextChanged(object sender, EventArgs e) {
            this.CheckOkEnabled();
        }

        private void TextBoxDescription_TextChanged(object sender, EventArgs e) {
            this.CheckOkEnabled();
        }

        private void ButtonCancel_Click(object sender, EventArgs e) {
            this.Close();
        }

        private void ButtonOk_Click(object sender, EventArgs e) {
            // Set before Close so OnClosed sees OK and applies the edits.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        private void ButtonIconSelect_Click(object sender, EventArgs e) {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.AddExtension = true;
            fileDialog.AutoUpgradeEnabled = true;
            fileDialog.CheckFileExists = true;
            fileDialog.DefaultExt = "ico";
            fileDialog.DereferenceLinks = true;
            fileDialog.Filter = "Icon files (*.ico)|*.ico";
            fileDialog.ShowReadOnly = true;
            // Uses the lower-case wording, e.g. "...icon of the script".
            fileDialog.Title = "Select the associated icon of the " + this.m_templateDescription;
            if (fileDialog.ShowDialog(this) == DialogResult.OK) {
                try {
                    // If the file cannot be read as an icon the exception is swallowed and the
                    // current icon and preview stay unchanged.
                    Icon icon = new Icon(fileDialog.FileName);
                    this.SetIcon(icon ?? DefaultIcon);
                } catch {
                    // ignore
                }
            }
        }

        /// <summary>
        /// Drops any file-loaded icon through SetIcon; the template's icon itself is only replaced
        /// in OnClosed.
        /// </summary>
        private void ButtonIconDefault_Click(object sender, EventArgs e) {
            this.SetIcon(DefaultIcon);
        }

        protected override void Dispose(bool disposing) {
            // Cleanup runs on both the disposing and finalizer paths, before the base class tears
            // down the controls that SetIcon touches.
            this.Cleanup(disposing);
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds four stacked rows: title, then folder box and icon buttons, then a multiline
        /// description, then the OK and Cancel buttons, which are also bound to Enter and Escape.
        /// </summary>
        private void InitializeComponent() {
            this.components = new Container();
            this.TextBoxTitle = new TextBox();
            this.LabelTitle = new Label();
            this.ButtonOk = new Button();
            this.ButtonCancel = new Button();
            this.TableLayoutPanelMain = new TableLayoutPanel();
            this.TableLayoutPanelProperties = new TableLayoutPanel();
            this.LabelIcon = new Label();
            this.ButtonIconSelect = new Button();
            this.ButtonIconDefault = new Button();
            this.LabelTemplates = new Label();
            this.TextBoxTemplateFolders = new TextBox();
            this.GroupBoxDescription = new GroupBox();
            this.PanelFrame = new Panel();
            this.TextBoxDescription = new TextBox();
            this.TableLayoutPanelTitle = new TableLayoutPanel();
            this.TableLayoutPanelButtons = new TableLayoutPanel();
            this.ToolTipMain = new ToolTip(this.components);
            this.TableLayoutPanelMain.SuspendLayout();
            this.TableLayoutPanelProperties.SuspendLayout();
            this.GroupBoxDescription.SuspendLayout();
            this.PanelFrame.SuspendLayout();
            this.TableLayoutPanelTitle.SuspendLayout();
            this.TableLayoutPanelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // TextBoxTitle
            // 
            this.TextBoxTitle.Dock = DockStyle.Fill;
            this.TextBoxTitle.Location = new Point(36, 3);
            this.TextBoxTitle.Name = "TextBoxTitle";
            this.TextBoxTitle.Size = new Size(553, 20);
            this.TextBoxTitle.TabIndex = 1;
            this.TextBoxTitle.TextChanged += new EventHandler(this.TextBoxTitle_TextChanged);
            // 
            // LabelTitle
            // 
            this.LabelTitle.AutoSize = true;
            this.LabelTitle.Location = new Point(3, 6);
            this.LabelTitle.Margin = new Padding(3, 6, 3, 0);
            this.LabelTitle.Name = "LabelTitle";
            this.LabelTitle.Size = new Size(27, 13);
            this.LabelTitle.TabIndex = 0;
            this.LabelTitle.Text = "Title";
            // 
            // ButtonOk
            // 
            this.ButtonOk.Location = new Point(3, 3);
            this.ButtonOk.Margin = new Padding(3, 3, 13, 3);
            this.ButtonOk.Name = "ButtonOk";
            this.ButtonOk.Size = new Size(75, 23);
            this.ButtonOk.TabIndex = 0;
            this.ButtonOk.Text = "OK";
            this.ButtonOk.UseVisualStyleBackColor = true;
            this.ButtonOk.Click += new EventHandler(this.ButtonOk_Click);
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ButtonCancel.Location = new Point(94, 3);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new Size(75, 23);
            this.ButtonCancel.TabIndex = 1;
            this.ButtonCancel.Text = "Cancel";
            this.ButtonCancel.UseVisualStyleBackColor = true;
            this.ButtonCancel.Click += new EventHandler(this.ButtonCancel_Click);
            // 
            // TableLayoutPanelMain
            // 
            this.TableLayoutPanelMain.ColumnCount = 1;
            this.TableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.TableLayoutPanelMain.Controls.Add(this.TableLayoutPanelProperties, 0, 1);
            this.TableLayoutPanelMain.Controls.Add(this.GroupBoxDescription, 0, 2);
            this.TableLayoutPanelMain.Controls.Add(this.TableLayoutPanelTitle, 0, 0);
            this.TableLayoutPanelMain.Controls.Add(this.TableLayoutPanelButtons, 0, 3);
            this.TableLayoutPanelMain.Dock = DockStyle.Fill;
            this.TableLayoutPanelMain.Location = new Point(0, 0);
            this.TableLayoutPanelMain.Name = "TableLayoutPanelMain";
            this.TableLayoutPanelMain.RowCount = 4;
            this.TableLayoutPanelMain.RowStyles.Add(new RowStyle());
            this.TableLayoutPanelMain.RowStyles.Add(new RowStyle());
            this.TableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.TableLayoutPanelMain.RowStyles.Add(new RowStyle());
            this.TableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.TableLayoutPanelMain.Size = new Size(598, 511);
            this.TableLayoutPanelMain.TabIndex = 0;
            // 
            // TableLayoutPanelProperties
            // 
            this.TableLayoutPanelProperties.AutoSize = true;
            this.TableLayoutPanelProperties.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.TableLayoutPanelProperties.ColumnCount = 5;
            this.TableLayoutPanelProperties.ColumnStyles.Add(new ColumnStyle());
            this.TableLayoutPanelProperties.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.TableLayoutPanelProperties.ColumnStyles.Add(new ColumnStyle());
            this.TableLayoutPanelProperties.ColumnStyles.Add(new ColumnStyle());
            this.TableLayoutPanelProperties.ColumnStyles.Add(new ColumnStyle());
            this.TableLayoutPanelProperties.Controls.Add(this.LabelIcon, 2, 0);
            this.TableLayoutPanelProperties.Controls.Add(this.ButtonIconSelect, 3, 0);
            this.TableLayoutPanelProperties.Controls.Add(this.ButtonIconDefault, 4, 0);
            this.TableLayoutPanelProperties.Controls.Add(this.LabelTemplates, 0, 0);
            this.TableLayoutPanelProperties.Controls.Add(this.TextBoxTemplateFolders, 1, 0);
            this.TableLayoutPanelProperties.Dock = DockStyle.Fill;
            this.TableLayoutPanelProperties.Location = new Point(3, 35);
            this.TableLayoutPanelProperties.Name = "TableLayoutPanelProperties";
            this.TableLayoutPanelProperties.RowCount = 1;
            this.TableLayoutPanelProperties.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.TableLayoutPanelProperties.Size = new Size(592, 29);
            this.TableLayoutPanelProperties.TabIndex = 2;
            // 
            // LabelIcon
            // 
            this.LabelIcon.Anchor = AnchorStyles.Right;
            this.LabelIcon.ImageAlign = ContentAlignment.MiddleLeft;
            this.LabelIcon.Location = new Point(453, 2);
            this.LabelIcon.Margin = new Padding(50, 0, 3, 0);
            this.LabelIcon.Name = "LabelIcon";
            this.LabelIcon.Size = new Size(26, 24);
            this.LabelIcon.TabIndex = 2;
            this.LabelIcon.TextAlign = ContentAlignment.MiddleRight;
            // 
            // ButtonIconSelect
            // 
            this.ButtonIconSelect.AutoSize = true;
            this.ButtonIconSelect.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.ButtonIconSelect.Location = new Point(485, 3);
            this.ButtonIconSelect.Name = "ButtonIconSelect";
            this.ButtonIconSelect.Size = new Size(47, 23);
            this.ButtonIconSelect.TabIndex = 3;
            this.ButtonIconSelect.Text = "Select";
            this.ButtonIconSelect.UseVisualStyleBackColor = true;
            this.ButtonIconSelect.Click += new EventHandler(this.ButtonIconSelect_Click);
            // 
            // ButtonIconDefault
            // 
            this.ButtonIconDefault.AutoSize = true;
            this.ButtonIconDefault.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.ButtonIconDefault.Location = new Point(538, 3);
            this.ButtonIconDefault.Name = "ButtonIconDefault";
            this.ButtonIconDefault.Size = new Size(51, 23);
            this.ButtonIconDefault.TabIndex = 4;
            this.ButtonIconDefault.Text = "Default";
            this.ButtonIconDefault.UseVisualStyleBackColor = true;
            this.ButtonIconDefault.Click += new EventHandler(this.ButtonIconDefault_Click);
            // 
            // LabelTemplates
            // 
            this.LabelTemplates.AutoSize = true;
            this.LabelTemplates.Location = new Point(3, 8);
            this.LabelTemplates.Margin = new Padding(3, 8, 3, 0);
            this.LabelTemplates.Name = "LabelTemplates";
            this.LabelTemplates.Size = new Size(80, 13);
            this.LabelTemplates.TabIndex = 5;
            this.LabelTemplates.Text = "Template folder";
            // 
            // TextBoxTemplateFolders
            // 
            this.TextBoxTemplateFolders.Dock = DockStyle.Fill;
            this.TextBoxTemplateFolders.Location = new Point(89, 5);
            this.TextBoxTemplateFolders.Margin = new Padding(3, 5, 3, 3);
            this.TextBoxTemplateFolders.Name = "TextBoxTemplateFolders";
            this.TextBoxTemplateFolders.Size = new Size(311, 20);
            this.TextBoxTemplateFolders.TabIndex = 6;
            this.ToolTipMain.SetToolTip(this.TextBoxTemplateFolders, "empty for user template, 'system' for customer system template, anything else for groups (comma-separated)");
            // 
            // GroupBoxDescription
            // 
            this.GroupBoxDescription.Controls.Add(this.PanelFrame);
            this.GroupBoxDescription.Dock = DockStyle.Fill;
            this.GroupBoxDescription.Location = new Point(3, 70);
            this.GroupBoxDescription.Name = "GroupBoxDescription";
            this.GroupBoxDescription.Size = new Size(592, 403);
            this.GroupBoxDescription.TabIndex = 2;
            this.GroupBoxDescription.TabStop = false;
            this.GroupBoxDescription.Text = "Comprehensive Description";
            // 
            // PanelFrame
            // 
            this.PanelFrame.BackColor = Color.White;
            this.PanelFrame.BorderStyle = BorderStyle.Fixed3D;
            this.PanelFrame.Controls.Add(this.TextBoxDescription);
            this.PanelFrame.Dock = DockStyle.Bottom;
            this.PanelFrame.Location = new Point(3, 16);
            this.PanelFrame.Name = "PanelFrame";
            this.PanelFrame.Padding = new Padding(1, 0, 0, 0);
            this.PanelFrame.Size = new Size(586, 384);
            this.PanelFrame.TabIndex = 1;
            // 
            // TextBoxDescription
            // 
            this.TextBoxDescription.AcceptsReturn = true;
            this.TextBoxDescription.BorderStyle = BorderStyle.None;
            this.TextBoxDescription.Dock = DockStyle.Fill;
            this.TextBoxDescription.Location = new Point(1, 0);
            this.TextBoxDescription.Multiline = true;
            this.TextBoxDescription.Name = "TextBoxDescription";
            this.TextBoxDescription.ScrollBars = ScrollBars.Both;
            this.TextBoxDescription.Size = new Size(581, 380);
            this.TextBoxDescription.TabIndex = 0;
            this.TextBoxDescription.WordWrap = false;
            this.TextBoxDescription.TextChanged += new EventHandler(this.TextBoxDescription_TextChanged);
            // 
            // TableLayoutPanelTitle
            // 
            this.TableLayoutPanelTitle.AutoSize = true;
            this.TableLayoutPanelTitle.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.TableLayoutPanelTitle.ColumnCount = 2;
            this.TableLayoutPanelTitle.ColumnStyles.Add(new ColumnStyle());
            this.TableLayoutPanelTitle.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.TableLayoutPanelTitle.Controls.Add(this.LabelTitle, 0, 0);
            this.TableLayoutPanelTitle.Controls.Add(this.TextBoxTitle, 1, 0);
            this.TableLayoutPanelTitle.Dock = DockStyle.Fill;
            this.TableLayoutPanelTitle.Location = new Point(3, 3);
            this.TableLayoutPanelTitle.Name = "TableLayoutPanelTitle";
            this.TableLayoutPanelTitle.RowCount = 1;
            this.TableLayoutPanelTitle.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.TableLayoutPanelTitle.Size = new Size(592, 26);
            this.TableLayoutPanelTitle.TabIndex = 0;
            // 
            // TableLayoutPanelButtons
            // 
            this.TableLayoutPanelButtons.AutoSize = true;
            this.TableLayoutPanelButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.TableLayoutPanelButtons.ColumnCount = 2;
            this.TableLayoutPanelButtons.ColumnStyles.Add(new ColumnStyle());
            this.TableLayoutPanelButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.TableLayoutPanelButtons.Controls.Add(this.ButtonOk, 0, 0);
            this.TableLayoutPanelButtons.Controls.Add(this.ButtonCancel, 1, 0);
            this.TableLayoutPanelButtons.Dock = DockStyle.Fill;
            this.TableLayoutPanelButtons.Location = new Point(3, 479);
            this.TableLayoutPanelButtons.Name = "TableLayoutPanelButtons";
            this.TableLayoutPanelButtons.RowCount = 1;
            this.TableLayoutPanelButtons.RowStyles.Add(new RowStyle());
            this.TableLayoutPanelButtons.Size = new Size(592, 29);
            this.TableLayoutPanelButtons.TabIndex = 3;
            // 
            // ToolAddForm
            // 
            this.AcceptButton = this.ButtonOk;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.ButtonCancel;
            this.ClientSize = new Size(598, 511);
            this.Controls.Add(this.TableLayoutPanelMain);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ToolAddForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Add a segment as a tool";
            this.TableLayoutPanelMain.ResumeLayout(false);
            this.TableLayoutPanelMain.PerformLayout();
            this.TableLayoutPanelProperties.ResumeLayout(false);
            this.TableLayoutPanelProperties.PerformLayout();
            this.GroupBoxDescription.ResumeLayout(false);
            this.PanelFrame.ResumeLayout(false);
            this.PanelFrame.PerformLayout();
            this.TableLayoutPanelTitle.ResumeLayout(false);
            this.TableLayoutPanelTitle.PerformLayout();
            this.TableLayoutPanelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
