using System.Drawing;

namespace Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists
{
    /// <summary>
    /// Holds set of decorations for any kind of cell in lists
    /// </summary>
    public class CellDecoration
    {
        internal Color Foreground { get; set; }

        internal Color Background { get; set; }

        internal Color ForegroundSelection { get; set; }

        internal Color BackgroundSelection { get; set; }

        /// <summary>
        /// Null means the font style is not overridden, unlike a set FontStyle.Regular.
        /// </summary>
        internal FontStyle? FontStyle { get; set; }

        internal CellDecoration()
        {
            // Color.Empty marks a colour as unset, so the cell keeps its default colour.
            this.Foreground = Color.Empty;
            this.Background = Color.Empty;
            this.ForegroundSelection = Color.Empty;
            this.BackgroundSelection = Color.Empty;
            this.FontStyle = null;
        }

        /// <summary>
        /// indicates whether or not the decorations is empty or not
        /// if the decoration is empty, it can be used to get the standard version of a cell
        /// </summary>
        internal bool IsStandard
        {
            get
            {
                // True only when no colour and no font style is set, so a fresh instance counts as
                // standard.
                return Foreground.IsEmpty && Background.IsEmpty && ForegroundSelection.IsEmpty && BackgroundSelection.IsEmpty && FontStyle == null;
            }
        }
    }
}
