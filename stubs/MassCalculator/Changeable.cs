// Stand-in for Brimerel.MassCalculator: the parts of the input that the calculator control lets the user change.
namespace Brimerel.MassCalculator
{
    using System;

    /// <summary>
    /// Inputs editable in the control of <see cref="MassCalculator.CreateControl"/>.
    /// </summary>
    [Flags]
    public enum Changeable
    {
        /// <summary>The formula (elements, peptide or amino acid).</summary>
        Elements = 1,

        /// <summary>The charge state.</summary>
        Charge = 2,

        /// <summary>Everything.</summary>
        All = Elements | Charge
    }
}
