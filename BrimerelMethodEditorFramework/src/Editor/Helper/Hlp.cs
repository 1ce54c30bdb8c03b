/*
 * Sends help requests to the toolbox's FireHelpRequest first, and calls
 * InstrumentValues.RequestHelp only when that returns false.
 */
using System.Runtime.InteropServices;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;

namespace Brimerel.MethodEditor.Framework.Editor.Helper
{
	/// <summary>
	/// Helper Methods
	/// </summary>
	internal static class Hlp
	{
		internal static void Fire(Toolbox toolbox, HelpInfo info, nint handle, EditorElements element, INode hovered)
		{
			if (!toolbox.FireHelpRequest(info))
			{
				toolbox.InstrumentValues.RequestHelp(handle, element, hovered);
			}
		}

		internal static void Fire(Toolbox toolbox, nint handle, EditorElements element, INode hovered)
		{
			// For mouse hover, Size is set to the struct's marshalled byte size, and ItemHandle is
			// set to the same handle that is passed on.
			HelpInfo info = new HelpInfo
			{
				Size = (uint)Marshal.SizeOf(typeof(HelpInfo)), 
				ContextType = HelpInfo.Context.MouseHover, 
				ItemHandle = handle
			};

			Fire(toolbox, info, handle, element, hovered);
		}
	}
}
