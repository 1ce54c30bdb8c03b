/*
 * Tests the method summary in two forms. The engine path registers a summary processor, queues an
 * input through it and blocks on the state's Finished event before reading the RTF output. The
 * plain-text path drives the translator directly, calling Parse and then Layout, and compares the
 * result after line endings are normalized. The RTF test also checks that the instrument's own
 * Resolution setting, which TestInstrumentValues writes in Summarize, reaches the summary.
 */
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Threading;
using Brimerel.MethodEditor.DataProcessing;
using Brimerel.MethodEditor.DataProcessing.Engine;
using Brimerel.MethodEditor.Framework.Editor;
using Brimerel.MethodEditor.Framework.Editor.Internal;
using Brimerel.MethodEditor.Framework.Translator;
using Xunit;

namespace MethodEditor.Tests.Framework
{
    public class SummaryTests
    {
        [Fact]
        public void TheEngineTurnsTheMethodIntoItsRtfSummary()
        {
            // 35000 differs from the TestInstrumentValues default of 70000, so finding it in the
            // RTF shows that the configured value reached Summarize.
            Editor editor = MethodTests.NewEditor(new TestInstrumentValues { Resolution = 35000m });
            // The wait happens inside the using block, so the queued job is waited for before the
            // engine is disposed.
            using (IDataProcessorEngine engine = DataProcessorEngineFactory.CreateEngine())
            {
                engine.Register(new TextSummaryDataProcessor());
                var input = new TextSummaryDataProcessorInput { Method = editor.Method, LineLength = 80, Font = new Font(FontFamily.GenericMonospace, 9f) };
                // The indexer picks a processor by its input and output data models, and it finds
                // one here because the summary processor was registered just above.
                IDataProcessorState state = engine.Queue(engine[TextSummaryDataProcessor.InputDataModel, TextSummaryDataProcessor.OutputDataModel], input);
                var finished = new ManualResetEvent(false);
                state.Finished += (s, e) => finished.Set();
                // WaitOne returns true once Finished has set the event. After 10 seconds it
                // returns false, which fails the test instead of letting it hang.
                Assert.True(finished.WaitOne(10000));
                // ErrorResult is checked before the cast, so a failing processor shows as an error
                // rather than as a wrong-typed or null Output.
                Assert.Null(state.ErrorResult);
                string rtf = (string)state.Output;
                Assert.StartsWith("{\\rtf", rtf);
                Assert.Contains("Resolution 35000", rtf);
            }
        }

        /// <summary>
        /// The plain-text layout that a method file's summary is saved in: a newline after a full line, text after a
        /// table, and a table row with fewer cells than the table has columns.
        /// </summary>
        [Theory]
        [InlineData("0123456789{\\b x\ny}", 10, "0123456789\nx\ny\n")]
        [InlineData("hello\\T 1\ny\n\nabcdefghij klmnop", 20, "hello\ny\nabcdefghij klmnop\n")]
        [InlineData("\\T 1\t1\t1\na\tb\tc\nd\n\n", 20, "a      b      c\nd\n")]
        public void ThePlainTextSummaryKeepsEachCharacterAndLineWidth(string summary, int width, string expected)
        {
            var translator = new PureTextSummaryTranslator();
            // Parse must run before Layout, which wraps the parsed summary to the given width.
            translator.Parse(new StringBuilder(summary), CultureInfo.InvariantCulture);
            string text;
            translator.Layout(out text, width);
            // Any CRLF breaks that Layout writes become bare \n here, so the expected strings can
            // use \n alone.
            Assert.Equal(expected, text.Replace("\r\n", "\n"));
        }
    }
}
