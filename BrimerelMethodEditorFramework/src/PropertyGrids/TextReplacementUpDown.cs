/*
 * Numeric spinner whose values can be shown and typed as replacement text, using the replacement
 * list in both directions: typed text to a number when parsing edits, and the number back to text
 * when redrawing. Pending edits are parsed before each step or validation.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Brimerel.MethodEditor.Link.PropertyGrids;

namespace Brimerel.MethodEditor.Framework.PropertyGrids
{
    public class TextReplacementUpDown : NumericUpDown
    {
        public TextReplacementUpDown()
        {
            InitializeComponent();
            InterceptArrowKeys = true;
        }

        /// <summary>
        /// When set and the value sits at Minimum, the up button steps by this amount instead of
        /// Increment.
        /// </summary>
        public decimal? MinimumIncrement { get; set; }

        private IList<IValueReplacement> m_replacementList;

        internal IList<IValueReplacement> ReplacementList
        {
        get { return m_replacementList; }
        set { m_replacementList = value; }
        }

        protected void ParseInfinityEditText()
        {
            if(UserEdit)
            {
                // A match here sets Value directly and skips ParseEditText, which handles only
                // numeric text.
                var ret = Implementation.ValueReplacement.Get(ReplacementList, Text, 1M);

                if(ret.HasValue)
                {
                    Value = ret.Value;
                    UserEdit = false;
            
                    return;
                }
            }

            ParseEditText();
        }

        protected override void UpdateEditText()
        {
            bool isInfinity;
            var textValue = Implementation.ValueReplacement.Get(ReplacementList, Value, out isInfinity);

            if(textValue != null)
            {
                // ChangingText marks this text change as programmatic, so it isn't taken as a user
                // edit.
                ChangingText = true;
                Text = textValue;
                ChangingText = false;
            }

            else
            {
                base.UpdateEditText();
            }
        }

        public override void UpButton()
        {
            if(UserEdit)
            {
                ParseInfinityEditText();
            }

            var inc = Increment;

            // With Minimum 0, Increment 10 and MinimumIncrement 1, the first up step goes 0 to 1
            // and the next goes to 11.
            if((Value == Minimum) && (MinimumIncrement.HasValue))
            {
                Increment = MinimumIncrement.Value;
            }

            base.UpButton();
            // Restores the normal step for later clicks.
            Increment = inc;
        }

        public override void DownButton()
        {
            if(UserEdit)
            {
                ParseInfinityEditText();
            }

            base.DownButton();
        }

        protected override void ValidateEditText()
        {
            ParseInfinityEditText();
            // Redraws so a matched value shows its replacement text again.
            UpdateEditText();
        }

        protected override void Dispose(bool disposing)
        {
            if((disposing) && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private IContainer components;

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
