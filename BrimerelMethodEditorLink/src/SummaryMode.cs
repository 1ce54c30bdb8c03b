// SummaryMode: the form of the method summary that INode.Summarize writes.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// The form of a summary: the formatted text that the summary translators lay out, under the names
    /// that the nodes test, or the Chromeleon-encoded XML.
    /// </summary>
    public enum SummaryMode
    {
        Normal = 0,
        humanReadable = Normal,
        Electronic = Normal,
        RichText = Normal,
        Pdf = Normal,
        RTF = Normal,
        Verbose = Normal,
        ChromeleonEncoded = 1
    }
}
