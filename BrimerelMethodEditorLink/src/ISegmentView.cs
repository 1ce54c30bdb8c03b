// ISegmentView: marks the property page of a segment, to which plug-ins lend properties.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// The property page of a segment.
    /// </summary>
    public interface ISegmentView
    {
    }
}
