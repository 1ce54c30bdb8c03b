/*
 * Holds one kind of mass list as a TableModel of rows and presents it to an optional ITableView
 * grid, serving cell values, warnings and decorations, and taking edits back. When no view is
 * attached, each view-dependent member falls back to the model or to column descriptors built on
 * demand. Edits, pastes, file loads and XML deserialization all pass through FillData, and most of
 * them also pass through Reconcile, which uses a MassCalculator to keep m/z or delta m/z
 * consistent with formula, species, polarity and charge. Rows leave the table as CSV, HTML,
 * clipboard data, XML or summaries. Three kinds of state are shared across these paths: an undo
 * snapshot (m_lastSaved), a sorted comparison snapshot that feeds IsModified and the change
 * report, and per-column converters that GetRowData needs. The constructor sets the row limits and
 * the model before it assigns Toolbox, and most other members need that toolbox.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using System.Text;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using Brimerel.MassCalculator;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.MethodEditor.Link.Views;
using Brimerel.MethodEditor.Framework.Editor.Helper;
using Brimerel.MethodEditor.Framework.Helper;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Framework.Implementation.Tables;
using Brimerel.MethodEditor.Framework.PropertyGrids;
using Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Presenter;

using Polarity = Brimerel.MethodEditor.Link.Data.Polarity;

namespace Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists
{
    /// <summary>
    /// Abstract base for one table kind. Subclasses supply titles, the XML type name, the
    /// serialization flag, the default row limits and CreateNewInstance, which Clone uses. The same
    /// instance also serves export and serialization when it has no grid.
    /// </summary>
    internal abstract class TablePresenter :
        ITable, INode, IDisposable, ICloneable, ISerialization, IDelayedUpdate, ITableData, ITableView, IRowDataAcceptor,
        ITableDecorator, ICloseRequestControl, ICloseRequest, IClosingHost, IQuickModificationDetection
    {
        /// <summary>
        /// Immutable name/value pair used as a factor list entry when the collision energy column
        /// definitions are built. Every factor created in this file has the value 1.
        /// </summary>
        private class Factor : IFactor
        {
            internal Factor(string name, decimal value)
            {
                this.Name = name;
                this.Value = value;
            }

            #region IFactor Members

            public string Name
            {
                get;
                private set;
            }

            public decimal Value
            {
                get;
                private set;
            }

            #endregion
        }

        /// <summary>
        /// Computed once per type from the TableField enum. It is the upper bound of the bit loop
        /// in GetRowData, so that loop only visits values up to the largest single field.
        /// </summary>
        private static readonly TableField MaxTableField = GetMaxTableField();

        /// <summary>
        /// Set to 1 atomically by the first Dispose call. Disposed reads it, and Import and
        /// Register check it before they touch state.
        /// </summary>
        private int m_disposed;
        private TableModel m_model;
        /// <summary>
        /// Row copies taken by SafeCopy after CopyTo, a file import or a storage reset.
        /// UndoUntilLastSave rebuilds the table from them. Starts empty, so undo on a fresh
        /// presenter leaves an empty table.
        /// </summary>
        private TableRowModel[] m_lastSaved = new TableRowModel[0];
        /// <summary>
        /// The TableField values whose bits all lie in the required mask, collected once in the
        /// constructor. FillDefaults writes a default for each of them into every newly allocated
        /// row.
        /// </summary>
        private List<TableField> m_requiredFields = new List<TableField>();
        /// <summary>
        /// Converter per column, filled from the visible view columns in InitializeView or from the
        /// view-less helper in GetColumns. GetRowData looks up every field it exports here, so one
        /// of those two must have run first.
        /// </summary>
        private Dictionary<TableField, TypeConverter> m_converter = new Dictionary<TableField, TypeConverter>();
        /// <summary>
        /// Shared result that FormulaToMass hands out when the row lacks the columns needed for a
        /// calculation.
        /// </summary>
        private static readonly IAnalysisResult EmptyResult = new AnalysisResult();
        /// <summary>
        /// Reused by every FormulaToMass call. The constructor loads the instrument's adduct lists
        /// into it and reads the default species back from it.
        /// </summary>
        private Brimerel.MassCalculator.MassCalculator m_calculator = new Brimerel.MassCalculator.MassCalculator();

        private ITableView m_view;
        private IToolbox m_toolbox;
        private IClosingHost m_closingHost;
        private XmlAccessor m_xmlAccessor;
        private IAction m_parent;
        private object m_tag;

        /// <summary>
        /// Sorted copy of the model, taken lazily before the first grid edit, paste or import
        /// through SetCfr21ComparisonTable. GetStorageState drops it when it resets changes. While
        /// it is null, IsModified and QuickIsModified report false and no change entries are
        /// produced.
        /// </summary>
        private TableModel m_cfr21ComparisonTable;
        /// <summary>
        /// Named-event hub behind ContentChanged and RefreshNeeded. Its GetDelayedUpdate scopes
        /// batch the firings, and Dispose nulls it.
        /// </summary>
        private DelayedUpdateAdapter m_events;

        /// <summary>
        /// True when the instrument's Serialized mask contains this table's flag. When false,
        /// Serialize returns null and Deserialize reads nothing, so the table ends up empty.
        /// </summary>
        private bool m_canSerialize;

        /// <summary>
        /// Row of instrument defaults built in the Toolbox setter: start time 0, end time at the
        /// method time maximum, group id 0, charge 0 and delta m/z 0. Column substitutes, the XML
        /// accessor, Load and import containers all use it.
        /// </summary>
        private TableRowModel m_defaultValues;

        /// <summary>
        /// Built on the first GetInfoInternal call and then kept, so later Toolbox changes do not
        /// refresh the cached column info.
        /// </summary>
        private List<Presenter.ColumnInfo> m_tableInfo;

        /// <summary>
        /// Column descriptors made once by GetColumns when no view exists, together with the
        /// converters recorded from them.
        /// </summary>
        private List<ITableColumnInfo> m_uiLessTableColumnInfo;

        /// <summary>
        /// Default species for each polarity as the calculator reports them after setup. Reconcile
        /// writes one of them into an empty species cell.
        /// </summary>
        private string m_defaultPositive, m_defaultNegative;

        /// <summary>
        /// The order of steps matters here. Row limits come first, then the model and the required
        /// list, then the Toolbox setter, which reads Model and MinimumRowCountOfCompression. The
        /// MSX analyzer and the calculator setup come last.
        /// </summary>
        internal TablePresenter( TableField required, TableField essential, IToolbox toolbox,
                                 InstanceData instanceData, EditorElements tableType )
        {
            // reduce content of essential to active hardware settings
            TableField maskedEssential = toolbox.InstrumentValues.GetVisibleTableColumns( tableType,
                                                                                          essential | required );

            // basic setup
            m_events = new DelayedUpdateAdapter( this );
            // A zero mask from the instrument means no narrowing, so the essential mask stays as
            // passed. Otherwise the mask is used and required fields are always added back.
            // Example: required Number, essential Number|Formula|Comment and mask Number|Formula
            // give essential Number|Formula.
            if ( maskedEssential != 0 )
            {
                essential = maskedEssential | required;
            }
            InstanceData = instanceData;

            // Set the maximum counts
            int minimumCount, maximumCount;
            // Seeds the pair that the instrument may override. Defaults of 500 rows and a
            // compression minimum of 100 give max 500 and min 99. When the default maximum is the
            // smaller value, max becomes 0 and min carries the default maximum.
            if ( DefaultMaximumRowCount >= DefaultMinimumRowCountOfCompression )
            {
                maximumCount = DefaultMaximumRowCount;
                minimumCount = Math.Max( 0, DefaultMinimumRowCountOfCompression - 1 );
            }
            else
            {
                maximumCount = 0;
                minimumCount = DefaultMaximumRowCount;
            }
            // Both counts are passed by ref, so the instrument values can replace either seed.
            toolbox.InstrumentValues.GetTableMaximumRowCount( TableType, ref minimumCount, ref maximumCount );

            // The larger count is the row limit, which lets the else branch above still yield a
            // limit through min when max is 0.
            int diagnos = Math.Max( minimumCount, maximumCount );
            // A non-positive limit is accepted only for tables the instrument does not serialize,
            // and such tables are capped at one row. For a serialized table it is a configuration
            // error and throws.
            if ( diagnos <= 0 )
            {
                if ( ( toolbox.InstrumentValues.Serialized & SerializableFlag ) == 0 )
                {
                    diagnos = 1;
                    // we assume, that table is not serialized, so it will
                    // never present more than one line
                }
                else
                {
                    throw new InvalidOperationException( "Maximum row count of a table must be positive." );
                }
            }

            MaximumRowCount = diagnos;
            // The compression threshold is one above the minimum, or one past the limit when max
            // does not exceed min. Example: min 99 and max 500 give limit 500 and threshold 100.
            // Min 20 and max 0 give limit 20 and threshold 21.
            MinimumRowCountOfCompression = maximumCount <= minimumCount
                                               ? diagnos + 1
                                               : Math.Max( 0, minimumCount ) + 1;
            // determine other vital settings
            Model = new TableModel( Cfr21Title, required, essential, instanceData );

            // set fields
            foreach ( TableField index in Enum.GetValues( typeof( TableField ) ) )
            {
                // Matches every declared TableField value whose bits are all contained in
                // required, so a combined enum member is also collected when all of its bits are
                // required.
                if ( ( required & index ) == index )
                {
                    m_requiredFields.Add( index );
                }
            }
            // Every model change becomes ContentChanged, and FireContentChanged also fires
            // RefreshNeeded.
            m_model.Changed += Model_Changed;
            // Assigns through the property so that the default row, the serialization flag, the
            // XML accessor and the view wiring are built. It must follow the model creation
            // because the setter reads Model.Required and Model.Essential.
            Toolbox = toolbox;

            // Setup Analyzer for msx id's
            if ( ( essential & TableField.MsxGroupId ) != 0 )
            {
                // The analyzer exists only when MsxGroupId is essential. CellValueNeeded and
                // GetStorageState use it for group warnings, and its state changes repaint that
                // column.
                m_msxIdAnalyzer = new MsxGroupIdAnalyzer( this );
                m_msxIdAnalyzer.StateChanged += MsxIdAnalyzer_StateChanged;
            }

            // redeploy settings to calculator
            string[] positives, negatives, captions, inlineUnits;
            string defaultPositive, defaultNegative;
            // The instrument lists are loaded into the calculator and then read back by ref. The
            // defaults kept in m_defaultPositive and m_defaultNegative are therefore the
            // calculator's values after setup.
            toolbox.InstrumentValues.GetAdductsAndDefaults( out positives, out negatives, out captions, out inlineUnits,
                                                            out defaultPositive, out defaultNegative );
            m_calculator.SetAdductsAndDefaults( positives, negatives, captions, inlineUnits, defaultPositive,
                                                defaultNegative );
            m_calculator.GetAdductsAndDefaults( ref positives, ref negatives, ref captions, ref inlineUnits, ref m_defaultPositive,
                                                ref m_defaultNegative );
        }

        #region IDisposable Members

        /// <summary>
        /// Only the first call proceeds, because Interlocked.Exchange returns the old flag.
        /// Handlers are unhooked before owned objects are disposed, and references are then nulled,
        /// so members that dereference them throw after disposal.
        /// </summary>
        public virtual void Dispose()
        {
            if ( Interlocked.Exchange( ref m_disposed, 1 ) != 0 )
            {
                return;
            }

            // clean msx id analyzer

            if ( m_msxIdAnalyzer != null )
            {
                m_msxIdAnalyzer.StateChanged -= MsxIdAnalyzer_StateChanged;
                m_msxIdAnalyzer.Dispose();
                m_msxIdAnalyzer = null;
            }

            // Unsubscribing before the model is disposed keeps a final Changed event from reaching
            // this half-torn-down presenter.
            m_model.Changed -= Model_Changed;
            m_model.Dispose();
            m_model = null;
            m_lastSaved = null;
            m_view = null;
            m_toolbox = null;
            m_requiredFields = null;
            m_closingHost = null;
            m_xmlAccessor = null;
            m_parent = null;
            m_tag = null;
            // The comparison snapshot is owned by this presenter and exists only after the first
            // edit, paste or import.
            if ( m_cfr21ComparisonTable != null )
            {
                m_cfr21ComparisonTable.Dispose();
            }
            m_cfr21ComparisonTable = null;
            m_events = null;
            m_canSerialize = false;
            m_defaultValues = null;
            m_converter = null;
            m_calculator.Dispose();
            m_calculator = null;
            m_tableInfo = null;
            m_uiLessTableColumnInfo = null;
        }

        public bool Disposed
        {
            get
            {
                return ( m_disposed != 0 );
            }
        }

        #endregion

        /// <summary>
        /// Enum.GetValues returns the values in ascending order. The loop keeps the largest value
        /// that shares no bit with the values already accepted. Example: values 1, 2, 3 and 4 give
        /// 1 (kept), 2 (kept), 3 (skipped because it overlaps 1|2) and 4 (kept), so the result is
        /// 4.
        /// </summary>
        private static TableField GetMaxTableField()
        {
            long everything = 0;
            long max = 0;

            foreach ( int newField in Enum.GetValues( typeof( TableField ) ) )
            {
                if ( ( newField & everything ) != 0 )
                {
                    // Illegal mixture of fields in a single Enum
                    continue;
                }
                max = Math.Max( max, newField );
                everything |= max;
            }

            return (TableField)max;
        }

        #region ICloneable Members
        /// <summary>
        /// Rows are copied field for field, so the target must have the same required and essential
        /// masks and the same title. Any mismatch throws. Nested delayed-update scopes on the
        /// presenter and its model let listeners see the copy as one batch.
        /// </summary>
        public virtual void CopyTo( TablePresenter target )
        {
            if ( target.Model.Required != Model.Required ||
                 target.Model.Essential != Model.Essential ||
                 target.Cfr21Title != Cfr21Title )
            {
                // NEVER EVER change this!!!
                throw new NotSupportedException( "Target for a \"CopyTo\" must be a matching TablePresenter" );
            }

            using ( target.GetDelayedUpdate() )
            {
                using ( target.Model.GetDelayedUpdate() )
                {
                    // Exceptional case: In copy operations, the toolbox will vanish sometimes!
                    if ( m_toolbox != null )
                    {
                        // Assigning the field directly skips the Toolbox setter, so the target's
                        // default row and XML accessor are not rebuilt. When the source has no
                        // toolbox, the target keeps its own.
                        target.m_toolbox = m_toolbox;
                    }
                    if ( m_closingHost != null )
                    {
                        target.m_closingHost = m_closingHost;
                    }

                    // The rows become the target's content. The target's undo snapshot is then
                    // taken from them.
                    Model.CopyTo( target.Model );

                    target.SafeCopy();
                    // Only a grid needs its row count refreshed. Without a view, RowCount already
                    // follows DataRows.
                    if ( target.View != null )
                    {
                        target.RowCount = target.DataRows;
                    }
                    // The limits are copied after the row count is applied, so that RowCount
                    // assignment clamps with the target's previous limit.
                    target.MaximumRowCount = MaximumRowCount;
                    target.MinimumRowCountOfCompression = MinimumRowCountOfCompression;
                }
                // Runs after the model's delayed-update scope closes, so the dirty state is set
                // once the batched model notifications are released.
                target.Model.Dirty = Model.Dirty;
            }
        }

        /// <summary>
        /// INode entry point. It accepts only another TablePresenter and then applies the mask
        /// checks above.
        /// </summary>
        public virtual void CopyTo( INode target )
        {
            var other = target as TablePresenter;
            if ( other == null )
            {
                throw new NotSupportedException( "Target for a \"CopyTo\" must be a TablePresenter" );
            }

            CopyTo( other );
        }

        /// <summary>
        /// Empties the rows, the id, the file name, the tag and the undo snapshot inside one batch
        /// of notifications. The comparison snapshot is left in place, so IsModified keeps
        /// comparing against it.
        /// </summary>
        public virtual void New()
        {
            using ( GetDelayedUpdate() )
            using ( Model.GetDelayedUpdate() )
            {
                RowCount = 0;
                Model.Clear();
                Model.Id = null;
                Model.Filename = null;
                m_lastSaved = new TableRowModel[0];
                Tag = null;
                // After clearing, the grid holds at most the add-row line, so this repaints row 0.
                // Without a view, RowCount is 0 and the range is 0 to -1.
                Invalidate( 0, RowCount - 1 );
            }
        }

        INode INode.CreateNewInstance()
        {
            return CreateNewInstance();
        }

        protected abstract TablePresenter CreateNewInstance();

        /// <summary>
        /// Clone is CreateNewInstance followed by CopyTo, so the mask checks in CopyTo apply to the
        /// new instance.
        /// </summary>
        public virtual object Clone()
        {
            var result = CreateNewInstance();
            CopyTo( result );
            return result;
        }

        #endregion

        /// <summary>
        /// Group analysis changed, so the whole MsxGroupId column is repainted and its warnings are
        /// recomputed.
        /// </summary>
        private void MsxIdAnalyzer_StateChanged( object sender, EventArgs e )
        {
            Invalidate( TableField.MsxGroupId );
        }

        private void Model_Changed( object sender, ISignallingListEventArgs<TableRowModel> e )
        {
            FireContentChanged();
        }

        private MsxGroupIdAnalyzer m_msxIdAnalyzer;

        /// <summary>
        /// Assigned only in the constructor. Dispose clears the backing field directly.
        /// </summary>
        protected internal TableModel Model
        {
            get
            {
                return m_model;
            }
            private set
            {
                m_model = value;
            }
        }

        /// <summary>
        /// The Toolbox setter points the model defaults at m_defaultValues, so this returns that
        /// row once a toolbox has been set.
        /// </summary>
        internal TableRowModel DefaultValues
        {
            get
            {
                return Model.DefaultValues;
            }
        }


        protected abstract string Cfr21Title
        {
            get;
        }

        protected abstract string XmlTableType
        {
            get;
        }

        protected abstract Type TableType
        {
            get;
        }

        /// <summary>
        /// Bit that identifies this table in the instrument's Serialized and Visible masks.
        /// </summary>
        internal abstract EditorElements SerializableFlag
        {
            get;
        }

        public abstract int DefaultMaximumRowCount
        {
            get;
        }

        public abstract int DefaultMinimumRowCountOfCompression
        {
            get;
        }

        public abstract string Title
        {
            get;
        }

        public abstract string Suffix
        {
            get;
        }

        /// <summary>
        /// Makes this presenter the view's data provider. The view's columns and content are reset
        /// only when a toolbox is present. Both the View and Toolbox setters call this, so
        /// whichever is assigned second completes the wiring, and the converters of the visible
        /// columns are then recorded for GetRowData.
        /// </summary>
        private void InitializeView()
        {
            if ( View != null )
            {
                View.DataProvider = this;
                View.Toolbox = m_toolbox;
                if ( View.Toolbox != null )
                {
                    VisibleColumns = Model.Essential;
                    Clear();
                }

                foreach ( TableColumnInfo item in View.GetVisibleColumns() )
                {
                    m_converter[ item.Column ] = item.Converter;
                }
            }
        }

        #region ITableView Members

        public ITableView View
        {
            get
            {
                return m_view;
            }

            set
            {
                // The old view is detached first so it stops requesting cells from this presenter.
                if ( View != null )
                {
                    View.DataProvider = null;
                }
                m_view = value;
                InitializeView();
            }
        }

        public int Index
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Built on the first call from GetCompleteTableInfo, which needs Toolbox. It keeps each
        /// column whose field has any bit in the essential mask.
        /// </summary>
        internal List<Presenter.ColumnInfo> GetInfoInternal()
        {
            if ( m_tableInfo == null )
            {
                m_tableInfo = GetCompleteTableInfo();
                m_tableInfo = m_tableInfo.Where(n => ( n.Field & Model.Essential ) != 0 ).ToList();
            }

            return m_tableInfo;
        }

        public IList<IColumnInfo> GetInfo()
        {
            return GetInfoInternal().Cast<IColumnInfo>().ToList();
        }

        /// <summary>
        /// The getter builds new row data objects on every read. The setter rejects null and
        /// replaces the whole table through the list import with reconciliation turned on.
        /// </summary>
        public IList<IRowData> WholeContent
        {
            get
            {
                return GetData();
            }
            set
            {
                if ( value == null )
                {
                    throw new ArgumentNullException();
                }
                TableField presentColumns = ( Model.Essential & TableField.Number ) != 0
                                                ? TableField.Number
                                                : TableField.DeltaMz;
                Import( value, new List<int>(), 0, presentColumns, CopyOperation.Replace, true );
            }
        }

        internal InstanceData InstanceData
        {
            get;
            private set;
        }

        /// <summary>
        /// Set in the constructor and in CopyTo. The RowCount setter clamps to it, CellValueNeeded
        /// shows blank cells at or beyond it, and PrepareRowChange refuses rows beyond it.
        /// </summary>
        public int MaximumRowCount
        {
            get;
            private set;
        }

        /// <summary>
        /// Passed to the XML accessor when the toolbox is set, so it also governs how XML rows are
        /// compressed.
        /// </summary>
        public int MinimumRowCountOfCompression
        {
            get;
            private set;
        }

        /// <summary>
        /// Each assignment rebuilds the default row, the serialization flag and the XML accessor,
        /// and replaces the model defaults. A null toolbox leaves the accessor null, so XML export,
        /// Load, Serialize and FullInternalName all need a toolbox.
        /// </summary>
        public IToolbox Toolbox
        {
            get
            {
                return m_toolbox;
            }

            set
            {
                m_toolbox = value;
                m_xmlAccessor = null;
                if ( Toolbox != null )
                {
                    // The default row has no defaults of its own, so FillData writes every value
                    // without a change check.
                    m_defaultValues = new TableRowModel( Model.Required, Model.Essential, null, InstanceData );
                    FillData( m_defaultValues, TableField.TimeStart, 0m, false );
                    // The end time defaults to the instrument's method time maximum.
                    // GetCellDecoration uses the same fallback for a missing end time.
                    FillData( m_defaultValues, TableField.TimeEnd, Toolbox.InstrumentValues.MethodTimeMaximum, false );
                    FillData( m_defaultValues, TableField.MsxGroupId, 0, false );
                    FillData( m_defaultValues, TableField.ChargeState, 0, false );
                    FillData( m_defaultValues, TableField.DeltaMz, 0m, false );

                    // Taken from the current toolbox. It is read by Serialize and Deserialize.
                    m_canSerialize = ( SerializableFlag & Toolbox.InstrumentValues.Serialized ) != 0;
                    // The accessor receives this table's masks and default row, so XML reads and
                    // writes follow the current instrument setup.
                    m_xmlAccessor = new XmlAccessor( XmlTableType, Cfr21Title, Model.Essential, Model.Required, Toolbox, m_defaultValues, InstanceData );
                    m_xmlAccessor.MinimumRowCountOfCompression = MinimumRowCountOfCompression;
                    if ( Model != null )
                    {
                        Model.DefaultValues = m_defaultValues;
                    }
                }

                if ( m_msxIdAnalyzer != null )
                {
                    m_msxIdAnalyzer.Toolbox = value;
                }

                InitializeView();
            }
        }

        public void Initialize( IList<IColumnInfo> list )
        {
            if ( View != null )
            {
                View.Initialize( list );
            }
        }

        /// <summary>
        /// This presenter is itself the data provider for its view, so assigning a provider to it
        /// always throws.
        /// </summary>
        public ITableData DataProvider
        {
            set
            {
                throw new NotSupportedException(
                    "Wrong class instance called" );
            }
        }

        public TableField VisibleColumns
        {
            set
            {
                if ( View != null )
                {
                    View.VisibleColumns = value;
                }
            }
        }

        public bool UserMayAddRows
        {
            get
            {
                return View == null || View.UserMayAddRows;
            }

            set
            {
                if ( View != null )
                {
                    View.UserMayAddRows = value;
                }
            }
        }

        /// <summary>
        /// Without a view the getter returns DataRows, and the setter does nothing.
        /// </summary>
        public int RowCount
        {
            get
            {
                if ( View == null )
                {
                    return DataRows;
                }

                return View.RowCount;
            }

            set
            {
                if ( View != null )
                {
                    // Clamps the value to the limit. An extra line for entering a new row is added
                    // only below the limit and only when editable. Example: limit 10 with 10 data
                    // rows gives 10 grid rows. Four data rows in an editable table give 5 grid
                    // rows.
                    int rows = value;
                    rows = Math.Min( rows, MaximumRowCount );
                    UserMayAddRows = ( rows < MaximumRowCount ) && Editable;
                    if ( Editable && UserMayAddRows )
                    {
                        rows++;
                    }
                    // While the view resizes, the counter lets CellValueNeeded answer out-of-range
                    // rows with null instead of throwing. The finally block keeps the counter
                    // balanced if the view throws.
                    try
                    {
                        m_inCountAdjustment++;
                        View.RowCount = rows;
                    }
                    finally
                    {
                        m_inCountAdjustment--;
                    }
                }
            }
        }

        public void Clear()
        {
            if ( View != null )
            {
                View.Clear();
            }
        }

        public void FinalizeEditing()
        {
            if ( View != null )
            {
                View.FinalizeEditing();
            }
        }

        /// <summary>
        /// -1 means that no row is being edited, which is always the case without a view.
        /// </summary>
        public int EditingRow
        {
            get
            {
                if ( View == null )
                {
                    return -1;
                }
                return View.EditingRow;
            }
        }

        public int FocusRow
        {
            get
            {
                if ( View == null )
                {
                    return 0;
                }
                return View.FocusRow;
            }
        }

        /// <summary>
        /// Without a view, this filters the cached view-less descriptors by their Visible flag.
        /// </summary>
        public IEnumerable<ITableColumnInfo> GetVisibleColumns()
        {
            if ( View == null )
            {
                return GetColumns().Where( n => n.Visible );
            }

            return View.GetVisibleColumns();
        }

        /// <summary>
        /// Without a view, a temporary list view is configured once with the essential columns and
        /// the complete column info. Its descriptors are copied into a list before the helper is
        /// disposed, and the converters of the visible ones are recorded for GetRowData. The first
        /// call needs Toolbox.
        /// </summary>
        public IEnumerable<ITableColumnInfo> GetColumns()
        {
            if ( View == null )
            {
                if ( m_uiLessTableColumnInfo == null )
                {
                    using ( var helper = new Views.ListView( m_defaultValues ) )
                    {
                        helper.VisibleColumns = Model.Essential;
                        helper.Initialize( GetCompleteTableInfo().Cast<IColumnInfo>().ToList() );
                        m_uiLessTableColumnInfo = new List<ITableColumnInfo>( helper.GetColumns() );
                        foreach ( TableColumnInfo item in m_uiLessTableColumnInfo )
                        {
                            if ( item.Visible )
                            {
                                m_converter[ item.Column ] = item.Converter;
                            }
                        }
                    }
                }

                return m_uiLessTableColumnInfo;
            }

            return View.GetColumns();
        }

        public void Invalidate( int startingRow, int endingRow )
        {
            if ( View != null )
            {
                View.Invalidate( startingRow, endingRow );
            }
        }

        public void Invalidate( TableField column )
        {
            if ( View != null )
            {
                View.Invalidate( column );
            }
        }

        /// <summary>
        /// Without a view there is nothing to commit, so this counts as success.
        /// </summary>
        public bool Save()
        {
            return View == null || View.Save();
        }

        #endregion

        #region ITableData Members

        /// <summary>
        /// The value must be null or a boxed decimal. Any other boxed type makes the unboxing throw
        /// InvalidCastException.
        /// </summary>
        private decimal? ToDecimal( object value )
        {
            if ( value == null )
            {
                return null;
            }
            return (decimal)value;
        }

        /// <summary>
        /// Supplies what the add-row line and rows past the data show. Only delta m/z, polarity,
        /// collision energy and source CID have instrument defaults; the other listed fields return
        /// null, and without a toolbox every column does. A required column with a null default
        /// shows the "Value required" warning. A field outside the list throws.
        /// </summary>
        private object GetDefault( TableField column )
        {
            IToolbox xTool = m_toolbox;
            if ( xTool == null )
            {
                // no settings ...
                return null;
            }
            switch ( column )
            {
                case TableField.Number:
                    return null;

                case TableField.DeltaMz:
                    return ToDecimal( xTool.InstrumentValues.DeltaMzDefault );

                case TableField.Formula:
                    return null;

                case TableField.Species:
                    return null;

                case TableField.Cfr21Id:
                    return null;

                case TableField.Polarity:
                    return xTool.InstrumentValues.PolarityDefaultIsPositive ? Polarity.Positive : Polarity.Negative;

                case TableField.TimeStart:
                    return null;

                case TableField.TimeEnd:
                    return null;
                case TableField.CollisionEnergy:
                    return xTool.InstrumentValues.GetCollisionEnergyDefault(
                        xTool.InstrumentValues.CollisionEnergyModeDefault);
                case TableField.MsxGroupId:
                    return null;

                case TableField.ChargeState:
                    return null;

                case TableField.SourceCid:
                    return ToDecimal( xTool.InstrumentValues.SourceCidDefault );

                case TableField.Comment:
                    return null;

                default:
                    throw new ArgumentOutOfRangeException( "column descriptor doesn't address a table field" );
            }
        }

        /// <summary>
        /// A column is optional when its field is essential but not required. Example: essential
        /// Number|Formula|Comment and required Number make Comment optional and Number not. The GUI
        /// and XML sides start with the same converter, and GetCompleteTableInfo later replaces the
        /// XML converter for Polarity.
        /// </summary>
        private Presenter.ColumnInfo GetColumn( TableField field, Type type, TypeConverter converter,
                                            UITypeEditor editor, string selection )
        {
            return new Presenter.ColumnInfo
            {
                Field = field,
                Optional = ( ( field & ( Model.Essential & ~Model.Required ) ) != 0 ),
                ValueType = type,
                GuiConverter = converter,
                XmlConverter = converter,
                FormsEditor = editor,
                Selection = selection,
                DefaultValue = GetDefault( field ),
                FieldTable = InstanceData.GetFieldTable( field ),
                DefaultsTable = InstanceData.GetDefaultsTable( field ),
                AlternateColumnHeaderNames = InstanceData.AlternateColumnHeaderNames[field],
            };
        }

        
        /// <summary>
        /// This list ist used for serialization and ui purpose.
        /// </summary>
        internal List<Presenter.ColumnInfo> GetCompleteTableInfo()
        {
            // Builds a definition for every field whether or not it is essential. Collision energy
            // is left out when the instrument defines no mode. Each numeric column gets a range
            // broker from the instrument limits, a converter, an editor, and a selection text of
            // the form min-max, formatted in invariant culture with the converter's format string.
            // Needs Toolbox and the default row.
            var columns = new List<Presenter.ColumnInfo>();
            NumericCheckAttributeBroker broker;
            NumericTypeConverter typeConverter;
            EnumTypeConverter enumTypeConverter;
            UITypeEditor editor;
            string text;
            string format;
            IList<IUnit> units = Unit.OptionalMinutesClear;
            // Dereferences Toolbox immediately, so this method throws while no toolbox is set.
            IInstrumentValues iv = Toolbox.InstrumentValues;

            // m/z
            broker = new Brimerel.MethodEditor.Framework.PropertyGrids.NumericCheckAttributeBroker(Toolbox,
                                                                                      ( ( Model.Essential &
                                                                                          ( TableField.Cfr21Id |
                                                                                            TableField.Species |
                                                                                            TableField.Formula ) ) != 0 )
                                                                                          ? iv.MassRangeMinimumAccompaniedByMassCalculator
                                                                                          : iv.MassRangeMinimum,
                                                                                      ( ( Model.Essential &
                                                                                          ( TableField.Cfr21Id |
                                                                                            TableField.Species |
                                                                                            TableField.Formula ) ) != 0 )
                                                                                          ? iv.MassRangeMaximumAccompaniedByMassCalculator
                                                                                          : iv.MassRangeMaximum,
                                                                                      iv.MassRangeFractionsValue,
                                                                                      iv.MassRangeIncrement, ";m/z" );
            // The broker above takes the limits meant for mass-calculator use when any
            // formula-type column is essential, and the plain mass range otherwise.
            typeConverter = new NumericTypeConverter( broker, typeof( decimal ) );
            editor = new NumericTypeEditor( typeConverter, iv.MassRangeDefaultMinimum );
            format = typeConverter.FormatString;
            // With a format string of F2 and limits 50 and 2000, the selection text reads
            // "50.00-2000.00".
            text = string.Format( NumberFormatInfo.InvariantInfo, "{0:" + format + "}-{1:" + format + "}", broker.Minimum, broker.Maximum );
            columns.Add( GetColumn( TableField.Number, typeof ( decimal ), typeConverter, editor, text ) );

            //Delta m/z
            broker = new Brimerel.MethodEditor.Framework.PropertyGrids.NumericCheckAttributeBroker(Toolbox, iv.DeltaMzMinimum, iv.DeltaMzMaximum,
                                                                                      iv.DeltaMzFractions, 1, ";m/z")
                         {
                             Substitutes = ValueReplacement.From( m_defaultValues.DeltaMz.Value, new[] { "" }, null )
                         };
            // Delta m/z uses the instrument's range and fractions with an increment of 1, and its
            // substitutes pair the default delta m/z with an empty text.
            typeConverter = new NumericTypeConverter( broker, typeof( decimal ) );
            editor = new NumericTypeEditor( typeConverter, iv.DeltaMzDefaultUi );
            format = typeConverter.FormatString;
            text = string.Format( NumberFormatInfo.InvariantInfo, "{0:" + format + "}-{1:" + format + "}", broker.Minimum, broker.Maximum );
            columns.Add( GetColumn( TableField.DeltaMz, typeof ( decimal ), typeConverter, editor, text ) );

            // Formula with species
            editor = new FormulaEditor( TableField.Cfr21Id );
            // This column shows formula and species as one text. Get joins the two parts, and
            // FillData splits the text back into formula and species.
            columns.Add( GetColumn( TableField.Cfr21Id, typeof ( string ), new SingleLineTextConverter(), editor,
                                    "string" ) );

            // Formula
            editor = new FormulaEditor( TableField.Formula );
            columns.Add( GetColumn( TableField.Formula, typeof ( string ), new SingleLineTextConverter(), editor,
                                    "string" ) );

            //Species
            editor = new SpeciesEditor();
            columns.Add( GetColumn( TableField.Species, typeof ( string ), new SingleLineTextConverter(), editor,
                                    "string" ) );

            //Polarity
            enumTypeConverter = new EnumTypeConverter( typeof ( Polarity ) );
            text = enumTypeConverter.ConvertToInvariantString( Polarity.Positive ) + "," +
                   enumTypeConverter.ConvertToInvariantString( Polarity.Negative );
            // On the GUI side, polarity is shown and parsed by enum name. The editor preselects
            // the instrument's default polarity.
            Presenter.ColumnInfo column = GetColumn( TableField.Polarity, typeof ( Polarity ), enumTypeConverter,
                                                 new Brimerel.MethodEditor.Framework.PropertyGrids.EnumTypeEditor( typeof( Polarity ),
                                                                                                 iv.PolarityDefaultIsPositive
                                                                                                     ? Polarity.Positive
                                                                                                     : Polarity.Negative ),
                                                 text );
            broker = new Brimerel.MethodEditor.Framework.PropertyGrids.NumericCheckAttributeBroker(Toolbox, 0, 1, 0, 1, (IList<IUnit>)null);
            typeConverter = new NumericTypeConverter( broker, typeof( int ) ) { AcceptEnums = true };
            // For XML, polarity is read and written as an integer from 0 to 1, and enum names are
            // also accepted.
            column.XmlConverter = typeConverter;
            columns.Add( column );


            // Retention
            broker = new Brimerel.MethodEditor.Framework.PropertyGrids.NumericCheckAttributeBroker(Toolbox, 0m, iv.MethodTimeMaximum, 2, 1, units)
                         {
                             MinimumSubstitutes = ValueReplacement.From( m_defaultValues.TimeStart.Value, new[] { "0", "" }, null )
                         };

            // Start time ranges from 0 to the method time maximum with 2 fractions and the
            // optional minute units. Its minimum substitutes pair the default start with the texts
            // "0" and "".
            typeConverter = new NumericTypeConverter( broker, typeof( decimal ) );
            editor = new NumericTypeEditor( typeConverter, 0m );
            format = typeConverter.FormatString;
            text = string.Format( NumberFormatInfo.InvariantInfo, "{0:" + format + "}-{1:" + format + "}", broker.Minimum, broker.Maximum );
            columns.Add( GetColumn( TableField.TimeStart, typeof ( decimal ), typeConverter, editor, text ) );

            broker = new Brimerel.MethodEditor.Framework.PropertyGrids.NumericCheckAttributeBroker(Toolbox, 0.01m, iv.MethodTimeMaximum, 2, 1, units)
                         {
                             MaximumSubstitutes = ValueReplacement.From( m_defaultValues.TimeEnd.Value,
                                                                         new[]
                                                                             {
                                                                                 m_defaultValues.TimeEnd.Value.ToString(),
                                                                                 ""
                                                                             }, null )
                         };
            // End time starts at 0.01. Its maximum substitutes pair the default end with the text
            // of that same value and with an empty text.
            typeConverter = new NumericTypeConverter( broker, typeof( decimal ) );
            editor = new NumericTypeEditor( typeConverter, iv.MethodTimeMaximum );
            format = typeConverter.FormatString;
            text = string.Format( NumberFormatInfo.InvariantInfo, "{0:" + format + "}-{1:" + format + "}", broker.Minimum, broker.Maximum );
            columns.Add( GetColumn( TableField.TimeEnd, typeof ( decimal ), typeConverter, editor, text ) );

            // Collision Energy
            UiNumberWithUnitPresenter uiToolTypePresenter = null;
            List<IUiNumberWithUnitDefinition> uiNumberUnitDefinitions = new List<IUiNumberWithUnitDefinition>();
            List<IFactor> factor = new List<IFactor>();
            List<string> unitSymbols = new List<string>();
            // Only the Nce and Ce bits of the mode count. When both are set, two definitions are
            // built, and the definition for the default mode gets an extra factor with an empty
            // name. Example with default Nce: the NCE factors are "" and "CE", the CE factor is
            // "NCE", and the unit symbols are "", "CE" and "NCE".
            switch (iv.CollisionEnergyMode & (CollisionEnergyMode.Nce | CollisionEnergyMode.Ce))
            {
                case CollisionEnergyMode.Nce | CollisionEnergyMode.Ce:
                    {
                        if (iv.CollisionEnergyModeDefault == CollisionEnergyMode.Nce)
                        {
                            factor.Add(new Factor("", 1));
                            unitSymbols.Add("");
                        }

                        factor.Add(new Factor("CE", 1));
                        uiNumberUnitDefinitions.Add(
                            new UiNumberWithUnitDefinition("NCE",
                                                           1,
                                                           1,
                                                           iv.GetCollisionEnergyFractions(CollisionEnergyMode.Nce),
                                                           iv.GetCollisionEnergyMinimum(CollisionEnergyMode.Nce), iv.GetCollisionEnergyMaximum(CollisionEnergyMode.Nce), null, factor, "F", ":", true, false));
                        // A fresh list is used so that the CE definition does not share the
                        // factors already given to the NCE definition.
                        factor = new List<IFactor>();
                        if (iv.CollisionEnergyModeDefault == CollisionEnergyMode.Ce)
                        {
                            factor.Add(new Factor("", 1));
                            unitSymbols.Add("");
                        }
                        factor.Add(new Factor("NCE", 1));
                        uiNumberUnitDefinitions.Add(
                            new UiNumberWithUnitDefinition("CE",
                                                           1,
                                                           1,
                                                           iv.GetCollisionEnergyFractions(CollisionEnergyMode.Ce),
                                                           iv.GetCollisionEnergyMinimum(CollisionEnergyMode.Ce), iv.GetCollisionEnergyMaximum(CollisionEnergyMode.Ce), null, factor, "F", ":", true, false));
                        unitSymbols.Add("CE");
                        unitSymbols.Add("NCE");
                        uiToolTypePresenter = new UiNumberWithUnitPresenter(uiNumberUnitDefinitions, unitSymbols.ToArray());
                        uiToolTypePresenter.Defaults.Add(new NumberWithUnit(iv.GetCollisionEnergyDefaultUi(CollisionEnergyMode.Nce), "NCE"));
                        uiToolTypePresenter.Defaults.Add(new NumberWithUnit(iv.GetCollisionEnergyDefaultUi(CollisionEnergyMode.Ce), "CE"));
                        // The presenter starts out in the default mode's unit and number. The
                        // defaults list holds one entry per unit.
                        if (iv.CollisionEnergyModeDefault == CollisionEnergyMode.Ce)
                        {
                            uiToolTypePresenter.Unit = "CE";
                            uiToolTypePresenter.Number = iv.GetCollisionEnergyDefaultUi(CollisionEnergyMode.Ce);
                        }
                        else
                        {
                            uiToolTypePresenter.Unit = "NCE";
                            uiToolTypePresenter.Number = iv.GetCollisionEnergyDefaultUi(CollisionEnergyMode.Nce);
                        }
                        break;
                    }

                // With a single mode, there is one definition whose only factor and unit symbol
                // are empty, and the presenter is fixed to that unit.
                case CollisionEnergyMode.Ce:
                    {
                        unitSymbols.Add("");
                        factor.Add(new Factor("", 1));
                        uiNumberUnitDefinitions.Add(
                            new UiNumberWithUnitDefinition("CE",
                                                           1,
                                                           1,
                                                           iv.GetCollisionEnergyFractions(CollisionEnergyMode.Ce),
                                                           iv.GetCollisionEnergyMinimum(CollisionEnergyMode.Ce), iv.GetCollisionEnergyMaximum(CollisionEnergyMode.Ce), null, factor, "F", ":", true, false));
                        uiToolTypePresenter = new UiNumberWithUnitPresenter(uiNumberUnitDefinitions, unitSymbols.ToArray());
                        uiToolTypePresenter.Defaults.Add(new NumberWithUnit(iv.GetCollisionEnergyDefaultUi(CollisionEnergyMode.Ce), "CE"));
                        uiToolTypePresenter.Unit = "CE";
                        uiToolTypePresenter.Number = iv.GetCollisionEnergyDefaultUi(CollisionEnergyMode.Ce);
                        break;
                    }

                case CollisionEnergyMode.Nce:
                    {
                        unitSymbols.Add("");
                        factor.Add(new Factor("", 1));
                        uiNumberUnitDefinitions.Add(
                            new UiNumberWithUnitDefinition("NCE",
                                                           1,
                                                           1,
                                                           iv.GetCollisionEnergyFractions(CollisionEnergyMode.Nce),
                                                           iv.GetCollisionEnergyMinimum(CollisionEnergyMode.Nce), iv.GetCollisionEnergyMaximum(CollisionEnergyMode.Nce), null, factor, "F", ":", true, false));
                        uiToolTypePresenter = new UiNumberWithUnitPresenter(uiNumberUnitDefinitions, unitSymbols.ToArray());
                        uiToolTypePresenter.Defaults.Add(new NumberWithUnit(iv.GetCollisionEnergyDefaultUi(CollisionEnergyMode.Nce), "NCE"));
                        uiToolTypePresenter.Unit = "NCE";
                        uiToolTypePresenter.Number = iv.GetCollisionEnergyDefaultUi(CollisionEnergyMode.Nce);
                        break;
                    }
            }
            // The column exists only when a mode was configured. If collision energy is essential
            // without a mode, the instrument setup is inconsistent and this throws.
            if (uiToolTypePresenter != null)
            {
                var numberUnitEditor = new NumberUnitEditor(uiToolTypePresenter, true);
                var numberUnitConverter = new NumberUnitConverter(uiToolTypePresenter, true, "");
                numberUnitEditor.Converter = numberUnitConverter;
                columns.Add(GetColumn(TableField.CollisionEnergy, typeof(string), numberUnitConverter, numberUnitEditor, "string"));
            }
            else if ((Model.Essential & TableField.CollisionEnergy) != 0)
            {
                throw new InvalidOperationException("Column CollisionEnergy required, but not properly configured by InstrumentValues.");
            }

            // MSX group id
            broker = new Brimerel.MethodEditor.Framework.PropertyGrids.NumericCheckAttributeBroker(Toolbox, 0, iv.MsxGroupIdMaximum, 0, 1, "")
                         {
                             MinimumSubstitutes = ValueReplacement.From( m_defaultValues.MsxGroupId.Value, new[] { "" }, null )
                         };
            // Group ids are integers from 0 to the instrument maximum with no fractions. An empty
            // text pairs with the default id 0.
            typeConverter = new NumericTypeConverter( broker, typeof( int ) );
            editor = new NumericTypeEditor( typeConverter, iv.MsxGroupIdDefaultUi );
            format = typeConverter.FormatString;
            text = string.Format( NumberFormatInfo.InvariantInfo, "{0:" + format + "}-{1:" + format + "}", broker.Minimum, broker.Maximum );
            columns.Add( GetColumn( TableField.MsxGroupId, typeof ( int ), typeConverter, editor, text ) );

            // Charge state
            broker = new Brimerel.MethodEditor.Framework.PropertyGrids.NumericCheckAttributeBroker(Toolbox, 0, iv.ChargeStateMaximum, 0, 1, ";z")
                         {
                             MinimumSubstitutes =
                                 ValueReplacement.From( m_defaultValues.ChargeState.Value, new[] { "" }, null )
                         };
            // Charge states are integers from 0 to the instrument maximum. An empty text pairs
            // with the default charge 0.
            typeConverter = new NumericTypeConverter( broker, typeof( int ) );
            editor = new NumericTypeEditor( typeConverter, iv.ChargeStateDefaultUi );
            format = typeConverter.FormatString;
            text = string.Format( NumberFormatInfo.InvariantInfo, "{0:" + format + "}-{1:" + format + "}", broker.Minimum, broker.Maximum );
            columns.Add( GetColumn( TableField.ChargeState, typeof ( int ), typeConverter, editor, text ) );

            // Source CID
            broker = new Brimerel.MethodEditor.Framework.PropertyGrids.NumericCheckAttributeBroker(Toolbox, iv.SourceCidMinimum, iv.SourceCidMaximum, 
                                                                               iv.SourceCidFractions, 1, ";%");
            // Source CID uses the instrument's range and fractions and is labelled with a percent
            // unit.
            typeConverter = new NumericTypeConverter( broker, typeof ( decimal ) );
            editor = new NumericTypeEditor( typeConverter, iv.SourceCidDefaultUi );
            format = typeConverter.FormatString;
            text = string.Format( NumberFormatInfo.InvariantInfo, "{0:" + format + "}-{1:" + format + "}", broker.Minimum, broker.Maximum );
            columns.Add( GetColumn( TableField.SourceCid, typeof ( decimal ), typeConverter, editor, text ) );

            // Comment
            columns.Add( GetColumn( TableField.Comment, typeof ( string ), new SingleLineTextConverter(),
                                    null, "string" ) );
            return columns;
        }

        /// <summary>
        /// Returns the stored value per field. For the combined column, a blank formula yields the
        /// species, a blank species yields the formula, and otherwise both are joined by one space.
        /// Example: formula "C2H6O" with a blank species returns "C2H6O". A field outside the list
        /// throws.
        /// </summary>
        public object Get( TableRowModel row, TableField column )
        {
            switch ( column )
            {
                case TableField.Number:
                    return row.ValueMz;

                case TableField.DeltaMz:
                    return row.DeltaMz;

                case TableField.Formula:
                    return row.Formula;

                case TableField.Species:
                    return row.Species;

                case TableField.Cfr21Id:
                    string formula = row.Formula;
                    string species = row.Species;
                    if ( ( formula == null ) || ( formula.Trim() == "" ) )
                    {
                        return species;
                    }
                    if ( ( species == null ) || ( species.Trim() == "" ) )
                    {
                        return formula;
                    }
                    return formula + " " + species;

                case TableField.Comment:
                    return row.Comment;

                case TableField.Polarity:
                    return row.Polarity;

                case TableField.TimeStart:
                    return row.TimeStart;

                case TableField.TimeEnd:
                    return row.TimeEnd;

                case TableField.CollisionEnergy:
                    return row.CollisionEnergy;

                case TableField.MsxGroupId:
                    return row.MsxGroupId;

                case TableField.ChargeState:
                    return row.ChargeState;

                case TableField.SourceCid:
                    return row.SourceCid;

                default:
                    throw new ArgumentOutOfRangeException( "column descriptor doesn't address a table field" );
            }
        }

        /// <summary>
        /// Applies one row of pasted data at the given index, which may be the add-row line. It
        /// returns silently when the presenter is disposed or the data is null. It reads
        /// View.GetVisibleColumns, so it needs a view.
        /// </summary>
        public void Import( int row, IRowData values, bool reconcile )
        {
            if ( ( values.ColumnData == null ) || Disposed )
            {
                return;
            }

            using ( GetDelayedUpdate() )
            {
                bool add;
                TableRowModel model = PrepareRowChange( row, out add );

                // convert value into model
                TableField changed = 0;
                TableField present = 0;
                foreach ( TableColumnInfo column in View.GetVisibleColumns() )
                {
                    object value;
                    if ( !ExtractValue( values, column, out value ) )
                    {
                        // This cell is not present in the import row
                        continue;
                    }

                    // otherwise, continue normally
                    TableField field = column.Column;
                    present |= field;
                    if ( FillData( model, field, value, true ) )
                    {
                        changed |= field;
                    }
                }

                // Reconciliation runs before a new row is added, so listeners never see a
                // half-reconciled row.
                if ( reconcile )
                {
                    Reconcile( model, changed, present );
                }

                // In add mode, close the gap
                if ( add )
                {
                    // A new row joins the model only after all its fields are filled. Refreshing
                    // RowCount then adds the next blank line.
                    Model.Add( model );
                    RowCount = DataRows;
                }
            }

            Invalidate( row, row );
        }

        /// <summary>
        /// Rows at or beyond the limit are blank. Rows after the data show defaults, with a "Value
        /// required" warning on required columns that have no default, but only up to the focus
        /// row. Data rows warn about missing required values and about MSX group conflicts.
        /// </summary>
        public virtual object CellValueNeeded( int row, TableField column, out string warning )
        {
            // display content
            object value = null;

            if ( row >= MaximumRowCount )
            {
                // This is a virtual area of the grid which cannot be used due to hw capabilities of the valve.
                warning = null;
                // no value as well
                return null;
            }

            // Accepts indexes from 0 to Count+1. Example: with 3 rows, indexes 0 to 4 are valid.
            // Any other index throws, except during a row-count change of the view.
            if ( row < 0 || row > Model.Count + 1 )
            {
                if ( m_inCountAdjustment > 0 )
                {
                    warning = null;
                    return null;
                }
                throw new ArgumentOutOfRangeException( "row index doesn't address a table line" );
            }

            if ( row >= DataRows )
            {
                // some or no line is present here
                value = GetDefault( column );

                // Example: with 3 data rows and focus on row 5, rows 3 to 5 of a required column
                // without a default show the warning, and row 6 does not.
                warning = ( ( row <= FocusRow ) && ( value == null ) && ( ( Model.Required & column ) != 0 ) )
                              ? "Value required"
                              : null;
            }
            else
            {
                // has a real direct or indirect value
                value = Get( Model[ row ], column );
                if ( ( value == null ) && ( ( Model.Required & column ) != 0 ) )
                {
                    // When formula-type columns exist, a missing m/z or delta m/z can also be
                    // supplied by completing the formula, and the warning text says so.
                    if ( ( ( column == TableField.Number ) || ( column == TableField.DeltaMz ) ) &&
                         ( ( Model.Essential &
                             ( TableField.Cfr21Id | TableField.Species | TableField.Formula ) ) != 0 ) )
                    {
                        warning =
                            "Value required, alternatively fill in all fields for a valid formula.";
                    }
                    else
                    {
                        warning = "Value required";
                    }
                }
                else if ( column == TableField.MsxGroupId )
                {
                    // Needs the analyzer, which exists only when MsxGroupId is essential. Non-zero
                    // warning bits of the row's group become the warning text.
                    int warningReport = 0;
                    MsxGroupInfo group = m_msxIdAnalyzer.GetGroupFor( Model[ row ] );
                    if ( group != null )
                    {
                        warningReport = group.WarningBits;
                    }
                    warning = ( warningReport == 0 )
                                  ? null
                                  : MsxGroupInfo.ToString( warningReport, m_msxIdAnalyzer.CheckInfo );
                }
                else
                {
                    warning = null;
                }
            }

            return value;
        }

        /// <summary>
        /// Writes a default into every required field of a new row. A field that GetDefault or
        /// FillData rejects is skipped, and the remaining fields are still filled.
        /// </summary>
        private void FillDefaults( TableRowModel row )
        {
            foreach ( TableField index in m_requiredFields )
            {
                try
                {
                    FillData( row, index, GetDefault( index ), false );
                }
                catch
                {
                    // ignore faults in this place
                }
            }
        }


        /// <summary>
        /// Writes one field of a row, casting the value to that field's type, so it must be null or
        /// boxed in that type. For example, an int for Number throws. Text fields are trimmed, and
        /// blank text becomes null. With returnWhetherChanged, an equal value leaves the row
        /// untouched and returns false; otherwise it always writes and returns true.
        /// </summary>
        private static bool FillData( TableRowModel row, TableField column, object value, bool returnWhetherChanged )
        {
            bool changed = true;
            string text;
            switch ( column )
            {
                case TableField.Number:
                    if ( returnWhetherChanged )
                    {
                        // Nullable Equals is true when both sides are null, and decimal equality
                        // is numeric. So 1.50m against a stored 1.5 counts as unchanged.
                        if ( row.ValueMz.Equals( value ) )
                        {
                            changed = false;
                            break;
                        }
                    }
                    row.ValueMz = (decimal?)value;
                    break;

                case TableField.DeltaMz:
                    if ( returnWhetherChanged )
                    {
                        if ( row.DeltaMz.Equals( value ) )
                        {
                            changed = false;
                            break;
                        }
                    }
                    row.DeltaMz = (decimal?)value;
                    break;

                case TableField.Formula:
                    // "  C2H6O " is stored as "C2H6O", and "   " is stored as null.
                    text = ( ( (string)value ) ?? "" ).Trim();

                    if ( string.IsNullOrEmpty( text ) )
                    {
                        text = null;
                    }

                    if ( returnWhetherChanged && ( string.Equals( row.Formula, text ) ) )
                    {
                        changed = false;
                        break;
                    }
                    row.Formula = text;
                    break;

                case TableField.Species:
                    text = ( ( (string)value ) ?? "" ).Trim();

                    if ( string.IsNullOrEmpty( text ) )
                    {
                        text = null;
                    }

                    if ( returnWhetherChanged && ( string.Equals( row.Species, text ) ) )
                    {
                        changed = false;
                        break;
                    }
                    row.Species = text;
                    break;

                // The combined text is split at the position reported by the calculator. Both
                // parts are trimmed and blank parts become null, so a text without a species part
                // clears the species.
                case TableField.Cfr21Id:
                    text = ( ( (string)value ) ?? "" ).Trim();

                    string species;

                    if ( string.IsNullOrEmpty( text ) )
                    {
                        text = null;
                        species = null;
                    }
                    else
                    {
                        // The combined text is split at the species position. The part before
                        // the split stays in text and becomes the formula, the part after it
                        // becomes the species.
                        int position = Brimerel.MassCalculator.MassCalculator.GetSpeciesPosition( text,CultureInfo.CurrentCulture );
                        species = text.Substring( position ).Trim();
                        text = text.Substring( 0, position ).Trim();

                        if ( string.IsNullOrEmpty( text ) )
                        {
                            text = null;
                        }
                        if ( string.IsNullOrEmpty( species ) )
                        {
                            species = null;
                        }
                    }
                    // The change check compares formula and species separately. Whatever is equal,
                    // the row ends up holding both split parts.
                    if ( returnWhetherChanged )
                    {
                        if ( string.Equals( row.Formula, text ) )
                        {
                            if ( string.Equals( row.Species, species ) )
                            {
                                changed = false;
                                break;
                            }
                            row.Species = species;
                        }
                        else
                        {
                            row.Formula = text;
                            if ( !string.Equals( row.Species, species ) )
                            {
                                row.Species = species;
                            }
                        }
                    }
                    else
                    {
                        row.Formula = text;
                        row.Species = species;
                    }
                    break;

                case TableField.Polarity:
                    if ( returnWhetherChanged )
                    {
                        if ( row.Polarity.Equals( value ) )
                        {
                            changed = false;
                            break;
                        }
                    }
                    row.Polarity = (Polarity?)value;
                    break;

                case TableField.TimeStart:
                    if ( returnWhetherChanged )
                    {
                        if ( row.TimeStart.Equals( value ) )
                        {
                            changed = false;
                            break;
                        }
                    }
                    row.TimeStart = (decimal?)value;
                    break;

                case TableField.TimeEnd:
                    if ( returnWhetherChanged )
                    {
                        if ( row.TimeEnd.Equals( value ) )
                        {
                            changed = false;
                            break;
                        }
                    }
                    row.TimeEnd = (decimal?)value;
                    break;

                // Collision energy is an interface reference, so a null stored value is handled
                // before Equals is called on it.
                case TableField.CollisionEnergy:
                    if ( returnWhetherChanged )
                    {
                        if ( row.CollisionEnergy == null )
                        {
                            if ( value == null )
                            {
                                changed = false;
                                break;
                            }
                        }
                        else if ( row.CollisionEnergy.Equals( value ) )
                        {
                            changed = false;
                            break;
                        }
                    }
                    row.CollisionEnergy = (INumberWithUnit)value;
                    break;

                case TableField.MsxGroupId:
                    if ( returnWhetherChanged )
                    {
                        if ( row.MsxGroupId.Equals( value ) )
                        {
                            changed = false;
                            break;
                        }
                    }
                    row.MsxGroupId = (int?)value;
                    break;

                case TableField.ChargeState:
                    if ( returnWhetherChanged )
                    {
                        if ( row.ChargeState.Equals( value ) )
                        {
                            changed = false;
                            break;
                        }
                    }
                    row.ChargeState = (int?)value;
                    break;

                case TableField.SourceCid:
                    if ( returnWhetherChanged )
                    {
                        if ( row.SourceCid.Equals( value ) )
                        {
                            changed = false;
                            break;
                        }
                    }
                    row.SourceCid = (decimal?)value;
                    break;

                case TableField.Comment:
                    text = ( ( (string)value ) ?? "" ).Trim();
                    if ( string.IsNullOrEmpty( text ) )
                    {
                        text = null;
                    }
                    if ( returnWhetherChanged && ( string.Equals( row.Comment, text ) ) )
                    {
                        changed = false;
                        break;
                    }
                    row.Comment = text;
                    break;

                default:
                    throw new ArgumentOutOfRangeException( "column descriptor doesn't address a table field" );
            }


            return changed;
        }

        /// <summary>
        /// Computes m/z only when the row has a formula-type column and a polarity or charge
        /// column. A missing species is passed as "" and a missing charge as 0. The analysis is
        /// always returned through result, and the caller reads its codes even when the mass is
        /// null.
        /// </summary>
        private decimal? FormulaToMass( TableRowModel row, out IAnalysisResult result )
        {
            var architecture = row.Essential;
            if ((architecture & (TableField.Formula | TableField.Species | TableField.Cfr21Id)) == 0)
            {
                result = EmptyResult; // neither all sub columns nor the main column there
                return null;
            }
            
            if ((architecture & (TableField.Polarity | TableField.ChargeState)) == 0)
            {
                result = EmptyResult; // needed is at least one of those
                return null;
            }

            var formula = row.Formula;
            var species = row.Species;
            var charge = row.ChargeState;

            Brimerel.MassCalculator.Polarity? polarity = null;
            if ( row.Polarity.HasValue )
            {
                polarity = row.Polarity.Value == Polarity.Positive
                               ? Brimerel.MassCalculator.Polarity.Positive
                               : Brimerel.MassCalculator.Polarity.Negative;
            }

            m_calculator.Setup( formula, species ?? "", charge ?? 0, polarity, null,
                                CultureInfo.CurrentCulture, Toolbox.InstrumentValues.ChargeStateMaximum );

            result = m_calculator.Result;
            var res = m_calculator.Result.MassOverZ;

            // A mass is returned only when the calculator produced one and the row has both a
            // charge and a polarity value. Example: with a null charge, the result is null while
            // the analysis still reports codes.
            return res.HasValue && charge.HasValue && polarity.HasValue ? (decimal?)(decimal)res.Value : null;
        }

        /// <summary>
        /// Keeps the mass column and the formula columns consistent. Changed formula-side fields
        /// derive the mass. A changed mass that disagrees with the formula clears the formula
        /// fields. Here "required" holds the row's essential mask, and nonDefault means the fields
        /// whose value changed.
        /// </summary>
        private void Reconcile( TableRowModel model, TableField nonDefault, TableField present )
        {
            TableField required = model.Essential;

            // Both masks are limited to the row's columns, so supplied fields that this table
            // lacks do not trigger any rule.
            nonDefault &= required;
            present &= required;

            // Polarity is everytime calculatable
            if ( ( present & TableField.Polarity ) == 0 )
            {
                if ( model.Polarity == null )
                {
                    FillData( model, TableField.Polarity,
                              Toolbox.InstrumentValues.PolarityDefaultIsPositive
                                  ? Polarity.Positive
                                  : Polarity.Negative, false );
                }
            }

            // Returns early unless the row has both a mass-type column and a formula-type column.
            if ( ( required & ( TableField.Number | TableField.DeltaMz ) ) == 0 ||
                 ( required & ( TableField.Cfr21Id | TableField.Species | TableField.Formula ) ) == 0 )
            {
                // there is no relationship between mass and formula -> exit out
                return;
            }

            // Does it make any sense to work with the fields of the row?
            bool attemptToReconcileWithFormula = ( nonDefault & ( TableField.Number | TableField.DeltaMz ) ) != 0;

            if ( ( nonDefault & ( TableField.Cfr21Id | TableField.Species | TableField.Formula | TableField.Polarity | TableField.ChargeState ) ) != 0 )
            {
                // try to create a valid composition by allowing polarity, charge or
                // species report
                IAnalysisResult analysis;
                decimal? mass = FormulaToMass( model, out analysis );

                // Formula has changed - so that the declaration has changed
                // 1) try to invest missing information - polarity is never missing
                if ( ( nonDefault & TableField.Formula ) != 0 && ( analysis.Code | ( CalculationCodes.NoChargeState | CalculationCodes.NoSpecies ) ) == ( CalculationCodes.NoChargeState | CalculationCodes.NoSpecies ) )
                {
                    var defaultsFilled = false;
                    // assume a single charge
                    if ((present & TableField.ChargeState) == 0)
                    {
                        if (model.ChargeState == null)
                        {
                            // A charge of 1 is assumed only when the caller did not supply a
                            // charge and the row has none.
                            FillData(model, TableField.ChargeState, 1, false);
                            defaultsFilled = true;
                        }
                    }

                    if ( ( present & TableField.Species ) == 0 )
                    {
                        if ( string.IsNullOrEmpty( model.Species ) )
                        {
                            // The default species follows the row's polarity, and an unknown
                            // polarity is treated as positive.
                            FillData( model, TableField.Species,
                                      ( model.Polarity ?? Polarity.Positive ) == Polarity.Positive ? m_defaultPositive : m_defaultNegative, false );
                            defaultsFilled = true;
                        }
                    }

                    if ( defaultsFilled )
                    {
                        // ... and reevaluate for this last time _with_ the fixed mass
                        mass = FormulaToMass( model, out analysis );
                    }
                }

                // Only the fields the user changed are rewritten in the calculator's normalized
                // form, and only when the analysis reports no error for them. The combined field
                // is written last, so its split overwrites formula and species.
                if ( ( nonDefault & TableField.Formula ) != 0 && ( analysis.Code & ( CalculationCodes.NoFormula | CalculationCodes.InvalidFormula ) ) == 0 )
                {
                    string formula = analysis.GetFormulaWithDomain( CultureInfo.CurrentCulture );
                    FillData( model, TableField.Formula, formula, false );
                }

                if ( ( nonDefault & TableField.Species ) != 0 && ( analysis.Code & CalculationCodes.InvalidSpecies ) == 0 )
                {
                    string species = analysis.GetReducedSpecies( CultureInfo.CurrentCulture );
                    FillData( model, TableField.Species, species, false );
                }

                if ( ( nonDefault & TableField.Cfr21Id ) != 0 && ( analysis.Code & ( CalculationCodes.NoFormula | CalculationCodes.InvalidFormula | CalculationCodes.InvalidSpecies ) ) == 0 )
                {
                    string cfr21Id = analysis.GetFormulaWithDomainWithSpecies( CultureInfo.CurrentCulture );
                    FillData( model, TableField.Cfr21Id, cfr21Id, false );
                }

                if ( mass != null )
                {
                    // Calculation of m/z or delta-m/z was successful
                    if ( ( required & TableField.Number ) != 0 )
                    {
                        // The m/z column stores the absolute value rounded to the mass fractions
                        // with Math.Round's default to-even rounding. Example: -301.14157 with 4
                        // fractions becomes 301.1416. Delta m/z keeps its sign.
                        decimal? value = Math.Abs( Math.Round( mass.Value, Toolbox.InstrumentValues.MassRangeFractionsValue ) );
                        FillData( model, TableField.Number, value, false );
                        // Returning here skips the mass check below. When a row supplies both a
                        // formula and a mass, the mass derived from the formula replaces the
                        // supplied one.
                        return;
                    }
                    else
                    {
                        decimal? value = Math.Round( mass.Value, Toolbox.InstrumentValues.DeltaMzFractions );
                        FillData( model, TableField.DeltaMz, value, false );
                        return;
                    }
                }
                else
                {
                    // No mass could be derived. If the mass column was not edited and a formula
                    // exists, the mass column is cleared so that it does not keep a stale number.
                    if ( !attemptToReconcileWithFormula && !string.IsNullOrEmpty( model.Formula ) )
                    {
                        if ( ( required & TableField.Number ) != 0 )
                        {
                            // Problem in formula - ignore values
                            model.ValueMz = null;
                            FillData( model, TableField.Number, null, false );
                        }
                        else
                        {
                            model.DeltaMz = null;
                            FillData( model, TableField.DeltaMz, null, false );
                        }
                    }
                }
            }

            // The mass was edited, or no mass could be derived. It is recalculated and rounded
            // with the same fractions as above, then compared exactly with the stored value.
            if ( attemptToReconcileWithFormula )
            {
                // Is the formula the same as the numeric value -> Otherwise null formula and species
                IAnalysisResult analysis;
                decimal? mass = FormulaToMass( model, out analysis );

                decimal? oldValue;
                if ( ( required & TableField.Number ) != 0 )
                {
                    oldValue = model.ValueMz;
                    if ( mass != null )
                    {
                        mass = Math.Round( mass.Value, Toolbox.InstrumentValues.MassRangeFractionsValue );
                    }
                }
                else
                {
                    oldValue = model.DeltaMz;
                    if ( mass != null )
                    {
                        mass = Math.Round( mass.Value, Toolbox.InstrumentValues.DeltaMzFractions );
                    }
                }

                // When there is no computable mass or the values differ, formula, combined text
                // and species are cleared. Passing "" stores null through FillData.
                if ( mass == null || !mass.Equals( oldValue ) )
                {
                    if ( ( required & TableField.Formula ) != 0 )
                    {
                        FillData( model, TableField.Formula, "", false );
                    }

                    if ( ( required & TableField.Cfr21Id ) != 0 )
                    {

                        FillData( model, TableField.Cfr21Id, "", false );

                    }

                    if ( ( required & TableField.Species ) != 0 )
                    {
                        FillData( model, TableField.Species, "", false );
                    }
                }
            }
        }

        /// <summary>
        /// Reconciles the entries in list order. Callers add the rows to a model only afterwards.
        /// </summary>
        private void ReconcileList( List<ReconcilationEntry> reconcilationList )
        {
            foreach ( var item in reconcilationList )
            {
                Reconcile( item.Row, item.NonDefault, item.Present );
            }
        }

        /// <summary>
        /// Accepts indexes from 0 to Count, where Count means the add-row line. Beyond the limit,
        /// it resets the grid row count and returns null with add false. The comparison snapshot is
        /// taken before the first change, so later reports compare against the state before
        /// editing.
        /// </summary>
        private TableRowModel PrepareRowChange( int row, out bool add )
        {
            if ( row < 0 || row > Model.Count )
            {
                throw new ArgumentOutOfRangeException( "row index doesn't address a table line" );
            }

            // the maximum row is already created -> get out
            if ( row > MaximumRowCount - 1 )
            {
                RowCount = MaximumRowCount;
                add = false;
                return null;
            }

            // ensure compare table
            if ( m_cfr21ComparisonTable == null )
            {
                SetCfr21ComparisonTable();
            }

            // A new row is allocated and given defaults, but it joins the model only when the
            // caller adds it.
            if ( row == Model.Count )
            {
                // allocate a new row for the given table element
                var newRow = Model.NewRow();
                FillDefaults( newRow );
                add = true;
                return newRow;
            }

            // ... or work with the allocated row
            var result = Model[ row ];
            add = false;
            return result;
        }

        /// <summary>
        /// Called for each grid cell edit. Reconciliation runs only when the value actually
        /// changed, with the edited column counted as both changed and present.
        /// </summary>
        public virtual void CellValuePushed( int row, TableField column, object value )
        {
            // An entry has been pushed to the data interface and may be reconciled and accepted.
            bool add;
            TableRowModel newRow = PrepareRowChange( row, out add );

            // convert value into model
            if ( FillData( newRow, column, value, true ) )
            {
                Reconcile( newRow, column, column );
            }

            // In add mode, close the gap
            if ( add )
            {
                Model.Add( newRow );
                RowCount = DataRows;
            }

            Invalidate( row, row );
        }

        // there will never be deleted or empty lines inside the table, because the 
        // assumed line is going to be copied to an actual line whenever a cell value
        // is pushed down and there is no change done in the complete row
        public virtual bool GetRowDirtyState( bool proposedValue )
        {
            return proposedValue;
        }

        /// <summary>
        /// Walks the index list from its end, so with ascending indexes earlier removals do not
        /// shift the indexes still to be removed. Example: [1, 3] removes row 3 and then row 1.
        /// Indexes at or past Count, such as the add row, are ignored.
        /// </summary>
        public virtual void UserDeletedRows( ReadOnlyCollection<int> rows )
        {
            // Remove lines as needed
            using ( Model.GetDelayedUpdate() )
            {
                for ( int row = rows.Count - 1; row >= 0; row-- )
                {
                    int index = rows[row];
                    if ( index < Model.Count )
                    {
                        Model.RemoveAt( index );
                    }
                }
                if ( rows.Count > 0 )
                {
                    RowCount = DataRows;
                }
            }
        }

        /// <summary>
        /// Rebuilds the rows from copies of the snapshot, so editing them later leaves the snapshot
        /// intact.
        /// </summary>
        public void UndoUntilLastSave()
        {
            RowCount = 0;
            Model.Clear();

            for ( int row = 0; row < m_lastSaved.Length; row++ )
            {
                TableRowModel copy = Model.NewRow();
                m_lastSaved[row].CopyTo( copy );
                Model.Add( copy );
            }

            RowCount = DataRows;

            Invalidate( 0, RowCount - 1 );
        }

        public void ToggleEditable()
        {
            Editable = !Editable;
        }

        /// <summary>
        /// Without a view, the table counts as editable. Setting the value re-applies RowCount, so
        /// the add-row line appears or disappears.
        /// </summary>
        public bool Editable
        {
            get
            {
                if ( View == null )
                {
                    return true;
                }
                return View.Editable;
            }
            set
            {
                if ( View != null )
                {
                    View.Editable = value;
                    RowCount = DataRows;
                }
            }
        }

        public virtual bool OpenFile( string filename )
        {
            throw new NotImplementedException( "Use the import facilities" );
        }

        /// <summary>
        /// Format detected by Load. Unknown means that neither XML nor CSV parsing succeeded.
        /// </summary>
        private enum IoMode
        {
            Unknown,
            Xml,
            CsvTab,
            CsvSemicolon,
        }

        /// <summary>
        /// Replaces the whole table with newContent. Only Replace is supported, and null returns
        /// false. A confirmation is asked only when a UI is available. The comparison snapshot is
        /// taken before any row is replaced. The table then takes the source's id and file name, is
        /// marked clean, and gets a new undo snapshot.
        /// </summary>
        private bool Import( TableModel newContent, IList<int> rows, int currentCellRow, TableField currentCellColumn,
                             CopyOperation operation, bool reconcile, TableField presentColumns )
        {
            if ( operation != CopyOperation.Replace )
            {
                throw new NotImplementedException();
            }
            if ( newContent == null )
            {
                return false;
            }

            if ( ( Toolbox.UiAvailable ) &&
                 ( MessageBox.Show( View as Control,
                                    "The current table content will be replaced (" + newContent.Count + " lines).",
                                    "Continue import", MessageBoxButtons.OKCancel, MessageBoxIcon.Question ) !=
                   DialogResult.OK ) )
            {
                return false;
            }

            if ( m_cfr21ComparisonTable == null )
            {
                SetCfr21ComparisonTable();
            }

            RowCount = 0;
            Model.Clear();
            var reconcilationList = new List<ReconcilationEntry>();
            foreach ( TableRowModel source in newContent )
            {
                TableRowModel row = Model.NewRow();
                source.CopyTo( row );

                if ( reconcile )
                {
                    // Marking every essential field as changed runs all of Reconcile's rules. So
                    // when a formula yields a mass, the imported mass is replaced by the derived
                    // one.
                    reconcilationList.Add( new ReconcilationEntry(){ Row = row, NonDefault = Model.Essential, Present = presentColumns } );
                }
                else
                {
                    Model.Add( row );
                }
            }

            ReconcileList( reconcilationList );
            // When not reconciling, the list is empty and the rows were already added one by one.
            Model.AddRange( reconcilationList.Select( n => n.Row ) );

            Model.Id = newContent.Id;
            Model.Filename = newContent.Filename;
            Model.Dirty = false;

            SafeCopy();
            RowCount = DataRows;
            Invalidate( 0, RowCount - 1 );
            return true;
        }

        /// <summary>
        /// An empty or blank file name imports an empty table, which clears the content.
        /// Reconciliation defaults to off for XML and on otherwise, unless the caller decides. The
        /// loaded model is disposed after the import has copied its rows.
        /// </summary>
        public bool Import( string filename, IList<int> rows, int currentCellRow, TableField currentCellColumn,
                            CopyOperation operation, bool? reconcile )
        {
            if ( operation != CopyOperation.Replace )
            {
                throw new NotImplementedException();
            }
            TableModel newContent = null;
            try
            {
                filename = ( filename ?? "" ).Trim();
                IoMode mode;
                TableField presentColumns = Model.Essential;

                if ( filename == "" )
                {
                    newContent = new TableModel( Cfr21Title, Model.Required, Model.Essential, InstanceData );
                    newContent.DefaultValues = m_defaultValues;
                    mode = IoMode.Unknown;
                }
                else
                {
                    newContent = Load( filename, false, out mode, out presentColumns );
                }
                bool reconciliation = mode == IoMode.Xml ? ( reconcile ?? false ) : ( reconcile ?? true );
                return Import( newContent, rows, currentCellRow, currentCellColumn, operation, reconciliation,
                               presentColumns & Model.Essential);
            }
            finally
            {
                if ( newContent != null )
                {
                    newContent.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns false when the column is absent or its cell is null, and the caller then leaves
        /// that field as it is. Typed data is normalized or validated, and an invalid value throws
        /// FormatException. Otherwise invariant text is parsed before localized text. A cell with
        /// neither counts as present with a null value, which clears the field.
        /// </summary>
        private bool ExtractValue( IRowData rowData, ITableColumnInfo column, out object value )
        {
            var tablecolumn = column.Column;
            if ( rowData.ColumnData == null )
            {
                value = null;
                return false;
            }

            ICellData data;
            if ( rowData.ColumnData.TryGetValue( tablecolumn, out data ) && data != null )
            {
                value = data.Data;

                if ( value != null )
                {
                    var normalizer = column.Converter as INormalizeValue;
                    if ( normalizer != null )
                    {
                        value = normalizer.Normalize( value, true );
                        return true;
                    }

                    if ( !column.Converter.IsValid( value ) )
                    {
                        throw new FormatException( "Column " + column.Header + ": value " + value + " is not valid." );
                    }
                    return true;
                }
                else
                {
                    string text = data.InvariantText;

                    if ( text != null )
                    {
                        value = column.Converter.ConvertFromInvariantString( text );
                        return true;
                    }

                    text = data.Text;

                    if ( text != null )
                    {
                        value = column.Converter.ConvertFromString( text );
                        return true;
                    }

                    value = null;
                    return true;
                }
            }
            value = null;

            return false;
        }

        /// <summary>
        /// The row starts from the model's defaults, so nonDefault collects exactly the supplied
        /// fields whose values differ from those defaults.
        /// </summary>
        private TableRowModel ImportRow( IRowData rowData, List<ITableColumnInfo> columns, TableModel model,
                                   out TableField nonDefault, out TableField present )
        {
            var row = new TableRowModel( model.Required, model.Essential, model.DefaultValues, InstanceData );

            nonDefault = 0;
            present = 0;
            foreach ( ITableColumnInfo column in columns )
            {
                object value;
                if ( !ExtractValue( rowData, column, out value ) )
                {
                    continue;
                }
                TableField field = column.Column;
                present |= field;
                if ( FillData( row, field, value, true ) )
                {
                    nonDefault |= field;
                }
            }

            return row;
        }

        /// <summary>
        /// Rows are built from the visible columns into a temporary container and reconciled there
        /// on request. They are then passed to the model import with reconciliation off, since that
        /// step has already run. The container is disposed afterwards.
        /// </summary>
        public void Import( IList<IRowData> data, IList<int> rows, int currentCellRow, TableField currentCellColumn,
                            CopyOperation operation, bool reconcile )
        {
            if ( operation != CopyOperation.Replace )
            {
                throw new NotImplementedException();
            }
            TableModel container = new TableModel( Cfr21Title, Model.Required, Model.Essential, InstanceData );

            try
            {
                container.DefaultValues = m_defaultValues;
                var columns = new List<ITableColumnInfo>( GetVisibleColumns() );

                var reconcilationList = new List<ReconcilationEntry>();

                foreach ( IRowData rowData in data )
                {
                    TableField nonDefault;
                    TableField present;

                    TableRowModel row = ImportRow( rowData, columns, container, out nonDefault, out present );
                    reconcilationList.Add( new ReconcilationEntry(){ Row = row, NonDefault = nonDefault, Present = present });
                }

                if ( reconcile )
                {
                    ReconcileList( reconcilationList );
                }

                container.AddRange( reconcilationList.Select(n => n.Row) );

                Import( container, rows, currentCellRow, currentCellColumn, operation, false, Model.Essential );
            }
            finally
            {
                container.Dispose();
            }
        }

        /// <summary>
        /// Walks single fields from TableField.Number by shifting left up to MaxTableField, and
        /// stops if the shift turns the value non-positive. Each valid field becomes a cell that
        /// holds the raw value and its converter. Needs the toolbox and a recorded converter for
        /// every valid field.
        /// </summary>
        public IRowData GetRowData( TableRowModel dataRow, TableField validFields )
        {
            IRowData result = m_toolbox.CreateRow();

            for ( TableField column = TableField.Number;
                  ( column <= MaxTableField ) && ( (int)column > 0 );
                  column = (TableField)( (int)column << 1 ) )
            {
                if ( ( validFields & column ) == 0 )
                {
                    continue;
                }
                result.ColumnData[ column ] = new RichTableCell( Get( dataRow, column ), m_converter[ column ] );
            }

            return result;
        }


        /// <summary>
        /// Without a view, GetColumns is called first so that m_converter holds the converters
        /// GetRowData looks up.
        /// </summary>
        public IList<IRowData> GetData( TableModel model )
        {
            // Too bad: During CommandExport, there is no view yet, that's why
            // we faul back to the Model
            // Because this matters, the following operation should be guaranteed to be lazy
            if ( View == null )
            {
                GetColumns();
            }

            var result = new List<IRowData>( model.Count );
            TableField validFields = model.Essential;
            foreach ( TableRowModel dataRow in model )
            {
                IRowData column = GetRowData( dataRow, validFields );
                result.Add( column );
            }

            return result;
        }

        public IList<IRowData> GetData()
        {
            return GetData( Model );
        }

        /// <summary>
        /// Test-loads the file. XML is fully parsed, while CSV is only checked for usable data. The
        /// result is disposed immediately, and a null result means the file is not usable.
        /// </summary>
        public bool CheckFile( string filename )
        {
            IoMode mode;
            TableField presentColumns;
            using ( TableModel model = Load( filename, true, out mode, out presentColumns ) )
            {
                return model != null;
            }
        }

        public bool SaveFile( string filename )
        {
            throw new NotImplementedException( "Use the export facilities" );
        }

        /// <summary>
        /// A null content gives an empty cell. A null format specifier marks the cell as text, and
        /// numeric cells with invariant text carry it in an SDVAL attribute. The content is
        /// XML-masked, and the shared builder is cleared before use.
        /// </summary>
        private static void WriteHtmlCell( string htmlNumericFormatSpecifier, string dataContent,
                                           string invariantNumericText, TextWriter tw, StringBuilder sb )
        {
            if ( dataContent == null )
            {
                tw.WriteLine( "  <td></td>" );
                return;
            }

            sb.Length = 0;
            if ( htmlNumericFormatSpecifier != null )
            {
                if ( string.IsNullOrEmpty( invariantNumericText ) )
                {
                    sb.Append( "  <td>" );
                }
                else
                {
                    sb.Append( "  <td " );
                    sb.Append( "SDVAL=\"" );
                    sb.Append( invariantNumericText );
                    sb.Append( "\" SDNUM=\"1033\">" );
                }
            }
            else
            {
                sb.Append( "  <td style='mso-number-format:\"\\@\"'>" );
            }

            TextUtils.MaskXml( sb, dataContent );
            sb.AppendLine( "</td>" );
            tw.Write( sb.ToString() );
        }

        /// <summary>
        /// The table style declares the current culture's decimal and group separators, each
        /// preceded by a backslash. Each sub-column gets a col element: text format when there is
        /// no specifier, the given format when one is set, and no style when it is empty. The
        /// header row is written as text cells.
        /// </summary>
        private static void ExportHtmlHeader( List<TableColumnInfo> columns, TextWriter tw, StringBuilder sb, TableModel model,
                                       IEnumerable<int> rows, string title )
        {
            tw.WriteLine( "<html xmlns=\"http://www.w3.org/TR/REC-html40\">" );
            tw.WriteLine( "" );
            tw.WriteLine( "<head>" );
            tw.WriteLine(" <meta http-equiv=Content-Type content=\"text/html; charset=utf-8\">");
            tw.WriteLine( " <title>" + title + "</title>" );
            tw.WriteLine( "</head>" );
            tw.WriteLine( "" );
            tw.WriteLine( "<body>" );
            tw.WriteLine( "" );
            tw.WriteLine(
                "<table style='mso-displayed-decimal-separator:\"\\{0}\";mso-displayed-thousand-separator:\"\\{1}\"'>",
                CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator,
                CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator );

            // Provide a formatting for all columns
            for ( int column = 0; column < columns.Count; column++ )
            {
                foreach ( ITableColumnHeaderInfo colinfo in columns[column].SubColumns )
                {
                    tw.Write( " <col" );

                    if ( colinfo.HtmlNumericFormatSpecifier == null )
                    {
                        // No number -> enforce a text cell
                        tw.Write( " style='mso-number-format:\"\\@\"'" );
                    }
                    else if ( colinfo.HtmlNumericFormatSpecifier != "" )
                    {
                        // Otherwise, there may be a format present
                        tw.Write( " style='mso-number-format:\"" );
                        tw.Write( colinfo.HtmlNumericFormatSpecifier );
                        tw.Write( "\"'" );
                    }

                    tw.WriteLine( ">" );
                }
            }

            tw.WriteLine( " <tr>" );
            foreach ( TableColumnInfo column in columns )
            {
                foreach ( ITableColumnHeaderInfo info in column.SubColumns )
                {
                    WriteHtmlCell( null, info.Header ?? "", null, tw, sb );
                }
            }
            tw.WriteLine( "</tr>" );
            tw.WriteLine( "<!-- -------------------- end of header -------------------- -->" );
        }

        /// <summary>
        /// Writes one row. The invariant text comes from the converter for typed data, or otherwise
        /// from the stored invariant text or plain text. A numeric column without invariant text is
        /// written as empty cells. A column that needs translation is split into its sub-column
        /// pieces, and every other column is written as one localized cell.
        /// </summary>
        private static void ExportHtml( List<TableColumnInfo> columns, IRowData row, TextWriter tw, StringBuilder sb )
        {
            tw.WriteLine( "<tr>" );
            foreach ( TableColumnInfo column in columns )
            {
                ICellData data = row.ColumnData[ column.Column ];
                object value = data.Data;
                string dataInvariant = null;
                if ( value != null )
                {
                    dataInvariant = column.Converter.ConvertToInvariantString( value );
                }
                else 
                {
                     dataInvariant = data.InvariantText ?? data.Text;
                }
                if ((column.HtmlNumericFormatSpecifier != null) && (string.IsNullOrEmpty(dataInvariant)))
                {
                    // no value at all
                    data = null;
                }

                if ( column.NeedsTranslation )
                {
                    foreach ( ITableColumnHeaderInfo info in column.SubColumns )
                    {
                        // This path is exclusively used to extract formula and species from a unified
                        // cell - this is text only
                        WriteHtmlCell( info.HtmlNumericFormatSpecifier, column.GetPiece( CultureInfo.InvariantCulture, data, info),
                                       dataInvariant, tw, sb );
                    }
                }
                else
                {
                    string dataLocalized = null;

                    if ( data != null )
                    {
                        value = data.Data;
                        if ( value != null )
                        {
                            dataLocalized = column.Converter.ConvertToString( value );
                        }
                        else
                        {
                            dataLocalized = data.Text ?? data.InvariantText;
                        }
                    }

                    // One cell content
                    WriteHtmlCell( column.HtmlNumericFormatSpecifier, dataLocalized, dataInvariant, tw, sb );
                }
            }
            tw.WriteLine( "</tr>" );
            tw.WriteLine();
        }

        /// <summary>
        /// Closes the table, body and document opened by ExportHtmlHeader.
        /// </summary>
        private static void ExportHtmlFooter( TextWriter tw )
        {
            tw.WriteLine( "<!--EndFragment-->" );
            tw.WriteLine( "</table>" );
            tw.WriteLine( "" );
            tw.WriteLine( "</body>" );
            tw.WriteLine( "" );
            tw.WriteLine( "</html>" );
        }

        /// <summary>
        /// When rows is null, every model row is written in model order. Otherwise only the listed
        /// indexes are written in the given order, and each one must address an existing row.
        /// </summary>
        internal void ExportHtml( IEnumerable<ITableColumnInfo> visibleColumns, TextWriter tw,
                                  StringBuilder sb, TableModel model, IEnumerable<int> rows )
        {
            var columns = TableColumnInfo.CreateFrom( visibleColumns );
            ExportHtmlHeader( columns, tw, sb, model, rows, Title);
            if ( rows == null )
            {
                foreach ( TableRowModel fastRow in model )
                {
                    ExportHtml( columns, GetRowData( fastRow, model.Essential ), tw, sb );
                }
            }
            else
            {
                foreach ( int row in rows )
                {
                    var fastRow = model[ row ];
                    ExportHtml( columns, GetRowData( fastRow, model.Essential ), tw, sb );
                }
            }

            ExportHtmlFooter( tw );
        }

        /// <summary>
        /// Appends the text to sb wrapped in quotes, with each internal quote doubled. Example: a"b
        /// becomes "a""b". The caller clears sb first, because the method returns the builder's
        /// whole content.
        /// </summary>
        private static string MaskCsv( string text, StringBuilder sb )
        {
            sb.Append( '"' );
            string csv = text;
            for ( int count = 0; count < csv.Length; count++ )
            {
                char c = csv[ count ];
                switch ( c )
                {
                    case '"':
                        sb.Append( '"' );
                        sb.Append( '"' );
                        break;

                    case '\\':
                        sb.Append( '\\' );
                        break;

                    default:
                        sb.Append( c );
                        break;
                }
            }
            sb.Append( '"' );
            return sb.ToString();
        }

        /// <summary>
        /// Null and empty texts write nothing, which leaves an empty field between delimiters. A
        /// text is quoted when it starts or ends with whitespace or contains a character from the
        /// mask list. Example: " x" is written as " x" inside quotes.
        /// </summary>
        private static void WriteCsvElement( string content, TextWriter tw, char[] maskerableCharacters,
                                             bool numeric, StringBuilder sb )
        {
            if ( content == null )
            {
                return;
            }
            if ( content == "" )
            {
                return;
            }
            if ( char.IsWhiteSpace( content[ 0 ] ) || char.IsWhiteSpace( content[ content.Length - 1 ] ) )
            {
                sb.Length = 0;
                tw.Write( MaskCsv( content, sb ) );
                return;
            }
            if ( content.IndexOfAny( maskerableCharacters ) >= 0 )
            {
                sb.Length = 0;
                tw.Write( MaskCsv( content, sb ) );
                return;
            }

            tw.Write( content );
        }

        /// <summary>
        /// The delimiter is written before every cell except the first, so N cells get N-1
        /// delimiters. Each sub-column of a split column is its own cell.
        /// </summary>
        private static void ExportCsv( List<TableColumnInfo> columns, IRowData row, TextWriter tw, string delimiter,
                                char[] maskerableCharacters, StringBuilder sb)
        {
            string ddelimiter = "";
            foreach ( TableColumnInfo column in columns )
            {
                ICellData data = row.ColumnData[ column.Column ];
                if ( column.NeedsTranslation )
                {
                    foreach ( ITableColumnHeaderInfo info in column.SubColumns )
                    {
                        // This path is exclusively used to extract formula and species from a unified
                        // cell - this is text only
                        tw.Write( ddelimiter );
                        ddelimiter = delimiter;
                        WriteCsvElement( column.GetPiece( CultureInfo.InvariantCulture, data, info),tw,
                                         maskerableCharacters,info.HtmlNumericFormatSpecifier != null, sb);
                    }
                }
                else
                {
                    // One cell content
                    tw.Write( ddelimiter );
                    ddelimiter = delimiter;
                    string dataLocalized = null;

                    if ( data != null )
                    {
                        object value = data.Data;
                        if ( value != null )
                        {
                            dataLocalized = column.Converter.ConvertToString( value );
                        }
                        else
                        {
                            dataLocalized = data.Text ?? data.InvariantText;
                        }
                    }
                    WriteCsvElement( dataLocalized, tw, maskerableCharacters, column.HtmlNumericFormatSpecifier != null, sb );
                }
            }
            tw.WriteLine();
        }


        /// <summary>
        /// Writes one header cell per sub-column, using the same delimiter rule as the data rows.
        /// </summary>
        private static void ExportCsvHeader( List<TableColumnInfo> columns, TextWriter tw, string delimiter,
                                      char[] maskerableCharacters, StringBuilder sb )
        {
            string ddelimiter = "";
            foreach ( TableColumnInfo column in columns )
            {
                foreach ( ITableColumnHeaderInfo info in column.SubColumns )
                {
                    tw.Write( ddelimiter );
                    ddelimiter = delimiter;
                    WriteCsvElement( info.Header, tw, maskerableCharacters, false, sb );
                }
            }
            tw.WriteLine();
        }

        /// <summary>
        /// Writes the header, then either all model rows or the listed row indexes, converting each
        /// through GetRowData.
        /// </summary>
        internal void ExportCsv( IEnumerable<ITableColumnInfo> visibleColumns, TextWriter tw, string delimiter,
                               char[] maskerableCharacters, StringBuilder sb, TableModel model, IEnumerable<int> rows )
        {
            var columns = TableColumnInfo.CreateFrom( visibleColumns );
            ExportCsvHeader( columns, tw, delimiter, maskerableCharacters, sb );
            if ( rows == null )
            {
                foreach ( TableRowModel fastRow in model )
                {
                    ExportCsv( columns, GetRowData( fastRow, model.Essential ), tw, delimiter, maskerableCharacters, sb );
                }
            }
            else
            {
                foreach ( int row in rows )
                {
                    TableRowModel fastRow = model[ row ];
                    ExportCsv( columns, GetRowData( fastRow, model.Essential ), tw, delimiter, maskerableCharacters, sb );
                }
            }
        }

        /// <summary>
        /// The format of an existing file decides the output, because a test load detects it first.
        /// Otherwise the extension decides: the table's suffix gives XML, ".txt" gives
        /// tab-separated text, and anything else gives list-separated text. Any failure returns
        /// false.
        /// </summary>
        public bool Export( string filename, IEnumerable<int> rows )
        {
            IoMode mode;
            TableField presentColumns;
            using ( Load( filename, true, out mode, out presentColumns ) )
            {
            }

            if ( mode == IoMode.Unknown )
            {
                string extension = Path.GetExtension( filename );
                if ( extension.Equals( "."+Suffix, StringComparison.InvariantCultureIgnoreCase ) )
                {
                    mode = IoMode.Xml;
                }
                else if ( extension.Equals( ".txt", StringComparison.InvariantCultureIgnoreCase ) )
                {
                    mode = IoMode.CsvTab;
                }
                else
                {
                    mode = IoMode.CsvSemicolon;
                }
            }

            if ( mode == IoMode.Xml )
            {
                try
                {
                    using ( TableModel copyOfModel = new TableModel( Cfr21Title, Model.Required, Model.Essential, InstanceData ) )
                    {
                        // Only the selected rows are copied into a temporary model carrying the
                        // target file name, and that model is then serialized.
                        Model.CopyTo( copyOfModel, rows );
                        copyOfModel.Filename = filename;
                        m_xmlAccessor.SerializeFile( copyOfModel, filename );
                    }
                    return true;
                }
                catch
                {
                }
                return false;
            }

            var sb = new StringBuilder( 16384 );
            // Tab for tab mode, otherwise the list separator that ClipboardAccess reports for the
            // current culture. Fields containing it are quoted.
            string delimiter = new string( mode == IoMode.CsvTab ? '\t' : ClipboardAccess.GetListSeparator( CultureInfo.CurrentCulture ), 1 );
            var maskerableCharacters = new[] { '"', '\\', delimiter[ 0 ] };

            try
            {
                StreamWriter sw = null;
                // Overwrites the file as UTF-8. If writing fails, the partly written file is
                // deleted below.
                using ( sw = new StreamWriter( filename, false, Encoding.UTF8, 16384 ) )
                {
                    var visibleColumns = new List<ITableColumnInfo>( GetVisibleColumns() );
                    ExportCsv(visibleColumns, sw,  delimiter, maskerableCharacters, sb, Model, rows );
                }
                return true;
            }
            catch
            {
            }

            try
            {
                File.Delete( filename );
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Copies the given rows as text and HTML to the clipboard. This only works in an STA environment.
        /// </summary>
        public bool ClipboardCopy( IEnumerable<int> rows )
        {
            // Puts the same rows on the clipboard twice, as tab-separated Unicode text and as
            // HTML. Any exception is shown in a message box and returns false.
            try
            {
                string delimiter = new string( '\t',1 );
                var maskerableCharacters = new[] { '"', '\\', '\t' };
                var sb = new StringBuilder( 16384 );
                using (StringWriter tw = new StringWriter( new StringBuilder( 1 << 16 ) ))
                {
                    List<ITableColumnInfo> visibleColumns = new List<ITableColumnInfo>( GetVisibleColumns() );
                    ExportCsv(visibleColumns, tw, delimiter, maskerableCharacters, sb, Model, rows );

                    System.Windows.Clipboard.Clear();
                    string unicodeText = tw.ToString();
                    var data = new System.Windows.DataObject();
                    data.SetData( System.Windows.DataFormats.UnicodeText, unicodeText, true );

                    // Reuses the writer by emptying its builder, so the HTML is written into the
                    // same buffer after the text was taken.
                    tw.GetStringBuilder().Length = 0;
                    ExportHtml(visibleColumns, tw, sb, Model, rows);
                    string html = tw.ToString();

                    // The D10 format pads every offset to ten digits. Formatting first with zeros
                    // therefore gives a string exactly as long as the final one, so the indexes
                    // measured in it stay valid. Example: 0 becomes 0000000000 and 187 becomes
                    // 0000000187.
                    string htmlHeader =
                        "Version:1.0" + Environment.NewLine +
                            "StartHTML:{0:D10}" + Environment.NewLine +
                                "EndHTML:{1:D10}" + Environment.NewLine +
                                    "StartFragment:{2:D10}" + Environment.NewLine +
                                        "EndFragment:{3:D10}" + Environment.NewLine + Environment.NewLine +
                                            "{4}" + Environment.NewLine;
                    string header = string.Format( CultureInfo.InvariantCulture, htmlHeader, 0, 0, 0, 0, html );


                    // The fragment starts at the first tag after the opening table tag and ends
                    // where the closing table tag begins, so it spans the col and row elements.
                    int startHtml = header.IndexOf( "<html" );
                    int endHtml = header.Length;
                    int startFragment = header.IndexOf( '<', header.IndexOf( "<table" ) + 1 );
                    int endFragment = header.IndexOf( "</table>" );

                    html = string.Format( CultureInfo.InvariantCulture, htmlHeader,
                                          startHtml, endHtml, startFragment, endFragment, html );

                    data.SetData( System.Windows.DataFormats.Html, html, true );

                    // With copy set to false, the data object is placed on the clipboard without
                    // requesting that it remain after the application exits.
                    System.Windows.Clipboard.SetDataObject( data, false );
                }

                return true;
            }
            catch ( Exception exception )
            {
                MessageBox.Show( exception.Message, "Error copying data to clipboard", MessageBoxButtons.OK,
                                 MessageBoxIcon.Hand );
            }
            return false;
        }

        /// <summary>
        /// Does nothing when the container lacks data or columns, or when their counts differ. Up
        /// to count rows are inserted starting at the given index. With reconciliation, rows are
        /// reconciled first and inserted as one range; without it, each row is inserted as it is
        /// filled.
        /// </summary>
        private void InsertInto( TableModel model, int row, TableDataContainer container, int count, bool reconcile )
        {
            if ( container == null )
            {
                return;
            }

            object[,] objects = container.Objects;
            ITableColumnInfo[] columns = container.Columns;

            if ( ( objects == null ) || ( columns == null ) || ( objects.GetLength( 1 ) != columns.Length ) )
            {
                return;
            }
            // The columns the source addressed count as present for every row, even where a cell
            // is empty.
            TableField present = container.Addressed;
            int valueCount = Math.Min( count, objects.GetLength( 0 ) );
            List<ReconcilationEntry> reconcilationList = new List< ReconcilationEntry >();
            for ( int rowCount = 0; rowCount < valueCount; rowCount++ )
            {
                TableRowModel newModel = model.NewRow();
                TableField nonDefault = 0;
                for ( int colCount = 0; colCount < objects.GetLength( 1 ); colCount++ )
                {
                    TableField field = columns[ colCount ].Column;
                    if ( FillData( newModel, field, objects[ rowCount, colCount ], true ) )
                    {
                        nonDefault |= field;
                    }
                }

                if ( reconcile )
                {
                    // Both masks are limited to the model's essential columns before Reconcile,
                    // matching the masking Reconcile does itself.
                    reconcilationList.Add( new ReconcilationEntry(){ Row = newModel, NonDefault = nonDefault & model.Essential, Present = present & model.Essential});
                }
                else
                {
                    model.Insert( row++, newModel );
                }
            }

            ReconcileList( reconcilationList );
            model.InsertRangeAt( reconcilationList.Select( n => n.Row ), row );
        }

        /// <summary>
        /// Shows a wait cursor and restores it afterwards. Usable data is clamped to the row limit.
        /// After confirmation it snapshots, clears and inserts with reconciliation inside one model
        /// batch, then refreshes the grid. Unusable data only produces a message.
        /// </summary>
        private void PasteAll( ClipboardAccess clipboardData )
        {
            var control = View as Control;
            Cursor cursor = control == null ? null : control.Cursor;
            if ( cursor != null )
            {
                control.Cursor = Cursors.WaitCursor;
            }
            if ( ( clipboardData.Data != null ) && ( clipboardData.Data.Quality >= 0 ) )
            {
                int count = Math.Min( clipboardData.Data.Objects.GetLength( 0 ), MaximumRowCount );

                if ( MessageBox.Show(
                    control,
                    "The current table content will be replaced by the\nclipboard content (" + count + " lines).",
                    "Copy from clipboard",
                    MessageBoxButtons.OKCancel,
                        MessageBoxIcon.Question ) == DialogResult.OK )
                {
                    if ( m_cfr21ComparisonTable == null )
                    {
                        SetCfr21ComparisonTable();
                    }

                    RowCount = 0;
                    using ( Model.GetDelayedUpdate() )
                    {
                        Model.Clear();
                        InsertInto( Model, 0, clipboardData.Data, count, true );
                    }
                    RowCount = DataRows;

                    Invalidate( 0, RowCount - 1 );
                }
            }
            else
            {
                MessageBox.Show( control,
                                 "The clipboard doesn't contain useful data.\nMake sure the content fits and most mandatory cells are set.",
                                 "Copy from clipboard", MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
            }

            if ( cursor != null )
            {
                control.Cursor = cursor;
            }
        }

        /// <summary>
        /// Pastes a single cell to address given by the current cell IF ANY
        /// </summary>
        private bool PastedSingleCell( ClipboardAccess clipboardData, int currentCellRow, TableField currentCellColumn )
        {
            if ( ( currentCellColumn == 0 ) || ( currentCellRow < 0 ) )
            {
                return false;
            }

            TableDataContainer container = clipboardData.Data;
            if ( ( container == null ) || ( container.DataSize.IsEmpty ) )
            {
                return false;
            }

            int count = container.DataSize.Height;
            int width = container.DataSize.Width;

            string content;
            switch ( width )
            {
                case 0:
                    if ( width != 0 )
                    {
                        return false;
                    }
                    content = "";
                    break;
                case 1:
                    if ( ( count == 0 ) || ( ( count == 1 ) && container.HasHeaderLine ) )
                    {
                        content = "";
                    }
                    else if ( ( count == 1 ) || ( ( count == 2 ) && ( container.HasHeaderLine ) ) )
                    {
                        content = container.FirstDataCell ?? "";
                    }
                    else
                    {
                        return false;
                    }
                    break;
                default:
                    return false;
            }

            // Only a container column matching the current cell's field is used. If none matches,
            // false lets the caller fall back to a full paste.
            foreach ( TableColumnInfo column in container.Columns )
            {
                if ( column.Column != currentCellColumn )
                {
                    continue;
                }

                try
                {
                    CellValuePushed( currentCellRow, currentCellColumn,
                                     column.Converter.ConvertFromString( content ) );
                    Invalidate( currentCellRow, currentCellRow );
                }
                catch
                {
                    // When there is an illegal value in the Clipboard, nothing happens
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Nesting depth of row-count changes of the view, raised by the RowCount setter.
        /// CellValueNeeded reads it.
        /// </summary>
        private int m_inCountAdjustment;

        /// <summary>
        /// With no rows selected, data aimed at the current column with a header line, or a single
        /// column without one, is tried as a one-cell paste. Everything else, including a failed
        /// one-cell paste, replaces the whole table.
        /// </summary>
        public void ClipboardPaste( IList<int> rows, int currentCellRow, TableField currentCellColumn,
                                    CopyOperation operation )
        {
            if ( operation != CopyOperation.Replace )
            {
                throw new NotImplementedException();
            }

            var control = View as Control;
            Cursor cursor = control == null ? null : control.Cursor;
            if ( cursor != null )
            {
                control.Cursor = Cursors.WaitCursor;
            }
            var clipboardData = new ClipboardAccess( GetVisibleColumns() );
            if ( cursor != null )
            {
                control.Cursor = cursor;
            }
            TableDataContainer result = clipboardData.Data;

            // Is there a data block at all -- is it addressed at our column -- or is there only a cell?
            if ( result != null && rows.Count == 0 )
            {
                if ( ( result.Addressed == currentCellColumn && result.HasHeaderLine ) ||
                     ( result.DataSize.Width == 1 && !result.HasHeaderLine ) )
                {
                    // data is suitable for a simple paste operation (that means: Only one cell - with our
                    // current column type)
                    if ( PastedSingleCell( clipboardData, currentCellRow, currentCellColumn ) )
                    {
                        return;
                    }
                }
            }

            // if not: Do full paste!
            PasteAll( clipboardData );
        }

        #endregion

        #region ITableDecorator Members
        public virtual string Filename
        {
            get
            {
                return Model.Filename;
            }
            private set
            {
                Model.Filename = value;
            }
        }

        /// <summary>
        /// Always throws. IsModified is the comparison that this class supports.
        /// </summary>
        public virtual bool Dirty
        {
            get
            {
                throw new NotImplementedException(
                    "We do not support file based change detection. Use IsModified for a CFR21-bound detection." );
            }
        }

        /// <summary>
        /// False until the first snapshot exists. Otherwise it compares the model with the sorted
        /// snapshot, passing the natural sort order of the essential columns.
        /// </summary>
        public bool IsModified
        {
            get
            {
                if ( m_cfr21ComparisonTable == null )
                {
                    return false;
                }

                var order = TableRowComparer.GetNaturalSort( Model.Essential );

                return ( !Model.Equals( m_cfr21ComparisonTable, order ) );
            }
        }

        /// <summary>
        /// Counts only the stored rows, without the grid's add-row line.
        /// </summary>
        public virtual int DataRows
        {
            get
            {
                return ( m_model.Count );
            }
        }

        /// <summary>
        /// Sorts an index permutation with an indirect comparer and applies it only when it differs
        /// from the identity. The focused row is tracked by reference, and its new index is written
        /// back to row. Array.Sort is not stable, so equal rows may swap. Example: already sorted
        /// rows give 0, 1, 2, nothing changes, and false is returned.
        /// </summary>
        public bool Sort( TableModel model, TableField column, bool ascendenting, ref int row )
        {
            // First of all, check, if we need to compare that at all ...
            TableRowModel focus = null;
            if ( row >= 0 && row < model.Count )
            {
                focus = model[ row ];
            }
            var order = new int[ model.Count ];
            for ( int count = 0; count < order.Length; count++ )
            {
                order[ count ] = count;
            }
            Array.Sort( order, new TableRowIndirectComparer( column, ascendenting, model ) );
            bool rearrange = false;
            for ( int count = 0; count < order.Length; count++ )
            {
                if ( order[ count ] != count )
                {
                    rearrange = true;
                    break;
                }
            }

            // Now, we have an arrangment map in "order" --- time to exceute
            if ( rearrange )
            {
                model.Rearrange( order );

                // Try to maintain selection
                if ( focus != null )
                {
                    row = model.IndexOf( focus );
                }
            }

            return rearrange;
        }

        public bool Sort( TableField column, bool ascendenting, ref int row )
        {
            return Sort( Model, column, ascendenting, ref row );
        }

        // When .Save() is called or when a new file is loaded (success!), we need to save its
        // contents
        private void SafeCopy()
        {
            m_lastSaved = new TableRowModel[ DataRows ];

            for ( int row = 0; row < m_lastSaved.Length; row++ )
            {
                TableRowModel copy = new TableRowModel( Model.Required, Model.Essential, null, InstanceData );
                Model[ row ].CopyTo( copy );
                m_lastSaved[ row ] = copy;
            }
        }

        /// <summary>
        /// Parses the file against the visible columns. In test mode it only detects the format and
        /// returns the target unchanged. Otherwise it loads up to the row limit with
        /// reconciliation. When the data is unusable it returns null, and it shows a message only
        /// outside test mode with a UI. The cursor is restored in finally.
        /// </summary>
        private TableModel LoadCsv( TableModel target, string filename, bool testOnly, out IoMode mode, out TableField presentColumns )
        {
            var control = View as Control;
            Cursor cursor = control == null ? null : control.Cursor;
            mode = IoMode.Unknown;
            if ( cursor != null )
            {
                control.Cursor = Cursors.WaitCursor;
            }

            try
            {
                var csvInfo = new CsvAccess( GetVisibleColumns(), filename );

                if ( ( csvInfo.Data != null ) && ( csvInfo.Data.Quality >= 0 ) )
                {
                    presentColumns = csvInfo.Data.Addressed;
                    mode = csvInfo.Data.Delimiter == '\t' ? IoMode.CsvTab : IoMode.CsvSemicolon;

                    if ( testOnly )
                    {
                        return target;
                    }

                    int count = Math.Min( csvInfo.Data.Objects.GetLength( 0 ), MaximumRowCount );

                    using ( target.GetDelayedUpdate() )
                    {
                        target.Clear();
                        InsertInto( target, 0, csvInfo.Data, count, true );
                    }

                    return target;
                }

                if ( ( !testOnly ) && ( Toolbox.UiAvailable ) )
                {
                    MessageBox.Show( control, "The file doesn't contain useful data.\nMake sure the content fits and most mandatory cells are set.",
                                     "Loading " + filename, MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
                }
                presentColumns = target.Essential;

                return null;
            }
            finally
            {
                if ( cursor != null )
                {
                    control.Cursor = cursor;
                }
            }
        }

        /// <summary>
        /// Rows whose start time is not before their end time are greyed; a missing start counts as
        /// 0 and a missing end as the method time maximum. Example: start 5 and end 5 are greyed. A
        /// species cell is also greyed when a species exists but the formula is empty and the
        /// Formula column is essential.
        /// </summary>
        public CellDecoration GetCellDecoration( int row, TableField column )
        {
            if ( row >= MaximumRowCount || row < 0 || row >= DataRows )
            {
                return null;
            }

            var dataRow = Model[ row ];

            if ( ( Model.Essential & ( TableField.TimeStart | TableField.TimeEnd ) ) ==
                 ( TableField.TimeStart | TableField.TimeEnd ) )
            {
                decimal start = dataRow.TimeStart ?? 0m;
                decimal end = dataRow.TimeEnd ?? Toolbox.InstrumentValues.MethodTimeMaximum;

                if ( start >= end )
                {
                    return new CellDecoration()
                               {Foreground = Color.DarkGray, FontStyle = FontStyle.Italic};
                }
            }

            if ( ( column == TableField.Species ) &&
                 ( ( Model.Essential & TableField.Formula ) != 0 ) )
            {
                // Species->Formula dependent
                object value = Get( dataRow, column );
                object formula = Get( dataRow, TableField.Formula );

                if ( value == null ) // Nothing
                {
                    return null;
                }

                if ( string.IsNullOrEmpty( value.ToString() ) ) // Empty
                {
                    return null;
                }

                string formulaString = null;
                if ( formula != null )
                {
                    formulaString = formula.ToString();
                }

                if ( !string.IsNullOrEmpty( formulaString ) ) // Formula is present
                {
                    return null;
                }

                return new CellDecoration()
                           {Foreground = Color.DarkGray, FontStyle = FontStyle.Italic};
            }

            return null;
        }

        /// <summary>
        /// Tries XML first and treats any exception there like a failed parse. It then clears the
        /// model and tries CSV. A CSV exception disposes the model and propagates. The caller owns
        /// and disposes any returned model.
        /// </summary>
        private Brimerel.MethodEditor.Framework.Implementation.Tables.TableModel Load( string filename, bool testOnly, out IoMode mode, out TableField presentColumns )
        {
            mode = IoMode.Unknown;

            // First of all, try to parse an XML file ...
            var result = new TableModel( Cfr21Title, Model.Required, Model.Essential, InstanceData );
            result.DefaultValues = m_defaultValues;
            try
            {
                if ( m_xmlAccessor.DeserializeFile( result, filename, MaximumRowCount ) )
                {
                    mode = IoMode.Xml;
                    presentColumns = Model.Essential;

                    return result;
                }
            }
            catch
            {
            }

            result.Clear();

            try
            {
                return LoadCsv( result, filename, testOnly, out mode, out presentColumns );
            }
            catch
            {
                result.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Creates the model on first use with the current defaults, copies the rows into it, and
        /// sorts it by the natural order of the essential columns. Snapshots and the analysis
        /// copies in GetStorageState share this order.
        /// </summary>
        private void SetComparisonTable(ref TableModel model)
        {
            if (model == null)
            {
                model = new TableModel(Cfr21Title, Model.Required, Model.Essential, InstanceData);
                model.DefaultValues = m_defaultValues;
            }
            Model.CopyTo(model);
            TableField order = TableRowComparer.GetNaturalSort(Model.Essential);
            int focus = -1;
            Sort(model, order, true, ref focus);
        }

        private void SetCfr21ComparisonTable()
        {
            SetComparisonTable(ref m_cfr21ComparisonTable);
        }

        /// <summary>
        /// Limits desired to Document, Changed and MissingFields, and reset to Changed. A null list
        /// suppresses reporting, but a reset can still happen. Row numbers come from a sorted copy
        /// of the table. When Changed is reset, the undo snapshot is renewed and the comparison
        /// snapshot dropped, so the next edit takes a fresh one.
        /// </summary>
        public virtual void GetStorageState(Cfr21Entry.Type desired, IList<Cfr21Entry> items, Cfr21Entry.Type reset)
        {
            //Only Document Management for table related components
            desired = (desired & (Cfr21Entry.Type.Document | Cfr21Entry.Type.Changed | Cfr21Entry.Type.MissingFields));

            reset &= Cfr21Entry.Type.Changed;

            if (items == null)
            {
                // we are no longer clared to report anything
                desired = Cfr21Entry.Type.None;
            }
            if ((desired == Cfr21Entry.Type.None) && (reset == Cfr21Entry.Type.None))
            {
                // will never record changes -> not worth the effort
                return;
            }

            TableModel analyze = null;
            try
            {
                if ( ( desired & Cfr21Entry.Type.MissingFields ) != 0 )
                {
                    // Only critical groups produce an entry, one in total however many groups are
                    // critical.
                    if ( ( m_msxIdAnalyzer != null ) && ( m_msxIdAnalyzer.GetCriticalGroups().Count > 0 ) )
                    {
                        items.Add( new Cfr21Entry( Cfr21Entry.Type.MissingFields,
                                                      "Inconsistent group settings in at least one group",
                                                      Cfr21Title + "." + InstanceData.GetFieldName(TableField.MsxGroupId, TableColumnText.HeaderLink)) );
                    }
                }

                if ((desired & Cfr21Entry.Type.Document) != 0)
                {
                    if (analyze == null)
                    {
                        SetComparisonTable(ref analyze);
                    }

                    string title = Cfr21Title;
                    for (int row = 0; row < analyze.Count; row++)
                    {
                        analyze[row].ReportMissing(items, title, row);
                    }
                }

                if ((desired & Cfr21Entry.Type.Changed) != 0 && m_cfr21ComparisonTable != null)
                {
                    if (analyze == null)
                    {
                        SetComparisonTable(ref analyze);
                    }

                    CompareTableContents(items, analyze, m_cfr21ComparisonTable);
                }
            }
            finally
            {
                if (analyze != null)
                {
                    analyze.Dispose();
                }
            }

            if (reset == Cfr21Entry.Type.Changed)
            {
                SafeCopy();
                if (m_cfr21ComparisonTable != null)
                {
                    m_cfr21ComparisonTable.Dispose();
                }
                m_cfr21ComparisonTable = null;
            }
        }

        private void CompareTableContents( IList<Cfr21Entry> items, TableModel current, TableModel previous )
        {
            // deleted rows of the previous table - key is the unique id
            var deleted = new Dictionary<long, TableRowModel>();

            // rows of the current table; preserved rows are removed later, the remaining ones are new
            var added = new Dictionary<long, TableRowModel>();

            // preserved rows of the current table - key is the unique id
            var preserved = new Dictionary<long, TableRowModel>();

            // preserved rows of the previous table - key is the unique id
            var preservedPrevious = new Dictionary<long, TableRowModel>();

            foreach ( TableRowModel model in current )
            {
                added[model.UniqueId] = model;
            }

            // now remove the preserved lines from both lists
            foreach ( TableRowModel model in previous )
            {
                if ( added.ContainsKey( model.UniqueId ) )
                {
                    preserved[ model.UniqueId ] = added[ model.UniqueId ];
                    added.Remove( model.UniqueId );
                    preservedPrevious[ model.UniqueId ] = model;
                }
                else
                {
                    deleted[ model.UniqueId ] = model;
                }
            }

            if ( added.Count == current.Count )
            {
                // obviously all rows are different in the original data
                if ( deleted.Count > 0 )
                {
                    items.Add( new Cfr21Entry( Cfr21Entry.CauseReset, Cfr21Title ) );
                }
                ReportNew( items, current, added.Values, 0, 0);
                return;
            }

            int lineNo = 0;

            string title = Cfr21Title;

            int listCount = items.Count;
            foreach ( TableRowModel model in previous )
            {
                if ( deleted.ContainsKey( model.UniqueId ) )
                {
                    items.Add( new Cfr21Entry( Cfr21Entry.Type.Changed, Cfr21Entry.CauseDeleted, Cfr21Title, lineNo+1 ) );
                }
                else
                {
                    preserved[ model.UniqueId ].ReportChanges( items, m_converter, title, preservedPrevious[ model.UniqueId ], lineNo );
                    lineNo++;
                }
            }

            // report new lines
            ReportNew( items, current, added.Values, lineNo, listCount );
        }

        /// <summary>
        /// Each new row gets an added entry with a 1-based line, then its values are compared
        /// against the model defaults. A sorted entry follows whenever items grew past
        /// previousListCount. The reset path passes 0, so there any existing entry triggers it.
        /// </summary>
        private void ReportNew( IList<Cfr21Entry> items, TableModel baseTable, IEnumerable<TableRowModel> rows, int lineNo, int previousListCount)
        {
            string title = Cfr21Title;

            foreach ( TableRowModel model in rows )
            {
                items.Add( new Cfr21Entry( Cfr21Entry.Type.Changed, Cfr21Entry.CauseAdded, Cfr21Title, lineNo+1) );
                model.ReportChanges( items, m_converter, title, Model.DefaultValues, lineNo );
                lineNo++;
            }

            if ( previousListCount < items.Count )
            {
                // We had a sorting - notify this event anyway
                string sortColumn = InstanceData.GetFieldName( TableRowComparer.GetNaturalSort( Model.Essential ),
                                                               TableColumnText.HeaderLink );
                items.Add( new Cfr21Entry( Cfr21Entry.CauseSorted, Cfr21Title,
                                              sortColumn ) );
            }
        }

        /// <summary>
        /// Drops carriage returns and prefixes backslashes and braces with a backslash. Each line
        /// feed becomes a single carriage return. Example: a{b} becomes a\{b\}.
        /// </summary>
        private void Escape( StringBuilder output, string input )
        {
            if ( input == null )
            {
                return;
            }

            foreach ( char t in input )
            {
                switch ( t )
                {
                    case '\r':
                        continue;

                    case '\\':
                        output.Append( @"\\" );
                        continue;

                    case '{':
                        output.Append( @"\{" );
                        continue;

                    case '}':
                        output.Append( @"\}" );
                        continue;

                    case '\n':
                        output.Append( "\r" );
                        continue;

                    default:
                        output.Append( t );
                        continue;
                }
            }
        }

        /// <summary>
        /// Writes nothing unless the instrument's Visible mask contains this table's flag. PDF mode
        /// writes brace-grouped markup: a title, a count of non-empty rows, a column spec line,
        /// headers, and the rows. Any other mode writes nested object and property entries through
        /// the toolbox's summary writer.
        /// </summary>
        public void Summarize(StringBuilder builder, CultureInfo culture, SummaryMode summaryMode, int indentionLevel)
        {
            if ((Toolbox.InstrumentValues.Visible & SerializableFlag) == 0)
            {
                return;
            }

            if (summaryMode == SummaryMode.Pdf)
            {
                builder.AppendLine( @"{\b\ul " + this.Title + "}" );

                int count = 0;
                foreach ( var model in Model )
                {
                    if ( !model.IsEmpty )
                    {
                        count++;
                    }
                }

                switch ( count )
                {
                    case 0:
                        builder.AppendLine( @"{\i    (no entries)}" );
                        break;

                    case 1:
                        builder.AppendLine( @"{    1 entry}" );
                        break;

                    default:
                        builder.AppendLine( @"{    " + count + " entries}" );
                        break;
                }

                if ( count > 0 )
                {

                    // The spec line holds one entry per visible column: "1l" for the comment
                    // column and "r" for every other column.
                    var header = new List<ITableColumnInfo>( GetVisibleColumns() ).ToArray();

                    builder.Append( @"\T " );
                    for ( int i = 0; i < header.Length; i++ )
                    {
                        if ( i > 0 )
                        {
                            builder.Append( @"\t " );
                        }
                        if ( header[i].Column == TableField.Comment )
                        {
                            builder.Append( "1l" );
                        }
                        else
                        {
                            builder.Append( "r" );
                        }
                    }
                    builder.AppendLine();

                    for ( int i = 0; i < header.Length; i++ )
                    {
                        if ( i > 0 )
                        {
                            builder.Append( "\t" );
                        }
                        builder.Append( @"{\b " );
                        // Moves a bracketed unit onto its own line. Example: "Mass [m/z]" becomes
                        // "Mass[m/z]" and then "Mass" followed by a line feed and "[m/z]". Escape
                        // later turns the line feed into a carriage return.
                        string text = header[i].Header.Replace( " [", "[" ).Replace( "[", "\n[" );
                        Escape( builder, text );
                        builder.Append( "}" );
                    }

                    builder.AppendLine();
                    // model rows
                    foreach ( var model in Model )
                    {

                        for ( int i = 0; i < header.Length; i++ )
                        {
                            if ( i > 0 )
                            {
                                builder.Append( '\t' );
                            }
                            // Each cell is converted with the given culture by that column's
                            // converter.
                            Escape( builder, header[i].Converter.ConvertToString( null, culture, Get( model, header[i].Column ) ) );
                        }
                        builder.AppendLine();
                    }
                    builder.AppendLine();
                }
                builder.AppendLine();
            }
            else
            {
                using ( Toolbox.Chromeleon.Object( culture, builder, "table", Cfr21Title, "Elements of the " + Title, XmlTableType, indentionLevel ) )
                {
                    int rows = Model.Count;
                    if ( rows > 0 )
                    {
                        // The columns are the visible ones ordered by CoreIndex, so this summary
                        // does not depend on the grid's column order.
                        var columns = new List<ITableColumnInfo>( GetColumns() ).Where( n => n.Visible ).OrderBy( n => n.CoreIndex ).ToArray();

                        for ( int iRow = 0; iRow < rows; iRow++ )
                        {
                            var model = Model[ iRow ];

                            string rowNumber = ( iRow + 1 ).ToString( CultureInfo.InvariantCulture );
                            using ( Toolbox.Chromeleon.Object( culture, builder, "table row", "Row " + rowNumber, rowNumber, indentionLevel + 1 ) )
                            {
                                for ( int iColumn = 0; iColumn < columns.Length; iColumn++ )
                                {
                                    var data = columns[iColumn].Converter.ConvertToString( null, culture, Get( model, columns[ iColumn ].Column ) );
                                    // An empty value is written without its unit.
                                    if ( string.IsNullOrEmpty( data ) )
                                    {
                                        Toolbox.Chromeleon.Property( culture, builder, columns[ iColumn ].Name, data, null, null,
                                                                     "table cell",
                                                                     ( iColumn + 1 ).ToString( CultureInfo.InvariantCulture ),
                                                                     indentionLevel + 2 );
                                    }
                                    else
                                    {
                                        Toolbox.Chromeleon.Property( culture, builder, columns[ iColumn ].Name, data, columns[ iColumn ].Unit, null,
                                                                     "table cell",
                                                                     ( iColumn + 1 ).ToString( CultureInfo.InvariantCulture ),
                                                                     indentionLevel + 2 );
                                    }
                                }
                            }
                        }

                    }
                }
            }
        }
        #endregion

        #region ISerialization Members

        public virtual void SerializationPrepare( ICounter counter )
        {
        }

        /// <summary>
        /// Returns null when the instrument does not serialize this table. Element ids start at the
        /// instrument's scan element start. The updated id is not kept after the call.
        /// </summary>
        public XmlNode Serialize( XmlNode parent )
        {
            var itemId = Toolbox.InstrumentValues.ScanElementIdStart;
            if ( !m_canSerialize )
            {
                return null;
            }

            return m_xmlAccessor.SerializeMassesMethodContainer(new [] { Model }, parent, ref itemId);
        }

        /// <summary>
        /// Needs the toolbox, since the accessor is built in its setter.
        /// </summary>
        public string FullInternalName
        {
            get
            {
                return m_xmlAccessor.ContainerTypeName;
            }
        }

        public virtual string Id
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// Reads the container into temporary models, takes the first, drops its empty rows, and
        /// copies it over the current content. If nothing was read, the table is simply cleared.
        /// The temporaries are disposed in finally, and the model is marked clean.
        /// </summary>
        public INode Deserialize( XmlNode node )
        {
            List<TableModel> result = new List<TableModel>();
            try
            {
                if ( m_canSerialize )
                {
                    m_xmlAccessor.DeserializeMassesMethodContainer( result, node );
                }

                TableModel model = null;
                if ( result.Count > 0 )
                {
                    model = result[ 0 ];

                    var remove = new List<TableRowModel>();
                    foreach ( TableRowModel row in model )
                    {
                        if ( row.IsEmpty )
                        {
                            remove.Add( row );
                        }
                    }
                    model.RemoveRange( remove );
                }
                RowCount = 0;
                Model.Clear();
                if ( model != null )
                {
                    model.CopyTo(Model);
                }
            }
            finally
            {
                foreach ( var row in result )
                {
                    row.Dispose();
                }
                result.Clear();
            }
            Model.Dirty = false;
            return this;
        }

        public bool FinishDeserialization()
        {
            return true;
        }

        #endregion

        #region ICloseRequestControl Member

        /// <summary>
        /// Exposes the view only when it is a Windows Forms control, otherwise null.
        /// </summary>
        Control ICloseRequestControl.View
        {
            get
            {
                return View as Control;
            }
        }

        IClosingHost ICloseRequest.Host
        {
            set
            {
                m_closingHost = value;
            }
        }

        /// <summary>
        /// Always reports unmodified to the closing host.
        /// </summary>
        bool ICloseRequest.Modified
        {
            get
            {
                return false;
            }
        }

        bool ICloseRequest.Save()
        {
            return Save();
        }


        public void FocusLost()
        {
            FinalizeEditing();
        }

        public void RequestClose()
        {
            if ( m_closingHost != null )
            {
                m_closingHost.RequestClose();
            }
        }

        #endregion ICloseRequestControl


        #region INode Members

        /// <summary>
        /// Handlers added after disposal are ignored.
        /// </summary>
        private void Register( string eventName, EventHandler handler )
        {
            if ( !Disposed )
            {
                m_events.Register( eventName, handler );
            }
        }

        /// <summary>
        /// After disposal this tolerates a missing hub and swallows any error, so a late
        /// unsubscribe never throws.
        /// </summary>
        private void Unregister( string eventName, EventHandler handler )
        {
            if ( Disposed )
            {
                try
                {
                    if ( m_events != null )
                    {
                        m_events.Unregister( eventName, handler );
                    }
                }
                catch
                {
                }

                return;
            }
            if ( m_events == null )
            {
                return;
            }

            m_events.Unregister( eventName, handler );
        }

        /// <summary>
        /// Both events go through the named hub, so a delayed-update scope batches them.
        /// </summary>
        public event EventHandler ContentChanged
        {
            add
            {
                Register( "ContentChanged", value );
            }
            remove
            {
                Unregister( "ContentChanged", value );
            }
        }

        public event EventHandler RefreshNeeded
        {
            add
            {
                Register( "RefreshNeeded", value );
            }
            remove
            {
                Unregister( "RefreshNeeded", value );
            }
        }

        public event PrepareContextMenuEventHandler PrepareContextMenu;

        /// <summary>
        /// Linking is allowed only while no parent is set, and only to a method.
        /// </summary>
        public virtual bool CanLinkTo( IActivityNode parentCandidate )
        {
            // We can accept new Parents only if currently not linked
            if ( Parent != null )
            {
                return false;
            }

            // We only accept methods as parents
            if ( parentCandidate is IMethod )
            {
                return true;
            }

            return false;
        }

        public virtual void LinkTo( IActivityNode parentCandidate )
        {
            Toolbox.EstablishLink( parentCandidate, this, false );
        }

        public virtual void OnPrepareContextMenu( IPosition position, IList<IMenuItem> menu, ref bool cancel )
        {
            if ( PrepareContextMenu != null )
            {
                PrepareContextMenu( this, position, menu, ref cancel );
            }
        }


        public string PublicName
        {
            get
            {
                return Title;
            }
        }


        /// <summary>
        /// Fires both events, since a content change always needs a refresh. Called for every model
        /// change, and requires the hub, which Dispose removes.
        /// </summary>
        public void FireContentChanged()
        {
            m_events.Fire( "ContentChanged" );
            FireRefreshNeeded();
        }

        public void FireRefreshNeeded()
        {
            m_events.Fire( "RefreshNeeded" );
        }


        /// <summary>
        /// Details list the name, the model id, the file name and each row's text. Name-style
        /// requests return the title, and any other request returns an empty string.
        /// </summary>
        public virtual string Get( DescriptionType description )
        {
            switch ( description )
            {
                case DescriptionType.Details:
                    var builder = new StringBuilder();
                    builder.AppendLine( PublicName + " (" + Model.Id + "):" );
                    builder.AppendLine( "Values will be synchronized with file " + Filename );
                    foreach ( var model in Model )
                    {
                        builder.AppendLine( model.ToString() );
                    }
                    return ( builder.ToString() );
                case DescriptionType.Name:
                case DescriptionType.Menu:
                case DescriptionType.Single:
                case DescriptionType.Grid:
                    return ( PublicName );
                default:
                    return ( "" );
            }
        }


        /// <summary>
        /// Accepts only a method or null, and anything else throws.
        /// </summary>
        public IActivityNode Parent
        {
            get
            {
                return m_parent;
            }
            set
            {
                var other = value as IMethod;
                if ( ( other == null ) && ( value != null ) )
                {
                    throw new ArgumentException( "Parent to " + PublicName + " must be a method" );
                }
                m_parent = other;
            }
        }


        /// <summary>
        /// Disposing the returned object ends the batch. CopyTo and New nest these scopes with the
        /// model's own.
        /// </summary>
        public IDisposable GetDelayedUpdate()
        {
            return m_events.GetDelayedUpdate();
        }

        #endregion

        public virtual Link.PropertyGrids.IParentNode PropertyContent
        {
            get
            {
                return null;
            }
        }

        public object Tag
        {
            get
            {
                return m_tag;
            }
            set
            {
                m_tag = value;
            }
        }

        #region IQuickModificationDetection Member

        /// <summary>
        /// Same test as IsModified, but without passing a sort order to the model comparison.
        /// </summary>
        public bool QuickIsModified
        {
            get
            {
                if ( m_cfr21ComparisonTable == null )
                {
                    return false;
                }

                return ( !Model.Equals( m_cfr21ComparisonTable ) );
            }
        }

        #endregion


        /// <summary>
        /// A row waiting for reconciliation, with the fields whose value changed and the fields the
        /// source supplied. Reconcile limits both to the row's essential mask.
        /// </summary>
        private struct ReconcilationEntry
        {
            internal TableRowModel Row;
            internal TableField NonDefault;
            internal TableField Present;
        
        }
    }
}
