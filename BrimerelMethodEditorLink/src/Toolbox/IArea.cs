/*
 * Declares a rectangle in decimal editor coordinates that a caller can set as a location with a
 * span, as X and Y ranges, or as X, Y, width and height; its four edges are read-only.
 */
using System;

namespace Brimerel.MethodEditor.Link.Toolbox
{
    /// <summary>
    /// A rectangle in the editor's coordinates.
    /// </summary>
    public interface IArea
    {
        IPosition Location { get; set; }
        IRange RangeX { get; set; }
        IRange RangeY { get; set; }
        ISpan Span { get; set; }
        decimal X { get; set; }
        decimal Y { get; set; }
        decimal Width { get; set; }
        decimal Height { get; set; }
        decimal Top { get; }
        decimal Left { get; }
        decimal Bottom { get; }
        decimal Right { get; }
        bool IsEmpty { get; }
        IArea Clone();
        void Inflate(decimal x, decimal y);
        void Inflate(double x, double y);
        bool Contains(IPosition position);
        /// <summary>
        /// Converts to System.Drawing types for painting, as an integer or float rectangle.
        /// </summary>
        System.Drawing.Rectangle ToRectangle();
        System.Drawing.RectangleF ToRectangeF();
    }
}
