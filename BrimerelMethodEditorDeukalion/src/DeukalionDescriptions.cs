// Deukalion help texts for the (N)CE rows, looked up by [DescriptionName(key, typeof(DeukalionDescriptions))].
using System.Collections.Generic;
using Brimerel.MethodEditor.Generic;

namespace Brimerel.MethodEditor.Deukalion
{
    /// <summary>
    /// Help texts specific to this instrument, keyed by the description name.
    /// </summary>
    internal class DeukalionPropertyDescriptions : Dictionary<string, string>
    {
        private const string SteppedNce = "Collision energies are normalized to m/z 500, z=1. For stepped NCE, up to 3 values are "
                                          + "selectable. A switch to absolute collision energies (CE) [eV] is possible.";

        /// <summary>
        /// The dd-MS² / dd-SIM rows accept "-" for a data dependent SIM scan, so their text says so.
        /// </summary>
        private const string SteppedNceMsMs = SteppedNce + " Enter \"-\" for data dependent SIM scans.";

        public DeukalionPropertyDescriptions()
        {
            Add("(N)CE / stepped (N)CE", SteppedNce);
            Add("(N)CE / stepped (N)CE_MsMs", SteppedNceMsMs);
        }
    }

    public class DeukalionDescriptions : InstrumentDescriptions
    {
        /// <summary>
        /// One shared table for all instances; it is only read after construction.
        /// </summary>
        private static DeukalionPropertyDescriptions m_descriptions = new DeukalionPropertyDescriptions();

        /// <summary>
        /// Local texts take precedence; any other key falls back to the generic instrument descriptions.
        /// </summary>
        public override string Lookup(string key)
        {
            string description;
            if (!m_descriptions.TryGetValue(key, out description))
            {
                return base.Lookup(key);
            }

            return description;
        }
    }
}
