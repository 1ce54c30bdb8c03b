using System;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel;
using System.Windows.Forms.VisualStyles;

using IServiceProvider=System.IServiceProvider;
using Brimerel.MethodEditor.Framework.PropertyGrids;
using Brimerel.MethodEditor.Framework.Properties;
using Brimerel.MethodEditor.Framework.Helper;

namespace Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Table
{
    /// <summary>
    /// Implementation of a cell inside the TableGridView.
    /// </summary>
    internal class TableGridViewCell : DataGridViewTextBoxCell
    {

        /// <summary>
        /// The kind of mouse event that triggered cell painting.
        /// </summary>
        protected enum MouseKind
        {
            /// <summary>
            /// Mouse left the cell.
            /// </summary>
            Leave,
            /// <summary>
            /// Mouse entered the cell.
            /// </summary>
            Enter,
            /// <summary>
            /// Mouse moved.
            /// </summary>
            Hover,
            /// <summary>
            /// Mouse Down.
            /// </summary>
            Down,
            /// <summary>
            /// Mouse Up
            /// </summary>
            Up,
            /// <summary>
            /// Mouse clicked.
            /// </summary>
            Click
        }

        /// <summary>
        /// The type of the cells value.
        /// </summary>
        private Type m_valueType;

        /// <summary>
        /// The TypeConverter of this cell's value.
        /// </summary>
        private TypeConverter m_converter;

        /// <summary>
        /// The UITypeEditor of this cell's value.
        /// </summary>
        private UITypeEditor m_editor;

        /// <summary>
        /// Flag that is true when the editor button is shown currently.
        /// </summary>
        private bool m_isShowingEditorArrow;

        /// <summary>
        /// Current state of the editor button.
        /// </summary>
        private ComboBoxState m_comboState = ComboBoxState.Normal;

        /// <summary>
        /// Bounds of the editor button.
        /// </summary>
        private Rectangle m_arrowBounds = Rectangle.Empty;

        /// <summary>
        /// Creates a cell with the specified value type, converter and value editor.
        /// </summary>
        /// <param name="valueType">The type of the cells value.</param>
        /// <param name="converter">The TypeConverter of this cell's value. If null the
        /// ValueType's standard TypeConverter is used.</param>
        /// <param name="editor">The UITypeEditor of this cell's value.</param>
        public TableGridViewCell(Type valueType, TypeConverter converter, UITypeEditor editor)
        {
            // A null converter is replaced by the standard converter of ValueType, so
            // ValueTypeConverter is never null unless TypeDescriptor returns null.
            m_valueType = valueType;
            m_converter = converter;
            m_editor = editor;
            if (m_converter == null)
                m_converter = TypeDescriptor.GetConverter(ValueType);
        }

        /// <summary>
        /// Creates a cell with the specified value type and converter, using no editor.
        /// </summary>
        /// <param name="valueType">The type of the cells value.</param>
        /// <param name="converter">The TypeConverter of this cell's value. If null the
        /// ValueType's standard TypeConverter is used.</param>
        public TableGridViewCell(Type valueType, TypeConverter converter) : this(valueType, converter, null)
        {
        }

        /// <summary>
        /// Creates a cell with the specified type, using the types standard TypeConverter,
        /// and no editor.
        /// </summary>
        /// <param name="valueType">The type of the cells value.</param>
        public TableGridViewCell(Type valueType) : this(valueType, null)
        {
        }

        /// <summary>
        /// Creates a string cell.
        /// </summary>
        public TableGridViewCell() : this(typeof(string))
        {
        }

        /// <summary>
        /// Clones this cell.
        /// </summary>
        /// <returns>The cloned cell.</returns>
        public override object Clone()
        {
            // The base clone does not know these fields. Copying them here keeps column cell
            // templates and the cells cloned from them using the same type, converter and editor.
            TableGridViewCell clone = (TableGridViewCell)base.Clone();
            clone.m_converter = m_converter;
            clone.m_editor = m_editor;
            clone.m_valueType = m_valueType;
            return clone;
        }

        /// <summary>
        /// Retrieves a description of the cell.
        /// </summary>
        /// <returns>A description of the cell.</returns>
        public override string ToString()
        {
            return "TableGridViewCell { ColumnIndex=" + ColumnIndex + ", RowIndex=" + RowIndex + " }";
        }

        /// <summary>
        /// The cell's value type.
        /// </summary>
        public override Type ValueType
        {
            get
            {
                return m_valueType;
            }
        }

