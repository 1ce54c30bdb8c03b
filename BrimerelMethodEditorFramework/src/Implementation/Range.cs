using System;
using System.Text;

using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using System.Drawing;
using Brimerel.MethodEditor.Link.PropertyGrids;

namespace Brimerel.MethodEditor.Framework.Implementation
{
    /// <summary>
    /// Represents a mathematical interval.
    /// </summary>
    public class Range : IRange, IChanged, IEquatable<IRange>
    {
        /// <summary>
        /// Start may be greater than End. Reverse, Gap and Intersection build such reversed ranges
        /// on purpose to signal "no overlap".
        /// </summary>
        private Decimal m_start;
        private Decimal m_end;

        /// <summary>
        /// This event is fired every time something inside of this class is changed.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Creates a range from a start and end, double input.
        /// </summary>
        /// <param name="start">the start of the range to me made.</param>
        /// <param name="end">the end of the range to me made.</param>
        public Range(double start, double end)
        {
            // Throws OverflowException for NaN, infinity or values outside the decimal range.
            m_start = (decimal) start;
            m_end = (decimal) end;
        }

        /// <summary>
        /// Creates a range from an existing range.
        /// </summary>
        /// <param name="reference">The range to copy start and end values from.</param>
        public Range(IRange reference)
        {
            m_start = reference.Start;
            m_end = reference.End;
        }

        /// <summary>
        /// Creates a range from a start and end, decimal input.
        /// </summary>
        /// <param name="start">the start of the range to me made.</param>
        /// <param name="end">the end of the range to me made.</param>
        public Range(decimal start, decimal end)
        {
            m_start = start;
            m_end = end;
        }

