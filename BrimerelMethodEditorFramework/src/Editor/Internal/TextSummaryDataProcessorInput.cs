// The input of a text summary job: the method, the line length and the font of the summary.
using System.Drawing;
using System.Globalization;
using Brimerel.MethodEditor.Link;

namespace Brimerel.MethodEditor.Framework.Editor.Internal
{
	/// <summary>
	/// What TextSummaryDataProcessor summarizes and how wide. It is created on the UI thread,
	/// whose culture it keeps for the worker thread.
	/// </summary>
	internal class TextSummaryDataProcessorInput
	{
		internal TextSummaryDataProcessorInput()
		{
			Culture = CultureInfo.CurrentCulture;
		}

		/// <summary>
		/// The method to summarize.
		/// </summary>
		public IMethod Method { get; set; }

		/// <summary>
		/// The number of characters per line of the summary.
		/// </summary>
		public int LineLength { get; set; }

		/// <summary>
		/// The font whose name and size the RTF summary declares.
		/// </summary>
		public Font Font { get; set; }

		/// <summary>
		/// The culture of the numbers and texts in the summary.
		/// </summary>
		internal CultureInfo Culture { get; private set; }
	}
}
