/*
 * Pairs a decimal value with a unit string and compares, hashes and prints the two together. The
 * Set overloads copy in values from another number, a UI number or raw parts, and raise Changed
 * only when the number or unit differs from before. The Number and Unit setters assign without
 * raising Changed.
 */
namespace Brimerel.MethodEditor.Framework.Implementation
{
    using Brimerel.MethodEditor.Link.Toolbox;
    using Brimerel.MethodEditor.Link.Data;
    using System;
    using System.Text;

    internal class NumberWithUnit : INumberWithUnit, IChanged, IEquatable<INumberWithUnit>
    {
        private decimal m_number;
        private string m_unit;
        public event EventHandler Changed;

        internal NumberWithUnit(Brimerel.MethodEditor.Link.PropertyGrids.IUiNumberWithUnit reference) { m_number = reference.Number; m_unit = reference.Unit; }
        /// <summary>
        /// The double is cast to decimal, which throws OverflowException for NaN, infinity or
        /// values outside decimal's range.
        /// </summary>
        public NumberWithUnit(double number, string unit) { m_number = (decimal)number; m_unit = unit;}
        public NumberWithUnit(INumberWithUnit reference) { m_number = reference.Number; m_unit = reference.Unit; }
        public NumberWithUnit(decimal number, string unit) { m_number = number; m_unit = unit; }

        // Warning this is not really a clone, it fills the current instance with values!
        public void Set(INumberWithUnit reference)
        {
            // The old values are kept so Changed fires only on a real change; setting 1.5 "mm"
            // over 1.5 "mm" raises nothing.
            var n = Number; var u = Unit;
            m_number = reference.Number; m_unit = reference.Unit;

            if (Changed != null)
            {
                if (Number != n || Unit != u)
                    Changed(this, EventArgs.Empty); 
            }
        }

        public void Set(Brimerel.MethodEditor.Link.PropertyGrids.IUiNumberWithUnit reference)
        {
            var n = Number; var u = Unit;
            m_number = reference.Number; m_unit = reference.Unit;
            if (Changed != null)
            {
                if (Number != n || Unit != u)
                    Changed(this, EventArgs.Empty);
            }
        }

        public void Set(decimal number, string unit)
        {
            var n = Number; var u = Unit;
            m_number = number; m_unit = unit;
            if (Changed != null)
            {
                if (Number != n || Unit != u)
                    Changed(this, EventArgs.Empty);
            }
        }

        public decimal Number { get { return m_number; } set { m_number = value; } }
        public string Unit { get { return m_unit; } set { m_unit = value; } }
        /// <summary>
        /// The float and double views convert from decimal and may lose precision for long
        /// fractional parts.
        /// </summary>
        public float NumberF { get { return (float)m_number; } }
        public double NumberD { get { return (double)m_number; } }

        bool IEquatable<INumberWithUnit>.Equals(INumberWithUnit other)
        {
            if (other == null)
                return false;

            // Decimal equality ignores scale, so 1.0 and 1.00 with the same unit are equal. Unit
            // comparison is ordinal and case-sensitive.
            return this.Number == other.Number && this.Unit == other.Unit;
        }

        public bool Equals(INumberWithUnit other)
        {
            if (other == null)
                return false;

            return this.Number == other.Number && Unit == other.Unit;
        }

        public override bool Equals(object obj)
        {
            var other = (obj as INumberWithUnit);
            if (other == null)
                return false;

            return Equals(other);
        }

        public override int GetHashCode()
        {
            return Number.GetHashCode() ^ Unit.GetHashCode();
        }

        public override string ToString()
        {
            var s = new StringBuilder(30);
            // Up to 29 fraction digits are shown with trailing zeros dropped, using the current
            // culture's decimal separator, and the unit follows with no space, so 2.50 and "mm"
            // give "2.5mm".
            s.Append(Number.ToString("0.#############################", System.Globalization.NumberFormatInfo.CurrentInfo));
            s.Append(Unit);

            return s.ToString();
        }
    }
}
