/*
 * Supplies the inclusion list's settings to TablePresenter: required and essential columns,
 * display, file and XML names, serialization flag, row limits and a factory for fresh instances.
 * Unlike the exclusion list, a row is keyed by a single mass tag, and energy and group ID are
 * among the essential columns.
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
    internal class InclusionListPresenter : TablePresenter, ITableInclusion
    {
        /// <summary>
        /// Only the mass tag column is needed for a row to be complete.
        /// </summary>
        private const TableField RequiredColumns =
                TableField.MassTag;

        /// <summary>
        /// Superset of RequiredColumns built with bitwise OR; both masks go to the base
        /// constructor.
        /// </summary>
        private const TableField EssentialColumns =
                RequiredColumns
            |   TableField.StartTime
            |   TableField.EndTime
            |   TableField.Energy
            |   TableField.Charge
            |   TableField.Polarity
            |   TableField.Chemical
            |   TableField.Species
            |   TableField.GroupId;

        /// <summary>
        /// The EditorElements value given here matches what SerializableFlag returns; keep the two
        /// in step.
        /// </summary>
        internal InclusionListPresenter(IToolbox toolbox, Framework.Editor.Helper.InstanceData instanceData)
            : base(RequiredColumns, EssentialColumns, toolbox, instanceData, EditorElements.TableInclude)
        {
        }

#region TablePresenter Members (abstract and virtual)

        public override string Title
        {
            get { return "Inclusion List"; }
        }

        public override string Suffix
        {
            get { return "include-masses"; }
        }

        protected override string Cfr21Title
        {
            get { return "InclusionList"; }
        }

        protected override string XmlTableType
        {
            get { return "IncludeMasses"; }
        }

        protected override Type TableType
        {
            get { return typeof (ITableInclusion); }
        }

        internal override EditorElements SerializableFlag
        {
            get { return EditorElements.TableInclude; }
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
            return new InclusionListPresenter(Toolbox, InstanceData);
        }

#endregion

    } // InclusionListPresenter

} // Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Presenter
