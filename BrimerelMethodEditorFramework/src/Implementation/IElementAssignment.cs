/*
 * Lets a default view of reference type T be replaced.
 */
namespace Brimerel.MethodEditor.Framework.Implementation
{
	internal interface IElementAssignment<T>
		where T : class
	{
		#region Public Methods

		void ReplaceDefaultView(T defaultView);

		#endregion
	}
}
