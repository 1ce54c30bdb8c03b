using System.Text;
using System.Drawing;
using System.Windows;
using System;

using TE = Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Framework.Implementation
{
    /// <summary>
    /// This class provides an implementation of the IPosition interface.
    /// </summary>
    internal class Position : TE.IPosition, ICloneable
    {
        #region Fields

        /// <summary>
        /// Nothing keeps these within int or float range, so Round and ToPointF can fail or lose
        /// precision for large or finely scaled values.
        /// </summary>
        private Decimal m_x;
        private Decimal m_y;

        #endregion

        #region Constructors

        /// <summary>
        /// Internal constructor
        /// </summary>
        internal Position()
        {
            m_x = 0;
            m_y = 0;  
        }

        /// <summary>
        /// Internal constructor
        /// </summary>
        internal Position(Decimal x, Decimal y)
        {
            m_x = x;
            m_y = y;
        }

        /// <summary>
        /// Internal constructor
        /// </summary>
        internal Position(System.Windows.Point point)
        {
            // Converting a double to decimal throws OverflowException for NaN, infinity or
            // magnitudes beyond the decimal range.
            m_x = (decimal)point.X;
            m_y = (decimal)point.Y;
        }

        /// <summary>
        /// Internal constructor
        /// </summary>
        internal Position(TE.IPosition point)
        {
            m_x = point.X;
            m_y = point.Y;
        }

        /// <summary>
        /// Internal constructor
        /// </summary>
        internal Position(System.Drawing.Point point)
        {
            m_x = (decimal)point.X;
            m_y = (decimal)point.Y;
        }

        /// <summary>
        /// Internal constructor
        /// </summary>
        internal Position(PointF point)
        {
            m_x = (decimal)point.X;
            m_y = (decimal)point.Y;
        }

        #endregion

        #region Methods

        /// <summary>
        /// This method clones the object.
        /// </summary>
        public TE.IPosition Clone()
        {
            // The copy holds its own X and Y, so later changes to either object do not affect the
            // other.
            return new Position(X, Y);
        }

        /// <summary>
        /// Explicitly implement IClonable not IPosition.Clone
        /// </summary>
        object ICloneable.Clone()
        {
            // Implemented explicitly so that ICloneable callers get an object, while direct
            // callers get the typed IPosition.
            return Clone();
        }

        /// <summary>
        /// Representation of X, Y in a readable
        /// format.
        /// </summary>
        public override String ToString()
        {
            StringBuilder name = new StringBuilder();

            // The format prints up to 28 decimal places and drops trailing zeros, so 1.50 prints
            // as "1.5", using the current culture's decimal separator.
            name.Append("{Position: X=" + X.ToString("0.#############################", System.Globalization.NumberFormatInfo.CurrentInfo));
            name.Append(", Y=" + Y.ToString("0.#############################", System.Globalization.NumberFormatInfo.CurrentInfo));
            name.Append("}");

            return name.ToString();
        }

        #endregion

        #region IPosition Members

        /// <summary>
        /// Property defining X-axis of the position
        /// </summary>
        public decimal X
        {
            set
            {
                m_x = value;
            }
            get
            {

                return m_x;
            }
        }

        /// <summary>
        /// Property defining Y-axis of the position
        /// </summary>
        public decimal Y
        {
            set
            {
                m_y = value;
            }
            get
            {

                return m_y;
            }
        }

        /// <summary>
        /// Rounds the decimal X and Y points to an Int32 and returns a Point.
        /// </summary>
        public System.Drawing.Point Round()
        {
            // AwayFromZero rounds 2.5 to 3 and -2.5 to -3, where the default rounding would give 2
            // and -2. The cast throws OverflowException outside the int range.
            return new System.Drawing.Point((int) System.Math.Round(X, MidpointRounding.AwayFromZero),
                             (int) System.Math.Round(Y, MidpointRounding.AwayFromZero));
        }


        public PointF ToPointF()
        {
            // float keeps only about seven significant digits, so 12345.678 may come back slightly
            // changed.
            return new PointF((float) X, (float) Y);
        }

        #endregion
    }
}
