// CollisionEnergyMode: the kinds of collision energy an instrument offers, normalized (NCE) or absolute (CE).
using System;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// Flags for the collision energy kinds. The code names each kind in several ways: the
    /// normalized energy is Nce, Normalized and CollisionEnergy (XML type "NCE"), the absolute one
    /// is Ce, Absolute, Unnormalized and StepCollisionEnergy (XML type "CE"). Hcd offers both.
    /// </summary>
    [Flags]
    public enum CollisionEnergyMode
    {
        Nce = 1,
        Ce = 2,
        Normalized = Nce,
        CollisionEnergy = Nce,
        Absolute = Ce,
        Unnormalized = Ce,
        StepCollisionEnergy = Ce,

        /// <summary>The HCD cell, which offers both kinds.</summary>
        Hcd = Nce | Ce
    }
}
