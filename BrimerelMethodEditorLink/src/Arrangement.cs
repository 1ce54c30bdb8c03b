// Arrangement: how the toolbox lays out the children of a node.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// The arrangement of children in a layout.
    /// </summary>
    public enum Arrangement
    {
        Left,
        topDown
    }
}
