using System;

namespace Brimerel.MethodEditor.Link.PropertyGrids
{
    /// <summary>
    /// A name that stands for a range.
    /// </summary>
    public interface IRangeReplacement
    {
        string Name { get; }
        StringComparison NameComparer { get; }
        decimal Start { get; }
        decimal End { get; }
        bool MatchDistance { get; }
    }
}
