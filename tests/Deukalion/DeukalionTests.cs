/*
 * Checks the Deukalion editor from the host's side. Each test builds an editor through NewEditor,
 * which first replaces the InstrumentProperties singleton, and then drives it through the shared
 * ExactiveTests helpers that add a template, write the method as XML and read it back. Empty
 * clears the first segment between templates so that each method holds one experiment.
 * WithoutStamps strips the parts of the XML that differ between two writes, so that the written
 * and the read method can be compared as text.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Brimerel.Exactive.Licensing;
using Brimerel.MethodEditor.Deukalion;
using Brimerel.MethodEditor.Framework.Editor;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Management;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.Prometheus.Data;
using MethodEditor.Tests.Exactive;
using MethodEditor.Tests.Framework;
using Xunit;
using Selection = Brimerel.Prometheus.Data.Experiment.Selection;

namespace MethodEditor.Tests.Deukalion
{
    public class DeukalionTests
    {
        /// <summary>
        /// The Deukalion editor as a host builds it, with the host's experiment selection and licences.
        /// </summary>
        private static Editor NewEditor(string instrument = "Deukalion", Selection? selection = null, LicenseDescriptionDictionary licences = null)
        {
            var properties = new InstrumentProperties(instrument);
            // The singleton is global state shared by every test. Setting it here, before the
            // values are built, makes the next editor see this instrument's properties, and each
            // later call replaces it again.
            InstrumentProperties.Singleton = properties;
            var values = new DeukalionValues(null, properties) { ExperimentSelection = selection, SelectableLicenses = licences };
            // Unlike BuildingTests.NewEditor, this passes the static Factories.Get and false as
            // the last argument, rather than the factories from Program.Prepare and true.
            return new Editor(values, Factories.Get, false);
        }

        /// <summary>
        /// The licence of the high mass range experiments, which the licence stand-in never grants: only a test hands it in.
        /// </summary>
        private static LicenseDescriptionDictionary HighMassRange
        {
            // Built anew on each get, so a test that changes the dictionary leaves the other tests
            // untouched.
            get { return new LicenseDescriptionDictionary { { "HighMassRange", new LicenseDescription() } }; }
        }

        private static IEnumerable<string> Experiments(Editor editor)
        {
            // For each template the editor offers, yields the full internal name of the template
            // node's first child, which the group test checks by prefix.
            return editor.Templates.Select(t => ((ITemplate)t.Node).Children[0].FullInternalName);
        }

        /// <summary>
        /// Deletes the experiments of the method's segment, as the sketch's delete does.
        /// </summary>
        private static void Empty(Editor editor)
        {
            // ToList copies the children first, so the loop does not walk a collection that
            // Destroy changes under it.
            foreach (IAction experiment in editor.Method.Children[0].Children.ToList())
                editor.Toolbox.Destroy(experiment);
        }

        private static string WithoutStamps(string xml)
        {
            // Singleline lets .* cross line breaks, and because it is greedy it removes everything
            // from the first <Settings> to the last </Settings>.
            xml = Regex.Replace(xml, "<Settings>.*</Settings>", "", RegexOptions.Singleline);
            // Drops each guid or date attribute together with its value but leaves the space
            // before it, so the same leftover appears on both sides of a comparison.
            return Regex.Replace(xml, "(guid|date)=\"[^\"]*\"", "");
        }

        [Fact]
        public void AMethodWithOneExperimentOfEachTemplateIsReadBackWithTheSameSettings()
        {
            // Both selections run because the factory offers Quant templates only under
            // Selection.Quant, while DeukalionTmt and the HighMassRange licence add the Tmt and
            // Hmr groups.
            foreach (Selection selection in new[] { Selection.Standard, Selection.Quant })
            {
                Editor editor = NewEditor("DeukalionTmt", selection, HighMassRange);
                foreach (INodeInfo template in editor.Templates)
                {
                    // Some experiments stand alone in their segment, so each goes into a method of its own.
                    Empty(editor);
                    ExactiveTests.Add(editor, template);
                    string xml = ExactiveTests.Xml(editor, editor.Method);

                    // Read builds a new method from the XML, and writing that method again must
                    // give the same text once the stamps are removed.
                    IMethod read = ExactiveTests.Read(editor, xml);

                    Assert.Equal(WithoutStamps(xml), WithoutStamps(ExactiveTests.Xml(editor, read)));
                }
            }
        }

        [Fact]
        public void TheOlderVersionOfEachFamilyIsReadAsTheCurrentOne()
        {
            // With no selection the standard templates are walked, with the Tmt group added by the
            // instrument and the Hmr group by the licence.
            Editor editor = NewEditor("DeukalionTmt", licences: HighMassRange);
            foreach (INodeInfo template in editor.Templates)
            {
                Empty(editor);
                IAction added = ExactiveTests.Add(editor, template);
                string xml = ExactiveTests.Xml(editor, editor.Method);
                // Every experiment of the method is written as its previous version, where there is one.
                string older = Regex.Replace(xml, "FullInternalName=\"(Deukalion\\.[A-Za-z_.]+)\\.(\\d+)\"", m =>
                {
                    // For a match on Deukalion.X.3 the groups give Deukalion.X and 3, so previous
                    // is Deukalion.X.2, and the name is replaced only when KnownTypes holds it.
                    string previous = m.Groups[1].Value + "." + (int.Parse(m.Groups[2].Value) - 1);
                    return editor.Toolbox.KnownTypes.ContainsKey(previous) ? "FullInternalName=\"" + previous + "\"" : m.Value;
                });
                if (older == xml)
                    continue; // the family has no older version

                IMethod read = ExactiveTests.Read(editor, older);

                // Reading the previous name must give the type of the current experiment, and
                // Single also asserts that the segment holds exactly one experiment.
                Assert.Equal(added.GetType(), read.Children[0].Children.Single().GetType());
            }
        }

        /// <summary>
        /// The program that loaded the editor releases its values, also after the base tune file had set the APCI flag,
        /// which drops back with the tune files.
        /// </summary>
        [Fact]
        public void TheValuesAreReleasedAfterAnApciTuneFile()
        {
            // Built through Program.Prepare, so the values are those a host program would release.
            Editor editor = BuildingTests.NewEditor("Deukalion");
            var values = (DeukalionValues)editor.Toolbox.InstrumentValues;
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "InstrumentType = Exactive\nApci = true\n");
                // Making the temporary file the reference of the first tune-file switch is what
                // makes the values report HasApci.
                editor.Method.Leaves.OfType<ITimedSwitchTunefiles>().Single().Switches[0].Reference = new TrivialTuneInformation(path);
                Assert.True(values.HasApci);

                // Dispose must clear the APCI flag taken from the tune files and must also drop
                // the selectable licences.
                values.Dispose();

                Assert.False(values.HasApci);
                Assert.Null(values.SelectableLicenses);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void TheGlobalSettingsAreWrittenWithTheMethodAndReadBack()
        {
            Editor editor = NewEditor();
            var values = (DeukalionValues)editor.Toolbox.InstrumentValues;
            values.GlobalSettings.ChromPeakWidth = 22m;
            string xml = ExactiveTests.Xml(editor, editor.Method);
            // The value is changed after writing, so the assertion can only pass if reading the
            // XML brings 22 back.
            values.GlobalSettings.ChromPeakWidth = 5m;

            // The returned method is ignored, because the global settings live in the values that
            // the editor shares and that reading updates.
            ExactiveTests.Read(editor, xml);

            Assert.Equal(22m, values.GlobalSettings.ChromPeakWidth);
        }

        [Fact]
        public void TheFactoryOffersItsGroupsByTheSelectionTheHardwareAndTheLicences()
        {
            // Each NewEditor call replaces the properties singleton, so each list reflects only
            // the arguments of its own call.
            List<string> standard = Experiments(NewEditor()).ToList();
            List<string> quant = Experiments(NewEditor(selection: Selection.Quant)).ToList();
            Assert.DoesNotContain(standard, n => n.StartsWith("Deukalion.Quant."));
            Assert.All(quant, n => Assert.StartsWith("Deukalion.Quant.", n));

            // Each group needs its own trigger: Tmt comes from the DeukalionTmt instrument and Hmr
            // from the HighMassRange licence.
            Assert.DoesNotContain(standard, n => n.StartsWith("Deukalion.Tmt"));
            Assert.Contains(Experiments(NewEditor("DeukalionTmt")), n => n.StartsWith("Deukalion.Tmt"));

            Assert.DoesNotContain(standard, n => n.StartsWith("Deukalion.Hmr"));
            Assert.Contains(Experiments(NewEditor(licences: HighMassRange)), n => n.StartsWith("Deukalion.Hmr"));
        }
    }
}
