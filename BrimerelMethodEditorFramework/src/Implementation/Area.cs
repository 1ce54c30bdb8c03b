/*
 * Holds a rectangle as a decimal origin plus width and height, where a negative width or height
 * means the far edge lies before the origin. Setters change only what differs and then raise an
 * event: moving the origin raises Moved with the shift, and changing only the size raises Changed.
 * Left, Top, Right and Bottom normalise the edges by sign, and the containment, WPF conversion,
 * union and intersection code is built on them. Conversions to and from drawing and WPF
 * rectangles, and the implicit operators that wrap them, connect the type to rendering code.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;

using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;

using SysRect = System.Drawing.Rectangle;
using SysRectF = System.Drawing.RectangleF;


namespace Brimerel.MethodEditor.Framework.Implementation
{
	/// <summary>
	/// Класс-реализация <see cref="IArea"/>
	/// </summary>
	public class Area : IArea, ICloneable, IChanged
	{
		/// <summary>
		/// Origin and signed size; no setter or constructor checks the signs, so every edge query
		/// has to allow for negative extents.
		/// </summary>
		private decimal m_x;
		private decimal m_y;
		private decimal m_width;
		private decimal m_height;

		/// <summary>
		/// Размер области изменился
		/// </summary>
		public event EventHandler	Changed;
		/// <summary>
		/// Carries the shift applied to the origin, so subscribers can move dependent items by the
		/// same amount without storing the old position.
		/// </summary>
		public event EventHandler<MovedEventArgs>	Moved;

		internal Area()
		{
			m_x			= 0;
			m_y			= 0;
			m_width		= 0;
			m_height	= 0;
		}
		
		/// <summary>
		/// Width and height are end minus start, so an end before the start gives a negative size
		/// rather than a swapped origin.
		/// </summary>
		internal Area( IPosition start, IPosition end )
		{
			m_x			= start.X;
			m_y			= start.Y;
			m_width		= ( end.X - m_x );
			m_height	= ( end.Y - m_y );
		}

		internal Area( IPosition start, ISpan span )
		{
			m_x			= start.X;
			m_y			= start.Y;
			m_width		= span.Width;
			m_height	= span.Height;
		}

		internal Area( IRange x, IRange y )
		{
			m_x			= x.Start;
			m_y			= y.Start;
			m_width		= x.Width;
			m_height	= y.Height;
		}

		internal Area( decimal x, decimal y, decimal width, decimal height )
		{
			m_x			= x;
			m_y			= y;
			m_width		= width;
			m_height	= height;
		}

		object ICloneable.Clone()
		{
			return this.Clone();
		}

		public IArea Clone()
		{
			// Passing Start and End rebuilds the same origin and signed size; the copy has no
			// event subscribers.
			return new Area( this.Start, this.End );
		}

		private void OnChanged()
		{
			if ( this.Changed != null )
				this.Changed( this, EventArgs.Empty );
		}

		private void OnMoved( decimal shiftX, decimal shiftY )
		{
			if ( this.Moved != null )
				this.Moved( this, new MovedEventArgsImpl( shiftX, shiftY ) );
		}

		public IPosition Start
		{
			get
			{
				return new Position( m_x, m_y );
			}
			set
			{
				// An assignment of the current origin returns early and raises no event.
				if ( ( m_x == value.X ) && ( m_y == value.Y ) )
					return;
				{
					// The shift is taken before the fields are overwritten; only the origin moves,
					// so the far corner shifts with it and the size is kept.
					decimal shiftX = value.X - m_x;
					decimal shiftY = value.Y - m_y;
					m_x = value.X;
					m_y = value.Y;
					OnMoved( shiftX, shiftY );
				}
			}
		}

		public IPosition Location
		{
			get
			{
				return this.Start;
			}
			set
			{
				this.Start = value;
			}
		}

		public IPosition End
		{
			get
			{
				return new Position( m_x + m_width, m_y + m_height );
			}
			set
			{
				// Keeps the origin and recomputes the signed size from the new corner, so a corner
				// left or above the origin gives a negative width or height.
				if ( ( m_x + m_width == value.X ) && ( m_y + m_height == value.Y ) )
					return;
				else
				{
					m_width		= value.X - m_x;
					m_height	= value.Y - m_y;
					OnChanged();
				}
			}
		}

		public IRange RangeX
		{
			get
			{
				return new Range( m_x, m_x + m_width );
			}
			set
			{
				// When the start differs, the width is also replaced but only Moved is raised;
				// Changed is raised only when the start is equal and the width alone differs.
				if ( m_x != value.Start )
				{
					decimal shift = value.Start - m_x;
					m_x = value.Start;
					m_width = value.Width;
					OnMoved( shift, 0.0M );
				}
				else
				{
					if ( m_width != value.Width )
					{
						m_x = value.Start;
						m_width = value.Width;
						OnChanged();
					}
				}
			}
		}

		public IRange RangeY
		{
			get
			{
				return new Range( m_y, m_y + m_height );
			}
			set
			{
				// Mirrors RangeX on the vertical axis: a new start raises Moved with a vertical
				// shift only, and a new height alone raises Changed.
				if ( m_y != value.Start )
				{
					decimal shift = value.Start - m_y;
					m_y = value.Start;
					m_height = value.Height;
					OnMoved( 0.0M, shift );
				}
				else
				{
					if ( this.m_height != value.Height )
					{
						m_y = value.Start;
						m_height = value.Height;
						OnChanged();
					}
				}
			}
		}

		public ISpan Span
		{
			get
			{
				return new Span( m_width, m_height );
			}
			set
			{
				if ( ( m_width != value.Width ) || ( m_height != value.Height ) )
				{
					m_width		= value.Width;
					m_height	= value.Height;
					OnChanged();
				}
			}
		}

		public decimal X
		{
			get
			{
				return m_x;
			}
			set
			{
				if ( m_x != value )
				{
					decimal shift = value - m_x;
					m_x = value;
					OnMoved( shift, 0.0M );
				}
			}
		}

		public decimal Y
		{
			get
			{
				return m_y;
			}
			set
			{
				if ( m_y != value )
				{
					decimal shift = value - m_y;
					m_y = value;
					OnMoved( 0.0M, shift );
				}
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
				if ( m_height != value )
				{
					m_height = value;
					OnChanged();
				}
			}
		}
		
		public decimal Width
		{
			get
			{
				return m_width;
			}

			set
			{
				if ( m_width != value )
				{
					m_width = value;
					OnChanged();
				}
			}
		}

		public decimal Top
		{
			get
			{
				// For y=20 and height=-5 the top is 15 and Bottom is 20, so callers get ordered
				// edges whatever the sign.
				if ( this.m_height >= 0.0M )
					return m_y;
				else
					return m_y + m_height;
			}
		}
			
		public decimal Left
		{
			get
			{
				// For x=5 and width=-10 Left returns -5 and Right returns 5.
				if ( this.m_width >= 0.0M )
					return m_x;
				else
					return m_x + m_width;
			}
		}
		
		public decimal Bottom
		{
			get
			{
				if ( this.m_height >= 0.0M )
					return m_y + m_height;
				else
					return m_y;
			}
		}
		
		public decimal Right
		{	
			get
			{
				if ( this.m_width >= 0.0M )
					return m_x + m_width;
				else
					return m_x;
			}
		}

		public bool Regular
		{
			get
			{
				return ( ( m_width >= 0.0M ) && ( m_height >= 0.0M ) );
			}
		}

		public bool IsEmpty
		{	
			get
			{
				// True when either extent is zero, even if the other is non-zero; negative extents
				// do not count as empty.
				return ( ( m_width == 0.0M ) || ( m_height == 0.0M ) );
			}
		}

		//
		// равны ли два Rectangle
		//
		public bool Equals( IArea other )
		{
			// Compares the raw signed fields, so an area with a negative width is not equal to its
			// normalised twin that covers the same pixels.
			return
				other != null &&
				m_x == other.X &&
				m_y == other.Y &&
				m_height == other.Height &&
				m_width == other.Width;
		}

		public override int GetHashCode()
		{
			int xCode = m_x.GetHashCode();
			int yCode = m_y.GetHashCode();
			int cxCode = m_width.GetHashCode();
			int cyCode = m_height.GetHashCode();
			// Mixes the four field hashes with different bit shifts so that swapping x and y, or
			// width and height, usually changes the result; fields that are equal in Equals give
			// equal hashes.
			return ( xCode ^ (yCode<<3 | yCode>>(32-3)) ^
				(cyCode<<7 | cyCode>>(32-7)) ^ (cxCode<<11 | cxCode>>(32-11)) );
		}

		public override bool Equals(object obj)
		{
			IArea other = obj as IArea;
			return other != null && this.Equals(other);
		}

        #region Area functions

        public void Inflate( decimal x, decimal y )
		{
			if ( ( x != 0.0M ) || ( y != 0.0M ) )
			{
				// Grows each side by the given amount: x=10, width=100 and Inflate(5, 0) give x=5
				// and width=110; a negative amount shrinks the area. Only Moved is raised,
				// carrying the origin shift (-x, -y).
				m_x -= x;
				m_y -= y;
				m_width += 2.0M * x;
				m_height += 2.0M * y;
				OnMoved( -x, -y );
			}
		}

		public void Inflate( double x, double y )
		{
			Inflate( (decimal)x, (decimal)y );
		}
		
		public void Move( decimal x, decimal y )
		{
			// A zero shift on both axes raises no event.
			if ( ( x != 0.0M ) || ( y != 0.0M ) )
			{
				m_x += x;
				m_y += y;
				OnMoved( x, y );
			}
		}

		public void Offset( decimal x, decimal y )
		{
			Move( x, y );
		}

		public void Normalize()
		{
			// Flips each negative extent by moving the origin to the far edge. For x=10 and
			// width=-4 the result is x=6 and width=4, and Moved reports a shift of -4 on X.
			if ( !this.Regular )
			{
				decimal shiftX = 0;
				decimal shiftY = 0;

				if ( this.m_width < 0.0M )
				{
					shiftX = m_width;
					m_x += m_width;
					m_width = -m_width;
				}
				if ( this.m_height < 0.0M )
				{
					shiftY = m_height;
					m_y += m_height;
					m_height = -m_height;
				}
				OnMoved( shiftX, shiftY );
			}
		}

		/// <summary>
		/// Сдвигает границы прямоугольника на заданное значение
		/// </summary>
		public IArea Delta( decimal topDelta, decimal leftDelta, decimal bottomDelta, decimal rightDelta )
		{
			// Leaves this area unchanged and returns a new one. For X=10, Y=20, W=100, H=50 with
			// top -2, left -3, bottom 2 and right 3, the result is X=7, Y=18, W=106, H=54.
			return new Area
				(
					X + leftDelta,
					Y + topDelta,
					Width - leftDelta + rightDelta,
					Height - topDelta + bottomDelta
					);
		}

		/// <summary>
		/// Наращивает прямоугольник если его размер больше или равен триггеру и уменьшает если его размер меньше триггера
		/// </summary>
		/// <param name="trigger">Триггер, больше или меньше которого должен быть прямоугольник</param>
		/// <param name="topDelta">Сдвиг верхней границы</param>
		/// <param name="leftDelta">Сдвиг левой границы</param>
		/// <param name="bottomDelta">Сдвиг нижней грайницы</param>
		/// <param name="rightDelta">Сдвиг правой границы</param>
		public IArea AutoIncrement( ISpan trigger, decimal topDelta, decimal leftDelta, decimal bottomDelta, decimal rightDelta )
		{
			// Each axis is handled on its own: if the width is below the trigger width the
			// horizontal deltas become zero, and the same rule applies to the height. A 30-wide
			// area with a 50-wide trigger therefore changes only vertically.
			if ( this.Width < trigger.Width )
			{
				leftDelta = 0;
				rightDelta = 0;
			}
			if ( Height < trigger.Height )
			{
				topDelta = 0;
				bottomDelta = 0;
			}
			return Delta( topDelta, leftDelta, bottomDelta, rightDelta );
		}

	    /// <summary>
	    /// проверяет находится ли точка внутри прямоугольника
	    /// проверяется включительно, т.е. если точка совпадает с цайней левой или крайней правой точкой,
	    /// то она так же считается внутри прямоугольника
	    /// </summary>
	    /// <param name="position">положение точки</param>
	    public bool Contains( IPosition position )
		{
			// Uses the normalised edges and inclusive comparisons, so a point on any border counts
			// as inside.
			return position.X >= this.Left &&
				position.X <= this.Right &&
				position.Y >= this.Top &&
				position.Y <= this.Bottom;
        }

        /// <summary>
        /// проверка содержит ли область переданную ей область
        /// </summary>
        /// <param name="area">искомая область</param>
        /// <returns>true - если область содержит искомую область</returns>
        public bool Contains( IArea area )
        {
            // Inclusive on all edges, so an area contains itself and any area sharing its borders.
            return area.Left >= Left &&
                area.Right <= Right &&
                area.Top >= Top &&
                area.Bottom <= Bottom;
        }

        public IArea Intersect(IArea area)
        {
            return Intersect(this, area);
        }

        public bool IntersectsWith(IArea area)
        {
            var intersection = Intersect(area);

            // Intersect clamps the result to a non-negative size, so disjoint areas give a
            // zero-size result, and areas that only touch along an edge also count as not
            // intersecting.
            return !intersection.IsEmpty;
        }

        public IArea Union(IArea area)
        {
            return Union(this, area);
        }

		#endregion

		#region Convertors

		public SysRect ToRectangle()
		{
			// Rounds each raw field away from zero (2.5 becomes 3 and -2.5 becomes -3). A value
			// outside the int range makes the decimal-to-int cast throw OverflowException.
			return new SysRect
			(
				(int)Math.Round( this.X, MidpointRounding.AwayFromZero ),
				(int)Math.Round( this.Y, MidpointRounding.AwayFromZero ),
				(int)Math.Round( this.Width, MidpointRounding.AwayFromZero ),
				(int)Math.Round( this.Height, MidpointRounding.AwayFromZero )
			);
		}

		public SysRectF ToRectangeF()
		{
			return new SysRectF( (float)this.X, (float)this.Y, (float)this.Width, (float)this.Height );
		}

		public Rect ToRect()
		{
			// Built from the normalised edges because the WPF Rect constructor rejects a negative
			// width or height.
			return new Rect( (double)this.Left, (double)this.Top, (double)( this.Right - this.Left ), (double)( this.Bottom - this.Top ) );
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			// The format prints up to 29 fractional digits with no trailing zeros, using the
			// current culture's decimal separator.
			sb.Append( "{Area: X=" + X.ToString( "0.#############################", NumberFormatInfo.CurrentInfo ) );
			sb.Append( ", Y=" + Y.ToString( "0.#############################", NumberFormatInfo.CurrentInfo ) );
			sb.Append( ", Width=" + Width.ToString( "0.#############################", NumberFormatInfo.CurrentInfo ) );
			sb.Append( ", Height=" + Height.ToString( "0.#############################", NumberFormatInfo.CurrentInfo ) );
			sb.Append( "}" );
			return sb.ToString();
		}

		static public Area From( SysRect r )
		{
			return new Area( r.X, r.Y, r.Width, r.Height );
		}

		static public Area From( SysRectF r )
		{
			// Casting float or double to decimal throws OverflowException for infinities, NaN, or
			// values outside decimal's range.
			return new Area( (decimal)r.X, (decimal)r.Y, (decimal)r.Width, (decimal)r.Height );
		}

		static public Area From( Rect r )
		{
			return new Area( (decimal)r.X, (decimal)r.Y, (decimal)r.Width, (decimal)r.Height );
		}

		static public implicit operator Area( SysRect r )
		{
			return Area.From( r );
		}

		static public implicit operator Area( SysRectF r )
		{
			return Area.From( r );
		}

		static public implicit operator Area( Rect r )
		{
			return Area.From( r );
		}

		static public implicit operator SysRect( Area area )
		{
			return new SysRect
			(
				(int)Math.Round( area.X, MidpointRounding.AwayFromZero ),
				(int)Math.Round( area.Y, MidpointRounding.AwayFromZero ),
				(int)Math.Round( area.Width, MidpointRounding.AwayFromZero ),
				(int)Math.Round( area.Height, MidpointRounding.AwayFromZero )
			);
		}

		static public implicit operator SysRectF( Area area )
		{
			return new SysRectF( (float)area.X, (float)area.Y, (float)area.Width, (float)area.Height );
		}

		static public implicit operator Rect( Area area )
		{
			return new Rect( (double)area.Left, (double)area.Top, (double)( area.Right - area.Left ), (double)( area.Bottom - area.Top ) );
		}
		#endregion

        static public Area Union( IArea areaA, IArea areaB )
        {
            Area area = new Area();
            // The result is always normalised, because it is built from the Left, Top, Right and
            // Bottom of both inputs. It is the bounding box, so it also covers any gap between
            // disjoint areas.
            area.X = Math.Min( areaA.Left, areaB.Left );
            area.Y = Math.Min( areaA.Top, areaB.Top );
            area.Width = Math.Max( areaA.Right, areaB.Right ) - area.X;
            area.Height = Math.Max( areaA.Bottom, areaB.Bottom ) - area.Y;
            return (area);
        }

        static public Area Intersect( IArea areaA, IArea areaB )
        {
            Area r = new Area();
            decimal left = Math.Max( areaA.Left, areaB.Left );
            // Clamping the right edge to at least the left edge, and the bottom to at least the
            // top, keeps the result's width and height from going negative when the inputs do not
            // overlap.
            decimal right = Math.Max( left, Math.Min( areaA.Right, areaB.Right ) );
            decimal top = Math.Max( areaA.Top, areaB.Top );
            decimal bottom = Math.Max( top, Math.Min( areaA.Bottom, areaB.Bottom ) );
            r.X = left;
            r.Y = top;
            r.Width = right - left;
            r.Height = bottom - top;
            return (r);
        }
    }
}
