using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

using Brimerel.MethodEditor.Framework.Implementation;

namespace Brimerel.MethodEditor.Framework.PropertyGrids
{
	/// <summary>
	/// A control in a dropdown editor for specialized numeric edit fields.
	/// </summary>
	public partial class NumberUnitEditorUi : UserControl
	{
		private RadioButton[] m_radioButtons;
		private IUiNumberWithUnit m_originalData;
		private UiNumberWithUnitPresenter m_data;
		private NumberUnitConverter m_converter;
		/// <summary>
		/// Count of programmatic updates in progress. Handlers react only at zero. Starting at one
		/// keeps them quiet through construction, Data assignment and the first focus, until OnLoad
		/// clears it.
		/// </summary>
		private int m_updating = 1; // initialize with 1!
		private bool m_canceled = false;

		/// <summary>
		/// Initializes the number/unit editor GUI.
		/// </summary>
		public NumberUnitEditorUi()
		{
			InitializeComponent();

			m_radioButtons = new RadioButton[] {RadioButton1, RadioButton2, RadioButton3,
			                                    RadioButton4, RadioButton5, RadioButton6,
			                                    RadioButton7, RadioButton8, RadioButton9};

			foreach (RadioButton rb in m_radioButtons)
			{
				rb.GotFocus += RadioButton_GotFocus;
			}

			NumericUpDownWithCancelNumber.GotFocus += NumericEdit_GotFocus;
			ComboBoxUnit.GotFocus += NumericEdit_GotFocus;
		}

		/// <summary>
		/// A number-and-unit data container.
		/// </summary>
		internal IUiNumberWithUnit Data
		{
			set
			{
				if (value == null)
				{
					m_originalData = null;
					m_data = null;
					m_converter = null;
				}
				else
				{
					m_originalData = value;
					m_data = new UiNumberWithUnitPresenter(m_originalData);
					// The converter is built once, from the first presenter, and reused for later
					// assignments.
					m_converter = m_converter ?? new NumberUnitConverter(m_data);

					PrepareGui();

					// Force re-layout.
					PerformLayout();
					Size = TableLayoutPanelMain.GetPreferredSize(Size.Empty);
					// The minimum size is pinned to the preferred size, so the dropdown cannot
					// shrink below its content.
					MinimumSize = Size;
				}
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			AutoSetFocus();
			// This is cleared only after the initial focus is set, so that focus does not count as
			// a user choice.
			m_updating = 0; // Now the handlers are allowed to react.
		}

		/// <summary>
		/// Returns whether editing was canceled.
		/// </summary>
		public bool Canceled
		{
			get { return m_canceled; }
		}

		/// <summary>
		/// Pre-processes cancel and accept commands.
		/// </summary>
		/// <param name="keyData">The key that was pressed.</param>
		/// <returns><code>true</code> if the key was processed; <code>false</code> otherwise.</returns>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			// Note, that no corresponding ProcessDialogChar() is required - this would tip the balance.
			bool cancelKey = (((int)keyData & 0xffff) == (int)Keys.Escape) && ((keyData & Keys.Modifiers) == Keys.None);
			// The 0xffff mask strips modifier bits, and the second test rejects keys held with
			// Shift, Ctrl or Alt.
			bool enterKey = (((int)keyData & 0xffff) == (int)Keys.Enter) && ((keyData & Keys.Modifiers) == Keys.None);

			bool result = base.ProcessDialogKey(keyData);

			// This counts as canceled only if the base actually handled Escape.
			m_canceled = cancelKey && result;

			// store the current value as default, it is the choice we did.
			if (enterKey && !m_radioButtons.Any(rb => rb.Visible && rb.Checked))
			{
				// Unless a preset is checked, Enter writes the box value and the selected unit to
				// both data objects and puts it first in the defaults.
				UpdateDefault(NumericUpDownWithCancelNumber.Value, ComboBoxUnit.SelectedItem.ToString(), true);
			}

			return result;
		}

		/// <summary>
		/// Activates a child control. Optionally specifies the direction in the tab order to select the control from, if the control itself is not eligible.
		/// </summary>
		/// <param name="directed">true to specify the direction of the control to select; otherwise, false.</param>
		/// <param name="forward">true to move forward in the tab order; false to move backward in the tab order.</param>
		protected override void Select(bool directed, bool forward)
		{
			try
			{
				// Focus moved from outside raises the count, so GotFocus handlers do not treat it
				// as a choice.
				++m_updating;

				base.Select(directed, forward);
			}
			finally
			{
				--m_updating;
			}
		}

