// Attributes: tells whether an object's class carries an attribute.
using System;

namespace Brimerel.MethodEditor.Generic
{
	/// <summary>
	/// Helpers for marker attributes on experiment classes.
	/// </summary>
	public static class Attributes
	{
		/// <summary>
		/// Tells whether the class of <paramref name="obj"/>, or one of its base classes, carries an
		/// attribute of type <typeparamref name="T"/>. A null object carries none.
		/// </summary>
		public static bool HasAttribute<T>(this object obj) where T : Attribute
		{
			return obj != null && obj.GetType().IsDefined(typeof(T), true);
		}
	}
}
