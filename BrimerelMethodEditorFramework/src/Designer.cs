using System;
using System.Windows.Forms;

namespace Brimerel.MethodEditor.Framework
{
    /// <summary>
    /// Class for obtaining information about the level of the Control in the Visual Studio Designer.
    /// </summary>
    static public class Designer
    {
        private static bool m_inDesigner;

        private static void Write(string s)
        {
        }
        /// <summary>
        /// Determines whether the specified control is in design mode.
        /// </summary>
        /// <param name="c">The control to test.</param>
        /// <param name="info">The info to display</param>
        /// <returns>
        /// 	<c>true</c> if the specified control is in design mode; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsDesigning(Control c, string info)
        {
            // The flag is static and is never reset, so once any control is found in design mode,
            // every later call returns true for all controls.
            if (m_inDesigner)
            {
                return true;
            }
            // The name is taken before the walk because c is reassigned to each parent and ends as
            // null.
            string original = c.GetType().Name;
            while (c != null)
            {
                if (c.Site != null)
                {
                    if (c.Site.DesignMode == true)
                    {
                        WriteLine(c.GetType().Name + " is in design mode -> "+ original + " is in design mode");
                        m_inDesigner = true;
                        return true;
                    }
                }

                // The walk goes up through the parents, so a child of a designed control counts as
                // designing even when it has no site of its own.
                c = c.Parent;
            }
            WriteLine(original + " is not in design mode");
            return false;
        }
        /// <summary>
        /// Determines whether the specified control is in design mode.
        /// </summary>
        /// <param name="c">The control to test.</param>
        /// <returns>
        /// 	<c>true</c> if the specified control is in design mode; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsDesigning(Control c)
        {
            return IsDesigning(c, null);
        }
        /// <summary>
        /// Writes the line.
        /// </summary>
        /// <param name="s">The s.</param>
        public static void WriteLine(string s)
        {
            // Write discards its input, so these messages currently go nowhere.
            Write(s + Environment.NewLine);
        }
    }
}
