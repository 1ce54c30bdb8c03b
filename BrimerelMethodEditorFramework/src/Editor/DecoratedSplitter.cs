using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Brimerel.MethodEditor.Framework.Editor
{
    /// <summary>
    /// A half-transparent splitter
    /// </summary>
    public class DecoratedSplitter : SplitContainer
    {
        private Color m_splitterColor = Color.Blue;
        private Cursor m_previousCursor;
        private bool m_Panel1SpareScrollbar;
        private bool m_Panel2SpareScrollbar;
        private IContainer components;

        /// <summary>
        /// Initializes a new instance of the <see cref="DecoratedSplitter"/> class.
        /// </summary>
        public DecoratedSplitter()
        {
            InitializeComponent();
            SplitterMoved += new SplitterEventHandler(DecoratedSplitter_SplitterMoved);
            SplitterMoving += new SplitterCancelEventHandler(DecoratedSplitter_SplitterMoving);
            DoubleBuffered = true;
            // Together with the empty OnPaintBackground, all drawing happens in one buffered paint
            // pass.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }
        #region AutoSize property

        /// <summary>
        /// Gets or sets a value indicating whether the control is automatically resized to display its contents.
        /// </summary>
        /// <returns>
        /// true if control is automatically resized; otherwise, false. The default is false.
        /// </returns>
        [Browsable(true)]
        public override bool AutoSize
        {
            // Overridden only to expose AutoSize in the designer through Browsable(true).
            get
            {
                return base.AutoSize;
            }
            set
            {
                base.AutoSize = value;
            }
        }


        /// <summary>
        /// Retrieves the size of a rectangular area into which a control can be fitted.
        /// </summary>
        /// <param name="proposedSize">The custom-sized area for a control.</param>
        /// <returns>
        /// An ordered pair of type <see cref="T:System.Drawing.Size"/> representing the width and height of a rectangle.
        /// </returns>
        public override Size GetPreferredSize(Size proposedSize)
        {

            // Starts from the base size, so any failure below (for example an empty panel, where
            // Controls[0] throws) is swallowed and this size is returned unchanged.
            Size newsize = base.GetPreferredSize(proposedSize);
            try
            {
                if (AutoSize)
                {
                    // Horizontal orientation stacks the panels, so the width must fit the wider of
                    // the two; vertical orientation sets height the same way.
                    if (Orientation == Orientation.Horizontal)
                    {
                        // Only the first child of each panel is measured; any other children are
                        // ignored.
                        int p1Width = Panel1.Controls[0].GetPreferredSize(proposedSize).Width;
                        // Adds room for a vertical scrollbar so content is not covered when one
                        // appears.
                        if (Panel1SpareScrollbar == true)
                            p1Width += SystemInformation.VerticalScrollBarWidth;
                        int p2Width = Panel2.Controls[0].GetPreferredSize(proposedSize).Width;
                        if (Panel2SpareScrollbar == true)
                            p2Width += SystemInformation.VerticalScrollBarWidth;
                        newsize.Width = Math.Max(p1Width, p2Width);
                    }
                    else
                    {
                        int p1Height = Panel1.Controls[0].GetPreferredSize(proposedSize).Height;
                        if (Panel1SpareScrollbar == true)
                            p1Height += SystemInformation.HorizontalScrollBarHeight;
                        int p2Height = Panel2.Controls[0].GetPreferredSize(proposedSize).Height;
                        if (Panel2SpareScrollbar == true)
                            p2Height += SystemInformation.HorizontalScrollBarHeight;
                        newsize.Height = Math.Max(p1Height, p2Height);
                    }
                }
            }
            catch
            {
            }
            return newsize;
        }


        /// <summary>
        /// Gets or sets a value indicating what the action of the form will be when set to AutoSize.
        /// <remarks>Makes space for the vertical or horizontal scrollbar</remarks>
        /// </summary>
        /// <value>true or false.</value>
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.DefaultValue(false)]
        [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
        public bool Panel1SpareScrollbar
        {
            get
            {
                return m_Panel1SpareScrollbar;
            }
            set
            {
                // Only read by GetPreferredSize; setting it does not trigger a new layout by
                // itself.
                m_Panel1SpareScrollbar = value;
            }
        }


        /// <summary>
        /// Gets or sets a value indicating what the action of the form will be when set to AutoSize.
        /// <remarks>Makes space for the vertical or horizontal scrollbar</remarks>
        /// </summary>
        /// <value>true or false.</value>
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.DefaultValue(false)]
        [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
        public bool Panel2SpareScrollbar
        {
            get
            {
                return m_Panel2SpareScrollbar;
            }
            set
            {
                m_Panel2SpareScrollbar = value;
            }
        }

        #endregion


        [Category("Appearance")]
        [DefaultValue(typeof(Color), "Blue")]
        [RefreshProperties(RefreshProperties.Repaint)]
        public Color SplitterColor
        {
            get
            {
                return m_splitterColor;
            }
            set
            {
                // Does not invalidate; a new color appears on the next repaint.
                m_splitterColor = value;
            }
        }


        /// <summary>
        /// Switch to proper cursor when dragging
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DecoratedSplitter_SplitterMoving(object sender, SplitterCancelEventArgs e)
        {
            // SplitterMoving fires repeatedly during one drag, so the cursor is saved only on the
            // first event, before it is replaced.
            if (m_previousCursor == null)
            {
                m_previousCursor = Cursor;
                Cursor = (Orientation == Orientation.Horizontal) ? Cursors.HSplit : Cursors.VSplit;
            }
        }


        /// <summary>
        /// Restore previous cursor and redraw
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DecoratedSplitter_SplitterMoved(object sender, SplitterEventArgs e)
        {

            if (m_previousCursor != null)
            {
                Cursor = m_previousCursor;
                // Cleared so the next drag saves the cursor again.
                m_previousCursor = null;
            }
            // The old divider line stays on screen until the control is repainted.
            Invalidate();
        }


        /// <summary>
        /// Redraw on resize
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClientSizeChanged(EventArgs e)
        {
            base.OnClientSizeChanged(e);
            // The line's position and length depend on the control size.
            Invalidate();
        }


        /// <summary>
        /// Don't paint background, this will reduce flickering
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }


        /// <summary>
        /// perform splitter line drawing ourselves
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            Graphics g = pe.Graphics;

            int splitDist = SplitterDistance;
            int width = Size.Width;
            int height = Size.Height;
            // Centre of the splitter strip: with SplitterDistance 100 and SplitterWidth 5, mid is
            // 102.
            int mid = splitDist + SplitterWidth / 2;

            if (Orientation == Orientation.Vertical)
            {
                using (SolidBrush bgr = new SolidBrush(BackColor))
                {
                    // Clears the strip on both sides of the line, since OnPaintBackground paints
                    // nothing. With the numbers above this fills x 100-101 and 103-104, leaving x
                    // 102 for the line.
                    g.FillRectangle(bgr, splitDist, 0, SplitterWidth / 2, height);
                    g.FillRectangle(bgr, mid + 1, 0, SplitterWidth / 2, height);
                }

                // The band starts one full height below the control; the brush tiles by default,
                // so the same gradient covers 0 to height.
                using (LinearGradientBrush br = new LinearGradientBrush(new Rectangle(new Point(0, height), new Size(width, height)), BackColor, SplitterColor, LinearGradientMode.Vertical))
                {
                    // The color reaches its strongest blend toward SplitterColor at the middle of
                    // the band and fades to BackColor toward both ends.
                    br.SetSigmaBellShape(0.5f, 0.7f);
                    using (Pen pen = new Pen(br, 1))
                    {
                        g.DrawLine(pen, new Point(mid, 0), new Point(mid, height));
                    }
                }
            }
            else
            {
                using (SolidBrush bgr = new SolidBrush(BackColor))
                {
                    g.FillRectangle(bgr, 0, splitDist, width, SplitterWidth / 2);
                    g.FillRectangle(bgr, 0, mid + 1, width, SplitterWidth / 2);
                }

                // Same as the vertical case with the axes swapped, offset by one full width.
                using (LinearGradientBrush br = new LinearGradientBrush(new Rectangle(new Point(width, 0), new Size(width, height)), BackColor, SplitterColor, LinearGradientMode.Horizontal))
                {
                    br.SetSigmaBellShape(0.5f, 0.7f);
                    using (Pen pen = new Pen(br, 1))
                    {
                        g.DrawLine(pen, new Point(0, mid), new Point(width, mid));
                    }
                }
            }
        }

        public override bool Focused
        {
            // Always reports the control as not focused, whatever its real focus state.
            get { return false; }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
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
    }
}
