// IoSecurity: the access rights of the folders that the editor creates for all users of a machine.
using System.Security.AccessControl;
using System.Security.Principal;

namespace Brimerel.MethodEditor.Framework.Editor.Helper
{
    /// <summary>
    /// Access rights for folders that the users of a machine share.
    /// </summary>
    internal static class IoSecurity
    {
        /// <summary>
        /// A new descriptor that lets the local users modify the folder and everything created in
        /// it, so that a template saved by one user can be changed by another. The rights of the
        /// parent folder are inherited as well.
        /// </summary>
        internal static DirectorySecurity FolderSecurity
        {
            get
            {
                DirectorySecurity security = new DirectorySecurity();
                security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                    FileSystemRights.Modify, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None, AccessControlType.Allow));
                return security;
            }
        }
    }
}
