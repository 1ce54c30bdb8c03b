// Stand-in for the instrument software's commands (Brimerel.Prometheus.Cmd): which texts an instrument command may carry.
namespace Brimerel.Prometheus.Cmd
{
    /// <summary>
    /// Commands to the instrument.
    /// </summary>
    public static class ServiceCommand
    {
        /// <summary>
        /// Whether text holds printable ASCII characters only, the characters a command may carry.
        /// </summary>
        public static bool IsConformableText(string text)
        {
            foreach (char c in text)
            {
                if (c < ' ' || c > '~')
                {
                    return false;
                }
            }
            return true;
        }
    }
}
