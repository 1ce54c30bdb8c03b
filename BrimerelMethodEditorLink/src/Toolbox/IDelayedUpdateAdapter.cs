// IDelayedUpdateAdapter: named events of a node that wait while a delayed update is open.
using System;

namespace Brimerel.MethodEditor.Link.Toolbox
{
    /// <summary>
    /// Holds named events for its owner. Fire raises an event at once, or once when the last
    /// delayed update handed out by GetDelayedUpdate ends.
    /// </summary>
    public interface IDelayedUpdateAdapter : IDelayedUpdate
    {
        void Register(string name, EventHandler eh);
        void Unregister(string name, EventHandler eh);
        void Fire(string name);
    }
}
