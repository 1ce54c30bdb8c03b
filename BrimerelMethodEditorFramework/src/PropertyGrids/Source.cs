using System;

namespace Brimerel.MethodEditor.Framework.PropertyGrids
{
	/// <summary>
	/// Used by the PropertyDescriptor when it is resolving the object
	/// or type that is the source of the descriptor.  This enumeration
	/// is useful when the PropertyDescriptor needs to check the type and
	/// possibly the contextual state of some object that was the target
	/// of an intermediate binding operation, or when it needs to rebind
	/// to a proxy object.
	/// </summary>
	[Flags()]
	internal enum Source
	{
		/// <summary>
		/// Standard is 0x01 rather than zero, so a value of zero means no source bit is set.
		/// </summary>
		Standard = 0x01,

		/// <summary>
		/// Inner is only an alias for InnerChild (0x02).
		/// </summary>
		Inner = InnerChild,

		/// <summary>
		/// Outer combines three bits, 0x04 | 0x08 | 0x10 = 0x1C, so test it with a mask rather than
		/// equality.
		/// </summary>
		Outer = OuterChild | Leaf | LinkHelperChild,

		InnerChild = 0x02,

		OuterChild = 0x04,

		Leaf = 0x08,

		LinkHelperChild = 0x10
	}
}
