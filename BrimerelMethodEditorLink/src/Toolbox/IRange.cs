/*
 * Declares an interval with decimal Start and End whose width can also be read as float or double,
 * with tests for a value, intersection, union, reversal and inflation, and Set overloads that take
 * another range, a UI range or two numbers.
 */
using System;
using Brimerel.MethodEditor.Link.PropertyGrids;

namespace Brimerel.MethodEditor.Link.Toolbox
{
    /// <summary>
    /// An interval from Start to End.
    /// </summary>
    public interface IRange
    {
        event EventHandler Changed;
        decimal Start { get; set; }
        decimal End { get; set; }
        decimal Width { get; }
        decimal Height { get; }
        float StartF { get; }
        float EndF { get; }
        float WidthF { get; }
        double StartD { get; }
        double EndD { get; }
        double WidthD { get; }
        bool Exists { get; }
        bool Contains(decimal value);
        bool Encloses(decimal value);
        IRange Intersection(IRange other);
        IRange Union(IRange other);
        IRange Reverse();
        void Inflate(decimal value);
        void Set(IRange reference);
        void Set(IUiRange reference);
        void Set(decimal start, decimal end);
    }
}
