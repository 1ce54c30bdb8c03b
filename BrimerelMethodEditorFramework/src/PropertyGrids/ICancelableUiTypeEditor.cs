/*
 * Reports through one read-only flag whether editing was canceled.
 */
using System.Drawing.Design;

namespace Brimerel.MethodEditor.Framework.PropertyGrids
{
	internal interface ICancelableUiTypeEditor
	{
		bool Canceled { get; }
	}
}
