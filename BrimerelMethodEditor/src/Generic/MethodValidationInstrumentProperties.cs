// MethodValidationInstrumentProperties: tells whether a feature a method needs is present on this system.
using Brimerel.Prometheus.Data;

namespace Brimerel.MethodEditor.Generic
{
	/// <summary>
	/// Tells whether a feature named in a method (hardware capability or software licence) is
	/// valid on this system. "D20" and "Letterbox" are hardware, read from the instrument
	/// properties (or the assigned singleton when the values have none); every other name is a
	/// licence, valid only when it is among the selectable licences.
	/// </summary>
	public class MethodValidationInstrumentProperties
	{
		private readonly InstrumentValues m_instrumentValues;

		/// <summary>
		/// Initializes a new instance for the given instrument values, which may be null.
		/// </summary>
		public MethodValidationInstrumentProperties(InstrumentValues instrumentValues)
		{
			m_instrumentValues = instrumentValues;
		}

		/// <summary>
		/// Tells whether the feature is present. Unknown names and a missing hardware description
		/// count as absent.
		/// </summary>
		public bool IsValid(string feature)
		{
			switch (feature)
			{
				case "D20":
					return Hardware != null && Hardware.HasD20;
				case "Letterbox":
					return Hardware != null && Hardware.HasLetterbox;
				default:
					return m_instrumentValues != null
						&& m_instrumentValues.SelectableLicenses != null
						&& feature != null
						&& m_instrumentValues.SelectableLicenses.ContainsKey(feature);
			}
		}

		private InstrumentProperties Hardware
		{
			get
			{
				InstrumentProperties properties = (m_instrumentValues == null) ? null : m_instrumentValues.InstrumentProperties;
				if (properties == null && InstrumentProperties.SingletonAssigned)
				{
					properties = InstrumentProperties.Singleton;
				}
				return properties;
			}
		}
	}
}
