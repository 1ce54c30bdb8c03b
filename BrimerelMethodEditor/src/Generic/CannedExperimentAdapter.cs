// CannedExperimentAdapter: lays out and paints a canned experiment as its picture, through ICannedExperiment.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Generic
{
	/// <summary>
	/// Draws a canned experiment from its image instead of the standard text icon: the image
	/// manager is built from the experiment's picture, the node takes the picture's proportions at
	/// the toolbox item height, and the picture is painted in the state of the node.
	/// </summary>
	public class CannedExperimentAdapter
	{
		private ICannedExperiment m_experiment;

		/// <summary>
		/// Initializes a new instance of the <see cref="CannedExperimentAdapter"/> class.
		/// </summary>
		/// <param name="experiment">The experiment drawn; it owns its image.</param>
		public CannedExperimentAdapter(ICannedExperiment experiment)
		{
			if (experiment == null)
			{
				throw new ArgumentNullException("experiment");
			}
			m_experiment = experiment;
		}

		/// <summary>
		/// Creates the image manager before layout when there is none, sized to the toolbox item
		/// height and the width that keeps the picture's proportions, so the layout takes the
		/// picture's shape.
		/// </summary>
		public void PrepareLayout()
		{
			if (m_experiment.ImageManagerForAdapter != null)
			{
				return;
			}

			ISpan size = m_experiment.Toolbox.ItemSize.Clone();
			Image image = m_experiment.Image;
			if (image != null && image.Width > 0 && image.Height > 0)
			{
				size.Width = size.Height * image.Width / image.Height;
			}
			CreateNewImageManager(size);
		}

		/// <summary>
		/// Replaces the experiment's image manager by one whose source is the experiment's picture,
		/// fitted and centred into a bitmap of the given size. Without a picture the bitmap is
		/// filled with the experiment's fill colour.
		/// </summary>
		public void CreateNewImageManager(ISpan size)
		{
			Size pixels = size.Round();
			pixels = new Size(Math.Max(1, pixels.Width), Math.Max(1, pixels.Height));

			IImageManager manager = m_experiment.Toolbox.CreateImageManager();
			using (Bitmap bitmap = new Bitmap(pixels.Width, pixels.Height))
			{
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					g.Clear(Color.Transparent);
					Image image = m_experiment.Image;
					if (image != null && image.Width > 0 && image.Height > 0)
					{
						g.InterpolationMode = InterpolationMode.HighQualityBicubic;
						// The smaller scale keeps the proportions: a 200x100 picture in 100x100
						// is drawn at 100x50, 25 pixels down.
						float scale = Math.Min((float)pixels.Width / image.Width, (float)pixels.Height / image.Height);
						SizeF drawn = new SizeF(image.Width * scale, image.Height * scale);
						g.DrawImage(image, new RectangleF((pixels.Width - drawn.Width) / 2, (pixels.Height - drawn.Height) / 2, drawn.Width, drawn.Height));
					}
					else
					{
						using (SolidBrush brush = new SolidBrush(m_experiment.FillColor))
						{
							g.FillRectangle(brush, 0, 0, pixels.Width, pixels.Height);
						}
					}
				}
				manager.Initialize(bitmap);
			}
			m_experiment.ImageManagerForAdapter = manager;
		}

		/// <summary>
		/// Paints the picture centred in the experiment's core bounds, in the visual state of the
		/// node, lets the experiment paint its text over it and removes the painted area from the
		/// region.
		/// </summary>
		public void PaintItem(Graphics g, IActivityNode node, Region region, decimal scale)
		{
			IArea bounds = m_experiment.CoreBounds;
			if (m_experiment.ImageManagerForAdapter == null)
			{
				CreateNewImageManager(bounds.Span);
			}

			IImageManager manager = m_experiment.ImageManagerForAdapter;
			IToolbox toolbox = m_experiment.Toolbox;
			IArea inner = toolbox.PaintToolbox.Center(manager, bounds);
			IArea scaled = toolbox.Scale(inner, scale);
			g.DrawImage(manager.Get(node.State.State, scaled.Span), scaled.Location.ToPointF());

			m_experiment.PaintTextForAdapter(g, inner, scale);

			region.Exclude(scaled.ToRectangeF());
		}
	}
}
