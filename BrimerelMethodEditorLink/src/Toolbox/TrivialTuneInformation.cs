// TrivialTuneInformation: a tune-file reference that is no more than the file's name.
using System;
using Brimerel.MethodEditor.Link.Data;

namespace Brimerel.MethodEditor.Link.Toolbox
{
    /// <summary>
    /// A reference to a tune file by its name alone; the name is also the tooltip until a
    /// subclass says more. Two references are equal when their names are.
    /// </summary>
    public class TrivialTuneInformation : ITuneInformationReference
    {
        public TrivialTuneInformation(string filename)
        {
            Filename = filename;
            Tooltip = filename;
        }

        public string Filename { get; protected set; }

        public string Tooltip { get; protected set; }

        /// <summary>
        /// File names are compared as the file system does, without regard to case.
        /// </summary>
        public StringComparison FilenameComparisonKind
        {
            get { return StringComparison.OrdinalIgnoreCase; }
        }

        public override bool Equals(object obj)
        {
            TrivialTuneInformation other = obj as TrivialTuneInformation;
            return other != null && String.Equals(Filename, other.Filename, FilenameComparisonKind);
        }

        public override int GetHashCode()
        {
            return Filename == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Filename);
        }
    }
}
