namespace Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Table {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;

    using Brimerel.MethodEditor.Link;
    using Brimerel.MethodEditor.Link.Data;
    using Brimerel.MethodEditor.Framework.Implementation.Tables;
    using Brimerel.MethodEditor.Link.Views;

    using ListView = Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Views.ListView;

    /// <summary>
    /// Contains additional data about the rows the user deleted via <see cref="TableGridView.UserDeletedRows"/>.
    /// </summary>
    public class UserDeletedRowsEventArgs : EventArgs {
        private ReadOnlyCollection<int> m_list;

        internal UserDeletedRowsEventArgs(List<int> list) {
            m_list = list.AsReadOnly();
        }

        /// <summary>
        /// Rows indices to be deleted.
        /// </summary>
        public ReadOnlyCollection<int> ItemsToDelete {
            get {
                return m_list;
            }
        }
    }

    /// <summary>
    /// A <see cref="DataGridView"/> customized to work with method editor tables.
    /// Do not use directly, use a <see cref="ListView"/> instead.
    /// </summary>
    public class TableGridView : DataGridView, IWindowsFormsEditorService, IServiceProvider {
        private TableGridViewCell m_current;
        private bool m_deferClick;

        private TableGridViewEditor m_dropdown;

        private int m_inSelectionModification;
        private bool m_deferredSelectionModification;

        private TableGridViewCell m_newCurrentCell;
        private int m_inKeyDown;
        private int m_inProcessDialogKey;

        private IContainer components;

        private ITableData m_dataProvider = new DumbTableDataProvider();

        /// <summary>Initializes a new instance of the <see cref="TableGridView" /> class.</summary>
        public TableGridView() {
            InitializeComponent();
            this.VirtualMode = true;
            this.CurrentUiEditingCell = null;
        }

        /// <summary>
        /// Clears the editing cell and disposes the drop-down; errors during teardown are ignored
        /// so disposal of the grid always continues.
        /// </summary>
        private void Cleanup(bool disposeAlsoManagedStuff) {
            if (disposeAlsoManagedStuff) {
                CurrentUiEditingCell = null;

                if (m_dropdown != null) {
                    try {
                        m_dropdown.Hide();
                        m_dropdown.Close();
                        m_dropdown.Dispose();
                    }
                    catch {
                    }

                    m_dropdown = null;
                }
            }
        }

        internal ListView ListView { get; set; }

        internal ITableData DataProvider {
            get {
                return m_dataProvider;
            }

            set {
                // null is replaced by a placeholder provider so DataRows and other reads never
                // need a null check.
                m_dataProvider = value ?? new DumbTableDataProvider();
            }
        }

        internal TableGridViewCell NewCurrentCell {
            get {
                return m_newCurrentCell;
            }

            set {
                m_newCurrentCell = value;
            }
        }

        /// <summary>
        /// True while either key handler is running, including when one is nested in the other.
        /// </summary>
        internal bool InKeyHandling {
            get {
                return m_inKeyDown != 0 || m_inProcessDialogKey != 0;
            }
        }

        /// <inheritdoc/>
        protected override object GetService(Type service) {
            if (service == typeof(IWindowsFormsEditorService)) {
                return this;
            }

            if (service == typeof(TableGridView)) {
                return this;
            }

            if (service == typeof(ListView)) {
                return ListView;
            }

            return base.GetService(service);
        }

        object System.IServiceProvider.GetService(Type service) {
            return GetService(service);
        }

        /// <inheritdoc/>
        public void CloseDropDown() {
            if (m_dropdown != null && !m_dropdown.Disposing && !m_dropdown.IsDisposed) {
                m_dropdown.Hide();
            }
        }

        /// <inheritdoc/>
        public void DropDownControl(Control control) {
            // Any previous drop-down is hidden and disposed before a new one is created, so at
            // most one editor window exists.
            CloseDropDown();

            if (m_dropdown != null && !m_dropdown.Disposing && !m_dropdown.IsDisposed) {
                m_dropdown.Close();
                m_dropdown.Dispose();
            }

            // Create a new drop-down.
            m_dropdown = new TableGridViewEditor();

            try {
                // Show the drop-down.
                m_dropdown.MyShowDialog(this, CurrentCellAddress.X, CurrentCellAddress.Y, control);
            }
            catch {
                // Ignore every exception from here on.
            }

            // The editor is disposed after MyShowDialog returns, so each drop-down is used for a
            // single edit.
            try {
                if (m_dropdown != null) {
                    m_dropdown.Dispose();
                }
            }
            catch {
                // Ignore every exception from here on.
            }
        }

