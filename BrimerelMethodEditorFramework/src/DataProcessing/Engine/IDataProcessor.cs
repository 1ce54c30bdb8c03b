// A processor that turns input of one data model into output of another.
namespace Brimerel.MethodEditor.DataProcessing.Engine
{
	/// <summary>
	/// A processor that an engine runs. It is found in the engine by the pair of data models
	/// it converts between.
	/// </summary>
	public interface IDataProcessor
	{
		/// <summary>
		/// Name of the data model that Process accepts.
		/// </summary>
		string InputDataModel { get; }

		/// <summary>
		/// Name of the data model that Process returns.
		/// </summary>
		string OutputDataModel { get; }

		/// <summary>
		/// Converts the input into the output. It is called on a worker thread; an exception
		/// becomes the ErrorResult of the job.
		/// </summary>
		object Process(object input);
	}
}
