namespace Brimerel.MethodEditor.Framework.Implementation
{
#region =====[ USE ]=====
using System;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Drawing;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Framework.Editor.Helper;
using System.Threading;
#endregion using
    /// <summary>
    /// Fonts and painting helpers of the toolbox
    /// </summary>
    class PaintToolbox : IPaintToolboxForms
    {
        private Toolbox m_toolbox;
        private static TextRenderingHint m_hint = TextRenderingHint.ClearTypeGridFit;
        /// <summary>
        /// These fonts are static and shared by every instance and every caller, and Dispose leaves
        /// them alone. Callers must not dispose the fonts returned by Smaller, Small or Standard.
        /// </summary>
        private static Font m_smallerFont = new Font("Tahoma", 8, FontStyle.Regular);
        private static Font m_smallFont = new Font("Tahoma", 11, FontStyle.Regular);
        /// <summary>
        /// Gets the smaller font
        /// </summary>
        /// <value>The smaller.</value>
        public Font Smaller
        {
            get { return m_smallerFont; }
        }
        /// <summary>
        /// Gets the small font
        /// </summary>
        /// <value>The small.</value>
        public Font Small
        {
            get { return m_smallFont; }
        }
        private static Font m_standardFont = new Font("Tahoma", 14, FontStyle.Regular);
        /// <summary>
        /// Gets the standard font
        /// </summary>
        /// <value>The standard.</value>
        public Font Standard
        {
            get { return m_standardFont; }
        }
        /// <summary>
        /// Gets the width of the frame pen
        /// </summary>
        /// <value>The frame pen width.</value>
        public float FramePenWidth
        {
            // CreateStandardIcon shrinks the text area by this width plus FeedbackBorder so the
            // text stays inside the frame.
            get { return 2; }
        }
        /// <summary>
        /// Gets the width of the feedback border
        /// </summary>
        /// <value>The feedback border.</value>
        public float FeedbackBorder
        {
            get { return 4; }
        }
        internal PaintToolbox(Toolbox parent)
        {
            m_toolbox = parent;
        }
        /// <summary>
        /// centers the specified area dimension
        /// </summary>
        /// <param name="manager">
        /// A <see cref="IImageManager"/>
        /// </param>
        /// <param name="position">
        /// A <see cref="IArea"/>
        /// </param>
        /// <returns>
        /// A <see cref="IArea"/>
        /// </returns>
        public IArea Center(IImageManager manager, IArea position)
        {
            // A source height of zero makes this ratio division fail, as does a zero-height
            // position on the next line.
            ISpan realsize = manager.SourceSize;        //real size of the original image
            decimal areaRatio = realsize.Width / realsize.Height;   //the ratio of the original image    (the square contains is 1.0 )
            decimal positionRatio = position.Width / position.Height; //the ratio of position              (the square contains is 1.0 )
            if (areaRatio == positionRatio) return position.Clone();  //same ratio - nothing to do
            IPosition newPosition = position.Location;
            ISpan newSize = position.Span;
            // Compares the image's ratio to the position's ratio. Below 1 the image is relatively
            // narrower, so the width shrinks. Otherwise the height shrinks, and the result is
            // centred on the other axis.
            decimal positionScale = areaRatio / positionRatio;  //is the area to flat of to hight ?
            // Example: a 100x200 image in a 100x100 position gives scale 0.5, so the width becomes
            // 50 and X moves by 25.
            if (positionScale < 1.0m)    //the position-radio is to small
            {
                ISpan scaledSize = new Span(newSize.Width * positionScale, newSize.Height);
                newPosition.X += (newSize.Width - scaledSize.Width) / 2;
                newSize = scaledSize;
            }
            else
            {
                // Example: a 200x100 image in a 100x100 position gives scale 2, so the height
                // becomes 50 and Y moves by 25.
                ISpan scaledSize = new Span(newSize.Width, newSize.Height / positionScale);
                newPosition.Y += (newSize.Height - scaledSize.Height) / 2;
                newSize = scaledSize;
            }
            return new Area(newPosition, newSize);
        }
        /// <summary>
        /// applies a gamma correction to the specified color c
        /// </summary>
        /// <param name="c">
        /// A <see cref="Color"/>
        /// </param>
        /// <param name="value">
        /// A <see cref="System.Double"/>
        /// </param>
        /// <returns>
        /// A <see cref="Color"/>
        /// </returns>
        public static Color Gamma(Color c, double value)
        {
            // Each channel is raised to the given power on a 0..1 scale. A value below 1 brightens
            // and a value above 1 darkens. Alpha is kept as it is.
            int r = c.R, g = c.G, b = c.B;
            // The cast truncates. Example: 128 with value 0.5 gives sqrt(128/255) * 255 = 180.67,
            // which becomes 180. For a positive value the channels stay within 0..255.
            r = (int)(Math.Pow((double)r / 255.0, value) * 255.0);
            g = (int)(Math.Pow((double)g / 255.0, value) * 255.0);
            b = (int)(Math.Pow((double)b / 255.0, value) * 255.0);
            return Color.FromArgb((int)c.A, (int)r, (int)g, (int)b);
        }
        /// <summary>
        /// applies a gamma correction to the specified c
        /// </summary>
        /// <param name="c">
        /// the <see cref="Color"/>
        /// </param>
        /// <param name="value">
        /// A <see cref="System.Double"/>
        /// </param>
        /// <returns>
        /// A <see cref="Color"/>
        /// </returns>
        Color IPaintToolboxForms.Gamma(Color c, double value)
        {
            return Gamma(c, value);
        }
        /// <summary>
        /// sizes ofs the specified text
        /// </summary>
        /// <param name="text">
        /// the <see cref="System.String"/>
        /// </param>
        /// <param name="font">
        /// A <see cref="Font"/>
        /// </param>
        /// <param name="g">
        /// The G.
        /// </param>
        /// <param name="layoutArea">
        /// A <see cref="ISpan"/>
        /// </param>
        /// <param name="fits">
        /// A <see cref="System.Boolean"/>
        /// </param>
        /// <returns>
        /// the ISpan span</returns>
        public ISpan SizeOf(string text, Font font, Graphics g, ISpan layoutArea, out bool fits)
        {
            SizeF outcome = SizeF.Empty;
            Bitmap tempBitmap = null;
            Graphics tempGraphics = null;
            try
            {
                // Without a caller's Graphics, measuring uses a throw-away 1x1 bitmap. Both it and
                // its Graphics are disposed in the outer finally.
                if (g == null)
                {
                    tempBitmap = new Bitmap(1, 1);
                    tempGraphics = Graphics.FromImage(tempBitmap);
                    g = tempGraphics;
                    g.CompositingMode = CompositingMode.SourceOver;
                    g.CompositingQuality = CompositingQuality.HighQuality;
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.TextContrast = 4;
                    g.TextRenderingHint = ResolveHint(g.TextRenderingHint);
                    // This covers an unresolved SystemDefault and the aliased single-bit hints,
                    // which fall back to the static ClearTypeGridFit hint.
                    if (g.TextRenderingHint <= TextRenderingHint.SingleBitPerPixel)
                        g.TextRenderingHint = m_hint;
                }
                int charactersWithin, linesFilled;
                // GenericTypographic is a shared instance, so it is cloned before its flags are
                // touched and the clone is disposed afterwards.
                StringFormat format = (StringFormat)StringFormat.GenericTypographic.Clone();
                try
                {
                    format.FormatFlags |= StringFormatFlags.NoWrap;
                    outcome = g.MeasureString(text, font, layoutArea.ToSizeF(), format, out charactersWithin, out linesFilled);
                    // Text must not be null. The text fits only when every character was placed
                    // inside the layout area.
                    fits = charactersWithin == text.Length;
                }
                finally
                {
                    if (format != null) format.Dispose();
                }
            }
            finally
            {
                if (tempGraphics != null) tempGraphics.Dispose();
                if (tempBitmap != null) tempBitmap.Dispose();
            }
            // The reported height is always the font's line height, not the measured height, so
            // all texts in one font line up.
            outcome.Height = font.Height;
            return new Span(outcome);
        }
        /// <summary>
        /// sizes ofs the specified text
        /// </summary>
        /// <param name="text">
        /// A <see cref="System.String"/>
        /// </param>
        /// <param name="font">
        /// A <see cref="Font"/>
        /// </param>
        /// <param name="g">
        /// A <see cref="Graphics"/>
        /// </param>
        /// <returns>
        /// A <see cref="ISpan"/>
        /// </returns>
        public ISpan SizeOf(string text, Font font, Graphics g)
        {
            bool fits;
            // A huge layout area ensures nothing is cut off during measurement, so the fits result
            // is ignored here.
            return SizeOf(text, font, g, new Span((decimal)1.0E+20M, (decimal)1.0E+20M), out fits);
        }
        /// <summary>
        /// draws the specified text
        /// </summary>
        /// <param name="text">
        /// A <see cref="System.String"/>
        /// </param>
        /// <param name="font">
        /// A <see cref="Font"/>
        /// </param>
        /// <param name="g">
        /// A <see cref="Graphics"/>
        /// </param>
        /// <param name="layoutArea">
        /// A <see cref="IArea"/>
        /// </param>
        /// <param name="scale">
        /// A <see cref="System.Decimal"/>
        /// </param>
        /// <param name="color">
        /// A <see cref="Color"/>
        /// </param>
        /// <param name="halign">
        /// A <see cref="StringAlignment"/>
        /// </param>
        /// <param name="valign">
        /// A <see cref="StringAlignment"/>
        /// </param>
        public void Draw(string text, Font font, Graphics g, IArea layoutArea, decimal scale, Color color, StringAlignment halign, StringAlignment valign)
        {
            // The font size is scaled with the drawing. Example: an 11 pt font at scale 1.5 is
            // drawn at 16.5.
            using (Font scaledFont = new Font(font.FontFamily, (float)(float)scale * font.Size, font.Style, font.Unit, font.GdiCharSet, font.GdiVerticalFont))
            {
                using (Brush brush = new SolidBrush(color))
                {
                    using (StringFormat format = (StringFormat)StringFormat.GenericTypographic.Clone())
                    {
                        format.Alignment = halign;
                        format.LineAlignment = valign;
                        format.FormatFlags |= StringFormatFlags.NoWrap;
                        // The caller's text and compositing settings are saved here and restored
                        // after drawing.
                        TextRenderingHint hint = g.TextRenderingHint;
                        CompositingMode mode = g.CompositingMode;
                        CompositingQuality quality = g.CompositingQuality;
                        g.TextRenderingHint = m_hint;
                        g.CompositingMode = CompositingMode.SourceOver;
                        g.CompositingQuality = CompositingQuality.HighQuality;
                        // The layout area is scaled by the same factor as the font so text and box
                        // stay in proportion.
                        g.DrawString(text, scaledFont, brush, m_toolbox.Scale(layoutArea, scale).ToRectangeF(), format);
                        g.TextRenderingHint = hint;
                        g.CompositingMode = mode;
                        g.CompositingQuality = quality;
                    }
                }
            }
        }
        /// <summary>
        /// radiuss the specified r
        /// </summary>
        /// <param name="r">
        /// A <see cref="IArea"/>
        /// </param>
        /// <returns>
        /// A <see cref="System.Decimal"/>
        /// </returns>
        public static decimal RadiusFor(IArea r)
        { return Math.Min((decimal)50, Math.Max((decimal)0.2, Math.Min(r.Width, r.Height) * (decimal)0.2)); }
        /// <summary>
        /// radiuses for.
        /// </summary>
        /// <param name="r">The r.</param>
        /// <returns>
        /// A <see cref="System.Decimal"/>
        /// </returns>
        decimal IPaintToolboxForms.RadiusFor(IArea r)
        {
            return RadiusFor(r);
        }
        /// <summary>
        /// draw badges the specified graphics
        /// </summary>
        /// <param name="g">
        /// A <see cref="Graphics"/>
        /// </param>
        /// <param name="rect">
        /// A <see cref="IArea"/>
        /// </param>
        /// <param name="border">
        /// A <see cref="Color"/>
        /// </param>
        /// <param name="interior">
        /// A <see cref="Color"/>
        /// </param>
        /// <param name="scale">
        /// A <see cref="System.Decimal"/>
        /// </param>
        /// <param name="state">
        /// A <see cref="ActivityNodeState"/>
        /// </param>
        /// <param name="region">
        /// A <see cref="Region"/>
        /// </param>
        public void Badge(Graphics g, Brimerel.MethodEditor.Link.Toolbox.IArea rect, Color border, Color interior, decimal scale, ActivityNodeState state, Region region)
        {
            // The area is cloned so the Inflate below never changes the caller's area.
            rect = rect.Clone();
            if (region != null)
            {
                // The region loses the whole scaled area, including the feedback border, before
                // the area is shrunk.
                region.Exclude(m_toolbox.Scale(rect, scale).ToRectangeF());
            }
            // The badge body is drawn inside the feedback border, so the outer band is left for
            // the highlight colour.
            rect.Inflate(-FeedbackBorder, -FeedbackBorder);
            switch (state)
            {
                // Nothing and any other state not listed here draw a plain badge without
                // highlight.
                default:
                    BadgePainter.PaintBadge(g, rect, FeedbackBorder, interior, Color.Transparent, scale, FramePenWidth);
                    break;
                case ActivityNodeState.MouseHoveringOver:
                    BadgePainter.PaintBadge(g, rect, FeedbackBorder, interior, SystemColors.Highlight, scale, FramePenWidth);
                    break;
                case ActivityNodeState.MouseHoveringOverOverlaying:
                    BadgePainter.PaintBadgeHighlighted(g, rect, FeedbackBorder, interior, Color.Transparent, scale, FramePenWidth);
                    break;
                case ActivityNodeState.MouseHoveringOverOverlayingOverHover:
                    BadgePainter.PaintBadgeHighlighted(g, rect, FeedbackBorder, interior, SystemColors.Highlight, scale, FramePenWidth);
                    break;
                // While overlaying, limited and warning states are dimmed, in DarkGoldenrod and
                // Goldenrod. Their Stopped variants below use the plain badge with the same
                // colours.
                case ActivityNodeState.MouseHoveringOverOverlayingOverLimited:
                    BadgePainter.PaintBadgeDimmed(g, rect, FeedbackBorder, interior, Color.DarkGoldenrod, scale, FramePenWidth);
                    break;
                case ActivityNodeState.MouseHoveringOverOverlayingOverWarning:
                    BadgePainter.PaintBadgeDimmed(g, rect, FeedbackBorder, interior, Color.Goldenrod, scale, FramePenWidth);
                    break;
                case ActivityNodeState.MouseHoveringOverOverlayingOverLimitedStopped:
                    BadgePainter.PaintBadge(g, rect, FeedbackBorder, interior, Color.DarkGoldenrod, scale, FramePenWidth);
                    break;
                case ActivityNodeState.MouseHoveringOverOverlayingOverWarningStopped:
                    BadgePainter.PaintBadge(g, rect, FeedbackBorder, interior, Color.Goldenrod, scale, FramePenWidth);
                    break;
            }
        }   //Badge(g, rect, border, interior, scale, state, region)
        /// <summary>
        /// creates the standard icon
        /// </summary>
        /// <param name="text">
        /// A <see cref="System.String"/>
        /// </param>
        /// <param name="outerSize">
        /// A <see cref="ISpan"/>
        /// </param>
        /// <param name="border">
        /// A <see cref="Color"/>
        /// </param>
        /// <param name="fill">
        /// A <see cref="Color"/>
        /// </param>
        /// <param name="textColor">
        /// A <see cref="Color"/>
        /// </param>
        /// <returns>
        /// A <see cref="Bitmap"/>
        /// </returns>
        public Bitmap CreateStandardIcon(string text, ISpan outerSize, Color border, Color fill, Color textColor)
        {
            Span size = new Span(outerSize);
            // Fractional sizes are truncated to whole pixels. The caller owns the returned bitmap
            // and must dispose it.
            Bitmap r = new Bitmap((int)outerSize.Width, (int)outerSize.Height);
            using (Graphics g = Graphics.FromImage(r))
            {
                // Clearing to transparent keeps the corners outside the badge see-through.
                g.Clear(Color.Transparent);
                g.CompositingMode = CompositingMode.SourceOver;
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.TextRenderingHint = ResolveHint(g.TextRenderingHint);
                if (g.TextRenderingHint <= TextRenderingHint.SingleBitPerPixel)
                    g.TextRenderingHint = m_hint;
                IArea area = new Area(new Position(), size);
                // An icon is drawn at scale 1 with no region to exclude.
                Badge(g, area, border, fill, 1, ActivityNodeState.Nothing, null);
                area.Inflate(-FeedbackBorder - FramePenWidth, -FeedbackBorder - FramePenWidth);
                Draw(text, Small, g, area, 1, textColor, StringAlignment.Center, StringAlignment.Center);
            }
            return r;
        }   //CreateStandardIcon(text
        /// <summary>
        /// resolves the hint
        /// </summary>
        /// <param name="hint">
        /// the <see cref="TextRenderingHint"/>
        /// </param>
        /// <returns>
        /// the TextRenderingHint hint</returns>
        static public TextRenderingHint ResolveHint(TextRenderingHint hint)
        {
            // Only SystemDefault is replaced. Any explicit hint is returned unchanged.
            if (hint == TextRenderingHint.SystemDefault)
            {
                // A FontSmoothingType of 2 means ClearType and 1 means standard smoothing. Any
                // other value leaves SystemDefault, which callers then replace themselves.
                switch (SystemInformation.FontSmoothingType)
                {
                    case 0:
                    case 1: hint = TextRenderingHint.AntiAliasGridFit; break;
                    case 2: hint = TextRenderingHint.ClearTypeGridFit; break;
                }
            }
            return hint;
        }
        #region IDisposable Implementation

