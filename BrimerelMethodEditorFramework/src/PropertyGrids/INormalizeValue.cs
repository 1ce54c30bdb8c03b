namespace Brimerel.MethodEditor.Framework.PropertyGrids
{
	/// <summary>
	/// PropertyBindingConverter related interface implemented by a number of numeric-value converters.
	/// </summary>
	internal interface INormalizeValue
	{
		/// <summary>
		/// Normalize the value to the specific numeric type required or specified by the converter
		/// </summary>
		/// <param name="value">The value to normalize.</param>
		/// <param name="nullable"><b>true</b> for nullable values.</param>
		/// <returns>The normalized value</returns>
		object Normalize(object value, bool nullable);
	}
}
