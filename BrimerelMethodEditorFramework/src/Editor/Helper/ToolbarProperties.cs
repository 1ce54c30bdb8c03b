// ToolbarProperties: the bits of IInstrumentValues.Properties that concern the tools and templates bar.
using Brimerel.MethodEditor.Link;

namespace Brimerel.MethodEditor.Framework.Editor.Helper
{
    /// <summary>
    /// Masks of the instrument's editor properties for the tools and templates bar.
    /// </summary>
    internal static class ToolbarProperties
    {
        /// <summary>
        /// Set when template groups may be dropped onto the templates list.
        /// </summary>
        internal const EditorProperties ToolStripMask = EditorProperties.ToolStripMask;
    }
}
