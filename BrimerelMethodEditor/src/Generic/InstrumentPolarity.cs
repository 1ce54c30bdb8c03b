namespace Brimerel.MethodEditor.Generic
{
	using System.ComponentModel;

	/// <summary>
	/// Instrument's polarity
	/// </summary>
	public enum InstrumentPolarity
	{
		/// <summary>
		/// Positive
		/// </summary>
		[Description("positive")]Positive,

		/// <summary>
		/// Negative
		/// </summary>
		[Description("negative")]Negative
	}
}
