/*
 * Exercises the editor as a user interface host builds it, through Program.Prepare. Most tests
 * attach an EditorSketch to the toolbox before placing experiments with the ExactiveTests helpers.
 * They check that placed experiments survive and stay selected, and that layout requested during
 * placement neither hangs nor is lost once the sketch is closed. They also check that dragged text
 * carries an experiment's compound children, and test the converters and controls behind tolerance
 * and exponential number editing.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Brimerel.MethodEditor.Exactive.FS_AIF;
using Brimerel.MethodEditor.Framework.Editor;
using Brimerel.MethodEditor.Framework.Editor.Helper;
using Brimerel.MethodEditor.Framework.Implementation;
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
        internal static Editor NewEditor(string instrument)
        {
            SetupPreparationDelegate factories;
            // Prepare returns the instrument's values and hands back its setup factories through
            // the out parameter, the same pair a host gives to Editor.
            IInstrumentValues values = Program.Prepare(instrument, out factories);
            return new Editor(values, factories, true);
        }

        [Fact]
        public void AnExperimentPlacedInTheSketchStaysAliveAndSelected()
        {
            Editor editor = NewEditor("Exactive");
            using (var sketch = new EditorSketch())
            {
                // Initialize attaches the sketch to this toolbox, so that its handlers take part
                // in each placement below.
                sketch.Initialize(editor.Toolbox);
                // The Gantt selects each timed experiment added to the segment while no time is locked.
                ((ISegment)editor.Method.Children[0]).Children.Changed += (s, e) => editor.Toolbox.CoreEventSelectionList.AddRange(e.Added.OfType<ITimedAction>());

                foreach (var template in editor.Templates)
                {
                    // Each template is added on top of the earlier ones, and the placed experiment
                    // must not be disposed and must carry the selection that the handler above
                    // gave it.
                    IAction placed = ExactiveTests.Add(editor, template);
                    Assert.False(placed.Disposed);
                    Assert.True(((IActivityNode)placed).State.Selected);
                }
            }
        }

        [Fact]
        public void TheSketchEndsItsLayoutWhenAnExperimentIsPlacedWhileItLaysOut()
        {
            Editor editor = NewEditor("Exactive");
            using (var sketch = new EditorSketch())
            {
                sketch.Initialize(editor.Toolbox);
                // The flag limits the handler to the first layout, so that only one extra
                // experiment is added even though adding it lays out again.
                bool placed = false;
                editor.Toolbox.BeforeLayout += (s, e) =>
                {
                    if (!placed)
                    {
                        placed = true;
                        // Adding from inside BeforeLayout re-enters placement while the sketch is
                        // laying out.
                        ExactiveTests.Add(editor, editor.Templates[1]);
                    }
                };
                // Placing on a background thread turns a hang into a failed Join after 30 seconds,
                // and the thread does not keep the process alive.
                var place = new System.Threading.Thread(() => ExactiveTests.Add(editor, editor.Templates[0])) { IsBackground = true };
                place.Start();

                Assert.True(place.Join(TimeSpan.FromSeconds(30)));
                // Two experiments are expected: the one placed by the thread and the one added
                // during its layout.
                Assert.Equal(2, ((ISegment)editor.Method.Children[0]).Children.Count);
            }
        }

        [Fact]
        public void AClosedSketchLetsTheMethodsLayoutReachItsOtherListeners()
        {
            Editor editor = NewEditor("Exactive");
            var sketch = new EditorSketch();
            sketch.Initialize(editor.Toolbox);
            // Disposing before subscribing checks that the closed sketch no longer holds back the
            // method's LayoutNeeded from a listener added later.
            sketch.Dispose();
            int layouts = 0;
            editor.Method.LayoutNeeded += (s, e) => layouts++;

            ExactiveTests.Add(editor, editor.Templates[0]);

            // Any nonzero count passes, because this test does not fix how many layouts a
            // placement asks for.
            Assert.NotEqual(0, layouts);
        }

        [Fact]
        public void TheTextOfADraggedExperimentHoldsItsFragmentation()
        {
            Editor editor = NewEditor("Exactive");
            var placed = (FsAifFullscan)ExactiveTests.Add(editor, editor.Templates.Single(t => ((ITemplate)t.Node).Children[0] is FsAifFullscan));

            // The drag data in Unicode text is the serialized experiment, which is encoded as
            // UTF-8 bytes so that it can be deserialized.
            var text = (string)new DraggingNode(placed, editor.Toolbox).GetData(DataFormats.UnicodeText);

            var read = (FsAifFullscan)editor.Toolbox.SerializeToolbox.Deserialize(Encoding.UTF8.GetBytes(text));
            // Comparing the types of the compound children in order shows that the fragmentation
            // came through the text intact.
            Assert.Equal(placed.CompoundChildren.Select(c => c.GetType()), read.CompoundChildren.Select(c => c.GetType()));
        }

        [Theory]
        [InlineData("0.01 Da", 10)]
        [InlineData("0.01Da", 10)]
        [InlineData("5", 5)]
        public void AToleranceTypedInAnotherUnitIsConverted(string typed, decimal mmu)
        {
            Editor editor = NewEditor("Exactive");
            // A function, so that each use builds a new container and descriptor over the first
            // segment's properties and reads the current value afresh.
            Func<PropertyDescriptor> property = () => new PropertyContainer(null, null, editor.Toolbox, editor.Method.Children[0].PropertyContent).GetProperties()["LockMassTolerance"];
            // A number typed alone takes the unit shown.
            property().SetValue(null, property().Converter.ConvertFrom(null, CultureInfo.InvariantCulture, "500 mmu"));

            // With mmu shown, "0.01 Da" and "0.01Da" both become 10 mmu since 1 Da is 1000 mmu,
            // and a bare "5" stays 5 mmu.
            var tolerance = (IUiNumberWithUnit)property().Converter.ConvertFrom(null, CultureInfo.InvariantCulture, typed);

            Assert.Equal(mmu, tolerance.Number);
            Assert.Equal("mmu", tolerance.Unit);
        }

        private class NumberUnitDropDown : NumberUnitEditorUi
        {
            internal bool Press(Keys key)
            {
                // Exposes the protected ProcessDialogKey so that the test can send a key as the
                // dialog would.
                return ProcessDialogKey(key);
            }
        }

        [Fact]
        public void EnterOnTheCheckedPresetOfAToleranceKeepsThePreset()
        {
            Editor editor = NewEditor("Exactive");
            var grid = new PropertyContainer(null, null, editor.Toolbox, editor.Method.Children[0].PropertyContent);
            // Wraps the current tolerance of the first segment in the presenter that the drop-down
            // edits.
            var data = new UiNumberWithUnitPresenter((IUiNumberWithUnit)grid.GetProperties()["LockMassTolerance"].GetValue(null));

            using (var dropDown = new NumberUnitDropDown())
            {
                dropDown.Data = data;
                // Enter while the checked preset is selected must confirm that preset rather than
                // turn it into a number with a unit.
                dropDown.Press(Keys.Enter);
            }

            // The preset reads as unit default with number 0.
            Assert.Equal("default", data.Unit);
            Assert.Equal(0m, data.Number);
        }

        [Fact]
        public void TextThatIsNoNumberInAnExponentialBoxGivesBackTheLastValue()
        {
            using (var box = new NumericUpDownWithCancel())
            {
                int? digits;
                bool keep;
                // GetFormat derives the display format for the e+ spec and hands back digits and
                // keep through out parameters for SetFrom.
                string format = NumericTypeConverter.GetFormat("e+", 1, out digits, out keep);
                box.SetFrom(format, digits, keep, 0m, 1e10m, 1m, 1m, 1, null);
                box.Value = 5000m;
                // Text that parses as no number must leave Value at the last valid 5000.
                box.Text = "abc";

                Assert.Equal(5000m, box.Value);
            }
        }

        [Fact]
        public void TheGcKeepsItsUserTemplatesApartFromTheExactive()
        {
            // Editors for the two instruments must give different user template paths, so
            // templates saved under one are not listed under the other.
            Assert.NotEqual(Templates.UserPath(NewEditor("Exactive").Toolbox), Templates.UserPath(NewEditor("ExactiveGC").Toolbox));
        }
    }
}
