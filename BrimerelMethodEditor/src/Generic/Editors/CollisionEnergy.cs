/*
 * Provides a Windows Forms control that edits a list of collision energies as rows, each a
 * checkbox next to a numeric spin box. It also provides invariant text helpers for collision
 * energies, and a type converter with a drop-down editor for lock mass injection flags. Assigning
 * Converter builds one row per energy slot. Assigning Value loads the rows, and reading Value
 * builds a new energy list from the checked rows, unless Escape cancelled the edit. The lock mass
 * converter parses names, separated by commas or the list separator, into one combined flag value,
 * and prints each set flag using its first registered name. The lock mass editor takes the
 * property's converter, shows a LockMassInjectionEditorUi through the editor service, and keeps
 * the old value when that control reports cancellation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Brimerel.MethodEditor.Generic.Editors
{
    #region Collision energy editor control

    /// <summary>
    /// Implements an UI control to edit collision energy limited to at most <see cref="CollisionEnergyConverter.CountMaximum"/> energy values.
    /// <para>
    /// This class is inherited from <see cref="UserControl"/>.
    /// </para>
    /// </summary>
    /// <seealso cref="LockMassInjectionEditorUi"/>
    public class CollisionEnergyEditorUi : UserControl
    {
        #region private Fields

        /// <summary>
        /// Rows in display order; index i is the Tag on both controls of the row and sits in table
        /// row i + 1. Only the Converter setter fills this list.
        /// </summary>
        private List<Row> m_rows = new List<Row>();

        /// <summary>
        /// Set by ProcessDialogKey; while true, the Value getter returns m_value and ignores every
        /// edit made in the rows.
        /// </summary>
        private bool m_canceled;
        /// <summary>
        /// Nesting counter; while above zero, CheckBox_CheckedChanged does nothing, so checks set
        /// by code are not decorated or tested one row at a time.
        /// </summary>
        private Int32 m_inupdate;
        private CollisionEnergyConverter m_converter;
        /// <summary>
        /// Last value assigned through Value; its Type decides whether the CE/NCE choice can be
        /// changed by the user.
        /// </summary>
        private CollisionEnergies m_value;
        /// <summary>
        /// Both decorations are captured from the first spin box when rows are built: checked keeps
        /// its normal color and font, unchecked gets dark gray italic.
        /// </summary>
        private Decoration m_decorationChecked;
        private Decoration m_decorationUnchecked;

        private IContainer components;
        private TableLayoutPanel TableLayoutPanelMain;
        private FlowLayoutPanel FlowLayoutPanelEnergySelect;
        private RadioButton RadioButtonCe;
        private RadioButton RadioButtonNce;

        #endregion // private Fields

        #region ctor/dtor

        /// <summary>
        /// Initializes a new instance of the <see cref="CollisionEnergyEditorUi"/> class.
        /// </summary>
        public CollisionEnergyEditorUi()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Assigning null runs the unhook branch of the Converter setter, which detaches the row
        /// handlers and empties m_rows; exceptions are swallowed so Dispose still reaches
        /// components and the base class.
        /// </summary>
        private void Cleanup(Boolean disposing)
        {
            if (disposing)
            {
                try
                {
                    Converter = null;
                }
                catch
                {
                    // ignore errors on destruction
                }
            }
        }
        #endregion // ctor/dtor

        #region public properties

        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        public decimal DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets the converter.
        /// </summary>
        public CollisionEnergyConverter Converter
        {
            get
            {
                return m_converter;
            }
            set
            {
                // Handlers on the old rows are detached before the list is cleared, so the
                // previous controls no longer call into this instance.
                if (m_converter != null)
                {
                    foreach (Row row in m_rows)
                    {
                        row.CheckBox.CheckedChanged -= CheckBox_CheckedChanged;
                        row.UpDown.GotFocus -= UpDown_Entered;
                    }

                    m_rows.Clear();
                }

                m_converter = value;

                if (m_converter != null)
                {
                    m_rows.Clear();

                    // Layout is suspended while controls are added, so the table lays out once
                    // instead of once per added control.
                    SuspendLayout();
                    TableLayoutPanelMain.SuspendLayout();

                    // One row per allowed energy. For example, CountMaximum 3 gives checkbox and
                    // spin box pairs in table rows 1 to 3, while row 0 keeps the CE/NCE radio
                    // panel that spans both columns.
                    for (int i = 0; i < m_converter.CountMaximum; ++i)
                    {
                        var cb = new CheckBox();
                        cb.AutoSize = true;
                        cb.Name = "CheckBox " + i.ToString(CultureInfo.InvariantCulture);
                        cb.Tag = i;
                        cb.Text = "";
                        cb.Margin = new Padding(3, 5, 3, 3);
                        cb.CheckedChanged += CheckBox_CheckedChanged;
                        TableLayoutPanelMain.Controls.Add(cb, 0, i + 1);

                        var ud = new NumericUpDown();
                        ud.AutoSize = true;
                        ud.Dock = DockStyle.Fill;
                        ud.MinimumSize = new System.Drawing.Size(80, 0);
                        ud.Name = "UpDown " + i.ToString(CultureInfo.InvariantCulture);
                        ud.Tag = i;
                        // Limits and decimal places come from the converter. DefaultValue must
                        // already lie within Minimum..Maximum, because NumericUpDown rejects an
                        // out-of-range Value, so set DefaultValue before Converter.
                        ud.Maximum = Converter.Maximum;
                        ud.Minimum = Converter.Minimum;
                        ud.DecimalPlaces = Converter.FractionalDigits;
                        ud.Value = DefaultValue;
                        ud.Margin = new Padding(3);
                        ud.GotFocus += UpDown_Entered;
                        TableLayoutPanelMain.Controls.Add(ud, 1, i + 1);

                        m_rows.Add(new Row { CheckBox = cb, UpDown = ud });

                        // Decorations are taken once, from the first spin box, so they reflect its
                        // color and font at the moment it is created.
                        if (i == 0)
                        {
                            m_decorationChecked.ForeColor = ud.ForeColor;
                            m_decorationChecked.Font = ud.Font;
                            m_decorationUnchecked.ForeColor = System.Drawing.Color.DarkGray;
                            m_decorationUnchecked.Font = new System.Drawing.Font(ud.Font, System.Drawing.FontStyle.Italic);
                        }
                    }

                    // RowCount includes the header row, and every row is set to autosize,
                    // replacing the two styles set by InitializeComponent.
                    TableLayoutPanelMain.RowCount = m_converter.CountMaximum + 1;
                    TableLayoutPanelMain.RowStyles.Clear();

                    for (int rw = 0; rw < m_converter.CountMaximum + 1; ++rw)
                    {
                        TableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                    }

                    TableLayoutPanelMain.ResumeLayout(true);
                    // Once layout resumes, the control height is fitted to the table's preferred
                    // height so every row shows in the drop-down.
                    Height = TableLayoutPanelMain.PreferredSize.Height;
                    ResumeLayout(false);
                }
            }
        }
        #endregion // public properties

        #region private methods

        private void TestForMinimumCheckboxes()
        {
            // Enforces the minimum. When the number of checked boxes is at most CountMinimum, the
            // checked boxes are disabled so none can be unchecked; otherwise all boxes are
            // enabled. For example, with CountMinimum 1 and one box checked, that box is disabled;
            // checking a second box enables both again. Unchecked boxes keep their state in the
            // first case, so more energies can still be added.
            int cntChecked = 0;

            foreach (var row in m_rows)
            {
                cntChecked += (row.CheckBox.Checked ? 1 : 0);
            }

            if (cntChecked <= Converter.CountMinimum)
            {
                foreach (var row in m_rows)
                {
                    if (row.CheckBox.Checked)
                    {
                        row.CheckBox.Enabled = false;
                    }
                }
            }
            else
            {
                foreach (var row in m_rows)
                {
                    row.CheckBox.Enabled = true;
                }
            }
        }

        private void CheckBox_CheckedChanged(Object sender, EventArgs e)
        {
            // Skipped while the Value setter runs, and while this handler itself runs.
            if (m_inupdate == 0)
            {
                ++m_inupdate;
                try
                {
                    foreach (var row in m_rows)
                    {
                        // Only the spin box in the sender's row is redecorated.
                        if (row.CheckBox == sender)
                        {
                            Apply(row.UpDown, row.CheckBox.Checked ? m_decorationChecked : m_decorationUnchecked);
                        }
                    }

                    // Re-evaluated after every user toggle; this changes Enabled only, so it
                    // raises no further CheckedChanged.
                    TestForMinimumCheckboxes();
                }
                finally
                {
                    --m_inupdate;
                }
            }
        }

        private void Apply(NumericUpDown upDown, Decoration deco)
        {
            upDown.ForeColor = deco.ForeColor;
            upDown.Font = deco.Font;
        }

        private void UpDown_Entered(Object sender, EventArgs e)
        {
            // Focusing a spin box checks the checkbox with the same Tag index, so editing a value
            // includes that energy; the resulting CheckedChanged then applies the checked
            // decoration.
            var ud = sender as NumericUpDown;

            if (ud != null && ud.Tag != null)
            {
                foreach (var row in m_rows)
                {
                    if (ud.Tag.Equals(row.CheckBox.Tag))
                    {
                        row.CheckBox.Checked = true;
                    }
                }
            }
        }
        #endregion // private methods

        #region public properties

        /// <summary>
        /// Gets or sets the current value of the collision energies.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal CollisionEnergies Value
        {
            get
            {
                // After Escape, the last assigned value is returned and all edits are discarded.
                if (Canceled)
                {
                    return m_value;
                }

                CollisionEnergies.EnergyType eType;
                // Only Ce and Nce can be switched, and the NCE radio button decides between them.
                // Fixed types and any other type are kept as they are, since the setter hides the
                // radio buttons for the fixed types.
                switch (m_value.Type)
                {
                    case CollisionEnergies.EnergyType.Nce:
                    case CollisionEnergies.EnergyType.Ce: eType = RadioButtonNce.Checked ? CollisionEnergies.EnergyType.Nce : CollisionEnergies.EnergyType.Ce; break;
                    default: eType = m_value.Type; break;
                }

                // The result holds only the values of checked rows, in row order. For example,
                // rows 0 and 2 checked with 25 and 35 give [25, 35]; an unchecked row is dropped
                // even if its value was edited.
                var result = new CollisionEnergies(null, eType);

                foreach (var row in m_rows)
                {
                    if (row.CheckBox.Checked)
                    {
                        result.Add(row.UpDown.Value);
                    }
                }

                return result;
            }
            set
            {
                // The counter is raised so the checks set below do not trigger the handler for
                // each row.
                ++m_inupdate;
                try
                {
                    // A null value becomes an empty list with the converter's default type, so
                    // Converter must be set first.
                    m_value = value ?? new CollisionEnergies(null, Converter.DefaultEnergyType);

                    // The first Count rows are checked and loaded; values beyond the row count are
                    // ignored, and rows past Count keep their previous state. The spin box throws
                    // if a value lies outside Minimum..Maximum.
                    for (int u = 0; u < Math.Min(m_value.Count, m_rows.Count); ++u)
                    {
                        m_rows[u].CheckBox.Checked = true;
                        m_rows[u].UpDown.Value = m_value[u];
                    }

                    // The first CountMinimum rows are checked regardless of the value. For
                    // example, CountMinimum 1 with an empty value checks row 0, which shows
                    // DefaultValue.
                    for (int c = 0; c < Math.Min(Converter.CountMinimum, m_rows.Count); ++c)
                    {
                        m_rows[c].CheckBox.Checked = true;
                    }

                    // The fixed types select the matching radio button and hide both buttons, so
                    // the user cannot switch between CE and NCE.
                    switch (m_value.Type)
                    {
                        case CollisionEnergies.EnergyType.Nce:
                            RadioButtonNce.Checked = true;
                            RadioButtonNce.Visible = true;
                            RadioButtonCe.Visible = true;
                            break;

                        case CollisionEnergies.EnergyType.Ce:
                            RadioButtonCe.Checked = true;
                            RadioButtonNce.Visible = true;
                            RadioButtonCe.Visible = true;
                            break;

                        case CollisionEnergies.EnergyType.FixedNce:
                            RadioButtonNce.Checked = true;
                            RadioButtonNce.Visible = false;
                            RadioButtonCe.Visible = false;
                            break;

                        case CollisionEnergies.EnergyType.FixedCe:
                            RadioButtonCe.Checked = true;
                            RadioButtonNce.Visible = false;
                            RadioButtonCe.Visible = false;
                            break;
                    }
                }
                finally
                {
                    --m_inupdate;
                }

                // Because the handler was suppressed, the minimum rule and the decorations are
                // applied once over all rows after the counter drops.
                TestForMinimumCheckboxes();

                foreach (var row in m_rows)
                {
                    Apply(row.UpDown, row.CheckBox.Checked ? m_decorationChecked : m_decorationUnchecked);
                }
            }
        }
        #endregion // public properties

        #region public methods

        /// <summary>
        /// Gets a value indicating whether the dialog box was canceled by user or not.
        /// </summary>
        public bool Canceled
        {
            get { return m_canceled; }
        }
        #endregion // public methods

        #region protected methods

        /// <summary>
        /// See <see cref="UserControl.ProcessDialogKey"/>.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Masking with KeyCode removes the modifier bits, so Escape pressed with Shift, Ctrl
            // or Alt also counts.
            Boolean escapePressed = (keyData & Keys.KeyCode) == Keys.Escape;

            Boolean result = base.ProcessDialogKey(keyData);

            // Cancellation needs both Escape and the base class handling the key; every dialog key
            // recomputes the flag, so a later key can clear it.
            m_canceled = escapePressed & result;

            return result;
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(Boolean disposing)
        {
            // Cleanup runs before components and the base class are disposed, so the handlers are
            // detached while the rows still exist.
            Cleanup(disposing);

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion // protected methods

        #region designer generated code

        private void InitializeComponent()
        {
            TableLayoutPanelMain = new TableLayoutPanel();
            FlowLayoutPanelEnergySelect = new FlowLayoutPanel();
            RadioButtonCe = new RadioButton();
            RadioButtonNce = new RadioButton();
            TableLayoutPanelMain.SuspendLayout();
            FlowLayoutPanelEnergySelect.SuspendLayout();
            SuspendLayout();
            //
            // TableLayoutPanelMain
            //
            TableLayoutPanelMain.ColumnCount = 2;
            TableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
            TableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            TableLayoutPanelMain.Controls.Add(FlowLayoutPanelEnergySelect, 1, 0);
            TableLayoutPanelMain.Dock = DockStyle.Fill;
            TableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
            TableLayoutPanelMain.Name = "TableLayoutPanelMain";
            TableLayoutPanelMain.RowCount = 2;
            TableLayoutPanelMain.RowStyles.Add(new RowStyle());
            TableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            TableLayoutPanelMain.Size = new System.Drawing.Size(112, 80);
            TableLayoutPanelMain.TabIndex = 0;
            //
            // FlowLayoutPanelEnergySelect
            //
            FlowLayoutPanelEnergySelect.AutoSize = true;
            FlowLayoutPanelEnergySelect.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            TableLayoutPanelMain.SetColumnSpan(FlowLayoutPanelEnergySelect, 2);
            FlowLayoutPanelEnergySelect.Controls.Add(RadioButtonCe);
            FlowLayoutPanelEnergySelect.Controls.Add(RadioButtonNce);
            FlowLayoutPanelEnergySelect.Location = new System.Drawing.Point(0, 0);
            FlowLayoutPanelEnergySelect.Margin = new Padding(0);
            FlowLayoutPanelEnergySelect.Name = "FlowLayoutPanelEnergySelect";
            FlowLayoutPanelEnergySelect.Size = new System.Drawing.Size(98, 23);
            FlowLayoutPanelEnergySelect.TabIndex = 0;
            //
            // RadioButtonCe
            //
            RadioButtonCe.AutoSize = true;
            RadioButtonCe.Location = new System.Drawing.Point(3, 3);
            RadioButtonCe.Name = "RadioButtonCe";
            RadioButtonCe.Size = new System.Drawing.Size(39, 17);
            RadioButtonCe.TabIndex = 1;
            RadioButtonCe.TabStop = true;
            RadioButtonCe.Text = "CE";
            RadioButtonCe.UseVisualStyleBackColor = true;
            //
            // RadioButtonNce
            //
            RadioButtonNce.AutoSize = true;
            RadioButtonNce.Location = new System.Drawing.Point(48, 3);
            RadioButtonNce.Name = "RadioButtonNce";
            RadioButtonNce.Size = new System.Drawing.Size(47, 17);
            RadioButtonNce.TabIndex = 2;
            RadioButtonNce.TabStop = true;
            RadioButtonNce.Text = "NCE";
            RadioButtonNce.UseVisualStyleBackColor = true;
            //
            // CollisionEnergyEditorUi
            //
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(TableLayoutPanelMain);
            Name = "CollisionEnergyEditorUi";
            Size = new System.Drawing.Size(112, 80);
            TableLayoutPanelMain.ResumeLayout(false);
            TableLayoutPanelMain.PerformLayout();
            FlowLayoutPanelEnergySelect.ResumeLayout(false);
            FlowLayoutPanelEnergySelect.PerformLayout();
            ResumeLayout(false);
        }
        #endregion // designer generated code

        #region private structure

        /// <summary>
        /// Color and font pair applied to a spin box to show whether its energy is included.
        /// </summary>
        private struct Decoration
        {
            public System.Drawing.Color ForeColor;
            public System.Drawing.Font Font;
        }

        /// <summary>
        /// Pairs the two controls of one energy slot; both carry the same index in Tag.
        /// </summary>
        private struct Row
        {
            public CheckBox CheckBox;
            public NumericUpDown UpDown;
        }
        #endregion // private structure
    }
    #endregion // Collision energy editor control

    #region Collision energy converters

    #region CollisionEnergyTextConverter

    /// <summary>
    /// Provides result of conversion of a collision energy to text.
    /// </summary>
    public abstract class CollisionEnergyTextConverter : CollisionEnergyConverter
    {
        #region nameof helper methods

        /// <summary>
        /// Dumps collision energies to a string builder.
        /// </summary>
        private static void Dump(StringBuilder sb, CollisionEnergies list, String format)
        {
            // Joins the values with the invariant list separator (a comma) and a space, so 25 and
            // 30 with format "0.0" become "25.0, 30.0"; an empty list appends nothing.
            Boolean first = true;

            foreach (var item in list)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    sb.Append(CultureInfo.InvariantCulture.TextInfo.ListSeparator);
                    sb.Append(' ');
                }

                sb.Append(item.ToString(format, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Converts the specified <paramref name="energies"/> to a string within brackets.
        /// </summary>
        /// <param name="energies">The energies.</param>
        /// <returns></returns>
        public static String ToInvariantStringInBrackets(CollisionEnergies energies, string format)
        {
            // The text from GetPrefix goes inside the brackets, ahead of the values: "[" + prefix
            // + "25.0, 30.0" + "]".
            StringBuilder sb = new StringBuilder(128);

            sb.Append('[');
            sb.Append(GetPrefix(energies, null));
            Dump(sb, energies, format);
            sb.Append(']');

            return sb.ToString();
        }

        /// <summary>
        /// Converts the specified <paramref name="energies"/> to a string.
        /// </summary>
        /// <param name="energies">The energies.</param>
        /// <returns></returns>
        public static String ToInvariantString(CollisionEnergies energies, string format)
        {
            StringBuilder sb = new StringBuilder(128);

            // Same layout as ToInvariantStringInBrackets, without the brackets.
            sb.Append(GetPrefix(energies, null));
            Dump(sb, energies, format);

            return sb.ToString();
        }

        /// <summary>
        /// Normalizes a value.
        /// </summary>
        public override Object Normalize(Object value)
        {
            // Any input that FromObject accepts becomes bracketed invariant text in this
            // converter's Format, so different inputs for the same energies give the same string.
            return ToInvariantStringInBrackets(FromObject(value), Format);
        }

        /// <summary>
        /// See <see cref="TypeConverter.ConvertFrom"/>.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, Object value)
        {
            // The base class parses the value, and Normalize then turns the result into text, so
            // this returns a string rather than a CollisionEnergies.
            return Normalize(base.ConvertFrom(context, culture, value));
        }
        #endregion // nameof helper methods
    }
    #endregion // CollisionEnergyTextConverter

    #endregion // Collision energy converters

    #region Lock mass injection editor

    #region LockMassInjectionConverter
    /// <summary>
    /// Provides conversion from and to text represents the <see cref="LockMassInjection"/>.
    /// </summary>
    /// 
    public class LockMassInjectionConverter : TypeConverter
    {
        #region private Fields

        /// <summary>
        /// Alias table keyed by text, ignoring case, with several aliases per flag; ConvertTo
        /// prints the first alias registered for each value.
        /// </summary>
        private LockMassInjections m_names;

        #endregion // private Fields

        #region ctor/dtor

        /// <summary>
        /// Initializes a new instance of the <see cref="LockMassInjectionConverter"/> class.
        /// </summary>
        public LockMassInjectionConverter()
        {
            m_names = new LockMassInjections();
            // Insertion order matters, because Convert picks the first alias registered for each
            // value as its display text.
            m_names.Add(new LockMassInjectionItem("―", LockMassInjection.Off));
            m_names.Add(new LockMassInjectionItem("off", LockMassInjection.Off));
            m_names.Add(new LockMassInjectionItem("", LockMassInjection.Off));
            m_names.Add(new LockMassInjectionItem("0", LockMassInjection.Off));
            m_names.Add(new LockMassInjectionItem("-", LockMassInjection.Off));

            m_names.Add(new LockMassInjectionItem("Full MS", LockMassInjection.FullMS));
            m_names.Add(new LockMassInjectionItem("FullMS", LockMassInjection.FullMS));
            m_names.Add(new LockMassInjectionItem("Full", LockMassInjection.FullMS));
            m_names.Add(new LockMassInjectionItem("F", LockMassInjection.FullMS));
            m_names.Add(new LockMassInjectionItem("1", LockMassInjection.FullMS));

            m_names.Add(new LockMassInjectionItem("MS²", LockMassInjection.MS2));
            m_names.Add(new LockMassInjectionItem("MS2", LockMassInjection.MS2));
            m_names.Add(new LockMassInjectionItem("MS", LockMassInjection.MS2));
            m_names.Add(new LockMassInjectionItem("M", LockMassInjection.MS2));
            m_names.Add(new LockMassInjectionItem("2", LockMassInjection.MS2));

            m_names.Add(new LockMassInjectionItem("SIM", LockMassInjection.SIM));
            m_names.Add(new LockMassInjectionItem("S", LockMassInjection.SIM));
            m_names.Add(new LockMassInjectionItem("4", LockMassInjection.SIM));

            // Counts the distinct flag values across all aliases and subtracts one. If Off,
            // FullMS, MS2 and SIM are distinct, this gives 3, the number of bits ConvertTo tests.
            CountMaximum = m_names.Select(l => l.LockMassInjection).Distinct().Count() - 1;
        }
        #endregion // ctor/dtor

        #region public properties

        /// <summary>
        /// Gets the number of elements this type converter supports.
        /// </summary>
        public int CountMaximum { get; private set; }
        #endregion // public properties

        #region public methods

        /// <summary>
        /// Gets a value indicating whether this converter can convert an object in the given source type to the type of this converter, using the specified context.
        /// <para/>
        /// <inheritdoc cref="TypeConverter.CanConvertFrom"/>
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Only strings can be converted from.
            return sourceType == typeof(String);
        }

        /// <summary>
        /// See <see cref="TypeConverter.CanConvertTo"/>.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(String);
        }

        /// <summary>
        /// See <see cref="TypeConverter.ConvertFrom"/>.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, Object value)
        {
            if (value == null)
            {
                // A null value parses to Off.
                return LockMassInjection.Off;
            }

            if (value.GetType() == typeof(String))
            {
                var result = LockMassInjection.Off;

                // Splits on both the culture's list separator and a comma, then trims each entry
                // and matches it ignoring case; the matches are ORed together, so "full, ms2"
                // gives FullMS | MS2. Input made only of separators or spaces yields Off.
                var vals = ((String)value).Trim().Split(new String[] { culture.TextInfo.ListSeparator, "," }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var item in vals)
                {
                    var txt = item.Trim();
                    if (String.IsNullOrEmpty(txt)) continue;

                    if (!m_names.Contains(txt))
                    {
                        // A single unknown alias aborts the whole conversion.
                        throw new ArgumentException(String.Format("\"{0}\" is not supported for Lock mass injection conversion!", txt), "value");
                    }

                    result |= m_names[txt].LockMassInjection;
                }

                return result;
            }

            // Any other source type throws.
            throw new ArgumentException();
        }
        #endregion // public methods

        #region internal methods

        /// <summary>
        /// Method takes the parameter and converts it to <see cref="LockMassInjection"/>.
        /// </summary>
        protected internal LockMassInjection FromObject(object value)
        {
            if (value == null)
            {
                // A null value maps to Off.
                return LockMassInjection.Off;
            }

            if (value is LockMassInjection || value is int)
            {
                // A boxed int or enum is cast as it is, with no check that its bits name known
                // flags.
                return (LockMassInjection)value;
            }

            throw new ArgumentException("Type integer or LockMassInjection expected.", "value");
        }

        /// <summary>
        /// See <see cref="TypeConverter.ConvertTo"/>.
        /// <para/>
        /// <inheritdoc cref="TypeConverter.ConvertTo"/>
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, Object value, Type destinationType)
        {
            if (destinationType == typeof(String))
            {
                LockMassInjection val = FromObject(value);

                // Zero is printed as the first alias registered for Off.
                if ((int)val == 0)
                {
                    return Convert(LockMassInjection.Off);
                }

                String vals = "";

                // Tests the bits 1 << 0 up to 1 << (CountMaximum - 1); with CountMaximum 3 these
                // are 1, 2 and 4. Each set bit adds its first alias, joined by the culture's list
                // separator and a space; bits above that range are not printed.
                for (int i = 0; i < CountMaximum; ++i)
                {
                    LockMassInjection lmi = (LockMassInjection)(1 << i);

                    if ((val & lmi) != 0)
                    {
                        if (!String.IsNullOrEmpty(vals)) vals = vals + culture.TextInfo.ListSeparator + " ";
                        vals += Convert(lmi);
                    }
                }

                return vals;
            }

            // Any destination other than string yields null.
            return null;
        }

        private string Convert(LockMassInjection lmi)
        {
            // Returns the first alias registered for lmi; First throws if the value has no alias.
            return m_names.Where(l => l.LockMassInjection == lmi).First().Text;
        }

        /// <summary>
        /// See <see cref="TypeConverter.GetCreateInstanceSupported"/>.
        /// </summary>
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return false;
        }

        /// <summary>
        /// See <see cref="TypeConverter.GetPropertiesSupported"/>.
        /// </summary>
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return false;
        }

        /// <summary>
        /// See <see cref="TypeConverter.GetStandardValuesExclusive"/>.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }

        /// <summary>
        /// See <see cref="TypeConverter.GetStandardValuesSupported"/>.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            // This converter supplies no list of standard values to the property grid.
            return false;
        }
        #endregion // internal methods
    }
    #endregion // LockMassInjectionConverter

    #region private class LockMassInjectionItem

    /// <summary>
    /// Implements a lock mass injection element class.
    /// </summary>
    internal class LockMassInjectionItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LockMassInjectionItem"/> class.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="lmi">The lmi.</param>
        public LockMassInjectionItem(string text, LockMassInjection lmi)
        {
            Text = text;
            LockMassInjection = lmi;
        }

        /// <summary>
        /// Gets the text.
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// Gets the injection.
        /// </summary>
        public LockMassInjection LockMassInjection { get; private set; }
    }
    #endregion // LockMassInjectionItem

    #region private class LockMassInjections

    /// <summary>
    /// Implements a keyed collection class for <see cref="LockMassInjectionItem"/> objects.
    /// </summary>
    /// <seealso cref="Collection{LockMassInjectionItem}" />
    internal class LockMassInjections : KeyedCollection<String, LockMassInjectionItem>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LockMassInjections"/> class.
        /// </summary>
        public LockMassInjections()
            : base(StringComparer.OrdinalIgnoreCase)
        { }

        /// <summary>
        /// Extract the key from the specified element.
        /// </summary>
        protected override String GetKeyForItem(LockMassInjectionItem item)
        {
            // The alias text is the key, compared ignoring case, so adding an alias that already
            // exists throws from KeyedCollection.
            return item.Text;
        }
    }
    #endregion // LockMassInjections

    #region private class LockMassInjectionEditor
    /// <summary>
    /// Provides an UI type editor class for lock mass injections.
    /// </summary>
    /// 
    internal class LockMassInjectionEditor : UITypeEditor
    {
        #region overridden functions

        /// <summary>
        /// See <see cref="UITypeEditor.GetEditStyle"/>.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Value is edited in a drop-down below the property grid entry.
            return UITypeEditorEditStyle.DropDown;
        }

        /// <summary>
        /// See <see cref="UITypeEditor.GetPaintValueSupported"/>.
        /// </summary>
        public override Boolean GetPaintValueSupported(ITypeDescriptorContext context)
        {
            return false;
        }

        /// <summary>
        /// See <see cref="UITypeEditor.IsDropDownResizable"/>.
        /// </summary>
        public override Boolean IsDropDownResizable
        {
            get { return true; }
        }

        /// <summary>
        /// See <see cref="UITypeEditor.EditValue"/>.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, Object value)
        {
            // Editing needs the property's converter to be a LockMassInjectionConverter;
            // otherwise, or for any other value type, the value is returned unchanged.
            var conv = context.PropertyDescriptor != null ? context.PropertyDescriptor.Converter as LockMassInjectionConverter : null;

            if (conv != null && (value is int || value is LockMassInjection || value == null))
            {
                if (provider != null)
                {
                    var service = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

                    if (service != null)
                    {
                        using (LockMassInjectionEditorUi ui = new LockMassInjectionEditorUi())
                        {
                            ui.Converter = conv;
                            // The converter is assigned before the value, and a null value is
                            // edited as 0.
                            ui.Value = (LockMassInjection)(value ?? 0);

                            // Blocks until the drop-down closes.
                            service.DropDownControl(ui);

                            // A cancelled edit keeps the original value.
                            if (!ui.Canceled) value = ui.Value;
                        }
                    }
                }
            }

            return value;
        }
        #endregion // overridden functions
    }
    #endregion // LockMassInjectionEditor
    #endregion // Lock mass injection editor
}