		/// <summary>
		/// Selects a good starting control.
		/// </summary>
		private void AutoSetFocus()
		{
			if (m_radioButtons == null || m_data == null)
			{
				return;
			}

			foreach (RadioButton rb in m_radioButtons)
			{
				if (rb.Visible && rb.Enabled)
				{
					var nwu = rb.Tag as INumberWithUnit;

					if (nwu != null && nwu.Number == m_data.Number && nwu.Unit == m_data.Unit)
					{
						// Focus starts on the preset that equals the current value. Otherwise it
						// starts on the number box.
						rb.Select();
						return;
					}
				}
			}

			NumericUpDownWithCancelNumber.Select();
		}

		/// <summary>
		/// Prepares the GUI for the current data.
		/// </summary>
		private void PrepareGui()
		{
			int itemsCount = 0;
			bool assigned = false;

			try
			{
				++m_updating;

				// Add a list of custom units.
				ComboBoxUnit.Items.Clear();

				// Convert the current number into one with this specific unit.
				NumberWithUnit cnwu = new NumberWithUnit(m_data);

				foreach (IUiNumberWithUnitDefinition unitDefinition in m_data.UnitDefinitions)
				{
					// displayable (fixed) items are included here
					if (itemsCount < m_radioButtons.Length && unitDefinition.Minimum == unitDefinition.Maximum)
					{
						var inwu = new NumberWithUnit(unitDefinition.Minimum, unitDefinition.Name);
						string descriptionToConvert = m_converter.ConvertToString(null, CultureInfo.CurrentUICulture, m_data.CreateFrom(inwu));
						string description = (string.IsNullOrEmpty(unitDefinition.Description))?descriptionToConvert:unitDefinition.Description;
						// A blank or dash-only description gets a readable label.
						if (string.IsNullOrEmpty(description) || description.Equals("―") || description.Equals("−"))
						{
						    description = "feature not used";
						}
						m_radioButtons[itemsCount].Text = description;
						m_radioButtons[itemsCount].Visible = true;
						m_radioButtons[itemsCount].Tag = inwu;

						// The preset whose value and unit equal the current data starts checked.
						if (inwu.Equals(cnwu))
						{
							m_radioButtons[itemsCount].Checked = true;
							assigned = true;
						}
						else
						{
							m_radioButtons[itemsCount].Checked = false;
						}

						++itemsCount;
					}
					else
					{
						ComboBoxUnit.Items.Add(unitDefinition.Name);
					}
				}

				// Without presets, the number box is the only input, so its radio button is
				// hidden.
				RadioButtonNumber.Visible = (itemsCount != 0);

				// Hide unused radio buttons.
				for (int inx = itemsCount; inx < m_radioButtons.Length; inx++)
				{
					m_radioButtons[inx].Visible = false;
					m_radioButtons[inx].Checked = false;
				}

				// Enable the correct item if a radio button was found.
				if (assigned)
				{
					string selected;

					// Select the unit of the first default that is available in the combo box.
					foreach (INumberWithUnit defaultValue in m_data.Defaults.TakeWhile(x => ComboBoxUnit.SelectedIndex == -1))
					{
						ComboBoxUnit.SelectedIndex = ComboBoxUnit.FindStringExact(defaultValue.Unit);
					}

					if (ComboBoxUnit.SelectedIndex < 0)
					{
						// There must be at least one non-fixed unit. Setting index 0 on an empty
						// list throws ArgumentOutOfRangeException.
						ComboBoxUnit.SelectedIndex = 0;
					}

					selected = ComboBoxUnit.SelectedItem.ToString();
					SetNumericUpDownProperties(selected);
					SetFromDefault(selected, false);
				}
				else
				{
					int index = ComboBoxUnit.FindStringExact(m_data.Unit);

					if (index >= 0)
					{
						// Enable the current item.
						ComboBoxUnit.SelectedIndex = index;
						SetNumericUpDownProperties(m_data.Unit);
						// The current number is shown clamped and recorded as this unit's default,
						// but it is not written back.
						UpdateDefault(SetNumeric(m_data.Number), m_data.Unit, false);
					}
					else
					{
						// Use the first available unit.
						ComboBoxUnit.SelectedIndex = 0;

						string selected = ComboBoxUnit.SelectedItem.ToString();
						SetNumericUpDownProperties(selected);
						SetFromDefault(selected, false);
					}

					RadioButtonNumber.Checked = true;
				}

				// Calculate a pleasing width for the combo box.
				float maxWidth = 16; // For the dropdown arrow button.

				foreach (object t in ComboBoxUnit.Items)
				{
					using (Graphics g = ComboBoxUnit.CreateGraphics())
					{
						maxWidth = Math.Max(maxWidth, g.MeasureString(t.ToString(), ComboBoxUnit.Font).Width);
					}
				}

				// Width is the widest item text plus 6 plus the scroll bar width, rounded. For
				// example, 40.3 + 6 + 17 + 0.5 = 63.8, which gives 63. The 16 only applies when
				// the list is empty.
				ComboBoxUnit.Width = (int)(maxWidth + 6 + SystemInformation.VerticalScrollBarWidth + 0.5f);
				NumericUpDownWithCancelNumber.MinimumSize = new Size(50, 0);
			}
			finally
			{
				--m_updating;
			}
		}

