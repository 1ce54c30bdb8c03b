using Brimerel.Framework.Attributes;
using Brimerel.MethodEditor.Framework.Editor.Helper;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Presenter
{
	/// <summary>
	/// Interpretation of a <see cref="ITable"/> as <see cref="ITableNeutralLoss"/> template.
	/// </summary>
	[WarnOfMissingTranslations]
	internal class NeutralLossListPresenter : TablePresenter, ITableNeutralLoss
	{
		#region Construction
		/// <summary>
		/// Specifies the TableFields which need to be present in order to create a valid <see cref="ITableNeutralLoss"/>.
		/// </summary>
		/// <remarks>which <see cref="TableField"/>s need to be checked>
		/// This type of table is not created by the system. Therefore it is not indispensable.
		/// </remarks>
		private const TableField RequiredColumns = TableField.ValueMz;

		/// <summary>
		/// Specifies the TableFields which need to contain a valid value in order to create a valid <see cref="ITableNeutralLoss"/>.
		/// </summary>
		/// <remarks>which <see cref="TableField"/>s need to be checked>
		/// NeutralLoss is per definition a mass difference [+] to the precursor.
		/// </remarks>
		private const TableField EssentialColumns = TableField.ValueMz | TableField.RetentionTime | TableField.DwellTime;


		/// <summary>
		/// Creates an  <see cref="TablePresenter"/> instance that is able to interpret a <see cref="ITable"/> as <see cref="ITableNeutralLoss"/> structure.
		/// </summary>
		/// <param name="toolbox">link to mass calculator etc.</param>
		/// <param name="instanceData">method specific constant information</param>
		internal NeutralLossListPresenter(IToolbox toolbox, InstanceData instanceData)
			: base(RequiredColumns, EssentialColumns, toolbox, instanceData, EditorElements.NeutralLossListContent)
		{ }
		#endregion


		/// <summary>
		/// Title of view that displays the Table
		/// </summary>
		public override string Title { get { return "Neutral Losses"; } }

		/// <summary>
		/// Gets a string that can be used to give this kind of type/presenter a unique name.
		/// </summary>
		public override string Suffix { get { return "nl-masses"; } }

		/// <summary>
		/// Keyword as it is specified by the 21CFR guidelines
		/// </summary>
		protected override string Cfr21Title { get { return "NeutralLossList"; } }

		/// <summary>
		/// XML tag used for the information this presenter is interpreting
		/// </summary>
		protected override string XmlTableType { get { return "NeutralLossMasses"; } }

		/// <summary>
		/// type of interface of the ITable that is accepted by this TablePresenter.
		/// </summary>
		protected override System.Type TableType { get { return typeof(ITableNeutralLoss); } }

		/// <summary>
		/// Gets the flag to allow/deny serialization of the element. If the flag is not set this element is not
		/// created via its Clone-method. When the element is a node in a tree it is removed.
		/// </summary>
		internal override EditorElements SerializableFlag { get { return EditorElements.NeutralLossListContent; } }

		/// <summary>
		/// Returns the maximum allowed number of elements that can be stored in a neutral loss list.
		/// </summary>
		public override int DefaultMaximumRowCount { get { return 5000; } }

		/// <summary>
		/// Gets the default number of elements from which on the table sizes are reduced.
		/// </summary>
		public override int DefaultMinimumRowCountOfCompression { get { return 5001; } }

		/// <summary>
		/// Invokes the constructor of a new NeutralLossListPresenter.
		/// </summary>
		/// <remarks>The new instance does not share any state with the current one. In particular, cells and cell renderes may not be shared.</remarks>
		/// <returns>new instance of <see cref="ITableNeutralLoss"/>.</returns>
		protected override TablePresenter CreateNewInstance()
		{
			// Only the toolbox and instance data are passed on, so the copy starts without this
			// instance's cells or renderers.
			return new NeutralLossListPresenter(Toolbox, InstanceData);
		}
	} // class NeutralLossListPresenter
} // Namespace
