/*
 * Defines a receiver for Windows Forms mouse events, with one handler per event kind, each taking
 * the event's MouseEventArgs.
 */
using System.Windows.Forms;

namespace Brimerel.MethodEditor.Framework.Editor
{
	internal interface IMouseEventSink
	{
		#region Implementation of IMouseEventSink

		void HandleMouseClick(MouseEventArgs e);
		void HandleMouseDoubleClick(MouseEventArgs e);
		void HandleMouseUp(MouseEventArgs e);
		void HandleMouseDown(MouseEventArgs e);
		void HandleMouseWheel(MouseEventArgs e);

		#endregion
	}
}
