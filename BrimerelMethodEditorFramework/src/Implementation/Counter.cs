/*
 * Hands out consecutive ids, starting at the toolbox's ScanElementIdStart and going up by one on
 * each GetNext call.
 */
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Framework.Implementation
{
	class Counter : ICounter
	{
		private int m_id;

		internal Counter(IToolbox toolbox)
		{
			m_id = toolbox.InstrumentValues.ScanElementIdStart;
		}

		#region ICounter Members

		public int GetNext()
		{
			return m_id++;
		}

		#endregion
	}
}
