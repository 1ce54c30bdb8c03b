/*
 * Takes a raw Windows Forms message to raise a wheel event.
 */
#region Using directives

using System.Windows.Forms;

#endregion

namespace Brimerel.MethodEditor.Framework.Helper
{
	internal interface IWheelUser
	{
		void RaiseWheelEvent(Message m);
	}
}
