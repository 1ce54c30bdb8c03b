#region Using directives

using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;

#endregion

namespace Brimerel.MethodEditor.Framework.Implementation.Tables
{
	/// <summary>
	/// This interface externalizes a portion of the data needed to
	/// process a table header, including reading or writing it.
	/// </summary>
	public interface ITableColumnHeaderInfo
	{
		/// <summary>
		/// A listing of the per-language table header names this structure
		/// will accept when reading a table in.  For consistency reasons,
		/// this should include at least the name that will be used on ToString/Save.
		/// </summary>
		string[] AcceptedHeaderNames { get; }

		/// <summary>
		/// Reference to the top level column or master this is bound to.
		/// </summary>
		TableField Column { get; }

		/// <summary>
		/// This is the header name for when the column internals are serialized out
		/// as per the method schema.
		/// </summary>
		string Header { get; }

		/// <summary>
		/// <em>true</em> if should be shown in tables.  Basically,
		/// everything except multiples that aren't type 'many' are false.
		/// </summary>
		bool Visible { get; }

		/// <summary>
		/// This is a weak reference to the master column that spawned this structure.
		/// </summary>
		TableColumnInfo Master { get; }

		/// <summary>
		/// This is the formatting mask supplied to double.ToString when coverting
		/// this property value to html for populating a table.
		/// </summary>
		string HtmlNumericFormatSpecifier { get; }

		/// <summary>
		/// Late binding of the IToolbox interface.
		/// </summary>
		IToolbox Toolbox { set; }
	}
}
