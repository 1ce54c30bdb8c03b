using Brimerel.Framework.Attributes;

using Brimerel.MethodEditor.Framework.Editor.Helper;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;


namespace Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Presenter
{
	/// <summary>
	/// Interpretation of a <see cref="ITable"/> as <see cref="ITableTags"/> template.
	/// </summary>
	[WarnOfMissingTranslations]
	internal class TagsListPresenter : TablePresenter, ITableTags
	{
		#region Construction
		/// <summary>
		/// Specifies the TableFields which need to be present in order to create a valid <see cref="ITableTags"/>.
		/// </summary>
		/// <remarks>
		/// The members of <see cref="TableField"/> names that correspond
		/// to columns that must exist in internal <see cref="TableData.Table{T}"/>
		/// if the <see cref="ITableTags"/> object to be created is to be valid.
		/// </remarks>
		private const TableField RequiredColumns = TableField.ValueMz;

		/// <summary>
		/// Specifies the TableFields which need to contain a valid value in order to create a valid <see cref="ITableTags"/>.
		/// </summary>
		/// <remarks>
		/// The members of <see cref="TableField"/> names that correspond
		/// to columns that must exist in internal <see cref="TableData.Table{T}"/>
		/// for all rows to create a valid <see cref="ITableTags"/> object.\n
		/// Furthermore <see cref="TableField.ValueMz"/> is specified mandatory.
		/// </remarks>
		private const TableField EssentialColumns = TableField.ValueMz | TableField.DwellTime;

		/// <summary>
		/// Initializes a new instance of the <see cref="TagsListPresenter" /> class.
		/// </summary>
		/// <param name="toolbox">An instance creating tools.</param>
		/// <param name="instanceData">Data which is specific for the current node.</param>
		internal TagsListPresenter(IToolbox toolbox, InstanceData instanceData)
			: base(RequiredColumns, EssentialColumns, toolbox, instanceData, EditorElements.MassTagListContent)
		{ }
		#endregion

		/// <summary>
		/// Gets a string that is used to specifically name this instance of editor element.
		/// </summary>
		/// <value>Name by which the element can be queried.</value>
		public override string Title { get { return "Mass Tags"; } }

		/// <summary>
		/// Gets a string that can be used to give this kind of type/presenter a unique name.
		/// </summary>
		public override string Suffix { get { return "tag-masses"; } }

		/// <summary>
		/// Gets a manufacturer specific id that is used by 21CFR exports.
		/// </summary>
		protected override string Cfr21Title { get { return "TagsList"; } }

		/// <summary>
		/// Gets a XML-identifier for the information that is interpreted
		/// </summary>
		protected override string XmlTableType { get { return "TagMasses"; } }

		/// <summary>
		/// Gets the presenter type policy.
		/// </summary>
		protected override System.Type TableType { get { return typeof(ITableTags); } }

		/// <summary>
		/// Interpretation will accept any number of mass tag lines
		/// </summary>
		public override int DefaultMaximumRowCount { get { return 5000; } }

		/// <summary>
		/// From this amount of mass tag lines compression will automatically be used.
		/// </summary>
		public override int DefaultMinimumRowCountOfCompression { get { return 5001; } }

		/// <summary>
		/// Gets the flag to allow/deny serialization of the element. If the flag is not set this element is not
		/// created via its Clone-method. When the element is a node in a tree it is removed.
		/// </summary>
		internal override EditorElements SerializableFlag { get { return EditorElements.MassTagListContent; } }

		/// <summary>
		/// Creates a new TagsPresenter object.
		/// The new instance does *not* share any state with the current one.
		/// </summary>
		/// <returns>A new instance of the current presentation type.</returns>
		protected override TablePresenter CreateNewInstance()
		{
			// Only the toolbox and instance data are passed on, so the new presenter shares no
			// cells or renderers with this one.
			return new TagsListPresenter(Toolbox, InstanceData);
		}
	} // CLASS TagsListPresenter
} // NameSpace
