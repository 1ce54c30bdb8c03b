using System;

namespace Brimerel.MethodEditor.Link.Data
{
    /// <summary>
    /// An object that tells its listeners when its content changes.
    /// </summary>
    public interface IChanged
    {
        event EventHandler Changed;
    }
}
