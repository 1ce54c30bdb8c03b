// ShowIfComparison: the relation a ShowIf condition tests between its two sides.
namespace Brimerel.MethodEditor.Link.PropertyGrids
{
    /// <summary>
    /// How the left side of a condition is compared with its right side.
    /// </summary>
    public enum ShowIfComparison
    {
        Equals,
        NotEquals,
        LessThan,
        LessOrEqual,
        GreaterThan,
        GreaterOrEqual,

        Equal = Equals,
        EqualTo = Equals,
        NotEqual = NotEquals,
        NotEqualTo = NotEquals,
    }
}
