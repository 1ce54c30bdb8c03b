// ITunefileData: one switch to a tune file at a point of the method time.
namespace Brimerel.MethodEditor.Link.Data
{
    /// <summary>
    /// The time of a tune file switch and the file switched to (null for none). Changed tells
    /// when either changes.
    /// </summary>
    public interface ITunefileData : IChanged
    {
        decimal SwitchingTime { get; set; }
        ITuneInformationReference Reference { get; set; }
    }
}
