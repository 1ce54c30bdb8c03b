namespace Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Table
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using System.Threading;
    using System.Drawing;

    /// <summary>
    /// A popup for the table grid view
    /// </summary>
    public partial class TableGridViewEditor : Form
    {
        /// <summary>
        /// Every form here has Activated, Deactivate, FormClosed and Disposed hooked to this
        /// editor; it must be emptied through Uncheck so those handlers are removed again.
        /// </summary>
        private HashSet<Form> m_watched = new HashSet<Form>();
        private Rectangle m_startBounds = Rectangle.Empty;
        /// <summary>
        /// Non-null only while GoModal is looping; SetVisibleCore signals it on hide, and Cleanup
        /// closes it to end the loop from disposal.
        /// </summary>
        private EventWaitHandle m_goingHidden;

        /// <summary>
        /// Initializes a new instance of the <see cref="TableGridViewEditor"/> class.
        /// </summary>
        public TableGridViewEditor()
        {
            InitializeComponent();

            Text = "";
            BackColor = System.Drawing.Color.White;
        }

        /// <summary>
        /// Called from Dispose before the components and the base form are disposed, so the modal
        /// loop is released and watched forms drop their handlers while this form still exists.
        /// </summary>
        private void Cleanup(bool disposeAlsoManagedStuff)
        {
            try
            {
                if (m_goingHidden != null)
                {
                    // The field is cleared before Close so the GoModal loop sees null and stops
                    // waiting instead of using a closed handle.
                    var tmp = m_goingHidden;
                    m_goingHidden = null;
                    tmp.Close();
                    // Lets the loop in GoModal run once more and leave before disposal goes on.
                    Application.DoEvents();
                }
            }
            catch {}

            // The handler removal runs only on explicit disposal, not from a finalizer.
            if (disposeAlsoManagedStuff)
            {
                // the leak hunters insist we check if we didn't, uh, close down
                // all our wait handles and unscribe from all watched forms
                foreach (var form in m_watched.ToArray())
                {
                    // A watched form may already be disposed; one failing unsubscribe must not
                    // stop the others.
                    try{ Uncheck(form); } catch { }
                }
                m_watched.Clear();
            }
        }

        /// <summary>
        /// See http://stackoverflow.com/questions/157390/translucent-form-windows-vs-omnimon-faking-drop-shadows
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // The drop shadow is asked for only where the system supports it.
                if (OSFeature.IsPresent(SystemParameter.DropShadow))
                {
                    cp.ClassStyle |= 0x00020000; // CS_DROPSHADOW
                }
                return cp;
            }
        }
        
        /// <summary>
        /// Hide will the normal. However, we also set an event to exit modal looping (see <see cref="GoModal"/>).
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            // Hiding in any way (Enter, Escape, losing focus to a foreign form) sets the handle,
            // which is the only way GoModal's loop ends besides Cleanup.
            if (!value && m_goingHidden != null)
            {
                m_goingHidden.Set();
            }
            base.SetVisibleCore(value);
        }

        /// <summary>
        /// Processes a dialog key. For <c>enter</c> and <c>esacpe</c> we react by hiding the editor
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Return || keyData == Keys.Return)
            {
                Hide();
                return true;
            }
            else if (keyData == Keys.Escape)
            {
                Hide();
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }
        
        /// <summary>
        /// Shows the editor at a proper position and with the control specified.
        /// The location and initial control will both be removed from their current owner.
        /// </summary>
        /// <param name="table">
        /// The from which we'll be picking the proper cell and the positioning info.
        /// </param>
        /// <param name="column">
        /// The column we're about to use.
        /// </param>
        /// <param name="row">
        /// The row we're about to use.
        /// </param>
        /// <param name="control">
        /// The control that will (hopefully) be used to edit the table's cell.
        /// </param>
        internal void MyShowDialog(TableGridView table, int column, int row, Control control)
        {
            // Nothing is shown unless the cell has both an editor and a value converter and a
            // control is given; the call then returns at once without blocking.
            var cell = table[column, row] as TableGridViewCell;
            if (cell == null || control == null || cell.UiEditor == null || cell.ValueTypeConverter == null)
                return;

            Padding = new Padding(0);

            // The control sits at the panel's origin, and Reposition then sizes the panel from
            // that control's bounds.
            control.Location = Point.Empty;
            PanelMain.Controls.Clear();
            PanelMain.Controls.Add(control);

            // Order matters: the bounds are worked out before Show, MakeVisible applies them after
            // Show, and GoModal blocks until the editor is hidden.
            Reposition(table, column, row, cell.UiEditor.IsDropDownResizable);
            MakeVisible(table);
            GoModal();
        }

        /// <summary>
        /// Sets out initial bounds
        /// </summary>
        private void Reposition(TableGridView table, int column, int row, bool isDropDownResizable)
        {
            // Test whether the editor would get clipped - if so we might want to shift it up
            Rectangle cellBounds = table.GetCellDisplayRectangle(column, row, true); // display
            // Screen coordinates are needed because the editor is a separate top-level form.
            cellBounds = table.RectangleToScreen(cellBounds);

            // Give the dropdown the cell's minimal width so it looks as expected
            if (isDropDownResizable)
            {
                // Only a resizable editor is stretched to the cell width; a fixed one keeps its
                // own size.
                PanelMain.Controls[0].Width = cellBounds.Width;
            }

            // get our assumed size of the editor
            // This is measuring the client area adding the borders + border size
            var wanted = PanelMain.Controls[0].Bounds;
            // The panel gets the control's size plus a border on each side; with a 1-pixel border,
            // a 150x80 control gives a 152x82 panel.
            wanted.Height += 2 * SystemInformation.BorderSize.Height ;
            wanted.Width += 2 * SystemInformation.BorderSize.Width;
            PanelMain.Bounds = wanted;

            // right-aligned, top-to-bottom
            Rectangle prospective = wanted;
            prospective.Y = cellBounds.Bottom;
            // Right edges line up, with the border width added; a cell ending at x=500 and a
            // 152-wide panel with 1-pixel border gives X=349.
            prospective.X = cellBounds.Right - wanted.Width + SystemInformation.BorderSize.Width;
            m_startBounds = prospective;

            // The working area of the screen that holds the planned rectangle, so taskbars are
            // left out.
            Rectangle work = Screen.GetWorkingArea(prospective);
            if (work.Bottom < prospective.Bottom)
            {
                // if the screen is too small, try to shift "up" by the difference
                // between screenbottom and our rectangle bottom
                int totalShift = prospective.Bottom - work.Bottom;
                // First try placing the editor above the cell; shift is how far its top would then
                // go past the top of the working area.
                prospective.Y = cellBounds.Y - prospective.Height;
                int shift = work.Y - prospective.Y;
                
                // The editor is moved above the cell only when it overflows there by less than it
                // does below. A resizable editor above the cell is cut by the overflow; otherwise
                // it stays above the cell and may be partly off screen.
                if (shift < totalShift)
                {
                    // move up as much as you can if not enough space
                    if (isDropDownResizable && shift > 0)
                    {
                        PanelMain.Controls[0].AutoSize = false;
                        PanelMain.Controls[0].Height -= shift;
                        PanelMain.Height -= shift;
                        prospective.Height -= shift;
                        prospective.Y += shift;
                    }
                }
                else
                {
                    // Going back below the cell; a resizable editor is cut by the bottom overflow
                    // so it ends at the working area's bottom.
                    prospective = m_startBounds;
                    if (isDropDownResizable)
                    {
                        PanelMain.Controls[0].AutoSize = false;
                        PanelMain.Controls[0].Height -= totalShift;
                        PanelMain.Height -= totalShift;
                        prospective.Height -= totalShift;
                    }
                    // else nothing you can do, just display it
                }
            }

            // at this point we probably have either
            //   1) a height "as is" - less than screen height, or
            //   2) a height of PanelMain's client area, fitting in entirely on screen.
            // 
            // Horizontally we can assume there is more than, say, 160 pixels of screen width, so we can afford to
            // 1) realign to the left (if the rectangle is more than one screen to the right already - disregarded for now)
            // 2) move to the left so that the right ends on screen
            // 
            // bear in mind we bought us 8 pixels in either direction thanks to cell location calculations
            m_startBounds = prospective;
            // An editor wider than the screen is narrowed only in this rectangle; the panel and
            // control keep their width.
            if (work.Width < prospective.Width)
            {
                // force to shrink to size of work, positive side won't work but at least we did try.
                prospective.Width = work.Width;
            }
            // The left edge is kept inside the working area first, then the right edge is pulled
            // in; if the width equals the working area both hold.
            prospective.X = Math.Max(prospective.X, work.X);

            if (prospective.Right > work.Right)
            {
                // 2)
                prospective.X -= prospective.Right - work.Right;
            }
            m_startBounds = prospective;
            // m_startBounds is stored as well because Show can move the form, and MakeVisible
            // applies these bounds again after showing.
            Bounds = prospective;
        }

        /// <summary>
        /// Make us visible, assuming the bounds have been reset to our start bounds
        /// </summary>
        private void MakeVisible(IWin32Window parent)
        {
            // Owned by the grid's window, so the editor stays in front of it; bounds are applied
            // after Show, as Show may reposition the form.
            Show(parent);
            Bounds = m_startBounds;
            PanelMain.Controls[0].Focus();
            // force paint
            PanelMain.Controls[0].Capture = true;
            Application.DoEvents();
            PanelMain.Controls[0].Capture = false;
        }

        /// <summary>
        /// Makes us loop as if modal, hidden by an external event or a watched model form's event
        /// </summary>
        private void GoModal()
        {
            // The editor watches its own focus events, so losing focus to a form it does not own
            // hides it.
            Check(this);
            m_watched.Add(this);
            // if not hidden by now, just go deep. Ha.

            m_goingHidden = new EventWaitHandle(false, EventResetMode.ManualReset);
            try
            {
                // A 1 ms wait with message pumping keeps the UI responsive while the caller is
                // blocked, like a modal dialog. It stops when the handle is set or cleared by
                // Cleanup.
                while (m_goingHidden != null && !m_goingHidden.WaitOne(1, true))
                {
                    Application.DoEvents(); //handle WM_xxx events -- leave the rest for nextframe
                }
            }
            catch { /* the ride's here, lets go! */}
            // A copy is walked because Uncheck removes items from the set.
            foreach (Form form in m_watched.ToArray())
            {
                Uncheck(form);
            }
            m_watched.Clear();
        }
        
        /// <summary>
        /// Watch a form
        /// </summary>
        /// <param name="f">the form to watch</param>
        private void Check(Form f)
        {
            // prospective forms:
            // hide as soon as you lose focus
            if (!m_watched.Contains(f))
            {
                f.Activated += Watched_Activated;
                f.Deactivate += Watched_Deactivated;
                // the form might not close but might signal its wish to stop
                f.FormClosed += Watched_Closed;
                // if it is disposed without closed ... whatever.
                f.Disposed += Watched_Disposed;
                m_watched.Add(f);
            }
        }
        /// <summary>
        /// Uncheck a watched form
        /// </summary>
        /// <param name="f">the watched form</param>
        private void Uncheck(Form f)
        {
            if (m_watched.Contains(f))
            {
                f.Activated -= Watched_Activated;
                f.Deactivate -= Watched_Deactivated;
                // the form might not close but might signal its wish to stop
                f.FormClosed -= Watched_Closed;
                // if it is disposed without closed ... whatever.
                f.Disposed -= Watched_Disposed;
                m_watched.Remove(f);
            }
        }

        /// <summary>
        /// Form event: closing - uncheck
        /// </summary>
        private void Watched_Closed(object sender, FormClosedEventArgs e)
        {
            Form f = sender as Form;
            if (f != null) Uncheck(f);
        }

        /// <summary>
        /// Form event: disposed - uncheck
        /// </summary>
        private void Watched_Disposed(object sender, EventArgs e)
        {
            Form f = sender as Form;
            if (f != null) Uncheck(f);
        }

        /// <summary>
        /// tests whether a form is a child of us
        /// </summary>
        /// <param name="f">the form in question</param>
        private void TestForChildHood(Form f)
        {
            bool imParent = false;
            // Walks the Owner chain: a form owned, directly or not, by this editor (for example a
            // sub-dialog) keeps the editor open.
            for (Form nxt = f; nxt != null; nxt = nxt.Owner) if (nxt == this)
            {
                imParent = true;
            }
            if (!imParent)
            {
                // Focus moved to a form not owned by the editor, so it closes, and through
                // SetVisibleCore the modal loop ends.
                Hide();
            }

            // check forms not visible currently
            foreach (Form open in Application.OpenForms)
            {
                if (!open.IsDisposed && !open.Disposing)
                {
                    Check(open);
                }
            }
        }

        /// <summary>
        /// Form event: deactivate - test whether the active form is a child
        /// </summary>
        private void Watched_Deactivated(object sender, EventArgs e)
        {
            if (sender is Form)
            {
                // Form.ActiveForm is read rather than the sender, as the form that lost focus is
                // not the one being tested; it is null when another application is active, and
                // then the editor hides.
                Form newActiveForm = Form.ActiveForm;
                TestForChildHood(newActiveForm);
            }
        }

        /// <summary>
        /// Form event: activate - test whether the active form is a child
        /// </summary>
        private void Watched_Activated(object sender, EventArgs e)
        {
            Form f = sender as Form;
            if (f != null)
                TestForChildHood(f);
        }

    }
}
