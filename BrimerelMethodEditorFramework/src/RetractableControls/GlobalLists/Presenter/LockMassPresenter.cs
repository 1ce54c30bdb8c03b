/*
 * Supplies the lock mass table's settings to TablePresenter: required and essential columns,
 * display, file and XML names, serialization flag, row limits and a factory for fresh instances.
 * Its essential columns are fewer than those of the inclusion and exclusion lists, and its default
 * row maximum is lower.
 */
using System;
using System.Collections.Generic;
using Brimerel.MethodEditor.Framework.PropertyGrids;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.MethodEditor.Link.Views;

namespace Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Presenter
{
    internal class LockMassPresenter : TablePresenter, ITableLockMasses
    {
        /// <summary>
        /// Only the mass tag column is needed for a row to be complete.
        /// </summary>
        private const TableField RequiredColumns =
                TableField.MassTag;

        /// <summary>
        /// Adds time window and polarity to the required mass tag.
        /// </summary>
        private const TableField EssentialColumns =
                RequiredColumns
            |   TableField.StartTime
            |   TableField.EndTime
            |   TableField.Polarity;

        /// <summary>
        /// The EditorElements value given here matches what SerializableFlag returns; keep the two
        /// in step.
        /// </summary>
        internal LockMassPresenter(IToolbox toolbox, Framework.Editor.Helper.InstanceData instanceData)
            : base(RequiredColumns, EssentialColumns, toolbox, instanceData, EditorElements.LockMasses)
        {
        }

        #region TablePresenter Members (abstract and virtual)

        public override string Title
        {
            get { return "Lock Masses"; }
        }

        public override string Suffix
        {
            get { return "lock-masses"; }
        }

        protected override string Cfr21Title
        {
            get { return "LockMassList"; }
        }

        protected override string XmlTableType
        {
            get { return "LockMasses"; }
        }

        protected override Type TableType
        {
            get { return typeof (ITableLockMasses); }
        }

        internal override EditorElements SerializableFlag
        {
            get { return EditorElements.LockMasses; } 
        }

        public override Int32 DefaultMaximumRowCount
        {
            // A twentieth of the inclusion and exclusion lists' 100000.
            get { return 5000; }
        }

        public override Int32 DefaultMinimumRowCountOfCompression
        {
            // Evaluates to 1 * 5000 + 1 = 5001 rows.
            get { return "I".Length * 5000 + 1; }
        }

        protected override TablePresenter CreateNewInstance()
        {
            // Builds a blank presenter of the same kind that shares this one's toolbox and
            // instance data.
            return new LockMassPresenter(Toolbox, InstanceData);
        }

        #endregion

    } // LockMassPresenter

} // Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Presenter
