using System;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.InteropServices;

namespace BraraNex.Aves.AvesClipboard
{
	public partial class Manager
	{
		/// <summary>
		/// Clipboard gestita: per ogni file della lista copiata solleva <c>DroppedByteArrayAvailable</c>
		/// </summary>
		/// <returns>1 se la clipboard contiene file, 0 per testo, immagini o clipboard vuota</returns>
		private int getManagedClipboard()
		{
			StringCollection files = null;
			try
			{
				// Sotto Mono la lista di un altro processo può risultare presente ma senza dati
				if (System.Windows.Forms.Clipboard.ContainsFileDropList())
					files = System.Windows.Forms.Clipboard.GetFileDropList();
			}
			catch (Exception)
			{
				files = null;
			}
			if (files == null || files.Count == 0)
				return 0;

			foreach (string filename in files)
				SaveFilename(filename);
			return 1;
		}

		/// <summary>
		/// Legge il file indicato e ne passa il contenuto all'evento
		/// </summary>
		private void SaveFilename(string filename)
		{
			OnDroppedByteArrayAvailable(filename, File.ReadAllBytes(filename));
		}

		/// <summary>
		/// Legge lo stream OLE fino alla fine e ne passa il contenuto all'evento
		/// </summary>
		private void SaveStreamToStream(string filename, NativeMethods.IStream stream)
		{
			using (MemoryStream memory = new MemoryStream())
			{
				byte[] buffer = new byte[4096];
				int read;
				while (NativeMethods.Succeeded(stream.Read(buffer, buffer.Length, out read)) && read > 0)
					memory.Write(buffer, 0, read);
				OnDroppedByteArrayAvailable(filename, memory.ToArray());
			}
		}

		/// <summary>
		/// Legge il blocco di memoria globale (tutta la sua dimensione) e ne passa il contenuto all'evento
		/// </summary>
		private void SaveGlobalToStream(string filename, IntPtr global)
		{
			HandleRef block = new HandleRef(null, global);
			byte[] bytes = new byte[(ulong)NativeMethods.GlobalSize(block)];
			Marshal.Copy(NativeMethods.GlobalLock(block), bytes, 0, bytes.Length);
			NativeMethods.GlobalUnlock(block);
			OnDroppedByteArrayAvailable(filename, bytes);
		}

		/// <summary>
		/// Copia lo storage OLE in un file composto temporaneo e ne passa il contenuto all'evento
		/// </summary>
		private void SaveStorageToStream(string filename, NativeMethods.IStorage storage)
		{
			string tempPath = Path.GetTempFileName();
			try
			{
				NativeMethods.IStorage file;
				Marshal.ThrowExceptionForHR(NativeMethods.StgCreateDocfile(tempPath, NativeMethods.STGM_CREATE | NativeMethods.STGM_READWRITE | NativeMethods.STGM_SHARE_EXCLUSIVE, 0, out file));
				storage.CopyTo(0, IntPtr.Zero, IntPtr.Zero, file);
				file.Commit(0);
				Marshal.ReleaseComObject(file);
				OnDroppedByteArrayAvailable(filename, File.ReadAllBytes(tempPath));
			}
			finally
			{
				File.Delete(tempPath);
			}
		}

		private void OnDroppedByteArrayAvailable(string filename, byte[] bytes)
		{
			DroppedByteArrayAvailableHandler handler = DroppedByteArrayAvailable;
			if (handler != null)
				handler(this, filename, bytes);
		}
	}
}
