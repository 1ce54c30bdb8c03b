/*
 * Wraps a signalling list of table rows together with the table's name, required and essential
 * field sets, id, filename, instance data and default row values, and forwards every list
 * operation to that inner list. A handler attached in the constructor marks the table dirty
 * whenever the inner list reports added, removed or updated rows, and it raises the separate
 * IChanged event on every notification. Equality compares the field sets and row counts first. It
 * then sorts copies of both row arrays with a TableRowComparer and compares them pair by pair, so
 * row order does not matter. CopyTo rebuilds a target table's rows inside the target's delayed
 * update and then copies the dirty flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Brimerel.MethodEditor.Framework.Editor.Helper;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Framework.Implementation.Tables
{
	/// <summary>
	/// Defines a method instrument parts parameter table (model).
	/// </summary>
	internal class TableModel : ISignallingList<TableRowModel>, IDelayedUpdate, IEquatable<TableModel>,
		ICopyTo<TableModel>, IChanged, IDisposable
	{
		private string m_name;
		private TableField m_required;
		private TableField m_essential;
		private ISignallingList<TableRowModel> m_rows = new SignallingList<TableRowModel>();
		private string m_id = "";
		private string m_filename = "";
		private bool m_dirty;
		private InstanceData m_instanceData;
		private TableRowModel m_defaultValues;

		internal TableModel(string name, TableField required, TableField essential, InstanceData instanceData)
		{
			m_name = name;
			m_required = required;
			m_essential = essential;
			m_instanceData = instanceData;
			// This subscription keeps Dirty and the IChanged event in step with the rows;
			// Dispose(true) removes it again.
			m_rows.Changed += TableModel_Changed;
		}

		~TableModel()
		{
			Dispose( false );
		}

		/// <summary>
		/// Only the explicit Dispose path touches m_rows, because the finalizer passes false and so
		/// does nothing. After disposal m_rows is null, so any later list call on this table throws
		/// a NullReferenceException.
		/// </summary>
		protected virtual void Dispose( bool disposeAlsoManagedStuff )
		{
			if( disposeAlsoManagedStuff && m_rows != null )
			{
				m_rows.Changed -= TableModel_Changed;
				m_rows.Clear();
				m_rows = null;
			}
		}

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		/// <copydoc cref="ISignallingList&lt;TableRowModel&gt;.Changed" />
		private void TableModel_Changed( object sender, ISignallingListEventArgs<TableRowModel> e )
		{
			// Dirty is only ever set to true here. A notification with no added, removed or
			// updated rows leaves it unchanged but still fires IChanged.
			if( e.Added.Count > 0 || e.Removed.Count > 0 || e.Updated.Count > 0 )
				Dirty = true;
			var handler = IChangedChanged;
			if( handler != null )
			{
				handler( this, EventArgs.Empty );
			}
		}

		internal TableRowModel NewRow()
		{
			// A new row takes this table's current field sets and default values, so a later
			// change to DefaultValues affects only rows created after it.
			return new TableRowModel( Required, Essential, DefaultValues, m_instanceData );
		}

		internal TableField Required
		{ get { return m_required; } }

		internal TableField Essential
		{ get { return m_essential; } }

		internal string Id
		{
			get { return m_id; }
			set { m_id = value ?? ""; }
		}

		internal string Filename
		{
			get { return m_filename; }
			set { m_filename = value ?? ""; }
		}

		internal TableRowModel DefaultValues
		{
			get { return m_defaultValues; }
			set { m_defaultValues = value; }
		}

		#region ISignallingList - Implementation

		public void AddRange( IEnumerable<TableRowModel> items )
		{
			m_rows.AddRange( items );
		}

		public void RemoveRange( IEnumerable<TableRowModel> items )
		{
			m_rows.RemoveRange( items );
		}

		/// <summary>
		/// Handlers attach directly to the inner list's event rather than to this object.
		/// </summary>
		public event SignallingListEventHandler<TableRowModel> Changed
		{
			add { m_rows.Changed += value; }
			remove { m_rows.Changed -= value; }
		}

		public ISignallingList<U> ToType<U>() where U : class
		{
			return m_rows.ToType<U>();
		}

		public void InsertRangeAt( IEnumerable<TableRowModel> items, int position )
		{
			m_rows.InsertRangeAt( items, position );
		}

		public void Rearrange( int[] indices )
		{
			m_rows.Rearrange( indices );
		}

		public int IndexOf( TableRowModel item )
		{
			return m_rows.IndexOf( item );
		}

		public void Insert( int index, TableRowModel item )
		{
			m_rows.Insert( index, item );
		}

		public void RemoveAt( int index )
		{
			m_rows.RemoveAt( index );
		}

		public TableRowModel this[int index]
		{
			get
			{
				return m_rows[index];
			}
			set
			{
				m_rows[index] = value;
			}
		}

		public void Add( TableRowModel item )
		{
			m_rows.Add( item );
		}

		public void Clear()
		{
			m_rows.Clear();
		}

		public bool Contains( TableRowModel item )
		{
			return m_rows.Contains( item );
		}

		public void CopyTo( TableRowModel[] array, int arrayIndex )
		{
			m_rows.CopyTo( array, arrayIndex );
		}

		public int Count
		{
			get { return m_rows.Count; }
		}

		public bool IsReadOnly
		{
			get { return m_rows.IsReadOnly; }
		}

		public bool Remove( TableRowModel item )
		{
			return m_rows.Remove( item );
		}

		public IEnumerator<TableRowModel> GetEnumerator()
		{
			return m_rows.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return m_rows.GetEnumerator();
		}

		#endregion

		/// <summary>
		/// The same comparer, built from order, is used both for sorting and for the pairwise
		/// check. For example, tables with rows {A,B} and {B,A} compare equal because both sorted
		/// arrays become {A,B}.
		/// </summary>
		public bool Equals( TableModel other, TableField order )
		{
			if( other == null )
				return false;

			if( other.Required != Required || other.Essential != Essential || other.m_rows.Count != m_rows.Count )
				return false;

			if( m_rows.Count == 0 )
				return true;

			var comparer = new TableRowComparer( order, true );
			var rows = m_rows.ToArray();
			var otherrows = other.m_rows.ToArray();

			Array.Sort( rows, comparer );
			Array.Sort( otherrows, comparer );

			for( int i = 0; i < rows.Length; i++ )
				if( comparer.Compare( rows[i], otherrows[i] ) != 0 )
					return false;

			return true;
		}

		public bool Equals( TableModel other )
		{
			if( other == null )
				return false;

			if( other.Required != Required || other.Essential != Essential || other.m_rows.Count != m_rows.Count )
				return false;

			if( m_rows.Count == 0 )
				return true;

			// This does the same as the overload above, with order fixed at 0.
			var comparer = new TableRowComparer( 0, true );
			var rows = m_rows.ToArray();
			var otherrows = other.m_rows.ToArray();

			Array.Sort( rows, comparer );
			Array.Sort( otherrows, comparer );

			for( int i = 0; i < rows.Length; i++ )
				if( comparer.Compare( rows[i], otherrows[i] ) != 0 )
					return false;

			return true;
		}

		public override bool Equals( object obj )
		{
			return this.Equals( obj as TableModel );
		}

		/// <summary>
		/// Only Essential is hashed, which agrees with Equals because equal tables always have
		/// equal Essential values.
		/// </summary>
		public override int GetHashCode()
		{
			return this.Essential.GetHashCode();
		}

		internal bool Dirty
		{
			get { return m_dirty; }
			set { m_dirty = value; }
		}


		public void CopyTo( TableModel o, IEnumerable<int> rows )
		{
			if( o == null )
				throw new ArgumentException( "Invalid target type" );

			// A target with a null name or zero field sets counts as blank and takes this table's
			// configuration. A differing non-blank value throws instead.
			if( (o.m_name != null && o.m_name != m_name) ||
				(o.Essential != 0 && o.Essential != Essential) ||
				(o.Required != 0 && o.Required != Required) )
				throw new ArgumentException( "Invalid target configuration" );

			var c = Count;

			// Determine which rows to copy...
			var cr = new bool[c];

			// Copy all rows if none are specified...
			if( rows == null )
				for( int i = 0; i < c; i++ )
					cr[ i ] = true;

			// Copy only those rows specified...
			else
			{
				// Indices outside 0..Count-1 are ignored, and duplicates set the same flag again,
				// so each row is copied at most once and in source order. For example, {5, 1, 1}
				// with Count 3 copies only row 1.
				foreach( var i in rows )
					if( i >= 0 && i < c )
						cr[ i ] = true;
			}

			// Dirty is assigned after this scope closes, so the target ends with the source's flag
			// even though the Clear and Add calls pass through the target's change handler, which
			// can set Dirty to true.
			using( o.GetDelayedUpdate() )
			{
				o.m_instanceData = m_instanceData;
				o.m_name = m_name;
				o.m_essential = Essential;
				o.m_required = Required;
				o.m_filename = Filename;

				o.Clear();

				for( int i = 0; i < c; i++ )
				{
					if( cr[ i ] )
					{
						var row = m_rows[ i ];
						// NewRow runs on the source, so each copy starts from the source's field
						// sets and default values before row.CopyTo fills it.
						var orow = NewRow();
						row.CopyTo( orow );
						o.Add( orow );
					}
				}
			}

			// Stuff outside the delayed update is status related...
			o.Dirty = Dirty;
		}

		public void CopyTo( TableModel o )
		{
			CopyTo( o, null );
		}

		#region IDelayedUpdate

		[System.ComponentModel.Browsable( false )]
		public IDisposable GetDelayedUpdate()
		{
			return m_rows.GetDelayedUpdate();
		}

		#endregion

		#region IChanged

		/// <summary>
		/// This event is kept apart from the list's Changed event; the explicit IChanged.Changed
		/// maps here, and TableModel_Changed raises it.
		/// </summary>
		private event EventHandler IChangedChanged;

		event EventHandler IChanged.Changed
		{
			add { IChangedChanged += value; }
			remove { IChangedChanged -= value; }
		}

		#endregion
	}
}
