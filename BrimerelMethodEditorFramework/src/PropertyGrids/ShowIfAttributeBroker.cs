/*
 * Decides whether a property-grid entry is shown, by checking a ShowIfAttribute against a
 * container object. With no comparison set, visibility is a bool property of the container, read
 * by reflection. With a comparison, each side is either a literal number or bool fixed when the
 * broker is built, or a numeric or bool property read as a decimal each time Visible is asked. The
 * constructor checks names and types up front, so Visible only reads values.
 */
using Brimerel.MethodEditor.Link.PropertyGrids;
using System;
using System.Reflection;
using System.Globalization;
using System.Windows.Forms;

namespace Brimerel.MethodEditor.Framework.PropertyGrids {

	public class ShowIfAttributeBroker {
		/// <summary>
		/// Static and NonPublic are included so private or static members of the container can
		/// drive visibility too.
		/// </summary>
		private const BindingFlags PropertyAccess = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.GetField | BindingFlags.GetProperty;

		private ShowIfAttribute m_attribute;
		private object m_instance;
		private PropertyInfo m_value;
		/// <summary>
		/// Null selects the plain bool-property mode; a value selects the two-operand comparison.
		/// </summary>
		private ShowIfComparison? m_comparison;
		private PropertyInfo m_valueRight;
		/// <summary>
		/// Literal operands are cached here; null means the matching PropertyInfo is read on each
		/// Visible call instead.
		/// </summary>
		private decimal? m_left, m_right;
		
		public ShowIfAttributeBroker (ShowIfAttribute attribute, object container) {
			m_attribute = attribute;
			var type = container.GetType ();
			m_instance = container;
			m_comparison = attribute.Comparison;
			
			if (!m_comparison.HasValue) {
				m_value = type.GetProperty (m_attribute.IndirectPropertyName, PropertyAccess);

				if (m_value == null) {
					throw new MissingMemberException (type.Name, m_attribute.IndirectPropertyName);
				}

				// Rejecting non-bool properties here keeps the bool cast in Visible from failing
				// later.
				if (m_value.PropertyType != typeof (bool) && !m_value.PropertyType.IsSubclassOf (typeof (bool))) {
					throw new InvalidCastException ("The property " + m_attribute.IndirectPropertyName + " doesn't derive from bool");
				}
			} else {
				m_left = CheckNumberOrName (m_attribute.IndirectPropertyName, type, out m_value);
				m_right = CheckNumberOrName (m_attribute.IndirectPropertyNameRight, type, out m_valueRight);
			}
		}

		/// <summary>
		/// Returns the literal with info set to null, or returns null with info set to the checked
		/// property. For example, " -1.5e2 " gives -150, and a property name gives null plus its
		/// PropertyInfo. An unknown name throws MissingMemberException.
		/// </summary>
		internal static decimal? CheckNumberOrName (string name, Type component, out PropertyInfo info) {
			decimal resolvedNumber;
			// Invariant culture makes "1,000.5" mean 1000.5 whatever the user's locale.
			if (decimal.TryParse(name, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo, out resolvedNumber)) {
				info = null;
				return resolvedNumber;
			}
			// "True" and "False" stand for 1 and 0, the values a bool property compares as.
			bool resolvedFlag;
			if (bool.TryParse (name, out resolvedFlag)) {
				info = null;
				return resolvedFlag ? decimal.One : decimal.Zero;
			}
			info = component.GetProperty (name, PropertyAccess);
			if (info == null) {
				throw new MissingMemberException (component.Name, name);
			}
			// Returning null for an accepted type tells the caller to read this property at
			// evaluation time.
			if (info.PropertyType == typeof (decimal) || info.PropertyType.IsSubclassOf (typeof (decimal)) || info.PropertyType == typeof (int) || info.PropertyType.IsSubclassOf (typeof (int)) || info.PropertyType == typeof (uint) || info.PropertyType.IsSubclassOf (typeof (uint)) || info.PropertyType == typeof (long) || info.PropertyType.IsSubclassOf (typeof (long)) || info.PropertyType == typeof (ulong) || info.PropertyType.IsSubclassOf (typeof (ulong)) || info.PropertyType == typeof (float) || info.PropertyType.IsSubclassOf (typeof (float)) || info.PropertyType == typeof (double) || info.PropertyType.IsSubclassOf (typeof (double)) || info.PropertyType == typeof (short) || info.PropertyType.IsSubclassOf (typeof (short)) || info.PropertyType == typeof (ushort) || info.PropertyType.IsSubclassOf (typeof (ushort)) || info.PropertyType == typeof (byte) || info.PropertyType.IsSubclassOf (typeof (byte)) || info.PropertyType == typeof (bool) || info.PropertyType.IsSubclassOf (typeof (bool))) {
				return null;
			}
			throw new InvalidCastException ("The property " + name + " doesn't derive from numeric value");
		}

		internal static decimal ValueResolve (object instance, PropertyInfo info) {
			if (info.PropertyType == typeof (bool) || info.PropertyType.IsSubclassOf (typeof (bool))) {
				// A bool property becomes 1 or 0 so it can be compared with numbers; Equals
				// against "True" shows the entry only while it is true.
				return (bool) info.GetValue (instance, null) ? decimal.One : decimal.Zero;
			}
			decimal? value = NumericTypeConverter.NumericToDecimal (info.GetValue (instance, null), true);
			// A null result from the converter counts as zero.
			return value == null ? decimal.Zero : value.Value;
		}

		internal static bool Comparer (decimal left, ShowIfComparison comparer, decimal right) {
			switch (comparer) {
				case ShowIfComparison.Equals:
					return left == right;

				case ShowIfComparison.NotEquals:
					return left != right;

				case ShowIfComparison.LessThan:
					return left < right;

				case ShowIfComparison.LessOrEqual:
					return left <= right;

				case ShowIfComparison.GreaterThan:
					return left > right;

				case ShowIfComparison.GreaterOrEqual:
					return left >= right;
			}
			// Reached only for a ShowIfComparison value outside the six handled cases.
			throw new Exception ("Internal error");
		}

		public bool Visible {
			get {
				if (!m_comparison.HasValue) {
					return ((bool) m_value.GetValue (m_instance, null));
				}
				// Property operands are read now, so the result follows the container's current
				// state. For example, "Count" GreaterThan "0" with Count = 3 tests 3 > 0, and the
				// entry is visible.
				decimal left = m_left ?? ValueResolve (m_instance, m_value);
				return Comparer (left, m_comparison.Value, m_right ?? ValueResolve (m_instance, m_valueRight));
			}
		}
	}
}
