// SetupPreparationDelegate: the host's callback that runs before the method editor is instantiated.
using System.Collections.Generic;
using Brimerel.MethodEditor.Link.Management;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// Called before the method editor is instantiated; hands the editor the instrument's factory providers.
    /// </summary>
    public delegate IList<IFactoryProvider> SetupPreparationDelegate();
}
