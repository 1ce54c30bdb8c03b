// Stand-in for the instrument software's images (Brimerel.Prometheus): each image is the one blank placeholder of the
// framework (BrimerelMethodEditorFramework/src/Properties/Placeholder.ico, embedded in Stubs.dll).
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
        /// The DIA experiment.
        /// </summary>
        public static Bitmap MethodDia => Placeholder();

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
        /// The HMR AIF experiment.
        /// </summary>
        public static Bitmap MethodHmrAif => Placeholder();

        /// <summary>
        /// The HMR Full MS experiment.
        /// </summary>
        public static Bitmap MethodHmrFullMs => Placeholder();

        /// <summary>
        /// The neutral-loss triggered experiment.
        /// </summary>
        public static Bitmap MethodNlTrigger => Placeholder();

        /// <summary>
        /// The neutral-loss triggered experiment with multiple charge states.
        /// </summary>
        public static Bitmap MethodNlTriggers => Placeholder();

        /// <summary>
        /// The quantification Full MS experiment.
        /// </summary>
        public static Bitmap MethodQuanFullMs => Placeholder();

        /// <summary>
        /// The quantification Full MS experiment with MS/MS confirmation.
        /// </summary>
        public static Bitmap MethodQuanFullMsConfirmation => Placeholder();

        /// <summary>
        /// The PRM experiment.
        /// </summary>
        public static Bitmap MethodQuanPrm => Placeholder();

        /// <summary>
        /// The Targeted-SIM / dd-MS² experiment.
        /// </summary>
        public static Bitmap MethodQuanQual => Placeholder();

        /// <summary>
        /// The Targeted-SIM / dd-MS² experiment with multiple charge states.
        /// </summary>
        public static Bitmap MethodQuanQuals => Placeholder();

        /// <summary>
        /// The quantification SIM experiment.
        /// </summary>
        public static Bitmap MethodQuanSim => Placeholder();

        /// <summary>
        /// The quantification SIM experiment with MS/MS confirmation.
        /// </summary>
        public static Bitmap MethodQuanSimConfirmation => Placeholder();

        /// <summary>
        /// The Targeted-SIM experiment.
        /// </summary>
        public static Bitmap MethodTargetedSimFullMs => Placeholder();

        /// <summary>
        /// The TMT experiment.
        /// </summary>
        public static Bitmap MethodTmt => Placeholder();

        /// <summary>
        /// The TMT experiment with multiple charge states.
        /// </summary>
        public static Bitmap MethodTmts => Placeholder();

        /// <summary>
        /// The TopN experiment.
        /// </summary>
        public static Bitmap MethodTopN => Placeholder();

        /// <summary>
        /// The TopN experiment with multiple charge states.
        /// </summary>
        public static Bitmap MethodTopNs => Placeholder();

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
