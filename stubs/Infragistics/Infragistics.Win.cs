// Stand-in for Infragistics Win (Infragistics.Win): the appearance, draw filter and UI element types that ToolsAndTemplates uses.
namespace Infragistics.Win
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;

    /// <summary>
    /// Background colors of an element, filled as a vertical gradient from BackColor to BackColor2.
    /// </summary>
    public class Appearance
    {
        private Color m_backColor;
        private Color m_backColor2;

        /// <summary>
        /// Gets or sets the top color of the background; an empty color leaves the background undrawn.
        /// </summary>
        public Color BackColor
        {
            get
            {
                return m_backColor;
            }
            set
            {
                m_backColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the bottom color of the background; an empty color fills with BackColor alone.
        /// </summary>
        public Color BackColor2
        {
            get
            {
                return m_backColor2;
            }
            set
            {
                m_backColor2 = value;
            }
        }

        /// <summary>
        /// Fills a rectangle with the background colors.
        /// </summary>
        internal void FillBackground(Graphics graphics, Rectangle rect)
        {
            if ( m_backColor.IsEmpty || rect.Width <= 0 || rect.Height <= 0 )
            {
                return;
            }
            Color bottom = m_backColor2.IsEmpty ? m_backColor : m_backColor2;
            using ( Brush brush = new LinearGradientBrush(rect, m_backColor, bottom, LinearGradientMode.Vertical) )
            {
                graphics.FillRectangle(brush, rect);
            }
        }
    }

    /// <summary>
    /// A boolean setting.
    /// </summary>
    public enum DefaultableBoolean
    {
        False,
        True,
    }

    /// <summary>
    /// The phases of drawing an element, in the order they happen; a draw filter picks some of them.
    /// </summary>
    [System.Flags]
    public enum DrawPhase
    {
        BeforeDrawElement = 1,
        BeforeDrawBackColor = 2,
        BeforeDrawImageBackground = 4,
        BeforeDrawImage = 8,
        BeforeDrawChildElements = 16,
        AfterDrawFocus = 32,
    }

    /// <summary>
    /// Takes over drawing phases of the elements of a control.
    /// </summary>
    public interface IUIElementDrawFilter
    {
        /// <summary>
        /// Returns the phases of the element in which DrawElement is to be called.
        /// </summary>
        DrawPhase GetPhasesToFilter(ref UIElementDrawParams drawParams);

        /// <summary>
        /// Called in a filtered phase; returns true to leave out the default drawing of that phase.
        /// </summary>
        bool DrawElement(DrawPhase drawPhase, ref UIElementDrawParams drawParams);
    }

    /// <summary>
    /// The element being drawn and the graphics it is drawn on.
    /// </summary>
    public struct UIElementDrawParams
    {
        private readonly UIElement m_element;
        private readonly Graphics m_graphics;

        /// <summary>
        /// Initializes a new instance of the <see cref="UIElementDrawParams"/> struct.
        /// </summary>
        internal UIElementDrawParams(UIElement element, Graphics graphics)
        {
            m_element = element;
            m_graphics = graphics;
        }

        /// <summary>
        /// Gets the element being drawn.
        /// </summary>
        public UIElement Element
        {
            get
            {
                return m_element;
            }
        }

        /// <summary>
        /// Gets the graphics to draw on, clipped to the element.
        /// </summary>
        public Graphics Graphics
        {
            get
            {
                return m_graphics;
            }
        }
    }

    /// <summary>
    /// A drawn part of a control, such as the control's area, a header or a button, with the parts inside it.
    /// </summary>
    public abstract class UIElement
    {
        private readonly UIElement m_parent;
        private readonly Rectangle m_rect;
        private readonly object m_selectableItem;
        private readonly List<UIElement> m_childElements = new List<UIElement>();

        /// <summary>
        /// Initializes a new instance of the <see cref="UIElement"/> class as a child of parent.
        /// </summary>
        internal UIElement(UIElement parent, Rectangle rect, object selectableItem)
        {
            m_parent = parent;
            m_rect = rect;
            m_selectableItem = selectableItem;
            if ( parent != null )
            {
                parent.m_childElements.Add(this);
            }
        }

        /// <summary>
        /// Gets the element's rectangle in control coordinates.
        /// </summary>
        public Rectangle Rect
        {
            get
            {
                return m_rect;
            }
        }

        /// <summary>
        /// Gets the visible part of the element: its rectangle within those of its parents.
        /// </summary>
        public Rectangle ClipRect
        {
            get
            {
                return m_parent == null ? m_rect : Rectangle.Intersect(m_rect, m_parent.ClipRect);
            }
        }

        /// <summary>
        /// Gets the element's rectangle less its border.
        /// </summary>
        public Rectangle RectInsideBorders
        {
            get
            {
                return Rectangle.Inflate(m_rect, -BorderWidth, -BorderWidth);
            }
        }

        /// <summary>
        /// Gets the item (such as a group) that the element shows.
        /// </summary>
        public object SelectableItem
        {
            get
            {
                return m_selectableItem;
            }
        }

        /// <summary>
        /// Gets the width of the element's border.
        /// </summary>
        internal abstract int BorderWidth { get; }

        /// <summary>
        /// Gets the element's background colors, or null for an element that has no background of its own.
        /// </summary>
        internal abstract Appearance BackAppearance { get; }

        /// <summary>
        /// Draws what the element shows over its background.
        /// </summary>
        internal abstract void DrawForeground(ref UIElementDrawParams drawParams);

        /// <summary>
        /// Draws the element and its children, handing the filtered phases to the draw filter.
        /// The appearances here carry no images, so the image phases draw nothing but what the filter draws.
        /// </summary>
        internal void Draw(Graphics graphics, IUIElementDrawFilter filter)
        {
            Rectangle clip = ClipRect;
            if ( clip.Width <= 0 || clip.Height <= 0 )
            {
                return;
            }
            GraphicsState state = graphics.Save();
            try
            {
                graphics.SetClip(clip, CombineMode.Intersect);
                UIElementDrawParams drawParams = new UIElementDrawParams(this, graphics);
                DrawPhase filtered = filter == null ? 0 : filter.GetPhasesToFilter(ref drawParams);
                if ( Filter(filter, filtered, DrawPhase.BeforeDrawElement, ref drawParams) )
                {
                    return;
                }
                if ( !Filter(filter, filtered, DrawPhase.BeforeDrawBackColor, ref drawParams) )
                {
                    Appearance back = BackAppearance;
                    if ( back != null )
                    {
                        back.FillBackground(graphics, m_rect);
                    }
                }
                Filter(filter, filtered, DrawPhase.BeforeDrawImageBackground, ref drawParams);
                Filter(filter, filtered, DrawPhase.BeforeDrawImage, ref drawParams);
                DrawForeground(ref drawParams);
                if ( !Filter(filter, filtered, DrawPhase.BeforeDrawChildElements, ref drawParams) )
                {
                    foreach (UIElement child in m_childElements)
                    {
                        child.Draw(graphics, filter);
                    }
                }
            }
            finally
            {
                graphics.Restore(state);
            }
        }

        /// <summary>
        /// Hands a phase to the filter if it asked for it; returns true if the filter took over the phase.
        /// </summary>
        private static bool Filter(IUIElementDrawFilter filter, DrawPhase filtered, DrawPhase phase, ref UIElementDrawParams drawParams)
        {
            return (filtered & phase) != 0 && filter.DrawElement(phase, ref drawParams);
        }
    }
}
