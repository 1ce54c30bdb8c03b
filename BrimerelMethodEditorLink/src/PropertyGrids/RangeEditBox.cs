// RangeEditBox: the input boxes of a range editor, which a range presenter checks and limits.
namespace Brimerel.MethodEditor.Link.PropertyGrids
{
    /// <summary>
    /// Names the box of a range editor that a value belongs to or that was changed. The values
    /// index one list per box, so there are four; the other names are aliases.
    /// </summary>
    public enum RangeEditBox
    {
        Low = 0,
        High = 1,
        Center = 2,
        Width = 3,

        /// <summary>The low box, which takes the range's minimum.</summary>
        Minimum = Low,

        /// <summary>The high box, which takes the range's maximum.</summary>
        Maximum = High,

        /// <summary>The centre box of the centre/width pair.</summary>
        CenterWidth = Center,

        /// <summary>Both ends at once; checked like a centre edit, which keeps both ends if it can.</summary>
        All = Center,

        StartValue = Low,
        LowEditBox = Low,
        EndValue = High,
        HighEditBox = High,

        /// <summary>The width box under another name.</summary>
        Span = Width,

        /// <summary>No single box: both ends at once, like All.</summary>
        Unspecified = All,
    }
}