        /// <summary>
        /// Set a range based on a UiRange reference.
        /// </summary>
        public void Set(IUiRange reference)
        {
            // The old values are captured first so that Changed fires only on a real change, and
            // at most once even when both ends move.
            decimal start = Start;
            decimal end = End;

            m_start = reference.Low;
            m_end = reference.High;

            // With no subscribers the new values are still stored; only the notification is
            // skipped.
            if (Changed != null)
            {
                if ((Start != start) || (End != end))
                {
                    Changed(this,EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Set a range based on a range reference.
        /// </summary>
        public void Set(IRange reference)
        {
            decimal start = Start;
            decimal end = End;

            m_start = reference.Start;
            m_end = reference.End;

            if (Changed != null)
            {
                if ((Start != start) || (End != end))
                {
                    Changed(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Sets a range based on start and end decimal input.
        /// </summary>
        /// <param name="start">the start of the range to me made.</param>
        /// <param name="end">the end of the range to me made.</param>
        public void Set(decimal start, decimal end)
        {
            decimal _start = Start;
            decimal _end = End;

            m_start = start;
            m_end = end;

            if (Changed != null)
            {
                if ((Start != _start) || (End != _end))
                {
                    Changed(this,EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Set a range based on start and end double input.
        /// </summary>
        /// <param name="start">the start of the range to me made.</param>
        /// <param name="end">the end of the range to me made.</param>
        public void Set(double start, double end)
        {
            // Routed through the decimal overload so the change check and the event are shared.
            Set((decimal) start, (decimal) end);
        }

        /// <summary>
        /// Gets or sets the starting value.
        /// </summary>
        public Decimal Start
        {
            get
            {
                return m_start;
            }
            set
            {
                // Setting Start and then End raises up to two separate Changed events, and the
                // range may be reversed in between.
                decimal start = Start;
                m_start = value;
                if (Changed != null)
                {
                    if (Start != start)
                    {
                        Changed(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the ending value.
        /// </summary>
        public Decimal End
        {
            get
            {
                return m_end;
            }
            set
            {
                decimal end = End;
                m_end = value;
                if (Changed != null)
                {
                    if (End != end)
                    {
                        Changed(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the width of the Range.
        /// </summary>
        public Decimal Width
        {
            get
            {
                // Negative for a reversed range, for example -3 for [5 - 2].
                return (End - Start);
            }
        }
        /// <summary>
        /// Same as Width
        /// </summary>
        public Decimal Height
        {
            get
            {
                return (End - Start);
            }
        }
        /// <summary>
        /// Gets the decimal value of the center of the Range.
        /// </summary>
        public Decimal Center
        {
            get
            {
                // For example [2 - 5] gives 3.5.
                return (Start + End) / 2;
            }
        }

        /// <summary>
        /// This function determines with a value is in the Range, the value
        /// can not be equal to the Start or End value.
        /// </summary>
        /// <param name="value">The value that is used to determin encosure</param>
        /// <returns>Wether the input value is enclosed in the Range</returns>
        public Boolean Encloses(Decimal value)
        {
            // For [2 - 5], 2 and 5 are not enclosed but 3 is. On a reversed range this is always
            // false, and so is Contains.
            return (value > Start && value < End);
        }

        /// <summary>
        /// This function determines with a value is in the Range, the value
        /// can be equal to the Start or End value.
        /// </summary>
        /// <param name="value">The value that is used to determin containership</param>
        /// <returns>Wether the input value is contained in the Range</returns>
        public Boolean Contains(Decimal value)
        {
            return (value >= Start && value <= End);
        }

        /// <summary>
        /// Gets the start element of the range as float.
        /// </summary>
        public float StartF
        {
            get
            {
                return (float) m_start;
            }
        }

        /// <summary>
        /// Gets the end element of the range as a float.
        /// </summary>
        public float EndF
        {
            get
            {
                return (float) m_end;
            }
        }

        /// <summary>
        /// Gets the width of the Range
        /// </summary>
        public float WidthF
        {
            get
            {
                // Computed from the float-converted ends, so the result can differ slightly from
                // (float)Width.
                return EndF - StartF;
            }
        }

        /// <summary>
        /// Gets the height of the Range
        /// </summary>
        public float HeightF
        {
            get
            {
                return EndF - StartF;
            }
        }

        /// <summary>
        /// Gets the center of the Range.
        /// </summary>
        public float CenterF
        {
            get
            {
                return ((StartF + EndF) / 2);
            }
        }

        /// <summary>
        /// Gets the Start element of the range as a double.
        /// </summary>
        public double StartD
        {
            get
            {
                return (double) m_start;
            }
        }

        /// <summary>
        /// Gets the End element of the Range as a double.
        /// </summary>
        public double EndD
        {
            get
            {
                return (double) m_end;
            }
        }

        /// <summary>
        /// Gets the Width of the Range.
        /// </summary>
        public double WidthD
        {
            get
            {
                return EndD - StartD;
            }
        }

        /// <summary>
        /// Gets the Height of the Range
        /// </summary>
        public Double HeightD
        {
            get
            {
                return EndD - StartD;
            }
        }

        /// <summary>
        /// Gets the Center of the range.
        /// </summary>
        public Double CenterD
        {
            get
            {
                return (StartD + EndD) / 2;
            }
        }

        /// <summary>
        /// This function determines with a value is in the Range, the value
        /// can not be equal to the Start or End value.
        /// </summary>
        /// <param name="value">The value that is used to detmine containership</param>
        /// <returns>Wether the input value is contained in the Range</returns>
        public Boolean Encloses(Double value)
        {
            return value > StartD && value < EndD;
        }

        /// <summary>
        /// This function determines with a value is in the Range, the value
        /// can be equal to the Start or End value.
        /// </summary>
        /// <param name="value">The value that is used to detmine containership</param>
        /// <returns>Wether the input value is contained in the Range</returns>
        public Boolean Contains(Double value)
        {
            return value >= StartD && value <= EndD;
        }

        /// <summary>
        /// Gets the center of the Range as an IRange.
        /// </summary>
        public IRange CenterRange
        {
            get
            {
                decimal center = Center;

                // Has zero width, so Exists is false for it.
                return new Range(center, center);
            }
        }

        /// <summary>
        /// This function determines if a Range exists.
        /// A Range exists if the Width is greater than zero.
        /// </summary>
        public bool Exists
        {
            get
            {
                // Zero-width and reversed ranges do not exist.
                return Width > 0;
            }
        }

        /// <summary>
        /// Gets the intersection of two Ranges if they intersect.
        /// </summary>
        /// <param name="other">The input range.</param>
        /// <returns>Returns an IRange, if the ranges do not intersect the start and end will be equal</returns>
        public IRange Intersection(IRange other)
        {
            // Disjoint inputs give a reversed range. For example [0 - 2] with [5 - 8] gives [5 -
            // 2], with width -3.
            decimal start = Math.Max(Start, other.Start);
            decimal end = Math.Min(End, other.End);

            return new Range(start, end);
        }

        /// <summary>
        /// Gets the union of two ranges regardless if they intersect.
        /// </summary>
        /// <param name="other">The input IRange.</param>
        /// <returns>Returns an IRange.</returns>
        public IRange Union(IRange other)
        {
            // Also spans any gap. For example [0 - 2] with [5 - 8] gives [0 - 8].
            decimal start = Math.Min(Start, other.Start);
            decimal end = Math.Max(End, other.End);

            return new Range(start, end);
        }

        /// <summary>
        /// This function determines with two range intersect.
        /// </summary>
        /// <param name="other">The IRange intersection testing.</param>
        /// <returns>Boolean value to determine intersection.</returns>
        public bool IntersectsWith(IRange other)
        {
            // Ranges that only touch do not intersect: [0 - 2] and [2 - 5] give [2 - 2], which has
            // zero width.
            return Intersection(other).Exists;
        }

        /// <summary>
        /// Reverses the start and end elements of the current range.
        /// </summary>
        /// <returns>Returns an IRange</returns>
        public IRange Reverse()
        {
            return new Range(End, Start);
        }

        /// <summary>
        /// Gets the "gap" between two ranges that do not intersect.
        /// If they do intersect the reverse range of the intersection is returned.
        /// </summary>
        /// <param name="other">The IRange to test gap with.</param>
        /// <returns>Returns an IRange.</returns>
        public IRange Gap(IRange other)
        {
            // For example, this [5 - 8] and other [0 - 2] give the gap [2 - 5].
            if (Start > other.End)
            {
                return new Range(other.End, Start);
            }

            if (End < other.Start)
            {
                return new Range(End, other.Start);
            }
            else
            {
                // Overlapping inputs give a negative-width result whose size is the overlap. For
                // example [0 - 4] with [3 - 8] gives [4 - 3]. Touching inputs give a zero-width
                // result.
                return Intersection(other).Reverse();
            }            
        }

        /// <summary>
        /// This function is used to inflate the size of the range.
        /// </summary>
        public void Inflate(decimal value)
        {
            // Raises up to two Changed events. A negative value shrinks the range and can reverse
            // it.
            Start = Start - value;
            End = End + value;
        }

        #region IEquatable<IRange> Members

        /// <summary>
        /// Compares decimal values, so 1.0 and 1.00 count as equal.
        /// </summary>
        bool IEquatable<IRange>.Equals(IRange other)
        {
            if (other == null)
                return false;

            return Start == other.Start && End == other.End;
        }

        /// <summary>
        /// Determines of the start and end values of the two ranges are equal.
        /// </summary>
        /// <param name="other">Range used to determin equality.</param>
        /// <returns>Boolean value indicating equality.</returns>
        public bool Equals(Range other)
        {
            if (other == null)
                return false;

            return Start == other.Start && End == other.End;
        }

        #endregion

        #region Implemented Methods

        /// <summary>
        /// Equality was over-written, this function passes the object parameter 
        /// of the function as an IRange and determines if it is equal to the current IRange.
        /// If the start and the end elements in both ranges are the same they are considered equal.
        /// </summary>
        /// <param name="obj">The object that will be used to determine equality.</param>
        /// <returns>Boolean value indicating equality.</returns>
        public override Boolean Equals(Object obj)
        {
            // Any IRange implementation with equal ends compares equal, not only Range.
            IRange rangeObj = obj as IRange;
            
            if (rangeObj == null)
            {
                return false;
            }
            else
            {
                return ((IEquatable<IRange>)this).Equals(rangeObj);
            }
        }

        /// <summary>
        /// GetHashCode has been overwritten, the hashcode for a range is determined
        /// from the xor of the hashcodes of the start and end elements.
        /// </summary>
        public override int GetHashCode()
        {
            // XOR makes [a - b] and [b - a] hash alike, and any [x - x] hashes to 0. The hash
            // changes when Start or End is set, so a Range should not be mutated while it is a key
            // in a hash-based collection.
            return this.Start.GetHashCode() ^ this.End.GetHashCode();
        }

        /// <summary>
        /// ToString has been overwritten. Example output would be [Start - End]
        /// </summary>
        /// <returns>Returns a string.</returns>
        public override String ToString()
        {
            StringBuilder builder = new StringBuilder(30);
            builder.Append("[");
            builder.Append(Start.ToString("0.#############################", System.Globalization.NumberFormatInfo.CurrentInfo));
            builder.Append(" - ");
            builder.Append(End.ToString("0.#############################", System.Globalization.NumberFormatInfo.CurrentInfo));
            builder.Append("]");
            return builder.ToString();
        }

        #endregion

        #region Support Methods

        /// <summary>
        /// Create a bounding rectangle using two ranges
        /// </summary>
        public static RectangleF CombineF(IRange x, IRange y)
        {
            // Ends are not swapped, so a reversed range gives a negative width or height.
            return new RectangleF((float) x.Start, (float) y.Start, (float) (x.End - x.Start), (float) (y.End - y.Start));
        }
        #endregion
    }
}
