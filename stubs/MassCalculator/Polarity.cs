// Stand-in for Brimerel.MassCalculator: the ion polarity that the calculator works with.
namespace Brimerel.MassCalculator
{
    /// <summary>
    /// Sign of the ion's charge.
    /// </summary>
    public enum Polarity
    {
        /// <summary>Positive ions; m/z comes out positive.</summary>
        Positive,

        /// <summary>Negative ions; m/z comes out negative.</summary>
        Negative
    }
}
