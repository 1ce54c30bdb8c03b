// Stand-in for the instrument software's privileges (Brimerel.Prometheus.Privileges): the roles a licence grants.
namespace Brimerel.Prometheus.Privileges
{
    /// <summary>
    /// Roles of users of the instrument software.
    /// </summary>
    public static class Role
    {
        /// <summary>
        /// Sets of privileges.
        /// </summary>
        public enum Set
        {
            /// <summary>The basic editor.</summary>
            BasicEditor
        }

        /// <summary>
        /// The machine name of a set, the key of the licence that grants it.
        /// </summary>
        public static string GetMachineNameOf(Set set)
        {
            return set.ToString();
        }
    }
}
