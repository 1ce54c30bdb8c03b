using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Framework.PropertyGrids
{
    /// <summary>
    ///   Defines a graphical interface for editing numeric-type properties.
    /// </summary>
    public class NumericTypeEditorUi : UserControl
    {

        #region Fields

        /// <summary>
        ///   Defines the nine radio buttons.
        /// </summary>
        private readonly RadioButton[] m_radioButtons;

        /// <summary>
        ///   Defines the original data of the editor.
        /// </summary>
        private decimal? m_originalData;

        /// <summary>
        ///   Defines the current data of the editor.
        /// </summary>
        private decimal? m_data;

        /// <summary>
        ///   Defines the flag of canceletion.
        /// </summary>
        private bool m_canceled;

        /// <summary>
        ///   Define the flag to prevent event loops on programmatical input.
        /// </summary>
        private int m_updating = 1;

        #endregion

        /// <summary>
        ///   Initializes a new instance of the <see cref="NumericTypeEditorUi" /> class.
        /// </summary>
        public NumericTypeEditorUi()
        {
            this.InitializeComponent();

            // Array order matches the table rows, so index order is the display order of the
            // options.
            this.m_radioButtons = new[] {
                this.RadioButton1, this.RadioButton2, this.RadioButton3,
                this.RadioButton4, this.RadioButton5, this.RadioButton6,
                this.RadioButton7, this.RadioButton8, this.RadioButton9
            };
            foreach (var button in this.m_radioButtons)
            {
                // GotFocus is wired here; the designer code wires the click and key events.
                button.GotFocus += this.RadioButton_GotFocus;
            }

            this.NumericUpDownWithCancelNumber.GotFocus += this.NumericUpDownWithCancelNumber_GotFocus;
        }

        /// <summary>
        ///   Gets or sets the value the editor controls.
        /// </summary>
        internal decimal? Value
        {
            get
            {
                // After a cancel, the original value is returned no matter what the user picked.
                return this.Canceled ? this.m_originalData : this.m_data;
            }
            set
            {
                // Both copies are set so that a later Escape returns exactly this value, even
                // null. m_data keeps the value unclamped; only the numeric control shows it
                // limited to its current Minimum..Maximum, with null shown as Minimum.
                this.m_originalData = value;
                this.m_data = value;
                var v = this.NumericUpDownWithCancelNumber.Minimum;
                if (value != null)
                {
                    v = value.Value;
                }
                // Clamping uses the bounds configured at this moment, so the result depends on
                // whether Format has already been applied. Setting the control's Value raises
                // ValueChanged, which is ignored while the counter is above zero.
                this.NumericUpDownWithCancelNumber.Value = Math.Max(this.NumericUpDownWithCancelNumber.Minimum, Math.Min(this.NumericUpDownWithCancelNumber.Maximum, v));
            }
        }

        /// <summary>
        ///   Sets the numeric format the editor.
        /// </summary>
        internal NumericCheckAttributeBroker Format
        {
            set
            {
                // Visibility has to be settled before layout so that hidden rows do not count
                // toward the preferred size. The width becomes the minimum width; the height is
                // left free.
                this.PrepareGui(value);

                this.PerformLayout();
                var v = this.TableLayoutPanelMain.GetPreferredSize(new Size());
                this.MinimumSize = new Size(v.Width, 0);
                this.Size = v;
            }
        }

        /// <summary>
        ///   Raise the Load event.
        /// </summary>
        /// <param name="e">
        ///   An <see cref="EventArgs" /> that contains the event data.
        /// </param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.AutoSetFocus();
            // Set to zero rather than decremented. The counter starts at 1, so everything from
            // construction through Format, Value and AutoSetFocus counts as programmatic. Only
            // from here on are clicks, key presses and value changes treated as user input.
            this.m_updating = 0;
        }

        /// <summary>
        ///   Gets a value indicating whether the current edit has been canceled.
        /// </summary>
        /// <value>
        ///   A boolean value indicating whether the current edit has been canceled. Thus, defines whether the original value should be restored or not.
        /// </value>
        public bool Canceled
        {
            get { return this.m_canceled; }
        }

        /// <summary>
        ///   Processes a dialog key.
        /// </summary>
        /// <param name="keyData">One of the <see cref="Keys" /> values that represents the key to process.</param>
        /// <returns>true if the key was processed by the control; otherwise, false.</returns>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            var escape = (keyData & Keys.KeyCode) == Keys.Escape;
            var result = base.ProcessDialogKey(keyData);
            // Canceled is set only if Escape, with any modifiers, was actually handled by the base
            // processing. Any later dialog key resets the flag, so only the last key counts.
            this.m_canceled = escape && result;
            return result;
        }

        /// <summary>
        ///   Selects this control, and optionally selects the next or previous control.
        /// </summary>
        /// <param name="directed">
        ///   true to specify that the <paramref name="forward" /> parameter determines whether the next or previous control is selected; false to select this control.
        /// </param>
        /// <param name="forward">true to select the next control; false to select the previous control.</param>
        protected override void Select(bool directed, bool forward)
        {
            try
            {
                // Selecting the whole control counts as programmatic, so the click and key
                // handlers do not close the popup during it.
                this.m_updating++;
                base.Select(directed, forward);
            }
            finally
            {
                this.m_updating--;
            }
        }

        /// <summary>
        ///   Sets the input focus on the control corresponding to the current value.
        /// </summary>
        private void AutoSetFocus()
        {
            // With a null value, nothing is preselected.
            if (this.m_radioButtons == null || this.m_data == null)
            {
                return;
            }
            foreach (var button in this.m_radioButtons)
            {
                // Decimal equality is numeric, so a value of 1.0 matches a Tag of 1.00. Hidden or
                // disabled buttons are skipped.
                if (button.Visible && button.Enabled && this.m_data.Equals(button.Tag))
                {
                    // Select raises GotFocus, which checks the button and copies its Tag into
                    // m_data.
                    button.Select();
                    button.Checked = true;
                    return;
                }
            }
            // When no option matches, the value is edited in the numeric input.
            this.RadioButtonNumber.Checked = true;
            this.NumericUpDownWithCancelNumber.Select();
        }

        /// <summary>
        ///   Generates a label for a given unit.
        /// </summary>
        /// <param name="broker">
        ///   Defines the unit.
        /// </param>
        /// <returns>
        ///   The label.
        /// </returns>
        private string GetUnitText(NumericCheckAttributeBroker broker)
        {
            // Only a unit with a factor of exactly 1 and a non-empty name labels the values, and
            // the first such unit wins. With none, the empty text hides the unit label and
            // suppresses the suffix on options.
            var factor1 = broker.Units.Where(n => n.Value == 1M && !string.IsNullOrEmpty(n.Name)).FirstOrDefault();
            if (factor1 == null)
            {
                return "";
            }
            else
            {
                return factor1.Name;
            }
        }

        /// <summary>
        ///   Determines the replacements by their value.
        /// </summary>
        /// <returns>
        ///   The dictionary of possible values where the key is the value and the object a substitute.
        /// </returns>
        private Dictionary<decimal, IValueReplacement> GetFunctionalReplacements(IList<IValueReplacement> replacements)
        {
            var collection = replacements.OrderBy(n => n.Value).ThenBy(n => n.Name);
            Dictionary<decimal, IValueReplacement> d = new Dictionary<decimal, IValueReplacement>();
            foreach (var replacement in collection)
            {
                // Entries are sorted by value, then name, so when several substitutes share a
                // value, the one whose name sorts last is kept.
                d[replacement.Value] = replacement;
            }
            return d;
        }

        /// <summary>
        ///   Determines the lowest number that may follow the given value.
        /// </summary>
        /// <param name="descriptor">
        ///   The corresponding descriptor to determine the property type.
        /// </param>
        /// <param name="value">
        ///   The numeric value, <c>value</c>.
        /// </param>
        /// <param name="up">
        ///   Determines whether we search for the next number, <c>TRUE</c>, or the previous one, <c>FALSE</c>.
        /// </param>
        /// <param name="fractionalDigits">
        ///   The number of fractional digits.
        /// </param>
        /// <param name="exponentialDigits">
        ///   The number of exponential digits, <c>NULL</c> for no exponential digits, <c>0</c> if we have a format only with a strings at the end.
        /// </param>
        /// <param name="keepDomain">
        ///   Defines whether we should truncate to the target.
        /// </param>
        /// <param name="format">
        ///   Defines the format.
        /// </param>
        /// <returns>
        ///   The next or the previous field to the value <c>value</c>.
        /// </returns>
        /// <exception cref="InvalidCastException">
        ///   In some cases of input type casting may fail (problem in descriptor).
        /// </exception>
        /// <exception cref="FormatException">
        ///   String `format` is not in a valid format.
        ///   -or-
        ///   The format of the value string is incorrect.
        ///   <para/>
        ///   -or-
        ///   In some cases of input type casting may fail (problem in descriptor).
        ///   <para/>
        ///   -or-
        ///   When we use <c>exponentialDigits</c>, we assume that exponents and coefficients as well as their components may be separately formatted, which is not supported by C#, why <c>exponentialDigits</c> is only there for backwards compatibility.
        /// </exception>
        private decimal Increment(StandardPropertyDescriptor descriptor, decimal value, bool up, int fractionalDigits, int? exponentialDigits, bool keepDomain, string format)
        {
            // The base step is 10^-fractionalDigits, e.g. 0.01 for two digits; zero or negative
            // digit counts give 1.
            var delta = decimal.One;
            for (var i = 0; i < fractionalDigits; i++)
            {
                delta = delta / new Decimal(10);
            }
            if (exponentialDigits == null)
            {
                // Without an exponent format, the step is the same everywhere in the range.
                return up ? value + delta : value - delta;
            }
            else
            {
                var splittedValue = value.ToString(format, NumberFormatInfo.InvariantInfo).Split('e', 'E');
                var fractionalPart = splittedValue[0].Split('.');
                var exponent = int.Parse(splittedValue[1], NumberStyles.Integer, NumberFormatInfo.InvariantInfo);

                // just the mantissa, i.e. a.bc, should be displayed: 
                if (exponent > 0)
                {
                    // Stepping down from a mantissa of exactly 1, such as 1.00e3, uses the next
                    // lower exponent so the result lands on the last value of the lower decade.
                    // Example: two fractional digits give delta 0.01e2 = 1, so 1000 becomes 999,
                    // shown as 9.99e2; without this the step would be 10 and give 990.
                    if (!up && fractionalPart[0].Equals("1"))
                    {
                        if (fractionalPart.Length == 1 || fractionalPart[1].Trim('0').Equals(""))
                        {
                            exponent--;
                        }
                    }
                    // With an exponent format and a positive exponent, the step scales with the
                    // displayed magnitude. Example: one fractional digit and value 2500 shown as
                    // 2.5e3 give delta 0.1e3 = 100, so stepping up yields 2600. A zero or negative
                    // exponent keeps the plain fractional step.
                    delta = decimal.Parse(delta.ToString(NumberFormatInfo.InvariantInfo) + "e" + exponent.ToString(NumberFormatInfo.InvariantInfo), NumberStyles.Float, NumberFormatInfo.InvariantInfo);
                }

                if (descriptor != null)
                {
                    if (descriptor.PropertyType == typeof(int) || descriptor.PropertyType == typeof(short) || descriptor.PropertyType == typeof(long) || descriptor.PropertyType == typeof(byte) || descriptor.PropertyType == typeof(uint) || descriptor.PropertyType == typeof(ushort) || descriptor.PropertyType == typeof(ulong))
                    {
                        // Integral property types never step by less than 1.
                        delta = Math.Max(decimal.One, delta);
                    }
                }

                return up ? value + delta : value - delta;
            }
        }

        /// <summary>
        ///   Determines whether the given replacement is an identity, i.e. value and name place holder equal a decimal representation (in invariant format or in current format) of the value.
        /// </summary>
        /// <param name="replacement">
        ///   The value replacement replacement.
        /// </param>
        /// <returns>
        ///   <c>TRUE</c> if the replacement is an identity replacement, <c>FALSE</c> otherwise.
        /// </returns>
        private static bool IsIdentity(IValueReplacement replacement)
        {
            var name = replacement.Name;
            decimal value;
            // An identity substitute is a plain number named by itself, such as value 5 named "5".
            // The current culture is tried first, then the invariant one, so either culture's
            // separators are accepted.
            if (decimal.TryParse(name, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent, NumberFormatInfo.CurrentInfo, out value) && value == replacement.Value)
            {
                return true;
            }
            if (decimal.TryParse(name, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo, out value) && value == replacement.Value)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        ///   Prepares the GUI representation for the numeric type.
        /// </summary>
        /// <param name="broker">
        ///   Defines the numeric format information.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///   Broker <c>broker</c> may not be <c>empty</c>.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        ///   Fractional digits may not be negative.
        /// </exception>
        /// <exception cref="FormatException">
        ///   String `format` is not in a valid format.
        ///   -or-
        ///   The format of the value string is incorrect.
        /// </exception>
        private void PrepareGui(NumericCheckAttributeBroker broker)
        {
            try
            {
                // Everything below changes checks, visibility and values programmatically.
                this.m_updating++;

                int? eDigits;
                bool keepDomain;
                var format = NumericTypeConverter.GetFormat(broker, out eDigits, out keepDomain);
                var minimum = broker.Minimum;
                var maximum = broker.Maximum;
                var increment = broker.Increment;
                var minIncrement = broker.MinimumIncrement;
                var fractionalDigits = broker.FractionalDigits;
                var label = GetUnitText(broker);
                var allReplacements = Implementation.ValueReplacement.Merge(broker.Substitutes, broker.MinimumSubstitutes, broker.MaximumSubstitutes);
                var allcombinations = GetFunctionalReplacements(allReplacements);
                var ri = 0;
                IValueReplacement replacement;
                IValueReplacement undefined = null;
                var replacementsUp = new List<IValueReplacement>();
                var replacementsDown = new List<IValueReplacement>();
                // Substitutes sitting exactly on the lower bound are consumed, and the bound moves
                // up one step each time. This stops when a value has no substitute, when the range
                // is empty, or when the substitute is just the number itself. It keeps the numeric
                // input from offering values that already have a named option. Example: bounds
                // 0..100, a step of 1 and substitutes 0 "off" and 1 "auto" pass 2..100 to the
                // input.
                while (allcombinations.TryGetValue(minimum, out replacement) && minimum <= maximum)
                {
                    // Identity substitutes end the scan and stay in the dictionary; they are
                    // filtered out again when the option list is built.
                    if (IsIdentity(replacement))
                    {
                        break;
                    }
                    var name = replacement.Name;
                    // An empty name or either dash name marks the "not used" entry. Only one is
                    // kept; a later one replaces an earlier one.
                    if (string.IsNullOrEmpty(name) || name.Equals("―") || name.Equals("−"))
                    {
                        undefined = replacement;
                    }
                    else
                    {
                        replacementsUp.Add(replacement);
                    }
                    allcombinations.Remove(minimum);
                    minimum = this.Increment(broker.Descriptor, minimum, true, fractionalDigits, eDigits, keepDomain, format);
                }
                // Same for the upper bound, stepping downward. It runs after the lower scan, so it
                // only sees the range that scan left.
                while (allcombinations.TryGetValue(maximum, out replacement) && minimum <= maximum)
                {
                    if (IsIdentity(replacement))
                    {
                        break;
                    }
                    var name = replacement.Name;
                    if (string.IsNullOrEmpty(name) || name.Equals("―") || name.Equals("−"))
                    {
                        undefined = replacement;
                    }
                    else
                    {
                        replacementsDown.Add(replacement);
                    }
                    allcombinations.Remove(maximum);
                    maximum = this.Increment(broker.Descriptor, maximum, false, fractionalDigits, eDigits, keepDomain, format);
                }
                // The upper scan collected values from the top down; reversing lists them in
                // ascending order.
                replacementsDown.Reverse();
                // Option order is the "not used" entry first, then the remaining substitutes, then
                // those consumed at the lower bound, then those at the upper bound.
                var values = new List<IValueReplacement>();
                if (undefined != null)
                {
                    values.Add(undefined);
                }
                values.AddRange(allcombinations.Values.Where(n => !IsIdentity(n)));
                values.AddRange(replacementsUp);
                values.AddRange(replacementsDown);
                foreach (var replacement2 in values)
                {
                    var name = replacement2.Name;
                    if (string.IsNullOrEmpty(name) || name.Equals("―") || name.Equals("−"))
                    {
                        name = "feature not used";
                    }
                    else if (!replacement2.IsAbsoluteValue && !string.IsNullOrEmpty(label))
                    {
                        name = name + " " + label;
                    }
                    name = name + "   ";
                    this.m_radioButtons[ri].Text = name;
                    // The boxed decimal in Tag is what RadioButton_GotFocus copies into m_data and
                    // what AutoSetFocus compares with.
                    this.m_radioButtons[ri].Tag = replacement2.Value;
                    this.m_radioButtons[ri].Checked = false;
                    this.m_radioButtons[ri].Visible = true;
                    ri++;
                    // Only nine buttons exist, so further options are dropped.
                    if (ri >= this.m_radioButtons.Length)
                    {
                        break;
                    }
                }
                // If the scans narrowed the range to a single value, that value is offered as an
                // option instead of through the input. Incrementing minimum past maximum then
                // hides the numeric input below.
                if (minimum == maximum && ri < this.m_radioButtons.Length)
                {
                    var val = minimum.ToString(format, NumberFormatInfo.CurrentInfo);
                    if (!string.IsNullOrEmpty(label))
                    {
                        val = val + " " + label + "   ";
                    }
                    this.m_radioButtons[ri].Text = val;
                    this.m_radioButtons[ri].Tag = minimum;
                    this.m_radioButtons[ri].Checked = false;
                    this.m_radioButtons[ri].Visible = true;
                    ri++;
                    minimum++;
                }

                // Unused buttons lose their Tag, so no value from an earlier Format can be taken
                // over by focus or preselection.
                for (var i = ri; i < this.m_radioButtons.Length; i++)
                {
                    this.m_radioButtons[i].Tag = null;
                    this.m_radioButtons[i].Visible = false;
                }

                // Without options and without a unit, the panel padding is removed.
                if (ri == 0 && string.IsNullOrEmpty(label))
                {
                    this.TableLayoutPanelMain.Padding = new Padding(0);
                }

                // If no range is left, the numeric input, its radio button and the unit are
                // hidden, and only the options remain.
                if (minimum < maximum)
                {
                    // The numeric radio button is only needed when there are options to choose
                    // against; on its own, the input is the only choice.
                    this.RadioButtonNumber.Visible = ri > 0;
                    // With options present, the regular increment is passed as the second step
                    // value; otherwise the minimum increment is passed.
                    this.NumericUpDownWithCancelNumber.SetFrom(format, eDigits, keepDomain, minimum, maximum, increment, ri > 0 ? increment : minIncrement, fractionalDigits, allReplacements);
                    this.NumericUpDownWithCancelNumber.MinimumSize = new Size(50, 0);
                    this.NumericUpDownWithCancelNumber.Visible = true;
                    this.LabelUnit.Text = label;
                    this.LabelUnit.Visible = !string.IsNullOrEmpty(label);
                }
                else
                {
                    this.RadioButtonNumber.Visible = false;
                    this.NumericUpDownWithCancelNumber.Visible = false;
                    this.LabelUnit.Visible = false;
                }
            }
            finally
            {
                this.m_updating--;
            }
        }

        /// <summary>
        ///   Automatically switches to the given radio button.
        /// </summary>
        /// <param name="newRb">
        ///   The radio button.
        /// </param>
        private void AutoSwitchTo(RadioButton newRb)
        {
            try
            {
                this.m_updating++;
                // The counter keeps the click and key handlers from closing the popup; GotFocus
                // still runs and takes the button's value.
                this.RadioButtonNumber.Checked = false;
                newRb.Select();
            }
            finally
            {
                this.m_updating--;
            }
        }

        /// <summary>
        ///   Processes a TAB key.
        /// </summary>
        /// <param name="forward">
        ///   A value indicating whether to process the key <see cref="Keys.Tab" /> forwards ( <see langword="true" />), otherwise to backwards ( <see langword="false" />).
        /// </param>
        /// <returns>
        ///   true if a TAB key was pressed; otherwise, false.
        /// </returns>
        protected override bool ProcessTabKey(bool forward)
        {
            var ctrls = new List<Control>();
            Control act = null;
            foreach (var radBut in this.m_radioButtons)
            {
                if (radBut.Visible)
                {
                    ctrls.Add(radBut);
                    if (radBut.Focused)
                    {
                        act = radBut;
                    }
                }
            }
            // The numeric radio button is not part of the tab cycle. Tabbing forward from it acts
            // as if from the last option, which reaches the input; tabbing backward acts as if
            // from the input, which reaches the last option.
            if (this.RadioButtonNumber.Focused & forward && ctrls.Count > 0)
            {
                act = ctrls[ctrls.Count - 1];
            }
            if (this.NumericUpDownWithCancelNumber.Visible)
            {
                ctrls.Add(this.NumericUpDownWithCancelNumber);
                if (this.NumericUpDownWithCancelNumber.Focused || (this.RadioButtonNumber.Focused && !forward))
                {
                    act = this.NumericUpDownWithCancelNumber;
                }
            }
            var i = ctrls.IndexOf(act);
            act = null;
            // With no focused entry in the cycle, Tab goes to the first entry; with no entries at
            // all, default tab handling takes over.
            if (i < 0)
            {
                if (ctrls.Count == 0)
                {
                    return false;
                }
                act = ctrls[0];
            }
            else
            {
                if (forward)
                {
                    // Tab wraps around at both ends.
                    i = i + 1 >= ctrls.Count ? 0 : i + 1;
                }
                else
                {
                    i = i == 0 ? ctrls.Count - 1 : i - 1;
                }
                act = ctrls[i];
            }
            if (act is RadioButton)
            {
                this.AutoSwitchTo((RadioButton)act);
            }
            else if (act != null)
            {
                this.AutoSwitchToNumeric();
            }

            return true;
        }

        /// <summary>
        ///   Handles the <see cref="Control.GotFocus" />-event of the defined radio buttons by setting the <see cref="m_data" />-value.
        /// </summary>
        /// <param name="sender">
        ///   Defines the object, which raised the event.
        /// </param>
        /// <param name="e">
        ///   A <see cref="EventArgs" /> that contains the event arguments.
        /// </param>
        private void RadioButton_GotFocus(object sender, EventArgs e)
        {
            var radioButton = sender as RadioButton;
            if (radioButton != null)
            {
                // GotFocus does not check the counter, so m_data follows focus even during
                // programmatic selection.
                radioButton.Checked = true;
                if (this.RadioButtonNumber.Visible && this.RadioButtonNumber.Checked)
                {
                    this.RadioButtonNumber.Checked = false;
                }
                // A button with a null Tag leaves m_data unchanged.
                if (radioButton.Tag is decimal?)
                {
                    this.m_data = (decimal?)radioButton.Tag;
                }
            }
        }

        /// <summary>
        ///   Handles the <see cref="Control.GotFocus" />-event of the managed numeric input by drecting the numeric value to <see cref="m_data" /> and setting the radio button for numeric input.
        /// </summary>
        /// <param name="sender">
        ///   Defines the object, which raised the event.
        /// </param>
        /// <param name="e">
        ///   A <see cref="EventArgs" /> that contains the event arguments.
        /// </param>
        private void NumericUpDownWithCancelNumber_GotFocus(object sender, EventArgs e)
        {
            if (this.RadioButtonNumber.Visible)
            {
                this.RadioButtonNumber.Checked = true;
            }
            // This is the control's clamped value, so focusing the input replaces a null or
            // out-of-range original with a number within the bounds.
            this.m_data = this.NumericUpDownWithCancelNumber.Value;
        }

        /// <summary>
        ///   Automatically switch to numeric input mode.
        /// </summary>
        private void AutoSwitchToNumeric()
        {
            try
            {
                this.m_updating++;

                // change GUI
                if (!this.RadioButtonNumber.Checked)
                {
                    this.RadioButtonNumber.Checked = true;
                }
                // All options are unchecked explicitly, then focus moves to the input, whose
                // GotFocus takes its value.
                foreach (var rb in this.m_radioButtons)
                {
                    rb.Checked = false;
                }
                this.NumericUpDownWithCancelNumber.Select();
            }
            finally
            {
                this.m_updating--;
            }
        }

        /// <summary>
        /// Handles the <see cref="Control.Click" />-event of the radio buttons by closing the containing popup (parent-check required) and setting the <see cref="m_data"/>  data.
        /// </summary>
        /// <param name="sender">
        ///   Defines the object, which raised the event.
        /// </param>
        /// <param name="e">
        ///   A <see cref="EventArgs" /> that contains the event arguments.
        /// </param>
        private void RadioButton_Click(object sender, EventArgs e)
        {
            var rb = sender as RadioButton;
            // Only a real click on a visible, enabled option commits. It selects the option, which
            // sets m_data through GotFocus, and then closes the hosting form.
            if (this.m_updating == 0 && rb != null && rb.Enabled && rb.Visible)
            {
                rb.Select();
                var popup = this.FindForm();
                if (popup != null)
                {
                    popup.Close();
                }
            }
        }

        /// <summary>
        /// Handles the <see cref="Control.MouseClick" />-event of the radio buttons by closing the containing popup (parent-check required) and setting the <see cref="m_data"/>  data.
        /// </summary>
        /// <param name="sender">
        ///   Defines the object, which raised the event.
        /// </param>
        /// <param name="e">
        ///   A <see cref="MouseEventArgs" /> that contains the mouse event arguments.
        /// </param>
        private void RadioButton_MouseClick(object sender, MouseEventArgs e)
        {
            this.RadioButton_Click(sender, e);
        }

        /// <summary>
        ///   Handles the <see cref="Control.KeyPress" />-event of the defined radio buttons by closing the containing popup (parent-check required) if the pressed key is <c>&lt;space&gt;</c> or selecting the control.
        /// </summary>
        /// <param name="sender">
        ///   Defines the object, which raised the event.
        /// </param>
        /// <param name="e">
        ///   A <see cref="KeyPressEventArgs" /> that contains the key event arguments.
        /// </param>
        private void RadioButton_KeyPress(object sender, KeyPressEventArgs e)
        {
            var rb = sender as RadioButton;
            if (this.m_updating == 0 && rb != null)
            {
                rb.Select();
                // Any key selects the option; only space also commits and closes.
                if (e.KeyChar == ' ')
                {
                    var popup = this.FindForm();
                    if (popup != null)
                    {
                        popup.Close();
                    }
                }
            }
        }

        /// <summary>
        ///   Handles the <see cref="Control.Click" />-event of the numeric radio button by automatically switch to numeric input mode.
        /// </summary>
        /// <param name="sender">
        ///   Defines the object, which raised the event.
        /// </param>
        /// <param name="e">
        ///   A <see cref="EventArgs" /> that contains the event arguments.
        /// </param>
        private void RadioButtonNumber_Click(object sender, EventArgs e)
        {
            this.AutoSwitchToNumeric();
        }

        /// <summary>
        ///   Handles the <see cref="Control.MouseClick" />-event of the numeric radio button by automatically switch to numeric input mode.
        /// </summary>
        /// <param name="sender">
        ///   Defines the object, which raised the event.
        /// </param>
        /// <param name="e">
        ///   A <see cref="MouseEventArgs" /> that contains the mouse event arguments.
        /// </param>
        private void RadioButtonNumber_MouseClick(object sender, MouseEventArgs e)
        {
            this.AutoSwitchToNumeric();
        }

        /// <summary>
        ///   Handles the <see cref="Control.KeyPress" />-event of the numeric radio button by automatically switch to numeric input mode.
        /// </summary>
        /// <param name="sender">
        ///   Defines the object, which raised the event.
        /// </param>
        /// <param name="e">
        ///   A <see cref="KeyPressEventArgs" /> that contains the key event arguments.
        /// </param>
        private void RadioButtonNumber_KeyPress(object sender, KeyPressEventArgs e)
        {
            this.AutoSwitchToNumeric();
        }

        /// <summary>
        ///   Handles the <see cref="Control.Click" />-event of the numeric input by automatically switch to numeric input mode.
        /// </summary>
        /// <param name="sender">
        ///   Defines the object, which raised the event.
        /// </param>
        /// <param name="e">
        ///   A <see cref="EventArgs" /> that contains the event arguments.
        /// </param>
        private void NumericEdit_Click(object sender, EventArgs e)
        {
            this.AutoSwitchToNumeric();
        }

        /// <summary>
        ///   Handles the <see cref="Control.PreviewKeyDown" />-event of the numeric radio button by automatically switch to numeric input mode.
        /// </summary>
        /// <param name="sender">
        ///   Defines the object, which raised the event.
        /// </param>
        /// <param name="e">
        ///   A <see cref="PreviewKeyDownEventArgs" /> that contains the event arguments.
        /// </param>
        private void NumericEdit_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            this.AutoSwitchToNumeric();
        }

        /// <summary>
        ///   Handles the <see cref="Control.KeyDown" />-event of the managed numeric input by automatically switch to numeric input mode.
        /// </summary>
        /// <param name="sender">
        ///   Defines the object, which raised the event.
        /// </param>
        /// <param name="e">
        ///   A <see cref="KeyEventArgs" /> that contains the key event arguments.
        /// </param>
        private void NumericUpDownWithCancelNumber_KeyDown(object sender, KeyEventArgs e)
        {
            this.AutoSwitchToNumeric();
        }

        /// <summary>
        ///   Handles the <see cref="NumericUpDown.ValueChanged" />-event of the managed numeric input by setting the managed value to <see cref="m_data" /> and setting the proper focus
        /// </summary>
        /// <param name="sender">
        ///   Defines the object, which raised the event.
        /// </param>
        /// <param name="e">
        ///   A <see cref="EventArgs" /> that contains the event arguments.
        /// </param>
        private void NumericUpDownWithCancelNumber_ValueChanged(object sender, EventArgs e)
        {
            // Only user edits are handled. The counter is raised again so that unchecking the
            // options does not feed back into the handlers.
            if (this.m_updating == 0)
            {
                try
                {
                    this.m_updating++;
                    foreach (var rb in this.m_radioButtons)
                    {
                        if (rb.Checked)
                        {
                            rb.Checked = false;
                        }
                    }
                    if (this.RadioButtonNumber.Visible && !this.RadioButtonNumber.Checked)
                    {
                        this.RadioButtonNumber.Checked = true;
                    }

                    this.m_data = this.NumericUpDownWithCancelNumber.Value;
                }
                finally
                {
                    this.m_updating--;
                }
            }
        }

        /// <summary>
        ///   Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        ///   true if managed resources should be disposed; otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///   Defines the container containing auto generated designer stuff.
        /// </summary>
        private IContainer components;

        /// <summary>
        ///   Defines the main layout panel.
        /// </summary>
        private TableLayoutPanel TableLayoutPanelMain;

        /// <summary>
        ///   Defines the first radio button.
        /// </summary>
        private RadioButton RadioButton1;

        /// <summary>
        ///   Defines the second radio button.
        /// </summary>
        private RadioButton RadioButton2;

        /// <summary>
        ///   Defines the third radio button.
        /// </summary>
        private RadioButton RadioButton3;

        /// <summary>
        ///   Defines the fourth radio button.
        /// </summary>
        private RadioButton RadioButton4;

        /// <summary>
        ///   Defines the fifth radio button.
        /// </summary>
        private RadioButton RadioButton5;

        /// <summary>
        ///   Defines the sixth radio button.
        /// </summary>
        private RadioButton RadioButton6;

        /// <summary>
        ///   Defines the seventh radio button.
        /// </summary>
        private RadioButton RadioButton7;

        /// <summary>
        ///   Defines the eighth radio button.
        /// </summary>
        private RadioButton RadioButton8;

        /// <summary>
        ///   Defines the ninth radio button.
        /// </summary>
        private RadioButton RadioButton9;

        /// <summary>
        ///   Defines the radio button for selecting the input of a numeric value.
        /// </summary>
        private RadioButton RadioButtonNumber;

        /// <summary>
        ///   Defines the numeric control for inputing a numeric value.
        /// </summary>
        private NumericUpDownWithCancel NumericUpDownWithCancelNumber;

        /// <summary>
        ///   Defines the label for a given unit.
        /// </summary>
        private Label LabelUnit;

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
            this.NumericUpDownWithCancelNumber = new Brimerel.MethodEditor.Framework.PropertyGrids.NumericUpDownWithCancel();
            this.LabelUnit = new System.Windows.Forms.Label();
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
            this.TableLayoutPanelMain.Controls.Add(this.LabelUnit, 2, 9);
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
            this.TableLayoutPanelMain.Size = new System.Drawing.Size(467, 300);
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
            this.RadioButtonNumber.Location = new System.Drawing.Point(2, 185);
            this.RadioButtonNumber.Margin = new System.Windows.Forms.Padding(0, 3, 6, 0);
            this.RadioButtonNumber.Name = "RadioButtonNumber";
            this.RadioButtonNumber.Size = new System.Drawing.Size(14, 13);
            this.RadioButtonNumber.TabIndex = 9;
            this.RadioButtonNumber.UseVisualStyleBackColor = true;
            this.RadioButtonNumber.Click += new System.EventHandler(this.RadioButtonNumber_Click);
            this.RadioButtonNumber.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.RadioButtonNumber_KeyPress);
            this.RadioButtonNumber.MouseClick += new System.Windows.Forms.MouseEventHandler(this.RadioButtonNumber_MouseClick);
            // 
            // NumericUpDownWithCancelNumber
            // 
            this.NumericUpDownWithCancelNumber.AutoSize = true;
            this.NumericUpDownWithCancelNumber.Dock = System.Windows.Forms.DockStyle.Top;
            this.NumericUpDownWithCancelNumber.Location = new System.Drawing.Point(22, 182);
            this.NumericUpDownWithCancelNumber.Margin = new System.Windows.Forms.Padding(0);
            this.NumericUpDownWithCancelNumber.MinimumIncrement = null;
            this.NumericUpDownWithCancelNumber.Name = "NumericUpDownWithCancelNumber";
            this.NumericUpDownWithCancelNumber.Size = new System.Drawing.Size(424, 20);
            this.NumericUpDownWithCancelNumber.TabIndex = 10;
            this.NumericUpDownWithCancelNumber.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.NumericUpDownWithCancelNumber.ValueChanged += new System.EventHandler(this.NumericUpDownWithCancelNumber_ValueChanged);
            this.NumericUpDownWithCancelNumber.Click += new System.EventHandler(this.NumericEdit_Click);
            this.NumericUpDownWithCancelNumber.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumericUpDownWithCancelNumber_KeyDown);
            this.NumericUpDownWithCancelNumber.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.NumericEdit_PreviewKeyDown);
            // 
            // LabelUnit
            // 
            this.LabelUnit.AutoSize = true;
            this.LabelUnit.Location = new System.Drawing.Point(452, 184);
            this.LabelUnit.Margin = new System.Windows.Forms.Padding(6, 2, 0, 0);
            this.LabelUnit.Name = "LabelUnit";
            this.LabelUnit.Size = new System.Drawing.Size(13, 13);
            this.LabelUnit.TabIndex = 11;
            this.LabelUnit.Text = "?";
            // 
            // NumericTypeEditorUi
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.TableLayoutPanelMain);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "NumericTypeEditorUi";
            this.Size = new System.Drawing.Size(467, 300);
            this.TableLayoutPanelMain.ResumeLayout(false);
            this.TableLayoutPanelMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.NumericUpDownWithCancelNumber)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