        /// <summary>
        /// The cell's type converter.
        /// </summary>
        public TypeConverter ValueTypeConverter
        {
            get
            {
                return m_converter;
            }
        }

        /// <summary>
        /// The cell's value editor.
        /// </summary>
        public UITypeEditor UiEditor
        {
            get
            {
                return m_editor;
            }
        }

        /// <summary>
        /// The table this cell belongs to.
        /// </summary>
        public TableGridView Table
        {
            get
            {
                return (TableGridView)DataGridView;
            }
        }

        /// <summary>
        /// True if the cell is editable (a TableGridView,
        /// which is not ReadOnly).
        /// </summary>
        protected bool Editable
        {
            get
            {
                // A cell that is not yet in a grid, or is in a read-only grid, is never editable.
                // This blocks the drop-down button, the editor and toggling.
                return Table != null && !Table.ReadOnly;
            }
        }

        /// <summary>
        /// True if the cell can open an editor UI.
        /// </summary>
        protected bool CanOpenUiEditor
        {
            get
            {
                if (UiEditor == null || !Editable)
                    return false;
                // The editor button is offered only if an editor exists and reports an edit style
                // other than None.
                return UiEditor.GetEditStyle() != UITypeEditorEditStyle.None;
            }
        }

        /// <summary>
        /// True if the cell is current.
        /// </summary>
        protected bool IsCurrentCell
        {
            get
            {
                DataGridView table = DataGridView;
                if (table == null)
                    return false;
                int column = ColumnIndex;
                int row = RowIndex;
                // Shared cells report a negative row index, and such a cell is never treated as
                // the current cell.
                if (column < 0 || row < 0)
                    return false;
                return table.CurrentCellAddress == new Point(column, row);
            }
        }

        /// <summary>
        /// True if the editor button should be shown.
        /// </summary>
        protected bool CanShowEditorArrow
        {
            get
            {
                // The button is shown only on the grid's current cell, so at most one cell in a
                // grid draws it.
                return CanOpenUiEditor && IsCurrentCell;
            }
        }

        /// <summary>
        /// The type of the editing control to use while editing the cell in the
        /// grid.
        /// </summary>
        public override Type EditType
        {
            get
            {
                return typeof(TableGridViewEditingControl);
            }
        }

        /// <summary>
        /// Changes the the cell and the clip bounds so that only the visible portion of
        /// the cell is painted.
        /// </summary>
        /// <param name="cellBounds">The actual cell bounds.</param>
        /// <param name="clipBounds">The visible bounds of the cell.</param>
        private void HandleBounds(ref Rectangle cellBounds, ref Rectangle clipBounds)
        {
            // Only a cell whose visible part starts at its own top-left corner is adjusted. Both
            // widths are then set to the smaller one, so the button sits at the visible right
            // edge. For example, a cell 100 wide with a clip 60 wide becomes 60 wide, and a 16
            // wide button then covers x 44..60 instead of being clipped away.
            if (cellBounds.Location != clipBounds.Location)
                return;
            if (clipBounds.Width < cellBounds.Width)
                cellBounds.Width = clipBounds.Width;
            else
                clipBounds.Width = cellBounds.Width;
        }

        /// <summary>
        /// Retrieves the arrow width from the specified cell size.
        /// </summary>
        /// <param name="cellSize">The cell's size.</param>
        /// <returns>The arrow width.</returns>
        protected int GetArrowWidth(Size cellSize)
        {
            // The button is square up to 16 pixels and narrower on low rows. A row 12 high gives a
            // button 12 wide, and a row 30 high gives one 16 wide.
            return Math.Min(16, cellSize.Height);
        }

        /// <summary>
        /// Retrieves the current arrow width.
        /// </summary>
        /// <returns>The current arrow width.</returns>
        protected int GetArrowWidth()
        {
            return Math.Max(0, Math.Min(16, GetSize(RowIndex).Height));
        }

