#region using


using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Framework.Editor;

#endregion using

namespace Brimerel.MethodEditor.Framework.Implementation
{
    /// <summary>
    /// remove dependency on MEFramework on client side
    /// </summary>
    public class EditorProvider : IFramework
    {
        /// <summary>
        /// Creates a new Method Editor
        /// </summary>
        /// <param name="instrumentValues">The intrument values</param>
        /// <returns>A new Method Editor</returns>
        public IMethodEditor CreateEditor(IInstrumentValues instrumentValues)
        {
            // The host is built from the instrument values alone; callers see only the link
            // interfaces.
            return new EditorHost(instrumentValues);
        }
        /// <summary>
        /// Creates a Windows Forms version of the Method Editor
        /// </summary>
        /// <param name="instrumentValues">The instrument values</param>
        /// <returns>The Method Editor</returns>
        public IFormsMethodEditor CreateFormsEditor(IInstrumentValues instrumentValues)
        {
            return new EditorHostForms(instrumentValues);
        }
    }
}
