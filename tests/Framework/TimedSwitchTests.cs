/*
 * Tests the timed switch valves of a method. One test round-trips valve A through the serializer
 * on an instrument that saves only the divert valve; the other checks the summary text for a valve
 * that starts high. Both tests take valve A by its Id "0" and set Controlled before adding switch
 * points.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using Brimerel.MethodEditor.Framework.Editor;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Framework.Implementation.Nodes;
using Brimerel.MethodEditor.Link;
using Xunit;

namespace MethodEditor.Tests.Framework
{
    public class TimedSwitchTests
    {
        [Fact]
        public void ValveAIsReadBackAsValveAOnAnInstrumentThatSavesOnlyTheDivertValve()
        {
            Editor editor = MethodTests.NewEditor(new TestInstrumentValues { Serialized = EditorElements.DivertValve });
            var valveA = editor.Method.Leaves.OfType<TimedSwitchValve>().First(v => v.Id == "0");
            valveA.Controlled = true;
            valveA.SwitchPoints.Add(1.5m);
            valveA.SwitchPoints.Add(4m);

            // Serialize and Deserialize use the same toolbox, so the read method is built against
            // the same instrument values.
            var read = (IMethod)Serializer.Deserialize(Serializer.Serialize(editor.Method, editor.Toolbox), editor.Toolbox);

            // Single also checks that exactly one timed switch was read back, and the switch
            // points must return in order, 1.5 and then 4.
            TimedSwitchValve readValve = read.Leaves.OfType<TimedSwitchValve>().Single();
            Assert.Equal("Divert Valve A", readValve.PublicName);
            Assert.Equal(new[] { 1.5m, 4m }, readValve.SwitchPoints.ToArray());
        }

        [Fact]
        public void TheSummaryOfASwitchThatStartsHighNamesTheLowStateAsItsFirstSwitch()
        {
            Editor editor = MethodTests.NewEditor(new TestInstrumentValues());
            var valveA = editor.Method.Leaves.OfType<TimedSwitchValve>().First(v => v.Id == "0");
            valveA.Controlled = true;
            valveA.StartInLow = false;
            valveA.SwitchPoints.Add(1.5m);

            var summary = new StringBuilder();
            editor.Method.Summarize(summary, CultureInfo.InvariantCulture, SummaryMode.Normal, 0);

            // With StartInLow false, the switch at 1.5 min is expected to name the low state,
            // written as 1-2. Under the invariant culture the time is shown with two decimals as
            // 1.50, and the fields are tab-separated.
            Assert.Contains("At\t1.50\tmin\nSwitches to\t1-2\t", summary.ToString());
        }
    }
}
