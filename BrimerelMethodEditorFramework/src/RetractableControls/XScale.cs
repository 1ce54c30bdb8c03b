/*
 * Draws a horizontal axis ruler: a baseline with ticks of several levels and numeric labels that
 * map a world Range onto pixel columns, plus an optional dimension caption and zoom-selection
 * marks. CalculateTranslation derives the baseline height, the indent relative to the outer
 * parent, and a linear factor and shift, which ToGui and ToWorld then use; it reruns when range,
 * font, dimension, size or screen position change. OnPaint fills the background, lets subclasses
 * draw into the clipped area above the baseline through PaintContent, then draws zoom marks and
 * the scale, where PaintScale collects weighted ticks and PaintLabels places labels by weight.
 * Mouse, key, wheel and context-menu input is mostly forwarded as events to subscribers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Brimerel.MethodEditor.Framework.Helper;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Axis;

namespace Brimerel.MethodEditor.Framework.RetractableControls
{

    #region XScale
    public class XScale : Control, IAxisView, IWheelUser
    {
        /// <summary>
        /// MinorTicks serves three roles below: the number of minor steps per major tick, the
        /// weight given to the smallest ticks, and a pixel offset for zoom marks.
        /// </summary>
        private const int OverScaleFactor = 4;
        private const int MinorTicks = 10;
        /// <summary>
        /// Index of the middle minor tick (5 of 10), which gets a heavier weight so it is labelled
        /// or drawn longer before its neighbours.
        /// </summary>
        private const int MinorHalfTicks = MinorTicks >> 1;
        private const int TinyTicks = 5;

        #region Fields
        private int m_preferredHeight = 60;

        private CatalogXaml m_parent = null;
        /// <summary>
        /// Pixel column where the scale starts, relative to this control; stays -1 until
        /// CalculateTranslation runs with a loaded, visible outer parent.
        /// </summary>
        private int m_indent = -1;
        private IMethod m_method = null;

        /// <summary>
        /// Linear mapping from world to pixels: gui = world * m_factor + m_shift. Both stay at
        /// their start values (1 and 0) until CalculateTranslation has a visible parent and a
        /// Range.
        /// </summary>
        private double m_factor = 1;
        private IRange m_range = null;
        private IRange m_paintRange = null;
        private string m_dimension;
        private Font m_defaultLabelFont = null;
        private Font m_labelFont = null;

        /// <summary>
        /// Screen X of this control's left edge when the translation was last computed; OnPaint
        /// compares it with the current position to detect moves.
        /// </summary>
        private int m_xOffset = -1;
        /// <summary>
        /// Y of the scale line; content is painted above it and ticks, labels and the dimension
        /// caption below it.
        /// </summary>
        private int m_baseline = -1;
        private double m_shift = 0;

        /// <summary>
        /// Ranges of an ongoing zoom selection as supplied by PaintZoomBar or PaintZoomWindow;
        /// PaintUserScale draws a rectangle when both are set, otherwise a line for whichever one
        /// exists.
        /// </summary>
        private IRange m_zoomingRectangleHorizontal = null;
        private IRange m_zoomingRectangleVertical = null;
        private AxisZoomState m_zoomState = AxisZoomState.Idle;

        private Toolbox m_toolbox = null;

        private Guid m_guid = Guid.NewGuid();

        private System.ComponentModel.IContainer components;

        #endregion Fields

        #region ctor
        public XScale()
        {
            InitializeComponent();
            this.DoubleBuffered = true;
            // Starts with a copy of the control font; OnFontChanged later replaces it with a
            // 10-pixel font of the same family and style.
            this.m_defaultLabelFont = new Font(this.Font.FontFamily, this.Font.SizeInPoints, this.Font.Style, GraphicsUnit.Point);
            // A 0..1 world range until a caller assigns one through the Range property or
            // SetVisibleArea.
            this.m_range = new Implementation.Range(0m, 1m);
        }
        #endregion ctor

        /// <summary>
        /// Releases references and detaches the ContentChanged and Changed handlers, so the method
        /// and range objects no longer call back into a disposed control. Nothing is done when
        /// called from a finalizer.
        /// </summary>
        private void Cleanup(bool disposeAlsoManagedStuff)
        {
            if (disposeAlsoManagedStuff)
            {
                this.m_toolbox = null;
                this.m_parent = null;
                if (this.m_method != null)
                {
                    this.m_method.ContentChanged -= new EventHandler(this.Method_ContentChanged);
                    this.m_method = null;
                }
                if (this.m_range != null)
                {
                    this.m_range.Changed -= new EventHandler(this.Range_Changed);
                    this.m_range = null;
                }

                this.m_paintRange = null;
                this.m_defaultLabelFont = null;
                this.m_labelFont = null;
                this.m_zoomingRectangleHorizontal = null;
                this.m_zoomingRectangleVertical = null;
            }
        }

        #region Implementaion of IAxisView
        public event EventHandler<Link.Toolbox.Axis.AxisPresenterFindEventArgs> AxisPresenterSeeking;
        /// <summary>
        /// Asks subscribers to supply a presenter for the orientation; whatever the last handler
        /// leaves in args.Presenter is returned, and null when nobody subscribes.
        /// </summary>
        public Link.Toolbox.Axis.IAxisPresenter GetAxisPresenter(Link.Toolbox.Axis.AxisOrientation orientation)
        {
            if (this.AxisPresenterSeeking == null)
                return null;

            Link.Toolbox.Axis.AxisPresenterFindEventArgs args = new AxisPresenterFindEventArgsImpl(orientation);
            this.AxisPresenterSeeking(this, args);
            return args.Presenter;
        }
        #endregion Implementaion of IAxisView

        #region Properties
        /// <summary>
        /// Full height the layout aims for; the baseline is placed relative to it, so changing it
        /// only takes effect at the next CalculateTranslation.
        /// </summary>
        public virtual int PreferredHeight
        {
            get
            {
                return this.m_preferredHeight;
            }
            set
            {
                this.m_preferredHeight = value;
            }
        }
        protected int Baseline { get { return this.m_baseline; } }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CatalogXaml OuterParent
        {
            get
            {
                return this.m_parent;
            }
            set
            {
                this.m_parent = value;
            }
        }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Toolbox Toolbox
        {
            get
            {
                return this.m_toolbox;
            }
            set
            {
                this.m_toolbox = value;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IMethod Method
        {
            get
            {
                return this.m_method;
            }
            set
            {
                if (this.m_method != null)
                    this.m_method.ContentChanged -= new EventHandler(this.Method_ContentChanged);
                bool changed = !ReferenceEquals(this.m_method, value);
                this.m_method = value;
                if (this.m_method != null)
                    this.m_method.ContentChanged += new EventHandler(this.Method_ContentChanged);
                if (changed)
                    this.Method_ContentChanged();
             }
        }
        public event EventHandler LabelFontChanged;
        /// <summary>
        /// Recomputes the translation first, because the baseline depends on the label font height,
        /// then notifies listeners.
        /// </summary>
        protected virtual void OnLabelFontChanged(EventArgs e)
        {
            this.CalculateTranslation();
            if (this.LabelFontChanged != null)
                this.LabelFontChanged(this, e);
        }
        /// <summary>
        /// Returns the explicitly set font, or the default font when none is set. Setting null goes
        /// back to the default and raises LabelFontChanged whenever the effective font differed
        /// from null.
        /// </summary>
        public Font LabelFont
        {
            get
            {
                return this.m_labelFont ?? this.m_defaultLabelFont;
            }
            set
            {
                bool changed = this.LabelFont.Equals(value) == false;
                this.m_labelFont = value;
                if (changed)
                    this.OnLabelFontChanged(EventArgs.Empty);
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IRange Range
        {
            get
            {
                return this.m_range;
            }
            set
            {
                if (this.m_range != null)
                    this.m_range.Changed -= new EventHandler(this.Range_Changed);
                this.m_range = value;
                if (this.m_range != null)
                    this.m_range.Changed += new EventHandler(this.Range_Changed);
                this.CalculateTranslation();
                this.Invalidate();
            }
        }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IRange PaintRange
        {
            get { return this.m_paintRange; }
            private set { this.m_paintRange = value; }
        }

        /// <summary>
        /// Setting a caption moves the baseline up by one font height to leave room for it, hence
        /// the recalculation.
        /// </summary>
        public string Dimension
        {
            get
            {
                return this.m_dimension;
            }
            set
            {
                this.m_dimension = value;
                this.CalculateTranslation();
                this.Invalidate();
            }
        }
        #endregion Properties

        #region EventHandling
        private void Range_Changed(object sender, EventArgs e)
        {
            this.CalculateTranslation();
            this.Invalidate();
        }
        /// <summary>
        /// Rebuilds the default label font at a fixed 10 pixels in the new family and style,
        /// disposing the previous one, then updates the layout because the baseline depends on the
        /// font height.
        /// </summary>
        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            if (this.m_defaultLabelFont != null)
                this.m_defaultLabelFont.Dispose();
            this.m_defaultLabelFont = new Font(this.Font.FontFamily, 10, this.Font.Style, GraphicsUnit.Pixel);
            this.CalculateTranslation();
            if (this.LabelFont == null)
                this.OnLabelFontChanged(EventArgs.Empty);
            this.Invalidate();
        }
        /// <summary>
        /// Left empty on purpose: OnPaint fills the background itself, so the control is not erased
        /// before each paint.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }
        #endregion EventHandling

        /// <summary>
        /// Caps the height at PreferredHeight; a smaller height from the base calculation is kept.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            Size result = base.GetPreferredSize(proposedSize);
            result.Height = Math.Min(this.m_preferredHeight, result.Height);
            return result;
        }

        #region Painting helper methods

        /// <summary>
        /// Renders text at four times the label font size into a bitmap with a two-pixel margin on
        /// each side, then rotates it 270 degrees so it reads bottom to top. Drawing it at a
        /// quarter size, as DrawYLabel does, yields smoother text than drawing at the target size.
        /// The caller owns the returned bitmap and must dispose it.
        /// </summary>
        protected Bitmap CreateYLabel(string labelText, Color backcolor)
        {
            Bitmap result = null;
            int scale = 4;
            int contrast = 0;
            using (Graphics g = this.CreateGraphics())
            using (Font f = new Font(this.LabelFont.FontFamily, scale * this.LabelFont.Size, this.LabelFont.Style, this.LabelFont.Unit, this.LabelFont.GdiCharSet, this.LabelFont.GdiVerticalFont))
            {
                Size size;
                // Measures on a throwaway 1x1 bitmap set up with the same rendering options as the
                // real one, so the measured size matches what DrawString later produces.
                using (Bitmap b = new Bitmap(1, 1, g))
                using (Graphics gb = Graphics.FromImage(b))
                {
                    gb.CompositingMode = CompositingMode.SourceOver;
                    gb.CompositingQuality = CompositingQuality.HighQuality;
                    gb.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    gb.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    gb.SmoothingMode = SmoothingMode.HighQuality;
                    gb.TextContrast = contrast;
                    gb.TextRenderingHint = TextRenderingHint.AntiAlias;

                    size = Size.Ceiling(gb.MeasureString(labelText, f, Int32.MaxValue, StringFormat.GenericTypographic));
                }

                // Adds the scale value (4) to both dimensions, which gives the two-pixel margin on
                // every side that matches the scale / 2 drawing offset.
                result = new Bitmap(size.Width + scale, size.Height + scale, g);
                using (Graphics gb = Graphics.FromImage(result))
                {
                    gb.Clear(backcolor);
                    gb.CompositingMode = CompositingMode.SourceOver;
                    gb.CompositingQuality = CompositingQuality.HighQuality;
                    gb.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    gb.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    gb.SmoothingMode = SmoothingMode.HighQuality;
                    gb.TextContrast = contrast;
                    gb.TextRenderingHint = TextRenderingHint.AntiAlias;

                    gb.DrawString(labelText, f, Brushes.Black, scale / 2f, scale / 2f,
                        StringFormat.GenericTypographic);
                }
                result.RotateFlip(RotateFlipType.Rotate270FlipNone);
            }
            return result;
        }
        /// <summary>
        /// Fits the bitmap into destRectangle keeping its aspect ratio: it is drawn at bitmap size
        /// times scale unless that overflows, in which case it shrinks to the limiting side.
        /// Example: a 40x200 bitmap at scale 0.25 would be 10x50; in a 30x40 target the height
        /// limits, giving 8x40, and centering moves it 11 pixels right.
        /// </summary>
        protected void DrawBitmap(Graphics g, Bitmap bitmap, RectangleF destRectangle,
                float scale, HorizontalAlignment horizontal, VerticalAlignment vertical)
        {
            SizeF tSize = bitmap.Size;
            float selfRatio = tSize.Height / tSize.Width;
            // A target taller in proportion than the bitmap means width is the limiting side;
            // otherwise height is.
            if (destRectangle.Height / destRectangle.Width > selfRatio)
            {
                if (destRectangle.Width < tSize.Width * scale)
                {
                    tSize.Width = destRectangle.Width;
                    tSize.Height = tSize.Width * selfRatio;
                }
                else
                {
                    tSize.Width *= scale;
                    tSize.Height *= scale;
                }
            }
            else
            {
                if (destRectangle.Height < tSize.Height * scale)
                {
                    tSize.Height = destRectangle.Height;
                    tSize.Width = tSize.Height / selfRatio;
                }
                else
                {
                    tSize.Width *= scale;
                    tSize.Height *= scale;
                }
            }

            PointF location = destRectangle.Location;
            // Left and Top need no adjustment because location already starts at the top-left
            // corner.
            switch (horizontal)
            {
                case HorizontalAlignment.Right:
                    location.X += destRectangle.Width - tSize.Width;
                    break;
                case HorizontalAlignment.Center:
                    location.X += (destRectangle.Width - tSize.Width) / 2;
                    break;
            }
            switch (vertical)
            {
                case VerticalAlignment.Center:
                    location.Y += (destRectangle.Height - tSize.Height) / 2;
                    break;
                case VerticalAlignment.Bottom:
                    location.Y += (destRectangle.Height - tSize.Height);
                    break;
            }

            g.DrawImage(bitmap,
                new RectangleF(location, tSize),
                new RectangleF(Point.Empty, bitmap.Size), GraphicsUnit.Pixel);
        }
        /// <summary>
        /// Scale 1/4 undoes the four-times oversampling done in CreateYLabel.
        /// </summary>
        protected void DrawYLabel(Graphics g, Bitmap label, Rectangle destRectangle)
        {
            this.DrawBitmap(g, label, destRectangle, 1f / 4, HorizontalAlignment.Center, VerticalAlignment.Center);
        }
        /// <summary>
        /// Extension point for subclasses; OnPaint calls it with the clip limited to the paint
        /// range above the baseline.
        /// </summary>
        protected virtual void PaintContent(Graphics g, int yBase)
        {
        }
        /// <summary>
        /// With both zoom ranges present it draws the combined rectangle once either has extent;
        /// with only one, the horizontal range is shown as a line ten pixels below the baseline and
        /// the vertical one as a line ten pixels left of the scale start.
        /// </summary>
        protected virtual void PaintUserScale(Graphics g, int yBase)
        {
            if (this.m_zoomingRectangleHorizontal != null &&
                this.m_zoomingRectangleVertical != null)
            {
                // zoom area
                if (this.m_zoomingRectangleHorizontal.Exists ||
                    this.m_zoomingRectangleVertical.Exists)
                {
                    RectangleF zoomingRectangle = Implementation.Range.CombineF(this.m_zoomingRectangleHorizontal, this.m_zoomingRectangleVertical);
                    g.DrawRectangles(Pens.Cyan, new RectangleF[] {zoomingRectangle});
                }
            }
            else
            {
                if (this.m_zoomingRectangleHorizontal != null &&
                    this.m_zoomingRectangleHorizontal.Exists)
                {
                    g.DrawLine(Pens.Cyan,
                                this.m_zoomingRectangleHorizontal.StartF,
                                yBase + MinorTicks,
                                this.m_zoomingRectangleHorizontal.EndF,
                                yBase + MinorTicks);
                }
                if (this.m_zoomingRectangleVertical != null &&
                    this.m_zoomingRectangleVertical.Exists)
                {
                    g.DrawLine(Pens.Cyan,
                                this.PaintRange.StartF - MinorTicks,
                                this.m_zoomingRectangleVertical.StartF,
                                this.PaintRange.StartF - MinorTicks,
                                this.m_zoomingRectangleVertical.EndF);
                }
            }
        }
        /// <summary>
        /// A tick position in world units with a priority. Weights used: 10 tiny, 20 minor, 50
        /// middle minor, 100 major, at least 500 for the last visible major and 1000 for the first.
        /// </summary>
        protected class WeightedTick
        {
            public int Weight;
            public double X;
            public WeightedTick(int weight, double x)
            {
                this.Weight = weight;
                this.X = x;
            }
        }
        /// <summary>
        /// Places labels greedily: ticks are sorted by descending weight, ties left to right, and
        /// each label is drawn only if its extent is free, so heavier ticks claim space first. Tick
        /// lengths show the outcome: a quarter of tickHeight for tiny ticks, half for others, three
        /// quarters for unlabeled ticks of weight 50 or more, and full length when labelled.
        /// </summary>
        protected void PaintLabels(List<WeightedTick> list, Graphics g, int yBase, float tickHeight)
        {
            list.Sort(delegate(WeightedTick t1, WeightedTick t2)
            {
                return t1.Weight == t2.Weight ?
                    Math.Sign(t1.X - t2.X) :
                    Math.Sign(t2.Weight - t1.Weight);
            });
            Rectangle rect = this.ClientRectangle;
            rect.Inflate(-1, 0);
            // Occupied horizontal space. It starts with everything left of the left edge plus one
            // pixel and everything right of the right edge minus one pixel, so a label crossing
            // either edge counts as colliding.
            RangeSet labelArea = new RangeSet();
            // The first bound is built from all 96 mantissa bits set with the sign flag, the most
            // negative decimal, so the blocked area reaches indefinitely left; the next line
            // mirrors this to the right.
            labelArea.Union(new Implementation.Range(new Decimal(-1, -1, -1, true, 0), new Decimal(this.ClientRectangle.Left + 1)));
            labelArea.Union(new Implementation.Range((decimal)(this.ClientRectangle.Right - 1), new Decimal(-1, -1, -1, false, 0)));
            using (StringFormat textFormat = (StringFormat)System.Drawing.StringFormat.GenericTypographic.Clone())
            {
                textFormat.Alignment = System.Drawing.StringAlignment.Center;

                foreach (WeightedTick weightedValue in list)
                {
                    float x = (float)this.ToGui(weightedValue.X);
                    float literalTickHeight = tickHeight / 4;
                    // Only weights above 10 can get labels; tiny ticks keep a quarter-height mark.
                    if (weightedValue.Weight > MinorTicks)
                    {
                        literalTickHeight = tickHeight / 2;

                        string sLabel;
                        // Values below 10000 are converted to decimal before formatting; larger
                        // ones are formatted as double with the same pattern of up to 29 optional
                        // decimals.
                        if (weightedValue.X < 10000)
                            sLabel = ((decimal)weightedValue.X).ToString(
                                "0.#############################");
                        else
                            sLabel = weightedValue.X.ToString(
                                "0.#############################");

                        SizeF labelSize = g.MeasureString(sLabel, this.LabelFont, int.MaxValue, textFormat);
                        IRange labelBound = new Implementation.Range(
                            x - labelSize.Width / 2, x + labelSize.Width / 2);
                        // Only the first and last major ticks (weight above 100) are nudged: if
                        // the centered label collides, it is moved to sit just beside the
                        // colliding area, keeping it near the tick instead of being dropped. For
                        // example, a first label overlapping the left edge block is moved to begin
                        // where that block ends.
                        if (weightedValue.Weight > 100)
                        if (labelArea.IntersectsWith(labelBound))
                        {
                            IRange intersection = labelArea.Intersection(labelBound);
                            if (intersection.EndF < x)
                                labelBound = new Implementation.Range(
                                    intersection.EndF, intersection.EndF + labelSize.Width);
                            else if (intersection.StartF > x)
                                labelBound = new Implementation.Range(
                                    intersection.StartF - labelSize.Width, intersection.StartF);
                        }
                        // After a label is drawn, its extent widened by one font height on each
                        // side is marked occupied, which keeps a gap between neighbouring labels.
                        if (labelArea.IntersectsWith(labelBound) == false)
                        {
                            literalTickHeight = tickHeight;

                            g.DrawString(sLabel, this.LabelFont, Brushes.Black,
                                new RectangleF(new PointF(labelBound.StartF, yBase + tickHeight), labelSize), textFormat);
                            int inflation = this.LabelFont.Height;
                            labelBound.Inflate(inflation);
                            labelArea.Union(labelBound);
                        }
                        else if (weightedValue.Weight >= 50)
                        {
                            literalTickHeight += literalTickHeight / 2;
                        }
                    }
                    g.DrawLine(Pens.Black, new PointF(x, yBase), new PointF(x, yBase + literalTickHeight));
                }
                // The dimension caption sits centered over the paint range one font height below
                // the labels, in the row CalculateTranslation reserved by raising the baseline.
                if  (String.IsNullOrEmpty(this.Dimension) == false)
                {
                    RectangleF rect2 = new RectangleF(this.PaintRange.StartF, yBase + tickHeight + this.LabelFont.Height,
                        this.PaintRange.WidthF, this.LabelFont.Height);
                    g.DrawString(this.Dimension, this.LabelFont, Brushes.Black, rect2, textFormat);
                }
            }
        }
        /// <summary>
        /// Picks the major tick as the power of ten not larger than the range width, with ten minor
        /// and fifty tiny subdivisions. Example: range 0.7..3.1 has width 2.4, so the major tick is
        /// 1, the remainder of 0.7 to the nearest multiple is -0.3, and the loop starts at 0.7 +
        /// 0.3 - 1 = 0, one major step before the multiple nearest the start, so minor ticks of a
        /// partly visible first interval are still produced.
        /// </summary>
        protected virtual void PaintScale(Graphics g, int yBase, float tickHeight)
        {
            float paintStart = this.PaintRange.StartF;
            float paintEnd = this.PaintRange.EndF;
            List<WeightedTick> tickList = new List<WeightedTick>();

            g.DrawLine(Pens.Black,
                new PointF(paintStart, yBase), new PointF(paintEnd, yBase));
            int pow = (int)Math.Floor(Math.Log10(this.Range.WidthD));
            double tick = Math.Pow(10, pow);
            double residuum = Math.IEEERemainder(this.Range.StartD, tick);
            double start = this.Range.StartD - residuum - tick;
            double minorTick = tick / 10;
            double tinyTick = minorTick / 5;

            WeightedTick t0 = null;
            // Pixels per major tick; minor ticks appear only above 80 pixels and tiny ticks only
            // above 400, so the scale does not crowd when zoomed out.
            int w = (int)(tick * this.m_factor);
            for (double x1 = start; x1 <= this.Range.EndD; x1 += tick)
            {
                if (w > 80)
                    for (double subX1 = x1, b1 = 0; b1 < 10; b1 += 1, subX1 += minorTick)
                    {
                        if (w > 400)
                            for (double subsubX1 = subX1, k1 = 0; k1 < 5; k1++, subsubX1 += tinyTick)
                            {
                                if (k1 == 0)
                                    continue;
                                float subGui1 = (float)this.ToGui(subsubX1);
                                if (subGui1 < paintStart || subGui1 > paintEnd)
                                    continue;
                                tickList.Add(new WeightedTick(MinorTicks, subsubX1));
                            }
                        if (b1 == 0)
                            continue;
                        float gui1 = (float)this.ToGui(subX1);
                        if (gui1 < paintStart || gui1 > paintEnd)
                            continue;
                        tickList.Add(new WeightedTick(b1 == MinorHalfTicks ? 50 : 20, subX1));
                    }
                // Major positions outside the paint span are skipped; the first one that is kept
                // gets weight 1000, later ones 100.
                float x = (float)this.ToGui(x1);
                if (x < paintStart || x > paintEnd)
                    continue;
                t0 = new WeightedTick(t0 == null ? 1000 : 100, x1);
                tickList.Add(t0);
            }
            // Raises the last visible major tick to at least 500 so that both ends of the scale
            // get labels before the interior; when only one is visible it keeps 1000.
            if (t0 != null)
                t0.Weight = Math.Max(t0.Weight, 500);
            this.PaintLabels(tickList, g, yBase, tickHeight);
        }

        /// <summary>
        /// Runs only while the outer parent is loaded and visible, because the positions depend on
        /// screen coordinates; otherwise the earlier values stay. Example: preferred height 60 and
        /// font height 13 give a baseline of 60 - 1 - 13 - 6 = 40, or 27 with a dimension caption.
        /// </summary>
        protected void CalculateTranslation()
        {
            if (this.OuterParent != null && this.OuterParent.IsLoaded && this.OuterParent.IsVisible)
            {
                int fontHeight = this.LabelFont.Height;
                m_baseline = this.PreferredHeight - 1 - fontHeight - fontHeight / 2;
                if (String.IsNullOrEmpty(this.Dimension) == false)
                    m_baseline -= fontHeight;
                double parentOffset = this.OuterParent.PointToScreen(new System.Windows.Point(0, 0)).X;
                this.m_xOffset = this.PointToScreen(new Point(0,0)).X;
                // The parent's core indent is measured from the parent's left edge, so the offset
                // of this control from the parent is subtracted. Example: indent 120, control at
                // screen X 300, parent at 250 gives a local indent of 70.
                this.m_indent = this.OuterParent.CoreIndent - (int)(m_xOffset - parentOffset);
                this.PaintRange = new Implementation.Range(
                    (decimal)m_indent, (decimal)(Right - MinorTicks));
                if (this.Range != null)
                {
                    // Maps Range.Start to PaintRange.Start and Range.End to PaintRange.End.
                    // Example: range 0..1 on pixels 70..470 gives factor 400 and shift 70, so
                    // ToGui(0.5) is 270 and ToWorld(270) is 0.5.
                    this.m_factor = (this.PaintRange.EndD - this.PaintRange.StartD) / this.Range.WidthD;
                    this.m_shift = this.PaintRange.StartD - this.Range.StartD * this.m_factor;
                }
            }
        }
        /// <summary>
        /// Inverse of ToGui; it relies on the factor computed by CalculateTranslation, so results
        /// are only meaningful after the first successful calculation.
        /// </summary>
        public double ToWorld(double guiCoordinate)
        {
            return (guiCoordinate - this.m_shift) / this.m_factor;
        }
        public float ToWorld(float guiCoordinate)
        {
            return (float)this.ToWorld((double)guiCoordinate);
        }
        public double ToGui(double rangeCoordinate)
        {
            return (rangeCoordinate * this.m_factor) + this.m_shift;
        }
        public float ToGui(float rangeCoordinate)
        {
            return (float)this.ToGui((double)rangeCoordinate);
        }
        /// <summary>
        /// After recomputing the layout it notifies listeners, which may need the new sizes for
        /// their zoom areas.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            this.CalculateTranslation();

            if (this.AxisZoomSizeChanged != null)
                this.AxisZoomSizeChanged(this, EventArgs.Empty);
        }
        /// <summary>
        /// Raises AxisZoomCanceled only when a zoom is in progress or a zoom range is still shown;
        /// it does not reset the state itself, leaving that to the handlers.
        /// </summary>
        protected void CancelZooming()
        {
            bool zoomRectangleHorizontalExists = this.m_zoomingRectangleHorizontal != null && this.m_zoomingRectangleHorizontal.Exists;
            bool zoomRectangleVerticalExists = this.m_zoomingRectangleVertical != null && this.m_zoomingRectangleVertical.Exists;
            if (this.ZoomState != AxisZoomState.Idle || 
                zoomRectangleHorizontalExists || 
                zoomRectangleVerticalExists)
            {
                if (this.AxisZoomCanceled != null)
                    this.AxisZoomCanceled(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Offers the key to KeyAction subscribers first and copies their Handled flag back, so the
        /// base handling sees whether the key was consumed.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // if there is a key action event, issue it
            if (this.KeyAction != null)
            {
                KeyActionEventArgsImpl args = new KeyActionEventArgsImpl(
                    KeyActionFormsEventArgs.KeyAction.Down, e);
                this.KeyAction(this, args);
                e.Handled = args.Handled;
            }
            // proceed with base class implementation
            base.OnKeyDown(e);
        }
        protected override void OnKeyUp(KeyEventArgs e)
        {
            // if there is a key action event, issue it
            if (this.KeyAction != null)
            {
                KeyActionEventArgsImpl args = new KeyActionEventArgsImpl(
                    KeyActionFormsEventArgs.KeyAction.Up, e);
                this.KeyAction(this, args);
                e.Handled = args.Handled;
            }
            // proceed with base class implementation
            base.OnKeyUp(e);
        }
        /// <summary>
        /// Recalculates when the control has moved on screen since the last calculation, because
        /// the indent depends on its position relative to the outer parent.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            Graphics g = pe.Graphics;
            Rectangle clipRectangle = pe.ClipRectangle;
            if (this.m_xOffset != this.PointToScreen(new Point(0,0)).X)
                this.CalculateTranslation();
            // The background is filled here because OnPaintBackground does nothing.
            using (Brush b1 = new SolidBrush(this.BackColor))
                g.FillRectangle(b1, pe.ClipRectangle);
            if (this.Range.Exists == false || this.PaintRange.Exists == false)
                return;
            GraphicsState state0 = g.Save();
            try
            {
                g.CompositingMode = CompositingMode.SourceOver;
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.TextRenderingHint = PaintToolbox.ResolveHint(g.TextRenderingHint);
                GraphicsState state1 = g.Save();
                Region oldClip = g.Clip;
                try
                {
                    // Clips subclass content to the paint span horizontally and from the top down
                    // to just past the baseline, so PaintContent cannot draw over the ticks and
                    // labels; the original clip is put back afterwards.
                    Region newClip = new Region(oldClip.GetRegionData());
                    newClip.Intersect(Implementation.Range.CombineF(
                        PaintRange, new Implementation.Range(0, this.Baseline + 0.01)));
                    g.Clip = newClip;
                    this.PaintContent(g, this.Baseline);
                }
                finally
                {
                    g.Clip = oldClip;
                    g.Restore(state1);
                }
                this.PaintUserScale(g, this.Baseline);
                // Tick height is half the label font height; PaintLabels derives all tick lengths
                // from it.
                this.PaintScale(g, this.Baseline, LabelFont.Height / 2f);
            }
            catch
            {
                g.Restore(state0);
            }
        }
        /// <summary>
        /// Subclasses override this to react to a new method or to changes of its content; the
        /// event overload below forwards to it.
        /// </summary>
        protected virtual void Method_ContentChanged()
        {
        }
        protected void Method_ContentChanged(object sender, EventArgs e)
        {
            this.Method_ContentChanged();
        }
        #endregion Painting helper methods
        #region Event handlers
        /// <summary>
        /// Takes focus on press so key events reach this control, then forwards the press to
        /// MouseAction subscribers.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            this.Focus();
            // proceed event
            if (this.MouseAction != null)
                // issue event
                this.MouseAction(this, new MouseActionEventArgsImpl(
                    MouseActionFormsEventArgs.ButtonAction.ButtonDown, e));
            // proceed with base class implementation
            base.OnMouseDown(e);
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // proceed event
            if (this.MouseAction != null)
                // issue event
                this.MouseAction(this, new MouseActionEventArgsImpl(
                    MouseActionFormsEventArgs.ButtonAction.ButtonUp, e));
            // proceed with base class implementation
            base.OnMouseUp(e);
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // proceed event
            if (this.MouseAction != null)
                // issue event
                this.MouseAction(this, new MouseActionEventArgsImpl(
                    MouseActionFormsEventArgs.ButtonAction.Move, e));

            // proceed with base class implementation
            base.OnMouseMove(e);
        }

        /// <summary>
        /// When someone handles mouse input, the wheel event is marked handled so WinForms does not
        /// pass the wheel message on to the parent control.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // proceed event

            if (this.MouseAction != null)
            {
                HandledMouseEventArgs handledArgs = e as HandledMouseEventArgs;
                if (handledArgs != null)
                    handledArgs.Handled = true;
                // issue event

                this.MouseAction(this, new MouseActionEventArgsImpl(
                    MouseActionFormsEventArgs.ButtonAction.Wheel, e));
            }
            // proceed with base class implementation
            base.OnMouseWheel(e);
        }      
        protected override void OnMouseClick(MouseEventArgs e)
        {
            // proceed event
            if (this.MouseAction != null)
                // issue event
                this.MouseAction(this, new MouseActionEventArgsImpl(
                    MouseActionFormsEventArgs.ButtonAction.Click, e));
            // proceed with base class implementation
            base.OnMouseClick(e);
        }
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            // proceed event
            if (this.MouseAction != null)
                // issue event
                this.MouseAction(this, new MouseActionEventArgsImpl(
                    MouseActionFormsEventArgs.ButtonAction.DoubleClick, e));
            // proceed with base class implementation
            base.OnMouseDoubleClick(e);
        }
        /// <summary>
        /// Enter and leave carry no position, so a mouse event is synthesized from the current
        /// buttons and cursor position; Control.MousePosition gives screen coordinates, not client
        /// coordinates.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {
            // proceed event
            if (this.MouseAction != null)
            {
                // create simulated mouse move event
                MouseEventArgs ea = new MouseEventArgs(
                    Control.MouseButtons, 0, Control.MousePosition.X, Control.MousePosition.Y, 0);
                this.MouseAction(this, new MouseActionEventArgsImpl(
                    MouseActionFormsEventArgs.ButtonAction.EnterView, ea));
            }

            // proceed with base class implementation
            base.OnMouseEnter(e);
        }
        protected override void OnMouseLeave(EventArgs e)
        {

            // proceed event
            if (this.MouseAction != null)
            {
                // create simulated mouse move event
                MouseEventArgs ea = new MouseEventArgs(
                    Control.MouseButtons, 0, Control.MousePosition.X, Control.MousePosition.Y, 0);

                this.MouseAction(this, new MouseActionEventArgsImpl(
                    MouseActionFormsEventArgs.ButtonAction.LeaveView, ea));
            }

            // proceed with base class implementation
            base.OnMouseLeave(e);
        }
        /// <summary>
        /// Losing focus is reported as a LeaveView key action carrying the modifier keys held at
        /// that moment.
        /// </summary>
        protected override void OnLeave(EventArgs e)
        {
            // proceed event
            if (this.KeyAction != null)
            {
                KeyEventArgs ea = new KeyEventArgs(ModifierKeys);
                this.KeyAction(this, new KeyActionEventArgsImpl(
                    KeyActionEventArgsImpl.KeyAction.LeaveView, ea));
            }
            // proceed with base class implementation
            base.OnLeave(e);
        }
        #endregion Event handlers

        #region IAxisView Members

        /// <summary>
        /// Setting the state also picks the cursor: default when idle, a hand over zoom handles or
        /// the interior, a cross while a zoom is being dragged; other states keep the current
        /// cursor.
        /// </summary>
        public virtual AxisZoomState ZoomState
        {
            get
            {
                return this.m_zoomState;
            }
            set
            {
                this.m_zoomState = value;
                switch (this.m_zoomState)
                {
                    case AxisZoomState.Idle:
                        this.Cursor = Cursors.Default;
                        break;
                    case AxisZoomState.ZoomInHorizontalLowerEnd:
                    case AxisZoomState.ZoomInHorizontalUpperEnd:
                    case AxisZoomState.ZoomInHorizontalInterior:
                        this.Cursor = Cursors.Hand;
                        break;
                    case AxisZoomState.ZoomingInHorizontal:
                    case AxisZoomState.ZoomingOutHorizontal:
                    case AxisZoomState.ZoomingChangingHorizontal:
                        this.Cursor = Cursors.Cross;
                        break;
                }
            }
        }
        /// <summary>
        /// returns used cooridinates relative to full scale
        /// </summary>
        public virtual void GetUsedGuiArea(IRange horizontalSketch, IRange verticalSketch, IRange horizontalZoomArea, IRange verticalZoomArea)
        {
            // Only horizontal values are filled: the sketch gets the paint span and the zoom area
            // gets the strip from the baseline to the bottom edge; the vertical arguments are left
            // untouched.
            if (horizontalSketch != null && this.PaintRange != null)
                horizontalSketch.Set(this.PaintRange.Start, this.PaintRange.End);
            if (horizontalZoomArea != null)
                horizontalZoomArea.Set((decimal)Baseline, (decimal)Bottom);
        }
        /// <summary>
        /// Copies the new horizontal bounds into the existing Range object and repaints at once; it
        /// does nothing while a toolbox reports that its UI is not available.
        /// </summary>
        public virtual void SetVisibleArea(IRange horizontalArea, IRange verticalArea)
        {
            if (this.Toolbox == null || this.Toolbox.UiAvailable)
            {
                if (horizontalArea != null)
                {
                    this.Range.Set(horizontalArea.Start, horizontalArea.End);
                    this.CalculateTranslation();
                    this.Refresh();
                }
            }
        }
        /// <summary>
        /// Stores the supplied ranges for PaintUserScale and repaints synchronously;
        /// PaintZoomWindow below does the same.
        /// </summary>
        public void PaintZoomBar(IRange horizontal, IRange vertical)
        {
            this.m_zoomingRectangleHorizontal = horizontal;
            this.m_zoomingRectangleVertical = vertical;
            this.Refresh();
        }
        public void PaintZoomWindow(IRange horizontal, IRange vertical)
        {
            this.m_zoomingRectangleHorizontal = horizontal;
            this.m_zoomingRectangleVertical = vertical;
            this.Refresh();
        }

        public event EventHandler AxisZoomCanceled;
        public event EventHandler AxisZoomSizeChanged;
        public event EventHandler<MouseActionFormsEventArgs> MouseAction;
        public event EventHandler<KeyActionFormsEventArgs> KeyAction;
        public event PrepareContextMenuEventHandler PrepareContextMenu;

        /// <summary>
        /// Lets subscribers add to the menu list or set cancel; cancel passes by reference, so
        /// every handler sees the value left by the previous one.
        /// </summary>
        public virtual void OnPrepareContextMenu(IPosition position, IList<Link.IMenuItem> menu, ref bool cancel)
        {
            if (this.PrepareContextMenu != null)
                this.PrepareContextMenu(this, position, menu, ref cancel);
        }

        #endregion

        #region IWheelUser Members

        /// <summary>
        /// Turns a raw window message into wheel event arguments so forwarded wheel input takes the
        /// same path as direct wheel input.
        /// </summary>
        public void RaiseWheelEvent(Message m)
        {
            this.OnMouseWheel(WheelEventGenerator.CreateWheelEvent(m, this));
        }

        #endregion

        #region Clean up

        /// <summary>
        /// Cleanup runs first so event subscriptions are removed before the designer components and
        /// the base control are disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.Cleanup(disposing);
            if (disposing && (this.components != null))
                this.components.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion

        #endregion Clean up

    }
    #endregion XScale
}
