// The data processor that turns a method into its RTF text summary for the Summary tab.
using System.Text;
using Brimerel.MethodEditor.DataProcessing.Engine;
using Brimerel.MethodEditor.Framework.Translator;
using Brimerel.MethodEditor.Link;

namespace Brimerel.MethodEditor.Framework.Editor.Internal
{
	/// <summary>
	/// Writes the formatted summary of the method and lays it out as RTF text of the given line
	/// length with RtfTextSummaryTranslator.
	/// </summary>
	internal class TextSummaryDataProcessor : IDataProcessor
	{
		/// <summary>
		/// The input data model: a TextSummaryDataProcessorInput.
		/// </summary>
		public const string InputDataModel = "Method";

		/// <summary>
		/// The output data model: the summary as an RTF string.
		/// </summary>
		public const string OutputDataModel = "RtfTextSummary";

		string IDataProcessor.InputDataModel
		{
			get { return InputDataModel; }
		}

		string IDataProcessor.OutputDataModel
		{
			get { return OutputDataModel; }
		}

		/// <summary>
		/// Returns the RTF document of the summary of the input's method.
		/// </summary>
		public object Process(object input)
		{
			TextSummaryDataProcessorInput summaryInput = (TextSummaryDataProcessorInput)input;
			StringBuilder text = new StringBuilder();
			summaryInput.Method.Summarize(text, summaryInput.Culture, SummaryMode.Normal, 0);

			RtfTextSummaryTranslator translator = new RtfTextSummaryTranslator();
			translator.Parse(text, summaryInput.Culture);
			string rtf;
			translator.Layout(out rtf, summaryInput.LineLength, summaryInput.Font.Name, summaryInput.Font.SizeInPoints);
			return rtf;
		}
	}
}
