// ITuneInformationReference: a reference to a tune file.
using System;

namespace Brimerel.MethodEditor.Link.Data
{
    /// <summary>
    /// A tune file's name, how names are compared, and a tooltip about the file.
    /// </summary>
    public interface ITuneInformationReference
    {
        string Filename { get; }
        StringComparison FilenameComparisonKind { get; }
        string Tooltip { get; }
    }
}
