// Subframe: a panel that shows its Text as a title above its content (the titled frames of the editor window and the sketch).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Brimerel.MethodEditor.Framework.Helper
{
    /// <summary>
    /// A panel that draws its Text as a title in the band above its content. The band is the top
    /// padding; setting TitleFont widens it to at least the height of the font.
    /// </summary>
    public class Subframe : Panel
    {
        private Font m_titleFont;
        private StringAlignment m_titleAlignment = StringAlignment.Near;

        public Subframe()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
        }

        /// <summary>
        /// The font of the title; the control's Font until one is set.
        /// </summary>
        public Font TitleFont
        {
            get { return m_titleFont ?? Font; }
            set
            {
                m_titleFont = value;
                Padding padding = Padding;
                if (padding.Top < TitleFont.Height)
                {
                    padding.Top = TitleFont.Height;
                    Padding = padding;
                }
                Invalidate();
            }
        }

        /// <summary>
        /// The horizontal alignment of the title.
        /// </summary>
        public StringAlignment TitleAlignment
        {
            get { return m_titleAlignment; }
            set
            {
                m_titleAlignment = value;
                Invalidate();
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        /// <summary>
        /// Draws the title on one line, vertically centred in the band and cut with an ellipsis
        /// when it is too long.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (string.IsNullOrEmpty(Text) || Padding.Top <= 0)
            {
                return;
            }
            using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
            using (Brush brush = new SolidBrush(ForeColor))
            {
                format.Alignment = m_titleAlignment;
                format.LineAlignment = StringAlignment.Center;
                format.Trimming = StringTrimming.EllipsisCharacter;
                e.Graphics.DrawString(Text, TitleFont, brush, new RectangleF(0, 0, ClientSize.Width, Padding.Top), format);
            }
        }
    }
}
