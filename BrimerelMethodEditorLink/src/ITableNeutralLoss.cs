// ITableNeutralLoss: the neutral loss list of a method.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// The neutral loss list.
    /// </summary>
    public interface ITableNeutralLoss : ITable, INode
    {
    }
}
