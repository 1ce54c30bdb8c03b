using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;

namespace Brimerel.MethodEditor.Framework.Implementation.Tables
{
	/// <summary>
	/// This enum is private here and directly corresponds to the AccessMode enumerations that are provisioned from the direct filter methods.
	/// </summary>
	internal enum AccessMode
	{
		/// <summary>
		/// Other is zero, so a default-initialized AccessMode reads as Other rather than Csv or
		/// Tab; Csv and Tab keep their explicit values.
		/// </summary>
		Other = 0,
		// this lets the same enum body handle multiple different file base strings, or other data-bearing containers for the desired table data values
		Csv = 1,

		// and the physically exposed and flagged enum needed to read Tab-delimited files as well.
		Tab = 2
	}
}
