// NumericSelectionAttribute: one named value that a numeric property offers for selection.
using System;
using System.Globalization;

namespace Brimerel.MethodEditor.Link.PropertyGrids
{
    /// <summary>
    /// Offers one value of a numeric property under a text. The text is a format in which {0}
    /// stands for the value and {1} for the unit. With If the entry is offered only while the
    /// named bool property of the container is true, or, with To and Rel as well, while If Rel To
    /// holds, each side being a number or a numeric property of the container.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public sealed class NumericSelectionAttribute : Attribute
    {
        private readonly decimal? m_value;
        private readonly string m_text;
        private string m_selectionText;
        private string m_unit = "";
        private string m_bound;
        private bool m_acceptedNumerically;
        private string m_if;
        private string m_to;
        private ShowIfComparison? m_rel;

        /// <param name="value">The value in invariant notation; null or empty for an entry without a value.</param>
        /// <param name="text">The format of the text shown for the value.</param>
        public NumericSelectionAttribute(string value, string text)
        {
            if (!string.IsNullOrEmpty(value))
            {
                m_value = decimal.Parse(value, NumberStyles.Float, NumberFormatInfo.InvariantInfo);
            }
            m_text = text;
        }

        /// <param name="value">The value.</param>
        /// <param name="text">The format of the text shown for the value.</param>
        public NumericSelectionAttribute(long value, string text)
        {
            m_value = value;
            m_text = text;
        }

        public decimal? Value
        {
            get { return m_value; }
        }

        /// <summary>
        /// The text shown for the value in the grid, with value and unit filled in.
        /// </summary>
        public string Text
        {
            get { return m_text == null ? null : string.Format(CultureInfo.CurrentCulture, m_text, m_value, m_unit); }
        }

        /// <summary>
        /// The text shown in list boxes; the Text unless set.
        /// </summary>
        public string SelectionText
        {
            get { return m_selectionText ?? Text; }
            set { m_selectionText = value; }
        }

        /// <summary>
        /// The unit that may follow a typed number; empty unless set.
        /// </summary>
        public string Unit
        {
            get { return m_unit; }
            set { m_unit = value ?? ""; }
        }

        /// <summary>
        /// The number (invariant notation) up to which a typed value goes to this entry rather
        /// than to the next higher one; null for the midpoint.
        /// </summary>
        public string Bound
        {
            get { return m_bound; }
            set { m_bound = value; }
        }

        /// <summary>
        /// Other numbers may be typed besides the offered values.
        /// </summary>
        public bool AcceptedNumerically
        {
            get { return m_acceptedNumerically; }
            set { m_acceptedNumerically = value; }
        }

        /// <summary>
        /// The bool property of the container, or with a relation its left side.
        /// </summary>
        public string If
        {
            get { return m_if; }
            set { m_if = value; }
        }

        /// <summary>
        /// The right side of the relation.
        /// </summary>
        public string To
        {
            get { return m_to; }
            set { m_to = value; }
        }

        /// <summary>
        /// The relation between If and To.
        /// </summary>
        public ShowIfComparison Rel
        {
            get { return m_rel.GetValueOrDefault(); }
            set { m_rel = value; }
        }

        /// <summary>
        /// A condition is given.
        /// </summary>
        public bool PresentConditionalExpression
        {
            get { return !string.IsNullOrEmpty(m_if); }
        }

        /// <summary>
        /// The condition is a relation, with both To and Rel given.
        /// </summary>
        public bool PresentRelation
        {
            get { return !string.IsNullOrEmpty(m_to) && m_rel.HasValue; }
        }

        /// <summary>
        /// To or Rel is given without the rest of a relation.
        /// </summary>
        public bool InvalidConditionalExpression
        {
            get { return (!string.IsNullOrEmpty(m_to) || m_rel.HasValue) && !(PresentConditionalExpression && PresentRelation); }
        }
    }
}
