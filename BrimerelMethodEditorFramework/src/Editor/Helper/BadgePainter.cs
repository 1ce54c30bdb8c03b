/*
 * Paints rounded-rectangle badges with a soft drop shadow, a gradient interior and a frame, and
 * keeps the costly GDI+ objects for each geometry in a small static cache. The static PaintBadge
 * overloads look up or build a BadgePainter through GetPaintHelper, keyed on the unscaled
 * rectangle, shadow width, scale and frame width, then call the private instance PaintBadge. The
 * Highlighted and Dimmed variants only alter the interior colour before forwarding. Each instance
 * builds its shadow brush, inner path and frame pen once in the constructor, from outlines
 * produced by PathOf, and reuses them on later calls, while colours are applied per call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Framework.Editor.Helper
{
    /// <summary>
    /// Instances are created only through GetPaintHelper and stay owned by the static cache, which
    /// disposes them on eviction; callers never keep or dispose one.
    /// </summary>
    class BadgePainter : IDisposable
    {
        /// <summary>
        /// m_core is the rectangle in caller units and serves as the cache key; m_scaledCore is the
        /// same rectangle multiplied by m_scale, the device-space position the brush and inner path
        /// were built at.
        /// </summary>
        private RectangleF m_core, m_scaledCore;
        private float m_shadowWidth, m_scale, m_frameWidth;
        private PathGradientBrush m_gradientBrush;
        private GraphicsPath m_innerPath;
        private Pen m_framePen;

        /// <summary>
        /// The scaled rectangle is the base for every cached object. The shadow path is grown by
        /// (shadowWidth + 0.5) × scale on each side: a 100×40 rectangle at scale 1 with shadowWidth
        /// 3 gives a 107×47 outer path.
        /// </summary>
        private BadgePainter(RectangleF rect, float shadowWidth, float scale, float frameWidth) {
            this.m_core = rect;
            rect.X *= scale;
            rect.Y *= scale;
            rect.Width *= scale;
            rect.Height *= scale;
            this.m_scaledCore = rect;
            this.m_scale = scale;
            this.m_frameWidth = frameWidth;
            this.m_shadowWidth = shadowWidth;
            RectangleF outerPath = rect;
            outerPath.Inflate(this.m_scale * (this.m_shadowWidth+0.5f), this.m_scale * (this.m_shadowWidth+0.5f));
            using (GraphicsPath path = this.PathOf(outerPath))
                this.m_gradientBrush = new PathGradientBrush(path);
            // Black is only a starting centre colour; PaintBadge overwrites it with the shadow
            // colour on each call.
            this.m_gradientBrush.CenterPoint = new PointF((outerPath.Left + outerPath.Right) / 2, (outerPath.Top + outerPath.Bottom) / 2);
            this.m_gradientBrush.CenterColor = Color.Black;
            // A single surround colour applies to every boundary point, so the shadow fades to
            // fully transparent at the outer edge.
            this.m_gradientBrush.SurroundColors = new Color[1] { Color.Transparent };
            this.m_gradientBrush.SetSigmaBellShape(0.5f);
            float reductionPixel = this.m_scale * this.m_shadowWidth * 4;
            // FocusScales keeps the centre colour solid over an inner area, so the fade covers a
            // band of about 2 × shadowWidth × scale per side; in the 107×47 example the reduction
            // is 12, giving focus scales of about 0.888 and 0.745.
            this.m_gradientBrush.FocusScales = new PointF(1 - reductionPixel / outerPath.Width, 1 - reductionPixel / outerPath.Height);
            RectangleF innerPath = rect;
            // The inner path is inset by half of frameWidth on each side; the frame pen, of width
            // scale × frameWidth, is centred on this path.
            innerPath.Inflate(-frameWidth / 2, -frameWidth / 2);
            this.m_innerPath = this.PathOf(innerPath);
            this.m_framePen = new Pen(Brushes.Black, this.m_scale * this.m_frameWidth);
            this.m_framePen.Alignment = PenAlignment.Center;
            this.m_framePen.LineJoin = LineJoin.Round;
        }

        /// <summary>
        /// Dispose(false) releases nothing here; only an explicit Dispose frees the pen, brush and
        /// path.
        /// </summary>
        ~BadgePainter() {
            this.Dispose(false);
        }

        /// <summary>
        /// Each object is disposed in its own try, so a failure on one still lets the others be
        /// released, and the field is nulled in finally so a second call skips it.
        /// </summary>
        protected void Dispose(bool disposeEvenManagedStuff) {
            if(disposeEvenManagedStuff) {
                if(this.m_framePen != null)
                    try {
                        this.m_framePen.Dispose();
                        }
                    catch {
                        }
                    finally {
                        this.m_framePen = null;
                        }
                if(this.m_gradientBrush != null)
                    try {
                        this.m_gradientBrush.Dispose();
                        }
                    catch {
                        }
                    finally {
                        this.m_gradientBrush = null;
                        }
                if(this.m_innerPath != null)
                    try {
                        this.m_innerPath.Dispose();
                        }
                    catch {
                        }
                    finally {
                        this.m_innerPath = null;
                        }
                }
        }

        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Least-recently-used cache of at most 16 painters, the newest last and the oldest first.
        /// The Count == Capacity check evicts before adding, so the list never grows past its
        /// initial capacity.
        /// </summary>
        private static List<BadgePainter> m_list = new System.Collections.Generic.List<BadgePainter>(16);
        /// <summary>
        /// Keys compare with exact float equality on the unscaled rectangle, so a rectangle that
        /// differs by any fraction builds a new painter. Colours are not part of the key.
        /// </summary>
        private static BadgePainter GetPaintHelper(RectangleF rect, float shadowWidth, float scale, float frameWidth) {
            BadgePainter helper = null;
            for(int i = 0; i < m_list.Count; i++) {
                helper = m_list[i];
                if(helper.m_core == rect && helper.m_shadowWidth == shadowWidth && helper.m_scale == scale && helper.m_frameWidth == frameWidth)
                    break;
                else
                    helper = null;
            }
            if(helper != null) {
                // A hit is moved to the end, marking it most recently used; a hit that is already
                // last is returned as is.
                if (helper != m_list[m_list.Count-1]) {
                    m_list.Remove(helper);
                    m_list.Add(helper);
                }
                return helper;
            }
            // When full, the first entry is the least recently used; it is removed and disposed
            // before the new painter is added.
            if(m_list.Count == m_list.Capacity) {
                helper = m_list[0];
                m_list.Remove(helper);
                helper.Dispose();
            }
            helper = new BadgePainter(rect, shadowWidth, scale, frameWidth);
            m_list.Add(helper);
            return helper;
        }

        /// <summary>
        /// Builds a closed rounded rectangle clockwise: top-left arc from 180°, top edge, top-right
        /// arc from 270°, right edge, bottom-right arc from 0°, bottom edge, bottom-left arc from
        /// 90°, left edge. The square arc box of side 2 × radius is shifted from corner to corner,
        /// so the corners assume 2 × radius fits within both width and height.
        /// </summary>
        private GraphicsPath PathOf(RectangleF r) {
            var path = new GraphicsPath();
            float radius = (float)PaintToolbox.RadiusFor(Area.From(r));
            var arc = new RectangleF(PointF.Empty, new SizeF(radius * 2, radius * 2));
            arc.Offset(r.Location);
            path.AddArc(arc, 180, 90);
            path.AddLine(new PointF(r.Left + radius, r.Top), new PointF(r.Right - radius, r.Top));
            arc.Offset(r.Width - radius * 2, 0);
            path.AddArc(arc, 270f, 90);
            path.AddLine(new PointF(r.Right, r.Top + radius), new PointF(r.Right, r.Bottom - radius));
            arc.Offset(0, r.Height - radius * 2);
            path.AddArc(arc, 0f, 90f);
            path.AddLine(new PointF(r.Right - radius, r.Bottom), new PointF(r.Left + radius, r.Bottom));
            arc.Offset(-(r.Width - radius * 2), 0);
            path.AddArc(arc, 90f, 90f);
            path.AddLine(new PointF(r.Left, r.Bottom - radius), new PointF(r.Left, r.Top + radius));
            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// Draws in three layers in the device space given by m_scale: shadow band, gradient
        /// interior, then frame. The Graphics state is saved and restored in finally, so the
        /// caller's quality modes survive even if painting throws.
        /// </summary>
        private void PaintBadge(Graphics g, RectangleF actualRect, Color interior, Color shadowColor, Pen framePen) {
            GraphicsState state = g.Save();
            try {
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.SmoothingMode = SmoothingMode.HighQuality;
                actualRect.X *= this.m_scale;
                actualRect.Y *= this.m_scale;
                actualRect.Width *= this.m_scale;
                actualRect.Height *= this.m_scale;
                this.m_gradientBrush.CenterColor = shadowColor;
                this.m_gradientBrush.ResetTransform();
                // Shifts the cached brush from where it was built to actualRect; through the
                // static entry points the cached core equals rect, so the offset is zero.
                this.m_gradientBrush.TranslateTransform(actualRect.X - this.m_scaledCore.X, actualRect.Y - this.m_scaledCore.Y);
                RectangleF outerShadow = actualRect;
                RectangleF innerShadow = actualRect;
                float shadow = this.m_shadowWidth * this.m_scale;
                float radius = (float)PaintToolbox.RadiusFor(Area.From(actualRect));
                outerShadow.Inflate(shadow, shadow);
                // The rectangle shrunk by the corner radius is excluded, so the shadow fills only
                // a band around the border rather than the whole area under the badge.
                innerShadow.Inflate(-radius, -radius);
                using (Region shadowRegion = new Region(outerShadow)) {
                    shadowRegion.Exclude(innerShadow);
                    g.FillRegion(this.m_gradientBrush, shadowRegion);
                }
                Matrix innerMatrix = new Matrix();
                innerMatrix.Translate(actualRect.X - this.m_scaledCore.X, actualRect.Y - this.m_scaledCore.Y);
                // Transform changes the cached path in place, so any non-zero offset stays in it
                // for later calls.
                this.m_innerPath.Transform(innerMatrix);
                innerShadow = actualRect;
                // The interior runs at 60° from the colour passed through Gamma with 0.2 to the
                // plain colour; TileFlipXY mirrors the gradient past the rectangle instead of
                // repeating it with a hard edge.
                using (LinearGradientBrush brush = new LinearGradientBrush(innerShadow, PaintToolbox.Gamma(interior, 0.2), interior, 60)) {
                    brush.WrapMode = WrapMode.TileFlipXY;
                    g.FillPath(brush, this.m_innerPath);
                }
                // The frame is drawn last so it lies over the edge of the interior.
                g.DrawPath(framePen, this.m_innerPath);
            }
            finally {
                g.Restore(state);
            }
        }

        private void PaintBadge(Graphics g, RectangleF actualRect, Color interior, Color shadowColor) {
            this.PaintBadge(g, actualRect, interior, shadowColor, this.m_framePen);
        }

        internal static void PaintBadge(Graphics g, RectangleF rect, float shadowWidth, Color interior, Color shadowColor, float scale, float frameWidth) {
            BadgePainter.GetPaintHelper(rect, shadowWidth, scale, frameWidth).PaintBadge(g, rect, interior, shadowColor);
        }

        /// <summary>
        /// This overload paints with its own pen in the frame colour, of width frameWidth with
        /// default pen settings, and disposes it afterwards; the cached black pen is not used.
        /// </summary>
        internal static void PaintBadge(Graphics g, RectangleF rect, float shadowWidth, Color interior, Color shadowColor, float scale, float frameWidth, Color frame) {
            BadgePainter helper = BadgePainter.GetPaintHelper(rect, shadowWidth, scale, frameWidth);
            using (Pen linePen = new Pen(frame, frameWidth))
                helper.PaintBadge(g, rect, interior, shadowColor, linePen);
        }
        
        /// <summary>
        /// The IArea overloads convert the area to a RectangleF and the decimal scale to float,
        /// then forward.
        /// </summary>
        internal static void PaintBadge(Graphics g, IArea rect, float shadowWidth, Color interior, Color shadowColor, decimal scale, float frameWidth) {
            PaintBadge(g, rect.ToRectangeF(), shadowWidth, interior, shadowColor, (float)scale, frameWidth);
        }

        internal static void PaintBadge(Graphics g, IArea rect, float shadowWidth, Color interior, Color shadowColor, decimal scale, float frameWidth, Color frame) {
            PaintBadge(g, rect.ToRectangeF(), shadowWidth, interior, shadowColor, (float)scale, frameWidth, frame);
        }

        /// <summary>
        /// The highlighted and dimmed variants differ only in passing the interior colour through
        /// Gamma with 0.5 or 2.0 first; shadow and frame are unchanged.
        /// </summary>
        internal static void PaintBadgeHighlighted(Graphics g, RectangleF rect, float shadowWidth, Color interior, Color shadowColor, float scale, float frameWidth) {
            PaintBadge(g, rect, shadowWidth, PaintToolbox.Gamma(interior, 0.5), shadowColor, scale, frameWidth);
        }

        internal static void PaintBadgeHighlighted(Graphics g, IArea rect, float shadowWidth, Color interior, Color shadowColor, decimal scale, float frameWidth) {
            PaintBadge(g, rect, shadowWidth, PaintToolbox.Gamma(interior, 0.5), shadowColor, scale, frameWidth);
        }

        internal static void PaintBadgeDimmed(Graphics g, RectangleF rect, float shadowWidth, Color interior, Color shadowColor, float scale, float frameWidth) {
            PaintBadge(g, rect, shadowWidth, PaintToolbox.Gamma(interior, 2.0), shadowColor, scale, frameWidth);
        }

        internal static void PaintBadgeDimmed(Graphics g, IArea rect, float shadowWidth, Color interior, Color shadowColor, decimal scale, float frameWidth) {
            PaintBadge(g, rect, shadowWidth, PaintToolbox.Gamma(interior, 2.0), shadowColor, scale, frameWidth);
        }
    }
}
