// Stand-in for Brimerel.Xcalibur.VI_1_0: the ole32 structured storage flags (STGM, STGFMT, STGC, STATFLAG) that the method file access passes.
namespace Brimerel.Xcalibur.VI_1_0
{
    using System;

    /// <summary>
    /// Access and creation modes of storages and streams.
    /// </summary>
    [Flags]
    public enum STGM
    {
        /// <summary>Read only.</summary>
        STGM_READ = 0x0,

        /// <summary>Read and write.</summary>
        STGM_READWRITE = 0x2,

        /// <summary>No other opening at the same time.</summary>
        STGM_SHARE_EXCLUSIVE = 0x10,

        /// <summary>Replace an existing element.</summary>
        STGM_CREATE = 0x1000
    }

    /// <summary>
    /// Storage file formats.
    /// </summary>
    public enum STGFMT
    {
        /// <summary>A compound (docfile) storage.</summary>
        STGFMT_DOCFILE = 5
    }

    /// <summary>
    /// Commit modes.
    /// </summary>
    public enum STGC
    {
        /// <summary>Plain commit.</summary>
        STGC_DEFAULT = 0
    }

    /// <summary>
    /// What IStream.Stat returns.
    /// </summary>
    public enum STATFLAG
    {
        /// <summary>Everything, the name included.</summary>
        STATFLAG_DEFAULT = 0
    }
}
