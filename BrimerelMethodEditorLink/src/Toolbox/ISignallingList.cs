// ISignallingList<T>: a list that tells its listeners what was added, removed or updated.
using System.Collections.Generic;

namespace Brimerel.MethodEditor.Link.Toolbox
{
    /// <summary>
    /// A list that raises Changed with the added, removed and updated items.
    /// </summary>
    public interface ISignallingList<T> : IList<T>, IDelayedUpdate
    {
        event SignallingListEventHandler<T> Changed;
        void AddRange(IEnumerable<T> items);
        void RemoveRange(IEnumerable<T> items);
        void InsertRangeAt(IEnumerable<T> items, int position);
        void Rearrange(int[] indices);
        ISignallingList<U> ToType<U>() where U : class;
    }
}
