/*
 * Holds a width and height as decimals that can be changed after creation. Internal constructors
 * build a span from another span, from decimals, or from a System.Drawing Size or SizeF. The span
 * converts back to an integer Size by rounding each side, or to a SizeF. Add sums two spans side
 * by side.
 */
using System;
using System.Globalization;
using System.Text;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Framework.Implementation
{
    public class Span : ISpan, ICloneable
    {
        internal Span()
        {
        }

        /// <summary>
        /// Copies the two decimal values once, so later changes to the source span do not reach
        /// this one.
        /// </summary>
        internal Span(ISpan span)
        {
            m_width = span.Width;
            m_height = span.Height;
        }

        internal Span(decimal width, decimal height)
        {
            m_width = width;
            m_height = height;
        }

        internal Span(System.Drawing.Size size)
        {
            m_width = size.Width;
            m_height = size.Height;
        }

        /// <summary>
        /// The explicit float-to-decimal cast throws OverflowException for NaN, infinity, or values
        /// outside the decimal range.
        /// </summary>
        internal Span(System.Drawing.SizeF size)
        {
            m_width = (decimal) size.Width;
            m_height = (decimal) size.Height;
        }

        /// <summary>
        /// Returns a separate Span with equal sides, typed as ISpan; the ICloneable version below
        /// forwards here.
        /// </summary>
        public ISpan Clone()
        {
            return new Span(Width, Height);
        }

        #region ICloneable members

        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion

        #region ISpan members

        public decimal Width
        {
            get
            {
                return m_width;
            }
            set
            {
                m_width = value;
            }
        }

        public decimal Height
        {
            get
            {
                return m_height;
            }
            set
            {
                m_height = value;
            }
        }

        #endregion

        /// <summary>
        /// Rounds halves away from zero, so 2.5 becomes 3, -2.5 becomes -3 and 2.4 becomes 2. The
        /// int cast throws OverflowException when a side is beyond the int range.
        /// </summary>
        public System.Drawing.Size Round()
        {
            return new System.Drawing.Size((int) Math.Round(Width, MidpointRounding.AwayFromZero),
                                           (int) Math.Round(Height, MidpointRounding.AwayFromZero));
        }

        /// <summary>
        /// The format keeps at least one integer digit and up to 29 fractional digits without
        /// trailing zeros, so 1.50 prints as "1.5" with the current culture's decimal separator.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            
            sb.Append("{Span: Width=" +
                      Width.ToString("0.#############################", NumberFormatInfo.CurrentInfo));
            sb.Append(", Height=" +
                      Height.ToString("0.#############################", NumberFormatInfo.CurrentInfo));
            sb.Append("}");

            return sb.ToString();
        }

        /// <summary>
        /// Float keeps only about seven significant digits, so precise decimal sides can lose
        /// detail here.
        /// </summary>
        public System.Drawing.SizeF ToSizeF()
        {
            return new System.Drawing.SizeF((float) (float) Width, (float) (float) Height);
        }

        /// <summary>
        /// Sums side by side, so (1, 2) plus (3.5, 4) gives (4.5, 6).
        /// </summary>
        public static Span Add(ISpan spanA, ISpan spanB)
        {
            return new Span(spanA.Width + spanB.Width, spanA.Height + spanB.Height);
        }

        public static explicit operator System.Drawing.Size(Span span)
        {
            return span.Round();
        }

        #region private fields

        private decimal m_width;
        private decimal m_height;

        #endregion
    }
}
