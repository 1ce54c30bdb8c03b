/*
 * Supplies the exclusion list's settings to TablePresenter: required and essential columns,
 * display, file and XML names, serialization flag, row limits and a factory for fresh instances.
 * The class holds no state of its own beyond what the base constructor receives.
 */
using System;
using System.Collections.Generic;
using Brimerel.MethodEditor.Framework.PropertyGrids;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.MethodEditor.Link.Views;

namespace Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Presenter
{
    internal class ExclusionListPresenter : TablePresenter, ITableExclusion
    {
        /// <summary>
        /// A row needs both a start and an end mass; TableField values are flags combined with |.
        /// </summary>
        private const TableField RequiredColumns =
                TableField.StartMass_m
            |   TableField.EndMass_m;

        /// <summary>
        /// Superset of RequiredColumns; both masks are passed to the base constructor.
        /// </summary>
        private const TableField EssentialColumns =
                RequiredColumns
            |   TableField.StartTime
            |   TableField.EndTime
            |   TableField.Charge
            |   TableField.Polarity
            |   TableField.Chemical
            |   TableField.Species;

        /// <summary>
        /// The EditorElements value given here matches what SerializableFlag returns; keep the two
        /// in step.
        /// </summary>
        internal ExclusionListPresenter(IToolbox toolbox, Framework.Editor.Helper.InstanceData instanceData)
            : base(RequiredColumns, EssentialColumns, toolbox, instanceData, EditorElements.TableExclude)
        {
        }

        #region TablePresenter Members (abstract and virtual)

        public override string Title
        {
            get { return "Exclusion List"; }
        }

        public override string Suffix
        {
            get { return "exclude-masses"; }
        }

        protected override string Cfr21Title
        {
            get { return "ExclusionList"; }
        }

        protected override string XmlTableType
        {
            get { return "ExcludeMasses"; }
        }

        protected override Type TableType
        {
            get { return typeof (ITableExclusion); }
        }

        internal override EditorElements SerializableFlag
        {
            get { return EditorElements.TableExclude; }
        }

        public override Int32 DefaultMaximumRowCount
        {
            get { return 100000; }
        }

        public override Int32 DefaultMinimumRowCountOfCompression
        {
            // Evaluates to 1 * 5000 + 1 = 5001 rows.
            get { return "I".Length * 5000 + 1; }
        }

        /// <summary>
        /// Builds a blank presenter of the same kind that shares this one's toolbox and instance
        /// data.
        /// </summary>
        protected override TablePresenter CreateNewInstance()
        {
            return new ExclusionListPresenter(Toolbox, InstanceData);
        }

        #endregion

    } // ExclusionListPresenter

} // Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Presenter
