// IMethodEditorBase: what every kind of method editor host offers.
using System.Collections.Generic;
using Brimerel.MethodEditor.Link.Data;

namespace Brimerel.MethodEditor.Link
{
    /// <summary>
    /// A method editor whose method the acquisition program loads from and saves to the instrument's substorage
    /// of its method file, an ole32 IStorage. Building, loading and saving take a save point.
    /// </summary>
    public interface IMethodEditorBase
    {
        /// <summary>
        /// Replaces the editor's method with the one in the storage; a method of another instrument or version is
        /// refused and the editor's method is left as it was.
        /// </summary>
        void Load(object storage);

        /// <summary>
        /// Writes the method (its XML) and its plain-text summary into the storage.
        /// </summary>
        void Save(object storage);

        /// <summary>
        /// The audit entries of the changes since the last save point.
        /// </summary>
        IList<Cfr21Entry> GetAuditEntries();

        /// <summary>
        /// Whether the method changed since the last save point.
        /// </summary>
        bool IsModified { get; }
    }
}
