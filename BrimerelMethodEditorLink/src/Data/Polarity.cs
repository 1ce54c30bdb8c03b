// Polarity: the ion polarity of a table row.
namespace Brimerel.MethodEditor.Link.Data
{
    /// <summary>
    /// Positive or negative ions; stored in XML as 0 and 1.
    /// </summary>
    public enum Polarity
    {
        Positive = 0,
        Negative = 1
    }
}
