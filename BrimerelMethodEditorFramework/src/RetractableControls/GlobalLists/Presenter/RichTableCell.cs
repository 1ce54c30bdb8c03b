using System.ComponentModel;
using Brimerel.MethodEditor.Link.Data;

namespace Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Presenter
{
	/// <summary>
	/// An implementation of <see cref="ICellData"/>
	/// </summary>
	internal class RichTableCell : ICellData
	{
		/// <summary>
		/// Constructor of <see cref="RichTableCell"/>. Should be accessed by <see cref="MemoryConservingSource{T}"/>.
		/// </summary>
		/// <param name="data">Data of the cell.</param>
		/// <param name="converter">Used for conversion in <see cref="Text"/>.</param>
		internal RichTableCell(object data, TypeConverter converter)
		{
			// The converter is not checked here; Text and InvariantText both call it for every
			// read, and the result is not cached.
			Data = data;
			Converter = converter;
		}

		/// <summary>
		/// Is the main use of this class: All data is converted to a readable string by use of <see cref="Converter"/>.
		/// </summary>
		public string Text
		{
			// ConvertToString uses the current culture, so this text can differ between machines;
			// use InvariantText for anything that is stored.
			get { return Converter.ConvertToString(Data); }
		}

		/// <summary>
		/// Data is converted to a readable string by use of <see cref="Converter"/> and <see cref="System.Globalization.CultureInfo.InvariantCulture"/>.
		/// </summary>
		public string InvariantText
		{
			get { return Converter.ConvertToInvariantString(Data); }
		}

		/// <summary>
		/// Gets the data of the respective table cell.
		/// </summary>
		/// <value>The object or value which is visualized.</value>
		public object Data { get; private set; }

		/// <summary>
		/// Used by <see cref="Text"/> property for conversion of data.
		/// </summary>
		private TypeConverter Converter { get; set; }
	} // RichTableCell
} // Namespace
