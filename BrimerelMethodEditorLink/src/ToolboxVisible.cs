// ToolboxVisible: the EditorElements flags that show the tools and the templates of the toolbox.
namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// Names the flags of IInstrumentValues.Visible that show the tools palette and the
    /// templates, so they can be tested as ToolboxVisible.Tools and ToolboxVisible.Templates.
    /// </summary>
    public static class ToolboxVisible
    {
        public const EditorElements Tools = EditorElements.Palette;
        public const EditorElements Templates = EditorElements.Templates;
    }
}
