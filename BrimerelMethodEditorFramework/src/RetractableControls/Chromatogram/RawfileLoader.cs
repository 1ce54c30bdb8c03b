using System;
using System.IO;
using System.Threading;
using Brimerel.MethodEditor.Framework.Editor.Helper;
using Brimerel.MethodEditor.Framework.Platform;

namespace Brimerel.MethodEditor.Framework.RetractableControls.Chromatogram
{
    /// <summary>
    /// RawfileLoader
    /// </summary>
    internal class RawfileLoader : IDisposable
    {
        #region enum

        /// <summary>
        /// the state of loader
        /// </summary>
        internal enum LoaderState
        {
            /// <summary>
            /// is loading
            /// </summary>
            Loading = 0,
            /// <summary>
            /// is loaded
            /// </summary>
            Loaded = 1,
            /// <summary>
            /// the file does not exist or don't have any data
            /// </summary>
            Invalid = 2,
        }

        #endregion enum

        #region const

        /// <summary>
        /// Appended by SameAs to names that lack an extension.
        /// </summary>
        internal const string DefaultSuffix = "RAW"; //$NON-NLS-1$
        #endregion const

        #region fields

        /// <summary>
        /// the name of the file
        /// </summary>
        private string m_name;

        /// <summary>
        /// the filter strings of rawfile
        /// </summary>
        private string[] m_filters = new string[0];

        /// <summary>
        /// rawfile
        /// </summary>
        private RawFile m_rawfile;

        /// <summary>
        /// low mass of the file
        /// </summary>
        private double m_lowMass;

        /// <summary>
        /// high mass of the file
        /// </summary>
        private double m_highMass = 100000000;

        /// <summary>
        /// the thread that load the rawfile
        /// </summary>
        private Thread m_thread;

        /// <summary>
        /// the state of loader
        /// </summary>
        private LoaderState m_state = LoaderState.Invalid;

        /// <summary>
        /// the event that is pending until the loading finished
        /// </summary>
        private ManualResetEvent m_finished = new ManualResetEvent(false);

        /// <summary>
        /// Zero while live and one once disposed. It is only written through Interlocked.Exchange.
        /// </summary>
        private int m_disposed;

        #endregion field

        #region ctors

        /// <summary>
        /// create a rawfile loader with the <paramref name="filename"/>
        /// </summary>
        /// <param name="filename">the name of the file</param>
        internal RawfileLoader(string filename)
        {
            // A null filename throws here. Trimming makes File.Exists and SameAs use the same
            // name.
            this.m_name = filename.Trim();
            try
            {
                this.m_rawfile = new RawFile();
                // A missing file starts no thread. State stays Invalid, and the event is set so
                // waiters do not block.
                if (!File.Exists(this.Name))
                {
                    this.FinishedEvent.Set();
                    return;
                }
            }
            catch
            {
                // Any failure here also leaves the loader Invalid with the event already set.
                this.FinishedEvent.Set();
                return;
            }
            // Loading is set before the thread starts, so callers never see Invalid while a load
            // is pending.
            this.m_state = LoaderState.Loading;
            this.m_thread = new Thread(this.Load);
            this.m_thread.Name = "RawfileLoader"; //$NON-NLS-1$
            this.m_thread.Start();
        }

        /// <summary>
        /// destructor
        /// </summary>
        ~RawfileLoader()
        {
            try
            {
                // Exceptions are swallowed so the finalizer thread never throws.
                this.Dispose(false);
            }
            catch
            {
            }
        }
        #endregion ctors

        #region methods

        /// <summary>
        /// implement idisposable
        /// </summary>
        /// <param name="disposeEvenManagedStuff">false if called from destructor</param>
        protected void Dispose(bool disposeEvenManagedStuff)
        {
            // Only the first caller gets past this, so a finalizer racing an explicit Dispose, or
            // a second Dispose, does the cleanup once.
            if (Interlocked.Exchange(ref this.m_disposed, 1) != 0)
            {
                return;
            }
            try
            {
                try
                {
                    if (this.m_thread != null)
                    {
                        // Aborting a load that is still running ends it before the raw file is
                        // released; FinishedEvent and Finished may then never be signalled.
                        this.m_thread.Abort();
                    }
                }
                catch
                {
                }
                this.m_thread = null;
            }
            catch
            {
            }
            // Only an explicit Dispose touches the event and other managed fields. The finalizer
            // path leaves them alone because they may already be finalized.
            if (disposeEvenManagedStuff)
            {
                this.m_name = null;
                try
                {
                    this.m_finished.Close();
                    this.m_finished = null;
                }
                catch
                {
                }
                this.m_filters = null;
                this.m_state = LoaderState.Invalid;
            }
            // The raw file is released on both paths, including from the finalizer.
            if (this.m_rawfile != null)
            {
                try
                {
                    this.m_rawfile.Dispose();
                }
                catch
                {
                }
                this.m_rawfile = null;
            }
        }

        /// <summary>
        /// is disposed?
        /// </summary>
        public bool Disposed
        {
            get
            {
                return (this.m_disposed != 0);
            }
        }

        #endregion methods

        #region methods

