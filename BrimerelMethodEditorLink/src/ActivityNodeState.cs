// ActivityNodeState: the visual state of a node in the sketch, and the badge states of the paint toolbox.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// The visual state of a node. The first eight values index the image manager's glow cache
    /// (0 to 7); Selected, Compound and Hovered are bits that combine into one of them.
    /// The MouseHoveringOver values choose the highlight of a painted badge.
    /// </summary>
    public enum ActivityNodeState
    {
        None = 0,
        Selected = 1,
        TentativeClear = 2,
        TentativeSelect = 3,
        Highlighted = 4,
        TentativeHighlighted = 5,
        PostSelectHighlighted = 6,
        TentativePostSelectHighlighted = 7,

        /// <summary>The node is part of a compound (bit 2).</summary>
        Compound = TentativeClear,
        /// <summary>The mouse is over the node (bit 4).</summary>
        Hovered = Highlighted,

        /// <summary>A badge without highlight.</summary>
        Nothing = None,
        MouseHoveringOver = 8,
        MouseHoveringOverOverlaying = 9,
        MouseHoveringOverOverlayingOverHover = 10,
        MouseHoveringOverOverlayingOverLimited = 11,
        MouseHoveringOverOverlayingOverWarning = 12,
        MouseHoveringOverOverlayingOverLimitedStopped = 13,
        MouseHoveringOverOverlayingOverWarningStopped = 14
    }
}
