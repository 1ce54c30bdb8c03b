// EditorElements: the parts of the editor that an instrument shows, serializes or asks help for.
using System;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// Flags for the parts of the editor. Summary (1), Method (2) and Events (4) are the bits of
    /// the summary tab, the method pane and the selection pane.
    /// </summary>
    [Flags]
    public enum EditorElements : long
    {
        Summary = 1L << 0,
        Method = 1L << 1,
        Events = 1L << 2,
        Parameters = 1L << 3,
        ExperimentsList = 1L << 4,
        ExperimentsParameters = 1L << 5,
        NodeSketch = 1L << 6,
        Palette = 1L << 7,
        Templates = 1L << 8,
        TemplatesTree = 1L << 9,
        TemplateEditor = 1L << 10,
        DivertValve = 1L << 11,
        DivertValvePair = 1L << 12,
        DivertValveA = 1L << 13,
        DivertValveB = 1L << 14,
        ContactClosure = 1L << 15,
        SyringePump = 1L << 16,
        SyringeView = 1L << 17,
        Tunefile = 1L << 18,
        EventTunFile = 1L << 19,
        EventSwitchCloser = 1L << 20,
        EventSyringe = 1L << 21,
        EventCustom = 1L << 22,
        EventCustomB = 1L << 23,
        LockMasses = 1L << 29,
        LockMassesList = 1L << 30,
        TableInclude = 1L << 31,
        InclusionList = 1L << 32,
        TableExclude = 1L << 33,
        ExclusionList = 1L << 34,
        NeutralLossListContent = 1L << 35,
        NeutralLoss = 1L << 36,
        MassTagListContent = 1L << 37,
        TagMasses = 1L << 38,

        /// <summary>The first timed switch valve is the divert valve.</summary>
        TimedSwitchValve = DivertValve,
        /// <summary>The second timed switch valve is the valve of the divert valve pair.</summary>
        TimedSwitchValve2 = DivertValvePair,

        /// <summary>The editor sets up the five global lists under these names; the button bar opens them
        /// under their list names.</summary>
        GlobalCommands = LockMassesList,
        GlobalVariables = InclusionList,
        GlobalMacroCommands = ExclusionList,
        GlobalMacroVariables = NeutralLoss,
        EventUserLabel = TagMasses
    }
}