        public event EventHandler Disposed;
        private int m_disposed = 0;

        /// <summary>
        /// Finalizes an instance of the PaintToolbox class.
        /// </summary>
        ~PaintToolbox()
        {
            Dispose(false);
        }

        /// <summary>
        /// disposes the disposeEvenManagedStuff
        /// </summary>
        /// <param name="disposeEvenManagedStuff">
        /// A <see cref="System.Boolean"/>
        /// </param>
        protected void Dispose(bool disposeEvenManagedStuff)
        {
            // The exchange lets only the first call, from Dispose, the finalizer or another
            // thread, raise Disposed and release the toolbox.
            if (Interlocked.Exchange(ref m_disposed, 1) != 0) return;
            if (Disposed != null)
                Disposed(this, EventArgs.Empty);
            // After this, Draw, Badge and Center-based scaling that need the toolbox can no longer
            // be used.
            m_toolbox = null;
        }

        /// <summary>
        /// Gets a value indicating whether IsDisposed.
        /// </summary>
        /// <value><c>true</c> if is disposed; otherwise, <c>false</c>.</value>
        public bool IsDisposed
        {
            get { return m_disposed != 0; }
        }

        /// <summary>
        /// Disposes the obj
        /// </summary>
        public virtual void Dispose()
        {
            // do the dispose including managed objects.
            Dispose(true);
            // this object was manually disposed so remove it from the
            // finalizer queue.
            GC.SuppressFinalize(this);
        }   //void Dispose()

        #endregion	//IDisposable Implementation
    }   //class PaintToolbox
}	//namespace Brimerel.MethodEditor.Framework.Implementation
