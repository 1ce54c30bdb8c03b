// DescriptionType: which text INode.Get returns about a node.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// Selects the text that a node describes itself with.
    /// </summary>
    public enum DescriptionType
    {
        Name,
        Short,
        Long,
        LongDescription,
        Brief,
        Detailed,
        Details,
        Verbose,
        Normal,
        Label,
        Method,
        Menu,
        Single,
        Grid,
        Tooltip,
        Electronic,
        Technical,
        toolTipText,
        headerText,
        imageText,
        parenthesesText,
        keyword,
        HintText,
        Description,
        BlockIdentifier,
        TreeComponent,
        Templatable,
        Pooled,
        ToString,
        Graph,
        Text,
        Summary,
        StatusBar,
        Status,
        StatusEx,
        Requirement,
        Overview,
        Help,
        FullName,
        Tree,
        Feedback,
        SimpleDescription,
        FullDescription,
        Full,
        MouseOver,
        GlobalOrderJob,
        Diagnostics,
        DiaOrTable,
        ExperimentFilter,
        ExperimentToolTip,
        Custom,
        Content,

        /// <summary>The short description under another name.</summary>
        ShortDescription = Short,

        /// <summary>The tooltip text under other names.</summary>
        ToolTipText = Tooltip,
        ToolTip = Tooltip,

        /// <summary>The node's location in audit and check entries, to which the group and the
        /// item are appended with dots, under other names.</summary>
        Cfr21 = Verbose,
        CfrName = Verbose,
        Path = Verbose,
        Invariant = Verbose,
        Tech = Verbose,
        Nomenclature = Verbose,
        Addressing = Verbose,
        Action = Verbose,
        Title = Verbose,
        UserDefined = Verbose
    }
}