        /// <inheritdoc/>
        public DialogResult ShowDialog(Form dialog) {
            return dialog.ShowDialog(this);
        }

        /// <inheritdoc/>
        protected override void OnCellMouseEnter(DataGridViewCellEventArgs e) {
            try {
                base.OnCellMouseEnter(e);
            }
            catch {
            }
        }

        /// <inheritdoc/>
        protected override void OnCellMouseLeave(DataGridViewCellEventArgs e) {
            // A mouse-up after the pointer left the cell, or after a mouse-down that moved the
            // current cell, is swallowed in OnCellMouseClick so that a click does not also act on
            // the newly entered cell.
            m_deferClick = true;
            base.OnCellMouseLeave(e);
        }

        /// <inheritdoc/>
        protected override void OnCellMouseDown(DataGridViewCellMouseEventArgs e) {
            m_deferClick = false;
                                    
            Point oldAdr = CurrentCellAddress;

            base.OnCellMouseDown(e);

            if (oldAdr != CurrentCellAddress) {
                m_deferClick = true;
            }
        }

        /// <inheritdoc/>
        protected override void OnCellMouseClick(DataGridViewCellMouseEventArgs e) {
            if (m_deferClick) {
                m_deferClick = false;

                return;
            }

            base.OnCellMouseClick(e);

            try {
                // NewCurrentCell is cleared before the assignment so that a change raised while
                // setting CurrentCell starts from an empty value and the same cell is not applied
                // twice.
                TableGridViewCell tmp = NewCurrentCell;
                NewCurrentCell = null;

                if (tmp != null) {
                    this.CurrentCell = tmp;
                }
            }
            catch {
            }
        }

        /// <inheritdoc/>
        protected override void OnRowEnter(DataGridViewCellEventArgs e) {
            DataGridViewRow row = Rows[e.RowIndex];

            // Only the new row at index 0, that is an empty table, is rebuilt: cells whose type or
            // editor settings differ from the column template are replaced by template clones that
            // keep the value.
            if (row.IsNewRow && e.RowIndex == 0) {
                // If we have left the new row, we may have editied it, so we need to replace it
                // with a new row, so that we have an empty row for another edit.
                for (int i = 0; i < row.Cells.Count; i++) {
                    DataGridViewCell cell = row.Cells[i];

                    bool changeCell = false;

                    if (cell.GetType() != Columns[i].CellTemplate.GetType()) {
                        changeCell = true;
                    }

                    if (cell.GetType() == typeof(TableGridViewCell)) {
                        TableGridViewCell c1 = cell as TableGridViewCell;
                        TableGridViewCell c2 = Columns[i].CellTemplate as TableGridViewCell;

                        if (c1.UiEditor != c2.UiEditor ||
                            c1.ValueTypeConverter != c2.ValueTypeConverter ||
                            c1.ValueType != c2.ValueType) {
                            changeCell = true;
                        }
                    }

                    if (changeCell) {
                        // need the formatted value so the edit property page becomes available
                        object s = cell.FormattedValue;
                        row.Cells[i] = (DataGridViewCell)Columns[i].CellTemplate.Clone();
                        row.Cells[i].Value = cell.Value;
                    }
                }
            }

            base.OnRowEnter(e);
        }

        /// <inheritdoc/>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#", Justification = "Bug in CA, as 'this' is checked.")]
        public override bool BeginEdit(bool selectAll) {
            // Prevent start of edit after key presses for full cell mode, as the cell has already been modified.
            return base.BeginEdit(false);
        }

        /// <inheritdoc/>
        protected override void OnCurrentCellChanged(EventArgs e) {
            if (m_current != null) {
                m_current.OnCurrentCellStateChanged();
            }

            m_current = this.CurrentCell as TableGridViewCell;

            if (m_current != null) {
                m_current.OnCurrentCellStateChanged();
            }

            base.OnCurrentCellChanged(e);
        }

