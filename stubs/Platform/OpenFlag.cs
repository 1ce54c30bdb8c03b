// Stand-in for the maker's raw-file reader (Brimerel.MethodEditor.Framework.Platform): how a raw file is opened.
namespace Brimerel.MethodEditor.Framework.Platform
{
    /// <summary>
    /// Ways of opening a raw file.
    /// </summary>
    public enum OpenFlag
    {
        /// <summary>Read only; nothing is written back to the file.</summary>
        NoSave
    }
}
