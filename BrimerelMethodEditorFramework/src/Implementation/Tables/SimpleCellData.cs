/*
 * Holds one table cell as display text, culture-invariant text and an optional raw value, each set
 * once by the constructor.
 */
namespace Brimerel.MethodEditor.Framework.Implementation.Tables
{
	using Brimerel.MethodEditor.Link.Data;

	internal class SimpleCellData : ICellData
	{
		public SimpleCellData(string text, string invariantText, object data)
		{
			Text = text;
			InvariantText = invariantText;
			Data = data;
		}

		public string Text { get; private set; }

		public string InvariantText { get; private set; }

		public object Data { get; private set; }
	}
}
