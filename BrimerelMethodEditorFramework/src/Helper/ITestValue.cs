using System;

namespace Brimerel.MethodEditor.Framework.Helper
{
	/// <summary>
	/// Implemented to signify an API that can be used to test values (not just convert from text)
	/// </summary>
	internal interface ITestValue
	{
		/// <summary>
		/// Reports failure by returning an Exception instead of throwing it; outcome must still be
		/// assigned, since it is an out parameter.
		/// </summary>
		Exception TryConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, out object outcome);
	}
}
