using System.Windows.Forms;
using System.Drawing;

namespace Brimerel.MethodEditor.Framework.Helper
{
	internal class WheelEventGenerator
	{
		/// <summary>
		/// WParam holds the key and button state in the low word and the signed wheel delta in the
		/// high word; LParam holds the screen position.
		/// </summary>
		internal static MouseEventArgs CreateWheelEvent(Message m, Control ctl)
		{

			// Extract the information from the MPARAM and LPARAM (see Win32 documentation for details)
			// MPARAM
			MouseButtons Buttons = MouseButtons.None;

         long LowBits = (long)m.WParam;
         if ((LowBits & 1) == 1)
            Buttons = Buttons | MouseButtons.Left;
         if ((LowBits & 2) == 2)
            Buttons = Buttons | MouseButtons.Right;
         if ((LowBits & 16) == 16)
            Buttons = Buttons | MouseButtons.Middle;
         if ((LowBits & 32) == 32)
            Buttons = Buttons | MouseButtons.XButton1;
         if ((LowBits & 64) == 64)
            Buttons = Buttons | MouseButtons.XButton2;

			int delta = (short) (LowBits >> 16);
			// One notch is 120, so delta 240 gives 2 clicks and delta -60 gives 0.
			int clicks = delta/ 120;

			// LPARAM
			long LongParam = (long)m.LParam;
			// Both coordinates are read as signed 16-bit values, so negative screen positions on
			// a multi-monitor setup are kept.
			Point pt = new Point(unchecked((short) (LongParam & 0xFFFF)), unchecked((short) ((LongParam >> 16) & 0xFFFF)));
 	
			// PointToClient
			pt = ctl.PointToClient(pt);

		      return new MouseEventArgs(Buttons, clicks, pt.X, pt.Y, delta);
		}
	}
}
