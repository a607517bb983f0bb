/*
 * Interop declarations for reading content out of the Windows OLE clipboard. OleGetClipboard
 * yields an IOleDataObject, whose OleGetData fills a STGMEDIUM for a given FORMATETC. The medium
 * holds a stream, a storage or a global memory handle, read through IStream, IStorage or the
 * Global functions, and is then released with ReleaseStgMedium. HRESULTs come back as int and are
 * tested with Succeeded or Failed.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BraraNex.Aves.AvesClipboard
{
	/// <summary>
	/// Dichiarazioni delle API di Windows per la clipboard OLE (ole32, kernel32, user32)
	/// </summary>
	internal static class NativeMethods
	{
		/// <summary>
		/// Mode flags combined with OR for StgCreateDocfile: create or overwrite, read and write,
		/// and deny sharing.
		/// </summary>
		public const int STGM_READWRITE = 0x2;
		public const int STGM_SHARE_EXCLUSIVE = 0x10;
		public const int STGM_CREATE = 0x1000;

		#region Interfacce COM

		/// <summary>
		/// IDataObject di OLE: serve solo GetData, il primo metodo dopo IUnknown
		/// </summary>
		[ComImport, Guid("0000010E-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IOleDataObject
		{
			/// <summary>
			/// PreserveSig returns the HRESULT instead of throwing. This member binds to GetData
			/// only by its vtable slot, so nothing may be declared before it.
			/// </summary>
			[PreserveSig]
			int OleGetData([In, MarshalAs(UnmanagedType.LPStruct)] FORMATETC pFormatetc, [In, Out, MarshalAs(UnmanagedType.LPStruct)] STGMEDIUM pMedium);
		}

		[ComImport, Guid("0000000C-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IStream
		{
			/// <summary>
			/// Fills pv with up to cb bytes and reports the count in pcbRead. A success code with
			/// zero bytes read marks the end of the stream.
			/// </summary>
			[PreserveSig]
			int Read([Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] pv, int cb, out int pcbRead);
		}

		/// <summary>
		/// IStorage: i metodi non usati occupano solo il loro posto nella tabella virtuale
		/// </summary>
		[ComImport, Guid("0000000B-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IStorage
		{
			/// <summary>
			/// Member order mirrors the native vtable, so adding, removing or reordering any
			/// declaration makes every call land on the wrong method.
			/// </summary>
			void _VtblGap1_4();
			void CopyTo(int ciidExclude, IntPtr rgiidExclude, IntPtr snbExclude, IStorage pstgDest);
			void _VtblGap2_1();
			void Commit(int grfCommitFlags);
		}

		#endregion

		#region Strutture

		/// <summary>
		/// These are classes so that LPStruct marshaling passes them by pointer. Field order must
		/// match the native structs.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public sealed class FORMATETC
		{
			public ushort cfFormat;
			public IntPtr ptd;
			public uint dwAspect;
			public int lindex;
			public int tymed;
		}

		[StructLayout(LayoutKind.Sequential)]
		public sealed class STGMEDIUM
		{
			public int tymed;
			public IntPtr unionmember;
			public IntPtr pUnkForRelease;
		}

		/// <summary>
		/// Forma comune dei descrittori ANSI e Unicode
		/// </summary>
		public struct FILEDESCRIPTOR
		{
			public uint dwFlags;
			public Guid clsid;
			public System.Drawing.Size sizel;
			public System.Drawing.Point pointl;
			public uint dwFileAttributes;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
			public uint nFileSizeHigh;
			public uint nFileSizeLow;
			/// <summary>
			/// Here the name has no fixed size, so only the A and W forms below match the native
			/// layout, where the name is stored inline.
			/// </summary>
			public string cFileName;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct FILEDESCRIPTORA
		{
			public uint dwFlags;
			public Guid clsid;
			public System.Drawing.Size sizel;
			public System.Drawing.Point pointl;
			public uint dwFileAttributes;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
			public uint nFileSizeHigh;
			public uint nFileSizeLow;
			/// <summary>
			/// 260 single-byte characters here, and 260 UTF-16 characters in FILEDESCRIPTORW
			/// because of its CharSet.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string cFileName;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct FILEDESCRIPTORW
		{
			public uint dwFlags;
			public Guid clsid;
			public System.Drawing.Size sizel;
			public System.Drawing.Point pointl;
			public uint dwFileAttributes;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
			public uint nFileSizeHigh;
			public uint nFileSizeLow;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string cFileName;
		}

		/// <summary>
		/// Solo il numero dei descrittori che seguono
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct FILEGROUPDESCRIPTORW
		{
			public uint cItems;
		}

		#endregion

		#region Formati della shell

		/// <summary>
		/// Formati della shell, registrati per nome
		/// </summary>
		public static class ShellClipboardFormats
		{
			/// <summary>
			/// GetFormat registers each name on first use and returns its numeric id. These run
			/// once, when the class is first touched.
			/// </summary>
			public static readonly DataFormats.Format CFSTR_FILENAMEW = DataFormats.GetFormat("FileNameW");
			public static readonly DataFormats.Format CFSTR_FILEDESCRIPTORW = DataFormats.GetFormat("FileGroupDescriptorW");
			public static readonly DataFormats.Format CFSTR_FILEDESCRIPTORA = DataFormats.GetFormat("FileGroupDescriptor");
			public static readonly DataFormats.Format CFSTR_FILECONTENTS = DataFormats.GetFormat("FileContents");
		}

		#endregion

		#region Funzioni

		[DllImport("ole32.dll", EntryPoint = "OleGetClipboard")]
		private static extern int OleGetClipboardNative([MarshalAs(UnmanagedType.Interface)] out IOleDataObject data);

		/// <summary>
		/// L'oggetto dati OLE della clipboard (sotto Mono un parametro ref di interfaccia torna nullo, per cui si usa out)
		/// </summary>
		public static int OleGetClipboard(ref IOleDataObject data)
		{
			// The incoming value of data is ignored and replaced by whatever the native call
			// writes.
			return OleGetClipboardNative(out data);
		}

		/// <summary>
		/// Frees what the medium holds, according to tymed or through pUnkForRelease. It belongs
		/// after every successful OleGetData.
		/// </summary>
		[DllImport("ole32.dll")]
		public static extern void ReleaseStgMedium(STGMEDIUM pmedium);

		/// <summary>
		/// Unicode so that the name reaches the wide-character API.
		/// </summary>
		[DllImport("ole32.dll", CharSet = CharSet.Unicode)]
		public static extern int StgCreateDocfile(string pwcsName, int grfMode, int reserved, out IStorage ppstgOpen);

		[DllImport("kernel32")]
		public static extern IntPtr GlobalLock(HandleRef hMem);

		[DllImport("kernel32")]
		public static extern bool GlobalUnlock(HandleRef hMem);

		[DllImport("kernel32")]
		public static extern UIntPtr GlobalSize(HandleRef hMem);

		/// <summary>
		/// Any non-negative HRESULT counts as success, so both S_OK (0) and S_FALSE (1) pass. Error
		/// codes such as 0x80004005 are negative as int.
		/// </summary>
		public static bool Succeeded(int hr)
		{
			return hr >= 0;
		}

		public static bool Failed(int hr)
		{
			return hr < 0;
		}

		#endregion
	}
}
