/*
 * Draws a two-state timeline as a stepped line with a label badge on each segment. Users can add,
 * remove and drag the switch times that toggle between the states, using double-clicks,
 * left-button drags and a right-click context menu. The switch times live in SwitchPoints, and a
 * drag in progress is held in m_move. While a drag runs, painting shows the moved value, and
 * mouse-up writes it back into the list. Every committed edit goes through SwitchesChanged, which
 * refreshes PropertySet, notifies Toolbox and raises ContentChanged. ContentChanged is held back
 * while a GetDelayedUpdate guard is active.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using ME = Brimerel.MethodEditor;
using System.Drawing;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Axis;
using Brimerel.MethodEditor.Link.View;
using System.Globalization;
using Infragistics.Win;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Framework.Editor;
using Brimerel.MethodEditor.Framework.Helper;

namespace Brimerel.MethodEditor.Framework.RetractableControls
{
    /// <summary>
    /// Represents a matse editor view that allows to set an on and off time.
    /// </summary>
    public abstract class TimedSwitchView : XScale, ITimedSwitchView, IAxisView, IDelayedUpdate
    {
        #region helper struct for moving a switch

        /// <summary>
        /// State of a switch drag in progress. StartValue equal to decimal.MinValue means no drag
        /// is active, and every mouse and keyboard handler tests for that value.
        /// </summary>
        private struct SwitchMove
        {
            /// <summary>
            /// The switch's time when the drag began. OnMouseUp and OnMouseMove use it to find the
            /// entry in SwitchPoints.
            /// </summary>
            public decimal StartValue;
            /// <summary>
            /// The rounded, clamped time the switch would take if the button were released now.
            /// GetVisibleSwitches paints this value and OnMouseUp commits it.
            /// </summary>
            public decimal Current;
            /// <summary>
            /// Signed pixel distance from the pointer to the switch at press time. OnMouseMove adds
            /// it to e.X so the switch keeps its distance from the pointer instead of jumping under
            /// it.
            /// </summary>
            public double GuiOffset;
            public decimal GuiStart;
        }

        #endregion
        #region Private members

        /// <summary>
        /// Index 0 names the state drawn near the baseline (StartInLow true), and index 1 names the
        /// raised state. The Labels setter keeps exactly two entries so both indexes stay valid.
        /// </summary>
        private string[] m_labels = new string[] { "", "" };
        private bool m_controlled = true;
        private bool m_startInLow = true;
        /// <summary>
        /// Switch times in world units. AddInsertSwitch keeps them ascending, and a drag is clamped
        /// between its neighbours, so committing a drag keeps that order.
        /// </summary>
        private Implementation.SignallingList<decimal> m_switches = new Framework.Implementation.SignallingList<decimal>();
        private Link.Toolbox.Axis.IAxisPresenter m_axisPresenter;
        /// <summary>
        /// The menu currently shown. It is cleared before closing, so its Closed event no longer
        /// matches it.
        /// </summary>
        private ContextMenuPlayer m_contextMenu;
        /// <summary>
        /// The last closed menu, kept until the next CloseContextMenu or Cleanup disposes it.
        /// </summary>
        private ContextMenuPlayer m_forDisposal;
        private Implementation.SignallingList<object> m_selection = new Implementation.SignallingList<object>();
        private SwitchMove m_move;
        private System.ComponentModel.IContainer components;
        #endregion
        #region Constructor
        public TimedSwitchView()
        {
            this.InitializeComponent();
            // The default of 0 is a valid switch time, so decimal.MinValue is set as the "no drag"
            // marker.
            m_move.StartValue = decimal.MinValue;
            this.PreferredHeight = 90;
            this.Dimension = "time (min)";
            // Any change to the list, including changes made from outside through SwitchPoints,
            // ends a drag and repaints via Switches_Changed.
            this.SwitchPoints.Changed += this.Switches_Changed;
        }
        #endregion
        #region IDispose

        /// <summary>
        /// Releases references only when called from Dispose(true). Afterwards SwitchPoints and
        /// SelectionList return null, which PaintContent guards against with its null check.
        /// </summary>
        private void Cleanup(bool disposeAlsoManagedStuff)
        {
            if (disposeAlsoManagedStuff)
            {
                this.CloseContextMenu();

                if (this.m_forDisposal != null)
                {
                    this.m_forDisposal.Dispose();
                    this.m_forDisposal = null;
                }

                if (this.m_selection != null)
                {
                    this.m_selection.Clear();
                    this.m_selection = null;
                }

                if (this.m_switches != null)
                {
                    // Unsubscribing before Clear stops the clear from running Switches_Changed,
                    // and with it PropertySet and Toolbox, on a control being torn down.
                    this.m_switches.Changed -= this.Switches_Changed;
                    this.m_switches.Clear();
                    this.m_switches = null;
                }

                if (this.m_axisPresenter != null)
                {
                    this.m_axisPresenter.Model = null;
                    this.m_axisPresenter.View = null;
                    this.m_axisPresenter = null;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Own references are dropped before the base class disposes the control.
            Cleanup( disposing);
            if( disposing && components != null)
                components.Dispose();
            base.Dispose( disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        #endregion

        /// <summary>
        /// Draws text in a rounded badge centred in the horizontal span from x to x + maxWidth,
        /// vertically centred at yBase - baseOffset. Example: x 100, maxWidth 200, text 50 wide:
        /// the span must be at least 50 + 36 = 86 px, and the text starts at 100 + (200 - 50)/2 =
        /// 175, centred on 200.
        /// </summary>
        protected void Badge( Graphics g, string text, Color backColor,
                            float baseOffset, float yBase, float x, float maxWidth)
        {
            // Clips the span to the painted area, so a segment starting left of it is shortened
            // accordingly.
            x = Math.Max( x, PaintRange.StartF);
            maxWidth = Math.Min( maxWidth, PaintRange.EndF - x);
            float padding = 6f;
            SizeF textSize = g.MeasureString( text, this.Font, int.MaxValue, StringFormat.GenericTypographic);
            // Skips the label when the span cannot hold the text plus 36 px of margin. Narrow
            // segments therefore stay unlabelled instead of overlapping.
            if( maxWidth < textSize.Width + 6*padding)
                return;

            RectangleF rect = new RectangleF( PointF.Empty, textSize);
            rect.Inflate( 2*padding, padding);
            rect.Offset( x + (maxWidth-textSize.Width)/2, yBase - baseOffset - textSize.Height/2);
            Editor.Helper.BadgePainter.PaintBadge( g, rect, 0, backColor, Color.Transparent,                                            1, padding/2, Implementation.PaintToolbox.Gamma( backColor, 1.5));
            rect.Inflate( -2*padding, -padding);
            using( Brush brush = new SolidBrush( this.BadgeTextColor))
            {
                g.DrawString( text, this.Font, brush, rect, StringFormat.GenericTypographic);
            }
        }

        /// <summary>
        /// Shows the split cursor only where GetMovableItem finds a switch close enough to drag.
        /// </summary>
        private void AutoSetCursor(Position localPosition)
        {
            double dummy;
            decimal movable = GetMovableItem( localPosition, out dummy);
            this.Cursor = (movable > decimal.MinValue ? Cursors.VSplit : Cursors.Default);
        }

        private void AutoSetCursor()
        {
            // Used where no mouse event supplies a location, so the current cursor position is
            // converted to client coordinates.
            AutoSetCursor( new Position( this.PointToClient( Cursor.Position)));
        }

        /// <summary>
        /// Ends a drag without writing m_move.Current back, so the switch stays at its original
        /// time. It does nothing when no drag is active.
        /// </summary>
        private void CancelMove()
        {
            if( m_move.StartValue != decimal.MinValue)
            {
                AutoSetCursor();
                m_move.StartValue = decimal.MinValue;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Returns a sorted copy and leaves the given list in its own order.
        /// </summary>
        private List<decimal> Sort(IList<decimal> list)
        {
            decimal[] arrHelper = list.ToArray();
            Array.Sort( arrHelper);
            return new List<decimal>( arrHelper);
        }

        /// <summary>
        /// Returns the sorted switches inside the painted range, with a dragged switch shown at its
        /// current position. It also outputs the state in force at the left edge. Example:
        /// StartInLow true, switches 1, 3, 5, visible from 4: 1 and 3 are dropped and the state
        /// toggles twice back to true, giving [5].
        /// </summary>
        private List<decimal> GetVisibleSwitches(out bool startInLow)
        {
            // work on a copy
            decimal[] arrHelper = this.SwitchPoints.ToArray();

            // set copy to modified switch
            if( m_move.StartValue != decimal.MinValue)
            {
                // Looks up the original value because the list still holds it until mouse-up
                // commits the move.
                int i = Array.IndexOf( arrHelper, m_move.StartValue);
                if( i >= 0)
                    arrHelper[i] = m_move.Current;
            }

            // sort
            Array.Sort( arrHelper);

            // skip all switches < LeftBorder (and update state accordingly)
            decimal startRange = (decimal)ToWorld( (double)PaintRange.Start);
            decimal endRange = (decimal)ToWorld( (double)PaintRange.End);
            startInLow = this.StartInLow;
            List<decimal> list = new List<decimal>( arrHelper);
            while( list.Count > 0)
            {
                if( list[0] >= startRange)
                    break;
                list.RemoveAt( 0);
                // Each switch before the visible start flips the state, so the output reflects the
                // state at the left edge.
                startInLow = !startInLow;
            }

            // skip all switches > RightBorder
            while( list.Count > 0 && list[list.Count-1] > endRange)
                list.RemoveAt( list.Count-1);

            return list;
        }

        /// <summary>
        /// Not-controlled views get a grey bar at mid height and a "Not active" badge. Otherwise a
        /// stepped line is drawn: the low state at 1.5 line heights above yBase and the other state
        /// at 3.5. Then one badge is drawn per segment.
        /// </summary>
        protected override void PaintContent( System.Drawing.Graphics g, int yBase)
        {
            int lineHeight = this.Font.Height;
            float minDeflection = lineHeight * 1.5f;
            float maxDeflection = lineHeight * 2.5f;
            float labelYBase = lineHeight * 3.5f;
            if(      this.SwitchPoints == null
                ||  !this.Controlled)
            {
                using( Pen pen = new Pen( Color.DimGray, 3))
                {
                    g.DrawLine( pen, this.PaintRange.StartF, yBase-maxDeflection,
                                     this.PaintRange.EndF, yBase-maxDeflection);
                }
                Badge( g, "Not active", Color.DimGray, maxDeflection, yBase,
                                        this.PaintRange.StartF, this.PaintRange.WidthF);
            }
            else
            {
                // collect / sort
                bool startInLow;
                List<decimal> arrHelper = this.GetVisibleSwitches( out startInLow);

                bool startInLowSave = startInLow;

                // setup graph
                float deflection;
                List<PointF> points = new List<PointF>();
                // The line starts at the left end of the world range, at the level of the state
                // passed back by GetVisibleSwitches.
                points.Add( new PointF( this.ToGui( Range.StartF),
                                        yBase - (startInLow ? minDeflection : labelYBase)));
                if( arrHelper.Count == 0)
                    points.Add( new PointF( this.ToGui( Range.EndF),
                                            points[0].Y));
                else
                {
                    points.Add( new PointF( this.ToGui( (float)arrHelper[0]),
                                            points[0].Y));
                    // Each switch adds two points: a vertical step at its x, then a horizontal run
                    // to the next switch or the range end. Two switches give 2 + 2*2 = 6 points.
                    for( int i=0; i < arrHelper.Count; i++)
                    {
                        startInLow = !startInLow;
                        deflection = (startInLow ? minDeflection : labelYBase);
                        points.Add( new PointF( this.ToGui( (float)arrHelper[i]),
                                                yBase - deflection));
                        float toG;
                        if( i == arrHelper.Count-1)
                            toG = this.ToGui( Range.EndF);
                        else
                            toG = this.ToGui( (float)arrHelper[i+1]);
                        points.Add( new PointF( toG, yBase - deflection));
                    }
                }
                using( Pen pen = new Pen( BadgeColor, 3))
                {
                    g.DrawLines( pen, points.ToArray());
                }

                // paint labels
                startInLow = startInLowSave;
                // With no visible switch, one badge spans the whole painted width.
                if( arrHelper.Count == 0)
                {
                    // no changes: color depends on start value
                    this.Badge( g, m_labels[(startInLow ? 0 : 1)], this.BadgeColor,
                                (startInLow ? minDeflection : labelYBase),
                                yBase, PaintRange.StartF, PaintRange.WidthF);
                }
                else
                {
                    // from begin up to first change
                    float x2 = this.ToGui( (float)arrHelper[0]);

                    // The first segment runs from the left edge of the painted area to the first
                    // switch, using the state before any visible toggle.
                    this.Badge( g, m_labels[(startInLow ? 0 : 1)], this.BadgeColor,
                                (startInLow ? minDeflection : labelYBase),
                                yBase,
                                PaintRange.StartF, x2 - PaintRange.StartF);
                    startInLow = !startInLow;

                    // all labels
                    for( int i=0; i < arrHelper.Count; i++)
                    {
                        float x1 = this.ToGui( (float)arrHelper[i]);
                        if( i == arrHelper.Count-1)
                            x2 = PaintRange.EndF;
                        else
                            x2 = this.ToGui( (float)arrHelper[i+1]);

                        // After each switch the label flips, so segments alternate between
                        // Labels[0] and Labels[1].
                        this.Badge( g, m_labels[(startInLow ? 0 : 1)], this.BadgeColor,
                                    (startInLow ? minDeflection : labelYBase),
                                    yBase,
                                    x1, x2 - x1);
                        startInLow = !startInLow;
                    }
                }
            }
            base.PaintContent( g, yBase);
        }

        protected override void PaintUserScale( System.Drawing.Graphics g, int yBase)
        {
            // on demand display a window image
            if( WindowImage != null)
            {
                float deflection = Font.Height*2.5f;
                int size = 40;
                // Places the 40x40 image 4 px left of the painted area, centred on the same height
                // as the inactive bar.
                g.DrawImage( WindowImage, new RectangleF( PaintRange.StartF - size - 4, yBase-deflection-size/2, size, size));
            }
            base.PaintUserScale( g, yBase);
        }
        #region IAxisView Members
        /// <summary>
        /// Gets or sets the AxisPresenter to which the TimedSwitchView is linked.
        /// </summary>
        public IAxisPresenter AxisPresenter
        {
            get { return m_axisPresenter; }
            set
            {
                m_axisPresenter = value;
            }
        }
        #endregion

        /// <summary>
        /// Clears m_contextMenu before closing, so the Closed handler sees a different sender and
        /// does not re-enter. The menu is parked in m_forDisposal rather than disposed here, and
        /// exceptions from Close are ignored.
        /// </summary>
        private void CloseContextMenu()
        {
            if( m_contextMenu != null)
            {
                if( m_forDisposal != null)
                    m_forDisposal.Dispose();
                m_forDisposal = m_contextMenu;

                ContextMenuPlayer menu = m_contextMenu;
                m_contextMenu = null;
                try
                {
                    if( menu.Visible)
                        menu.Close();
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Reacts only to the menu still tracked, so events from menus already replaced are
        /// ignored.
        /// </summary>
        private void ContextMenuClosed_Closed( object sender, EventArgs e)
        {
            if( sender == m_contextMenu)
                this.CloseContextMenu();
        }

        /// <summary>
        /// Expects screen coordinates; OnPrepareContextMenu converts them back to client
        /// coordinates. Any drag is abandoned first. No menu opens if a handler cancels or no items
        /// were added.
        /// </summary>
        protected void OpenContextMenu( System.Drawing.Point position)
        {
            this.CancelMove();
            this.CloseContextMenu();

            // start with core
            List<IMenuItem> list = new List<IMenuItem>();
            bool cancel = false;
            OnPrepareContextMenu( new Position(position),
                                  list,
                                  ref cancel);

            // create and fire
            if( !cancel && list.Count > 0)
            {
                m_contextMenu = new ContextMenuPlayer( this, list, (PointF)position);
                m_contextMenu.Closed += this.ContextMenuClosed_Closed;
                try
                {
                    m_contextMenu.Show();
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Commits a drag by replacing the original value with the current one. The count does not
        /// change, so SwitchesChanged is told the layout is unchanged. A right-click then opens the
        /// menu at the release point.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if( m_move.StartValue != decimal.MinValue)
            {
                int idx = SwitchPoints.IndexOf( m_move.StartValue);
                if( idx >= 0)
                    SwitchPoints[idx] = m_move.Current;
                CancelMove();

                SwitchesChanged( false);
            }
            base.OnMouseUp( e);

            if( e.Button == MouseButtons.Right)
                OpenContextMenu( PointToScreen( e.Location));
        }

        /// <summary>
        /// Finds the switch nearest the pointer within the system drag width, counting only
        /// pointers inside the painted range and between the top and Baseline. It returns
        /// decimal.MinValue when none qualifies. Example: drag width 4, pointer x 100, switches at
        /// 97 and 102: both lie in 96..104, so 102 wins with guiOffset +2. On an exact tie the
        /// first one found is kept.
        /// </summary>
        private decimal GetMovableItem(Position localPosition, out double guiOffset)
        {
            decimal ret = decimal.MinValue;
            // Starts at the largest offset so the first switch in range always counts as nearer.
            guiOffset = double.MaxValue;

            Range rangeTest = new Range( localPosition.X - SystemInformation.DragSize.Width,
                                         localPosition.X + SystemInformation.DragSize.Width);

            if(      PaintRange.Contains( localPosition.X)
                &&   localPosition.Y >= 0
                &&   localPosition.Y <= Baseline)
            {
                for( int i = 0; i < this.SwitchPoints.Count; i++)
                {
                    decimal item = this.SwitchPoints[i];
                    double itemX = this.ToGui( (double)item);
                    if(      rangeTest.Contains( itemX)
                        &&   Math.Abs( itemX - (double)localPosition.X) < Math.Abs( guiOffset))
                    {
                        guiOffset = (itemX - (double)localPosition.X);
                        ret = item;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// A drag starts only for the left button with no modifier keys, so other gestures reach
        /// the base scale handling untouched.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            this.CancelMove();
            base.OnMouseDown( e);

            if( e.Button != MouseButtons.Left)
                return;
            if( ModifierKeys != 0)
                return;

            // ok, pressed the left button without any modifier. Cannot be a scale operation
            // therefore
            Position localPosition = new Position(e.Location);
            double guiOffset;
            decimal movable = this.GetMovableItem( localPosition, out guiOffset);
            if( movable > decimal.MinValue)
            {
                m_move.StartValue = movable;
                m_move.Current = movable;
                m_move.GuiOffset = guiOffset;
                m_move.GuiStart = localPosition.X;
                Cursor = Cursors.VSplit;
            }
        }

        /// <summary>
        /// The checks run in a fixed order, and each one that applies returns. An inactive view is
        /// activated. A click left of the painted area toggles the start state. A click near a
        /// switch removes it. A click elsewhere in the area adds a switch. Because removal is
        /// tested before adding, a double-click near a switch never adds a second one there.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            this.CancelMove();
            base.OnMouseDoubleClick( e);

            if( !Controlled)
            {
                Controlled = !Controlled;
                this.SwitchesChanged( false);
                return;
            }

            Position localPosition = new Position(e.Location);

            // left of the switch area, above the base-line -> toggle the start state
            if(      localPosition.Y >= 0
                &&   localPosition.Y <= Baseline
                &&   localPosition.X < PaintRange.Start)
            {
                this.StartInLow = !this.StartInLow;
                this.SwitchesChanged( false);
                return;
            }

            // not on axis means: is there a point to remove?
            double guiOffset;    // dummy
            decimal movable = this.GetMovableItem( localPosition, out guiOffset);
            if( movable > decimal.MinValue)
            {
                this.SwitchPoints.Remove( movable);
                this.SwitchesChanged( true);
                return;
            }

            // anywhere inside the chromatogram space above the baseline -> add a switch
            if(      PaintRange.Contains( localPosition.X)
                &&   localPosition.Y >= 0
                &&   localPosition.Y <= Baseline)
            {
                // New times are rounded to two decimals, so one click position maps to one value
                // and the Contains check catches duplicates.
                decimal timeValue = Math.Round( (decimal)this.ToWorld( localPosition.ToPointF().X), 2);
                if( !this.SwitchPoints.Contains( timeValue))
                    AddInsertSwitch( timeValue);
            }
        }

        /// <summary>
        /// Inserts before the first larger time to keep the list ascending. Example: [1, 3, 5] with
        /// 4 gives [1, 3, 4, 5], while 6 finds no larger value and is appended.
        /// </summary>
        private void AddInsertSwitch( decimal time)
        {
            for( int i = 0; i < this.SwitchPoints.Count; i++)
            {
                if( this.SwitchPoints[i] > time)
                {
                    this.SwitchPoints.Insert( i, time);
                    // Setting time to -1 marks it as inserted so the append below is skipped.
                    time = -1;
                    break;
                }
            }
            if( time >= 0)  // not yet added
                this.SwitchPoints.Add( time);
            this.SwitchesChanged( true);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter( e);
            // During a drag the split cursor is left in place.
            if( m_move.StartValue == decimal.MinValue)
                AutoSetCursor();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if( m_move.StartValue == decimal.MinValue)
                this.Cursor = Cursors.Default;
            base.OnMouseLeave( e);
        }

        /// <summary>
        /// During a drag, the pointer x plus the stored offset is converted to a time, rounded to
        /// 0.01 and clamped. It must stay at least 0.01 from both neighbours (from the original
        /// sorted order) and from the range ends. Example: sorted [2.00, 3.50, 6.00], dragging
        /// 3.50, pointer maps to 7.123: rounded to 7.12, then clamped to 5.99.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove( e);
            if( m_move.StartValue != decimal.MinValue)
            {
                // The decimal constructor with low word 1 and scale 2 yields 0.01, the minimum gap
                // kept between switches.
                decimal leftBorder = Range.Start + new decimal( 1, 0, 0, false, 2);
                decimal rightBorder = Range.End - new decimal( 1, 0, 0, false, 2);
                List<decimal> sorted = Sort( SwitchPoints);
                int idx = sorted.IndexOf( m_move.StartValue);
                if( idx < 0)
                {
                    // the moving item is not available any more
                    this.CancelMove();
                    return;
                }
                if( idx > 0)
                    leftBorder = sorted[idx-1] + new decimal( 1, 0, 0, false, 2);
                if( idx+1 < sorted.Count)
                    rightBorder = sorted[idx+1] - new decimal( 1, 0, 0, false, 2);

                double newGuiPos = m_move.GuiOffset + e.X;
                decimal newTime = Math.Max( leftBorder, Math.Min( rightBorder, Math.Round( (decimal)this.ToWorld( newGuiPos), 2)));
                // Repaints only when the clamped value actually changes.
                if( m_move.Current != newTime)
                {
                    m_move.Current = newTime;
                    Invalidate();
                }
            }
            else
            {
                Position localPosition = new Position(e.Location);
                // Without a drag, the cursor just follows whatever switch is under the pointer.
                this.AutoSetCursor( localPosition);
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // Wheel, focus loss and key input all abandon a drag without committing it.
            CancelMove();
            base.OnMouseWheel( e);
        }

        protected override void OnLeave(EventArgs e)
        {
            CancelMove();
            base.OnLeave( e);
        }

        protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
        {
            CancelMove();
            base.OnPreviewKeyDown( e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            CancelMove();
            base.OnKeyUp( e);
        }

        protected override void OnEnter(EventArgs e)
        {
            // Entering or focusing the control calls the Activate hook, which does nothing unless
            // a subclass overrides it.
            Activate();
            base.OnEnter( e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            Activate();
            base.OnGotFocus( e);
        }

        /// <summary>
        /// Runs for any list change. The layout flag is true when the number of added items differs
        /// from the number removed, so a plain replacement counts as unchanged. ContentChanged is
        /// not raised here; edits made through the view's own gestures raise it via
        /// SwitchesChanged.
        /// </summary>
        private void Switches_Changed(object sender, ISignallingListEventArgs<decimal> e)
        {
            CancelMove();
            PropertySet.SwitchPoints_Changed();
            Toolbox.SelectionUpdated( e.Added.Count != e.Removed.Count);
            this.Invalidate();
        }

        /// <summary>
        /// Builds the view's menu entries. An Activate/Deactivate toggle is always added. When the
        /// view is controlled, it also adds a start-state toggle and either remove entries for
        /// nearby visible switches or one add entry at the pointer. Base entries are added last.
        /// </summary>
        public override void OnPrepareContextMenu(IPosition position,
                                                  IList<IMenuItem> menu, ref bool cancel)
        {
            CancelMove();
            menu.Add( new MenuItemImplementation( null, Controlled
                                                           ? "Deactivate"
                                                           : "Activate", null, false, false, null,
                                                  (object sender, EventArgs e) =>
                                                  {
                                                      this.Controlled = !this.Controlled;
                                                      this.SwitchesChanged( false);
                                                  }
                          )); // IMenuItem

            if( Controlled)
            {
                // The text names the state the toggle would switch to, the opposite of the current
                // start label.
                menu.Add( new MenuItemImplementation( null, "Start in " + (this.StartInLow
                                                                           ? this.Labels[1]
                                                                           : this.Labels[0]), null,
                                                      false, false, null,
                                                      (object sender, EventArgs e) =>
                                                      {
                                                          this.StartInLow = !this.StartInLow;
                                                          this.SwitchesChanged( false);
                                                      }
                              )); // IMenuItem

                // The position arrives in screen coordinates and is rounded and converted back to
                // client coordinates for hit testing.
                Implementation.Position mousePosition = new Framework.Implementation.Position( PointToClient( position.Round()));
                Range rangeTest = new Range( mousePosition.X - SystemInformation.DragSize.Width,
                                             mousePosition.X + SystemInformation.DragSize.Width);

                if( PaintRange.Contains( mousePosition.X))
                {
                    bool startInLow;
                    List<decimal> arrHelper = this.GetVisibleSwitches( out startInLow);

                    bool create = false;
                    // Every visible switch within the drag width gets its own remove entry, so
                    // close switches can be removed separately.
                    foreach( decimal switchAt in arrHelper)
                    {
                        double guiOffset = this.ToGui( (double)switchAt);
                        if( rangeTest.Contains( guiOffset))
                        {
                            create = true;
                            // The switch time is stored in the item's Tag, and the handler reads
                            // it back from the sender.
                            menu.Add( new MenuItemImplementation( null, "Remove switch at " + switchAt.ToString( "F2",
                                                                                                                NumberFormatInfo.CurrentInfo), null,
                                                                  false, false, switchAt,
                                                                  (object sender, EventArgs e) =>
                                                                  {
                                                                      IMenuItem item = sender as IMenuItem;
                                                                      if( item != null)
                                                                      {
                                                                          this.SwitchPoints.Remove( (decimal)item.Tag);
                                                                          this.SwitchesChanged( true);
                                                                      }
                                                                  }
                                      )); // IMenuItem
                        }
                    }
                    // An add entry is offered only when no switch is near the pointer, using the
                    // same two-decimal rounding as double-click.
                    if( !create)
                    {
                        // not near a switch, add new one
                        decimal timeValue = Math.Round( (decimal)this.ToWorld( mousePosition.ToPointF().X),
                                                        2);
                        if( !arrHelper.Contains( timeValue))
                        {
                            menu.Add( new MenuItemImplementation( null,
                                                                  "Add switch at " + timeValue.ToString( "F2",
                                                                                                         NumberFormatInfo.CurrentInfo), null, false, false, timeValue,
                                                                  (object sender, EventArgs e) =>
                                                                  {
                                                                      IMenuItem item = sender as IMenuItem;
                                                                      if( item != null)
                                                                      {
                                                                          this.AddInsertSwitch( (decimal)item.Tag);
                                                                          this.SwitchesChanged( true);
                                                                      }
                                                                  }
                                          )); // IMenuItem
                        }
                    }
                }
            }
            base.OnPrepareContextMenu( position, menu, ref cancel);
        }

        protected ISignallingList<object> SelectionList
        {
            get { return m_selection; }
        }

        public event EventHandler ContentChanged;

        /// <summary>
        /// Central commit for user edits. Pass true when switches were added or removed, and false
        /// when only times or states changed.
        /// </summary>
        public void SwitchesChanged( bool layoutChanged)
        {
            PropertySet.SwitchPoints_Changed();
            Toolbox.SelectionUpdated( layoutChanged);
            FireContentChanged();
        }

        #region IDelayedUpdate Members

        /// <summary>
        /// Gets a disposeable guard object.
        /// </summary>
        /// <returns>IDisposable</returns>
        /// <remarks>
        /// While a guard is active, a delay counter is increased. If the guard is
        /// being disposed the counter is decreased again. When the counter reaches 0,
        /// a change that was delayed in the meantime is reported.
        /// </remarks>
        [Browsable( false)]
        public IDisposable GetDelayedUpdate()
        {
            return new Helper.DelayedChange( SuspendOnChanged, ResumeOnChanged, null);
        }

        /// <summary>
        /// Nesting depth of active delay guards. ContentChanged is raised only at depth 0.
        /// </summary>
        private int m_delayCount = 0;
        /// <summary>
        /// Records that a change arrived while guards were active, so it can be reported once when
        /// the last guard ends.
        /// </summary>
        private bool m_delayedChanged = false;

        protected object SuspendOnChanged(object arg)
        {
            m_delayCount++;
            return null;
        }

        /// <summary>
        /// An unmatched resume at depth 0 is ignored, so the counter never goes negative. When the
        /// last guard ends, one pending change is reported.
        /// </summary>
        protected object ResumeOnChanged(object arg)
        {
            if( m_delayCount == 0 )
                return null;
            else if( --m_delayCount == 0)
            {
                if (m_delayedChanged)
                    FireContentChanged();
            }
            return null;
        }

        /// <summary>
        /// With no subscribers nothing is recorded, so a change made during a delay with no handler
        /// attached is not replayed later.
        /// </summary>
        public void FireContentChanged()
        {
            if( ContentChanged != null)
            {
                if( m_delayCount == 0)
                {
                    m_delayedChanged = false;
                    ContentChanged( this, EventArgs.Empty);
                }
                else
                    m_delayedChanged = true;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// defines whether the cell controls the switching behaviour at all
        /// </summary>
        public bool Controlled
        {
            get { return m_controlled; }
            set
            {
                // Any drag is abandoned even when the value does not change.
                CancelMove();
                bool changed = !(value == Controlled);
                this.m_controlled = value;
                if( changed)
                {
                    this.FireContentChanged();
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// defines the initial state
        /// </summary>
        public bool StartInLow
        {
            get { return m_startInLow; }
            // Unlike Controlled, a change here also refreshes PropertySet and Toolbox through
            // SwitchesChanged.
            set
            {
                CancelMove();
                bool changed = !(value == StartInLow);
                this.m_startInLow = value;
                if( changed)
                {
                    this.SwitchesChanged( false);
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// defines the display and semantics of the two states
        /// </summary>
        public string[] Labels
        {
            get { return m_labels; }
            // Null values and arrays that are not exactly two long are ignored. A repaint happens
            // only when a label text differs.
            set
            {
                if(     value != null
                    &&  value.Length == 2)
                {
                    if(     value[0] != Labels[0]
                        ||  value[1] != Labels[1])
                    {
                        m_labels = value;
                        Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// The live list. Changes made through it run Switches_Changed, and it is null after
        /// disposal.
        /// </summary>
        public ISignallingList<decimal> SwitchPoints
        {
            get { return m_switches;  }
        }

        /// <summary>
        /// Subclasses may supply an image, which is drawn left of the scale.
        /// </summary>
        protected virtual Image WindowImage
        {
            get { return null; }
        }

        /// <summary>
        /// The line and badge colour; badge text defaults to white too, so subclasses are expected
        /// to override one of them.
        /// </summary>
        protected virtual Color BadgeColor
        {
            get { return Color.White; }
        }

        protected virtual Color BadgeTextColor
        {
            get { return Color.White; }
        }

        public virtual int Id
        {
            get { return -1;  }
        }

        public virtual string ClassName
        {
            get { return ""; }
        }
        #endregion

        #region Member functions

        public abstract EditorElements Element { get; }

        /// <summary>
        /// Supplied by subclasses and told about every switch change, both from Switches_Changed
        /// and from SwitchesChanged.
        /// </summary>
        internal abstract TimedSwitchPropertyContainer PropertySet { get; }

        protected virtual void Activate()
        {
        }

        /// <summary>
        /// Exposes the control's own disposed state through the interface.
        /// </summary>
        bool ITimedSwitchView.IsDisposed
        {
            get { return this.IsDisposed; }
        }

        #endregion
    }
}
