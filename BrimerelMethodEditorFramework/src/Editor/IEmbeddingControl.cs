using System.Windows.Controls;
using System.Windows.Forms.Integration;

namespace Brimerel.MethodEditor.Framework.Editor
{
	/// <summary>
	/// Handle the relay between WindowsForms and WPF assemblies
	/// as well as the re-assertion of the WPF components inside
	/// the outer embed point.
	/// </summary>
	public interface IEmbeddingControl
	{
		/// <summary>
		/// General method to aggregate all the XAML user controls together, performing the functions of the outer embedder
		/// and also placing all the WF components into the inner embed points.
		/// </summary>
		void PerformFullLayout();

		/// <summary>
		/// Specific method to use when you want to update the displayed elements without having had to add or remove any. This
		/// will be used by the dynamic sketch control when it is showing or hiding the Primary Sketch because it didn't originally
		/// start out on PrimarySketch and it isn't being given the specific instance that it should do a proper layout into.
		/// </summary>
		/// <param name="userControl">The UserControl that should be used for a Dock.Fill layout inside the inner embedder.</param>
		void PerformXamlLayout(UserControl userControl);

		/// <summary>
		/// Form-Level control that may contain internal WPF user controls that are sensitive to mouse events
		/// and which will deliver mouse events to those elements.
		/// </summary>
		System.Windows.Forms.Control OuterEmbedder { get; }

		/// <summary>
		/// Form-Level control that may contain internal WPF user controls that are sensitive to mouse events
		/// and which will deliver mouse events to those elements.
		/// </summary>
		ElementHost InnerEmbedder { get; }
	}
}
