// Stand-in for Brimerel.MassCalculator: the Windows Forms control in which the user edits formula, species, charge and polarity.
namespace Brimerel.MassCalculator
{
    using System;
    using System.Globalization;
    using System.Windows.Forms;

    /// <summary>
    /// Fields for formula, species, charge and polarity over the calculated m/z. Each edit recalculates the
    /// owning calculator's result. Return accepts and Escape cancels through the host's PreviewDialogKey handler.
    /// </summary>
    internal class CalculatorControl : UserControl, IWindowAccess
    {
        private readonly MassCalculator m_calculator;
        private readonly string[] m_positiveSpecies;
        private readonly string[] m_negativeSpecies;
        private readonly TextBox m_formula = new TextBox();
        private readonly ComboBox m_species = new ComboBox();
        private readonly NumericUpDown m_charge = new NumericUpDown();
        private readonly ComboBox m_polarity = new ComboBox();
        private readonly Label m_result = new Label();
        private bool m_loading;

        internal CalculatorControl(MassCalculator calculator, Changeable changeable, string[] positiveSpecies, string[] negativeSpecies,
                                   string formula, string species, int charge, Polarity polarity, int chargeMaximum)
        {
            m_calculator = calculator;
            m_positiveSpecies = positiveSpecies;
            m_negativeSpecies = negativeSpecies;

            var table = new TableLayoutPanel
            {
                ColumnCount = 2,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Dock = DockStyle.Fill,
                Padding = new Padding(4)
            };
            m_formula.Width = 160;
            m_formula.ReadOnly = (changeable & Changeable.Elements) == 0;
            m_species.DropDownStyle = ComboBoxStyle.DropDown;
            m_species.Width = 160;
            m_charge.Minimum = 0;
            m_charge.Maximum = Math.Max(chargeMaximum, Math.Abs(charge));
            m_charge.Enabled = (changeable & Changeable.Charge) != 0;
            m_polarity.DropDownStyle = ComboBoxStyle.DropDownList;
            m_polarity.Items.AddRange(new object[] { Polarity.Positive, Polarity.Negative });
            m_result.AutoSize = true;

            AddRow(table, "Formula", m_formula);
            AddRow(table, "Species", m_species);
            AddRow(table, "Charge", m_charge);
            AddRow(table, "Polarity", m_polarity);
            AddRow(table, "m/z", m_result);
            Controls.Add(table);
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            m_loading = true;
            m_formula.Text = formula ?? "";
            m_polarity.SelectedItem = polarity;
            FillSpecies();
            m_species.Text = species ?? "";
            m_charge.Value = Math.Abs(charge);
            m_loading = false;
            // the result follows what the control shows, e.g. the polarity it assumes when none was given
            Input_Changed(this, EventArgs.Empty);

            m_formula.TextChanged += Input_Changed;
            m_species.TextChanged += Input_Changed;
            m_charge.ValueChanged += Input_Changed;
            m_polarity.SelectedIndexChanged += Polarity_Changed;
        }

        /// <summary>
        /// Whether the user dropped the edit.
        /// </summary>
        public bool Canceled { get; set; }

        /// <summary>
        /// Raised for each dialog key before the control handles it.
        /// </summary>
        public event KeyEventHandler PreviewDialogKey;

        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (PreviewDialogKey != null)
            {
                var e = new KeyEventArgs(keyData);
                PreviewDialogKey(this, e);
                if (e.Handled)
                {
                    return true;
                }
            }
            return base.ProcessDialogKey(keyData);
        }

        private static void AddRow(TableLayoutPanel table, string caption, Control field)
        {
            var label = new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left };
            table.Controls.Add(label);
            table.Controls.Add(field);
        }

        private Polarity SelectedPolarity
        {
            get { return m_polarity.SelectedItem is Polarity ? (Polarity)m_polarity.SelectedItem : Polarity.Positive; }
        }

        /// <summary>
        /// Offers the species of the selected polarity.
        /// </summary>
        private void FillSpecies()
        {
            string text = m_species.Text;
            m_species.Items.Clear();
            m_species.Items.AddRange(SelectedPolarity == Polarity.Positive ? m_positiveSpecies : m_negativeSpecies);
            m_species.Text = text;
        }

        private void Polarity_Changed(object sender, EventArgs e)
        {
            FillSpecies();
            Input_Changed(sender, e);
        }

        private void Input_Changed(object sender, EventArgs e)
        {
            if (m_loading)
            {
                return;
            }
            m_calculator.Update(m_formula.Text, m_species.Text, (int)m_charge.Value, SelectedPolarity);
            ShowResult();
        }

        /// <summary>
        /// Shows the calculated m/z, or what keeps it from being calculated.
        /// </summary>
        private void ShowResult()
        {
            var result = m_calculator.Result;
            if (result.MassOverZ.HasValue)
            {
                m_result.Text = Math.Abs(result.MassOverZ.Value).ToString("0.00000", CultureInfo.CurrentCulture);
            }
            else if ((result.Code & FormulaCalculationResultCodes.InvalidFormulaAtPosition) != 0 || string.IsNullOrWhiteSpace(m_formula.Text))
            {
                m_result.Text = "enter a valid formula";
            }
            else if ((result.Code & (FormulaCalculationResultCodes.InvalidSpeciesAtPosition | FormulaCalculationResultCodes.FailedToFindDefaultSpecies)) != 0)
            {
                m_result.Text = "invalid species";
            }
            else
            {
                m_result.Text = "enter a valid charge";
            }
        }
    }
}
