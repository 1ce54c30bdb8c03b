/*
 * Mutable pair of a decimal number and a unit string with value equality on both parts and a
 * Changed event. The three Set overloads remember the old pair, copy the new one in and raise
 * Changed only when a handler is attached and the number or the unit actually differs. The Number
 * and Unit property setters change the fields without raising Changed. ToString prints the number
 * without trailing zeros, followed directly by the unit.
 */
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using System;
using System.Linq;
using System.Text;
using System.Globalization;

namespace Brimerel.MethodEditor.Generic
{
    public class NumberWithUnit : INumberWithUnit, IChanged, IEquatable<INumberWithUnit>
    {
        private decimal m_number;
        private string m_unit;

        public event EventHandler Changed;

        internal NumberWithUnit(IUiNumberWithUnit reference)
        {
            m_number = reference.Number;
            m_unit = reference.Unit;
        }

        /// <summary>
        /// The explicit double-to-decimal cast throws OverflowException for NaN, infinity or
        /// magnitudes beyond decimal's range.
        /// </summary>
        public NumberWithUnit(double number, string unit)
        {
            m_number = (decimal)number;
            m_unit = unit;
        }

        public NumberWithUnit(INumberWithUnit reference)
        {
            m_number = reference.Number;
            m_unit = reference.Unit;
        }

        public NumberWithUnit(decimal number, string unit)
        {
            m_number = number;
            m_unit = unit;
        }

        public void Set(INumberWithUnit reference)
        {
            decimal number = this.Number;
            string unit = this.Unit;

            m_number = reference.Number;
            m_unit = reference.Unit;

            // Comparing after the assignment keeps the event quiet for no-op writes: setting 5
            // "ppm" over 5 "ppm" raises nothing, while 5 "mmu" raises Changed once.
            if (Changed != null)
            {
                if (Number != number || Unit != unit)
                {
                    Changed(this, EventArgs.Empty);
                }
            }
        }

        public void Set(IUiNumberWithUnit reference)
        {
            decimal number = this.Number;
            string unit = this.Unit;

            m_number = reference.Number;
            m_unit = reference.Unit;

            if (Changed != null)
            {
                if (Number != number || Unit != unit)
                {
                    Changed(this, EventArgs.Empty);
                }
            }
        }

        public void Set(decimal number, string unit)
        {
            decimal n = this.Number;
            string u = this.Unit;

            m_number = number;
            m_unit = unit;

            if (Changed != null)
            {
                if (Number != n || Unit != u)
                {
                    Changed(this, EventArgs.Empty);
                }
            }
        }

        public decimal Number
        {
            get { return m_number; }
            // Writing here does not raise Changed; use one of the Set overloads when listeners
            // must be told.
            set { m_number = value; }
        }

        public string Unit
        {
            get { return m_unit; }
            set { m_unit = value; }
        }

        /// <summary>
        /// NumberF and NumberD are lossy views; float keeps only about seven significant digits of
        /// the decimal.
        /// </summary>
        public float NumberF { get { return (float)m_number; } }
        public double NumberD { get { return (double)m_number; } }

        bool IEquatable<INumberWithUnit>.Equals(INumberWithUnit other)
        {
            if (other == null)
            {
                return false;
            }

            // Unit text is compared exactly, so 5 "ppm" differs from 5 "PPM"; decimal comparison
            // ignores scale, so 1.0 equals 1.00.
            return Number == other.Number && Unit == other.Unit;
        }

        public bool Equals(NumberWithUnit other)
        {
            if (other == null)
            {
                return false;
            }

            return Number == other.Number && Unit == other.Unit;
        }

        public override bool Equals(object obj)
        {
            // Accepts any INumberWithUnit implementation, not only NumberWithUnit; objects of
            // other types compare unequal.
            INumberWithUnit other = obj as INumberWithUnit;
            if (other != null)
            {
                return ((IEquatable<INumberWithUnit>)this).Equals(other);
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Decimal hashing gives equal values such as 1.0 and 1.00 the same hash, which matches
            // Equals; Unit must not be null here or the call throws.
            return Number.GetHashCode() ^ Unit.GetHashCode();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(30);
            // Up to 29 optional decimals covers every scale a decimal can hold, so nothing is
            // rounded, and trailing zeros are dropped: 2.500 with "ppm" prints "2.5ppm" in a
            // culture whose separator is a point.
            sb.Append(Number.ToString("0.#############################", NumberFormatInfo.CurrentInfo));
            sb.Append(Unit);
            return sb.ToString();
        }
    }
}
