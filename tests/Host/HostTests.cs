using System;
using Brimerel.MethodEditor.Framework.Editor;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Host;
using Brimerel.MethodEditor.Link;
using Xunit;

namespace MethodEditor.Tests.Host
{
    public class HostTests
    {
        [Fact]
        public void TheHostOpensTheEditorOfEachInstrumentUpToItsUserInterface()
        {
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

                Assert.Same(values, editor.Editor.Toolbox.InstrumentValues);
                Assert.True(editor.Editor.Toolbox.UiAvailable);
                Assert.IsAssignableFrom<ISegment>(editor.Editor.Method.Children[0]);
                Assert.Equal(instrument.Item2, editor.Editor.Templates.Count);
            }
            SetupPreparationDelegate none;
            Assert.Null(Program.Prepare("Other", out none));
        }
    }
}
