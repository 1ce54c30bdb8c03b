// The Deukalion experiments' base: a DeukalionAction painted through a CannedExperimentAdapter.
using System.Drawing;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Deukalion
{
    /// <summary>
    /// A toolbox action whose painting and image management go through a CannedExperimentAdapter.
    /// </summary>
    internal abstract class CannedExperiment : DeukalionAction, ICannedExperiment
    {
        /// <summary>
        /// The view property of a quantification experiment that holds its MS/MS confirmation; audit
        /// entries about the inclusion list name it as their location.
        /// </summary>
        internal const string TagQuantConfirmation = "MsMsConfirmation";

        private CannedExperimentAdapter m_adapter;

        private Image m_defaultImage;

        /// <summary>
        /// Initializes a new instance of the <see cref="CannedExperiment"/> class.
        /// </summary>
        /// <param name="toolbox">The toolbox.</param>
        /// <param name="instrumentValues">The instrument values.</param>
        /// <param name="defaultImage">The default image, or null where the subclass overrides Image.</param>
        internal CannedExperiment(IToolbox toolbox, InstrumentValues instrumentValues, Image defaultImage)
            : base(toolbox, instrumentValues)
        {
            // The instance takes ownership of the image and disposes it in Dispose.
            m_defaultImage = defaultImage;

            m_adapter = new CannedExperimentAdapter(this);
        }

        /// <override/>
        protected override void Dispose(bool disposeEvenManagedStuff)
        {
            if (disposeEvenManagedStuff)
            {
                // The field is cleared first, so a repeated Dispose does not dispose the image twice.
                Image image = m_defaultImage;
                m_defaultImage = null;

                if (null != image)
                {
                    image.Dispose();
                }
            }

            base.Dispose(disposeEvenManagedStuff);
        }

        /// <summary>
        /// The image painted for the experiment; subclasses that pass no image choose one here.
        /// </summary>
        public virtual Image Image
        {
            get
            {
                return m_defaultImage;
            }
        }

        /// <override/>
        public IImageManager ImageManagerForAdapter
        {
            get
            {
                return ImageManager;
            }
            set
            {
                ImageManager = value;
            }
        }

        /// <override/>
        public void PaintTextForAdapter(Graphics g, IArea inner, decimal scale)
        {
            // PaintText is overridden to draw nothing here, so this call goes to the base painting.
            base.PaintText(g, inner, scale);
        }

        /// <override/>
        public override void Layout(IPosition upperLeft)
        {
            // The adapter must prepare before the base layout runs.
            m_adapter.PrepareLayout();
            base.Layout(upperLeft);
        }

        /// <override/>
        protected override void CreateNewImageManager(ISpan size)
        {
            m_adapter.CreateNewImageManager(size);
        }

        /// <override/>
        protected override void PaintText(Graphics g, IArea inner, decimal scale)
        {
        }

        /// <override/>
        public override void PaintItem(Graphics g, IActivityNode node, Region region, decimal scale)
        {
            // All item drawing goes through the adapter instead of the base implementation.
            m_adapter.PaintItem(g, node, region, scale);
        }
    }
}
