/*
 * Tests the framework's method handling against TestInstrumentValues: writing a method to XML and
 * reading it back, refusing XML for another instrument or with an unknown element, and
 * instantiating a host only once.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Brimerel.MethodEditor.Framework.Editor;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Framework.Implementation.Nodes;
using Brimerel.MethodEditor.Link;
using Xunit;

namespace MethodEditor.Tests.Framework
{
    public class MethodTests
    {
        internal static Editor NewEditor(TestInstrumentValues values)
        {
            var host = new EditorHost(values);
            // Instantiate may run only once per host; a second call throws, as the last test
            // shows.
            host.Instantiate(null);
            return host.Editor;
        }

        [Fact]
        public void AMethodIsWrittenToXmlAndReadBackWithTheSameSettings()
        {
            var values = new TestInstrumentValues();
            Editor editor = NewEditor(values);
            IMethod method = editor.Method;
            var segment = (Segment)method.Children[0];
            segment.Duration = 25m;
            var valve = method.Leaves.OfType<TimedSwitchValve>().First();
            valve.Controlled = true;
            valve.SwitchPoints.Add(1.5m);
            valve.SwitchPoints.Add(4m);
            // The resolution is set to 140000 before the method is written and changed to 17500
            // afterwards, so the final check passes only if reading the XML restores 140000 into
            // the same values object.
            values.Resolution = 140000m;

            byte[] xml = Serializer.Serialize(method, editor.Toolbox);
            values.Resolution = 17500m;
            var read = (IMethod)Serializer.Deserialize(xml, editor.Toolbox);

            Assert.Equal(25m, ((Segment)read.Children[0]).Duration);
            // The valve is matched by Id, so a reordering of the leaves does not break the check.
            var readValve = read.Leaves.OfType<TimedSwitchValve>().First(v => v.Id == valve.Id);
            Assert.True(readValve.Controlled);
            Assert.Equal(new[] { 1.5m, 4m }, readValve.SwitchPoints.ToArray());
            Assert.Equal(140000m, values.Resolution);
        }
    
        [Fact]
        public void AMethodForAnotherInstrumentOrWithAnUnknownElementIsRefused()
        {
            Editor editor = NewEditor(new TestInstrumentValues());
            string xml = Encoding.UTF8.GetString(Serializer.Serialize(editor.Method, editor.Toolbox));

            // A changed TargetInstrument is refused with an InvalidOperationException whose
            // message names that instrument.
            byte[] other = Encoding.UTF8.GetBytes(xml.Replace("TargetInstrument=\"TestInstrument\"", "TargetInstrument=\"Other\""));
            var wrongInstrument = Assert.Throws<InvalidOperationException>(() => Serializer.Deserialize(other, editor.Toolbox));
            Assert.Contains("Other", wrongInstrument.Message);

            // Renaming an element type to an unknown name makes the read fail with a
            // SerializationException.
            byte[] unknown = Encoding.UTF8.GetBytes(xml.Replace("Framework.TimedSwitchSyringePump", "Framework.Unknown"));
            Assert.Throws<SerializationException>(() => Serializer.Deserialize(unknown, editor.Toolbox));
        }

        [Fact]
        public void AHostInstantiatesItsEditorOnlyOnce()
        {
            var host = new EditorHost(new TestInstrumentValues());
            host.Instantiate(null);
            Assert.Throws<InvalidOperationException>(() => host.Instantiate(null));
        }
    }
}
