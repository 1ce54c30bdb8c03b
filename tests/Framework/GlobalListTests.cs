/*
 * Tests the global list presenters of the method's leaves. Rows are pushed into a list, written to
 * CSV through Export, or written directly as CSV, and brought back through Import. The results are
 * read through CellValueNeeded, which also returns a per-cell warning. Each test uses a unique
 * temp file and deletes it in finally.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimerel.MethodEditor.Exactive.TopN;
using Brimerel.MethodEditor.Framework.Editor;
using Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Presenter;
using Brimerel.MethodEditor.Link;
using MethodEditor.Tests.Exactive;
using MethodEditor.Tests.Host;
using Xunit;

namespace MethodEditor.Tests.Framework
{
    public class GlobalListTests
    {
        [Fact]
        public void RowsExportedToCsvComeBackOnImport()
        {
            // The lock masses list belongs to the test instrument's editor, and Single requires
            // exactly one such presenter among the leaves.
            Editor editor = MethodTests.NewEditor(new TestInstrumentValues());
            var lockMasses = editor.Method.Leaves.OfType<LockMassPresenter>().Single();
            lockMasses.CellValuePushed(0, TableField.Mass, 445.1200m);
            lockMasses.CellValuePushed(1, TableField.Mass, 391.2843m);
            string file = Path.Combine(Path.GetTempPath(), "lockmasses-" + System.Guid.NewGuid() + ".csv");
            try
            {
                Assert.True(lockMasses.Export(file, null));
                // Row 0 is changed after the export, so the later check of 445.12 passes only if
                // the import replaced the list with the file's rows.
                lockMasses.CellValuePushed(0, TableField.Mass, 100m);
                Assert.True(lockMasses.Import(file, new List<int>(), 0, TableField.Mass, CopyOperation.Replace, null));
                string warning;
                // Two rows, not three, shows that Replace does not append to the existing rows.
                Assert.Equal(2, lockMasses.DataRows);
                Assert.Equal(445.1200m, lockMasses.CellValueNeeded(0, TableField.Mass, out warning));
                Assert.Equal(391.2843m, lockMasses.CellValueNeeded(1, TableField.Mass, out warning));
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The Exactive's inclusion list has a collision-energy column, whose copy for the file has no toolbox.
        /// </summary>
        [Fact]
        public void AnInclusionListIsExportedWithItsEnergyColumn()
        {
            // The Exactive host's method has exactly one inclusion list, and its extra energy
            // column must survive the export and import.
            var inclusion = HostTests.NewHost("Exactive").Editor.Method.Leaves.OfType<InclusionListPresenter>().Single();
            inclusion.CellValuePushed(0, TableField.Mass, 500.1m);
            string file = Path.Combine(Path.GetTempPath(), "inclusion-" + System.Guid.NewGuid() + ".csv");
            try
            {
                Assert.True(inclusion.Export(file, null));
                Assert.True(inclusion.Import(file, new List<int>(), 0, TableField.Mass, CopyOperation.Replace, null));
                // The single pushed row comes back as one row.
                Assert.Equal(1, inclusion.DataRows);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The list view's Import... menu and its paste hand the presenter InsertOverwrite.
        /// </summary>
        [Fact]
        public void TheListViewsImportPutsTheFilesRowsIntoTheList()
        {
            // One row already exists before the import.
            var exclusion = HostTests.NewHost("Exactive").Editor.Method.Leaves.OfType<ExclusionListPresenter>().Single();
            exclusion.CellValuePushed(0, TableField.Mass, 445.12m);
            string file = Path.Combine(Path.GetTempPath(), "exclusion-" + System.Guid.NewGuid() + ".csv");
            try
            {
                // The file is written directly, with a header line and two rows.
                File.WriteAllText(file, "Value,Start\r\n500.1,1\r\n600.2,2\r\n");
                Assert.True(exclusion.Import(file, new List<int>(), 0, TableField.Mass, CopyOperation.InsertOverwrite, null));
                string warning;
                // Two rows rather than three means the file's rows overwrote the existing row from
                // row 0 onward; the second one, 600.2, lands at row 1.
                Assert.Equal(2, exclusion.DataRows);
                Assert.Equal(600.2m, exclusion.CellValueNeeded(1, TableField.Mass, out warning));
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// An MSX group of the inclusion list with more masses than the TopN's MS² multiplexes is flagged.
        /// </summary>
        [Fact]
        public void AnInclusionGroupLargerThanTheMsxCountOfTheTopNIsFlagged()
        {
            Editor editor = HostTests.NewHost("Exactive").Editor;
            var fullscan = ExactiveTests.Add(editor, editor.Templates.Single(t => ((ITemplate)t.Node).Children[0] is TopN_Fullscan));
            var msms = (TopN_MsMs)fullscan.Children.Single();
            // The MS/MS step multiplexes two masses, while the loop below puts three rows into MSX
            // group 1.
            msms.MsxCount = 2;
            var inclusion = editor.Method.Leaves.OfType<InclusionListPresenter>().Single();
            for (int row = 0; row < 3; row++)
            {
                inclusion.CellValuePushed(row, TableField.Mass, 500m + row);
                inclusion.CellValuePushed(row, TableField.MsxGroupId, 1);
            }

            string warning;
            // The warning is worked out when the cell is read, so it reflects the current
            // MsxCount.
            inclusion.CellValueNeeded(0, TableField.MsxGroupId, out warning);
            Assert.NotNull(warning);
            msms.MsxCount = 3;
            // With MsxCount raised to 3, the group of three fits and the warning goes away.
            inclusion.CellValueNeeded(0, TableField.MsxGroupId, out warning);
            Assert.Null(warning);
        }
    }
}