		/// <summary>
		/// Sets up the numeric up-down control for a new unit.
		/// </summary>
		/// <param name="unit">A string that refers to the unit to use.</param>
		private void SetNumericUpDownProperties(string unit)
		{
			try
			{
				++m_updating;

				UiNumberWithUnitDefinition selected;

				if (m_data.TryGetUnitDefinition(unit, out selected))
				{
					NumericUpDownWithCancelNumber.SetFrom(selected);
				}
			}
			finally
			{
				--m_updating;
			}
		}

		/// <summary>
		/// Assigns the value, constrains it to the boundaries.
		/// </summary>
		/// <param name="value">The value to set into the numeric up-down control.</param>
		/// <returns>The assigned value.</returns>
		private decimal SetNumeric(decimal value)
		{
			try
			{
				++m_updating;

				// NumericUpDown.Value throws outside Minimum..Maximum, so the value is clamped
				// first. With limits 0..100, 150 becomes 100 and -3 becomes 0.
				value = Math.Min(NumericUpDownWithCancelNumber.Maximum, Math.Max(NumericUpDownWithCancelNumber.Minimum, value));
				NumericUpDownWithCancelNumber.Value = value;
				return value;
			}
			finally
			{
				--m_updating;
			}
		}

		/// <summary>
		/// Updates the defaults list.
		/// </summary>
		/// <param name="number">The number.</param>
		/// <param name="unit">The unit.</param>
		/// <param name="assign">If <see langword="true"/> the unit is also assigned to the data objects.</param>
		private void UpdateDefault(decimal number, string unit, bool assign)
		{
			// Defaults stay newest first, with one entry per unit. For example, [5 A, 3 B] updated
			// with 7 B becomes [7 B, 5 A].
			NumberWithUnit def = new NumberWithUnit(number, unit);

			// store the current value as default, it is the choice we did.
			for (int inx = m_data.Defaults.Count - 1; inx >= 0; --inx)
			{
				// The unit counts, do remove the unit only.
				if (m_data.Defaults[inx].Unit.Equals(unit))
				{
					// The walk goes backwards so RemoveAt does not skip the entry after a removed
					// one.
					m_data.Defaults.RemoveAt(inx);
				}
			}

			m_data.Defaults.Insert(0, def);

			if (assign)
			{
				m_data.Unit = unit;
				m_data.Number = number;
				m_originalData.Unit = unit;
				m_originalData.Number = number;
			}
		}

		/// <summary>
		/// Sets the numeric edit number to the first entry in the defaults list that matches the unit.
		/// </summary>
		/// <param name="unit">The unit expected.</param>
		/// <param name="assign">If <see langword="true"/> the unit is also assigned to the data objects.</param>
		private void SetFromDefault(string unit, bool assign)
		{
			try
			{
				++m_updating;

				decimal val;
				UiNumberWithUnitDefinition def;

				if (!m_data.TryGetUnitDefinition(unit, out def))
				{
					// Callers must pass a unit that is in UnitDefinitions.
					throw new ArgumentException("Unit \"" + unit + "\" is not registered.");
				}

				// Find the number in the defaults.
				foreach (INumberWithUnit value in m_data.Defaults)
				{
					// The unit counts
					if (value.Unit.Equals(unit))
					{
						val = SetNumeric(value.Number);
						UpdateDefault(val, unit, assign);
						return;
					}

					// The unit counts - if we can translate from the current selected unit
					IFactor factor;

					// The factor converts the default's unit into this unit. For example, 2 with a
					// factor of 1000 gives 2000, which is then clamped.
					if (def.InternalTranslations.TryGetValue(value.Unit, out factor))
					{
						val = SetNumeric(value.Number * factor.Value);
						UpdateDefault(val, unit, assign);
						return;
					}
				}

				// No default was found.
				val = SetNumeric(def.Minimum);
				UpdateDefault(val, unit, assign);
			}
			finally
			{
				--m_updating;
			}
		}

