// The state of one job of the data processor engine.
using System;
using System.Diagnostics;
using System.Threading;

namespace Brimerel.MethodEditor.DataProcessing.Engine
{
	/// <summary>
	/// A queued job with its result. Callers subscribe to Finished after Queue returned, so a
	/// handler added after the job ended is still called, on a pool thread.
	/// </summary>
	internal class DataProcessorState : IDataProcessorState
	{
		private readonly object m_lock = new object();
		private EventHandler m_finished;
		private bool m_isFinished;

		internal DataProcessorState(IDataProcessor processor, object input)
		{
			Processor = processor;
			Input = input;
		}

		internal IDataProcessor Processor { get; private set; }

		internal object Input { get; private set; }

		public object Output { get; private set; }

		public Exception ErrorResult { get; private set; }

		public event EventHandler Finished
		{
			add
			{
				bool late;
				lock (m_lock)
				{
					late = m_isFinished;
					if (!late)
					{
						m_finished += value;
					}
				}
				if (late)
				{
					ThreadPool.QueueUserWorkItem(unused =>
					{
						try
						{
							value(this, EventArgs.Empty);
						}
						catch (Exception e)
						{
							Trace.WriteLine("Finished handler of a data processing job failed: " + e);
						}
					});
				}
			}
			remove
			{
				lock (m_lock)
				{
					m_finished -= value;
				}
			}
		}

		/// <summary>
		/// Stores the result and raises Finished on the calling worker thread.
		/// </summary>
		internal void Complete(object output, Exception error)
		{
			EventHandler handler;
			lock (m_lock)
			{
				Output = output;
				ErrorResult = error;
				m_isFinished = true;
				handler = m_finished;
				m_finished = null;
			}
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}
}
