// Factory of the data processing engines that run registered processors in the background.
using Brimerel.MethodEditor.DataProcessing.Engine;

namespace Brimerel.MethodEditor.DataProcessing
{
	/// <summary>
	/// Creates data processing engines.
	/// </summary>
	public static class DataProcessorEngineFactory
	{
		/// <summary>
		/// Creates a new engine with no processors registered.
		/// </summary>
		public static IDataProcessorEngine CreateEngine()
		{
			return new DataProcessorEngine();
		}
	}
}
