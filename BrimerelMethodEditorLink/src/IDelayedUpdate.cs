// IDelayedUpdate: an object whose change events can be held back while a batch of changes runs.
using System;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// Holds back change events until the returned object is disposed.
    /// </summary>
    public interface IDelayedUpdate
    {
        IDisposable GetDelayedUpdate();
    }
}
