namespace BraraNex.Aves.AvesClipboard
{
	/// <summary>
	/// Gestore della clipboard di Windows
	/// </summary>
	public partial class Manager
	{

		# region  Dichiarazioni

		#region Delegati
		
		/// <summary>
		/// Delegato per l'evento <c>DroppedByteArrayAvailable</c>
		/// </summary>
		public event DroppedByteArrayAvailableHandler DroppedByteArrayAvailable;

		#endregion

		#region Import modulo "user32.dll" per la gestione degli eventi se non gestire attraverso il Framework .NET (Gestione della clipboard)

		#region Import modulo "user32.dll"

		/// <summary>
		/// Apertura della clipboard

		/// </summary>
		/// <param name="hwnd">Handle della finestra da utilizzare 

		/// </param>
		/// <returns>Risultato dell'operazione</returns>
		[
		System.Runtime.InteropServices.DllImport("user32.dll",SetLastError=true)]
		private static extern bool OpenClipboard(System.IntPtr hwnd);
		/// <summary>
		/// Creazione dell'oggetto della clipboard
		/// </summary>
		/// <returns>Risultato dell'operazione</returns>
		[
		System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern bool EmptyClipboard();
		/// <summary>
		/// Chiusura della clipboard
		/// </summary>
		/// <returns>Risultato dell'operazione</returns>
		[
		System.Runtime.InteropServices.DllImport("user32.dll",SetLastError=true)]
		private static extern bool CloseClipboard();

		#endregion

		#region Funzioni pubbliche e costanti

		/// <summary>
		/// Apertura e chiusura della clipboard
		/// </summary>
		/// <returns>Valore booleano che definisce l'operazione di apertura e chiusura della clipboard</returns>
		public static bool Clear()
		{
			// True only tells that the clipboard could be opened; the results of EmptyClipboard
			// and CloseClipboard are not checked. A null owner handle ties the open clipboard to
			// the current task.
			if(OpenClipboard(System.IntPtr.Zero))
			{
				// The clipboard stays held between OpenClipboard and CloseClipboard, so
				// CloseClipboard has to follow whatever EmptyClipboard does.
				EmptyClipboard();
				CloseClipboard();
				
				return true;
			}
			else
			{
				return false;
			}
		}

		#endregion

		#endregion

		#endregion

		#region Inizializzazione e gestione della clipboard 

		public Manager()
		{
		}
		/// <summary>
		/// Funzione per ottenere la clipboard (gestita e non gestita)
		/// in cui viene chiamata la funzione <c>managedClipboard</c> per la visualizzazione del contenuto della clipboard gestita e la funzione <c>unmanagedClipboard</c> per la visualizzazione del contenuto della clipboard non gestita
		/// </summary>
		/// <returns>File</returns>
		public int GetClipboard()
		{
			// Only a result of 1 from the managed path stops here; any other value falls through
			// to the OLE path.
			int ret = getManagedClipboard();
			if (ret == 1)
				return ret;
			
			// Returns 1 when described files or a file name were handed on, 0 otherwise.
			return getUnmanagedClipboard();
		}

		#region Funzioni

		#region Funzioni per la gestione delle clipboard non gestite e gestite 

		/// <summary>
		/// Nome del file
		/// </summary>
		/// <param name="dataObject">Object</param>
		/// <returns>Nome del file memorizzato</returns>
		private unsafe string GetFilename(BraraNex.Aves.AvesClipboard.NativeMethods.IOleDataObject dataObject)
		{
			BraraNex.Aves.AvesClipboard.NativeMethods.STGMEDIUM medium = new BraraNex.Aves.AvesClipboard.NativeMethods.STGMEDIUM();

			//Specifica il formato ritornato
			BraraNex.Aves.AvesClipboard.NativeMethods.FORMATETC formatetc = new BraraNex.Aves.AvesClipboard.NativeMethods.FORMATETC();
			formatetc.cfFormat = 
				(ushort)BraraNex.Aves.AvesClipboard.NativeMethods.ShellClipboardFormats.CFSTR_FILENAMEW.Id;
			//il contenuto dell'oggetto deve essere ottenuto o memorizzato in un'area nucleare
			formatetc.dwAspect = (uint)System.Runtime.InteropServices.ComTypes.DVASPECT.DVASPECT_CONTENT;
			//il dispositivo predefinito viene determinato dalla variabile indice per tutti i dispositivi
			formatetc.lindex = -1;
			//null è la destinazione predefinita
			formatetc.ptd = (System.IntPtr)0;
			//indica il tipo di media ricevuto schierato in STGMEDIUM
			formatetc.tymed = 
				(int)
				(System.Runtime.InteropServices.ComTypes.TYMED.TYMED_ISTORAGE |
				 System.Runtime.InteropServices.ComTypes.TYMED.TYMED_ISTREAM |
				 System.Runtime.InteropServices.ComTypes.TYMED.TYMED_HGLOBAL |
				 System.Runtime.InteropServices.ComTypes.TYMED.TYMED_FILE);

			dataObject.OleGetData(formatetc, medium);

			// The block is read as a null-terminated UTF-16 string, and the string constructor
			// copies the characters, so the block can be unlocked and released straight after.
			string data = new string((char*)
			                         (System.IntPtr)
			                         BraraNex.Aves.AvesClipboard.
			                         NativeMethods.GlobalLock(
				                         new System.Runtime.InteropServices.HandleRef(null, medium.unionmember)));
			BraraNex.Aves.AvesClipboard.NativeMethods.
				GlobalUnlock(
					new System.Runtime.InteropServices.HandleRef(null, medium.unionmember));
			BraraNex.Aves.AvesClipboard.NativeMethods.
				ReleaseStgMedium(medium);
			
			// A name with no dot counts as no file name: "C:\temp\report" becomes empty,
			// "report.pdf" is kept. The empty string tells the caller to return 0.
			if (data == null || data.IndexOf('.') < 0)
				data = string.Empty;
			
			return data;
		}

		/// <summary>
		/// Traccia l'oggetto OLE di dataobject e memorizza i risultati se possibile con la clipboard non gestita (chiamata dalla funzione <c>getUnmanagedClipboard</c>)
		/// </summary>
		/// <param name="dataObject">Clipboard OLE representata da un puntatore a <code>IOleDataObject</code></param>
		/// <returns>Codice HRESULT dell'ultima operazione di memorizzazione</returns>
		private int CopyFileContents(BraraNex.Aves.AvesClipboard.NativeMethods.IOleDataObject dataObject, BraraNex.Aves.AvesClipboard.NativeMethods.FILEDESCRIPTOR[] files)
		{
			// This is E_FAIL, and it is returned unchanged when the descriptor array is empty.
			int hr = -2147467259; //E_Unspecified
			BraraNex.Aves.AvesClipboard.NativeMethods.STGMEDIUM medium = new BraraNex.Aves.AvesClipboard.NativeMethods.STGMEDIUM();
			if (files.Length != 0)
			{
				// hr is overwritten for each item, so the result reflects only the last
				// descriptor, and an earlier failure is hidden by a later success.
				for (int i = 0; i < files.Length; ++i)
				{
					string filename = files[i].cFileName;
					//Se il file può essere messo nella clipboard non gestita
					if ((files[i].dwFileAttributes & 
					     (uint)System.IO.FileAttributes.Directory) != 
					    (uint)System.IO.FileAttributes.Directory)
					{
						// i is passed as lindex, which picks the i-th CFSTR_FILECONTENTS stream,
						// so the streams must be in the same order as the descriptors.
						hr = SaveToFile(
							dataObject, 
							BraraNex.Aves.AvesClipboard.NativeMethods.
								ShellClipboardFormats.CFSTR_FILECONTENTS, 
							i, 
							filename);
					}
					else
					{
						//La directory sta tenendo traccia, ma ogni contenuto del file lo controlla
						//il modello attuale è tale che il FDF_NO_PROGRESSUI dovrebbe sopprimere le
						//richieste di scrittura per le directory.  Tuttavia, qualche applicazione lo
						//richiede ancora e deve essere ignorato
						hr = -1;
					}
				}
				BraraNex.Aves.AvesClipboard.NativeMethods.
					ReleaseStgMedium(medium);
			}
			return hr;
		}

		/// <summary>
		/// Controlla la clipboard e determina il contenuto solo se il contenuto è un FileDescriptor (utilizzata dalla funzione <c>getUnmanagedClipboard</c> per controllare l'array dei FILEDESCRIPTORS)
		/// </summary>
		/// <param name="dataObject">Clipboard OLE representata da un puntatore a <code>IOleDataObject</code></param>
		/// <returns>Descriptor Array, oppure un array vuoto se non è stato identificato nessun contenuto valido</returns>
		private BraraNex.Aves.AvesClipboard.NativeMethods.FILEDESCRIPTOR[] GetFileDescriptorArray(BraraNex.Aves.AvesClipboard.NativeMethods.IOleDataObject dataObject)
		{
			//Specifica il formato ritornato
			BraraNex.Aves.AvesClipboard.NativeMethods.FORMATETC formatetc = new BraraNex.Aves.AvesClipboard.NativeMethods.FORMATETC();
			// The same medium object serves both the Unicode and the ANSI attempt.
			BraraNex.Aves.AvesClipboard.NativeMethods.STGMEDIUM medium = new BraraNex.Aves.AvesClipboard.NativeMethods.STGMEDIUM();
			formatetc.cfFormat = 
				(ushort)BraraNex.Aves.AvesClipboard.NativeMethods.ShellClipboardFormats.CFSTR_FILEDESCRIPTORW.Id;
			//il contenuto dell'oggetto deve essere ottenuto o memorizzato in un'area nucleare
			formatetc.dwAspect = (uint)System.Runtime.InteropServices.ComTypes.DVASPECT.DVASPECT_CONTENT;
			//il dispositivo predefinito viene determinato dalla variabile indice per tutti i dispositivi
			formatetc.lindex = -1;
			//null è la destinazione predefinita
			formatetc.ptd = (System.IntPtr)0;
			//indica il tipo di media ricevuto schierato in STGMEDIUM
			formatetc.tymed = 
				(int)System.Runtime.InteropServices.ComTypes.TYMED.TYMED_HGLOBAL;
			//selezione del descrittore di file unicode
			System.Type type;
			// Unicode descriptors are tried first, and the ANSI format only when this request
			// fails.
			if (BraraNex.Aves.AvesClipboard.NativeMethods.
			                         	Succeeded(
				                         	dataObject.OleGetData(formatetc, medium)))
			{
				type = typeof (BraraNex.Aves.AvesClipboard.NativeMethods.FILEDESCRIPTORW);
			}
			else
			{
				formatetc = new BraraNex.Aves.AvesClipboard.NativeMethods.FORMATETC();
				formatetc.cfFormat = 
					(ushort)BraraNex.Aves.AvesClipboard.NativeMethods.ShellClipboardFormats.CFSTR_FILEDESCRIPTORA.Id;
				//il contenuto dell'oggetto deve essere ottenuto o memorizzato in un'area nucleare
				formatetc.dwAspect = (uint)System.Runtime.InteropServices.ComTypes.DVASPECT.DVASPECT_CONTENT;
				//il dispositivo predefinito viene determinato dalla variabile indice per tutti i dispositivi
				formatetc.lindex = -1;
				//null è la destinazione predefinita
				formatetc.ptd = (System.IntPtr)0;
				//indica il tipo di media ricevuto schierato in STGMEDIUM
				formatetc.tymed = 
					(int)System.Runtime.InteropServices.ComTypes.TYMED.TYMED_HGLOBAL;
				//selezione del descrittore di file multi-byte
				if (BraraNex.Aves.AvesClipboard.NativeMethods.
				                         	Succeeded(
					                         	dataObject.OleGetData(formatetc, medium)))
				{
					type = typeof (BraraNex.Aves.AvesClipboard.NativeMethods.FILEDESCRIPTORA);
				}
				else
				{
					// An empty array, not null, is returned when neither format is offered, so the
					// caller falls back to the plain file name.
					return new BraraNex.Aves.AvesClipboard.NativeMethods.FILEDESCRIPTOR[0];
				}
			}
			// unionmember is taken as an HGLOBAL because only TYMED_HGLOBAL was requested.
			System.Runtime.InteropServices.HandleRef hGlobal = 
				new System.Runtime.InteropServices.HandleRef(null, medium.unionmember);
			System.IntPtr dataPointer = BraraNex.Aves.AvesClipboard.NativeMethods.
				GlobalLock(hGlobal);
			BraraNex.Aves.AvesClipboard.NativeMethods.
				FILEGROUPDESCRIPTORW fgd;
			BraraNex.Aves.AvesClipboard.NativeMethods.FILEDESCRIPTOR[] files;
			try
			{
				// Only the leading cItems count is read from the group structure, so the wide
				// layout serves for both the ANSI and the Unicode block.
				fgd = (BraraNex.Aves.AvesClipboard.NativeMethods.FILEGROUPDESCRIPTORW)
				      System.Runtime.InteropServices.Marshal.PtrToStructure(dataPointer, 
				                                                            typeof (BraraNex.Aves.AvesClipboard.
				                                                                    NativeMethods.FILEGROUPDESCRIPTORW));
				files = 
					new BraraNex.Aves.AvesClipboard.NativeMethods.FILEDESCRIPTOR[
						(int)fgd.cItems];
				// Advances past the leading cItems count, a 4-byte UINT.
				dataPointer = (System.IntPtr)((long)dataPointer + sizeof(uint));
				// A cItems of 0 gives an empty array, and the caller then tries the plain file
				// name.
				for (int fileIndex = 0; fileIndex < fgd.cItems; ++fileIndex)
				{
					// Both layouts are read from the same address, but only the one matching type
					// is copied.
					BraraNex.Aves.AvesClipboard.NativeMethods.
						FILEDESCRIPTORA fda = (BraraNex.Aves.AvesClipboard.NativeMethods.FILEDESCRIPTORA)System.Runtime.InteropServices.Marshal.PtrToStructure(dataPointer, typeof (BraraNex.Aves.AvesClipboard.NativeMethods.FILEDESCRIPTORA));
					BraraNex.Aves.AvesClipboard.NativeMethods.FILEDESCRIPTORW fdw = (BraraNex.Aves.AvesClipboard.NativeMethods.FILEDESCRIPTORW)System.Runtime.InteropServices.Marshal.PtrToStructure(dataPointer, typeof (BraraNex.Aves.AvesClipboard.NativeMethods.FILEDESCRIPTORW));
					files[fileIndex] = 
						new BraraNex.Aves.AvesClipboard.NativeMethods.FILEDESCRIPTOR();
					// Both formats are copied into the common FILEDESCRIPTOR shape, so
					// CopyFileContents does not depend on which format arrived.
					if (type == typeof (BraraNex.Aves.AvesClipboard.NativeMethods.
					                    	FILEDESCRIPTORW))
					{
						files[fileIndex].dwFlags = fdw.dwFlags;
						files[fileIndex].clsid = fdw.clsid;
						files[fileIndex].sizel = fdw.sizel;
						files[fileIndex].pointl = fdw.pointl;
						files[fileIndex].dwFileAttributes = fdw.dwFileAttributes;
						files[fileIndex].ftCreationTime = fdw.ftCreationTime;
						files[fileIndex].ftLastAccessTime = fdw.ftLastAccessTime;
						files[fileIndex].ftLastWriteTime = fdw.ftLastWriteTime;
						files[fileIndex].nFileSizeHigh = fdw.nFileSizeHigh;
						files[fileIndex].nFileSizeLow = fdw.nFileSizeLow;
						files[fileIndex].cFileName = fdw.cFileName;
					}
					else
					{
						// se la struttura è di tipo ANSI
						files[fileIndex].dwFlags = fda.dwFlags;
						files[fileIndex].clsid = fda.clsid;
						files[fileIndex].sizel = fda.sizel;
						files[fileIndex].pointl = fda.pointl;
						files[fileIndex].dwFileAttributes = fda.dwFileAttributes;
						files[fileIndex].ftCreationTime = fda.ftCreationTime;
						files[fileIndex].ftLastAccessTime = fda.ftLastAccessTime;
						files[fileIndex].ftLastWriteTime = fda.ftLastWriteTime;
						files[fileIndex].nFileSizeHigh = fda.nFileSizeHigh;
						files[fileIndex].nFileSizeLow = fda.nFileSizeLow;
						files[fileIndex].cFileName = fda.cFileName;
					}
					// The step is the size of the chosen layout. With 3 items, the descriptors sit
					// at start, start + size and start + 2 × size.
					dataPointer = 
						(System.IntPtr)((long)dataPointer + System.Runtime.InteropServices.Marshal.SizeOf(type));
				}
			}
			catch
			{
				// Any marshalling failure yields an empty array. Because the exception is
				// swallowed here, the unlock and release below still run.
				files = new BraraNex.Aves.AvesClipboard.NativeMethods.FILEDESCRIPTOR[0];
			}
			// The block is unlocked before ReleaseStgMedium frees it.
			BraraNex.Aves.AvesClipboard.NativeMethods.
				GlobalUnlock(hGlobal);
			BraraNex.Aves.AvesClipboard.NativeMethods.
				ReleaseStgMedium(medium);
			return files;
		}

		/// <summary> Funzione per mettere gli elementi in clipboard non gestita (chiamata dalla funzione <c>GetClipboard</c> per ottenere il contenuto della clipboard)
		/// 
		/// </summary>
		/// <remarks> Di default l'operazione di "incolla" della clipboard opera sulla base del formato dei dati inseriti per "copia". Il titolo, il percorso del file e le ulteriori dichiarazioni dovrebbero usare clipboard non gestite con o senza [ExcludeFromCodeCoverage].
		/// 
		/// <para> Questa funzione cerca di ottenere il contenuto della clipboard e i risultati vengono memorizzati in un'area protetta di codice </para>
		/// </remarks>
		/// <returns> Lo stato dell'operazione </returns>
		private int getUnmanagedClipboard()
		{
			BraraNex.Aves.AvesClipboard.NativeMethods.IOleDataObject pdata = null;
			// Clipboard non leggibile (ad esempio aperta da un'altra applicazione): nulla da prendere
			if (BraraNex.Aves.AvesClipboard.NativeMethods.Failed(BraraNex.Aves.AvesClipboard.NativeMethods.OleGetClipboard(ref pdata)))
			{
				return 0;
			}

			// N.B. dall'oggetto dati OLE prendere l'array dei descrittori dei file. Non è diretto e si possono utilizzare 
			// due formati possibili: Unicode e ASCII.  Si prova prima lo Unicode poi l'ASCII
			BraraNex.Aves.AvesClipboard.NativeMethods.
				FILEDESCRIPTOR[] files = 
				GetFileDescriptorArray(pdata);
			// Descriptors take priority; the plain file name is tried only when there are none.
			if ((files != null) && (files.Length != 0))
			{
				// When the result of CopyFileContents is a failure, 0 tells that nothing usable was
				// saved.
				if (BraraNex.Aves.AvesClipboard.NativeMethods.Failed(CopyFileContents(pdata, files)))
				{
					return 0;
				}
			}
			else
			{
				//o non avevo il contenuto richiesto dal file o 
				// le richieste hanno fallito a metà cammino, per cui si prova l'approccio semplice
				string filename = GetFilename(pdata);
				// An empty string stands both for a failed read and for a name without a dot.
				if (filename != "")
				{
					SaveFilename(filename);
				}
				else
				{
					// 0 means nothing usable was found on the clipboard.
					return 0;
				}
			}
			return 1;
		}
		/// <summary>
		/// Trasferimento del contenuto della clipboard in stringa (ritorna solo i percorsi di stringa IShellItem se il file viene trascinato) - chiamata dalla funzione <c>CopyFileContents</c>
		/// </summary>
		/// <param name="pdata">Array dei percorsi</param>
		/// <param name="cfFormat">Memoria e formato della clipboard</param>
		/// <param name="index">Indice da cui inizia la memorizzazione</param>
		/// <param name="filename">Nome e percorso completo del file</param>
		/// <returns>Risultato dell'operazione di trasferimento</returns>
		private int SaveToFile(
			BraraNex.Aves.AvesClipboard.NativeMethods.IOleDataObject pdata, 
			System.Windows.Forms.DataFormats.Format cfFormat, int index, 
			string filename)
		{
			//Specifica il formato ritornato
			BraraNex.Aves.AvesClipboard.NativeMethods.FORMATETC formatetc = new BraraNex.Aves.AvesClipboard.NativeMethods.FORMATETC();
			BraraNex.Aves.AvesClipboard.NativeMethods.STGMEDIUM medium = new BraraNex.Aves.AvesClipboard.NativeMethods.STGMEDIUM();
			// The format id is cast to ushort because clipboard format ids fit in 16 bits.
			formatetc.cfFormat = (ushort)cfFormat.Id;
			//il contenuto dell'oggetto deve essere ottenuto o memorizzato in un'area nucleare
			formatetc.dwAspect = (uint)System.Runtime.InteropServices.ComTypes.DVASPECT.DVASPECT_CONTENT;
			//il dispositivo predefinito viene determinato dalla variabile indice per tutti i dispositivi
			formatetc.lindex = index;
			//indica il tipo di media ricevuto schierato in STGMEDIUM (Struttura dei dati per la memorizzazione del trasferimento dei media durante il trasferimento)
			formatetc.tymed =
				(int)
				(System.Runtime.InteropServices.ComTypes.TYMED.TYMED_HGLOBAL |
				 System.Runtime.InteropServices.ComTypes.TYMED.TYMED_ISTREAM |
				 System.Runtime.InteropServices.ComTypes.TYMED.TYMED_ISTORAGE
				);

			int hr = pdata.OleGetData(formatetc, medium);
			if (BraraNex.Aves.AvesClipboard.NativeMethods.Failed(hr))
			{
				// The medium is not released on this path because nothing was obtained.
				return hr;
			}

			try
			{
				switch (medium.tymed)
				{
					//blocco di memoria globale con il contenuto del file
					case (int)System.Runtime.InteropServices.ComTypes.TYMED.TYMED_HGLOBAL:
					SaveGlobalToStream(filename, medium.unionmember);
					break;
					//significa che l'ISTREAM seleziona la posizione dell'oggetto
					//leggbile/scrivibile sequenziale dell'oggetto byte
					case (int)System.Runtime.InteropServices.ComTypes.TYMED.TYMED_ISTREAM:
					SaveStreamToStream(
						filename, 
						(BraraNex.Aves.AvesClipboard.NativeMethods.IStream)
						System.Runtime.InteropServices.Marshal.
							GetTypedObjectForIUnknown(medium.unionmember, 
						                          typeof (BraraNex.Aves.AvesClipboard.NativeMethods.IStream)));
					break;
					//ISTORAGE consiste in molti ISTREAM
					//Significa immagazzinare o tracciare un'immagine uniforme al
					//lavoro comune di molti oggetti in un singolo file
					case (int)System.Runtime.InteropServices.ComTypes.TYMED.TYMED_ISTORAGE:
					SaveStorageToStream(
						filename, 
						(BraraNex.Aves.AvesClipboard.NativeMethods.IStorage)
						System.Runtime.InteropServices.Marshal.
							GetTypedObjectForIUnknown(medium.unionmember, 
						                          typeof (BraraNex.Aves.AvesClipboard.NativeMethods.IStorage)));
					break;
				}
			}
			catch
			{
				// Any exception while saving becomes E_FAIL, and the medium is still released
				// below.
				hr = -2147467259; //E_Unspecified
			}
			// The medium is released on both the success path and the failure path, after the
			// stream or storage has been used.
			BraraNex.Aves.AvesClipboard.NativeMethods.
				ReleaseStgMedium(medium);
			return hr;
		}

		#endregion

		#endregion

		#endregion
	}
}
