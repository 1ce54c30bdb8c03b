using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Brimerel.MethodEditor.Exactive.FS_AIF;
using Brimerel.MethodEditor.Framework.Editor;
using Brimerel.MethodEditor.Framework.Editor.Helper;
using Brimerel.MethodEditor.Framework.PropertyGrids;
using Brimerel.MethodEditor.Host;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.PropertyGrids;
using MethodEditor.Tests.Exactive;
using Xunit;

namespace MethodEditor.Tests.Framework
{
    public class BuildingTests
    {
        /// <summary>
        /// The editor of the instrument as EditorHostBase.Instantiate builds it for a user interface, up to EditorUi.
        /// </summary>
        private static Editor NewEditor(string instrument)
        {
            SetupPreparationDelegate factories;
            IInstrumentValues values = Program.Prepare(instrument, out factories);
            return new Editor(values, factories, true);
        }

        [Fact]
        public void AnExperimentPlacedInTheSketchStaysAliveAndSelected()
        {
            Editor editor = NewEditor("Exactive");
            using (var sketch = new EditorSketch())
            {
                sketch.Initialize(editor.Toolbox);
                // The Gantt selects each timed experiment added to the segment while no time is locked.
                ((ISegment)editor.Method.Children[0]).Children.Changed += (s, e) => editor.Toolbox.CoreEventSelectionList.AddRange(e.Added.OfType<ITimedAction>());

                foreach (var template in editor.Templates)
                {
                    IAction placed = ExactiveTests.Add(editor, template);
                    Assert.False(placed.Disposed);
                    Assert.True(((IActivityNode)placed).State.Selected);
                }
            }
        }

        [Fact]
        public void TheTextOfADraggedExperimentHoldsItsFragmentation()
        {
            Editor editor = NewEditor("Exactive");
            var placed = (FsAifFullscan)ExactiveTests.Add(editor, editor.Templates.Single(t => ((ITemplate)t.Node).Children[0] is FsAifFullscan));

            var text = (string)new DraggingNode(placed, editor.Toolbox).GetData(DataFormats.UnicodeText);

            var read = (FsAifFullscan)editor.Toolbox.SerializeToolbox.Deserialize(Encoding.UTF8.GetBytes(text));
            Assert.Equal(placed.CompoundChildren.Select(c => c.GetType()), read.CompoundChildren.Select(c => c.GetType()));
        }

        [Fact]
        public void AToleranceTypedInAnotherUnitIsConverted()
        {
            Editor editor = NewEditor("Exactive");
            var grid = new PropertyContainer(null, null, editor.Toolbox, editor.Method.Children[0].PropertyContent);

            var tolerance = (IUiNumberWithUnit)grid.GetProperties()["LockMassTolerance"].Converter.ConvertFrom(null, CultureInfo.InvariantCulture, "0.01 Da");

            Assert.Equal(10m, tolerance.Number);
            Assert.Equal("mmu", tolerance.Unit);
        }

        [Fact]
        public void TheGcKeepsItsUserTemplatesApartFromTheExactive()
        {
            Assert.NotEqual(Templates.UserPath(NewEditor("Exactive").Toolbox), Templates.UserPath(NewEditor("ExactiveGC").Toolbox));
        }
    }
}
