/*
 * Shows a time axis with a list of tunefile switches drawn as coloured segments. Each segment runs
 * from one switch's time to the next switch, or to the end of the painted range. The user edits
 * switches in three ways: dragging a boundary with the left button, double-clicking to add or
 * remove one, or using a right-click context menu. Every edit goes into the Switches signalling
 * list, whose Changed handler revalidates entries against the toolbox's instrument values and
 * stores an error per index. Drag state lives in m_move, where a StartValue of decimal.MinValue
 * means no drag; the dragged time is written back only on mouse up. ContentChanged can be held
 * back by nested suspend/resume calls and then fired once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.View;
using Brimerel.MethodEditor.Link.Toolbox.Axis;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Framework.Implementation.Nodes;

namespace Brimerel.MethodEditor.Framework.RetractableControls.Tunefiles
{
   public class TunefilesView : XScale, ITunefilesView, IAxisView, IDelayedUpdate
   {
      private IAxisPresenter m_axisPresenter;
      /// <summary>
      /// Switches in time order; index 0 is the starting tunefile, which GetMovableItem never
      /// offers for dragging and the context menu never removes.
      /// </summary>
      private SignallingList<ITunefileData> m_switches = new SignallingList<ITunefileData>();
      /// <summary>
      /// Two colour sets alternate per switch; PaintContent picks them by absolute index, so a
      /// segment keeps its colour when earlier segments scroll out of view.
      /// </summary>
      private ColorSet[] m_colors = new ColorSet[] { new ColorSet() { Foreground = Color.Black, Background = Color.PowderBlue, Frame = Color.DarkGray }, new ColorSet() { Foreground = Color.Black, Background = Color.AliceBlue, Frame = Color.DarkGray } };
      private SignallingList<object> m_selection = new SignallingList<object>();
      private Framework.Editor.ContextMenuPlayer m_contextMenu;
      private Framework.Editor.ContextMenuPlayer m_forDisposal;
      /// <summary>
      /// Parallel to Switches by index; Switches_Changed resizes and refills it.
      /// </summary>
      private Error[] m_tunefileErrors = new Error[0];
      private SwitchMove m_move;
      /// <summary>
      /// Set when FireContentChanged was suppressed because m_delayCount was above zero, so the
      /// last resume can fire it once.
      /// </summary>
      private bool m_delayedChanged;
      private int m_delayCount;
      private TunefilesProperty m_properties;
      private System.ComponentModel.IContainer components;

      public TunefilesView()
      {
         InitializeComponent();

         // The sentinel must be set first: the struct default of 0 would otherwise look like a
         // drag of the switch at time 0.
         m_move.StartValue = decimal.MinValue;

         Dimension = "time (min)";

         // Unsubscribed again in Cleanup.
         Switches.Changed += Switches_Changed;

         m_properties = new TunefilesProperty(this);

         SetPreferredSize();
      }

      private void Cleanup(bool disposeAlsoManagedStuff)
      {
         if (disposeAlsoManagedStuff)
         {
            CloseContextMenu();

            if (m_forDisposal != null)
            {
               m_forDisposal.Dispose();
               m_forDisposal = null;
            }
            if (m_properties != null)
            {
               m_properties.Dispose();
               m_properties = null;
            }
            if (m_selection != null)
            {
               m_selection.Clear();
               m_selection = null;
            }
            if (m_switches != null)
            {
               // Unsubscribing before Clear keeps the clear from running Switches_Changed on a
               // half-disposed view.
               Switches.Changed -= Switches_Changed;
               m_switches.Clear();
               m_switches = null;
            }
            if (m_axisPresenter != null)
            {
               // Detaches the presenter from both model and view before dropping the reference.
               m_axisPresenter.Model = null;
               m_axisPresenter.View = null;
               m_axisPresenter = null;
            }

            m_colors = null;
            m_tunefileErrors = null;
         }
      }

      /// <summary>
      /// Resolves a file name in three steps: a match in the toolbox's selectable references,
      /// compared with each reference's own FilenameComparisonKind; failing that, a
      /// TrivialTuneInformation when such a list exists; and a LocalFileTuneInformation when there
      /// is no toolbox or no list.
      /// </summary>
      internal ITuneInformationReference GetReference(string filename)
      {
         ITuneInformationReference[] references = null;
         if (Toolbox != null && Toolbox.InstrumentValues != null)
         {
            references = Toolbox.InstrumentValues.SelectableTunefileReferences;
         }
         if (references != null)
         {
            foreach (ITuneInformationReference reference in references)
            {
               if (String.Equals(filename, reference.Filename, reference.FilenameComparisonKind))
               {
                  return reference;
               }
            }
            return new TrivialTuneInformation(filename);
         }
         return new LocalFileTuneInformation(filename);
      }

      private void SetPreferredSize()
      {
         // Example: with LabelFont.Height 13 and Font.Height 15 the preferred height is 39 + 15 +
         // 8 = 62 pixels.
         PreferredHeight = 3 * LabelFont.Height + Font.Height + 8;
      }

      protected override void OnFontChanged(EventArgs e)
      {
         base.OnFontChanged(e);
         SetPreferredSize();
      }

      private void AutoSetCursor(Position localPosition)
      {
         double offset;
         var switchData = GetMovableItem(localPosition, out offset);
         // The split cursor signals that a press here would start dragging a boundary.
         Cursor = switchData != null ? Cursors.VSplit : Cursors.Default;
      }

      private void AutoSetCursor()
      {
         // Cursor.Position is in screen coordinates and is converted to client coordinates for the
         // hit test.
         AutoSetCursor(new Position(PointToClient(Cursor.Position)));
      }

      /// <summary>
      /// Does nothing when no drag is active; otherwise it clears the drag and repaints so the
      /// preview position disappears.
      /// </summary>
      private void CancelMove()
      {
         if (m_move.StartValue != decimal.MinValue)
         {
            AutoSetCursor();
            m_move.StartValue = decimal.MinValue;
            Invalidate();
         }
      }

      private List<ITunefileData> Sort(IList<ITunefileData> list)
      {
         // Sorts a copy using the items' own comparison; the list passed in keeps its order.
         var array = list.ToArray();
         Array.Sort(array);
         return new List<ITunefileData>(array);
      }

      /// <summary>
      /// Linear search for an exact time match; returns the first match, or -1 when none is found.
      /// </summary>
      private int SwitchIndexOf(IEnumerable<ITunefileData> array, decimal startTime)
      {
         int index = 0;
         foreach (var item in array)
         {
            if (item.SwitchingTime == startTime)
            {
               return index;
            }
            ++index;
         }
         return -1;
      }

      private int SwitchIndexOf(decimal startTime)
      {
         return SwitchIndexOf(Switches, startTime);
      }

      /// <summary>
      /// Works on copies so the drag preview time can replace the dragged switch's time without
      /// touching Switches. Leading entries are dropped while the next entry starts at or before
      /// the visible start; this keeps the one active at the left edge, and the drops are counted
      /// in removed. Trailing entries starting after the visible end are dropped. Example: switches
      /// at 0, 2 and 5 with a visible range of 3 to 10 give [2, 5] and removed = 1.
      /// </summary>
      private List<ITunefileData> GetVisibleSwitches(out int removed)
      {
         var switches = Switches.ToArray();
         for (int i = 0; i < switches.Length; ++i)
         {
            switches[i] = new TunefileData(switches[i]);
            if (m_move.StartValue == switches[i].SwitchingTime)
            {
               switches[i].SwitchingTime = m_move.Current;
            }
         }
         Array.Sort(switches);
         // PaintRange is in GUI units; ToWorld turns it into times that can be compared with
         // SwitchingTime.
         decimal startVisibleTime = (decimal)ToWorld((double)PaintRange.Start);
         decimal endVisibleTime = (decimal)ToWorld((double)PaintRange.End);
         removed = 0;
         List<ITunefileData> visible = new List<ITunefileData>(switches);
         while (visible.Count > 1 && visible[1].SwitchingTime <= startVisibleTime)
         {
            ++removed;
            visible.RemoveAt(0);
         }
         while (visible.Count > 0 && visible[visible.Count - 1].SwitchingTime > endVisibleTime)
         {
            visible.RemoveAt(visible.Count - 1);
         }
         return visible;
      }

      private void PaintItem(Graphics g, string text, ColorSet colors, float y, float height, float x, float maxWidth)
      {
         RectangleF rectangle = new RectangleF(x, y, maxWidth, height);
         RectangleF rect = rectangle;
         rect.Inflate(-1, -1);
         using (SolidBrush filler = new SolidBrush(colors.Background))
         {
            g.FillRectangle(filler, rect);
         }
         using (Pen pen = new Pen(colors.Frame, 0.51f))
         {
            g.DrawRectangle(pen, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
         }
         TextFormatFlags flags = TextFormatFlags.HidePrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter;
         flags |= TextFormatFlags.PathEllipsis;
         TextRenderer.DrawText(g, text, Font, Rectangle.Round(rect), colors.Foreground, colors.Background, flags);
      }

      protected override void PaintContent(Graphics g, int yBase)
      {
         var spacing = Font.Height + 4;
         int removed;
         var switches = GetVisibleSwitches(out removed);
         if (switches.Count > 0)
         {
            for (int i = 0; i < switches.Count; ++i)
            {
               // The first visible segment may start before the left edge, so x is clamped to the
               // start of the painted range.
               float x = System.Math.Max(PaintRange.StartF, ToGui((float)switches[i].SwitchingTime));
               // Each segment ends where the next one starts; the last one runs to the end of the
               // painted range.
               float maxX = i == switches.Count - 1 ? PaintRange.EndF : ToGui((float)switches[i + 1].SwitchingTime);
               string filename = "";
               if (switches[i] != null && switches[i].Reference != null)
               {
                  filename = switches[i].Reference.ToString() ?? "";
               }
               // Adding removed to i keeps the colour alternation tied to the full list rather
               // than the visible part.
               PaintItem(g, filename, m_colors[(i + removed) % m_colors.Length], 2, spacing, x, maxX - x);
            }
         }
         base.PaintContent(g, yBase);
      }

      protected override void PaintUserScale(Graphics g, int yBase)
      {
         var image = WindowImage;
         if (image != null)
         {
            float offset = Font.Height * 2.5f;
            var size = 40;
            g.DrawImage(image, new RectangleF(PaintRange.StartF - size - 4, yBase - offset - size / 2, size, size));
         }
         base.PaintUserScale(g, yBase);
      }

      public IAxisPresenter AxisPresenter
      {
         get
         {
            return m_axisPresenter;
         }
         set
         {
            m_axisPresenter = value;
         }
      }

      // manage context menu

      private void CloseContextMenu()
      {
         if (m_contextMenu != null)
         {
            if (m_forDisposal != null)
            {
               m_forDisposal.Dispose();
            }
            // The closed menu is parked here and disposed on the next close or in Cleanup. This
            // way it is not disposed while its own Closed event is still running CloseContextMenu.
            m_forDisposal = m_contextMenu;
            Framework.Editor.ContextMenuPlayer contextMenu = m_contextMenu;
            // Cleared before Close so the Closed event that follows finds sender different from
            // m_contextMenu and does not re-enter.
            m_contextMenu = null;
            try
            {
               if (contextMenu.Visible)
               {
                  contextMenu.Close();
               }
            }
            catch
            {
            }
         }
      }

      private void ContextMenuClosed_Closed(object sender, EventArgs e)
      {
         if (sender == m_contextMenu)
         {
            CloseContextMenu();
         }
      }

      /// <summary>
      /// position is in screen coordinates; OnPrepareContextMenu converts it back to client
      /// coordinates. When the menu is cancelled or empty, nothing is shown.
      /// </summary>
      protected void OpenContextMenu(Point position)
      {
         CancelMove();

         CloseContextMenu();    // old menu again

         List<IMenuItem> menu = new List<IMenuItem>();
         bool cancel = false;
         OnPrepareContextMenu(new Position(position), menu, ref cancel);
         if (!cancel && menu.Count > 0)
         {
            m_contextMenu = new Framework.Editor.ContextMenuPlayer(this, menu, position);
            m_contextMenu.Closed += ContextMenuClosed_Closed;
            try
            {
               m_contextMenu.Show();
            }
            catch
            {
            }
         }
      }

      internal string GetErrorDescription(int index, out Cfr21Entry.Type errorType)
      {
         // Returns null when the index is outside Switches or outside the error array, which can
         // be shorter when no toolbox ran validation.
         if (index < 0 || index >= Switches.Count || index >= m_tunefileErrors.Length)
         {
            errorType = default(Cfr21Entry.Type);
            return null;
         }
         errorType = m_tunefileErrors[index].Type;
         return m_tunefileErrors[index].Message ?? "";
      }

      // mouse handling

      protected override void OnMouseUp(MouseEventArgs e)
      {
         if (m_move.StartValue != decimal.MinValue)
         {
            // The dragged switch is found again by its original time, then given the previewed
            // time; layout is reported as unchanged.
            var index = SwitchIndexOf(m_move.StartValue);
            if (index >= 0)
            {
               Switches[index].SwitchingTime = m_move.Current;
            }
            CancelMove();
            SwitchesChanged(false);
         }
         base.OnMouseUp(e);
         if (e.Button == MouseButtons.Right)
         {
            // The right-click menu opens only after any drag has been committed.
            OpenContextMenu(PointToScreen(e.Location));
         }
      }

      /// <summary>
      /// Hit-tests switch boundaries within plus or minus SystemInformation.DragSize.Width pixels
      /// of the pointer, inside the painted range and between the top and Baseline. Index 0 is
      /// skipped, and the nearest boundary wins. guiOffset is the boundary's position minus the
      /// pointer's X. Example: a boundary at 100 and a click at 103 give -3, so the drag keeps that
      /// grab distance.
      /// </summary>
      private ITunefileData GetMovableItem(Position localPosition, out double guiOffset)
      {
         ITunefileData targetItem = null;
         guiOffset = Double.MaxValue;
         var range = new Range(localPosition.X - SystemInformation.DragSize.Width, localPosition.X + SystemInformation.DragSize.Width);
         if (PaintRange.Contains(localPosition.X) && localPosition.Y >= 0 && localPosition.Y <= Baseline)
         {
            for (int i = 1; i < Switches.Count; ++i)
            {
               var item = Switches[i];
               var gui = ToGui((double)item.SwitchingTime);
               if (range.Contains(gui) && Math.Abs(gui - (double)localPosition.X) < Math.Abs(guiOffset))
               {
                  guiOffset = gui - (double)localPosition.X;
                  targetItem = item;
               }
            }
         }
         return targetItem;
      }

      protected override void OnMouseDown(MouseEventArgs e)
      {
         CancelMove();
         base.OnMouseDown(e);
         // Only a plain left press, with no modifier keys, starts a drag.
         if (e.Button != MouseButtons.Left || Control.ModifierKeys != 0)
         {
            return;
         }

         var localPosition = new Position(e.Location);
         double guiOffset;
         var switchData = GetMovableItem(localPosition, out guiOffset);
         if (switchData != null)
         {
            m_move.StartValue = switchData.SwitchingTime;
            m_move.Current = switchData.SwitchingTime;
            m_move.GuiOffset = guiOffset;
            m_move.GuiStart = localPosition.X;
            Cursor = Cursors.VSplit;
         }
      }

      /// <summary>
      /// A double-click on a boundary removes that switch. Elsewhere inside the band it adds a
      /// switch at the clicked time, unless a switch already exists at exactly that time.
      /// </summary>
      protected override void OnMouseDoubleClick(MouseEventArgs e)
      {
         CancelMove();
         base.OnMouseDoubleClick(e);

         var localPosition = new Position(e.Location);
         double guiOffset;
         var targetItem = GetMovableItem(localPosition, out guiOffset);
         if (targetItem != null)
         {
            Switches.Remove(targetItem);
            SwitchesChanged(true);
            return;
         }
         var range = new Range(localPosition.X - SystemInformation.DragSize.Width, localPosition.X + SystemInformation.DragSize.Width);
         if (PaintRange.Contains(localPosition.X) && localPosition.Y >= 0 && localPosition.Y <= Baseline)
         {
            var data = new TunefileData();
            // Times are kept to two decimals with the default midpoint-to-even rounding: 3.456
            // becomes 3.46 and 2.345 becomes 2.34.
            data.SwitchingTime = Math.Round((decimal)ToWorld(localPosition.ToPointF().X), 2);
            if (SwitchIndexOf(data.SwitchingTime) < 0)
            {
               AddInsertSwitch(data);
            }
         }
      }

      /// <summary>
      /// Keeps Switches in ascending time order by inserting before the first later switch, or
      /// appending when no switch is later.
      /// </summary>
      private void AddInsertSwitch(TunefileData data)
      {
         for (int i = 0; i < Switches.Count; ++i)
         {
            if (Switches[i].SwitchingTime > data.SwitchingTime)
            {
               Switches.Insert(i, data);
               SwitchesChanged(true);
               return;
            }
         }
         Switches.Add(data);
         SwitchesChanged(true);
      }

      protected override void OnMouseEnter(EventArgs e)
      {
         base.OnMouseEnter(e);
         // The cursor is left alone while a drag is active.
         if (m_move.StartValue == decimal.MinValue)
         {
            AutoSetCursor();
         }
      }

      protected override void OnMouseLeave(EventArgs e)
      {
         if (m_move.StartValue == decimal.MinValue)
         {
            Cursor = Cursors.Default;
         }
         base.OnMouseLeave(e);
      }

      protected override void OnMouseMove(MouseEventArgs e)
      {
         base.OnMouseMove(e);
         if (m_move.StartValue != decimal.MinValue)
         {
            // Without neighbours, the drag is bounded by the scale's Range, inset by 0.01.
            decimal minTime = Range.Start + 0.01M;
            decimal maxTime = Range.End - 0.01M;

            List<ITunefileData> sorted = Sort(Switches);
            // The neighbours come from a sorted copy, because Switches may not be in time order.
            // If the dragged switch has disappeared, the drag is abandoned.
            var index = SwitchIndexOf(sorted, m_move.StartValue);
            if (index < 0) { CancelMove(); return; }
            if (index > 0) { minTime = sorted[index - 1].SwitchingTime + 0.01M; }
            // The switch cannot reach or pass its neighbours. Example: with neighbours at 2.00 and
            // 5.00, Current is clamped to the range 2.01 to 4.99.
            if (index + 1 < sorted.Count) { maxTime = sorted[index + 1].SwitchingTime - 0.01M; }
            // Adding the stored offset makes the boundary follow the pointer at the distance it
            // was grabbed.
            double gui = m_move.GuiOffset + e.X;

            var current = Math.Max(minTime, Math.Min(maxTime, Math.Round((decimal)ToWorld(gui), 2)));

            // Repaints only when the rounded time actually changes.
            if (m_move.Current != current)
            {
               m_move.Current = current;
               Invalidate();
            }
         }
         else
         {
            AutoSetCursor(new Position(e.Location));
         }
      }

      protected override void OnMouseWheel(MouseEventArgs e)
      {
         // Wheel, focus loss and key presses all abandon a drag without writing it back.
         CancelMove();
         base.OnMouseWheel(e);
      }

      // keyboard handling

      protected override void OnLeave(EventArgs e)
      {
         CancelMove();
         base.OnLeave(e);
      }

      protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
      {
         CancelMove();
         base.OnPreviewKeyDown(e);
      }

      protected override void OnKeyUp(KeyEventArgs e)
      {
         CancelMove();
         base.OnKeyUp(e);
      }

      protected override void OnEnter(EventArgs e)
      {
         // Entering or focusing the view publishes its property object to the toolbox selection.
         Activate();
         base.OnEnter(e);
      }

      protected override void OnGotFocus(EventArgs e)
      {
         Activate();
         base.OnGotFocus(e);
      }
      /// <summary>
      /// Add tunefile data <see cref="ITunefilesData"/> to be able to do validation.
      /// </summary>
      private void Switches_Changed(object sender, ISignallingListEventArgs<ITunefileData> e)
      {
         // The first index to revalidate is chosen this way. Any removal shifts indexes, so
         // validation starts at 0. Otherwise it starts at the smallest index of an added or
         // updated item; updates at 3 and 5, for example, revalidate 3 up to the end. With no such
         // items, first stays Int32.MaxValue, validation is skipped, and ContentChanged still
         // fires.
         CancelMove();
         if (Toolbox != null)
         {
            int first = Int32.MaxValue;
            if (e.Removed.Count > 0)
            {
               first = 0;
            }
            else
            {
               foreach (var added in e.Added)
               {
                  first = System.Math.Min(first, Switches.IndexOf(added));
               }
               foreach (var updated in e.Updated)
               {
                  first = System.Math.Min(first, Switches.IndexOf(updated));
               }
            }
            // Keeps existing errors below first; slots added by growth start at their default
            // value.
            Array.Resize(ref m_tunefileErrors, Switches.Count);
            if (first < Switches.Count)
            {
               // Validation runs on a temporary TunefilesData. Its existing entry at index 0 takes
               // only the first switch's Reference, and the remaining switches are added as
               // copies.
               using (TunefilesData tunefilesData = new TunefilesData())
               {
                  tunefilesData.Switches[0].Reference = Switches[0].Reference;
                  for (int i = 1; i < Switches.Count; ++i)
                  {
                     tunefilesData.Switches.Add(new TunefileData(Switches[i]));
                  }
                  Cfr21Entry.Type type;
                  for (int i = first; i < Switches.Count; ++i)
                  {
                     // A null result is stored as an empty message; results are trimmed.
                     var description = (Toolbox.InstrumentValues.Validate(tunefilesData, i, out type) ?? "").Trim();
                     m_tunefileErrors[i] = new Error() { Message = description, Type = type };
                  }
               }
            }
            FireContentChanged();
         }
         Invalidate();
      }

      /// <summary>
      /// position arrives in screen coordinates. Boundaries near the pointer, other than one at
      /// time 0, each get a removal item. When none match, an item to add a switch at the pointer's
      /// rounded time is offered instead, unless one already exists there.
      /// </summary>
      public override void OnPrepareContextMenu(IPosition position, IList<IMenuItem> menu, ref bool cancel)
      {
         CancelMove();
         var local = new Position(PointToClient(position.Round()));
         var range = new Range(local.X - SystemInformation.DragSize.Width, local.X + SystemInformation.DragSize.Width);
         if (PaintRange.Contains(local.X))
         {
            int removed;
            var switches = GetVisibleSwitches(out removed);
            bool clear = false;
            foreach (var tunefile in switches)
            {
               var gui = ToGui((double)tunefile.SwitchingTime);
               if (tunefile.SwitchingTime != 0 && range.Contains(gui))
               {
                  clear = true;
                  menu.Add(new MenuItemImplementation(null, "Remove change to tunefile at " + tunefile.SwitchingTime.ToString("F2", System.Globalization.NumberFormatInfo.CurrentInfo), null, false, false, tunefile,
                  new EventHandler((sender, e) =>
                   {
                      var item = sender as IMenuItem;
                      if (item != null)
                      {
                         // The Tag holds a copy from GetVisibleSwitches, so the real switch is
                         // found by its time; index 0 is never removed.
                         var index = SwitchIndexOf(((ITunefileData)item.Tag).SwitchingTime);
                         if (index > 0)
                         {
                            Switches.RemoveAt(index);
                            SwitchesChanged(true);
                         }
                      }
                   }
                  )));
               }
            }
            if (!clear)
            {
               var data = new TunefileData();
               // The same two-decimal rounding as a double-click, so both ways of adding give the
               // same time.
               data.SwitchingTime = System.Math.Round((decimal)ToWorld(local.ToPointF().X), 2);
               if (SwitchIndexOf(data.SwitchingTime) < 0)
               {
                  menu.Add(new MenuItemImplementation(null, "Change to another tunefile at " + data.SwitchingTime.ToString("F2", System.Globalization.NumberFormatInfo.CurrentInfo), null, false, false, data,
                  new EventHandler((sender, e) =>
                   {
                      var item = sender as IMenuItem;
                      if (item != null)
                      {
                         AddInsertSwitch((TunefileData)item.Tag);
                         SwitchesChanged(true);
                      }
                   }
                  )));
               }
            }
         }
         base.OnPrepareContextMenu(position, menu, ref cancel);
      }

      protected ISignallingList<object> SelectionList
      {
         get
         {
            return m_selection;
         }
      }

      // Validation
      public event EventHandler ContentChanged;

      /// <summary>
      /// Refreshes the property object and the toolbox selection, then reports a content change,
      /// which may be deferred.
      /// </summary>
      public void SwitchesChanged(bool layoutChanged)
      {
         m_properties.Switches_Changed();
         Toolbox.SelectionUpdated(layoutChanged);
         FireContentChanged();
      }

      [Browsable(false)]
      public IDisposable GetDelayedUpdate()
      {
         return new Helper.DelayedChange(SuspendOnChanged, ResumeOnChanged, null);
      }

      protected object SuspendOnChanged(object arg)
      {
         ++m_delayCount;
         return null;
      }

      protected object ResumeOnChanged(object arg)
      {
         // Extra resumes at a count of zero are ignored.
         if (m_delayCount == 0)
         {
            return null;
         }
         // Example: after two suspends and three edits, only the second resume fires, and it fires
         // once.
         if (--m_delayCount == 0 && m_delayedChanged)
         {
            FireContentChanged();
         }
         return null;
      }

      protected void SuspendOnChanged()
      {
         ++m_delayCount;
      }

      protected void ResumeOnChanged()
      {
         if (m_delayCount == 0)
         {
            return;
         }
         if (--m_delayCount == 0 && m_delayedChanged)
         {
            FireContentChanged();
         }
      }

      public void FireContentChanged()
      {
         // With no subscribers nothing is fired and nothing is recorded as pending.
         if (ContentChanged != null)
         {
            if (m_delayCount == 0)
            {
               m_delayedChanged = false;
               ContentChanged(this, EventArgs.Empty);
            }
            else
            {
               m_delayedChanged = true;
            }
         }
      }

      public ISignallingList<ITunefileData> Switches
      {
         get
         {
            return m_switches;
         }
      }

      private Image WindowImage
      {
         get
         {
            return null;
         }
      }

      protected virtual void Activate()
      {
         if (Toolbox != null)
         {
            // The property object is added only once; later activations reuse the same selection
            // list.
            if (SelectionList.Count == 0)
            {
               SelectionList.Add(m_properties);
            }
            Toolbox.SetSelectionList(SelectionList, "Tunefiles", "");
         }
      }

      protected override void Dispose(bool disposing)
      {
         // Managed state is released first, then designer components, then the base control.
         Cleanup(disposing);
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

      bool ITunefilesView.IsDisposed
      {
         get
         {
            return IsDisposed;
         }
      }

      private struct ColorSet
      {
         public Color Foreground;
         public Color Background;
         public Color Frame;
      }

      /// <summary>
      /// StartValue is the dragged switch's original time and its identity during the drag. Current
      /// is the previewed time, and GuiOffset is the grab distance in pixels.
      /// </summary>
      private struct SwitchMove
      {
         public decimal StartValue;
         public decimal Current;
         public double GuiOffset;
         public decimal GuiStart;
      }

      /// <summary>
      /// One validation result per switch index, read by GetErrorDescription.
      /// </summary>
      private struct Error
      {
         public string Message;
         public Cfr21Entry.Type Type;
      }
   }
}