        /// <summary>
        /// Opens the cells UI editor and sets the cell value to the value returned by
        /// the editor.
        /// </summary>
        protected void OpenUiEditor()
        {
            TableGridView table = this.Table;
            // Pending text edits are committed first, so the editor receives the committed Value
            // and not text still in the editing control.
            table.EndEdit();
            table.CurrentCell = this;
            try
            {
                // This is cleared in the finally block even if the editor throws, so the grid
                // never keeps a stale editing cell.
                table.CurrentUiEditingCell = this;
                if (Editable)
                {
                    UITypeEditor ed = this.UiEditor;
                    FormulaEditor fe = ed as FormulaEditor;
                    ICancelableUiTypeEditor ce = ed as ICancelableUiTypeEditor;
                    if (fe != null)
                    {
                        // The formula data is disposed when the formula editor returns. Row data
                        // is imported only if the data accepts rows and the user did not cancel.
                        using (ExtendedFormulaData fed = new ExtendedFormulaData(table.ListView))
                        {
                            IRowDataAcceptor acceptor = fed.Data as IRowDataAcceptor;
                            if (acceptor != null)
                            {
                                object v = fe.EditValue(fed, table, this.Value);
                                if (!fe.Canceled)
                                {
                                    this.Value = v;
                                    // The new value is stored before the row data is imported into
                                    // the formula data's row.
                                    acceptor.Import(fed.Row, fed, true);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Cancelable editors leave Value untouched when canceled. Other editors
                        // always have their return value assigned.
                        if (ce != null)
                        {
                            object v = ed.EditValue(table, this.Value);
                            if (!ce.Canceled)
                                this.Value = v;
                        }
                        else
                        {
                            this.Value = ed.EditValue(table, this.Value);
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                try
                {
                    if (table != null)
                    {
                        table.CurrentUiEditingCell = null;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Sets the current arrow state.
        /// </summary>
        /// <param name="state">The new state.</param>
        /// <returns>Returns true iff the state was changed by this method.</returns>
        private bool SetArrowState(ComboBoxState state)
        {
            // This returns false when nothing changes, so callers repaint only on a real state
            // change.
            if (m_comboState == state)
                return false;
            m_comboState = state;
            return true;
        }

        /// <summary>
        /// Handles the specified mouse event.
        /// </summary>
        /// <param name="kind">The event kind.</param>
        /// <param name="args">The event arguments.</param>
        /// <returns>Returns true iff the cell must be repainted due to this event.</returns>
        protected bool Handle(MouseKind kind, DataGridViewCellMouseEventArgs args)
        {
            // Events for another cell, for a shared or detached cell, or with no grid are all
            // handled as Leave, which drops the button back to Normal.
            if (args.ColumnIndex != ColumnIndex || args.RowIndex != RowIndex || ColumnIndex == -1 || RowIndex == -1 || this.DataGridView == null)
                kind = MouseKind.Leave;
            switch (kind)
            {
            case MouseKind.Leave:
                return SetArrowState(ComboBoxState.Normal);
            case MouseKind.Enter:
            case MouseKind.Hover:
            case MouseKind.Down:
            case MouseKind.Up:
                // Locations are cell-relative, as is m_arrowBounds, which GetSize computes from a
                // rectangle at the origin.
                if (m_arrowBounds.Contains(args.Location))
                {
                    // Pressed is reached only from Hot or Pressed while the left button is down. A
                    // press that started outside the button and is dragged onto it shows Hot, not
                    // Pressed.
                    if ((m_comboState == ComboBoxState.Pressed || m_comboState == ComboBoxState.Hot) && (args.Button & MouseButtons.Left) != 0)
                        return SetArrowState(ComboBoxState.Pressed);
                    else
                        return SetArrowState(ComboBoxState.Hot);
                }
                else
                {
                    return SetArrowState(ComboBoxState.Normal);
                }
            // A click inside the button opens the editor. It needs no button repaint, so it always
            // returns false.
            case MouseKind.Click:
                if (m_arrowBounds.Contains(args.Location))
                {
                    OpenUiEditor();
                }
                return false;
            default:
                return false;
            }
        }

        /// <summary>
        /// Creates mouse event arguments from the current mouse position.
        /// </summary>
        /// <returns>The mouse event arguments for the current mouse position.</returns>
        private DataGridViewCellMouseEventArgs CreateMouseArgs()
        {
            // The screen position is turned into grid client coordinates, then made relative to
            // the hit cell. Outside any cell, indexes of -1 make Handle treat the event as Leave.
            Point p = Control.MousePosition;
            if (this.DataGridView != null)
            {
                p = DataGridView.PointToClient(p);
                DataGridView.HitTestInfo loc = DataGridView.HitTest(p.X, p.Y);
                if (loc.Type == DataGridViewHitTestType.Cell)
                    return new DataGridViewCellMouseEventArgs(loc.ColumnIndex, loc.RowIndex, p.X - loc.ColumnX, p.Y - loc.RowY,
                        new MouseEventArgs(Control.MouseButtons, 0, p.X, p.Y, 0));
            }
            return new DataGridViewCellMouseEventArgs(-1, -1, p.X, p.Y,
                        new MouseEventArgs(Control.MouseButtons, 0, p.X, p.Y, 0));
        }

        /// <summary>
        /// Raised when the cells viewable (IsCurrent) state changed.
        /// </summary>
        public void OnCurrentCellStateChanged()
        {
            // This runs when the cell gains or loses current status. It only acts when the
            // button's visibility actually flips.
            bool oldShow = m_isShowingEditorArrow;
            m_isShowingEditorArrow = CanShowEditorArrow;
            if (m_isShowingEditorArrow != oldShow)
            {
                m_comboState = ComboBoxState.Normal;
                // The size is requested only for its side effect. When the button is shown,
                // GetSize refreshes m_arrowBounds before any hit test uses it.
                GetSize(RowIndex);
                if (!oldShow)
                {
                    m_comboState = ComboBoxState.Normal;
                    // A fake Enter at the present mouse position makes the button show Hot at once
                    // if the cursor is already over it, without waiting for a mouse move.
                    if (Handle(MouseKind.Enter, CreateMouseArgs()))
                    {
                        if (this.DataGridView != null)
                        {
                            DataGridView.InvalidateCell(this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves the cell's actual size (or calculates it implicitly).
        /// </summary>
        /// <param name="rowIndex">The cells RowIndex.</param>
        /// <returns>The cell's size.</returns>
        protected override Size GetSize(int rowIndex)
        {
            Size sz = base.GetSize(rowIndex);
            if (m_isShowingEditorArrow)
            {
                // The button bounds are computed at the origin, so they are in cell-local
                // coordinates. For a 100x20 cell the button is x 84..100 and 16 wide.
                Rectangle b = new Rectangle(new Point(0, 0), sz);                
                SplitOffArrow(ref b, out m_arrowBounds);
                // The reported width is reduced only for the cell's own row. In the 100x20 example
                // the cell reports 84x20, and a cell narrower than the button reports 0.
                if (rowIndex == RowIndex)
                {
                    int arrowWidth = GetArrowWidth(sz);
                    sz.Width = Math.Max(0, sz.Width - arrowWidth);
                }
            }
            return sz;
        }

        /// <summary>
        /// Shrinks the specified bounds, so that the arrow bounds fit next to them.
        /// </summary>
        /// <param name="bounds">Bounds to shrink.</param>
        /// <param name="arrow">Really the arrows bounds.</param>
        protected void SplitOffArrow(ref Rectangle bounds, out Rectangle arrow)
        {
            // The bounds keep at least zero width. The button takes the strip to their right, and
            // for a cell narrower than 16 it extends past the original right edge.
            int arrowWidth = GetArrowWidth(bounds.Size);
            bounds.Width = Math.Max(0, bounds.Width - arrowWidth);
            arrow = bounds;
            arrow.Offset(bounds.Width, 0);
            arrow.Width = arrowWidth;
        }

        /// <summary>
        /// Paints the cell. If the cell is readonly, no arrow is painted, otherwise a
        /// downward arrow for opening a drop down list (or a extra editor) is shown.
        /// </summary>
        /// <param name="graphics">Graphics to paint with.</param>
        /// <param name="clipBounds">Clip rectangle.</param>
        /// <param name="cellBounds">Cell bounds.</param>
        /// <param name="rowIndex">Number of the cells row.</param>
        /// <param name="cellState">State of the cell.</param>
        /// <param name="value">Current cell value.</param>
        /// <param name="formattedValue">Current cell value as formatted string.</param>
        /// <param name="errorText">Current error text.</param>
        /// <param name="cellStyle">Style of the cell.</param>
        /// <param name="advancedBorderStyle">Advanced border style.</param>
        /// <param name="paintParts">Paint parts.</param>
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle,
            DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            // The button is drawn only while shown and still editable. Otherwise the cell paints
            // exactly like a plain text cell.
            if (m_isShowingEditorArrow && Editable)
            {
                HandleBounds(ref cellBounds, ref clipBounds);
                Rectangle arrow;                
                SplitOffArrow(ref cellBounds, out arrow);
                // The clip is cut to the text area so the base painting does not draw over the
                // button.
                clipBounds.Width = cellBounds.Width;
                // Renderers are tried in order: the combo box drop-down, then the scroll bar down
                // arrow, then a classic push button with a bitmap. Each maps the same four combo
                // states.
                if (ComboBoxRenderer.IsSupported)
                {
                    ComboBoxRenderer.DrawDropDownButton(graphics, arrow, m_comboState);
                }
                else
                {
                    if (ScrollBarRenderer.IsSupported)
                    {
                        ScrollBarArrowButtonState sbabState = ScrollBarArrowButtonState.DownNormal;
                        switch (m_comboState)
                        {
                        case ComboBoxState.Disabled:
                            sbabState = ScrollBarArrowButtonState.DownDisabled;
                            break;
                        case ComboBoxState.Hot:
                            sbabState = ScrollBarArrowButtonState.DownHot;
                            break;
                        case ComboBoxState.Normal:
                            sbabState = ScrollBarArrowButtonState.DownNormal;
                            break;
                        case ComboBoxState.Pressed:
                            sbabState = ScrollBarArrowButtonState.DownPressed;
                            break;
                        }
                        ScrollBarRenderer.DrawArrowButton(graphics, arrow, sbabState);
                    }
                    else
                    {
                        PushButtonState pbState = PushButtonState.Default;
                        switch (m_comboState)
                        {
                        case ComboBoxState.Disabled:
                            pbState = PushButtonState.Disabled;
                            break;
                        case ComboBoxState.Hot:
                            pbState = PushButtonState.Hot;
                            break;
                        case ComboBoxState.Normal:
                            pbState = PushButtonState.Normal;
                            break;
                        case ComboBoxState.Pressed:
                            pbState = PushButtonState.Pressed;
                            break;
                        }
                        ButtonRenderer.DrawParentBackground(graphics, arrow, DataGridView);
                        Rectangle r = arrow;
                        Bitmap bm = Resources.ArrowDown;
                        int w = bm.Width;
                        int h = bm.Height;
                        // The bitmap is centered in the button only along axes where it is
                        // smaller. For a 16x20 button and a 7x4 bitmap, the offset is (16-7)/2=4
                        // across and (20-4)/2=8 down.
                        if (w < r.Width)
                        {
                            r.Offset((r.Width - w) / 2, 0);
                            r.Width = w;
                        }
                        if (h < r.Height)
                        {
                            r.Offset(0, (r.Height - h) / 2);
                            r.Height = h;
                        }
                        ButtonRenderer.DrawButton(graphics, arrow, Resources.ArrowDown, r, false, pbState);
                    }
                }
                System.Drawing.Drawing2D.GraphicsState state = null;
                try
                {
                    // The graphics state is restored even if the base painting throws, so the
                    // caller's graphics is left as it was.
                    state = graphics.Save();
                    graphics.Clip.Intersect(clipBounds);
                    base.Paint(graphics, clipBounds, cellBounds, rowIndex,
                        cellState, value, formattedValue, errorText, cellStyle,
                        advancedBorderStyle, paintParts);
                }
                finally
                {
                    if (state != null)
                    {
                        graphics.Restore(state);
                    }
                }
            }
            else
            {
                base.Paint(graphics, clipBounds, cellBounds, rowIndex,
                    cellState, value, formattedValue, errorText, cellStyle,
                    advancedBorderStyle, paintParts);
            }
        }

        /// <summary>
        /// Positions the editing control.
        /// </summary>
        /// <param name="setLocation">Set location flag.</param>
        /// <param name="setSize">Set Size flag.</param>
        /// <param name="cellBounds">Cell bounds.</param>
        /// <param name="cellClip">Cell Clip bounds.</param>
        /// <param name="cellStyle">Cell style.</param>
        /// <param name="singleVerticalBorderAdded">Single Border added.</param>
        /// <param name="singleHorizontalBorderAdded">Single Border added.</param>
        /// <param name="isFirstDisplayedColumn">First column displayed</param>
        /// <param name="isFirstDisplayedRow">First row displayed</param>
        public override void PositionEditingControl(bool setLocation, bool setSize, Rectangle cellBounds, 
            Rectangle cellClip, DataGridViewCellStyle cellStyle, 
            bool singleVerticalBorderAdded, bool singleHorizontalBorderAdded, 
            bool isFirstDisplayedColumn, bool isFirstDisplayedRow)
        {
            base.PositionEditingControl(setLocation, setSize, cellBounds, cellClip, cellStyle, singleVerticalBorderAdded, singleHorizontalBorderAdded, isFirstDisplayedColumn, isFirstDisplayedRow);
        }

        /// <summary>
        /// Positions the editing panel.
        /// </summary>
        /// <param name="cellBounds">Cell bounds.</param>
        /// <param name="cellClip">Cell clip bounds.</param>
        /// <param name="cellStyle">Cell style.</param>
        /// <param name="singleVerticalBorderAdded">Single border added.</param>
        /// <param name="singleHorizontalBorderAdded">Single border added</param>
        /// <param name="isFirstDisplayedColumn">First displayed column</param>
        /// <param name="isFirstDisplayedRow">First displayed row</param>
        /// <returns>Panel area</returns>
        public override Rectangle PositionEditingPanel(Rectangle cellBounds, 
            Rectangle cellClip, DataGridViewCellStyle cellStyle, 
            bool singleVerticalBorderAdded, bool singleHorizontalBorderAdded, 
            bool isFirstDisplayedColumn, bool isFirstDisplayedRow)
        {
            // The editing panel uses the same visible-width rule as Paint. With the button shown,
            // the panel ends where the button starts, so the text box never covers it.
            HandleBounds(ref cellBounds, ref cellClip);
            if (m_isShowingEditorArrow && Editable)
            {
                Rectangle arrow;
                SplitOffArrow(ref cellBounds, out arrow);
                cellClip.Width = cellBounds.Width;
            }
            return base.PositionEditingPanel(cellBounds, cellClip, cellStyle, singleVerticalBorderAdded, 
                singleHorizontalBorderAdded, isFirstDisplayedColumn, isFirstDisplayedRow);
        }

        /// <summary>
        /// Handler of mouse click event.
        /// </summary>
        /// <param name="e">Mouse event args.</param>
        protected override void OnMouseClick(DataGridViewCellMouseEventArgs e)
        {
            if (Handle(MouseKind.Click, e))
            {
                DataGridView.InvalidateCell(this);
            }
            base.OnMouseClick(e);
        }

        /// <summary>
        /// Handler of mouse click event.
        /// </summary>
        /// <param name="e">Mouse event args.</param>
        protected override void OnMouseDoubleClick(DataGridViewCellMouseEventArgs e)
        {
            if (Handle(MouseKind.Click, e))
            {
                DataGridView.InvalidateCell(this);
            }
            base.OnMouseClick(e);
        }

        /// <summary>
        /// Handler of mouse down event.
        /// </summary>
        /// <param name="e">Mouse event args.</param>
        protected override void OnMouseDown(DataGridViewCellMouseEventArgs e)
        {
            if (Handle(MouseKind.Down, e))
            {
                DataGridView.InvalidateCell(this);
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Handler of mouse move event.
        /// </summary>
        /// <param name="e">Mouse event args.</param>
        protected override void OnMouseMove(DataGridViewCellMouseEventArgs e)
        {
            if (Handle(MouseKind.Hover, e))
            {
                DataGridView.InvalidateCell(this);
            }
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Handler of mouse up event.
        /// </summary>
        /// <param name="e">Mouse event args.</param>
        protected override void OnMouseUp(DataGridViewCellMouseEventArgs e)
        {
            if (Handle(MouseKind.Up, e))
            {
                DataGridView.InvalidateCell(this);
            }
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Handler of mouse leave event.
        /// </summary>
        /// <param name="rowIndex">Mouse cursor row index.</param>
        protected override void OnMouseLeave(int rowIndex)
        {
            if (rowIndex == RowIndex)
            {
                if (Handle(MouseKind.Leave, CreateMouseArgs()))
                {
                    DataGridView.InvalidateCell(this);
                }
            }
            base.OnMouseLeave(rowIndex);
        }

        /// <summary>
        ///  Handler of mouse entered event..
        /// </summary>
        /// <param name="rowIndex">Mouse cursor row index.</param>
        protected override void OnMouseEnter(int rowIndex)
        {
            if (rowIndex == RowIndex)
            {
                if (Handle(MouseKind.Enter, CreateMouseArgs()))
                {
                    DataGridView.InvalidateCell(this);
                }
            }
            base.OnMouseEnter(rowIndex);
        }

        public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle, TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
        {
            try
            {
                // Values of the formatted type, or null, are parsed with this cell's own
                // converter. Other values use the converter passed in.
                if (formattedValue == null || formattedValue.GetType() == (FormattedValueType ?? typeof(string)))
                {
                    return base.ParseFormattedValue(formattedValue, cellStyle, formattedValueTypeConverter, this.ValueTypeConverter);
                }
                return base.ParseFormattedValue(formattedValue, cellStyle, formattedValueTypeConverter, valueTypeConverter);
            }
            catch
            {
                // A value that cannot be parsed falls back to the value currently stored for this
                // row, and to null if even that cannot be read.
                try
                {
                    return this.GetValue(this.RowIndex);
                }
                catch
                {
                    return null;
                }
            }
        }

        protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
        {
            if (valueTypeConverter == null || valueTypeConverter.GetType() == (ValueType ?? typeof(string)))
            {
                return base.GetFormattedValue(value, rowIndex, ref cellStyle, this.ValueTypeConverter, formattedValueTypeConverter, context);
            }
            return base.GetFormattedValue(value, rowIndex, ref cellStyle, valueTypeConverter, formattedValueTypeConverter, context);
        }

        /// <summary>
        /// Initializes the editing control.
        /// </summary>
        /// <param name="rowIndex">Row index</param>
        /// <param name="initialFormattedValue">Initial formatted value.</param>
        /// <param name="dataGridViewCellStyle">Cell style.</param>
        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            // The grid reuses its editing control across cells. Every setting changed here is
            // reset in DetachEditingControl.
            TextBox tb = DataGridView.EditingControl as TextBox;
            if (tb != null)
            {
                if (!Editable)
                {
                    tb.ReadOnly = true;
                } else
                {
                    TypeConverter converter = this.ValueTypeConverter;
                    if (converter != null)
                    {
                        // Exclusive standard values cannot be typed. The text box becomes
                        // read-only, and space cycles through the choices instead.
                        tb.ReadOnly = converter.GetStandardValuesSupported() && converter.GetStandardValuesExclusive();
                        tb.KeyPress += TextBox_KeyPress;
                        // An empty stored value starts editing with the first standard value's
                        // text. If the list is empty or conversion fails, the initial text is
                        // kept.
                        if (rowIndex >= 0 && DataGridView[this.ColumnIndex, rowIndex].Value == null)
                        {
                            if (converter.GetStandardValuesSupported())
                            {
                                TypeConverter.StandardValuesCollection sv = converter.GetStandardValues() as TypeConverter.StandardValuesCollection;
                                try
                                {
                                    initialFormattedValue = converter.ConvertToString(sv[0]);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            }
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
        }

        /// <summary>
        /// Handler of the text boxes (cell editor) key press event.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Key press arguments.</param>
        private void TextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == ' ')
            {
                // Space is consumed only if the text actually changed. Otherwise it reaches the
                // text box unchanged.
                if (Toggle(sender as TextBox))
                    e.Handled = true;
            }
        }

        /// <summary>
        /// Detaches the editing control.
        /// </summary>
        public override void DetachEditingControl()
        {
            TextBox tb = DataGridView.EditingControl as TextBox;
            // The handler is removed only when a converter exists, which is the only case where it
            // could have been added.
            if (tb != null && this.ValueTypeConverter != null)
            {
                tb.KeyPress -= TextBox_KeyPress;
            }
            if (tb != null)
            {
                // ReadOnly is reset so the next cell using this shared control starts writable.
                tb.ReadOnly = false;
            }
            base.DetachEditingControl();
        }

        /// <summary>
        /// Retrieves whether the specified key starts edition of the cell.
        /// </summary>
        /// <param name="e">Event argumnets of the pressed key.</param>
        /// <returns>True if the key start edition of the cell.</returns>
        public override bool KeyEntersEditMode(KeyEventArgs e)
        {
            return base.KeyEntersEditMode(e);
        }

        /// <summary>
        /// Toggles the value of this cell to the next item from its standard values list.
        /// </summary>
        /// <param name="valueString">Current value as string representation.</param>
        /// <param name="value">Resulting value.</param>
        /// <returns>String representation of the resulting value.</returns>
        private string Toggle(string valueString, out object value)
        {
            // Cycling goes to the entry after the current value and wraps at the end. With choices
            // A, B, C the value "C" is at index 2, and (2+1) % 3 = 0 gives "A".
            TypeConverter tc = this.ValueTypeConverter;
            if (tc != null && tc.GetStandardValuesSupported())
            {
                try
                {
                    TypeConverter.StandardValuesCollection svc = tc.GetStandardValues() as TypeConverter.StandardValuesCollection;
                    if (svc.Count > 0)
                    {
                        int newIndex = -1;
                        // Null text starts at the first choice. Text that parses but is not in the
                        // list leaves newIndex at -1, so the text is returned unchanged.
                        if (valueString == null)
                        {
                            newIndex = 0;
                        }
                        else
                        {
                            try
                            {
                                value = tc.ConvertFromString(valueString);
                                for (int i = 0; i < svc.Count; i++)
                                {
                                    if (object.Equals(svc[i], value))
                                    {
                                        newIndex = (i + 1) % svc.Count;
                                        break;
                                    }
                                }
                            }
                            catch
                            {
                                // Text that cannot be converted moves to the first choice only
                                // when it is blank. Other bad text stays as it is.
                                if (valueString.Trim() == "")
                                    newIndex = 0;
                            }
                        }
                        if (newIndex >= 0)
                        {
                            value = svc[newIndex];
                            return tc.ConvertToString(value);
                        }
                    }
                }
                catch
                {
                }
            }
            // With no converter, no standard values, an empty list or any failure, the text comes
            // back unchanged and value is null.
            value = null;
            return valueString;
        }

        /// <summary>
        /// Toggles the given editor text box (or cell).
        /// </summary>
        /// <param name="editor">Editor text box.</param>
        /// <returns>True if the editor was actually toggled.</returns>
        private bool Toggle(TextBox editor)
        {
            if (!this.Editable)
                return false;
            object value;
            string newValueString = Toggle(editor.Text, out value);
            // Equal text counts as no toggle, as with a single-choice list. This lets the key
            // press fall through.
            if (newValueString != editor.Text)
            {
                // Setting Text moves the caret, so the old position is restored with an empty
                // selection.
                int pos = editor.SelectionStart;
                editor.Text = newValueString;
                editor.Select(pos, 0);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Toggles the given non edited cell.
        /// </summary>
        /// <param name="cell">The cell to toggle.</param>
        /// <returns>True if the cell was actually toggled.</returns>
        private bool Toggle(DataGridViewCell cell)
        {
            if (!this.Editable)
                return false;
            TableGridViewCell tgvc = cell as TableGridViewCell;
            if (tgvc != null)
            {
                // While editing, the toggle acts on the editing control's text. The stored value
                // is not touched until the edit is committed.
                if (this.IsInEditMode)
                {
                    if (this.DataGridView != null)
                    {
                        TextBox editor = this.DataGridView.EditingControl as TextBox;
                        if (editor != null)
                            return Toggle(editor);
                    }
                    return false;
                }
                else
                {
                    try
                    {
                        object value;
                        if (Toggle(tgvc.FormattedValue.ToString(), out value) != this.FormattedValue.ToString())
                        {
                            tgvc.Value = value;
                            return true;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Called when the cell is double clicked.
        /// </summary>
        /// <param name="e">Details about the double click.</param>
        protected override void OnContentDoubleClick(DataGridViewCellEventArgs e)
        {
            if (this.DataGridView != null)
            {
                return;
            }
            base.OnContentDoubleClick(e);
        }

        /// <summary>
        /// Called when the cell is double clicked.
        /// </summary>
        /// <param name="e">Details about the double click.</param>
        protected override void OnDoubleClick(DataGridViewCellEventArgs e)
        {
            // A double-click that cycles the value does not reach the base handling.
            if (this.DataGridView != null && Toggle(this.DataGridView[e.ColumnIndex, e.RowIndex]))
            {
                return;
            }
            base.OnDoubleClick(e);
        }

        /// <summary>
        /// Called when the user presses a key while the cell is current.
        /// </summary>
        /// <param name="e">The event parameters.</param>
        /// <param name="rowIndex">The row this cell belongs to.</param>
        protected override void OnKeyPress(KeyPressEventArgs e, int rowIndex)
        {
            // Space on a current cell that is not being edited cycles its value in place and is
            // marked handled.
            if (e.KeyChar == ' ' && this.DataGridView != null && Toggle(this.DataGridView[this.ColumnIndex, rowIndex]))
            {
                e.Handled = true;
                return;
            }
            base.OnKeyPress(e, rowIndex);
        }
    }

}
