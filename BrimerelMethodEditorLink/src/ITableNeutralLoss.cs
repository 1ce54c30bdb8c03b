// ITableNeutralLoss: the neutral loss list of a method.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// Marks the neutral loss list.
    /// </summary>
    public interface ITableNeutralLoss
    {
    }
}
