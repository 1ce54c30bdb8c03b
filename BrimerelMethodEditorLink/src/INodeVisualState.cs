// INodeVisualState: the selection and hover state of a node in the sketch.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// The visual state of a node; the flags are parts of State.
    /// </summary>
    public interface INodeVisualState
    {
        bool Selected { get; set; }
        bool Hovered { get; set; }
        ActivityNodeState State { get; set; }
    }
}
