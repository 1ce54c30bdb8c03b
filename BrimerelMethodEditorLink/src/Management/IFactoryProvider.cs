// IFactoryProvider: what a plug-in's Factories.Get() hands the editor.
using System.Collections.Generic;

namespace Brimerel.MethodEditor.Link.Management
{
    /// <summary>
    /// Provides the factories of an instrument's experiments.
    /// </summary>
    public interface IFactoryProvider
    {
        IList<IFactory> MethodEditorFactories { get; }
    }
}
