/*
 * Declares a delegate that takes no arguments and returns a decimal, which is computed each time
 * it is invoked.
 */
namespace Brimerel.MethodEditor.Generic
{
	public delegate decimal ValueProxy();
}
