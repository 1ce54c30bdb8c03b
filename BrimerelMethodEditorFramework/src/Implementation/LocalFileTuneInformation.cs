/*
 * Builds tune information for a local file whose tooltip reports the file's state.
 */
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Framework.Implementation
{
    class LocalFileTuneInformation : TrivialTuneInformation
    {
        public LocalFileTuneInformation(string filename) : base(filename)
        {
            if( Filename == null )
                Tooltip = "Filename not set";
            else
            {
                // Each tooltip is set before the step that can fail, so when an exception is
                // caught the message of the failing step remains; a malformed path stops at
                // "Invalid filename".
                Tooltip = "Invalid filename";
                try
                {
                    // Filename is replaced by its absolute path.
                    Filename = System.IO.Path.GetFullPath(Filename);
                    Tooltip = "File does not exist.";
                    if( System.IO.File.Exists(Filename) )
                    {
                        Tooltip = "File was last modified on " + System.IO.File.GetLastWriteTime(Filename).ToString("G",System.Globalization.DateTimeFormatInfo.CurrentInfo);
                    }
                }
                catch { }
            }
        }
    }
}
