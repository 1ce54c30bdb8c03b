// Stand-in for Brimerel.Exactive.Licensing: the description of one selectable licence; its presence in a LicenseDescriptionDictionary is all that is read.
namespace Brimerel.Exactive.Licensing
{
    /// <summary>
    /// One selectable licence. The callers only test that it is present.
    /// </summary>
    public class LicenseDescription
    {
    }
}
