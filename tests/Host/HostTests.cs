/*
 * Tests the host layer, which builds an instrument's editor from an instrument key.
 * Program.Prepare gives the instrument values plus the factories, EditorProvider creates the host,
 * and Instantiate must then run with those factories before the editor is used. NewHost does this
 * without a user interface, and MethodFileTests uses it too. Per instrument, the tests check
 * template counts, visible panes, and which global lists and timed switches are saved, summarized
 * and read back. They also check that an experiment paints something dark into a bitmap.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using Brimerel.MethodEditor.Framework.Editor;
using Brimerel.MethodEditor.Framework.Editor.Internal;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Framework.Implementation.Nodes;
using Brimerel.MethodEditor.Framework.RetractableControls.GlobalLists;
using Brimerel.MethodEditor.Host;
using Brimerel.MethodEditor.Link;
using Xunit;

namespace MethodEditor.Tests.Host
{
    public class HostTests
    {
        /// <summary>
        /// The editor of the instrument as the start builds it, without a user interface.
        /// </summary>
        internal static EditorHost NewHost(string instrument)
        {
            SetupPreparationDelegate factories;
            // The values and the factories come from one Prepare call, so they belong to the same
            // instrument.
            var host = (EditorHost)new EditorProvider().CreateEditor(Program.Prepare(instrument, out factories));
            host.Instantiate(factories);
            return host;
        }

        /// <summary>
        /// Runs in an application domain of its own: once EditorUi has failed to load under Mono, the classes that hold
        /// one (EditorSketch, PropertyContainer) fail to load too in the same domain, and other tests use them.
        /// </summary>
        [Fact]
        public void TheHostOpensTheEditorOfEachInstrumentUpToItsUserInterface()
        {
            // The new domain copies the current setup information so it resolves the same
            // assemblies. Unload runs in finally, so the domain is discarded even when an
            // assertion inside it fails.
            AppDomain domain = AppDomain.CreateDomain("editor window", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // DoCallBack runs the static method inside the other domain, so that method takes
                // no state from this test instance.
                domain.DoCallBack(OpenTheEditorOfEachInstrument);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void OpenTheEditorOfEachInstrument()
        {
            // Each tuple pairs an instrument key with the number of templates its editor should
            // offer.
            foreach (var instrument in new[] { Tuple.Create("Exactive", 4), Tuple.Create("Deukalion", 9), Tuple.Create("ExactiveGC", 2) })
            {
                SetupPreparationDelegate factories;
                IInstrumentValues values = Program.Prepare(instrument.Item1, out factories);
                var editor = (EditorHostForms)new EditorProvider().CreateFormsEditor(values);
                try
                {
                    editor.Instantiate(factories);
                }
                catch (TypeLoadException)
                {
                    // Under Mono the path stops at EditorUi, whose WPF host Mono can't load.
                }

                // These checks need only what Instantiate has set up before the user interface, so
                // they run whether or not it completed.
                Assert.Same(values, editor.Editor.Toolbox.InstrumentValues);
                Assert.True(editor.Editor.Toolbox.UiAvailable);
                Assert.IsAssignableFrom<ISegment>(editor.Editor.Method.Children[0]);
                Assert.Equal(instrument.Item2, editor.Editor.Templates.Count);
            }
            SetupPreparationDelegate none;
            // An unknown key makes Prepare return null instead of throwing.
            Assert.Null(Program.Prepare("Other", out none));
        }

        /// <summary>
        /// Each instrument's editor shows its panes, and saves, summarizes and reads back the global lists and the
        /// timed switches that its experiments read (Deukalion's tune files), and no others.
        /// </summary>
        [Theory]
        [InlineData("Exactive", EditorElements.InclusionList | EditorElements.ExclusionList | EditorElements.TagMasses, false)]
        [InlineData("Deukalion", EditorElements.GlobalLists, true)]
        [InlineData("ExactiveGC", EditorElements.InclusionList, false)]
        public void TheEditorOfEachInstrumentShowsItsPanesAndKeepsTheListsAndSwitchesItsExperimentsRead(string instrument, EditorElements lists, bool tuneFiles)
        {
            Editor editor = NewHost(instrument).Editor;
            IInstrumentValues values = editor.Toolbox.InstrumentValues;
            const EditorElements panes = EditorElements.Summary | EditorElements.Method | EditorElements.Events | EditorElements.ExperimentsList
                | EditorElements.NodeSketch | EditorElements.Palette | EditorElements.Templates;
            // Visible is masked with the pane bits before comparing, so every pane must be shown
            // and any other bits may be set as well.
            Assert.Equal(panes, values.Visible & panes);
            Assert.Equal(EditorProperties.ToolStripMask, values.Properties & EditorProperties.ToolStripMask);
            // Only the instrument with tune files has a timed switch among the leaves, and it must
            // be exactly the one with that internal name.
            Assert.Equal(!tuneFiles ? new string[0] : new[] { "Framework.TimedSwitchTunefiles" }, editor.Method.Leaves.OfType<TimedSwitch>().Select(s => s.FullInternalName));

            var tables = editor.Method.Leaves.OfType<TablePresenter>().ToList();
            // Every instrument's method has five table presenters. Each gets a distinct mass in
            // row 0, 500.1234 plus its index, so each check can tell which table's value shows up
            // where.
            Assert.Equal(5, tables.Count);
            for (int i = 0; i < tables.Count; i++)
                tables[i].CellValuePushed(0, TableField.Mass, 500.1234m + i);
            string xml = Encoding.UTF8.GetString(Serializer.Serialize(editor.Method, editor.Toolbox));
            // Process is called directly, without queuing through an engine.
            var summary = (string)new TextSummaryDataProcessor().Process(new TextSummaryDataProcessorInput { Method = editor.Method, LineLength = 80, Font = System.Drawing.SystemFonts.DefaultFont });
            var read = (IMethod)Serializer.Deserialize(Encoding.UTF8.GetBytes(xml), editor.Toolbox);

            for (int i = 0; i < tables.Count; i++)
            {
                // A table is kept when its SerializableFlag shares a bit with the instrument's
                // lists. A kept table's mass must appear in both the XML and the summary, and the
                // rows of read tables of the same type must sum to 1. Any other table's mass must
                // appear in neither, with no rows read back.
                bool kept = (tables[i].SerializableFlag & lists) != 0;
                string mass = (500.1234m + i).ToString(System.Globalization.CultureInfo.InvariantCulture);
                Assert.True(kept == xml.Contains(mass), tables[i].Title + " saved");
                Assert.True(kept == summary.Contains(mass), tables[i].Title + " summarized");
                Assert.Equal(kept ? 1 : 0, read.Leaves.OfType<TablePresenter>().Where(t => t.GetType() == tables[i].GetType()).Sum(t => t.DataRows));
            }
        }

        [Theory]
        [InlineData("Exactive")]
        [InlineData("Deukalion")]
        [InlineData("ExactiveGC")]
        public void AnExperimentOfEachInstrumentPaintsItsNameOverItsPicture(string instrument)
        {
            Editor editor = NewHost(instrument).Editor;
            // Adds an experiment from the first template and lays it out at the location of a
            // newly created area.
            var experiment = (IActivityNode)Exactive.ExactiveTests.Add(editor, editor.Templates.First());
            experiment.Layout(editor.Toolbox.CreateArea().Location);
            using (var bitmap = new Bitmap(400, 200))
            using (var g = Graphics.FromImage(bitmap))
            using (var region = new Region())
            {
                g.Clear(Color.White);
                // The experiment is painted at scale 1 onto a white 400 by 200 bitmap, and any
                // pixel with brightness below 0.4 counts as dark.
                experiment.Painter.PaintItem(g, experiment, region, 1m);
                // The pictures are blank placeholders, so only the name is dark.
                bool dark = false;
                for (int x = 0; x < bitmap.Width; x++)
                    for (int y = 0; y < bitmap.Height; y++)
                        dark |= bitmap.GetPixel(x, y).GetBrightness() < 0.4f;
                Assert.True(dark);
            }
        }
    }
}
