using System.Windows;
using System.Windows.Forms;
using System.Drawing;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Management;
using Brimerel.MethodEditor.Generic;

namespace Brimerel.MethodEditor.Exactive
{
	/// <summary>
	/// A toolbox action whose painting and image management go through a CannedExperimentAdapter.
	/// </summary>
	public abstract class CannedExperiment : PrometheusAction, ICannedExperiment
	{
		private CannedExperimentAdapter m_adapter;

		private Image m_defaultImage;

		/// <summary>
		/// Initializes a new instance of the <see cref="CannedExperiment"/> class.
		/// </summary>
		/// <param name="toolbox">The toolbox.</param>
		/// <param name="instrumentValues">The instrument values.</param>
		/// <param name="defaultImage">The default image.</param>
		public CannedExperiment(IToolbox toolbox, InstrumentValues instrumentValues, System.Drawing.Image defaultImage) : base(toolbox, instrumentValues)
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
				// The field is cleared before disposing, so a repeated Dispose call does not
				// dispose the image twice.
				Image image = m_defaultImage; m_defaultImage = null;

				if (null != image)
				{
					image.Dispose();
				}
			}

			base.Dispose(disposeEvenManagedStuff);
		}

		/// <override/>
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
			// PaintText is overridden to do nothing here, so this call goes to the base painting.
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
		public override void PaintItem(System.Drawing.Graphics g, IActivityNode node, System.Drawing.Region region, decimal scale)
		{
            // All item drawing goes through the adapter instead of the base implementation.
            m_adapter.PaintItem(g, node, region, scale);
		}
	}
}
