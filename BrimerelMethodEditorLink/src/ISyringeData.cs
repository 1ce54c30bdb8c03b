// ISyringeData: the settings of a syringe pump.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// Flow rate, syringe and end-of-run behaviour of a syringe pump.
    /// </summary>
    public interface ISyringeData
    {
        bool StopAtEndOfRun { get; set; }
        decimal FlowRate { get; set; }
        decimal InnerDiameter { get; set; }
        SyringeType SyringeType { get; set; }
    }
}
