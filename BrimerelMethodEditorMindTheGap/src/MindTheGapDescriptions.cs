/*
 * Supplies help texts for method parameters. MindTheGapPropertyDescriptions is a dictionary filled
 * once with fixed texts, keyed by parameter name. MindTheGapDescriptions.Lookup checks that
 * dictionary first and falls back to the base InstrumentDescriptions lookup for any key it does
 * not hold. The nine scan range keys all map to one shared text.
 */
using System.Collections.Generic;

using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;

using Brimerel.MethodEditor.Generic;

namespace Brimerel.MethodEditor.MindTheGap
{
  /// <summary>
  /// dictionary with descriptions to every paramters
  /// </summary>
  internal class MindTheGapPropertyDescriptions : Dictionary<string, string>
  {
    #region Descriptions of single parameters
    
    /// <summary>
    /// One constant serves "Scan range" and "Scan range 1" to "Scan range 8", so editing it changes
    /// all nine entries at once.
    /// </summary>
    private const string ScanRange = "Scan range in m/z to be used (30 to 3000). Ratio of max/min cannot exceed factor 15. Minimum cannot be > 2,500 m/z. Scan ranges with first mass < 50 m/z may have reduced scan rates.";

    #endregion

    // constructor just fills descriptions
    public MindTheGapPropertyDescriptions()
    {
      // Keys are matched against the string given to Lookup with the default case-sensitive
      // ordinal comparison, so spelling and case must match exactly. Dictionary.Add throws on a
      // duplicate key. Because the static field below builds this object, a repeated key would
      // surface as a type initialization failure the first time MindTheGapDescriptions is used.
      Add("Filament on delay", "Wait this long after the run starts (Contact Closure) before turning on the filament.");
      Add("MS transfer line temp", "Set the temperature of the transfer line inside the vacuum manifold. Temperatures between 200C to 280C are recommended for most applications.");
      Add("Ion source temp", "Temperatures from 200 to 350 °C are recommended for most applications. See the software manual for optimal values.");
      Add("Ionization mode", "Set to match ionization mode of the analysis. The mode must be set to CI to turn on the CI gas.");
      Add("CI gas type", "Select the CI gas needed for the analysis. Configure the selected gas on Port A or Port B within Tune.");
      Add("CI gas flow", "Set the optimal flow for the selected gas type for the analysis. See the software manual for optimal values.");
      Add("Use tune emission current", "Select True to set the filament emission current to the value saved in the tune file during the acquisition. Select False to set the emission current in the method and override the value in the tune file.");
      Add("Emission current", "Set the emission current to be used during acquisition instead of the emission current in the tune file.");
      Add("Use tune electron energy", "Select True to set the filament voltage to the value saved in the tune file during the acquisition. Select False to set the filament voltage in the method and override the value in the tune file during acquisition. When setting low electron energies, the electron lens may also need to be set to a new value in the tune file. See the software manual for optimal values.");
      Add("Electron energy", "Set the voltage of the filament to this value during the acquisition instead of the value in the tune file(s).");
      Add("Use tune file C-Trap energy offset", "Select True to set the C-Trap energy offset to the value saved in the tune file during the acquisition. Select False to set the C-Trap energy offset in the method and override the value in the tune file during acquisition.");
      Add("C-Trap energy offset", "Set the C-Trap energy offset to this value during the acquisition instead of the value in the tune file(s). Customized offsets enhance trapping of some specific ions. Negative values favor fragmentation or low m/z ions. Positive values favor less fragmentation or high m/z ions.");
      Add("Cal gas level", "This setting allows turning on the cal gas to the EI or higher CI level during the acquisition.");
      // Each numbered scan range needs its own key, because the lookup is by exact name and does
      // not strip the number.
      Add("Scan range", ScanRange);
      Add("Scan range 1", ScanRange);
      Add("Scan range 2", ScanRange);
      Add("Scan range 3", ScanRange);
      Add("Scan range 4", ScanRange);
      Add("Scan range 5", ScanRange);
      Add("Scan range 6", ScanRange);
      Add("Scan range 7", ScanRange);
      Add("Scan range 8", ScanRange);
    }
  }
  
  // extend InstrumentDescriptions to add own descriptions
  public class MindTheGapDescriptions : InstrumentDescriptions
  {
    /// <summary>
    /// Static, so the dictionary is built once and shared by every MindTheGapDescriptions instance.
    /// After construction it is only read.
    /// </summary>
    static MindTheGapPropertyDescriptions m_descriptions = new MindTheGapPropertyDescriptions();

    #region descriptions lookup

    /// <summary>
    /// For example, "Scan range 3" returns the shared scan range text, while a key not added above
    /// is passed to base.Lookup. A null key makes TryGetValue throw ArgumentNullException before
    /// the fallback is reached.
    /// </summary>
    public override string Lookup(string key)
    {
      string desc;

      // returns text for key or null if there is none
      if (!m_descriptions.TryGetValue(key, out desc))
        return base.Lookup(key); // no: standard lookup

      // An empty description would still be returned here rather than falling back, because only a
      // missing key reaches base.Lookup.
      return desc; // yes: plain instrument free text
    }

    #endregion
  }
}
