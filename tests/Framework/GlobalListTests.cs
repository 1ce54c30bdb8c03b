using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimerel.MethodEditor.Framework.Editor;
using Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists.Presenter;
using Brimerel.MethodEditor.Link;
using Xunit;

namespace MethodEditor.Tests.Framework
{
    public class GlobalListTests
    {
        [Fact]
        public void RowsExportedToCsvComeBackOnImport()
        {
            Editor editor = MethodTests.NewEditor(new TestInstrumentValues());
            var lockMasses = editor.Method.Leaves.OfType<LockMassPresenter>().Single();
            lockMasses.CellValuePushed(0, TableField.Mass, 445.1200m);
            lockMasses.CellValuePushed(1, TableField.Mass, 391.2843m);
            string file = Path.Combine(Path.GetTempPath(), "lockmasses-" + System.Guid.NewGuid() + ".csv");
            try
            {
                Assert.True(lockMasses.Export(file, null));
                lockMasses.CellValuePushed(0, TableField.Mass, 100m);
                Assert.True(lockMasses.Import(file, new List<int>(), 0, TableField.Mass, CopyOperation.Replace, null));
                string warning;
                Assert.Equal(2, lockMasses.DataRows);
                Assert.Equal(445.1200m, lockMasses.CellValueNeeded(0, TableField.Mass, out warning));
                Assert.Equal(391.2843m, lockMasses.CellValueNeeded(1, TableField.Mass, out warning));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
