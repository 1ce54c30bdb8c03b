/*
 * Splits the rows of the presenter's table model into groups by positive MsxGroupId and keeps two
 * maps, one from each row and one from each id to its group, plus the set of groups that fail
 * their check against instrument limits. Assigning Toolbox, which the constructor does, subscribes
 * to the instrument values' isolation-window and group-maximum events and to the model's Changed
 * event, then runs a full rebuild. Large model changes cause a full rebuild, while small ones
 * patch only the affected groups; instrument changes re-check every group against the updated
 * GroupCheckInfo. Listeners learn of results through StateChanged, which a full rebuild always
 * raises and the other paths raise only when some group's ok state flips.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Brimerel.MethodEditor.Framework.Implementation.Tables;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Presenter
{
    /// <summary>
    /// Analyzes the groups of a Table on PrecursorMz.
    /// </summary>
    /// <remarks>
    /// Takes <see cref="TableModel.Essential"/> into account to decide how rows are sorted within a group.
    /// </remarks>
    internal class MsxGroupIdAnalyzer : IDisposable
    {
        /// <summary>
        /// CheckInfo is built before the toolbox is assigned and reads presenter.Toolbox itself, so
        /// the presenter must already have a toolbox; the Toolbox assignment comes last because it
        /// subscribes to events and runs the first full analysis, which needs the collections
        /// created above.
        /// </summary>
        internal MsxGroupIdAnalyzer(TablePresenter presenter)
        {
          m_presenter = presenter;
          m_critical = new HashSet<MsxGroupInfo>();
          m_rowToGroup = new Dictionary<TableRowModel, MsxGroupInfo>();
          m_idToGroup = new Dictionary<int, MsxGroupInfo>();
          CheckInfo = new GroupCheckInfo(presenter);

          Toolbox = presenter.Toolbox;
        }

        /// <summary>
        /// Only marks the instance disposed; the maps and event subscriptions are left alone when
        /// called from finalization.
        /// </summary>
        ~MsxGroupIdAnalyzer()
        {
          Dispose(false);
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        protected void Dispose(bool disposeEvenManagedStuff)
        {
          // Atomically switches the flag from 0 to 1 so any later call, from Dispose or the
          // finalizer, does nothing. Setting it first also makes the Model_Changed call triggered
          // by Toolbox = null below return at once, before it would touch the collections being
          // cleared.
          if (Interlocked.Exchange(ref m_disposed, 1) != 0)
          {
            return; // already disposed.
          }

          if (disposeEvenManagedStuff)
          {
            // Dispose your managed stuff here.
            if (null != m_critical)
            {
              m_critical.Clear();
              m_critical = null;
            }

            Toolbox = null; // stop listening - can't set to null in any other way, since the getter is costly.

            if (null != m_rowToGroup)
            {
              m_rowToGroup.Clear();
              m_rowToGroup = null;
            }

            if (null != m_idToGroup)
            {
              m_idToGroup.Clear();
              m_idToGroup = null;
            }
          }
        }


        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value><c>true</c> if this instance is disposed; otherwise, <c>false</c>.</value>
        public bool IsDisposed
        {
          get
          {
            return m_disposed != 0;
          }
        }

        /// <summary>
        /// Releases unmanaged and managed resources.
        /// </summary>
        /// <remarks>Clients must call this method when they are finished using the component.
        /// </remarks>
        public virtual void Dispose()
        {
          Dispose(true);
          // Take yourself off the Finalization queue
          // to prevent finalization code for this object
          // from executing a second time.
          GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The current toolbox, since it is not reachable any other way.<para/>
        /// Clients may assign null to indicate that the toolbox isn't working any more.
        /// </summary>
        internal IToolbox Toolbox
        {
          get
          {
            return this.m_toolbox;
          }
          set
          {
            // Assigning the same toolbox again is a no-op, so handlers are never subscribed twice.
            if (ReferenceEquals(Toolbox, value))
            {
              return; // IgnoreIdentical
            }

            // Unhooks from the old instrument values and model before switching, so a replaced or
            // removed toolbox no longer drives re-analysis.
            if (null != this.InstrumentValues)
            {
              this.InstrumentValues.MsxGroupElementMaximumChanged -= this.InstrumentValues_MsxGroupElementMaximumChanged;
              this.InstrumentValues.IsolationWindowChanged -= this.InstrumentValues_IsolationWindowChanged;
              this.InstrumentValues = null;
            }

            if (null != m_model)
            {
              m_model.Changed -= this.Model_Changed;
              this.m_model = null;
            }

            this.m_toolbox = value; // needed for InstrumentValues getter
            if (null != this.m_toolbox)
            {
              this.InstrumentValues = Toolbox.InstrumentValues;
              this.InstrumentValues.IsolationWindowChanged += this.InstrumentValues_IsolationWindowChanged;
              this.InstrumentValues.MsxGroupElementMaximumChanged += this.InstrumentValues_MsxGroupElementMaximumChanged;
              // The model comes from the presenter, not the toolbox, and is only watched while a
              // toolbox is set.
              this.m_model = m_presenter.Model;
              m_model.Changed += this.Model_Changed;
            }

            // Always runs the full rebuild; with a null toolbox m_model is null, so this only
            // raises StateChanged, and after disposal it returns without doing anything.
            Model_Changed();
          }
        }

        /// <summary>
        /// Gets the instrument values.
        /// </summary>
        /// <value>The instrument values.</value>
        private IInstrumentValues InstrumentValues { get; set; }


        #region specific instrument dependancies handling

        /// <summary>
        /// Re-checks every group against the current CheckInfo and moves each group whose ok state
        /// flipped into or out of the critical set; StateChanged is raised only if at least one
        /// flipped.
        /// </summary>
        private void RevalidateOnExternalDemand()
        {
          bool hadArisen = false;
          foreach (var group in m_idToGroup.Values)
          {
            var oldIsOk = group.IsOk;
            var newIsOk = group.ReCheck(this.CheckInfo);
            if (oldIsOk != newIsOk)
            {
              hadArisen = true;
              if (newIsOk)
              {
                m_critical.Remove(group);
              }
              else
              {
                m_critical.Add(group);
              }
            }
          }
          if (hadArisen)
          {
            FireStateChanged();
          }
        }

        private void InstrumentValues_IsolationWindowChanged(object sender, EventArgs e)
        {
          bool isAbsoluteIsolationWindowValue;
          // Reads the window for this presenter's SerializableFlag; CheckInfo is updated and
          // groups re-checked only when the value or its absolute/relative kind differs, so
          // repeated events with the same value cost nothing.
          var value = this.InstrumentValues.GetIsolationWindow(m_presenter.SerializableFlag, out isAbsoluteIsolationWindowValue);
          if (isAbsoluteIsolationWindowValue != this.CheckInfo.IsAbsoluteIsolationWindowValue ||
              value != this.CheckInfo.IsolationWindowValue)
          {
            this.CheckInfo.IsAbsoluteIsolationWindowValue = isAbsoluteIsolationWindowValue;
            this.CheckInfo.IsolationWindowValue = value;
            RevalidateOnExternalDemand();
          }
        }

        private void InstrumentValues_MsxGroupElementMaximumChanged(object sender, EventArgs e)
        {
          // As with the isolation window, groups are re-checked only when the current maximum
          // actually changed.
          var maximum = this.InstrumentValues.GetMsxGroupElementCurrentMaximum(m_presenter.SerializableFlag);
          if (maximum != this.CheckInfo.MsxGroupCurrentMaximum)
          {
            this.CheckInfo.MsxGroupCurrentMaximum = maximum;
            RevalidateOnExternalDemand();
          }
        }

        #endregion


        /// <summary>
        /// Sort order for MSn tables: null rows first, then rows without a group id, then ascending
        /// group id, and within one id ascending ValueMz with missing masses first. For example
        /// (id, mass) pairs (2, 500), (null, 300), (2, 400), (1, 600) sort as (null, 300), (1,
        /// 600), (2, 400), (2, 500). Keeping equal ids adjacent is what lets the full rebuild cut
        /// groups as contiguous runs.
        /// </summary>
        private static int MsxIdAndMassComparer(TableRowModel x, TableRowModel y)
        {
          if (null == x)
          {
            if (null == y)
            {
              return 0;
            }
            return -1;
          }
          if (null == y)
          {
            return 1;
          }
          if (!x.MsxGroupId.HasValue)
          {
            if (!y.MsxGroupId.HasValue)
            {
              return 0;
            }
            return -1;
          }
          if (!y.MsxGroupId.HasValue)
          {
            return 1;
          }

          {
            var result = x.MsxGroupId.Value.CompareTo(y.MsxGroupId.Value);
            if (result != 0)
            {
              return result;
            }
          }
          if (!x.ValueMz.HasValue)
          {
            if (!y.ValueMz.HasValue)
            {
              return 0;
            }
            return -1;
          }
          if (!y.ValueMz.HasValue)
          {
            return 1;
          }
          return x.ValueMz.Value.CompareTo(y.ValueMz.Value);
        }


        /// <summary>
        /// Same ordering as MsxIdAndMassComparer, except that rows sharing a group id are ordered
        /// by DeltaMz; used when the MSn bit is not set.
        /// </summary>
        private static int MsxIdAndDeltaMassComparer(TableRowModel x, TableRowModel y)
        {
          if (null == x)
          {
            if (null == y)
            {
              return 0;
            }
            return -1;
          }
          if (null == y)
          {
            return 1;
          }
          if (!x.MsxGroupId.HasValue)
          {
            if (!y.MsxGroupId.HasValue)
            {
              return 0;
            }
            return -1;
          }
          if (!y.MsxGroupId.HasValue)
          {
            return 1;
          }

          {
            var result = x.MsxGroupId.Value.CompareTo(y.MsxGroupId.Value);
            if (result != 0)
            {
              return result;
            }
          }
          if (!x.DeltaMz.HasValue)
          {
            if (!y.DeltaMz.HasValue)
            {
              return 0;
            }
            return -1;
          }
          if (!y.DeltaMz.HasValue)
          {
            return 1;
          }
          return x.DeltaMz.Value.CompareTo(y.DeltaMz.Value);
        }

        /// <summary>
        /// Full rebuild: clears all three collections in place, sorts a copy of the model rows,
        /// cuts the sorted list into groups and re-checks each one. StateChanged is raised at the
        /// end even when there is no model.
        /// </summary>
        private void Model_Changed()
        {
          if (IsDisposed)
          {
            return; // things are gone. Don't restart now.
          }
          if (null != m_model)
          {
            // re-analyze everything.
            m_critical.Clear();
            m_rowToGroup.Clear();
            m_idToGroup.Clear();

            var count = m_model.Count;
            // 1st: get a sorted list.
            var rows = new List<TableRowModel>(m_model);

            var essential = m_model.Essential;
            // Tests the MSn bit of the Essential flags: when set, rows within a group are ordered
            // by absolute mass, otherwise by delta mass.
            if (0 != (((int)essential) & ((int)EssentialEdit.MSn)))
            {
              rows.Sort(MsxIdAndMassComparer);
            }
            else
            {
              rows.Sort(MsxIdAndDeltaMassComparer);
            }

            // then each group is a continuous list of the same ID (and increasing mass).
            var lastId = -1;
            // Together with lastId = -1 this makes the first row count as an id change without
            // closing any group.
            var groupStart = -1;

            for (var i = 0; i < count; i++)
            {
              // Null rows and rows without an id count as id 0. Trace for sorted ids null, null,
              // 3, 3, 5: the run of 0s is skipped because lastId is not positive, at i = 4 rows 2
              // and 3 become group 3, and the tail step after the loop turns row 4 into group 5.
              var currentId = (rows[i] == null ? 0 : (rows[i].MsxGroupId ?? 0));
              if (currentId != lastId)
              {
                if (groupStart >= 0 && lastId > 0)
                {
                  // Rows from groupStart up to but not including i share lastId; because the sort
                  // keeps each id in one run, each id gets exactly one group here.
                  var group = new MsxGroupInfo(rows, groupStart, i);
                  m_idToGroup[lastId] = group;
                  for (var n = groupStart; n < i; n++)
                  {
                    m_rowToGroup[rows[n]] = group;
                  }
                }
                groupStart = i;
                lastId = currentId;
              }
            }
            // Closes the final run, which the loop never closes because it only does so on an id
            // change.
            if (groupStart >= 0 && lastId > 0 && count > groupStart)
            {
              var group = new MsxGroupInfo(rows, groupStart, count);
              m_idToGroup[lastId] = group;
              for (var n = groupStart; n < count; n++)
              {
                m_rowToGroup[rows[n]] = group;
              }
            }

            // 3rd: recheck them all
            foreach (var group in m_idToGroup.Values)
            {
              // Failing groups enter the critical set; their earlier state does not matter since
              // the set was just cleared.
              if (!group.ReCheck(this.CheckInfo))
              {
                m_critical.Add(group);
              }
            }
          }
          FireStateChanged();
        }


        /// <summary>
        /// Patches the maps from the list change instead of rebuilding: added rows join or create
        /// the group of their id, removed rows leave their group, updated rows are resorted in
        /// place or moved to the group of their new id. Only groups touched this way are
        /// re-checked, and StateChanged is raised only if one of them changed its ok state.
        /// </summary>
        private void Model_Changed(object sender, ISignallingListEventArgs<TableRowModel> e)
        {
          // A full rebuild is chosen when the total change count exceeds both a fifth of the
          // grouped rows and 20; with 200 grouped rows, 45 changes (over 40 and over 20) rebuild,
          // while 30 changes are patched. m_rowToGroup counts only rows with a positive group id.
          if ((e.Added.Count + e.Removed.Count + e.Updated.Count) > (m_rowToGroup.Count / 5) && (e.Added.Count + e.Removed.Count + e.Updated.Count) > 20)
          {
            Model_Changed(); // Full Recheck every time. Should be quicker with a lot data.
            return;
          }

          // first prepare the sets.
          // update all, the removed, the added.
          // finally re-check the touched groups.

          var touched = new List<MsxGroupInfo>();

          MsxGroupInfo group;
          bool needNewId;
          int groupId;

          foreach (var row in e.Added)
          {
            // Rows whose id is missing or not positive are left ungrouped, as in the full rebuild.
            groupId = (row == null ? 0 : (row.MsxGroupId ?? 0));
            if (groupId > 0)
            {
              if (m_idToGroup.TryGetValue(groupId, out group))
              {
                group.Add(row);
                m_rowToGroup[row] = group;
                touched.Add(group);
              }
              else
              {
                group = new MsxGroupInfo(row);
                m_idToGroup[groupId] = group;
                m_rowToGroup[row] = group;
                touched.Add(group);
              }
            }
          }

          foreach (var row in e.Removed)
          {
            // Only rows known to a group need handling; a removed ungrouped row leaves nothing to
            // undo.
            if (m_rowToGroup.TryGetValue(row, out group))
            {
              m_rowToGroup.Remove(row);
              if (!group.Remove(row))
              {
                Trace.WriteLine("Internal list jammed.", "error");
              }
              // An emptied group is dropped from the id map but still goes into touched, so the
              // final loop removes it from the critical set.
              if (0 == group.Count)
              {
                m_idToGroup.Remove(group.GroupId);
              }
              touched.Add(group);
            }
          }

          foreach (var row in e.Updated)
          {
            groupId = (row == null ? 0 : (row.MsxGroupId ?? 0));
            needNewId = false;
            if (m_rowToGroup.TryGetValue(row, out group))
            {
              // Same id: the row stays, but its mass may have changed, so the group reorders
              // itself.
              if (groupId == group.GroupId)
              {
                group.Resort();
                touched.Add(group);
              }
              else
              {
                m_rowToGroup.Remove(row);
                if (!group.Remove(row))
                {
                  Trace.WriteLine("Internal list jammed.", "error");
                }
                if (0 == group.Count)
                {
                  m_idToGroup.Remove(group.GroupId);
                }
                touched.Add(group);
                // The row joins another group only if its new id is positive; a row whose id was
                // cleared just leaves.
                needNewId = (groupId > 0);
              }
            }
            else
            {
              // A row that was not grouped before joins a group once it has a positive id.
              needNewId = (groupId > 0);
            }
            if (needNewId)
            {
              if (m_idToGroup.TryGetValue(groupId, out group))
              {
                group.Add(row);
                m_rowToGroup[row] = group;
                touched.Add(group);
              }
              else
              {
                group = new MsxGroupInfo(row);
                m_idToGroup[groupId] = group;
                m_rowToGroup[row] = group;
                touched.Add(group);
              }
            }
          }


          var hadArisen = false;
          // Empty groups are only dropped from the critical set; every other touched group is
          // re-checked and moved into or out of it when its ok state flips.
          foreach (var testThis in touched)
          {
            if (0 == testThis.Count)
            {
              m_critical.Remove(testThis);
              continue;
            }
            var oldIsOk = testThis.IsOk;
            var newIsOk = testThis.ReCheck(this.CheckInfo);
            if (oldIsOk != newIsOk)
            {
              hadArisen = true;
              if (newIsOk)
              {
                m_critical.Remove(testThis);
              }
              else
              {
                m_critical.Add(testThis);
              }
            }
          }
          if (hadArisen)
          {
            FireStateChanged();
          }
        }


        public event EventHandler StateChanged;
        /// <summary>
        /// Raises StateChanged synchronously on the calling thread if there are listeners.
        /// </summary>
        private void FireStateChanged()
        {
          if (null != StateChanged)
          {
            StateChanged(this, EventArgs.Empty);
          }
        }

        /// <summary>
        /// Returns null for rows not in any group, such as rows with a missing or non-positive
        /// group id.
        /// </summary>
        internal MsxGroupInfo GetGroupFor(TableRowModel row)
        {
          MsxGroupInfo result;
          if (m_rowToGroup.TryGetValue(row, out result))
          {
            return result;
          }
          return null;
        }

        /// <summary>
        /// Returns the analyzer's own set, not a copy: rebuilds clear and refill this same
        /// instance, so callers see later changes, and after disposal the result is null.
        /// </summary>
        internal HashSet<MsxGroupInfo> GetCriticalGroups()
        {
          return m_critical;
        }

        /// <summary>
        /// Limits passed to every ReCheck call; the instrument event handlers update its fields in
        /// place.
        /// </summary>
        internal GroupCheckInfo CheckInfo { get; private set; }


        /// <summary>
        /// Snapshot of instrument limits taken when the analyzer is created. In this class only the
        /// isolation window fields and MsxGroupCurrentMaximum are refreshed later, by the
        /// instrument events; the absolute maximum, limiting object name and method time maximum
        /// keep their initial values.
        /// </summary>
        internal class GroupCheckInfo
        {
          internal int MsxGroupCurrentMaximum, MsxGroupAbsoluteMaximum;
          internal bool IsAbsoluteIsolationWindowValue;
          internal decimal IsolationWindowValue;
          internal decimal MethodTimeMaximum;
          internal string GroupLimitingObjectName;

          internal GroupCheckInfo(TablePresenter presenter)
          {
            var values = presenter.Toolbox.InstrumentValues;
            IsolationWindowValue = values.GetIsolationWindow(presenter.SerializableFlag, out IsAbsoluteIsolationWindowValue);
            MsxGroupAbsoluteMaximum = values.GetMsxGroupElementAbsoluteMaximum(presenter.SerializableFlag);
            MsxGroupCurrentMaximum = values.GetMsxGroupElementCurrentMaximum(presenter.SerializableFlag);
            GroupLimitingObjectName = values.GetMsxGroupLimitingObjectName(presenter.SerializableFlag);

            MethodTimeMaximum = values.MethodTimeMaximum;
          }
        }

        #region data
        private TablePresenter m_presenter;

        /// <summary>
        /// Model currently watched for Changed; null while no toolbox is set, which makes a full
        /// rebuild skip the analysis.
        /// </summary>
        private TableModel m_model;
        /// <summary>
        /// Every row with a positive group id, mapped to its group; its count sets the full-rebuild
        /// threshold.
        /// </summary>
        private Dictionary<TableRowModel, MsxGroupInfo> m_rowToGroup;
        /// <summary>
        /// Positive group id to its single group; emptied groups are removed.
        /// </summary>
        private Dictionary<int, MsxGroupInfo> m_idToGroup;

        /// <summary>
        /// Groups whose last check failed.
        /// </summary>
        private HashSet<MsxGroupInfo> m_critical;

        private IToolbox m_toolbox;
        // For use with Interlocked
        private int m_disposed;
        #endregion
    }
}
