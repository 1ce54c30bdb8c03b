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
        Color Gamma(Color c, double value);
        decimal RadiusFor(IArea r);

        /// <summary>
        /// The part of position that holds the manager's image at its own aspect ratio, centred.
        /// </summary>
        IArea Center(IImageManager manager, IArea position);

        void Draw(string text, Font font, Graphics g, IArea layoutArea, decimal scale, Color color, StringAlignment halign, StringAlignment valign);
    }
}
