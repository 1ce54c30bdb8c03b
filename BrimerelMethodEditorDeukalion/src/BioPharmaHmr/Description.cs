/*
 * Maps HMR property labels to help text, with the generic instrument descriptions as a fallback.
 * HmrPropertyDescriptions fills its dictionary once in the constructor, and HmrDescriptions shares
 * one static instance of it; Lookup answers from that instance and passes any unknown key to
 * base.Lookup.
 */
#region Using directives
using Brimerel.MethodEditor.Generic;
using System.Collections.Generic;
#endregion

namespace Brimerel.MethodEditor.Deukalion.BioPharmaHmr
{
  internal class HmrPropertyDescriptions : Dictionary<string, string>
  {
    #region Non-public members
    private const string SteppedCE = "Absolute collision energies [eV]. For stepped CE, up to 3 values are selectable.";
    private const string Polarity = "HMR experiments can only be run in positive polarity";
    private const string InSourceCid = "Specify an optional in-source CID collision energy (eV) [0.0 to 200.0]. The value will be reduced to 150 for non-NSI sources in the instrument.";
    private const string ScanRange = "Scan range in m/z to be used [350 to 8000]. Any minimum value from 350.0 to 2500.0 m/z and any maximum value from 400.0 to 8000.0 m/z is supported.";
    #endregion

    /// <summary>
    /// Add throws on a duplicate key, so each label may appear only once. The default comparer is
    /// used, so keys are matched case-sensitively.
    /// </summary>
    public HmrPropertyDescriptions()
    {
      Add("Polarity", Polarity);
      Add("In-source CID", InSourceCid);
      Add("Scan range", ScanRange);
      Add("CE / stepped CE", SteppedCE);
    }
  }

  public class HmrDescriptions : InstrumentDescriptions
  {
    private static HmrPropertyDescriptions m_descriptions = new HmrPropertyDescriptions();

    public override string Lookup(string key)
    {
      string description;
      // A miss here is not an error: the key simply falls through to the generic descriptions.
      if (!m_descriptions.TryGetValue(key, out description))
        return base.Lookup(key);

      return description;
    }
  }
}
