// Stand-in for the instrument software's help (Brimerel.Prometheus): no help content is installed, so a topic is
// named to the user instead of shown.
namespace Brimerel.Prometheus
{
    using System.Windows.Forms;

    /// <summary>
    /// The help of the instrument software.
    /// </summary>
    public static class Hlp
    {
        /// <summary>
        /// Shows the help topic anchor over owner.
        /// </summary>
        public static void Show(Control owner, string anchor)
        {
            MessageBox.Show(owner, "The help topic \"" + anchor + "\" is not installed.", "Help", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
