// IPaintToolboxForms: the painting helpers that the toolbox offers to nodes.
using System.Drawing;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// Painting helpers of the toolbox.
    /// </summary>
    public interface IPaintToolboxForms
    {
        Font Small { get; }
        float FramePenWidth { get; }
        float FeedbackBorder { get; }

        Color Gamma(Color c, double value);
        decimal RadiusFor(IArea r);

        /// <summary>
        /// The part of position that holds the manager's image at its own aspect ratio, centred.
        /// </summary>
        IArea Center(IImageManager manager, IArea position);

        void Draw(string text, Font font, Graphics g, IArea layoutArea, decimal scale, Color color, StringAlignment halign, StringAlignment valign);

        /// <summary>
        /// Paints the rounded frame of a node in the look of its state, and leaves the region
        /// without it.
        /// </summary>
        void Badge(Graphics g, IArea rect, Color border, Color interior, decimal scale, ActivityNodeState state, Region region);

        /// <summary>
        /// A framed icon of the given size that shows the text.
        /// </summary>
        Bitmap CreateStandardIcon(string text, ISpan outerSize, Color border, Color fill, Color textColor);
    }
}