        /// <summary>
        /// idispose
        /// </summary>
        public virtual void Dispose()
        {
            this.Dispose(true);
            // Cleanup is already done, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// check whether the file with the <paramref name="filename"/> is same as is loading
        /// </summary>
        /// <param name="filename">the file name</param>
        /// <returns>true for same</returns>
        internal bool SameAs(string filename)
        {
            bool returnValue = false;
            if (filename != null)
            {
                try
                {
                    string name = Path.GetFileNameWithoutExtension(filename);
                    string suffix = Path.GetExtension(filename);
                    // Only a name with no extension, or one ending in a dot, gets the default
                    // suffix. For example, "sample" becomes "sample.RAW".
                    if (suffix == "." || suffix == "")
                    {
                        filename = name + "." + RawfileLoader.DefaultSuffix;
                    }
                    // A match is either the trimmed constructor name or, once loaded, the name the
                    // opened file reports. Both comparisons ignore case.
                    if (filename.Equals(this.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        returnValue = true;
                    }
                    else if (this.State == LoaderState.Loaded && filename.Equals(this.Rawfile.FileName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        returnValue = true;
                    }
                }
                catch
                {
                }
            }
            return returnValue;
        }

        #endregion methods

        #region properties

        /// <summary>
        /// get the name of the file
        /// </summary>
        internal string Name
        {
            get
            {
                return this.m_name;
            }
        }

        /// <summary>
        /// get the state of the loader
        /// </summary>
        internal LoaderState State
        {
            get
            {
                return this.m_state;
            }
        }

        /// <summary>
        /// get the event that is pending until the loading finished
        /// </summary>
        internal ManualResetEvent FinishedEvent
        {
            get
            {
                return this.m_finished;
            }
        }

        /// <summary>
        /// the event will be fired, when the filters strings(<see cref="FilterStrings"/>) are ready
        /// </summary>
        internal event EventHandler Finished;

        /// <summary>
        /// get the filter strings of rawfile
        /// </summary>
        internal string[] FilterStrings
        {
            get
            {
                return this.m_filters;
            }
        }

        /// <summary>
        /// get low mass of the file
        /// </summary>
        internal double LowMass
        {
            get
            {
                return this.m_lowMass;
            }
            private set
            {
                this.m_lowMass = value;
            }
        }

        /// <summary>
        /// get high mass of the file
        /// </summary>
        internal double HighMass
        {
            get
            {
                return this.m_highMass;
            }
            private set
            {
                this.m_highMass = value;
            }
        }

        /// <summary>
        /// rawfile
        /// </summary>
        internal RawFile Rawfile
        {
            get
            {
                return this.m_rawfile;
            }
        }

        #endregion properties

        #region methods

        /// <summary>
        /// checks whether the file at given path is readable by the <see cref="RawfileLoader"/>
        /// </summary>
        /// <param name="filename">the path of the file</param>
        /// <param name="instanceData">the instance data</param>
        /// <returns>true if loadable</returns>
        internal static bool IsLoadable(string filename, InstanceData instanceData)
        {
            DateTime writeTime;
            try
            {
                if (!File.Exists(filename))
                {
                    return false;
                }
                writeTime = File.GetLastWriteTimeUtc(filename);
            }
            catch
            {
                return false;
            }
            bool returnValue = false;
            try
            {
                RawfileInfo knownRawfileInfo;
                // A cached answer counts only while the write time is unchanged, so a rewritten
                // file is checked again.
                if (instanceData.KnownRawfiles.TryGetValue(filename, out knownRawfileInfo) && knownRawfileInfo.WriteTime == writeTime)
                {
                    return knownRawfileInfo.Valid;
                }
                using (RawFile currentRawfile = new RawFile())
                {
                    if (currentRawfile.Open(filename, OpenFlag.NoSave)
                        && !currentRawfile.IsError
                        && currentRawfile.IsThereMSData
                        && !currentRawfile.InAcquisition
                        && currentRawfile.SelectInstrument(InstrumentType.MassSpec, 1))
                    {
                        ScanFilter firstFilter = currentRawfile.GetFilterForScanNumber(currentRawfile.FirstSpectrum);
                        double low = currentRawfile.LowMass;
                        double high = currentRawfile.HighMass;
                        // The file is usable only if its first spectrum has a filter and its mass
                        // range is positive and ordered. For example, low 50 and high 2000 passes,
                        // while low 0 fails.
                        returnValue = firstFilter != null && low > 0.0 && high > low;
                    }
                }
            }
            catch
            {
            }
            // Both true and false are cached, including after an exception. A missing or
            // unreadable path returns earlier and is never cached.
            instanceData.KnownRawfiles[filename] = new RawfileInfo(returnValue, writeTime);
            return returnValue;
        }

        /// <summary>
        /// load the file
        /// </summary>
        private void Load()
        {
            LoaderState state = LoaderState.Invalid;
            try
            {
                this.m_rawfile = new RawFile();
                // Conditions are checked in order: the file opens without error, holds MS data, is
                // not still acquiring, and the first mass spectrometer can be selected.
                if (this.m_rawfile.Open(this.Name, OpenFlag.NoSave)
                    && !this.m_rawfile.IsError
                    && this.m_rawfile.IsThereMSData
                    && !this.m_rawfile.InAcquisition
                    && this.m_rawfile.SelectInstrument(InstrumentType.MassSpec, 1))
                {
                    ScanFilter[] filters = this.m_rawfile.GetAutoFilter();
                    this.m_filters = new string[filters.Length];
                    for (int i = 0; i < filters.Length; i++)
                    {
                        this.m_filters[i] = filters[i].ToString();
                    }
                    this.LowMass = this.m_rawfile.LowMass;
                    this.HighMass = this.m_rawfile.HighMass;
                    state = LoaderState.Loaded;
                }
            }
            catch
            {
                // Any exception during open or filter reading leaves the loader Invalid.
                state = LoaderState.Invalid;
            }
            // The final state is written before the event is set, so a woken waiter reads Loaded
            // or Invalid, never Loading.
            this.m_state = state;
            this.FinishedEvent.Set();
            // Handlers run on the loader thread, after FinishedEvent is set.
            if (this.Finished != null)
            {
                this.Finished(this, EventArgs.Empty);
            }
        }

        #endregion methods
    }
}
