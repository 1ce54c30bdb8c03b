// The engine that runs queued data processing jobs in order on a pool thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Brimerel.MethodEditor.DataProcessing.Engine
{
	/// <summary>
	/// Runs queued jobs one after the other on a pool thread, so that jobs on the same data do
	/// not overlap. Queue never waits for a job.
	/// </summary>
	internal class DataProcessorEngine : IDataProcessorEngine
	{
		private readonly object m_lock = new object();
		private readonly List<IDataProcessor> m_processors = new List<IDataProcessor>();
		private readonly Queue<DataProcessorState> m_pending = new Queue<DataProcessorState>();
		/// <summary>
		/// True while a pool thread works through m_pending.
		/// </summary>
		private bool m_running;
		private bool m_disposed;

		public void Register(IDataProcessor processor)
		{
			lock (m_lock)
			{
				CheckDisposed();
				m_processors.Add(processor);
			}
		}

		public IDataProcessor this[string inputDataModel, string outputDataModel]
		{
			get
			{
				lock (m_lock)
				{
					CheckDisposed();
					foreach (IDataProcessor processor in m_processors)
					{
						if (processor.InputDataModel == inputDataModel && processor.OutputDataModel == outputDataModel)
						{
							return processor;
						}
					}
				}
				throw new KeyNotFoundException("No data processor converts " + inputDataModel + " into " + outputDataModel + ".");
			}
		}

		public IDataProcessorState Queue(IDataProcessor processor, object input)
		{
			DataProcessorState state = new DataProcessorState(processor, input);
			lock (m_lock)
			{
				CheckDisposed();
				m_pending.Enqueue(state);
				if (!m_running)
				{
					m_running = true;
					ThreadPool.QueueUserWorkItem(Work);
				}
			}
			return state;
		}

		/// <summary>
		/// Jobs still waiting are dropped without raising Finished. A job that is running ends
		/// and raises Finished.
		/// </summary>
		public void Dispose()
		{
			lock (m_lock)
			{
				m_disposed = true;
				m_pending.Clear();
				m_processors.Clear();
			}
		}

		private void CheckDisposed()
		{
			if (m_disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
		}

		/// <summary>
		/// Works through the pending jobs until none is left.
		/// </summary>
		private void Work(object unused)
		{
			while (true)
			{
				DataProcessorState state;
				lock (m_lock)
				{
					if (m_pending.Count == 0)
					{
						m_running = false;
						return;
					}
					state = m_pending.Dequeue();
				}

				object output = null;
				Exception error = null;
				try
				{
					output = state.Processor.Process(state.Input);
				}
				catch (Exception e)
				{
					error = e;
				}

				// A failing Finished handler must neither stop the later jobs nor end the process
				// from this pool thread.
				try
				{
					state.Complete(output, error);
				}
				catch (Exception e)
				{
					Trace.WriteLine("Finished handler of a data processing job failed: " + e);
				}
			}
		}
	}
}
