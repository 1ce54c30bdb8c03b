/*
 * Numeric up-down for property grids that adds an exponential display mode, replacement texts for
 * special values and Escape detection. Settings come from a NumericCheckAttributeBroker or from
 * SetFrom. Either way, NumericTypeConverter.GetFormat reduces the format to a format string, an
 * optional count of exponential digits and a keep-domain flag. With exponential digits set, this
 * class parses typed text, formats the value and steps it by one unit of the last mantissa digit
 * shown; otherwise the base class does this. Typed text is parsed before each step or reformat so
 * the step starts from it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace Brimerel.MethodEditor.Framework.PropertyGrids
{
	#region Using directives.
	using Implementation;
	using Link.PropertyGrids;
	#endregion

	public class NumericUpDownWithCancel: TextReplacementUpDown
    {
        #region Private member variables.
        private string m_format;
        /// <summary>
        /// Null leaves parsing, formatting and stepping to the base class. A value switches on
        /// exponential handling and gives the number of mantissa digits after the point.
        /// </summary>
        private int? m_exponentialDigits;
        /// <summary>
        /// When set, exponential steps never drop below 1; see SetIncrementForExponentials.
        /// </summary>
        private bool m_keepDomain;
        private IContainer components;
        #endregion

        public NumericUpDownWithCancel(NumericCheckAttributeBroker broker)
        {
            m_format = NumericTypeConverter.GetFormat(broker, out m_exponentialDigits, out m_keepDomain);

            Minimum = broker.Minimum;
			Maximum = broker.Maximum;
			Increment = broker.Increment;
            MinimumIncrement = broker.MinimumIncrement;
            DecimalPlaces = broker.FractionalDigits;

            // Replacements for the general, minimum and maximum cases are merged into one list,
            // used both to show text and to parse it.
            ReplacementList = ValueReplacement.Merge(broker.Substitutes, broker.MinimumSubstitutes, broker.MaximumSubstitutes);
		}

        public NumericUpDownWithCancel()
        {
        }

        #region Configuration handling from designer

        internal void SetFrom(UiNumberWithUnitDefinition definition)
        {
            // format decoding


            int? exponentialDigits;		
            bool keepDomain;			
            string format = NumericTypeConverter.GetFormat(definition.Format, definition.FractionalDigits, out exponentialDigits, out keepDomain);

            // apply others
            SetFrom(format, exponentialDigits, keepDomain,
                 definition.Minimum, definition.Maximum,
                 definition.Increment, definition.MinimumIncrement, definition.FractionalDigits, definition.Substitutes);

            UpdateEditText();
        }

        /// <summary>
        /// set configuration settings
        /// </summary>
        internal void SetFrom(string format, int? exponentialDigits, bool keepDomain, decimal minimum, decimal maximum, decimal increment, decimal minimumIncrement, int fractionalDigits, IList<IValueReplacement> replacementList)
        {
            m_format = format;
            m_exponentialDigits = exponentialDigits;
            m_keepDomain = keepDomain;
            Minimum = minimum;
            Maximum = maximum;
            Increment = increment;
            MinimumIncrement = minimumIncrement;
            DecimalPlaces = fractionalDigits;

            ReplacementList = replacementList;

            // Refreshes the text at once so a new format or new replacements show without a value
            // change.
            UpdateEditText();
        }
        #endregion

        public bool Canceled { get; private set; }

        protected override bool ProcessDialogKey(Keys keyData)
		{
            var esc = (keyData & Keys.KeyCode) == Keys.Escape;
            bool returnValue = base.ProcessDialogKey(keyData);

            // Canceled is true only after an Escape that the base handled.
            Canceled = esc && returnValue;
            return returnValue;
        }

        protected override void UpdateEditText()
		{
            if (m_exponentialDigits.HasValue)
            {
                // Pending typed text is parsed first, so the shown text reflects it, or reverts to
                // the current value when it cannot be parsed.
                if (UserEdit)
                {
                    ParseExponentialEditText();
                }

                bool hitReplacement;
                string text = ValueReplacement.Get(ReplacementList, this.Value, out hitReplacement);

                // A replacement text for the current value takes precedence over numeric
                // formatting.
                if (text != null)
                {
                    // ChangingText marks the assignment as programmatic, so it is not taken for a
                    // user edit.
                    ChangingText = true;
                    Text = text;
                    ChangingText = false;
                }
                else
                {
                    ChangingText = true;
                    text = Value.ToString(m_format, NumberFormatInfo.CurrentInfo);
                    // A zero exponent is dropped, so 1.50E0 is shown as 1.50 while 1.50E3 stays as
                    // it is.
                    if (text.EndsWith("E0", StringComparison.InvariantCultureIgnoreCase))
                    {
                        text = text.Substring(0, text.Length - 2);
                    }
                    Text = text;
                    ChangingText = false;
                }
            }
            else
            {
                base.UpdateEditText();
            }
        }

        /// <summary>
        /// Validates the current content of the editing line.
        /// Exponential formats are parsed here, other formats are checked for infinity support.
        /// </summary>
        /// <remarks>Text that cannot be parsed is discarded and the current value is kept.</remarks>
        private void ParseExponentialEditText()
        {
            if (m_exponentialDigits.HasValue)
            {
                if (UserEdit)
                {
                    // A replacement text typed by the user maps back to its number. If that number
                    // lies outside Minimum to Maximum it is ignored and the current value stays.
                    decimal? temp = ValueReplacement.Get(ReplacementList, Text, 1);

                    if (temp != null)
                    {
                        if (temp.Value >= Minimum && temp.Value <= Maximum)                        
                            Value = temp.Value;

                        UserEdit = false;
                        return;
                    }
                }

                decimal value;
                if (!decimal.TryParse(Text, NumberStyles.Float,
                    NumberFormatInfo.CurrentInfo, out value))
                {
                    // Unparsable text is dropped, so the last valid value is shown again.
                    UserEdit = false;
                    return;
                }
                // Out-of-range numbers are clamped rather than rejected, so "2e3" with Maximum 100
                // sets 100.
                value = Math.Min(Maximum, Math.Max(Minimum, value));
                Value = value;
                UserEdit = false;
            }
            else
            {
                ParseInfinityEditText();
            }
        }

        /// <summary>
        /// Sets Increment to one unit of the last mantissa digit that m_format shows. m_format must
        /// produce an exponent and, when m_exponentialDigits is above zero, a fractional mantissa.
        /// With two digits and value 1500 (1.50E3), exponent 3 gives 3 - 2 = 1, so Increment is 10.
        /// Stepping down from an exact power such as 1.00E3 subtracts one more, giving an increment
        /// of 1 and so 999 (9.99E2) instead of 990.
        /// </summary>
        private void SetIncrementForExponentials(decimal value, bool down)
        {
            if (!m_exponentialDigits.HasValue)
                return;

            string[] parts = value.ToString(m_format, NumberFormatInfo.InvariantInfo).Split(new char[] { 'e', 'E' });

            int exp = int.Parse(parts[1], NumberStyles.Integer, NumberFormatInfo.InvariantInfo);
            parts = parts[0].Split(new char[] { '.' });
            string intPart = parts[0];
            string mantTrail = "";
            if (m_exponentialDigits.Value > 0)
            {
                mantTrail = parts[1];
            }

            int add = 0;

            if (down && mantTrail.Trim(new char[] { '0' }) == "" && intPart == "1")
            {
                add = -1;
            }

            exp = exp - m_exponentialDigits.Value + add;

            // With keepDomain set, any exponent of zero or below steps by 1 instead of by a
            // fraction.
            if (exp <= 0 && m_keepDomain)
            {
                Increment = 1;
                return;
            }

            // The power of ten is built as text and parsed, which keeps it an exact decimal.
            string newIncrement = string.Format(NumberFormatInfo.InvariantInfo, "1e{0}", exp);

            Increment = decimal.Parse(newIncrement, NumberStyles.Float, NumberFormatInfo.InvariantInfo);
        }

        public override void UpButton()
		{
            // Typed text is parsed first so the step starts from it; unparsable text is discarded.
            if (UserEdit)
            {
                ParseExponentialEditText();
            }

            if (m_exponentialDigits.HasValue)
            {
                decimal old_value = Value;
                SetIncrementForExponentials(old_value, false);
                // Decimal addition throws OverflowException near the type's limits, and the value
                // then goes to Maximum.
                try
                {
                    old_value = Math.Min(Maximum, old_value + Increment);
                }
                catch
                {
                    old_value = Maximum;
                }
                Value = old_value;
            }
            else
            {
                base.UpButton();
            }
        }

		public override void DownButton()
		{
            if (UserEdit)
            {
                ParseExponentialEditText();
            }

            if (m_exponentialDigits.HasValue)
            {
                decimal old_value = Value;
                SetIncrementForExponentials(old_value, true);
                // Same scheme as UpButton, clamped to Minimum and falling back to Minimum on
                // overflow.
                try
                {
                    old_value = Math.Max(Minimum, old_value - Increment);
                }
                catch
                {
                    old_value = Minimum;
                }
                Value = old_value;
            }
            else
            {
                base.DownButton();
            }
        }

        protected override void OnTextBoxKeyPress(object source, KeyPressEventArgs e)
		{
            if (m_exponentialDigits.HasValue)
            {
                // check for e/E whether the first one is entered
                TextBox text = source as TextBox;
                // The first e or E typed returns before the base key handling, so the base never
                // sees it. Once the text already holds an e, further ones go to the base handler.
                if (e.KeyChar == 'e' || e.KeyChar == 'E')
                {
                    if (text != null)
                    {
                        if (text.Text.IndexOf("e", StringComparison.InvariantCultureIgnoreCase) < 0)
                            return;
                    }
                }
            }
            base.OnTextBoxKeyPress(source, e);
        }

		protected override void ValidateEditText()
		{
            // Parses the typed text and then reformats it; unparsable text reverts to the
            // current value.
            ParseExponentialEditText();
            UpdateEditText();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
   }
}
