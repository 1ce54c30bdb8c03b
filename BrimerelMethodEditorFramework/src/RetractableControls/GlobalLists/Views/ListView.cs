using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Brimerel.MethodEditor.Framework.Implementation.Tables;
using Brimerel.MethodEditor.Framework.Properties;
using Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Presenter;
using Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Table;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Views;
using DataFormats = System.Windows.Forms.DataFormats;
using DataObject = System.Windows.Forms.DataObject;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;

namespace Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Views
{
  /// <summary>
  /// Specific View implementation for the <see cref="OverrideTablesDockablePanelPlugIn"/> and ColumnTable plug-in.
  /// </summary>
  public partial class ListView : UserControl, ITableView, ITableData, ITableDecorator
  {
    #region Constructors

    /// <summary>
    /// Default Constructor
    /// </summary>
    public ListView( )
      : base()
    {
      InitializeComponent( );

      // build up dictionary for transition between field and DataGridViewColumn
      m_toColumn[TableField.Mz] = Mz;
      m_toColumn[TableField.DeltaMz] = DeltaMz;
      m_toColumn[TableField.FormulaWithSpecies] = FormulaWithSpecies;
      m_toColumn[TableField.Formula] = Formula;
      m_toColumn[TableField.Species] = Species;
      m_toColumn[TableField.ChargeState] = ChargeState;
      m_toColumn[TableField.Polarity] = Polarity;
      m_toColumn[TableField.Start] = Start;
      m_toColumn[TableField.End] = End;
      m_toColumn[TableField.Nce] = Nce;
      m_toColumn[TableField.MsxGroupId] = MsxGroupId;
      m_toColumn[TableField.SourceCid] = SourceCid;
      m_toColumn[TableField.Comment] = Comment;

      m_toColumnIndex[TableField.Mz] = Mz.Index;
      m_toColumnIndex[TableField.DeltaMz] = DeltaMz.Index;
      m_toColumnIndex[TableField.FormulaWithSpecies] = FormulaWithSpecies.Index;
      m_toColumnIndex[TableField.Formula] = Formula.Index;
      m_toColumnIndex[TableField.Species] = Species.Index;
      m_toColumnIndex[TableField.ChargeState] = ChargeState.Index;
      m_toColumnIndex[TableField.Polarity] = Polarity.Index;
      m_toColumnIndex[TableField.Start] = Start.Index;
      m_toColumnIndex[TableField.End] = End.Index;
      m_toColumnIndex[TableField.Nce] = Nce.Index;
      m_toColumnIndex[TableField.MsxGroupId] = MsxGroupId.Index;
      m_toColumnIndex[TableField.SourceCid] = SourceCid.Index;
      m_toColumnIndex[TableField.Comment] = Comment.Index;

      m_toEssential[Mz.Index] = TableField.Mz;
      m_toEssential[DeltaMz.Index] = TableField.DeltaMz;
      m_toEssential[FormulaWithSpecies.Index] = TableField.FormulaWithSpecies;
      m_toEssential[Formula.Index] = TableField.Formula;
      m_toEssential[Species.Index] = TableField.Species;
      m_toEssential[ChargeState.Index] = TableField.ChargeState;
      m_toEssential[Polarity.Index] = TableField.Polarity;
      m_toEssential[Start.Index] = TableField.Start;
      m_toEssential[End.Index] = TableField.End;
      m_toEssential[Nce.Index] = TableField.Nce;
      m_toEssential[MsxGroupId.Index] = TableField.MsxGroupId;
      m_toEssential[SourceCid.Index] = TableField.SourceCid;
      m_toEssential[Comment.Index] = TableField.Comment;
      // Column index -1 is the row header. Mapping it to Unknown lets handlers look up any event
      // column index without a missing key; the header-click handler returns early on Unknown.
      m_toEssential[-1] = TableField.Unknown;

      m_rightCenter = (StringFormat)StringFormat.GenericTypographic.Clone( );
      m_rightCenter.LineAlignment = StringAlignment.Center;
      m_rightCenter.Alignment = StringAlignment.Far;

      // In the designer, Initialize is never called. An empty m_columns list keeps the Toolbox
      // setter and GetColumns from enumerating null.
      if( Designer.IsDesigning( this ) )
      {
        m_columns = new List<ITableColumnInfo>( );
      }

      SetAllowUserChanges( true );
    }

