// ICombinedInstrumentValues: the instrument values that the charge set editors read.
namespace Brimerel.MethodEditor.Link.Data
{
    /// <summary>
    /// The charge bits of a charge set and the text of an empty one. Bit 0 stands for unassigned
    /// charges, bit i for charge i.
    /// </summary>
    public interface ICombinedInstrumentValues
    {
        /// <summary>
        /// The highest charge that is shown on its own; higher ones are shown together.
        /// </summary>
        int ChargeSetBitLastVisible { get; }

        /// <summary>
        /// The highest charge bit.
        /// </summary>
        int ChargeSetBitMaximum { get; }

        /// <summary>
        /// The text of an empty set.
        /// </summary>
        string Dash { get; }
    }
}