		/// <summary>
		/// Checks the radio button, unchecks the numeric edit's radio button and selects the radio button.
		/// </summary>
		/// <param name="rb">The radio button.</param>
		private void AutoSwitchTo(RadioButton rb)
		{
			try
			{
				++m_updating;

				// The count was just raised, so it is 1 only when no outer update is running. The
				// rb.Select() below raises GotFocus again, and that nested call sees 2 and does
				// nothing.
				if (m_updating <= 1)
				{
					rb.Checked = true;

					if (RadioButtonNumber.Visible && RadioButtonNumber.Checked)
					{
						// User cannot check the radio button, automatically uncheck it.
						RadioButtonNumber.Checked = false;
					}

					// store the current value as default, it is the choice we did.
					var nwu = rb.Tag as NumberWithUnit;

					if (nwu != null)
					{
						UpdateDefault(nwu.Number, nwu.Unit, true);
					}

					rb.Select();
				}
			}
			finally
			{
				--m_updating;
			}
		}

		/// <summary>
		/// Processes tab keys. This is executed here to overcome the limits given in the framework.
		/// </summary>
		/// <param name="forward">The tab direction; shift+tab is a backward tab.</param>
		/// <returns><see langword="true"/> if handled, otherwise <see langword="false"/>.</returns>
		protected override bool ProcessTabKey(bool forward)
		{
			System.Collections.Generic.List<Control> controls = new System.Collections.Generic.List<Control>();
			Control focusedControl = null;
			int index;

			foreach (Control c in m_radioButtons)
			{
				if (c.Visible)
				{
					controls.Add(c);

					if (c.Focused)
					{
						focusedControl = c;
					}
				}
			}

			// RadioButtonNumber is not in the cycle. Tab from it acts as if it came from the last
			// preset, so it moves to the number box. Shift+Tab acts as if it came from the box, so
			// it moves to the last preset.
			if (RadioButtonNumber.Focused && forward && controls.Count > 0)
			{
				focusedControl = controls[controls.Count - 1];
			}

			if (NumericUpDownWithCancelNumber.Visible)
			{
				controls.Add(NumericUpDownWithCancelNumber);

				if (NumericUpDownWithCancelNumber.Focused || (RadioButtonNumber.Focused && !forward))
				{
					focusedControl = NumericUpDownWithCancelNumber;
				}
			}

			index = controls.IndexOf(focusedControl);
			focusedControl = null;

			if (index < 0)
			{
				if (controls.Count == 0)
				{
					// This is the only case where the tab key is left to the framework.
					return false;
				}

				focusedControl = controls[0];
			}
			else
			{
				if (forward)
				{
					// Tab wraps around among the visible presets and the number box. The unit list
					// is not part of the cycle.
					index = (index + 1 >= controls.Count) ? 0 : index + 1;
				}
				else
				{
					index = (index == 0) ? controls.Count - 1 : index - 1;
				}

				focusedControl = controls[index];
			}

			if (focusedControl is RadioButton)
			{
				// Landing on a preset checks it and commits its value.
				AutoSwitchTo((RadioButton)focusedControl);
			}
			else if (focusedControl != null)
			{
				AutoSwitchToNumeric();
				focusedControl.Select();
			}

			return true;
		}

		#region EventHandlers

		private void RadioButton_GotFocus(object sender, EventArgs e)
		{
			var rb = sender as RadioButton;

			if (rb != null)
			{
				AutoSwitchTo(rb);
			}
		}

		private void NumericEdit_GotFocus(object sender, EventArgs e)
		{
			if (m_updating != 0)
			{
				return;
			}

			if (RadioButtonNumber.Visible)
			{
				RadioButtonNumber.Checked = true;
			}

			// Focusing the box or the unit list makes its current value and unit the chosen data.
			m_data.Unit = ComboBoxUnit.SelectedItem.ToString();
			m_data.Number = NumericUpDownWithCancelNumber.Value;
			m_originalData.Unit = m_data.Unit;
			m_originalData.Number = m_data.Number;
		}