    internal ListView( TableRowModel defaultValues )
      : this( )
    {
      m_defaultValues = defaultValues;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// The image and string format are disposed only when managed disposal is requested. Fields are
    /// nulled so repeated disposal skips them.
    /// </summary>
    private void Cleanup( bool disposeAlsoManagedStuff )
    {
      if( disposeAlsoManagedStuff )
      {
        if( ( ToolStripMenuItemMinimize != null ) && ( ToolStripMenuItemMinimize.Image != null ) )
        {
          ToolStripMenuItemMinimize.Image.Dispose( );
          ToolStripMenuItemMinimize.Image = null;
        }

        if( m_toColumnIndex != null )
        {
          m_toColumnIndex.Clear( );
          m_toColumnIndex = null;
        }

        if( m_toColumn != null )
        {
          m_toColumn.Clear( );
          m_toColumn = null;
        }

        if( m_toEssential != null )
        {
          m_toEssential.Clear( );
          m_toEssential = null;
        }

        m_dataProvider = null;
        m_defaultValues = null;

        if( m_rightCenter != null )
        {
          m_rightCenter.Dispose( );
          m_rightCenter = null;
        }
        
        if ( m_columns != null )
        {
          m_columns.Clear( );
          m_columns = null;
        }

        // ClearFonts needs a non-null m_fonts, so it runs only inside this check.
        if ( m_fonts != null )
        {
          ClearFonts();
          m_fonts = null;
        }
      }
    }

    private void ClearFonts()
    {
      // Every cached font is disposed before the dictionary is emptied, so no font handle outlives
      // the cache.
      foreach( var font in m_fonts.Values )
        font.Dispose();
      m_fonts.Clear();
    }

    /// <summary>
    /// Called when the VisibleChanged property changes.
    /// </summary>
    /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
    protected override void OnVisibleChanged( EventArgs e )
    {
      // Cached decoration fonts are disposed while hidden. CellFormatting creates them again on
      // demand once cells are formatted.
      if( !Visible )
      {
        ClearFonts();
      }
      base.OnVisibleChanged( e );
    }
    #endregion

    #region Protected Methods

    /// <summary>
    /// Protected method for setting title of form.
    /// </summary>
    protected void SetFormTitle( )
    {
      // Without a parent there is no form to retitle.
      if( Parent != null )
      {
        Form form = null;
        try
        {
          form = ParentForm;
        }
        catch( Exception )
        {
        }
        if( form != null )
        {
          var infix = IsModified ? " (modified)" : "";
          form.Text = "Method editor — " + Title + infix;
        }
      }
    }
    #endregion

    #region Protected Properties

    /// <summary>
    /// Called when the parent changes; updates the title of the form.
    /// </summary>
    protected override void OnParentChanged( EventArgs e )
    {
      base.OnParentChanged( e );
      SetFormTitle( );
    }

    /// <summary>
    /// Gets the <see cref="TableGridView"/>
    /// </summary>
    protected TableGridView Table
    {
      get
      {
        return DataGridViewMain;
      }
    }
    
    #endregion

    #region Members

    /// <summary>
    /// Mapping between <see cref="TableField"/> and <see cref="DataGridViewColumn.Index"/>.
    /// </summary>
    internal Dictionary<TableField, Int32> ToColumnIndex
    {
      get
      {
        return m_toColumnIndex;
      }
    }

    /// <summary>
    /// Mapping between <see cref="TableField"/> and <see cref="DataGridViewColumn"/>.
    /// </summary>
    internal Dictionary<TableField, DataGridViewColumn> ToColumn
    {
      get
      {
        return m_toColumn;
      }
    }

    /// <summary>
    /// Mapping between <see cref="TableField"/> and <see cref="DataGridViewColumn.Index"/>.
    /// </summary>
    internal Dictionary<Int32, TableField> ToField
    {
      get
      {
        return m_toEssential;
      }
    }

    #endregion

    /// <summary>
    /// Gets or sets a toolbox which can be used to identify settings of global interests like e.g. locale.
    /// </summary>
    public Brimerel.MethodEditor.Link.Toolbox.IToolbox Toolbox
    {
      get
      {
        return m_toolbox;
      }

      set
      {
        m_toolbox = value;

        foreach( ITableColumnInfo columnInfo in m_columns )
        {
          var tableColumnHeaderInfo = columnInfo as ITableColumnHeaderInfo;
          
          // Only visible columns that carry header info receive the toolbox.
          if( ( m_visible & columnInfo.Column ) != 0 && ( tableColumnHeaderInfo != null ) )
          {
            tableColumnHeaderInfo.Toolbox = this.Toolbox;
          }
        }
      }
    }

    /// <summary>
    /// Initializes the view from <see cref="IColumnInfo"/> infos.
    /// </summary>
    /// <param name="list">A sequence of <see cref="IColumnInfo"/>.</param>
    public void Initialize( IList<IColumnInfo> list )
    {
      DataGridViewMain.ListView = this;

      // The capacity of twice the list length leaves room for the entries. Duplicate fields keep
      // the last info.
      Dictionary<TableField, IColumnInfo> lookup = new Dictionary<TableField, IColumnInfo>( 2 * list.Count );

      foreach( IColumnInfo info in list )
      {
        lookup[info.Field] = info;
      }

      m_columns = new List<ITableColumnInfo>( );

      foreach( DataGridViewColumn col in DataGridViewMain.Columns )
      {
        TableField field = ToField[col.Index];
        IColumnInfo info;

        // A column without info is hidden. A required column without info throws instead, so its
        // hiding is not kept.
        if( !lookup.TryGetValue( field, out info ) )
        {
          col.Visible = false;

          if( ( this.RequiredColumns & field ) != 0 )
          {
            throw new ArgumentException( "Column \"" + field + "\" lacks an initialization information." );
          }
        }
        else
        {
          col.HeaderText = info.GetTableColumnText( CultureInfo.CurrentCulture, TableColumnText.Header );
          col.ToolTipText = info.GetTableColumnText( CultureInfo.CurrentCulture, TableColumnText.ToolTip );

          TableGridViewCell cell = new TableGridViewCell( info.ValueType, info.GuiConverter, info.FormsEditor );
        
          // The template carries the value type, converter and editor for every cell of the
          // column.
          col.CellTemplate = cell; // this will apply guiConverter and editor to all cells in column

          TableColumnInfo columnInfo;

          // Formula and NCE columns use their own column-info types; all other columns use the
          // generic type.
          if( field == TableField.Formula )
          {
            columnInfo = new TableFormulaColumnInfo( col.Visible,
                                                     ( field & this.RequiredColumns ) != 0,
                                                     info.GetTableColumnText( CultureInfo.CurrentCulture, TableColumnText.Description ),
                                                     info.GetTableColumnText( CultureInfo.CurrentCulture, TableColumnText.ColumnName ),
                                                     col.HeaderText,
                                                     col.ToolTipText,
                                                     info.GetAcceptedHeaderNames( CultureInfo.CurrentCulture ),
                                                     col.Index,
                                                     col.DisplayIndex,
                                                     cell.ValueTypeConverter );
          }
          else if( field == TableField.Nce )
          {
            columnInfo = new TableFragmentationEnergyColumnInfo( col.Visible,
                                                     ( field & this.RequiredColumns ) != 0,
                                                     info.GetTableColumnText( CultureInfo.CurrentCulture, TableColumnText.Description ),
                                                     info.GetTableColumnText( CultureInfo.CurrentCulture, TableColumnText.ColumnName ),
                                                     col.HeaderText,
                                                     col.ToolTipText,
                                                     info.GetAcceptedHeaderNames( CultureInfo.CurrentCulture ),
                                                     col.Index,
                                                     col.DisplayIndex,
                                                     cell.ValueTypeConverter );
          }
          else
          {
            columnInfo = new TableColumnInfo( field,
                                              col.Visible,
                                              ( field & this.RequiredColumns ) != 0,
                                              info.GetTableColumnText( CultureInfo.CurrentCulture, TableColumnText.Description ),
                                              info.GetTableColumnText( CultureInfo.CurrentCulture, TableColumnText.ColumnName ),
                                              col.HeaderText,
                                              col.ToolTipText,
                                              info.GetAcceptedHeaderNames( CultureInfo.CurrentCulture ),
                                              col.Index,
                                              col.DisplayIndex,
                                              cell.ValueTypeConverter );
          }

          m_columns.Add( columnInfo );
        }
      }
    }

    /// <summary>
    /// Gets or sets the data provider.
    /// </summary>
    public ITableData DataProvider
    {
      get
      {
        return m_dataProvider;
      }

      set
      {
        // A null provider is replaced by a no-op one, so proxy calls never hit null.
        m_dataProvider = value ?? new DumbTableDataProvider( );
      }
    }
    
    /// <summary>
    /// Sets all all visible columns of the view. Any column not in the view parameter is hidden.
    /// </summary>
    /// <value>
    /// Required e.g. because GAPP-Tables are arranged differently than the globals list tables
    /// and both share the same component.
    /// </value>
    public TableField VisibleColumns
    {
      set
      {
        // The mask is remembered so that later Toolbox assignments reach only visible columns.
        m_visible = value;

        Mz.Visible = ( value & TableField.Mz ) != 0;
        DeltaMz.Visible = ( value & TableField.DeltaMz ) != 0;
        FormulaWithSpecies.Visible = ( value & TableField.FormulaWithSpecies ) != 0;
        Formula.Visible = ( value & TableField.Formula ) != 0;
        Species.Visible = ( value & TableField.Species ) != 0;
        ChargeState.Visible = ( value & TableField.ChargeState ) != 0;
        Polarity.Visible = ( value & TableField.Polarity ) != 0;
        Start.Visible = ( value & TableField.Start ) != 0;
        End.Visible = ( value & TableField.End ) != 0;
        Nce.Visible = ( value & TableField.Nce ) != 0;
        MsxGroupId.Visible = ( value & TableField.MsxGroupId ) != 0;
        SourceCid.Visible = ( value & TableField.SourceCid ) != 0;
        Comment.Visible = ( value & TableField.Comment ) != 0;

        SetFormTitle( );
      }
    }

    /// <summary>
    /// Required columns which must not be user-hidden.
    /// </summary>
    public TableField RequiredColumns
    {
      get
      {
        return m_required;
      }
      
      set
      {
        m_required = value;
      }
    }
    
    /// <summary>
    /// Specifies whether the user is permitted to add rows to the grid.
    /// </summary>
    public bool UserMayAddRows
    {
      get
      {
        return DataGridViewMain.AllowUserToAddRows;
      }
      
      set
      {
        DataGridViewMain.AllowUserToAddRows = value;
      }
    }
    
    /// <summary>
    /// Gets or sets the number of data rows.
    /// </summary>
    public int RowCount
    {
      get
      {
        return DataGridViewMain.RowCount;
      }
      
      set
      {
        // The selection-change inhibitor batches updates while rows are rebuilt.
        using( this.Table.GetSelectionChangeInhibitor( ).GetDelayedUpdate( ) )
        {
          int currentRow = DataGridViewMain.CurrentCellAddress.Y;
          // maxRow is the last valid index after resizing, and 0 when the new count is 0.
          int maxRow = Math.Max( 0, value - 1 );

          // Rows are cleared before the count is set, so cached row state is dropped and values
          // are requested again in virtual mode.
          DataGridViewMain.Rows.Clear( );
          DataGridViewMain.RowCount = value;

          // The current cell is moved only when it would fall past the new last row.
          if( currentRow >= 0 && currentRow > maxRow )
          {
            DataGridViewMain.CurrentCell = DataGridViewMain[Math.Max( 0, DataGridViewMain.CurrentCellAddress.X ), maxRow];
          }

          SetFormTitle( );
        }
      }
    }
    
    /// <summary>
    /// Clears all rows.
    /// </summary>
    public void Clear( )
    {
      // In editable mode the new-row line is switched off before clearing, then on again. The
      // count becomes 1, where that single row is the empty new row.
      if( Editable )
      {
        DataGridViewMain.AllowUserToAddRows = false;
        DataGridViewMain.RowCount = 0;
        DataGridViewMain.AllowUserToAddRows = true;
        DataGridViewMain.RowCount = 1;
      }
      else
      {
        DataGridViewMain.RowCount = 0;
      }

      SetFormTitle( );
    }

    /// <summary>
    /// Ensures that the current cell which is in editmode 
    /// is left with storing the new value.
    /// </summary>
    public void FinalizeEditing( )
    {
      DataGridViewMain.EndEdit( DataGridViewDataErrorContexts.LeaveControl );
      SetFormTitle( );
    }
    
    /// <summary>
    /// Gets the row with the activated editing.
    /// Returns -1 if there is no editing operation.
    /// </summary>
    public int EditingRow
    {
      get
      {
        return DataGridViewMain.IsCurrentCellInEditMode ? DataGridViewMain.CurrentCellAddress.Y : -1;
      }
    }
    
    /// <summary>
    /// Gets the row with the current focus.
    /// </summary>
    public int FocusRow
    {
      get
      {
        return DataGridViewMain.CurrentCellAddress.Y;
      }
    }

    /// <summary>
    /// Gets or sets whether the user is permitted to edit.
    /// </summary>
    public bool Editable
    {
      get
      {
        return !DataGridViewMain.ReadOnly;
      }

      set
      {
        SetAllowUserChanges( value );
      }
    }

    /// <summary>
    /// Returns the sequence of visible columns in visible order.
    /// </summary>
    public IEnumerable<ITableColumnInfo> GetVisibleColumns( )
    {
      // The visible order follows the user's current column arrangement.
      return GetColumns( ).Where( n => n.Visible ).OrderBy( n => n.VisibleIndex );
    }

    /// <summary>
    /// Returns the sequence of columns in original order but with visible index updated.
    /// </summary>
    public IEnumerable<ITableColumnInfo> GetColumns( )
    {
      foreach( ITableColumnInfo info in m_columns )
      {
        ( (TableColumnInfo)info ).VisibleIndex = DataGridViewMain.Columns[info.CoreIndex].DisplayIndex;
      }

      return m_columns;
    }
    
    /// <summary>
    /// Invalidates all rows in view in specified range.
    /// </summary>
    public void Invalidate( int startingRow, int endingRow )
    {
      int fromRow = 0;
      // The grid row count already includes the new row, so the upper bound is the last grid row.
      int toRow = RowCount - 1;

      // display part
      int displayFromRow = DataGridViewMain.Rows.GetFirstRow( DataGridViewElementStates.Displayed );
      int displayToRow = DataGridViewMain.Rows.GetLastRow( DataGridViewElementStates.Displayed );

      // When no row is displayed, both bounds stay at the full range.
      if( displayFromRow != -1 && displayToRow != -1 )
      {
        fromRow = Math.Max( fromRow, displayFromRow );
        toRow = Math.Min( toRow, displayToRow );
      }

      // cut off invalidation at display range
      startingRow = Math.Max( fromRow, startingRow );
      endingRow = Math.Min( toRow, endingRow );

      // If the requested range lies outside the displayed rows, startingRow exceeds endingRow and
      // nothing is invalidated.
      for( Int32 idx = startingRow; idx <= endingRow; idx++ )
      {
        DataGridViewMain.InvalidateRow( idx );
      }

      SetFormTitle( );
    }

    /// <summary>
    /// Invalidates all rows at the specified column.
    /// </summary>
    public void Invalidate( TableField column )
    {
      DataGridViewColumn col;

      if( m_toColumn.TryGetValue( column, out col ) )
      {
        DataGridViewMain.InvalidateColumn( col.Index );
      }
    }

    #region Proxy Pattern

    /// <summary>
    /// State the intention to save a work state of a table somewhere.
    /// </summary>
    /// <returns>true, indicates that any table registered has accepted the save.</returns>
    public bool Save( )
    {
      // Save always reports acceptance; nothing is stored here.
      return true;
    }

    /// <summary>
    /// Gets a cell value for the event of <see cref="DataGridView"/>.
    /// </summary>
    public object CellValueNeeded( int row, TableField column, out String warning )
    {
      return m_dataProvider.CellValueNeeded( row, column, out warning );
    }

    /// <summary>
    /// Sets a cell value for the event of <see cref="DataGridView"/>.
    /// </summary>
    public void CellValuePushed( int row, TableField column, object value )
    {
      // Editing a value in the sorted column can break the sort order, so the sort glyph and the
      // remembered sort column are reset before the value is stored.
      if( ( m_sortColumnIndex != -1 ) && ( ToColumnIndex[column] == m_sortColumnIndex ) )
      {
        ColumnSortHasFinished( );
      }

      // A zero mass delta is stored as null, so the cell reads as empty rather than 0.
      if( ( column == TableField.DeltaMz ) && ( value is decimal ) && ( (decimal)value == 0m ) )
      {
        value = null;
      }

      // A charge state of 0 is stored as null, like an empty cell.
      if( ( column == TableField.ChargeState ) && ( value is int ) && ( (int)value == 0 ) )
      {
        value = null;
      }

      m_dataProvider.CellValuePushed( row, column, value );
      SetFormTitle();
    }

    /// <summary>
    /// Gets a suggestion whether the next row has already been dirty.
    /// </summary>
    public bool GetRowDirtyState( bool proposedValue )
    {
      return m_dataProvider.GetRowDirtyState( proposedValue );
    }

    /// <summary>
    /// Indicates rows removed by the user.
    /// </summary>
    public void UserDeletedRows( ReadOnlyCollection<int> rows )
    {
      // If the current cell is on the last grid row, it moves one row up before the provider
      // deletes rows, so it does not stay on a row that is about to change. This is skipped when
      // only one row exists.
      if( DataGridViewMain.RowCount > 1 && DataGridViewMain.CurrentCell != null )
      {
        if( DataGridViewMain.CurrentCell.RowIndex == DataGridViewMain.RowCount - 1 )
        {
          DataGridViewMain.CurrentCell = DataGridViewMain[DataGridViewMain.CurrentCell.ColumnIndex, DataGridViewMain.RowCount - 2];
        }
      }

      m_dataProvider.UserDeletedRows( rows );
      SetFormTitle( );
    }

    /// <summary>
    /// Clean up all recent changes until last save.
    /// </summary>
    public void UndoUntilLastSave( )
    {
      // A pending edit and the sort glyph are cleared first, so the reverted data is not mixed
      // with an uncommitted value or shown under a stale sort.
      FinalizeEditing( );
      ColumnSortHasFinished( );
      m_dataProvider.UndoUntilLastSave( );
      SetFormTitle( );
    }

    /// <summary>
    /// ITableData.
    /// </summary>
    public void ToggleEditable( )
    {
      m_dataProvider.ToggleEditable();
    }

    #endregion

    #region File System IO

    /// <summary>
    /// Opens a file with specified filename and pushes the data into the set of available tables.
    /// </summary>
    public bool OpenFile( string filename )
    {
      // A pending edit is committed and the sort glyph reset before new data replaces the rows.
      FinalizeEditing( );
      ColumnSortHasFinished( );

      bool res = m_dataProvider.OpenFile( filename );
      SetFormTitle( );
      return res;
    }

    #endregion

    #region Operations

    /// <summary>
    /// Imports specified set of values.
    /// </summary>
    /// <returns>True, if import was successful.</returns>
    /// <remarks>This function will ask the user whether to affirm the import.</remarks>
    public bool Import( string filename, IList<Int32> rows, int currentCellRow, TableField currentCellColumn, CopyOperation operation, bool? reconcile )
    {
      // The previous cursor is restored in finally, even if the provider throws.
      Cursor save = Cursor;
      try
      {
        Cursor = Cursors.WaitCursor;

        FinalizeEditing( );
        ColumnSortHasFinished();
        bool res = m_dataProvider.Import( filename, rows, currentCellRow, currentCellColumn, operation, reconcile );
        SetFormTitle();
        return res;
      }
      finally
      {
        Cursor = save;
      }
    }

    /// <summary>
    /// Imports specified set of values.
    /// </summary>
    /// <remarks>This function will ask the user whether to affirm the import.</remarks>
    public void Import( IList<IRowData> data, IList<int> rows, int currentCellRow, TableField currentCellColumn, CopyOperation operation, bool reconcile )
    {
      Cursor save = Cursor;
      try
      {
        Cursor = Cursors.WaitCursor;

        FinalizeEditing( );
        ColumnSortHasFinished( );
        m_dataProvider.Import( data, rows, currentCellRow, currentCellColumn, operation, reconcile );
        SetFormTitle();
      }
      finally
      {
        Cursor = save;
      }
    }

    /// <summary>
    /// Gets the whole list.
    /// </summary>
    public IList<IRowData> GetData( )
    {
      return m_dataProvider.GetData( );
    }

    /// <summary>
    /// Checks whether specified filename can be opened.
    /// </summary>
    public bool CheckFile( string filename )
    {
      return m_dataProvider.CheckFile( filename );
    }

    /// <summary>
    /// Saves the file to the specified filename.
    /// </summary>
    public bool SaveFile( string filename )
    {
      Cursor save = Cursor;
      try
      {
        Cursor = Cursors.WaitCursor;

        // A pending cell edit is committed so it is included in the saved file.
        FinalizeEditing( );
        
        bool res = m_dataProvider.SaveFile( filename );
        SetFormTitle( );
        return res;
      }
      finally
      {
        Cursor = save;
      }
    }

    /// <summary>
    /// Exports some rows to the specified filename.
    /// </summary>
    /// <param name="filename">Name of file.</param>
    /// <param name="rows">Sequence of rows. If null, all available rows are exported.</param>
    /// <returns>true, if export has succeeded. false, otherwise.</returns>
    public bool Export( string filename, IEnumerable<Int32> rows )
    {
      Cursor save = Cursor;
      try
      {
        Cursor = Cursors.WaitCursor;

        // A pending cell edit is committed so it is included in the export.
        FinalizeEditing( );
        return m_dataProvider.Export( filename, rows );
      }
      finally
      {
        Cursor = save;
      }
    }

    /// <summary>
    /// Copies the specified rows to clipboard.
    /// </summary>
    public bool ClipboardCopy( IEnumerable<Int32> rows )
    {
      Cursor save = Cursor;
      try
      {
        Cursor = Cursors.WaitCursor;

        FinalizeEditing( );
        return m_dataProvider.ClipboardCopy( rows );
      }
      finally
      {
        Cursor = save;
      }
    }

    /// <summary>
    /// Pastes some rows from clipboard to the specified row. Existing cells are overwritten, destination is determinded by current cell and its row.
    /// </summary>
    public void ClipboardPaste( IList<Int32> rows, int currentCellRow, TableField currentCellColumn, CopyOperation operation )
    {
      Cursor save = Cursor;
      try
      {
        Cursor = Cursors.WaitCursor;

        // Unlike the import paths, a pending edit is not committed here and the sort state is not
        // reset.
        m_dataProvider.ClipboardPaste( rows, currentCellRow, currentCellColumn, operation );
        SetFormTitle();
      }
      finally
      {
        Cursor = save;
      }
    }
    
    /// <summary>
    /// Gets the title.
    /// </summary>
    public string Title
    {
      get
      {
        return m_dataProvider.Title;
      }
    }
    
    /// <summary>
    /// Gets the filename.
    /// </summary>
    public string Filename
    {
      get
      {
        return m_dataProvider.Filename;
      }
    }

    /// <summary>
    /// Gets the suffix.
    /// </summary>
    public string Suffix
    {
      get
      {
        return m_dataProvider.Suffix;
      }
    }

    /// <summary>
    /// Gets whether there are unsaved changes.
    /// </summary>
    public bool Dirty
    {
      get
      {
        return m_dataProvider.Dirty;
      }
    }

    /// <summary>
    /// Gets whether file has been modified.
    /// </summary>
    public bool IsModified
    {
      get
      {
        return m_dataProvider.IsModified;
      }
    }

    /// <summary>
    /// Gets the number of data rows.
    /// </summary>
    public Int32 DataRows
    {
      get
      {
        return m_dataProvider.DataRows;
      }
    }

    /// <summary>
    /// Sorts the list by the specified column. This column also becomes the first key for later sortings.
    /// </summary>
    /// <returns>true, if sorting has been done.</returns>
    /// <remarks>The list is sorted with a stable sorting algorithm. The reason for doing so, is to support GAPP tables a table
    /// which has a tamed UI compared to standard.</remarks>
    public bool Sort( TableField column, bool ascendenting, ref int row )
    {
      bool res = m_dataProvider.Sort( column, ascendenting, ref row );
      SetFormTitle( );
      return res;
    }

    /// <summary>
    /// Gets the maximum number of rows in a view.
    /// </summary>
    public int MaximumRowCount
    {
      get
      {
        return m_dataProvider.MaximumRowCount;
      }
    }

    /// <summary>
    /// Gets a decoration of a cell.
    /// </summary>
    public CellDecoration GetCellDecoration( int row, TableField column )
    {
      // Decoration is only available if the provider also implements ITableDecorator; null means
      // standard styling.
      var decorator = m_dataProvider as ITableDecorator;

      if( decorator != null )
      {
        return decorator.GetCellDecoration( row, column );
      }

      return null;
    }
    #endregion


    #region Event Handling

    private void DataGridViewMain_CellValueNeeded( object sender, DataGridViewCellValueEventArgs e )
    {
      String message;
      // The warning is dropped here; CellErrorTextNeeded fetches it separately.
      e.Value = CellValueNeeded( e.RowIndex, m_toEssential[e.ColumnIndex], out message );
    }

    private void DataGridViewMain_CellValuePushed( object sender, DataGridViewCellValueEventArgs e )
    {
      object value = e.Value;

      // The grid can push DBNull for an emptied cell; the provider receives plain null instead.
      if( value != null && value is DBNull )
      {
        value = null;
      }

      CellValuePushed( e.RowIndex, m_toEssential[e.ColumnIndex], value );
    }

    private void DataGridViewMain_CellErrorTextNeeded( object sender, DataGridViewCellErrorTextNeededEventArgs e )
    {
      string message;
      // The value is fetched only for its warning text, which becomes the cell's error text.
      CellValueNeeded( e.RowIndex, m_toEssential[e.ColumnIndex], out message );
      e.ErrorText = message;
    }

    private void DataGridViewMain_UserDeletedRows( object sender, UserDeletedRowsEventArgs e )
    {
      UserDeletedRows( e.ItemsToDelete );
    }

    private void PerformPaste( )
    {
      // The paste target is the current cell, and the column comes from its field.
      Point cell = DataGridViewMain.CurrentCellAddress;
      TableField column = m_toEssential[cell.X];
      var rows = new List<Int32>( );

      // Only fully selected rows are listed. An empty list leaves the target to the current cell.
      foreach( DataGridViewRow row in DataGridViewMain.SelectedRows )
      {
        rows.Add( row.Index );
      }

      ClipboardPaste( rows, cell.Y, column, CopyOperation.InsertOverwrite );
    }

    private void DataGridViewMain_PerformPaste( object sender, EventArgs e )
    {
      PerformPaste( );
    }

    private void ColumnSortHasFinished( )
    {
      if( m_sortColumnIndex != -1 )
      {
        // The glyph is reset through the field recorded for the sorted column index.
        ToColumn[m_toEssential[m_sortColumnIndex]].HeaderCell.SortGlyphDirection = SortOrder.None;
        m_sortColumnIndex = -1;
      }
    }

    private void DataGridViewMain_ColumnHeaderMouseClick( object sender, DataGridViewCellMouseEventArgs e )
    {
      if( e.Button != MouseButtons.Left )
      {
        return;
      }

      Point cell = DataGridViewMain.CurrentCellAddress;
      TableField column = m_toEssential[e.ColumnIndex];

      // Unknown columns cannot be sorted and are ignored.
      if( column == TableField.Unknown )
      {
        // Duplex Columns
        return;
      }

      DataGridViewColumn dataGridViewColumn = m_toColumn[column];
      
      // A click on a new column always starts ascending, and a repeated click on the same column
      // flips the direction. This must be read before ColumnSortHasFinished resets
      // m_sortColumnIndex to -1.
      m_sortAscendenting = ( m_sortColumnIndex != dataGridViewColumn.Index ) ? true : !m_sortAscendenting;

      ColumnSortHasFinished( );
      m_sortColumnIndex = dataGridViewColumn.Index;
      dataGridViewColumn.HeaderCell.SortGlyphDirection = m_sortAscendenting ? SortOrder.Ascending : SortOrder.Descending;
      var focusedRow = cell.Y;

      // A pending edit is committed before sorting, so it belongs to its row and moves with it.
      // Sort updates focusedRow to the row's new position.
      FinalizeEditing( );
      var sorted = Sort( column, m_sortAscendenting, ref focusedRow );

      DataGridViewMain.ClearSelection( );

      // The focus is restored only when a cell was current and the provider returned a valid row.
      if( ( cell.X >= 0 ) && ( focusedRow >= 0 ) )
      {
        DataGridViewMain.CurrentCell = DataGridViewMain[cell.X, focusedRow];
      }

      if( sorted )
      {
        DataGridViewMain.Invalidate( );
      }
    }

    private void DataGridViewMain_CellPainting( object sender, DataGridViewCellPaintingEventArgs e )
    {
      // Column index -1 with a valid row is the row header. It shows the 1-based row number,
      // right-aligned and vertically centred.
      if( ( e.ColumnIndex == -1 ) && ( e.RowIndex >= 0 ) && ( m_rightCenter != null ) )
      {
        e.PaintBackground( e.ClipBounds, true );
        using( Brush textBrush = new SolidBrush( e.CellStyle.ForeColor ) )
        {
          string index = ( e.RowIndex + 1 ).ToString( NumberFormatInfo.CurrentInfo );
          Rectangle bounds = e.CellBounds;

          // The text area is narrowed by the right padding and the right border width, where
          // double borders take 2 px and others 1 px. A further 4 px margin follows, clamped at 0
          // so narrow headers do not get a negative width.
          bounds.Width = bounds.Width - e.CellStyle.Padding.Right;

          switch( e.AdvancedBorderStyle.Right )
          {
            case DataGridViewAdvancedCellBorderStyle.InsetDouble:
            case DataGridViewAdvancedCellBorderStyle.OutsetDouble:
              bounds.Width -= 2;
              break;

            case DataGridViewAdvancedCellBorderStyle.NotSet:
            case DataGridViewAdvancedCellBorderStyle.None:
              break;

            default:
              bounds.Width -= 1;
              break;
          }

          bounds.Width -= 4;
          bounds.Width = Math.Max( 0, bounds.Width );
          e.Graphics.DrawString( index, e.CellStyle.Font, textBrush, bounds, m_rightCenter );
        }

        e.PaintContent( e.ClipBounds );
        // Handled stops the default header painting, which would draw over the number.
        e.Handled = true;
      }
    }

    private Dictionary<FontInfoCacheElement, Font> m_fonts = new Dictionary<FontInfoCacheElement, Font>( );

    private void DataGridViewMain_CellFormatting( object sender, DataGridViewCellFormattingEventArgs e )
    {
      // Header cells have a negative index and get no decoration.
      if( ( e.ColumnIndex < 0 ) || ( e.RowIndex < 0 ) )
      {
        return;
      }

      CellDecoration decoration = GetCellDecoration( e.RowIndex, m_toEssential[e.ColumnIndex] );

      if( decoration != null && !decoration.IsStandard )
      {
        DataGridViewCellStyle style = e.CellStyle;

        // An empty decoration colour keeps the grid's own colour for that property.
        style.ForeColor = ( decoration.Foreground.IsEmpty ) ? style.ForeColor : decoration.Foreground;
        style.BackColor = ( decoration.Background.IsEmpty ) ? style.BackColor : decoration.Background;
        style.SelectionForeColor = ( decoration.ForegroundSelection.IsEmpty ) ? style.SelectionForeColor : decoration.ForegroundSelection;
        style.SelectionBackColor = ( decoration.BackgroundSelection.IsEmpty ) ? style.SelectionBackColor : decoration.BackgroundSelection;

        if( decoration.FontStyle != null )
        {
          // The cache key is family name, size in points and style. Because the base font is taken
          // from the current style, the same decoration on differently sized cells yields separate
          // entries.
          FontInfoCacheElement fontStyleCacheElement = new FontInfoCacheElement( style.Font.FontFamily.Name, style.Font.SizeInPoints, decoration.FontStyle.Value );
          Font font;

          if( !m_fonts.TryGetValue( fontStyleCacheElement, out font ) )
          {
            font = new Font( style.Font, decoration.FontStyle.Value );
            // The entry is stored under a key built from the created font, so later lookups hit
            // only if that key equals the lookup key. Otherwise a new Font is created on every
            // format.
            m_fonts[new FontInfoCacheElement( font )] = font;
          }
          // Cached fonts stay owned by m_fonts and are disposed in ClearFonts. The cell style only
          // borrows them.
          style.Font = font;
        }
      }
    }

    /// <summary>
    /// Sets whether user changes are allowed, overwriting property setting
    /// </summary>
    /// <param name="allowUserChanges">Flag whether to allow user changes</param>
    /// <remarks>
    /// The underlying dataGridViewMain.ReadOnly and dataGridViewMain.AllowUserToAddRows 
    /// properties are not available during data requests, but we need to determine
    /// whether column is read-only (for duplex columns).
    /// </remarks>
    private void SetAllowUserChanges( bool allowUserChanges )
    {
      if( allowUserChanges != m_allowUserChanges )
      {
        m_allowUserChanges = allowUserChanges;

        DataGridViewMain.AllowUserToAddRows = m_allowUserChanges;
        DataGridViewMain.AllowUserToDeleteRows = m_allowUserChanges;
        DataGridViewMain.ReadOnly = !m_allowUserChanges;
      }
    }

    private void ToolStripMenuItemAllowModification_Click( object sender, EventArgs e )
    {
      ToggleEditable( );
    }

    private void ToolStripMenuItemUndoUntilLastSave_Click( object sender, EventArgs e )
    {
      UndoUntilLastSave( );
    }

    private void ToolStripMenuItemCopy_Click( object sender, EventArgs e )
    {
      int selectedCells = DataGridViewMain.GetCellCount( DataGridViewElementStates.Selected );
      bool editMode = DataGridViewMain.IsCurrentCellInEditMode;

      // With every cell selected, null is passed to copy all rows.
      if( DataGridViewMain.AreAllCellsSelected( false ) )
      {
        ClipboardCopy( null );
      }
      else if( selectedCells == 1 )
      {
        // While a single cell is being edited, only the editor's selected text is copied, or its
        // whole text if nothing is selected. The grid's clipboard content is not used then.
        if( editMode )
        {
          TableGridViewEditingControl editControl = DataGridViewMain.EditingControl as TableGridViewEditingControl;
          string selectedText = null;

          if( editControl != null )
          {
            selectedText = editControl.SelectedText;

            // An empty selection falls back to the full editor text.
            if( string.IsNullOrEmpty( selectedText ) )
            {
              selectedText = editControl.Text;
            }
          }

          if( ( selectedText == null ) && ( DataGridViewMain.EditingControl != null ) )
          {
            selectedText = DataGridViewMain.EditingControl.Text;
          }

          if( selectedText != null )
          {
            try
            {
              // The clipboard can be locked by another process; any failure is reported to the
              // user and not rethrown.
              System.Windows.Clipboard.Clear( );
              System.Windows.Clipboard.SetText( selectedText );
            }

            catch( Exception x )
            {
              MessageBox.Show( x.Message, @"Error copying data to clipboard", MessageBoxButtons.OK, MessageBoxIcon.Error );
            }

            return;
          }
        }

        // Otherwise a single selected cell is copied as the grid's text format.
        DataObject source = DataGridViewMain.GetClipboardContent( );

        if( ( source != null ) && ( source.ContainsText( ) ) )
        {
          string s = source.GetText( );

          try
          {
            System.Windows.Clipboard.Clear( );
            System.Windows.Clipboard.SetText( s );
          }

          catch( Exception x )
          {
            MessageBox.Show( x.Message, @"Error copying data to clipboard", MessageBoxButtons.OK, MessageBoxIcon.Error );
          }
        }
      }
      else
      {
        // With several cells selected, only fully selected rows are copied.
        var rows = new List<Int32>( );

        foreach( DataGridViewRow row in DataGridViewMain.SelectedRows )
        {
          rows.Add( row.Index );
        }

        ClipboardCopy( rows );
      }
    }

    private void ToolStripMenuItemReplaceByClipboard_Click( object sender, EventArgs e )
    {
      using( this.Table.GetSelectionChangeInhibitor( ).GetDelayedUpdate( ) )
      {
        int selectedCells = DataGridViewMain.GetCellCount( DataGridViewElementStates.Selected );
        bool editMode = DataGridViewMain.IsCurrentCellInEditMode;

        // The in-editor paste path applies only when exactly one cell is selected and in edit
        // mode.
        if( ( selectedCells == 1 ) && editMode )
        {
          // affirm that paste in editmode is special compared to active sheets of MsExcel
          System.Windows.IDataObject dataObject = System.Windows.Clipboard.GetDataObject( );
          string content = null;

          // Text containing a tab or newline is multi-cell data. It falls through to the grid-wide
          // paste instead of being inserted into the single cell being edited.
          if( dataObject.GetDataPresent( DataFormats.UnicodeText, true ) )
          {
            content = (string)dataObject.GetData( DataFormats.UnicodeText, true );

            if( ( content.IndexOfAny( new char[] { '\t', '\n' } ) ) >= 0 )
            {
              content = null;
            }
          }

          if( content != null )
          {
            TableGridViewEditingControl edit = DataGridViewMain.EditingControl as TableGridViewEditingControl;

            if( edit != null )
            {
              // Replacing SelectedText inserts at the caret, or overwrites the selection within
              // the editor, instead of replacing the whole cell.
              edit.SelectedText = content;
              return;
            }
            else if( DataGridViewMain.EditingControl != null )
            {
              DataGridViewMain.EditingControl.Text = content;
              return;
            }
          }
        }

        PerformPaste( );
      }
    }

    private void ToolStripMenuItemImport_Click( object sender, EventArgs e )
    {
      FinalizeEditing( );
      ColumnSortHasFinished( );

      OpenFileDialog dlg = new OpenFileDialog( );

      dlg.Title = "Select the source of the " + Title + " data";
      dlg.DefaultExt = this.Suffix;
      dlg.Filter = "Internal " + Title + " data files (*." + this.Suffix + ")|*." + this.Suffix + "|CSV files (*.csv, *.txt)|*.csv;*.txt|all files|*";
      // FilterIndex is 1-based, so 2 preselects the CSV entry.
      dlg.FilterIndex = 2;
      dlg.RestoreDirectory = true;
      dlg.SupportMultiDottedExtensions = true;
      dlg.FileOk += new CancelEventHandler( this.Import_FileOk );

      if( dlg.ShowDialog( this ) == DialogResult.OK )
      {
        int row = 0;
        DataGridViewColumn firstCol = DataGridViewMain.Columns.GetFirstColumn( DataGridViewElementStates.Visible );
        TableField field = m_toEssential[firstCol.Index];

        // Reading the current cell may throw; the import then falls back to row 0 and the first
        // visible column.
        try
        {
          Point cell = DataGridViewMain.CurrentCellAddress;

          if( ( cell.X >= 0 ) && ( cell.Y >= 0 ) )
          {
            // The insertion row is clamped to DataRows. For example, with 5 data rows, a current
            // cell on the new row at index 5 stays 5, which is one past the last data row.
            row = Math.Min( cell.Y, this.DataRows );
            field = m_toEssential[cell.X];
          }
        }
        catch
        {
        }

        // With every cell selected, null rows is passed to the provider instead of an explicit row
        // list.
        if( DataGridViewMain.AreAllCellsSelected( false ) )
        {
          Import( dlg.FileName, null, row, field, CopyOperation.InsertOverwrite, null );
        }
        else
        {
          var rows = new List<Int32>( );

          foreach( DataGridViewRow r in DataGridViewMain.SelectedRows )
          {
            rows.Add( r.Index );
          }

          Import( dlg.FileName, rows, row, field, CopyOperation.InsertOverwrite, null );
        }
      }
    }

    private void Import_FileOk( object sender, CancelEventArgs e )
    {
      OpenFileDialog dlg = sender as OpenFileDialog;

      if( dlg == null )
      {
        e.Cancel = true;
      }
      else
      {
        // Cancelling FileOk keeps the dialog open when the provider rejects the chosen file.
        e.Cancel = !CheckFile( dlg.FileName );
      }
    }

    /// <summary>
    /// Exports the specified rows to a file specified by a user.
    /// </summary>
    /// <param name="list">List of rows. If row is <code>null</code> or is empty, all rows are exported.</param>
    /// <returns>True, if export has succeeded, and false, if user has cancelled the action.</returns>
    private bool Export( IEnumerable<Int32> list )
    {
      SaveFileDialog dlg = new SaveFileDialog( );

      dlg.Title = "Select the destination of the " + Title + " data";
      dlg.DefaultExt = Suffix;
      dlg.CheckPathExists = true;
      var listSeparator = ClipboardAccess.GetListSeparator(System.Globalization.CultureInfo.CurrentCulture);
      String nameToSeparator;

      // The filter label names the current culture's list separator. A separator not listed here
      // is shown as the character itself.
      switch (listSeparator)
      {
        case ';':
          nameToSeparator = "semicolon";
          break;
        case ':':
          nameToSeparator = "colon";
          break;
        case '.':
          nameToSeparator = "point";
          break;
        case ',':
          nameToSeparator = "comma";
          break;
        default:
          nameToSeparator = new string(listSeparator, 1);
          break;
      }

      dlg.Filter = @"Internal " + Title + " data files (*." + this.Suffix + @")|*." + this.Suffix + @"|" +
        nameToSeparator + @"-separated files|*.CSV|tabulator-separated files|*.txt" ?? "";
      // FilterIndex 2 preselects the list-separator CSV entry.
      dlg.FilterIndex = 2;
      dlg.RestoreDirectory = true;
      dlg.SupportMultiDottedExtensions = true;

      if( dlg.ShowDialog( this ) != DialogResult.OK )
      {
        return false;
      }

      return Export( dlg.FileName, list );
    }

    private void ToolStripMenuItemExport_Click( object sender, EventArgs e )
    {
      Export( null );
    }

    private void ToolStripMenuItemExportSelected_Click( object sender, EventArgs e )
    {
      if( DataGridViewMain.AreAllCellsSelected( false ) )
      {
        Export( null );
      }
      else
      {
        var rows = new List<Int32>( );

        foreach( DataGridViewRow r in DataGridViewMain.SelectedRows )
        {
          rows.Add( r.Index );
        }

        Export( rows );
      }
    }

    private void ToolStripMenuItemExit_Click( object sender, EventArgs e )
    {
      // Closing is only requested when the provider implements IClosingHost; otherwise the menu
      // item does nothing.
      IClosingHost data = m_dataProvider as IClosingHost;

      if(data != null)
      {
        data.RequestClose( );
      }
    }

    private void ToolStripMenuItemFile_DropDownOpening( object sender, EventArgs e )
    {
      // Export needs data rows, and export-selected needs at least one fully selected row.
      ToolStripMenuItemExport.Enabled = DataRows > 0;
      ToolStripMenuItemExportSelected.Enabled = DataGridViewMain.SelectedRows.Count > 0;
    }

    private void ToolStripMenuItemHelp_Click( object sender, EventArgs e )
    {
      // Help is sent to the hosting form; without a form, nothing happens.
      Form form = this.FindForm( );

      if( form != null )
      {
        // Size must carry the marshalled size of the struct, which the receiver of WM_HELP reads
        // from its first field.
        var helpInfo = new HelpInfo
        {
          ContextType = HelpInfo.Context.General,
          Size = (UInt32)Marshal.SizeOf( typeof( HelpInfo ) )
        };
        // The HelpInfo struct is pinned so its address stays fixed while the window handles
        // WM_HELP. SendMessage returns only after the message is processed, so the handle is freed
        // right after.
        GCHandle gch = GCHandle.Alloc( helpInfo, GCHandleType.Pinned );
        try
        {
          SendMessage( form.Handle, WM_HELP, IntPtr.Zero, gch.AddrOfPinnedObject( ) );
        }
        finally
        {
          gch.Free( );
        }
      }
    }

    [DllImport( "user32.dll" )]
    private static extern bool SendMessage( IntPtr hWnd, Int32 Msg, IntPtr wParam, IntPtr lParam );

    private const Int32 WM_HELP = 0x0053;

    /// <summary>
    /// When keyboard or in-grid editing enters the new row at the bottom, the next current cell is
    /// redirected. In-grid editing moves to the row above in the same column; keyboard entry goes
    /// to the Mz column of the new row. Nothing happens if Mz is hidden or the grid is read-only.
    /// </summary>
    private void DataGridViewMain_RowEnter( object sender, DataGridViewCellEventArgs e )
    {
      if( DataGridViewMain.RowCount == ( e.RowIndex + 1 ) && this.Editable )
      {
        if( DataGridViewMain.InKeyHandling || DataGridViewMain.InUiEditing )
        {
          if( DataGridViewMain.Rows[e.RowIndex].IsNewRow && this.Mz.Visible )
          {
            if( DataGridViewMain.InUiEditing )
            {
              DataGridViewMain.NewCurrentCell = DataGridViewMain[DataGridViewMain.CurrentUiEditingCell.ColumnIndex, Math.Max( e.RowIndex - 1, 0 )] as TableGridViewCell;
            }
            else
            {
              DataGridViewMain.NewCurrentCell = DataGridViewMain[Mz.Index, e.RowIndex] as TableGridViewCell;
            }
          }
        }
      }
    }
    #endregion

    #region Members

    /// <summary>
    /// Toolbox used to communicate with Brimerel.MethodEditor.
    /// </summary>
    private IToolbox m_toolbox;

    /// <summary>
    /// Columns already visible.
    /// </summary>
    private TableField m_visible;

    /// <summary>
    /// Columns which must not be hidden by the user.
    /// </summary>
    private TableField m_required;

    /// <summary>
    /// Default values
    /// </summary>
    /// <remarks>The only purpose is to hold a reference to the underlying table to prohibit
    /// the garbage collector to free it.</remarks>
    internal TableRowModel m_defaultValues;

    /// <summary>
    /// Mapping between <see cref="TableField"/> and <see cref="DataGridViewColumn.Index"/>.
    /// </summary>
    private Dictionary<TableField, Int32> m_toColumnIndex = new Dictionary<TableField, Int32>( 23 );

    /// <summary>
    /// Mapping between <see cref="TableField"/> and <see cref="DataGridViewColumn"/>.
    /// </summary>
    private Dictionary<TableField, DataGridViewColumn> m_toColumn = new Dictionary<TableField, DataGridViewColumn>( 23 );

    /// <summary>
    /// Mapping between <see cref="TableField"/> and <see cref="DataGridViewColumn.Index"/>.
    /// </summary>
    private Dictionary<Int32, TableField> m_toEssential = new Dictionary<Int32, TableField>( 23 );

    /// <summary>
    /// The no-op provider starts in place, so calls before DataProvider is set do not hit null.
    /// </summary>
    private ITableData m_dataProvider = new DumbTableDataProvider( );

    /// <summary>
    /// -1 means no column is currently sorted.
    /// </summary>
    private Int32 m_sortColumnIndex = -1;
    private bool m_sortAscendenting = true;

    private bool m_allowUserChanges = true;

    private StringFormat m_rightCenter;
    private List<ITableColumnInfo> m_columns;
    
    #endregion
  }
}
