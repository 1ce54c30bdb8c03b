/*
 * Exposes a selectable item's descriptions, bound text and a nullable decimal value.
 */
#region Using directives


#endregion

namespace  Brimerel.MethodEditor.Framework.Helper
{
	internal interface INumericSelectionItem
	{
		string PropertyDescription { get; }
		string Description { get; }
		decimal? Value { get; }
		string Bound { get; }
	}
}
