// Stand-in for Brimerel.Xcalibur.VI_1_0: the OLE structured storage interface IStorage, as far as the method file access calls it.
namespace Brimerel.Xcalibur.VI_1_0
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    /// <summary>
    /// The COM interface IStorage of ole32 (IID 0000000B-0000-0000-C000-000000000046). The methods keep their
    /// vtable slots; CreateStorage, which nothing calls, is declared rather than left as a gap (_VtblGap), which
    /// the C# compiler lets a class leave out and Mono then can't load the class; the slots after OpenStorage
    /// are not declared. Each call returns its HRESULT.
    /// </summary>
    [ComImport]
    [Guid("0000000B-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IStorage
    {
        /// <summary>
        /// Creates a stream in this storage.
        /// </summary>
        [PreserveSig]
        uint CreateStream([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In] int grfMode, [In] int reserved1, [In] int reserved2,
                          [MarshalAs(UnmanagedType.Interface)] out IStream ppstm);

        /// <summary>
        /// Opens a stream of this storage.
        /// </summary>
        [PreserveSig]
        uint OpenStream([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In] IntPtr reserved1, [In] int grfMode, [In] int reserved2,
                        [MarshalAs(UnmanagedType.Interface)] out IStream ppstm);

        /// <summary>
        /// Creates a substorage of this storage.
        /// </summary>
        [PreserveSig]
        uint CreateStorage([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In] int grfMode, [In] int reserved1, [In] int reserved2,
                           [MarshalAs(UnmanagedType.Interface)] out IStorage ppstg);

        /// <summary>
        /// Opens a substorage of this storage.
        /// </summary>
        [PreserveSig]
        uint OpenStorage([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In, MarshalAs(UnmanagedType.Interface)] IStorage pstgPriority,
                         [In] int grfMode, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] snbExclude,
                         [In] uint reserved, [MarshalAs(UnmanagedType.Interface)] out IStorage ppstg);
    }
}
