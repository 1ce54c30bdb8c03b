/*
 * Exercises the Exactive editor the way a host drives it. NewEditor builds an editor from a named
 * instrument settings file, Add clones a template's experiment into the method's first segment,
 * and Xml and Read turn a method into UTF-8 XML text and back through the editor's toolbox. Tests
 * edit that text with string or regex replacements to produce the case under test. NewEditor also
 * assigns the static InstrumentProperties.Singleton, so every editor built replaces the instrument
 * that the previous one published there.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using Brimerel.MethodEditor.Exactive;
using Brimerel.MethodEditor.Exactive.TopN;
using Brimerel.MethodEditor.Framework.Editor;
using Brimerel.MethodEditor.Framework.Editor.Internal;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Management;
using Brimerel.Prometheus.Data;
using Xunit;

namespace MethodEditor.Tests.Exactive
{
    public class ExactiveTests
    {
        /// <summary>
        /// The editor of the instrument whose settings file has the given name, as a host builds it; with
        /// uiAvailable it is set up as for a user interface, up to the user interface itself.
        /// </summary>
        internal static Editor NewEditor(string instrument, bool uiAvailable = false)
        {
            // The properties are published as the singleton before the editor is constructed, so
            // anything that reads the singleton from then on sees this instrument; a test that
            // builds two editors leaves the second one's properties there.
            var properties = new InstrumentProperties(instrument);
            InstrumentProperties.Singleton = properties;
            return new Editor(new PrometheusValues(null, properties), Factories.Get, uiAvailable);
        }

        /// <summary>
        /// Adds the experiment of a template to the method's segment, as a double click on it in the toolbox does.
        /// </summary>
        internal static IAction Add(Editor editor, INodeInfo template)
        {
            // A template's node holds its experiment as the first child; the clone is what gets
            // linked, so the template in the toolbox stays unchanged and can be added again.
            var copy = (IAction)((ICloneable)((ITemplate)template.Node).Children[0]).Clone();
            // The method's first child is taken as the segment that all added experiments go into.
            var segment = (ISegment)editor.Method.Children[0];
            // Both checks are asserted before linking, so a template the segment refuses fails
            // here rather than inside EstablishLink.
            Assert.True(segment.Accepts(copy) && copy.CanLinkTo(segment));
            Assert.True(editor.Toolbox.EstablishLink(segment, copy, false));
            return copy;
        }

        /// <summary>
        /// Decoding the serializer's UTF-8 bytes to a string lets the tests rewrite tags and
        /// attributes with plain string and regex replacements.
        /// </summary>
        internal static string Xml(Editor editor, IMethod method)
        {
            return Encoding.UTF8.GetString(Serializer.Serialize(method, editor.Toolbox));
        }

        /// <summary>
        /// This is the inverse of Xml: the text is encoded back to UTF-8, and the result is cast to
        /// IMethod, which throws if something other than a method was read.
        /// </summary>
        internal static IMethod Read(Editor editor, string xml)
        {
            return (IMethod)Serializer.Deserialize(Encoding.UTF8.GetBytes(xml), editor.Toolbox);
        }

        /// <summary>
        /// The method without its time stamps and without the instrument settings, which a method that is
        /// read but not the editor's own keeps as they were read (the global settings have a test of their own).
        /// </summary>
        private static string WithoutStamps(string xml)
        {
            // Singleline lets .* span newlines, so a multi-line Settings block goes; the greedy
            // match runs from the first <Settings> to the last </Settings>.
            xml = Regex.Replace(xml, "<Settings>.*</Settings>", "", RegexOptions.Singleline);
            // Only the attribute text is removed and the space before it stays, which is harmless
            // because both sides of a comparison are stripped the same way.
            return Regex.Replace(xml, "(guid|date)=\"[^\"]*\"", "");
        }

        [Fact]
        public void AMethodWithOneExperimentOfEachTemplateIsReadBackWithTheSameSettings()
        {
            Editor editor = NewEditor("Exactive");
            foreach (INodeInfo template in editor.Templates)
                Add(editor, template);
            // With count 1 only the first matching resolution changes; if, say, four experiments
            // each have 70000, the first gets 35000 and three keep 70000. The read method
            // therefore differs from the defaults in one place.
            var resolution = new Regex("<Resolution FullInternalName=\"int\">70000</Resolution>");
            string xml = resolution.Replace(Xml(editor, editor.Method), "<Resolution FullInternalName=\"int\">35000</Resolution>", 1);

            IMethod read = Read(editor, xml);

            // The experiments must come back as the same node types, in the same order.
            Assert.Equal(editor.Method.Children[0].Children.Select(n => n.GetType()), read.Children[0].Children.Select(n => n.GetType()));
            // Equal text shows that every setting, the one edited resolution included, survives
            // the read.
            Assert.Equal(WithoutStamps(xml), WithoutStamps(Xml(editor, read)));
        }

        [Fact]
        public void AnOlderTopNIsReadAsTheCurrentVersion()
        {
            Editor editor = NewEditor("Exactive");
            // Single fails unless exactly one template has a TopN_Fullscan as its experiment.
            Add(editor, editor.Templates.Single(t => ((ITemplate)t.Node).Children[0] is TopN_Fullscan));
            // Both the full scan's tag and its MS/MS child's tag are marked as version 2, so the
            // whole experiment looks like it was written by the older version.
            string older = Xml(editor, editor.Method).Replace("\"Exactive.TopN.3\"", "\"Exactive.TopN.2\"").Replace("\"Exactive.TopN_MsMs.3\"", "\"Exactive.TopN_MsMs.2\"");

            IMethod read = Read(editor, older);

            var fullscan = Assert.IsType<TopN_Fullscan>(read.Children[0].Children.Single());
            Assert.IsType<TopN_MsMs>(fullscan.Children.Single());
            // Writing the read method again produces version 3, so the older data were taken in as
            // the current version.
            Assert.Contains("\"Exactive.TopN.3\"", Xml(editor, read));
        }

        [Fact]
        public void TheGlobalSettingsAreWrittenWithTheMethodAndReadBack()
        {
            Editor editor = NewEditor("Exactive");
            var values = (PrometheusValues)editor.Toolbox.InstrumentValues;
            values.GlobalSettings.HonourLockMasses = HonourLockMass.Off;
            values.GlobalSettings.ChromPeakWidth = 12m;
            values.GlobalSettings.LockMassTolerance = new Brimerel.MethodEditor.Generic.NumberWithUnit(5m, "ppm");
            string xml = Xml(editor, editor.Method);
            // The settings are overwritten after the XML is taken, so the assertions below hold
            // only if reading the XML restores them into the same values object.
            values.GlobalSettings.HonourLockMasses = HonourLockMass.Best;
            values.GlobalSettings.ChromPeakWidth = 3m;
            values.GlobalSettings.LockMassTolerance = new Brimerel.MethodEditor.Generic.NumberWithUnit(0m, "default");

            // The read method itself is discarded; only its effect on the shared global settings
            // is checked.
            Read(editor, xml);

            Assert.Equal(HonourLockMass.Off, values.GlobalSettings.HonourLockMasses);
            Assert.Equal(12m, values.GlobalSettings.ChromPeakWidth);
            Assert.Equal(5m, values.GlobalSettings.LockMassTolerance.Number);
            Assert.Equal("ppm", values.GlobalSettings.LockMassTolerance.Unit);
        }

        [Fact]
        public void TheSummaryTextNamesTheExperiments()
        {
            Editor editor = NewEditor("Exactive");
            foreach (INodeInfo template in editor.Templates)
                Add(editor, template);
            var input = new TextSummaryDataProcessorInput { Method = editor.Method, LineLength = 80, Font = System.Drawing.SystemFonts.DefaultFont };

            string rtf = (string)new TextSummaryDataProcessor().Process(input);

            Assert.Contains("Full MS", rtf);
            Assert.Contains("dd-AIF", rtf);
            // The text is expected to show 70000 with a comma group separator.
            Assert.Contains("70,000", rtf);
        }

        [Fact]
        public void AMethodThatNeedsALicenceTheInstrumentLacksIsRefusedOnLoad()
        {
            Editor editor = NewEditor("Exactive", uiAvailable: true);
            // A new method writes an empty RequiredLicenses element; naming a licence in it makes
            // the method need something this instrument's editor does not grant.
            string xml = Xml(editor, editor.Method).Replace("<RequiredLicenses></RequiredLicenses>", "<RequiredLicenses>IncreasedResolution</RequiredLicenses>");

            var refused = Assert.Throws<SerializationException>(() => Read(editor, xml));
            Assert.Contains("IncreasedResolution", refused.Message);
        }

        [Fact]
        public void OnlyAnInstrumentWithHcdOffersTheFragmentationExperiments()
        {
            // The full Exactive offers four templates, while the one without HCD keeps only Full
            // MS.
            Assert.Equal(4, NewEditor("Exactive").Templates.Count);
            INodeInfo only = NewEditor("ExactiveWithoutHcd").Templates.Single();
            Assert.Equal("Full MS", only.Node.UserName);
        }

        [Fact]
        public void TheD20AnalyserGivesItsOwnResolutions()
        {
            // Each editor's values are kept in their own variable, so they remain separate objects
            // even though the second editor replaces the singleton.
            var standard = (PrometheusValues)NewEditor("Exactive").Toolbox.InstrumentValues;
            var d20 = (PrometheusValues)NewEditor("ExactiveD20").Toolbox.InstrumentValues;
            Assert.Contains(140000m, standard.Resolutions.Select(r => r.Value));
            Assert.Contains(240000m, d20.Resolutions.Select(r => r.Value));
            // 140000 is offered by the standard analyser but not by the D20, which offers 240000
            // instead.
            Assert.DoesNotContain(140000m, d20.Resolutions.Select(r => r.Value));
        }
    }
}
