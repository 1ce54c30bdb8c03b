// RangeTypeEditorUi: the drop-down control of RangeTypeEditor, which edits an IUiRange through its named ranges and its low, high, centre and width boxes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Brimerel.MethodEditor.Link.PropertyGrids;

namespace Brimerel.MethodEditor.Framework.PropertyGrids
{
    /// <summary>
    /// A control in a dropdown editor for ranges. It shows one option per named range and a box
    /// each for low and high, and for centre and width if the range asks for them. Every change
    /// goes through the range's Check and is written to the range at once.
    /// </summary>
    public class RangeTypeEditorUi : UserControl
    {
        private TableLayoutPanel TableLayoutPanelMain;

        /// <summary>
        /// The option of each named range.
        /// </summary>
        private List<RadioButton> m_radioButtons = new List<RadioButton>();

        /// <summary>
        /// The box of each edit box kind that is shown.
        /// </summary>
        private Dictionary<RangeEditBox, NumericUpDownWithCancel> m_boxes = new Dictionary<RangeEditBox, NumericUpDownWithCancel>();

        private IUiRange m_data;
        private bool m_canceled;

        /// <summary>
        /// Count of programmatic updates in progress. Handlers react only at zero. Starting at one
        /// keeps them quiet until OnLoad clears it.
        /// </summary>
        private int m_updating = 1;

        public RangeTypeEditorUi()
        {
            TableLayoutPanelMain = new TableLayoutPanel();
            SuspendLayout();
            TableLayoutPanelMain.AutoSize = true;
            TableLayoutPanelMain.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            TableLayoutPanelMain.ColumnCount = 3;
            TableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
            TableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            TableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
            TableLayoutPanelMain.Dock = DockStyle.Fill;
            TableLayoutPanelMain.Margin = new Padding(0);
            TableLayoutPanelMain.Name = "TableLayoutPanelMain";
            TableLayoutPanelMain.Padding = new Padding(2);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(TableLayoutPanelMain);
            Margin = new Padding(0);
            Name = "RangeTypeEditorUi";
            ResumeLayout(false);
        }

        /// <summary>
        /// The range that is edited; it is changed in place.
        /// </summary>
        internal IUiRange Data
        {
            set
            {
                m_data = value;
                PrepareGui();
                PerformLayout();
                Size = TableLayoutPanelMain.GetPreferredSize(Size.Empty);
                MinimumSize = Size;
            }
        }

        /// <summary>
        /// Returns whether editing was canceled.
        /// </summary>
        public bool Canceled
        {
            get { return m_canceled; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            NumericUpDownWithCancel low;
            if (m_boxes.TryGetValue(RangeEditBox.Low, out low))
            {
                low.Select();
            }
            m_updating = 0;
        }

        /// <summary>
        /// Escape cancels when the base handles it. Enter takes over what was typed into the boxes.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            bool cancelKey = (keyData & Keys.KeyCode) == Keys.Escape;
            if ((keyData & Keys.KeyCode) == Keys.Enter)
            {
                // Reading Value parses pending text, which raises ValueChanged for a changed box.
                foreach (NumericUpDownWithCancel box in m_boxes.Values)
                {
                    decimal value = box.Value;
                }
            }
            bool result = base.ProcessDialogKey(keyData);
            m_canceled = cancelKey && result;
            return result;
        }

        /// <summary>
        /// Builds the options and boxes for the current range.
        /// </summary>
        private void PrepareGui()
        {
            try
            {
                ++m_updating;
                TableLayoutPanelMain.SuspendLayout();
                TableLayoutPanelMain.Controls.Clear();
                TableLayoutPanelMain.RowStyles.Clear();
                m_radioButtons.Clear();
                m_boxes.Clear();
                if (m_data == null)
                {
                    return;
                }

                int row = 0;
                IList<IRangeReplacement> names = m_data.GetRangeNames();
                if (names != null)
                {
                    foreach (IRangeReplacement name in names)
                    {
                        RadioButton radioButton = new RadioButton();
                        radioButton.AutoSize = true;
                        radioButton.Margin = new Padding(0, 0, 0, 3);
                        radioButton.Text = name.Name;
                        radioButton.Tag = name;
                        radioButton.Click += RadioButton_Click;
                        TableLayoutPanelMain.Controls.Add(radioButton, 0, row);
                        TableLayoutPanelMain.SetColumnSpan(radioButton, 3);
                        TableLayoutPanelMain.RowStyles.Add(new RowStyle());
                        m_radioButtons.Add(radioButton);
                        row++;
                    }
                }

                // The values are shown in the first unit, unscaled, as RangeTypeConverter writes them.
                string unit = (m_data.Units != null && m_data.Units.Count > 0) ? (m_data.Units[0].Name ?? "").Trim() : "";
                AddBox(RangeEditBox.Low, "Low", unit, row++);
                AddBox(RangeEditBox.High, "High", unit, row++);
                if (m_data.ShowCenterWidth)
                {
                    AddBox(RangeEditBox.Center, "Center", unit, row++);
                    AddBox(RangeEditBox.Width, "Width", unit, row++);
                }
                TableLayoutPanelMain.RowCount = row;
                ShowValues();
            }
            finally
            {
                TableLayoutPanelMain.ResumeLayout(false);
                --m_updating;
            }
        }

