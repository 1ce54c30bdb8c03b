// The state of one queued data processing job.
using System;

namespace Brimerel.MethodEditor.DataProcessing.Engine
{
	/// <summary>
	/// The state of a queued job. Output and ErrorResult are valid once Finished was raised.
	/// </summary>
	public interface IDataProcessorState
	{
		/// <summary>
		/// Raised on a worker thread when the job has ended, with the state as sender.
		/// </summary>
		event EventHandler Finished;

		/// <summary>
		/// The processor's output, or null if the job failed.
		/// </summary>
		object Output { get; }

		/// <summary>
		/// The exception that ended the job, or null if it succeeded.
		/// </summary>
		Exception ErrorResult { get; }
	}
}
