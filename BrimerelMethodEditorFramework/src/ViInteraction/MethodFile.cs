namespace Brimerel.MethodEditor.Framework.ViInteraction
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;
    using Brimerel.MethodEditor.Framework.Editor.Helper;

    using VI = Brimerel.Xcalibur.VI_1_0;

    /// <summary>
    /// Api to read MMF files
    /// </summary>
    public class StorageAccess
    {
        [DllImport("ole32.dll", PreserveSig = false)]
        public static extern void StgOpenStorageEx(
      [In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName,
      [In] int grfMode,
      [In] int stgFmt,
      [In] int grfAttrs,
      [In] ref STGOPTIONS pStgOptions,
      [In] IntPtr reserved2,
      [In] ref Guid riid,
      [MarshalAs(UnmanagedType.Interface)] out VI.IStorage ppObjectOpen);

		[DllImport("ole32.dll", PreserveSig = false)]
        public static extern void StgOpenStorage(
		[MarshalAs(UnmanagedType.LPWStr)] string pwcsName,
		[In] VI.IStorage pstgPriority,
		[In] int grfMode,
		[In] IntPtr snbExclude,
		[In] uint reserved,
		[MarshalAs(UnmanagedType.Interface)] out VI.IStorage ppstgOpen);

        /// <summary>
        /// Dictates how a System.Runtime.InteropServices.StorageAccess.STGOPTIONS structure is laid out in memory when it is exported to unmanaged code
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        public struct STGOPTIONS
        {
            public ushort usVersion;
            public ushort usReserved;
            public uint ulSectorSize;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwcsTemplateFile;
        }
    }

    /// <summary>
    /// Method file
    /// </summary>
    public class MethodFile
    {
        /// <summary>
        /// Gets the specified method information from the storage
        /// </summary>
        /// <param name="instrumentName">name of instrument</param>
        /// <param name="fileName">File name</param>
        /// <returns> the method for the given instrument and method info</returns>
        public static string ReadMethodFile(string instrumentName, string fileName)
        {
            // Exclusive sharing is passed to both the root open and the substorage open, so the
            // file cannot be opened by another reader while this runs.
            const int accessModeRead = (int)(VI.STGM.STGM_READ | VI.STGM.STGM_SHARE_EXCLUSIVE);
            const int stgFmt = (int)VI.STGFMT.STGFMT_DOCFILE;
            string data = "";
            const int grfAttrs = 0;

            StorageAccess.STGOPTIONS stgOptions;

            stgOptions.usVersion = 1;
            stgOptions.usReserved = 0;
            // The options give version 1 with 512-byte sectors and no template file.
            stgOptions.ulSectorSize = 512;
            stgOptions.pwcsTemplateFile = null;

            // Get the ID of the correct type of storage component containing data
            Guid id = typeof(VI.IStorage).GUID;

            VI.IStorage readStorage = null;
            VI.IStorage instrumentInfoStorage = null;
            try
            {
                // Open the storage at the given path
                StorageAccess.StgOpenStorageEx(fileName, accessModeRead, stgFmt, grfAttrs, ref stgOptions, IntPtr.Zero, ref id, out readStorage);

                // Open the instrument's substorage
                uint numHttpStorages = readStorage.OpenStorage(instrumentName, null, accessModeRead, null, 0, out instrumentInfoStorage);
                // A nonzero return from OpenStorage is treated as the failure HRESULT and becomes
                // the COMException error code.
                if (numHttpStorages != 0)
                {
                    throw new COMException("Can't open private substorage of " + instrumentName + ": " + (int)numHttpStorages, (int)numHttpStorages);
                }

                // Info can be retrived from here
                data = Read(instrumentInfoStorage);
            }


            catch (COMException e)
            {
                // The file name is put in front of the message with no separator, and the original
                // HRESULT is kept.
                throw new COMException(fileName + e.Message, e.ErrorCode);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Both storages are released in the finally block, so they are freed on failure
                // too; either one may still be null if its open failed.
                if (instrumentInfoStorage != null)
                {
                    Marshal.ReleaseComObject(instrumentInfoStorage);
                }

                if (readStorage != null)
                {
                    Marshal.ReleaseComObject(readStorage);
                }
            }

            return data;
        }

        /// <summary>
        /// Reads <see cref="IStream"/> from storage
        /// </summary>
        /// <param name="storage">Active Storage</param>
        /// <returns> Data read from the active Storage</returns>
        internal static string Read(VI.IStorage storage)
        {
            System.Runtime.InteropServices.ComTypes.IStream stream;
            // E_FAIL stays the reported code if a step fails before OpenStream returns, or after
            // it succeeds with 0.
            uint hResult = VI.HResults.E_FAIL;   // set errCode to "Cannot open Method File"

            try
            {
                // Attempt to open data stream
                if ((hResult = storage.OpenStream("Data", IntPtr.Zero, (int)(VI.STGM.STGM_READ | VI.STGM.STGM_SHARE_EXCLUSIVE), 0, out stream)) != 0)
                {
                    throw new COMException("Error opening stream \"Data\" in method file", (int)hResult);
                }

                // Get stream stats
                System.Runtime.InteropServices.ComTypes.STATSTG stats;
                stream.Stat(out stats, (int)VI.STATFLAG.STATFLAG_DEFAULT);

                // The whole stream is read at once, sized from the Stat length, so its contents
                // are assumed to fit in a single byte array.
                byte[] quotaBytes = new byte[stats.cbSize];

                // Read file
                stream.Read(quotaBytes, quotaBytes.Length, (IntPtr)0);

                // Release object for reading file, stream closed
                Marshal.ReleaseComObject(stream);

                // Character encoding                
                Encoding encoding = System.Text.Encoding.Unicode;

                // The bytes are decoded as UTF-16 little-endian, the same encoding Write uses, so
                // a stream of odd length loses its last byte.
                string s = encoding.GetString(quotaBytes);
                
                return TextUtils.Recode(s, encoding.WebName);
            }
            catch (Exception e)
            {
                // Every failure is rethrown as a COMException; after a successful open, hResult is
                // 0, so the error code is 0 as well.
                throw new COMException(e.Message, (int)hResult);
            }
        }

        /// <summary>
        /// Writes into the <see cref="IStream"/> from storage
        /// </summary>
        /// <param name="storage">Active Storage</param>
        /// <param name="data">Data to be saved</param>
        /// <param name="text">Descriptive text of the data to be saved</param>
        internal static void Write(VI.IStorage storage, string data, string text)
        {
            System.Runtime.InteropServices.ComTypes.IStream stream;
            uint hResult = VI.HResults.E_FAIL;  // set errCode to "Cannot write Method File"....

            try
            {
                // STGM_CREATE replaces any existing "Text" stream, so an earlier longer value
                // leaves no tail behind.
                if ((hResult = storage.CreateStream("Text", (int)(VI.STGM.STGM_CREATE | VI.STGM.STGM_READWRITE | VI.STGM.STGM_SHARE_EXCLUSIVE), 0, 0, out stream)) != 0)
                {
                    throw new COMException("Error creating stream \"Text\" in method file", (int)hResult);
                }


                //Text
                Encoding encoding = System.Text.Encoding.Unicode;
                byte[] quotaBytes = encoding.GetBytes(text);
                stream.Write(quotaBytes, quotaBytes.Length, IntPtr.Zero);
                // Each stream is committed and released before the next one is created, so "Text"
                // is already saved even if creating "Data" fails.
                stream.Commit((int)VI.STGC.STGC_DEFAULT);

                // Release object for reading file
                Marshal.ReleaseComObject(stream);
                stream = null;

                //Data
                if ((hResult = storage.CreateStream("Data", (int)(VI.STGM.STGM_CREATE | VI.STGM.STGM_READWRITE | VI.STGM.STGM_SHARE_EXCLUSIVE), 0, 0, out stream)) != 0)
                {
                    throw new COMException("Error creating stream \"Data\" in method file", (int)hResult);
                }

                // "Data" is written as UTF-16 with no byte order mark, which matches what Read
                // expects.
                quotaBytes = encoding.GetBytes(data);
                stream.Write(quotaBytes, quotaBytes.Length, IntPtr.Zero);
                stream.Commit((int)VI.STGC.STGC_DEFAULT);

                // Release object for reading file, stream closed
                Marshal.ReleaseComObject(stream);
                stream = null;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message, (int)hResult);
            }
        }
    }
}
