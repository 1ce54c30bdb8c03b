// EditorElements: the parts of the editor that an instrument shows, serializes or asks help for.
using System;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// Flags for the parts of the editor. Summary (1), Method (2) and Events (4) are the bits of
    /// the summary tab, the method pane and the selection pane. Bits 0-23 are the framework's
    /// panes, views and timed switches. Each global list is one bit (30, 32, 34, 36, 38): its
    /// button, its table and its help topic are the same flag; GlobalLists is all five, and
    /// DataDependentScans is the inclusion list, the table that an instrument gets for its data
    /// dependent scans; GlobalLockMasses is the lock mass list. Bits 24-26 and 39-57 are
    /// instrument features that a plug-in sets in Visible and tests with &amp;, each with its own
    /// bit; the free bits 27-29, 31, 33, 35 and 37 are left for more of them. The help topics that
    /// only IInstrumentValues.RequestHelp tells apart, in one switch, are no flags: they are the
    /// numbers 1, 2, ... in bits 58-63, which no flag uses and the framework never sends.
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
        LockMassesList = 1L << 30,
        InclusionList = 1L << 32,
        ExclusionList = 1L << 34,
        NeutralLoss = 1L << 36,
        TagMasses = 1L << 38,

        /// <summary>The first timed switch valve is the divert valve.</summary>
        TimedSwitchValve = DivertValve,
        /// <summary>The second timed switch valve is the valve of the divert valve pair.</summary>
        TimedSwitchValve2 = DivertValvePair,
        TuneFiles = Tunefile,

        /// <summary>The editor sets up the five global lists under these names; the button bar opens them
        /// under their list names.</summary>
        GlobalCommands = LockMassesList,
        GlobalVariables = InclusionList,
        GlobalMacroCommands = ExclusionList,
        GlobalMacroVariables = NeutralLoss,
        EventUserLabel = TagMasses,

        /// <summary>The tables of the global lists.</summary>
        LockMasses = LockMassesList,
        TableInclude = InclusionList,
        TableExclude = ExclusionList,
        NeutralLossListContent = NeutralLoss,
        MassTagListContent = TagMasses,
        PrecursorMasses = InclusionList,
        NeutralLosses = NeutralLoss,
        GlobalLists = LockMassesList | InclusionList | ExclusionList | NeutralLoss | TagMasses,

        /// <summary>The table of precursor masses for data dependent scans, the inclusion list.</summary>
        DataDependentScans = InclusionList,
        GlobalLockMasses = LockMassesList,

        FullScan = 1L << 39,
        Rt = 1L << 40,
        Fragmentation = 1L << 41,
        Ncd = 1L << 42,
        Stepped = 1L << 43,
        SelectedIonMonitoring = 1L << 44,
        Generic = 1L << 45,
        EditPanelForInjection = 1L << 46,
        VialPosition = 1L << 47,
        InjectionVolume = 1L << 48,
        InjectionVolumeRelativeOption = 1L << 49,
        SmartEditProgramming = 1L << 50,
        DynamicPollingControl = 1L << 51,
        WorkflowDataDirectory = 1L << 52,
        CopyAcquisitonToStudyAfterAcquisition = 1L << 53,
        WorkflowFilentemplate = 1L << 54,
        WorkflowSi = 1L << 55,
        GlobalMs2IncludeReactionTimeOption = 1L << 56,
        GlobalMs3IncludeReactionTimeOption = 1L << 57,
        GlobalOfflinemassCalibrationLowRes = 1L << 24,
        GlobalOfflinemassCalibration = 1L << 25,
        GlobalInternalMassCalibrationThreshold = 1L << 26,

        Chromatogram = 1L << 58,
        ExternalDiagram = 2L << 58,
        ExternalDiagramA = 3L << 58,
        ExternalDiagramPump = 4L << 58,
        ExternalDiagramDetector = 5L << 58,
        TriggerList = 6L << 58,
        RunTime = 7L << 58,
        ExperimentDescription = 8L << 58,
        Revision = 9L << 58,
        ScanEventGroups = 10L << 58,
        ScanEvents = 11L << 58,
        Methodseg = 12L << 58,
        WorkflowTargetedMSMS = 13L << 58,
        WorkflowShared = 14L << 58,
        WorkflowFullMS = 15L << 58,
        WorkflowDD = 16L << 58,
        WorkflowSetups = 17L << 58,
        CurrentTemplate = 18L << 58,
        SystemTemplate = 19L << 58
    }
}
