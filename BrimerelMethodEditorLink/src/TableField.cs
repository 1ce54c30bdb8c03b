// TableField: the columns of a mass list table, as flags.
using System;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// One bit per table column, combined into masks of required, essential and visible columns.
    /// A row holds thirteen columns; the code names most of them in more than one way, and those
    /// names are the same bit. Number is the lowest column bit.
    /// </summary>
    [Flags]
    public enum TableField
    {
        None = 0,
        BitsClear = None,
        Unknown = None,

        /// <summary>m/z of the row.</summary>
        Number = 0x0001,
        /// <summary>Difference to an m/z.</summary>
        DeltaMz = 0x0002,
        /// <summary>Formula and species in one cell.</summary>
        Cfr21Id = 0x0004,
        Formula = 0x0008,
        Species = 0x0010,
        Polarity = 0x0020,
        TimeStart = 0x0040,
        TimeEnd = 0x0080,
        /// <summary>Collision energy, NCE or CE.</summary>
        CollisionEnergy = 0x0100,
        MsxGroupId = 0x0200,
        ChargeState = 0x0400,
        SourceCid = 0x0800,
        Comment = 0x1000,
        /// <summary>An HCD energy column; no table of the framework has it.</summary>
        HighEnergyColliosionDissociation = 0x2000,

        Mz = Number,
        ValueMz = Number,
        Mass = Number,
        MassTag = Number,
        StartMass_m = Number,
        InclusionMass = Number,
        EndMass_m = Number,

        DeltaMass = DeltaMz,
        MassDelta = DeltaMz,
        XicCount = DeltaMz,

        FormulaWithSpecies = Cfr21Id,
        All = Cfr21Id,
        AllFormulaFields = Cfr21Id,

        Chemical = Formula,
        NeutralField = Formula,
        FormulaColumn = Formula,

        SpeciesField = Species,

        PolarityField = Polarity,
        Field_PolText = Polarity,

        Start = TimeStart,
        StartTime = TimeStart,
        RetentionStart = TimeStart,
        RetentionTime = TimeStart,
        Field_Time = TimeStart,

        End = TimeEnd,
        EndTime = TimeEnd,
        RetentionEnd = TimeEnd,
        DwellTime = TimeEnd,
        /// <summary>The end of a row's time window.</summary>
        Field_TimeWin = TimeEnd,

        Nce = CollisionEnergy,
        Energy = CollisionEnergy,
        Conditions = CollisionEnergy,
        NormalizedCollisionEnergy = CollisionEnergy,
        Ce = CollisionEnergy,

        MsxGroup = MsxGroupId,
        GroupId = MsxGroupId,
        MSxId = MsxGroupId,

        Charge = ChargeState,
        ChargeField = ChargeState,
        ChargeSet = ChargeState,

        SourceCID = SourceCid,

        ColumnComment = Comment
    }
}