		private void RadioButton_Click(object sender, EventArgs e)
		{
			var rb = sender as RadioButton;

			if (m_updating == 0 && rb != null && rb.Enabled && rb.Visible)
			{
				AutoSwitchTo(rb);
				Form form = FindForm();

				if (form != null)
				{
				    // Picking a preset confirms it and closes the dropdown.
				    form.Close();
				}
			}
		}

		private void RadioButton_MouseClick(object sender, MouseEventArgs e)
		{
			RadioButton_Click(sender, e);
		}

		private void RadioButton_KeyPress(object sender, KeyPressEventArgs e)
		{
			var rb = sender as RadioButton;

			if (m_updating == 0 && rb != null && rb.Enabled && rb.Visible)
			{
				AutoSwitchTo(rb);

				// The space key confirms the choice and closes the dropdown.
				if (e.KeyChar == ' ')
				{
					Form form = FindForm();

					if (form != null)
					{
					    form.Close();
					}
				}
			}
		}

		private void RadioButtonNumber_Click(object sender, EventArgs e)
		{
			AutoSwitchToNumeric();
		}

		private void RadioButtonNumber_MouseClick(object sender, MouseEventArgs e)
		{
			AutoSwitchToNumeric();
		}

		private void RadioButtonNumber_KeyPress(object sender, KeyPressEventArgs e)
		{
			AutoSwitchToNumeric();
		}

		private void NumericUpDownWithCancelNumber_ValueChanged(object sender, EventArgs e)
		{
			if (m_updating == 0 && NumericUpDownWithCancelNumber.Enabled && NumericUpDownWithCancelNumber.Visible)
			{
				try
				{
					++m_updating;

					foreach (RadioButton mrb in m_radioButtons)
					{
						// Any typed change unchecks all presets and commits the new value with the
						// selected unit.
						mrb.Checked = false;
					}

					if (RadioButtonNumber != null && RadioButtonNumber.Visible && !RadioButtonNumber.Checked)
					{
						RadioButtonNumber.Checked = true;
					}

					string unit = ComboBoxUnit.SelectedItem.ToString();
					UpdateDefault(NumericUpDownWithCancelNumber.Value, unit, true);
				}
				finally
				{
					--m_updating;
				}
			}
		}

		private void ComboBoxUnit_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (m_updating == 0 && ComboBoxUnit.Enabled && ComboBoxUnit.Visible)
			{
				try
				{
					++m_updating;

					foreach (RadioButton mrb in m_radioButtons)
					{
						mrb.Checked = false;
					}

					if (RadioButtonNumber != null && RadioButtonNumber.Visible && !RadioButtonNumber.Checked)
					{
						RadioButtonNumber.Checked = true;
					}

					string selected = ComboBoxUnit.SelectedItem.ToString();
					// Limits must be set before SetFromDefault, because SetNumeric clamps to
					// whatever limits are current.
					SetNumericUpDownProperties(selected);
					SetFromDefault(selected, true);
				}
				finally
				{
					--m_updating;
				}
			}
		}

		private void AutoSwitchToNumeric()
		{
			if (m_updating == 0 && ComboBoxUnit.Enabled && ComboBoxUnit.Visible)
			{
				try
				{
					++m_updating;

					foreach (RadioButton mrb in m_radioButtons)
					{
						mrb.Checked = false;
					}

					if (RadioButtonNumber.Visible && !RadioButtonNumber.Checked)
					{
						RadioButtonNumber.Checked = true;
					}
				}
				finally
				{
					--m_updating;
				}
			}
		}

		private void NumericEdit_Click(object sender, EventArgs e)
		{
			AutoSwitchToNumeric();
		}

		private void NumericEdit_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			AutoSwitchToNumeric();
		}

		private void NumericUpDownWithCancelNumber_KeyDown(object sender, KeyEventArgs e)
		{
			AutoSwitchToNumeric();
		}

		private void RadioButtonNumber_CheckedChanged(object sender, EventArgs e)
		{
			// This handler is gated by m_updating, so checking RadioButtonNumber from code does
			// not commit the box value.
			if (m_updating == 0 && RadioButtonNumber.Checked)
			{
				string unit = ComboBoxUnit.SelectedItem.ToString();
				UpdateDefault(NumericUpDownWithCancelNumber.Value, unit, true);
			}
		}

		#endregion
	}
}
