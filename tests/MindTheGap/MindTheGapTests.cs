/*
 * Tests the GC instrument's editor. NewEditor replaces the static InstrumentProperties singleton
 * before building the Editor, and the tests round-trip methods through ExactiveTests.Xml and
 * ExactiveTests.Read. Template<T> picks the one template whose first child is of type T, and
 * Single throws if none or several match. The tests cover a round trip of both experiments,
 * restoring GC settings held on the instrument values, reading an older version name of
 * TargetedSimFullscan, and the inject-time, polarity and segment rules.
 */
using System.Linq;
using Brimerel.MethodEditor.Framework.Editor;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Management;
using Brimerel.MethodEditor.MindTheGap;
using Brimerel.MethodEditor.MindTheGap.FS;
using Brimerel.MethodEditor.MindTheGap.TargetedSim;
using Brimerel.Prometheus.Data;
using MethodEditor.Tests.Exactive;
using Xunit;

namespace MethodEditor.Tests.MindTheGap
{
    public class MindTheGapTests
    {
        private static Editor NewEditor()
        {
            var properties = new InstrumentProperties("ExactiveGC");
            // Each test assigns fresh properties for this key to the shared static before the
            // Editor is constructed.
            InstrumentProperties.Singleton = properties;
            return new Editor(new MindTheGapValues(null, properties), Factories.Get, false);
        }

        private static INodeInfo Template<T>(Editor editor)
        {
            return editor.Templates.Single(t => ((ITemplate)t.Node).Children[0] is T);
        }

        [Fact]
        public void AMethodWithBothExperimentsIsReadBackWithTheSameSettings()
        {
            Editor editor = NewEditor();
            Assert.Equal(2, editor.Templates.Count);
            var fullscan = (PlainFullscan)ExactiveTests.Add(editor, Template<PlainFullscan>(editor));
            ExactiveTests.Add(editor, Template<TargetedSimFullscan>(editor));
            // 120 is set through MaxInjectTimeAuto and checked after the round trip through
            // MaxInjectTime. A value above the minimum is stored as entered.
            fullscan.MaxInjectTimeAuto = 120m;
            string xml = ExactiveTests.Xml(editor, editor.Method);

            IMethod read = ExactiveTests.Read(editor, xml);

            var readFullscan = Assert.IsType<PlainFullscan>(read.Children[0].Children[0]);
            Assert.IsType<TargetedSimFullscan>(read.Children[0].Children[1]);
            Assert.Equal(120m, readFullscan.MaxInjectTime);
        }

        [Fact]
        public void TheGcSettingsAreWrittenWithTheMethodAndReadBack()
        {
            Editor editor = NewEditor();
            var values = (MindTheGapValues)editor.Toolbox.InstrumentValues;
            values.GcSettings.IonizationMode = MindTheGapValues.IonizationModeType.CI;
            values.GcSettings.TransferLineTemperature = 275m;
            values.GcSettings.UseTuneElectronEnergy = false;
            values.GcSettings.ElectronEnergy = 45m;
            // The XML is taken with CI, 275, manual electron energy and 45. The settings are then
            // changed to other values, so the checks below show that Read restores them from the
            // XML.
            string xml = ExactiveTests.Xml(editor, editor.Method);
            values.GcSettings.IonizationMode = MindTheGapValues.IonizationModeType.EI;
            values.GcSettings.TransferLineTemperature = 250m;
            values.GcSettings.UseTuneElectronEnergy = true;
            values.GcSettings.ElectronEnergy = 70m;

            ExactiveTests.Read(editor, xml);

            Assert.Equal(MindTheGapValues.IonizationModeType.CI, values.IonizationModeValue);
            Assert.Equal(275m, values.GcSettings.TransferLineTemperature);
            Assert.False(values.GcSettings.UseTuneElectronEnergy);
            Assert.Equal(45m, values.GcSettings.ElectronEnergy);
        }

        [Fact]
        public void AnOlderTargetedSimIsReadAsTheCurrentVersion()
        {
            Editor editor = NewEditor();
            ExactiveTests.Add(editor, Template<TargetedSimFullscan>(editor));
            // Replacing the version suffix 2 with 1 in the XML gives a method that names the older
            // experiment version.
            string older = ExactiveTests.Xml(editor, editor.Method).Replace("\"ExactiveGC.TargetedSimFullscan.2\"", "\"ExactiveGC.TargetedSimFullscan.1\"");

            IMethod read = ExactiveTests.Read(editor, older);

            // Single also checks that exactly one experiment came back in the first segment.
            Assert.IsType<TargetedSimFullscan>(read.Children[0].Children.Single());
        }

        [Fact]
        public void TheExperimentRulesOfTheGcInstrument()
        {
            Editor editor = NewEditor();
            var values = (MindTheGapValues)editor.Toolbox.InstrumentValues;
            var fullscan = (PlainFullscan)ExactiveTests.Add(editor, Template<PlainFullscan>(editor));

            // Entering the minimum inject time means "auto", stored as -1 and shown as the minimum.
            fullscan.MaxInjectTimeAuto = fullscan.MaxInjectTimeMinimum;
            Assert.Equal(-1m, fullscan.MaxInjectTime);
            Assert.Equal(fullscan.MaxInjectTimeMinimum, fullscan.MaxInjectTimeAutoGui);

            // Electron ionization makes positive ions, whatever polarity is stored; chemical ionization keeps it.
            fullscan.Polarity = InstrumentPolarity.Negative;
            values.GcSettings.IonizationMode = MindTheGapValues.IonizationModeType.EI;
            Assert.Equal(InstrumentPolarity.Positive, fullscan.Polarity);
            values.GcSettings.IonizationMode = MindTheGapValues.IonizationModeType.CI;
            Assert.Equal(InstrumentPolarity.Negative, fullscan.Polarity);

            // Neither experiment is single-instance, so a segment takes the second beside the first.
            ExactiveTests.Add(editor, Template<TargetedSimFullscan>(editor));
            Assert.Equal(2, editor.Method.Children[0].Children.Count);
        }
    }
}
