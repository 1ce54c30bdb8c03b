/*
 * Declares what a canned experiment offers for drawing itself: image, bounds, colours, and text
 * painting at a given scale for an adapter.
 */
namespace Brimerel.MethodEditor.Generic
{
	using System.Drawing;

	using Link.Toolbox;

	public interface ICannedExperiment
	{
		Image Image { get; }

		IToolbox Toolbox { get; }

		IArea CoreBounds { get; }

		IImageManager ImageManagerForAdapter { get; set; }

		void PaintTextForAdapter(Graphics g, IArea inner, decimal scale);

		Color FillColor { get; }

		Color TextColor { get; }
	}
}
