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
        UserDefined,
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

        /// <summary>The short description under another name.</summary>
        ShortDescription = Short,

        /// <summary>The tooltip text under another name.</summary>
        ToolTipText = Tooltip
    }
}
