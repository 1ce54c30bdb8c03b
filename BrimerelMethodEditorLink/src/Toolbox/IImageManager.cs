// IImageManager: serves a node's image in a given visual state and size.
using System.Drawing;

namespace Brimerel.MethodEditor.Link.Toolbox
{
    /// <summary>
    /// Serves an image with the glow of a state, at a size.
    /// </summary>
    public interface IImageManager
    {
        ISpan SourceSize { get; }

        /// <summary>
        /// Takes the image that the manager serves.
        /// </summary>
        void Initialize(Image sourceImage);

        Image Get(ActivityNodeState state, ISpan size);
    }
}
