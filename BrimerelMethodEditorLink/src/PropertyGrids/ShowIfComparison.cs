// ShowIfComparison: the relation a ShowIf condition tests between its two sides.
namespace Brimerel.MethodEditor.Link.PropertyGrids
{
    /// <summary>
    /// How the left side of a condition is compared with its right side. The code names most
    /// relations in more than one way; those names are the same value.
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
        EqualsTo = Equals,
        IsEqual = Equals,
        Like = Equals,
        NotEqual = NotEquals,
        NotEqualTo = NotEquals,
        IsNotEqual = NotEquals,
        Different = NotEquals,
        IsDifferent = NotEquals,
        Unlike = NotEquals,
        Greater = GreaterThan,
        GreaterEqual = GreaterOrEqual,
        GreaterThanOrEqualTo = GreaterOrEqual,
        LessEqual = LessOrEqual,
        LessThanOrEqualTo = LessOrEqual,
    }
}
