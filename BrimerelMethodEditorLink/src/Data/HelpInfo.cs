// HelpInfo: the HELPINFO structure that comes with a WM_HELP message.
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Brimerel.MethodEditor.Link.Data
{
    /// <summary>
    /// The layout of the Windows HELPINFO structure, read from and written to WM_HELP's LParam.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct HelpInfo
    {
        /// <summary>
        /// Where the help request comes from. Control is the HELPINFO_WINDOW value that Windows
        /// sends for a control.
        /// </summary>
        public enum Context
        {
            General = 0,
            Control = 1,
            MouseHover = 3
        }

        public uint Size;
        public Context ContextType;
        public int CtrlId;
        public IntPtr ItemHandle;
        public IntPtr ContextId;
        public Point MousePos;
    }
}
