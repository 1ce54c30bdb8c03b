// Stand-in for Infragistics themed explorer drawing (Infragistics.Win.ThemedExplorer): the open/close button that ToolsAndTemplates draws on group headers.
namespace Infragistics.Win.ThemedExplorer
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using System.Windows.Forms.VisualStyles;

    /// <summary>
    /// The kind of explorer button: Open expands a group, Close collapses it.
    /// </summary>
    public enum ExplorerButtonType
    {
        Open,
        Close,
    }

    /// <summary>
    /// The state of an explorer button; Hot and Pressed combine.
    /// </summary>
    [Flags]
    public enum ExplorerButtonState
    {
        Normal = 0,
        Hot = 1,
        Pressed = 2,
    }

    /// <summary>
    /// The themes that elements are drawn with.
    /// </summary>
    public static class XPThemes
    {
        private static readonly ExplorerTheme s_explorer = new ExplorerTheme();

        /// <summary>
        /// Gets the explorer bar theme.
        /// </summary>
        public static ExplorerTheme Explorer
        {
            get
            {
                return s_explorer;
            }
        }
    }

    /// <summary>
    /// Draws the parts of an explorer bar with the OS theme where it is on, else by hand in system colors.
    /// </summary>
    public class ExplorerTheme
    {
        /// <summary>
        /// Draws an open or close button into rect, limited to clipRect.
        /// </summary>
        public void DrawButton(ExplorerButtonType buttonType, ExplorerButtonState buttonState, ref UIElementDrawParams drawParams, Rectangle rect, Rectangle clipRect)
        {
            Graphics graphics = drawParams.Graphics;
            if ( Application.RenderWithVisualStyles )
            {
                VisualStyleElement element = ThemeElement(buttonType, buttonState);
                if ( VisualStyleRenderer.IsElementDefined(element) )
                {
                    new VisualStyleRenderer(element).DrawBackground(graphics, rect, clipRect);
                    return;
                }
            }
            GraphicsState state = graphics.Save();
            try
            {
                graphics.SetClip(clipRect, CombineMode.Intersect);
                DrawClassicButton(graphics, buttonType, buttonState, rect);
            }
            finally
            {
                graphics.Restore(state);
            }
        }

        /// <summary>
        /// Gets the OS theme's part for a button.
        /// </summary>
        private static VisualStyleElement ThemeElement(ExplorerButtonType buttonType, ExplorerButtonState buttonState)
        {
            bool pressed = (buttonState & ExplorerButtonState.Pressed) != 0;
            bool hot = (buttonState & ExplorerButtonState.Hot) != 0;
            if ( buttonType == ExplorerButtonType.Close )
            {
                return pressed ? VisualStyleElement.ExplorerBar.NormalGroupCollapse.Pressed
                    : hot ? VisualStyleElement.ExplorerBar.NormalGroupCollapse.Hot
                    : VisualStyleElement.ExplorerBar.NormalGroupCollapse.Normal;
            }
            return pressed ? VisualStyleElement.ExplorerBar.NormalGroupExpand.Pressed
                : hot ? VisualStyleElement.ExplorerBar.NormalGroupExpand.Hot
                : VisualStyleElement.ExplorerBar.NormalGroupExpand.Normal;
        }

        /// <summary>
        /// Draws a round button with a double chevron, pointing up to close and down to open.
        /// </summary>
        internal static void DrawClassicButton(Graphics graphics, ExplorerButtonType buttonType, ExplorerButtonState buttonState, Rectangle rect)
        {
            int d = Math.Min(rect.Width, rect.Height) - 1;
            if ( d < 4 )
            {
                return;
            }
            Rectangle circle = new Rectangle(rect.Left + (rect.Width - d) / 2, rect.Top + (rect.Height - d) / 2, d, d);
            Color face = SystemColors.Window;
            if ( (buttonState & ExplorerButtonState.Pressed) != 0 )
            {
                face = SystemColors.ControlDark;
            }
            else if ( (buttonState & ExplorerButtonState.Hot) != 0 )
            {
                face = SystemColors.ControlLight;
            }
            SmoothingMode smoothing = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using ( Brush brush = new SolidBrush(face) )
            using ( Pen ring = new Pen(SystemColors.ControlDark) )
            using ( Pen chevron = new Pen(SystemColors.ControlText, 1.5f) )
            {
                graphics.FillEllipse(brush, circle);
                graphics.DrawEllipse(ring, circle);

                // Two chevrons of half width a, stacked s apart and centred in the circle.
                float cx = circle.Left + d / 2f;
                float cy = circle.Top + d / 2f;
                float a = Math.Max(2f, d / 5f);
                float s = a * 0.75f;
                float top = cy - (a / 2f + s) / 2f;
                for ( int i = 0; i < 2; i++ )
                {
                    float t = top + i * s;
                    if ( buttonType == ExplorerButtonType.Close )
                    {
                        graphics.DrawLines(chevron, new PointF[] { new PointF(cx - a, t + a / 2f), new PointF(cx, t), new PointF(cx + a, t + a / 2f) });
                    }
                    else
                    {
                        graphics.DrawLines(chevron, new PointF[] { new PointF(cx - a, t), new PointF(cx, t + a / 2f), new PointF(cx + a, t) });
                    }
                }
            }
            graphics.SmoothingMode = smoothing;
        }
    }
}
