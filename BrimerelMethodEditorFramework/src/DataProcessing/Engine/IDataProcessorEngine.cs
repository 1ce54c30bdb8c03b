// An engine that holds data processors and runs queued jobs in the background.
using System;

namespace Brimerel.MethodEditor.DataProcessing.Engine
{
	/// <summary>
	/// Holds the registered processors and runs queued jobs one after the other on a worker
	/// thread.
	/// </summary>
	public interface IDataProcessorEngine : IDisposable
	{
		/// <summary>
		/// Makes a processor available under its input and output data models.
		/// </summary>
		void Register(IDataProcessor processor);

		/// <summary>
		/// Gets the registered processor that converts inputDataModel into outputDataModel.
		/// </summary>
		IDataProcessor this[string inputDataModel, string outputDataModel] { get; }

		/// <summary>
		/// Queues a job of the processor on the input and returns its state at once.
		/// </summary>
		IDataProcessorState Queue(IDataProcessor processor, object input);
	}
}