        /// <summary>
        /// Adds a row with a caption, a box limited as the range says for it, and the unit.
        /// </summary>
        private void AddBox(RangeEditBox kind, string caption, string unit, int row)
        {
            Label label = new Label();
            label.AutoSize = true;
            label.Margin = new Padding(0, 3, 6, 0);
            label.Text = caption;

            decimal minimum, maximum;
            decimal? minimumIncrement;
            m_data.GetMinimumMaximum(out minimum, out maximum, kind);
            m_data.GetMinimumIncrement(out minimumIncrement, kind);
            NumericUpDownWithCancel box = new NumericUpDownWithCancel();
            box.Dock = DockStyle.Top;
            box.Margin = new Padding(0, 0, 0, 3);
            box.MinimumSize = new Size(50, 0);
            box.TextAlign = HorizontalAlignment.Right;
            box.DecimalPlaces = m_data.FractionalDigits;
            box.Minimum = minimum;
            box.Maximum = maximum;
            // One step changes the last digit shown.
            box.Increment = 1M / (decimal)Math.Pow(10, m_data.FractionalDigits);
            box.MinimumIncrement = minimumIncrement;
            box.ReplacementList = m_data.GetValueNames(kind);
            box.Tag = kind;
            box.ValueChanged += Box_ValueChanged;

            Label unitLabel = new Label();
            unitLabel.AutoSize = true;
            unitLabel.Margin = new Padding(6, 3, 0, 0);
            unitLabel.Text = unit;

            TableLayoutPanelMain.Controls.Add(label, 0, row);
            TableLayoutPanelMain.Controls.Add(box, 1, row);
            TableLayoutPanelMain.Controls.Add(unitLabel, 2, row);
            TableLayoutPanelMain.RowStyles.Add(new RowStyle());
            m_boxes.Add(kind, box);
        }

        /// <summary>
        /// Shows the range in the boxes, each value pressed into the limits of its box, and checks
        /// the option whose named range it is, as RangeTypeConverter names it.
        /// </summary>
        private void ShowValues()
        {
            try
            {
                ++m_updating;
                foreach (KeyValuePair<RangeEditBox, NumericUpDownWithCancel> entry in m_boxes)
                {
                    decimal value;
                    switch (entry.Key)
                    {
                        case RangeEditBox.Low:
                            value = m_data.Low;
                            break;
                        case RangeEditBox.High:
                            value = m_data.High;
                            break;
                        case RangeEditBox.Center:
                            value = (m_data.Low + m_data.High) / 2;
                            break;
                        default:
                            value = m_data.High - m_data.Low;
                            break;
                    }
                    NumericUpDownWithCancel box = entry.Value;
                    box.Value = Math.Max(box.Minimum, Math.Min(box.Maximum, value));
                }
                bool found = false;
                foreach (RadioButton radioButton in m_radioButtons)
                {
                    IRangeReplacement name = (IRangeReplacement)radioButton.Tag;
                    bool match = name.MatchDistance
                        ? m_data.High - m_data.Low == name.End - name.Start
                        : name.Start == m_data.Low && name.End == m_data.High;
                    radioButton.Checked = match && !found;
                    found |= match;
                }
            }
            finally
            {
                --m_updating;
            }
        }

        /// <summary>
        /// A changed box moves the range: low or high directly, the centre keeping the width, the
        /// width keeping the centre. The range's Check then settles both ends.
        /// </summary>
        private void Box_ValueChanged(object sender, EventArgs e)
        {
            if (m_updating != 0)
            {
                return;
            }
            NumericUpDownWithCancel box = (NumericUpDownWithCancel)sender;
            RangeEditBox kind = (RangeEditBox)box.Tag;
            decimal low = m_data.Low;
            decimal high = m_data.High;
            switch (kind)
            {
                case RangeEditBox.Low:
                    low = box.Value;
                    break;
                case RangeEditBox.High:
                    high = box.Value;
                    break;
                case RangeEditBox.Center:
                {
                    decimal half = (high - low) / 2;
                    low = box.Value - half;
                    high = box.Value + half;
                    break;
                }
                default:
                {
                    decimal center = (low + high) / 2;
                    low = center - box.Value / 2;
                    high = center + box.Value / 2;
                    break;
                }
            }
            m_data.Check(ref low, ref high, kind);
            m_data.Low = low;
            m_data.High = high;
            ShowValues();
        }

        /// <summary>
        /// Picking a named range sets it and closes the dropdown. A name that matches by width
        /// keeps the low end and takes the width.
        /// </summary>
        private void RadioButton_Click(object sender, EventArgs e)
        {
            if (m_updating != 0)
            {
                return;
            }
            IRangeReplacement name = (IRangeReplacement)((RadioButton)sender).Tag;
            decimal low;
            decimal high;
            if (name.MatchDistance)
            {
                low = m_data.Low;
                high = low + (name.End - name.Start);
                m_data.Check(ref low, ref high, RangeEditBox.Low);
            }
            else
            {
                low = name.Start;
                high = name.End;
            }
            m_data.Low = low;
            m_data.High = high;
            ShowValues();
            Form form = FindForm();
            if (form != null)
            {
                form.Close();
            }
        }
    }
}
