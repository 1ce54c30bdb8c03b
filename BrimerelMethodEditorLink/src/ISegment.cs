// ISegment: a segment of the method, which holds the experiments for its duration.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// A segment of the method.
    /// </summary>
    public interface ISegment : IAction
    {
        /// <summary>
        /// The duration in minutes.
        /// </summary>
        decimal Duration { get; set; }
    }
}
