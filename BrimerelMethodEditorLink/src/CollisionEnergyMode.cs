// CollisionEnergyMode: the kinds of collision energy an instrument offers, normalized (NCE) or absolute (CE).
using System;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// Flags for the collision energy kinds. The code names each kind in several ways: the
    /// normalized energy is Nce, Normalized and CollisionEnergy (XML type "NCE"), the absolute one
    /// is Ce, Absolute, Unnormalized and StepCollisionEnergy (XML type "CE"). Hcd offers both.
    /// The Deukalion names: the instrument offers both kinds (CombinationFractions) with the
    /// normalized one, a percentage, as its default (StepPercentage); CID energies are given in
    /// eV (Cid); its "(N)CE" editors take either kind (CidLow) and prefer the normalized one
    /// (CidHigh).
    /// </summary>
    [Flags]
    public enum CollisionEnergyMode
    {
        Nce = 1,
        Ce = 2,
        Normalized = Nce,
        CollisionEnergy = Nce,
        StepPercentage = Nce,
        CidHigh = Nce,
        Absolute = Ce,
        Unnormalized = Ce,
        StepCollisionEnergy = Ce,
        Cid = Ce,

        /// <summary>The HCD cell, which offers both kinds.</summary>
        Hcd = Nce | Ce,
        CombinationFractions = Nce | Ce,
        CidLow = Nce | Ce
    }
}