        /// <inheritdoc/>
        protected override void OnDataError(bool displayErrorDialogIfNoHandler, DataGridViewDataErrorEventArgs e) {
            // Prevent the setting of virtual values if an error occurs.
            e.Cancel = true;
            e.ThrowException = false;

            MessageBox.Show(this, e.Exception.Message, "Error editing cell", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private DataGridViewClipboardCopyMode ClipboardCopyMode {
            get {
                return base.ClipboardCopyMode;
            }

            set {
                base.ClipboardCopyMode = value;
            }
        }

        /// <inheritdoc/>
        protected override void OnSelectionChanged(EventArgs e) {
            // While an inhibitor is active, only record that a change happened; the skipped work
            // runs when the last inhibitor is disposed.
            if (m_inSelectionModification > 0) {
                m_deferredSelectionModification = true;
                return;
            }

            m_deferredSelectionModification = false;

            if (SelectedCells.Count == 1) {
                // Setting the clipboard mode is an more expensive operation, so we only change it if neccessary.
                ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithAutoHeaderText;
            }
            else if (SelectedCells.Count > 0) {
                // Setting the clipboard mode is an more expensive operation, so we only change it if neccessary.
                ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;

                try {
                    // The counter is raised here because setting Rows[i].Selected fires
                    // OnSelectionChanged again; without it this would recurse.
                    m_inSelectionModification++;

                    HashSet<int> selectedRows = new HashSet<int>();

                    // Check complete rows in selection.
                    foreach (DataGridViewCell cell in SelectedCells) {
                        selectedRows.Add(cell.RowIndex);
                    }

                    // Set every cell of a selected row to selected.
                    foreach (int i in selectedRows) {
                        Rows[i].Selected = true;
                    }
                }
                finally {
                    m_inSelectionModification--;
                }
            }

            base.OnSelectionChanged(e);
        }

        /// <summary>
        /// This event is raised on a paste ctrl+V key press.
        /// </summary>
        public event EventHandler PerformPaste;

        private void OnPerformPaste(EventArgs e) {
            EventHandler handler = this.PerformPaste;

            if (handler != null) {
                handler.Invoke(this, e);
            }
        }

        /// <inheritdoc/>
        protected override bool ProcessDialogKey(Keys keyData) {
            using (GetSelectionChangeInhibitor().GetDelayedUpdate()) {
                ++m_inProcessDialogKey;

                try {
                    switch (keyData & Keys.KeyCode) {
                        case Keys.Delete: {
                                // Because the temporary removal of control is visually slower
                                // than changing the cursor to desired shape, we use the latter,
                                // additionally because the whole Delete key processing is done
                                // in this function, the change will take effect before the
                                // operation's completion.

                                Cursor oldCursor = this.Cursor;
                                this.Cursor = Cursors.WaitCursor;
                                bool v = base.ProcessDialogKey(keyData);
                                this.Cursor = oldCursor;

                                return v;
                            }

                        case Keys.V:
                            // CTRL+V => "Paste"
                            if ((keyData & (Keys.Shift | Keys.Control | Keys.Alt)) == Keys.Control ||
                                (keyData & (Keys.Shift | Keys.Control | Keys.Alt)) == (Keys.Shift | Keys.Control)) {
                                OnPerformPaste(EventArgs.Empty);
                                return true;
                            }

                            break;
                    }

                    return base.ProcessDialogKey(keyData);
                }
                finally {
                    --m_inProcessDialogKey;

                    // A pending current-cell change is applied only at the outermost key handler;
                    // when ProcessDialogKey runs inside OnKeyDown, OnKeyDown applies it after
                    // base.OnKeyDown returns.
                    if (m_inKeyDown == 0) {
                        try {
                            TableGridViewCell tmp = NewCurrentCell;
                            NewCurrentCell = null;

                            if (tmp != null) {
                                this.CurrentCell = tmp;
                            }
                        }
                        catch {
                        }
                    }
                }
            }
        }

        /// <inheritdoc/>
        protected override void OnKeyDown(KeyEventArgs e) {
            try {
                ++m_inKeyDown;
                base.OnKeyDown(e);

                try {
                    TableGridViewCell tmp = NewCurrentCell;
                    NewCurrentCell = null;

                    if (tmp != null) {
                        this.CurrentCell = tmp;
                    }
                }
                catch {
                }
            }
            finally {
                --m_inKeyDown;
            }
        }

        /// <summary>
        /// This event is called whenever the user deleted rows using the Delete key
        /// and allows the rows to be deleted in our table.
        /// </summary>
        public event EventHandler<UserDeletedRowsEventArgs> UserDeletedRows;

        /// <summary>
        /// Called when one or more rows have been deleted.
        /// </summary>
        /// <param name="e">Row arguments.</param>
        protected virtual void OnUserDeletedRows(UserDeletedRowsEventArgs e) {
            EventHandler<UserDeletedRowsEventArgs> handler = UserDeletedRows;

            if (handler != null) {
                handler.Invoke(this, e);
            }
        }

        /// <inheritdoc/>
        protected override void OnUserDeletingRow(DataGridViewRowCancelEventArgs e) {
            // The buffer is non-null only while ProcessDataGridViewKey handles Delete; deletions
            // from any other path are canceled without being reported.
            if (m_pendingDeletionBuffer != null) {
                m_pendingDeletionBuffer.Add(e.Row.Index);
            }

            // Cancel row deletion in DataGridView - we are virtual!
            e.Cancel = true;
        }

        private List<int> m_pendingDeletionBuffer;

        /// <inheritdoc/>
        protected override bool ProcessDataGridViewKey(KeyEventArgs e) {
            using (GetSelectionChangeInhibitor().GetDelayedUpdate()) {
                // Saved and restored in the finally block so a nested or reentrant call leaves the
                // outer buffer as it found it.
                List<int> pendingDeletionBuffer = m_pendingDeletionBuffer;

                try {
                    switch (e.KeyData & Keys.KeyCode) {
                        case Keys.Delete: {
                                Cursor oldCursor = this.Cursor;

                                // Rows to delete will end up here after the event has been processed.
                                m_pendingDeletionBuffer = new List<int>();

                                // While the delete happens finally, there's no need for a cursor and
                                // there will be no way to see that the user wants to delete rows,
                                // so we connect the new cursor style to the defered removal.
                                // (check code in OnUserDeletingRow)

                                Cursor = Cursors.WaitCursor;
                                bool v = base.ProcessDataGridViewKey(e);

                                // Process row removal
                                if (m_pendingDeletionBuffer.Count > 0) {
                                    // Sorted ascending so itemsToDelete[0] is the lowest deleted
                                    // index, used below to place the selection.
                                    m_pendingDeletionBuffer.Sort();

                                    // The buffer is detached before raising the event so rows
                                    // canceled during handler work are not appended to the list
                                    // being reported.
                                    List<int> itemsToDelete = m_pendingDeletionBuffer;
                                    m_pendingDeletionBuffer = null;

                                    OnUserDeletedRows(new UserDeletedRowsEventArgs(itemsToDelete));

                                    ClearSelection();

                                    Point cur = CurrentCellAddress;
                                    // Selects the row where the first deleted row was, clamped to
                                    // 0..DataRows. Example: deleting rows 3 and 5 from 10 rows
                                    // leaves 8 rows and selects row 3; deleting rows 7 to 9 leaves
                                    // 7 rows and selects row 7, which is the new row position when
                                    // it equals DataRows.
                                    int row = Math.Min(this.m_dataProvider.DataRows, Math.Max(0, itemsToDelete[0]));
                                    SetSelectedCellCore(0, row, true);
                                    Refresh();
                                }
                                else {
                                    // Nothing was deleted, but some kind of deletion (probably Delete key press) was requested.

                                    // When the underlying data says the values of a selection hides, don't keep the value around in the
                                    // GUI. Reasoning: For speed's sake, many validities don't hide cells, but set values to constant
                                    // values (like empty). If we don't push the value back, the user gets confused.

                                    try {
                                        if (!IsCurrentCellInEditMode) {
                                            DataGridViewSelectedCellCollection sel = this.SelectedCells;

                                            if (sel != null && sel.Count == 1) {
                                                TableGridViewCell cell = sel[0] as TableGridViewCell;

                                                if (cell != null) {
                                                    ListView list = ListView;

                                                    ITableColumnInfo tableColumnInfo = list.GetVisibleColumns().FirstOrDefault(n => n.CoreIndex == cell.ColumnIndex);

                                                    if (tableColumnInfo != null) {
                                                        string errorMessage;

                                                        // The value is read for the row index DataRows,
                                                        // which is the new row position, not the selected
                                                        // row; an empty or null value there is pushed into
                                                        // the selected cell to clear what the grid shows.
                                                        object val = list.DataProvider.CellValueNeeded(list.DataProvider.DataRows, tableColumnInfo.Column, out errorMessage);

                                                        if (errorMessage == null) {
                                                            if (val == null || String.IsNullOrEmpty(val.ToString())) {
                                                                list.CellValuePushed(cell.RowIndex, tableColumnInfo.Column, val);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch {
                                    }
                                }

                                this.Cursor = oldCursor;

                                return v;
                            }

                        case Keys.V:
                            // CTRL+V => "Paste"
                            if ((e.KeyData & (Keys.Shift | Keys.Control | Keys.Alt)) == Keys.Control ||
                                (e.KeyData & (Keys.Shift | Keys.Control | Keys.Alt)) == (Keys.Shift | Keys.Control)) {
                                OnPerformPaste(EventArgs.Empty);
                                return true;
                            }

                            break;
                    }

                    return base.ProcessDataGridViewKey(e);
                }
                finally {
                    m_pendingDeletionBuffer = pendingDeletionBuffer;
                }
            }
        }

        /// <inheritdoc/>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Bug in CA, as method does check 'this'.")]
        public override DataObject GetClipboardContent() {
            bool rowNumbersVisible = RowHeadersVisible;

            // Row headers are hidden only for the base copy so that the copied data never contains
            // row numbers; the previous visibility is restored afterwards.
            RowHeadersVisible = false;

            DataObject o = base.GetClipboardContent();
            
            RowHeadersVisible = rowNumbersVisible;

            return o;
        }

        internal TableGridViewCell CurrentUiEditingCell { get; set; }

        /// <inheritdoc/>
        public bool InUiEditing {
            get {
                return CurrentUiEditingCell != null;
            }
        }

        /// <summary>
        /// Delays selection updates while the method is used.
        /// </summary>
        /// <returns>An object that hands out delayed selection updates.</returns>
        public IDelayedUpdate GetSelectionChangeInhibitor() {
            return new SelectionChangeInhibitor(this);
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing) {
            // Cleanup managed stuff BEFORE derived class.
            Cleanup(disposing);

            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            components = new Container();
        }

        internal class SelectionChangeInhibitor : IDelayedUpdate {
            private TableGridView m_parent;

            internal SelectionChangeInhibitor(TableGridView parent) {
                this.m_parent = parent;
            }

            public IDisposable GetDelayedUpdate() {
                return new DelayImplementor(m_parent);
            }

            private class DelayImplementor : IDisposable {
                private TableGridView m_parent;
                private int m_disposed;

                internal DelayImplementor(TableGridView parent) {
                    this.m_parent = parent;
                    // Each inhibitor increments the counter on creation; OnSelectionChanged
                    // returns early while it is above zero.
                    this.m_parent.m_inSelectionModification++;
                }

                /// <summary>
                /// The finalizer path passes false, so a leaked inhibitor never decrements the
                /// counter and selection updates stay suppressed; callers must dispose it, normally
                /// with a using block.
                /// </summary>
                ~DelayImplementor() {
                    DisposeInternal(false);
                }

                protected virtual void Dispose(bool disposeEvenManagedStuff) {
                    if (disposeEvenManagedStuff) {
                        m_parent.m_inSelectionModification--;
                        // Raises the deferred selection update only when the outermost inhibitor
                        // is released, and only if a selection change was suppressed meanwhile.
                        // Nested inhibitors (ProcessDialogKey and ProcessDataGridViewKey both take
                        // one) therefore produce a single OnSelectionChanged at the end.
                        if (m_parent.m_inSelectionModification == 0 && m_parent.m_deferredSelectionModification && !m_parent.Disposing && !m_parent.IsDisposed) {
                            m_parent.OnSelectionChanged(EventArgs.Empty);
                        }
                    }
                }

                private void DisposeInternal(bool disposeEvenManagedStuff) {
                    // Interlocked.Exchange makes disposal run at most once, even if Dispose and
                    // the finalizer race, so the counter is decremented exactly once per
                    // inhibitor.
                    if (Interlocked.Exchange(ref m_disposed, 1) != 0) {
                        return;
                    }

                    Dispose(disposeEvenManagedStuff);
                }

                public bool Disposed {
                    get {
                        return m_disposed != 0;
                    }
                }

                public void Dispose() {
                    DisposeInternal(true);
                    GC.SuppressFinalize(this);
                }
            }
        }
    }
}
