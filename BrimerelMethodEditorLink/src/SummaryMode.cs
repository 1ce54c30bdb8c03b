// SummaryMode: the form of the method summary that INode.Summarize writes.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// The form of a summary.
    /// </summary>
    public enum SummaryMode
    {
        Normal,
        humanReadable,
        Electronic,
        ChromeleonEncoded,
        RichText,
        Pdf
    }
}
