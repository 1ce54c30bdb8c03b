// Stand-in for Brimerel.Exactive.Licensing: the licences selectable on this system, by machine name; it grants none, only a caller's own code may add one.
namespace Brimerel.Exactive.Licensing
{
    using System.Collections.Generic;

    /// <summary>
    /// The selectable licences, keyed by their machine names. Nothing in the product fills it, so
    /// every licensed option stays locked until a caller adds a licence itself.
    /// </summary>
    public class LicenseDescriptionDictionary : Dictionary<string, LicenseDescription>
    {
    }
}
