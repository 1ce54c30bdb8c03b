using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Brimerel.MethodEditor.Framework
{
    /// <summary>
    /// A static helper class to create the images for the navigation bar buttons.
    /// </summary>
    static class ButtonImage
    {
        /// <summary>
        /// Create an image list that contains an image scaled from the given image.
        /// </summary>
        /// <param name="size">Size of the scaled image to be created.</param>
        /// <param name="image">The image from which the scaled image should be created.</param>
        /// <returns>An image list that contains the scaled image.</returns>
        public static ImageList Create(int size, Image image)
        {
            ImageList imageList = new ImageList();
            Bitmap big = new Bitmap(size, size);
            using (Graphics g = Graphics.FromImage(big))
            {
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.SmoothingMode = SmoothingMode.HighQuality;
                // Clearing to transparent first keeps the areas the source image leaves uncovered
                // transparent in the list.
                g.Clear(Color.Transparent);
                g.DrawImage(image, new Rectangle(0, 0, big.Width, big.Height));
            }
            imageList.ColorDepth = ColorDepth.Depth8Bit;
            // The list always reports 70x70, whatever size is passed, so a bitmap of any other
            // size is rescaled again when the list draws it.
            imageList.ImageSize = new Size(70, 70);
            imageList.TransparentColor = Color.Transparent;
            imageList.Images.Add(big);
            return imageList;
        }
    }
}
