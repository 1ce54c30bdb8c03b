// ISignallingListEventArgs<T>: what a change of an ISignallingList<T> added, removed and updated.
using System.Collections.Generic;

namespace Brimerel.MethodEditor.Link.Toolbox
{
    /// <summary>
    /// The items of one change of a signalling list; a list without items is empty, not null.
    /// </summary>
    public interface ISignallingListEventArgs<T>
    {
        IList<T> Added { get; }
        IList<T> Removed { get; }
        IList<T> Updated { get; }
    }
}
