using System.Drawing;
using System.Threading;
using Brimerel.MethodEditor.DataProcessing;
using Brimerel.MethodEditor.DataProcessing.Engine;
using Brimerel.MethodEditor.Framework.Editor;
using Brimerel.MethodEditor.Framework.Editor.Internal;
using Xunit;

namespace MethodEditor.Tests.Framework
{
    public class SummaryTests
    {
        [Fact]
        public void TheEngineTurnsTheMethodIntoItsRtfSummary()
        {
            Editor editor = MethodTests.NewEditor(new TestInstrumentValues { Resolution = 35000m });
            using (IDataProcessorEngine engine = DataProcessorEngineFactory.CreateEngine())
            {
                engine.Register(new TextSummaryDataProcessor());
                var input = new TextSummaryDataProcessorInput { Method = editor.Method, LineLength = 80, Font = new Font(FontFamily.GenericMonospace, 9f) };
                IDataProcessorState state = engine.Queue(engine[TextSummaryDataProcessor.InputDataModel, TextSummaryDataProcessor.OutputDataModel], input);
                var finished = new ManualResetEvent(false);
                state.Finished += (s, e) => finished.Set();
                Assert.True(finished.WaitOne(10000));
                Assert.Null(state.ErrorResult);
                string rtf = (string)state.Output;
                Assert.StartsWith("{\\rtf", rtf);
                Assert.Contains("Resolution 35000", rtf);
            }
        }
    }
}
