/*
 * Supplies help text for editor properties. A small table keyed by display name is checked first,
 * and any key not found there falls through to the generic instrument descriptions.
 */
using System.Collections.Generic;

namespace Brimerel.MethodEditor.Exactive
{
	internal class ExactivePropertyDescriptions : Dictionary<string,string>
	{
		private const string IntensityThreshold =
				"Enter the minimum intensity [counts/s] that a mass peak requires to " +
				"initiate a data dependent scan.";
		
		public ExactivePropertyDescriptions()
		{
			Add("Intensity threshold", IntensityThreshold);
		}
	}

	public class ExactiveDescriptions : Generic.InstrumentDescriptions
	{
		private static ExactivePropertyDescriptions m_descriptions = new ExactivePropertyDescriptions();

		/// <override/>
		public override string Lookup(string key)
		{
			string value;

			// Matching is case-sensitive because the dictionary uses the default string comparer.
			if (m_descriptions.TryGetValue(key, out value))
			{
				return value;
			}

			return base.Lookup(key);
		}
	}
}
