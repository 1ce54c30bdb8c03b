// ITimedSwitchSyringe: the timed syringe pump.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// The syringe pump presenter and its view.
    /// </summary>
    public interface ITimedSwitchSyringe
    {
        ISyringeView View { get; set; }
    }
}
