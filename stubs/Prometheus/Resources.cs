// Stand-in for the instrument software's images (Brimerel.Prometheus): each image is the one blank placeholder of the
// framework (002's Properties/Placeholder.ico, embedded in Stubs.dll).
namespace Brimerel.Prometheus
{
    using System.Drawing;
    using System.IO;

    /// <summary>
    /// Images of experiments and instruments; each get returns a new image, which the caller owns.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// The AIF experiment.
        /// </summary>
        public static Bitmap MethodAif => Placeholder();

        /// <summary>
        /// The Full MS experiment.
        /// </summary>
        public static Bitmap MethodFullMs => Placeholder();

        /// <summary>
        /// The Full MS / AIF experiment.
        /// </summary>
        public static Bitmap MethodFullMs_Aif => Placeholder();

        /// <summary>
        /// The Full MS / dd-AIF experiment.
        /// </summary>
        public static Bitmap MethodFullMs_ddAif => Placeholder();

        /// <summary>
        /// The Exactive, 70 by 70 pixels.
        /// </summary>
        public static Bitmap Exactive70
        {
            get
            {
                using (Bitmap image = Placeholder())
                {
                    return new Bitmap(image, 70, 70);
                }
            }
        }

        /// <summary>
        /// A new copy of the placeholder image.
        /// </summary>
        private static Bitmap Placeholder()
        {
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("Brimerel.Prometheus.Placeholder.ico"))
            using (Bitmap image = new Bitmap(stream))
            {
                return new Bitmap(image);
            }
        }
    }
}
