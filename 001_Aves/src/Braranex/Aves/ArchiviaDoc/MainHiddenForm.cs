/*
 * Runs a headless archiving job driven by a directive file named on the command line, and uses the
 * clipboard as the channel between this process and a peer instance across a terminal session.
 * Start parses the command line and checks the file for an "@AVES=LOCALE" line to choose the
 * terminal path or the local path. It stores paths, password and mode in the form's fields for the
 * later steps. The terminal path copies the rewritten directives to the clipboard and lets a 500
 * ms timer poll for the peer's "@AVES=ARCHIVIA" or "@AVES=ANNULLAT" reply. The local path waits
 * for a dropped file, text or image, zips it with a password derived from a name, and posts
 * "@AVES=ARCHIVIA" back. Closing the form ends the application through the FormClosing handler.
 */
using Aves.Net.Tools.SDK.Core;
using BraraNex.Aves.ArchiviaDoc.My;
using BraraNex.Aves.AvesClipboard;
using Microsoft.VisualBasic;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace BraraNex.Aves.ArchiviaDoc
{
    public partial class MainHiddenForm : Form
    {
        string nomeFile = "";
        string password = "";
        /// <summary>
        /// Mode flag that Start sets in several places. It ends up true before the local path and
        /// false before the terminal path, and it decides the length of the wait and whether the
        /// completion marker is written back.
        /// </summary>
        bool execLocally = false;
        string destFile = "";
        /// <summary>
        /// Name reported by the first clipboard drop; once it is non-empty, later drops are
        /// ignored.
        /// </summary>
        string originalFileName = "";
        string m_soloCopia = string.Empty;

        /// <summary>
        /// Set when Start has already shown the "copy the file" prompt, so the local wait loop does
        /// not show it a second time.
        /// </summary>
        bool copyFileAlreadyRequested = false;
        bool requestMustReturnBack = false;

        /// <summary>
        /// Clipboard helper. Its drop event delivers file bytes, and a GetClipboard result of 1
        /// marks that it took data from the clipboard.
        /// </summary>
        private Manager clipManager;

        /// <summary>
        /// State shared between EseguiArchiviazioneInTerminal, which fills it and starts the timer,
        /// and TerminalDataCheckTimer_Tick, which reads it on every tick.
        /// </summary>
        private class TerminalDataCheckDataInfo
        {
            /// <summary>
            /// Compared with the elapsed TotalMinutes using a strict greater-than, so the check
            /// gives up only after more than 5 minutes have passed since StartTime.
            /// </summary>
            public int TERMINAL_DATA_CHECK_TIMEOUT = 5; //timeout di 5 minuti
            /// <summary>
            /// Stops a tick from starting while an earlier tick is still running, which can happen
            /// because the handlers pump messages with Application.DoEvents.
            /// </summary>
            public bool CheckInProgress = false;
            /// <summary>
            /// Set just before the timer is enabled; the timeout is measured from this moment.
            /// </summary>
            public DateTime StartTime;
            public string DataToSend;
        }

        /// <summary>
        /// Outcome of the terminal check, built only through the four factory methods.
        /// ManageTerminalDataCheckCompletion picks its branch from which of exception, warning and
        /// info message is set.
        /// </summary>
        private class TerminalDataCheckResultInfo
        {
            private bool _HasAborted = false;
            private string _InfoMessage = null;
            private string _WarningMessage = null;
            private Exception _RaisedException = null;

            public bool HasFailed
            {
                get
                {
                    // True exactly when an exception is stored, and only GetFailed stores one.
                    if (this._RaisedException != null) return true; return false;
                }
            }

            public bool HasAborted
            {
                get { return this._HasAborted; }
            }

            public string WarningMessage
            {
                get { return this._WarningMessage; }
            }

            public string InfoMessage
            {
                get { return this._InfoMessage; }
            }

            public Exception RaisedException
            {
                get { return this._RaisedException; }
            }

            /// <summary>
            /// Success sets no flag and no message, so it falls into the final else branch of
            /// ManageTerminalDataCheckCompletion.
            /// </summary>
            public static TerminalDataCheckResultInfo GetCompleted()
            {
                return new TerminalDataCheckResultInfo();
            }

            /// <summary>
            /// Abort with a warning, used for the timeout and for cancellation by the peer; the
            /// non-empty warning selects the warning-dialog branch.
            /// </summary>
            public static TerminalDataCheckResultInfo GetAborted(string warningMessage)
            {
                var res = new TerminalDataCheckResultInfo();
                res._HasAborted = true;
                res._WarningMessage = warningMessage;
                return res;
            }

            /// <summary>
            /// Abort with only an info message. It is shown as an information box, and only when
            /// info messages are not hidden.
            /// </summary>
            public static TerminalDataCheckResultInfo GetAbortedByUser(string infoMessage)
            {
                var res = new TerminalDataCheckResultInfo();
                res._HasAborted = true;
                res._InfoMessage = infoMessage;
                return res;
            }

            /// <summary>
            /// Failure keeps only the exception, so WarningMessage stays null and the failure
            /// branch is taken.
            /// </summary>
            public static TerminalDataCheckResultInfo GetFailed(Exception ex)
            {
                var res = new TerminalDataCheckResultInfo();
                res._RaisedException = ex;
                return res;
            }
        }

        /// <summary>
        /// Handlers are attached before InitializeComponent. Form_Load calls Start, so the Load
        /// event runs the whole job.
        /// </summary>
        public MainHiddenForm()
        {
            this.Load += Form_Load;

            this.Shown += MainHiddenForm_Shown;
            this.FormClosing += MainHiddenForm_FormClosing;

            // The drop event must be wired before Start runs, because the local wait loop relies
            // on the handler to set destFile when a file is dropped.
            this.clipManager = new Manager();
            this.clipManager.DroppedByteArrayAvailable += this.clipManager_DroppedByteArrayAvailable;

            this.InitializeComponent();
        }

        #region FORM SETUP

        /// <summary>
        /// Start runs synchronously inside Load, and in the local path that includes the clipboard
        /// wait loop, which DoEvents keeps responsive. A false result exits the application, while
        /// true leaves the hidden form alive so the terminal path's timer can keep running.
        /// </summary>
        private void Form_Load(object sender, EventArgs e)
        {
            this.Hide();
            if (!this.Start())
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// Saves the bytes of a dropped file to disk and records the path in destFile, so the local
        /// path can zip it or send it back.
        /// </summary>
        private void clipManager_DroppedByteArrayAvailable(object sender, string filename, byte[] bytes)
        {
            try
            {
                MyApp.Logs.AppendDebug("Dati disponibili in clipboard, nomefile: " + filename.GetNotNull());

                // Only the first drop is handled; once originalFileName is set, later events do
                // nothing.
                if (this.originalFileName.IsEmpty())
                {
                    this.originalFileName = filename;
                    this.nomeFile = this.nomeFile.Trim();

                    // With an @COPI= target the bytes go straight to that path. Otherwise they go
                    // to the temp directory under the dropped file's own name, for example
                    // "report.pdf" inside the temp directory.
                    if (!this.m_soloCopia.IsEmpty()) this.destFile = this.m_soloCopia;
                    else
                    {
                        if (!Directory.Exists(MyApp.AvesTempDirPath)) Directory.CreateDirectory(MyApp.AvesTempDirPath);
                        this.destFile = PathsUtils.CombineWinPath(MyApp.AvesTempDirPath, Path.GetFileName(this.originalFileName));
                    }

                    FileInfo fileObj = new FileInfo(this.destFile);
                    // If a file with that name exists and cannot be deleted, a new, unused name is
                    // picked in the temp directory instead, even when the target came from @COPI=.
                    if (fileObj.Exists && !FilesUtils.TryToDelete(fileObj.FullName, true))
                    {
                        this.destFile = FilesUtils.GetNotExistentFileName(MyApp.AvesTempDirPath, Path.GetFileName(this.destFile), string.Empty, fileObj.Extension, FilesUtils.NotExistentFileNameIdentifiers.ByIndex);
                    }

                    // The false argument means an existing file is overwritten, not appended to.
                    My.MyProject.Computer.FileSystem.WriteAllBytes(this.destFile, bytes, false);
                }
            }
            catch (Exception ex)
            {
                Exception wex = ex;
                MyApp.Logs.AppendError(wex);
                StringBuilder errSb = new StringBuilder();
                errSb.AppendFormat("Errore durante il salvataggio del file temporaneo:").AppendLine();
                errSb.AppendFormat("'{0}'", this.destFile).AppendLine();
                errSb.AppendFormat("Impossibile proseguire con l'operazione di copia").AppendLine();
                this.ShowErrorMessage(errSb.ToString());
                // Clearing destFile makes executeStandardLocalArchiviation return early with
                // nothing to archive.
                this.destFile = string.Empty;
            }
        }

        /// <summary>
        /// Closing this hidden form ends the whole process; the progress dialog is hidden first so
        /// it does not stay on screen.
        /// </summary>
        private void MainHiddenForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            MyApp.ProgressDialog.Hide();
            Application.ExitThread();
            Application.Exit();
        }

        #endregion

        #region MAIN PROCESS

        /// <summary>
        /// Parses the command line, fills the mode and path fields, and starts either the terminal
        /// path or the local path. It returns false to make Form_Load exit the application.
        /// </summary>
        public bool Start()
        {
            string input = string.Empty;
            string transmissionDestDir = string.Empty;

            try
            {
                //Controllo se sono stati passati gli input
                if (My.MyProject.Application.CommandLineArgs is null || My.MyProject.Application.CommandLineArgs.Count == 0)
                {
                    MyApp.Logs.AppendAlert("Percorso del file di input non specificato. L'applicazione verrà terminata");
                    this.ShowErrorMessage("Percorso del file di input non specificato. Operazione annullata");
                    return false;
                }

                bool copyFilesOperation = false;
                // When the full command line contains no space, its single token is treated as the
                // directive file and scanned for an @COPI= target before anything else happens.
                string commandLine = ApplicationsUtils.GetFullCommandLine();

                string[] cmdLineSplitted = commandLine.Split(' ');
                if (cmdLineSplitted.Length == 1)
                {
                    string soloCopiaParam = string.Empty;
                    // A failed read aborts start-up; an empty result only means no copy target was
                    // given.
                    if (!this.caricaParametroSoloCopia(cmdLineSplitted[0], ref soloCopiaParam))
                    {
                        return false;
                    }

                    if (!soloCopiaParam.IsEmpty())
                    {
                        // Only this single-token case turns on the wait for returned data after a
                        // successful terminal send.
                        copyFilesOperation = true;
                        this.m_soloCopia = soloCopiaParam;
                    }
                }

                string lineaComando = string.Empty;

                // The first element of GetCommandLineArgs is the program path, hence Skip(1). A
                // "-c" or "/c" argument in any letter case switches to console mode and is left
                // out of the rebuilt line.
                foreach (var argument in Environment.GetCommandLineArgs().Skip(1))
                {
                    string arg = argument.GetNotNull().ToLower();

                    if (arg == "-c" || arg == "/c")
                    {
                        MyApp.EnableConsoleMode();
                    }
                    else
                    {
                        lineaComando += argument + " ";
                    }
                }

                // Upper-casing makes every later search case-insensitive in effect, and it also
                // means the file name and password taken from this line are upper case.
                lineaComando = lineaComando.Trim().ToUpper();
                int InFile = 0;

                // This first search only checks that one of the three accepted extensions appears.
                // The +1 below turns a match at index 0 into a positive value before the position
                // is searched again.
                InFile = lineaComando.IndexOf(".ave", 0, StringComparison.CurrentCultureIgnoreCase);

                if (InFile < 0)
                {
                    InFile = lineaComando.IndexOf(".tmp", 0, StringComparison.CurrentCultureIgnoreCase);
                }

                if (InFile < 0)
                {
                    InFile = lineaComando.IndexOf(".txt", 0, StringComparison.CurrentCultureIgnoreCase);
                }

                if (InFile >= 0)
                {
                    InFile += 1;
                }
                else
                {
                    MyApp.Logs.AppendAlert("Il file di input specificato non ha un estensione valida.");
                    this.ShowWarningMessage("Il file di input specificato non è valido. Operazione annullata");
                    return false;
                }

                // The position is recomputed as the 0-based index of the extension's dot,
                // preferring .AVE, then .TMP, then .TXT.
                if (Strings.InStr(lineaComando, ".AVE", Microsoft.VisualBasic.CompareMethod.Binary) != 0)
                {
                    InFile = lineaComando.IndexOf(".AVE");
                }
                else
                {
                    InFile = lineaComando.IndexOf(".TMP");
                    if (InFile < 0)
                    {
                        InFile = lineaComando.IndexOf(".TXT");
                    }
                }

                // The index must be strictly positive, so "@LOCALE" at the very start of the line
                // does not select this branch.
                if (lineaComando.IndexOf("@LOCALE") > 0)
                {
                    MyApp.Logs.AppendDebug("Esecuzione dell'operazione in terminal service");

                    this.execLocally = false;
                    this.requestMustReturnBack = true;

                    // InStr is 1-based and Mid takes p-2 characters, which drops the separator
                    // before the marker. For "C:\A.TMP @LOCALE" the marker is at position 10, so
                    // the result is the first 8 characters, "C:\A.TMP".
                    this.nomeFile = Strings.Mid(lineaComando, 1, Strings.InStr(lineaComando, "@LOCALE", Microsoft.VisualBasic.CompareMethod.Binary) - 2);

                    var assName = Utils.GetAssemblyName();
                    // If the text still contains this program's assembly name, everything up to
                    // and including that name is cut, and surrounding quotes and spaces are
                    // stripped.
                    int dirBreakIndex = nomeFile.IndexOf(assName, StringComparison.CurrentCultureIgnoreCase);
                    if (dirBreakIndex >= 0)
                    {
                        this.nomeFile = nomeFile.Substring(dirBreakIndex + assName.Length, nomeFile.Length - (dirBreakIndex + assName.Length)).Trim('"').Trim();
                    }

                    using (var r = My.MyProject.Computer.FileSystem.OpenTextFileReader(this.nomeFile))
                    {
                        while (!r.EndOfStream)
                        {
                            input = r.ReadLine();
                            // A "@TESTO" line, or a line starting with "@AUTO", means the data is
                            // already described in the file, so the user is not asked to copy
                            // anything.
                            if (input.ToUpper() == "@TESTO" | input.StartsWith("@AUTO"))
                            {
                                this.execLocally = true;
                                break;
                            }
                        }
                    }

                    // Otherwise the clipboard is cleared and the user is asked to copy the file
                    // now. The flag stops the local wait loop from asking again.
                    if (!this.execLocally)
                    {
                        input = string.Empty;

                        ClipboardError.Clear();
                        this.ShowWarningMessage("Copia il file che vuoi archiviare");
                        this.copyFileAlreadyRequested = true;
                    }

                    this.execLocally = true;
                }
                else
                {
                    MyApp.Logs.AppendDebug("Esecuzione dell'operazione in locale");

                    // Mid is 1-based. With ".AVE" at index 4 in "C:\X.AVE PWD", the name is Mid(1,
                    // 8) = "C:\X.AVE" and the password is Mid(10) = "PWD", skipping one separator.
                    // An extension at index 0 leaves nomeFile empty, and the check below then
                    // fails.
                    if (InFile > 0)
                    {
                        password = Strings.Mid(lineaComando, InFile + 6);
                        nomeFile = Strings.Mid(lineaComando, 1, InFile + 4);
                    }
                    else
                    {
                        this.execLocally = true;
                    }
                }

                // Every branch above must leave an existing input file here, or start-up stops.
                if (this.nomeFile.IsEmpty() || !File.Exists(this.nomeFile))
                {
                    this.ShowWarningMessage(string.Format("Il percorso del file specificato in input ({0}) non è valido o non esiste.{1}{1}L'applicazione verrà terminata", this.nomeFile, Environment.NewLine), true);
                    return false;
                }

                string auxInputFile = this.nomeFile;

                // The final choice between terminal and local path comes from the file's own
                // "@AVES=LOCALE" or "@AVES=LOCALENC" line, not from the @LOCALE command-line
                // marker. execLocally is reset to match that choice.
                bool checkIfRequestIsForTerminal = this.checkIfRequestIsForTerminal(this.nomeFile);

                bool execRes;

                if (checkIfRequestIsForTerminal)
                {
                    // Reset delle variabili su tipologia operazione
                    this.execLocally = false;

                    var inputParms = new AppInputParameters();
                    inputParms.InputFilePath = nomeFile;

                    execRes = EseguiArchiviazioneInTerminal(inputParms);
                }
                else
                {
                    // Reset delle variabili su tipologia operazione
                    this.execLocally = true;

                    // transmissionDestDir is empty here, so the destination folder comes only from
                    // @PERC= and @DATA= lines in the file.
                    execRes = EseguiArchiviazioneLocale(transmissionDestDir);
                    // The wait for returned data can only follow a terminal send.
                    copyFilesOperation = false;
                }

                // After a successful terminal send with a copy target, this blocks for up to 5
                // minutes for the peer's data. Its result is not used, and Start returns false, so
                // Form_Load exits the application afterwards.
                if (copyFilesOperation && execRes)
                {
                    this.WaitForReturnedData();
                    return false;
                }
                else if (!execRes)
                {
                    StringBuilder errLogSb = new StringBuilder();
                    // On failure the content of the input file is logged if the file still exists,
                    // so the directives can be inspected later.
                    if (auxInputFile.IsEmpty() || !File.Exists(auxInputFile))
                    {
                        errLogSb.AppendFormat("Il file di input '{0}' non è stato trovato", auxInputFile.GetNotNull());
                    }
                    else
                    {
                        errLogSb.AppendFormat("## INIZIO CONTENUTO DEL FILE .AVE '{0}' ##", auxInputFile).AppendLine();
                        errLogSb.AppendLine(AvesUtils.File.ReadAllTerminalFile(auxInputFile));
                        errLogSb.AppendLine("## FINE CONTENUTO DEL FILE .AVE ##");
                    }

                    MyApp.Logs.AppendFormatError("L'archiviazione è fallita, verificare la presenza di errori, di seguito vengono riportati alcuni dati utili al debug del problema:{0}{1}", "\r\n", errLogSb.ToString());

                    return execRes;
                }

                return execRes;
            }
            catch (Exception ex)
            {
                MyApp.Logs.AppendError(ex);
                this.ShowErrorMessage("Errore imprevisto durante l'avvio. Operazione annullata");
                return false;
            }
        }

        private bool caricaParametroSoloCopia(string inputFilePath, ref string soloCopiaParam)
        {
            // An empty path counts as a read failure and aborts start-up.
            if (inputFilePath.IsEmpty()) return false;

            try
            {
                using (StreamReader sr = new StreamReader(inputFilePath))
                {
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        if (line.StartsWith("@COPI", StringComparison.CurrentCultureIgnoreCase))
                        {
                            int posEq = line.IndexOf("=");
                            if (posEq >= 0)
                            {
                                soloCopiaParam = line.Substring(posEq + 1).Trim();
                            }
                        }
                    }
                }

                //pulizia clip in modo da non intercettare la stessa sessione di dati
                if (this.clipManager.GetClipboard() == 1)
                {
                    // When the helper reports that it took clipboard data, the short pause and
                    // DoEvents let pending messages run before start-up continues.
                    Thread.Sleep(200);
                    Application.DoEvents();
                }

                return true;
            }
            catch (Exception ex)
            {
                MyApp.Logs.AppendError(ex);
                this.ShowErrorMessage(string.Format("Si è verificato un errore durante la copia del file '{0}', consultare i log per maggiori informazioni", soloCopiaParam));
                return false;
            }
        }

        /// <summary>
        /// Sends the directives to the peer through the clipboard and returns true at once; the
        /// actual result arrives later through TerminalDataCheckTimer_Tick.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private bool EseguiArchiviazioneInTerminal(AppInputParameters inputParams)
        {
            int pass = 0;

            StringBuilder terminalDataSendSb = new StringBuilder();

            try
            {
                MyApp.Logs.AppendDebug("Archiviazione in T.S. => Initializzazione...");

                // Must be created before the timer is enabled, because every tick dereferences
                // this field.
                this.terminalDataCheckData = new TerminalDataCheckDataInfo();

                // In console mode no dialog is shown, although the later progress calls still run.
                if (!MyApp.ConsoleMode)
                {
                    MyApp.ProgressDialog.Show(this, true, true);
                    MyApp.ProgressDialog.ReportProgress("Archiviazione", "Inizializzazione tramissione in corso...", string.Empty);
                }

                MyApp.Logs.AppendDebug("Archiviazione in T.S. => Elaborazione del file di input...");

                using (var r = My.MyProject.Computer.FileSystem.OpenTextFileReader(inputParams.InputFilePath))
                {
                    while (r.Peek() >= 0)
                    {
                        string data = r.ReadLine();

                        pass += 1;

                        if (pass == 2)
                        {
                            //inserisco come terza riga la versione del formato fornendo le edizioni (@AVES=ARCHIV)
                            terminalDataSendSb.AppendLine("@AVES=ARCHIV");
                            terminalDataSendSb.AppendLine(string.Format("@VERSIONE={0}", AvesUtils.App.GetAvesTerminalFormatVersion(My.MyProject.Application.Info.Version, true)));
                            terminalDataSendSb.AppendLine(data.TrimEnd());
                        }
                        else
                        {
                            // A "@AVES=?" line in any position other than second is rewritten to
                            // "@AVES=LOCALENC", a value that checkIfRequestIsForTerminal accepts.
                            if (data.TrimEnd() == "@AVES=?") data = "@AVES=LOCALENC";
                            terminalDataSendSb.AppendLine(data.TrimEnd());
                        }
                    }
                }

                // The replacement applies anywhere in the text, not only at the start of a line.
                // The local parser treats @NOMD= and @NOME= the same way.
                this.terminalDataCheckData.DataToSend = terminalDataSendSb.ToString().Replace("@NOME", "@NOMD");
                // Drops the last two characters, which are the line break left by the final
                // AppendLine; "A\r\nB\r\n" becomes "A\r\nB". An empty input file gives a negative
                // length, Mid throws, and the catch returns false.
                this.terminalDataCheckData.DataToSend = Strings.Mid(this.terminalDataCheckData.DataToSend, 1, this.terminalDataCheckData.DataToSend.Length - 2);

                MyApp.Logs.AppendDebug("Archiviazione in T.S. => Scrittura dei dati in clipboard...");

                ClipboardError.SetDataObject(this.terminalDataCheckData.DataToSend, false, 14, 149);

                // The close button is made available while the timer waits. Each tick checks
                // MyApp.CloseApplicationAsSoonAsPossible for a cancel request.
                MyApp.ProgressDialog.CloseDialogButtonVisible = true;
                Application.DoEvents();

                MyApp.ProgressDialog.ReportProgress("Archiviazione", "Trasmissione in corso...", string.Empty);

                this.terminalDataCheckData.StartTime = DateTime.Now;

                // From here the 500 ms timer drives the rest of the terminal path, which ends in
                // ManageTerminalDataCheckCompletion and Close.
                this.TerminalDataCheckTimer.Enabled = true;

                return true;
            }
            catch (Exception ex)
            {
                MyApp.Logs.AppendError(ex);
                this.ShowErrorMessage("Errore imprevisto durante l'archiviazione locale. Operazione annullata");
                return false;
            }
            finally
            {
                MyApp.Logs.AppendDebug("Archiviazione in T.S. => Terminata");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private bool EseguiArchiviazioneLocale(string destPath)
        {
            bool flagAuto = false;
            bool flagTesto = false;
            bool flagImporta = false;
            bool flagMulFile = false;

            int filesFound = 0;
            int filesFindByClipboard = 0;
            int imagesFindByClipboard = 0;

            bool execRes = false;

            string sData = string.Empty;

            string strText = string.Empty;
            string returnCopiedFilesDest = string.Empty;

            try
            {
                MyApp.Logs.AppendDebug("Archiviazione in locale => Initializzazione...");

                // With an empty name nothing is read or archived; execRes stays false and the form
                // is closed.
                if (!(nomeFile == ""))
                {
                    MyApp.Logs.AppendDebug("Archiviazione in locale => Lettura dei file di input in corso...");

                    using (var sr = My.MyProject.Computer.FileSystem.OpenTextFileReader(nomeFile))
                    {
                        while (!sr.EndOfStream)
                        {
                            sData = sr.ReadLine();
                            // Directives are matched on their first six characters, so "@TESTO"
                            // and "@IMPOR" match any line that starts with them, and shorter lines
                            // are compared whole.
                            string lineHeadPath = sData.Length >= 6 ? sData.Substring(0, 6) : sData;

                            if (lineHeadPath == "@PERC=")
                            {
                                // The folder gets a trailing backslash so that @DATA= can append a
                                // subfolder. Order matters: a later @PERC= replaces destPath and
                                // discards what an earlier @DATA= added.
                                destPath = sData.Substring(6);
                                if (!destPath.EndsWith("\\"))
                                {
                                    destPath = destPath + "\\";
                                }
                                if (!Directory.Exists(destPath))
                                {
                                    Directory.CreateDirectory(destPath);
                                }
                            }
                            else if (lineHeadPath == "@NOMD=" || lineHeadPath == "@NOME=")
                            {
                                // The name replaces the input path in nomeFile, so the later temp
                                // files and the zip are named after it, and the password is
                                // derived from it.
                                nomeFile = sData.Substring(6);
                                password = this.passwordKEY(nomeFile);
                            }
                            else if (lineHeadPath == "@AUTO=")
                            {
                                // An @AUTO= path is used as given and skips the clipboard wait;
                                // that file is not deleted after zipping.
                                destFile = sData.Substring(6);
                                ClipboardError.Clear();
                                flagAuto = true;
                            }
                            else if (lineHeadPath == "@TESTO")
                            {
                                flagTesto = true;
                            }
                            else if (lineHeadPath == "@DATA=")
                            {
                                // Appends a subfolder to the current folder; for example "C:\ARC\"
                                // plus "X" gives "C:\ARC\X\". A failure to create it is reported,
                                // but parsing goes on.
                                destPath = destPath + sData.Substring(6) + "\\";
                                if (!Directory.Exists(destPath))
                                {
                                    try
                                    {
                                        Directory.CreateDirectory(destPath);
                                    }
                                    catch (Exception ex)
                                    {
                                        MyApp.Logs.AppendError("Errore nella creazione della cartella: " + destPath, ex);

                                        var sb = new System.Text.StringBuilder();
                                        sb.AppendLine("Errore in creazione cartella:");
                                        sb.AppendLine(destPath);
                                        sb.AppendLine(ex.Message);
                                        ShowErrorMessage(sb.ToString());
                                    }
                                }
                            }
                            else if (lineHeadPath == "@COPI=")
                            {
                                // Switches to the copy path, where the data is sent back to the
                                // peer under this destination instead of being zipped.
                                flagMulFile = true;
                                returnCopiedFilesDest = sData.Substring(6, sData.Length - 6);
                            }
                            else if (lineHeadPath == "@IMPOR")
                            {
                                flagImporta = true;
                            }
                            else if (flagTesto)
                            {
                                // Once @TESTO has been seen, every line that is not a directive is
                                // collected as text, each ending with "\n".
                                strText = strText + sData + "\n";
                            }
                        }
                    }

                    if (flagTesto)
                    {
                        // The collected text becomes nomeFile.TXT in the temp directory and is the
                        // file to archive.
                        destFile = PathsUtils.CombineWinPath(MyApp.AvesTempDirPath, string.Format("{0}.TXT", nomeFile));

                        using (var sw = My.MyProject.Computer.FileSystem.OpenTextFileWriter(destFile, false))
                        {
                            sw.Write(strText);
                        }
                    }

                    if (!flagMulFile)
                    {
                        // Without a copy request, both a destination folder and a name are
                        // required; EndApp ends the program immediately.
                        if (destPath == "" || (nomeFile == ""))
                        {
                            Microsoft.VisualBasic.CompilerServices.ProjectData.EndApp();
                        }
                    }

                    sData = "";

                    int iLoop;

                    // Start sets execLocally to true before calling this method, so the wait runs
                    // up to 60000 passes of about 50 ms each, roughly 50 minutes.
                    if (this.execLocally)
                    {
                        iLoop = 60000;
                    }
                    else
                    {
                        iLoop = 1;
                    }

                    if (!flagAuto)
                    {
                        MyApp.Logs.AppendDebug("Archiviazione in locale => In attesa dei dati da archiviare...");

                        if (!MyApp.ConsoleMode)
                        {
                            MyApp.ProgressDialog.Show(this, true, true);

                            MyApp.ProgressDialog.ReportProgress("Archiviazione", "In attesa dei dati da archiviare...", "");

                            // The prompt appears only if Start has not already shown it in the
                            // @LOCALE branch.
                            if (flagMulFile && !this.copyFileAlreadyRequested)
                            {
                                Clipboard.Clear();
                                this.ShowWarningMessage("Copia il file che vuoi archiviare");
                            }
                        }

                        for (int i = 1, loopTo = iLoop; i <= loopTo; i++)
                        {
                            int flagClip;

                            try
                            {
                                // A result of 1 means the helper took a file from the clipboard.
                                // The drop handler has then set destFile, and the file counter is
                                // raised.
                                flagClip = this.clipManager.GetClipboard();

                                if (flagClip == 1)
                                {
                                    filesFindByClipboard = 1;
                                    Thread.Sleep(200);
                                    Application.DoEvents();
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                Exception wex = ex;
                                MyApp.Logs.AppendError(wex);
                                flagClip = 0;
                                filesFindByClipboard = 0;
                            }

                            // A pending close request becomes a question. Any answer other than
                            // Yes, including the Abort returned when prompts are hidden or in
                            // console mode, resets the flag and keeps waiting.
                            if (MyApp.CloseApplicationAsSoonAsPossible)
                            {
                                if (ShowRequestMessage("Annullare l'archiviazione del documento?", MessageBoxButtons.YesNo, DialogResult.Cancel) == DialogResult.Yes)
                                {
                                    MyApp.Logs.AppendDebug("Archiviazione in locale => Archiviazione annullata dall'utente");
                                    return false;
                                }
                                MyApp.CloseApplicationAsSoonAsPossible = false;
                            }

                            if (flagClip == 0)
                            {
                                if (Clipboard.ContainsText())
                                {
                                    sData = Clipboard.GetText();

                                    // Text starting with "@AVES=" is a protocol message, not
                                    // content, so it is cleared and the wait continues.
                                    if (sData.StartsWith("@AVES="))
                                    {
                                        ClipboardError.Clear();
                                    }
                                    else
                                    {
                                        // Any other text is saved as nomeFile.TXT in the temp
                                        // directory for archiving, replacing an earlier file of
                                        // that name.
                                        this.destFile = PathsUtils.CombineWinPath(MyApp.AvesTempDirPath, string.Format("{0}.TXT", nomeFile));
                                        if (File.Exists(destFile))
                                        {
                                            File.Delete(destFile);
                                        }
                                        using (var sw = My.MyProject.Computer.FileSystem.OpenTextFileWriter(destFile, false))
                                        {
                                            sw.Write(sData);
                                        }
                                        filesFound = 1;
                                        break;
                                    }
                                }

                                // Images are checked after text in the same pass, so text wins
                                // when the clipboard holds both.
                                if (Clipboard.ContainsImage())
                                {
                                    var clipImg = Clipboard.GetImage();

                                    string pathClipImg = PathsUtils.CombineWinPath(MyApp.AvesTempDirPath, string.Format("{0}.BMP", nomeFile));
                                    if (File.Exists(pathClipImg))
                                    {
                                        File.Delete(pathClipImg);
                                    }
                                    clipImg.Save(pathClipImg);
                                    clipImg.Dispose();
                                    imagesFindByClipboard = 1;

                                    destFile = pathClipImg;

                                    break;
                                }
                            }

                            Thread.Sleep(50);
                            Application.DoEvents();
                        }
                    }

                    if (flagMulFile)
                    {
                        execRes = this.executeFilesContentCopyArchiviation(returnCopiedFilesDest, this.requestMustReturnBack);
                    }
                    else
                    {
                        // The counter of saved clipboard text (filesFound) is passed as the
                        // text-section count, and the drop counter is passed as the file count;
                        // these counts drive the summary shown to the user.
                        execRes = this.executeStandardLocalArchiviation(destPath, flagAuto, flagImporta, filesFindByClipboard, imagesFindByClipboard, filesFound);
                    }
                }

                MyApp.Logs.AppendFormatDebug("Archiviazione in locale => Operazione completata con il seguente risultato: {0}", new[] { !execRes ? "FALLITA" : "SUCCESSO" });

                // Closing the form ends the application through FormClosing, even before execRes
                // reaches Start.
                this.Close();

                return execRes;
            }
            catch (Exception ex)
            {
                MyApp.Logs.AppendError(ex);
                this.ShowErrorMessage("Errore imprevisto durante l'archiviazione locale. Operazione annullata");
                return false;
            }
            finally
            {
                MyApp.Logs.AppendDebug("Archiviazione in locale => Terminata");
            }
        }

        private bool executeFilesContentCopyArchiviation(string returnCopiedFilesDest, bool requestMustReturnBack)
        {
            if (!requestMustReturnBack) return true;

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("@AVES=ARBKDATA");
            sb.AppendFormat("@IMDF={0}", returnCopiedFilesDest).AppendLine();
            sb.AppendLine();

            FileInfo fileObj = new FileInfo(this.destFile);
            if (fileObj.Exists)
            {
                string fileTextContent = AvesUtils.File.ReadAllTerminalFile(fileObj.FullName);
                sb.AppendLine(fileTextContent);
            }

            Clipboard.SetText(sb.ToString());

            return true;
        }

        private bool executeStandardLocalArchiviation(string destPath, bool flagAuto, bool flagImporta, int filesFound, int imagesFound, int textSectionsFound)
        {
            try
            {
                MyApp.Logs.AppendDebug(">>>> [ARCHIVIAZIONE IN LOCALE AVVIATA] >>>>");

                // Nothing to archive is treated as success, not as an error.
                if (this.destFile.IsEmpty())
                {
                    MyApp.Logs.AppendDebug("Il percorso del file da archiviare è vuoto, operazione annullata");
                    return true;
                }

                MyApp.ProgressDialog.ReportProgress(null, "Archiviazione in corso...", string.Empty);
                MyApp.ProgressDialog.CloseDialogButtonVisible = false;

                if (this.destFile.IsEmpty()) return false;

                // For example, destPath "C:\ARC\" and nomeFile "DOC1" give "C:\ARC\DOC1.zip"; an
                // existing archive with that name is deleted first.
                string fileArchive = PathsUtils.CombineWinPath(destPath, nomeFile + ".zip");

                MyApp.Logs.AppendDebug("L'archivio compresso verrà creato in: " + fileArchive);

                if (File.Exists(fileArchive))
                {
                    try
                    {
                        File.Delete(fileArchive);
                    }
                    catch (Exception ex)
                    {
                        MyApp.Logs.AppendError(string.Format("Errore cancellazione file: '{0}'", fileArchive), ex);
                        this.ShowErrorMessage("Errore nella cancellazione del file:" + Environment.NewLine + fileArchive + Environment.NewLine + Environment.NewLine + ex.Message);
                    }
                }

                // A ManagedAppException keeps the stack trace out of the error log written in the
                // catch below.
                if (this.destFile.IsEmpty() || !File.Exists(destFile))
                {
                    throw new ManagedAppException(string.Format("Il file da comprimere'{0}' non esiste. Archiviazione annullata.", destFile));
                }

                try
                {
                    MyApp.Logs.AppendFormatDebug("Compressione del file '{0}' in '{1}' in corso...", destFile, fileArchive);
                    ZipManager.ZipFile(destFile, fileArchive, password.Trim());
                }
                catch (Exception ex)
                {
                    MyApp.Logs.AppendError(string.Format("Errore compressione file: '{0}' => '{1}'", destFile, fileArchive), ex);
                    this.ShowErrorMessage("Errore compressione file:" + Environment.NewLine + destFile + Environment.NewLine + "in" + Environment.NewLine + fileArchive + Environment.NewLine + Environment.NewLine + ex.Message);
                    return false;
                }

                MyApp.ProgressDialog.ReportProgress(null, "Archiviazione completata", string.Empty);

                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.AppendLine("Documento archiviato:");
                if (filesFound > 0)
                {
                    sb.AppendFormat("FILE: {0}", originalFileName).AppendLine();
                }
                if (imagesFound > 0)
                {
                    sb.AppendLine("IMMAGINE");
                }
                if (textSectionsFound > 0)
                {
                    sb.AppendLine("TESTO");
                }
                // With @AUTO= the summary box is skipped.
                if (!flagAuto)
                {
                    sb.AppendFormat("in {0}", destPath);
                    this.ShowMessage(sb.ToString());
                }

                StringBuilder log = new StringBuilder();
                log.AppendLine("L'archiviazione è stata completata con successo:");
                log.AppendLine("[DATI ARCHIVIAZIONE]");
                log.AppendFormat("{0} file, {1} immagini, {2} sezioni di testo", filesFound.ToString(), imagesFound.ToString(), textSectionsFound.ToString()).AppendLine();
                if (filesFound > 0)
                {
                    log.AppendFormat("Files archiviati: '{0}'", this.originalFileName);
                }
                log.AppendFormat("Dati archiviati in: {0}", destPath).AppendLine();

                MyApp.Logs.AppendFormatDebug(log.ToString());

                // The clipboard is cleared, and in local mode the completion marker is then
                // written; TerminalDataCheckTimer_Tick on the terminal side waits for exactly this
                // text.
                ClipboardError.Clear();
                if (this.execLocally)
                {
                    ClipboardError.SetText("@AVES=ARCHIVIA");
                }

                // The Excel import runs on the file that was just zipped, before that file is
                // deleted.
                if (flagImporta)
                {
                    this.importaXLS(this.destFile);
                }

                // Temporary files are deleted, but a file named by @AUTO= stays where it is.
                if (!flagAuto)
                {
                    if (File.Exists(this.destFile))
                    {
                        File.Delete(this.destFile);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                sb.AppendLine("Si è verificato un errore imprevisto durante la procedura di archiviazione.");
                sb.AppendLine("[ERRORE]");
                sb.AppendLine(ex.Message);

                // Known application errors log only their message; any other exception also logs
                // its full text.
                if (!(ex is ManagedAppException))
                {
                    sb.AppendLine("[STACK ERRORE]");
                    sb.AppendLine(ex.ToString());
                }

                sb.AppendLine("[PARAMETRI ARCHIVIAZIONE]");
                sb.AppendFormat("c -> destFile: {0}", this.destFile.GetNotNull()).AppendLine();
                sb.AppendFormat("c -> nomeFile: {0}", this.nomeFile.GetNotNull()).AppendLine();
                sb.AppendFormat("c -> originalFileName: {0}", this.originalFileName.GetNotNull()).AppendLine();
                sb.AppendFormat("f -> destPath: {0}", destPath.GetNotNull()).AppendLine();
                sb.AppendFormat("f -> flagAuto: {0}", flagAuto.ToString()).AppendLine();
                sb.AppendFormat("f -> flagImporta: {0}", flagImporta.ToString()).AppendLine();
                sb.AppendFormat("f -> filesFound: {0}", filesFound.ToString()).AppendLine();
                sb.AppendFormat("f -> imagesFound: {0}", imagesFound.ToString()).AppendLine();
                sb.AppendFormat("f -> textSectionsFound: {0}", textSectionsFound.ToString()).AppendLine();

                MyApp.Logs.AppendError(sb.ToString());
                this.ShowErrorMessage("Errore imprevisto durante la procedura di archiviazione, operazione annullata");
                return false;
            }
            finally
            {
                MyApp.Logs.AppendDebug("<<<< [ARCHIVIAZIONE IN LOCALE TERMINATA] <<<<");
            }
        }

        private bool checkIfRequestIsForTerminal(string filePath)
        {
            bool res = false;
            using (var r = My.MyProject.Computer.FileSystem.OpenTextFileReader(this.nomeFile))
            {
                while (!r.EndOfStream)
                {
                    string input = r.ReadLine();
                    // The length is checked before trimming, so a padded line longer than 20
                    // characters is skipped.
                    if (!input.IsEmpty() && input.Length <= 20)
                    {
                        input = input.Trim();
                        if (input.Equals("@AVES=LOCALE", StringComparison.CurrentCultureIgnoreCase) ||
                            input.Equals("@AVES=LOCALENC", StringComparison.CurrentCultureIgnoreCase))
                        {
                            res = true;
                            break;
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Information boxes are suppressed in console mode or by the setting.
        /// </summary>
        private void ShowMessage(string msg)
        {
            if (MyApp.ConsoleMode) return;

            if (MyApp.Settings.Messages.HideInfoMessages) return;
            MessageBox.Show(msg, MyApp.FullAppTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void ShowErrorMessage(string msg)
        {
            if (MyApp.ConsoleMode) return;

            if (MyApp.Settings.Messages.HideErrorMessages) return;
            MessageBox.Show(msg, MyApp.FullAppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// When prompts are suppressed the method returns Abort, which callers that compare with
        /// Yes treat as a no.
        /// </summary>
        private DialogResult ShowRequestMessage(string msg, MessageBoxButtons buttons, DialogResult defaultResult)
        {
            if (MyApp.ConsoleMode || MyApp.Settings.Messages.HideRequestMessages) return DialogResult.Abort;
            return MessageBox.Show(msg, MyApp.FullAppTitle, buttons, MessageBoxIcon.Question);
        }

        private void ShowWarningMessage(string msg)
        {
            this.ShowWarningMessage(msg, false);
        }

        /// <summary>
        /// With appendLog set, the message goes to the alert log even when the box itself is
        /// suppressed.
        /// </summary>
        private void ShowWarningMessage(string msg, bool appendLog)
        {
            if (appendLog) MyApp.Logs.AppendAlert(msg);

            if (MyApp.ConsoleMode) return;

            if (MyApp.Settings.Messages.HideAlertMessages) return;
            MessageBox.Show(msg, MyApp.FullAppTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private bool WaitForReturnedData()
        {
            bool userAborted = false;

            try
            {
                var startTime = DateTime.Now;

                while (!userAborted)
                {
                    Application.DoEvents();

                    string clipData;
                    clipData = GetClipboardData();
                    // null means the clipboard could not be read; the timeout check below still
                    // runs.
                    if (clipData == null)
                    {
                    }
                    else
                    {
                        if (clipData.StartsWith("@AVES=ANNULLAT"))
                        {
                            break;
                        }

                        if (clipData.StartsWith("@AVES=ARBKDATA"))
                        {
                            //Start of command configuration

                            string[] dataLines = clipData.Split('\r');

                            // Splitting on '\r' leaves a '\n' at the start of each following
                            // piece, and the Trim below removes it.
                            string command = null;
                            string commandParameter = null;

                            StringBuilder commandData = new StringBuilder();

                            var loopTo1 = dataLines.GetUpperBound(0);
                            for (int i = 0; i <= loopTo1; i++)
                            {
                                string dataLine = dataLines[i].Trim();
                                if (!dataLine.IsEmpty() && dataLine.Length >= 5)
                                {
                                    // "@IMDF" is the only known directive; its parameter is
                                    // everything after the first "=".
                                    string diCode = dataLine.Substring(0, 5).ToUpper();
                                    if (diCode == "@IMDF")
                                    {
                                        command = "COPY_DATA_ON_FILE";
                                        int eqPos = dataLine.IndexOf("=");
                                        if (eqPos >= 0) commandParameter = dataLine.Substring(eqPos + 1, (dataLine.Length) - (eqPos + 1));
                                    }

                                    if (command != null)
                                    {
                                        // The content starts two pieces after the @IMDF line,
                                        // skipping the empty line that
                                        // executeFilesContentCopyArchiviation puts there; each
                                        // line is joined again with AppendLine.
                                        int startFileContent = i + 2;
                                        var loopTo2 = dataLines.GetUpperBound(0);
                                        for (int o_i = startFileContent; o_i <= loopTo2; o_i++)
                                        {
                                            commandData.AppendLine(dataLines[o_i].Trim());
                                        }

                                        break;// we can exit now
                                    }
                                }
                            }

                            //End of command configuration
                            if (command != null) // vuol dire che il comando è stato configurato
                            {
                                bool execCommandRes = this.execOperationOnReturnedData(command, commandParameter, commandData.ToString());
                                if (execCommandRes)
                                {
                                    // The clipboard helper is cleared only after the data has been
                                    // written.
                                    Manager.Clear();
                                }

                                return execCommandRes;
                            }
                        }
                    }

                    //Verifico il timeout di 5 minuti (se non sono stati ancora inviati dati), anche con la clipboard illeggibile
                    var now = DateTime.Now;
                    var diffTime = now.Subtract(startTime);
                    // The timeout is checked on every pass and uses >= 5 minutes, unlike the
                    // strict check in the timer.
                    userAborted = diffTime.TotalMinutes >= 5d;
                    Thread.Sleep(1000);
                }

                return false;
            }
            catch (Exception ex)
            {
                MyApp.Logs.AppendError(ex);
                return false;
            }
        }

        private bool execOperationOnReturnedData(string command, string commandParameter, string data)
        {
            switch (command)
            {
                case "COPY_DATA_ON_FILE":

                    if (commandParameter.IsEmpty() || this.m_soloCopia.IsEmpty() ||
                        !string.Equals(commandParameter.Trim(), this.m_soloCopia.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        MyApp.Logs.AppendAlert("Il percorso di destinazione restituito non corrisponde a quello richiesto: " + commandParameter.GetNotNull());
                        return false;
                    }

                    commandParameter = this.m_soloCopia.Trim();

                    FilesUtils.TryToDelete(commandParameter);
                    AvesUtils.File.AppendAllTextOnTerminalFile(commandParameter, data);

                    return true;

                default:

                    return false;
            }
        }

        /// <summary>
        /// Returns the clipboard text, the string "True" when the clipboard holds no text, or null
        /// when reading throws, so only null means the clipboard was unreadable.
        /// </summary>
        static string GetClipboardData()
        {
            // This is a known message windows sends when 'something' tries to read clipboard at the same time you are copying to clipboard.
            // It's actually very common and anoying. We'r just going to re-try until we get it.
            try
            {
                if (Clipboard.ContainsText())
                {
                    return Clipboard.GetText();
                }
                return bool.TrueString;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Scans Nome from the end and returns the part after the last "/" or "\"; setting i to 0
        /// ends the loop. "C:\T\A.XLS" gives "A.XLS", and a name without separators comes back
        /// whole.
        /// </summary>
        private string TrovaNome(string Nome)
        {
            string CarPath, Out;
            int i;

            Out = "";

            for (i = Strings.Len(Nome); i >= 1; i -= 1)
            {
                CarPath = Strings.Mid(Nome, i, 1);
                if (CarPath == "/" | CarPath == @"\")
                {
                    i = 0;
                }
                else
                {
                    Out = CarPath + Out;
                }
            }

            return Out;
        }

        /// <summary>
        /// Opens the file in Excel through late-bound COM and saves it as text in the temp
        /// directory. Errors are shown and logged, but they do not fail the archiving.
        /// </summary>
        private void importaXLS(string FileXLS)
        {
            const int xlTextWindows = 20;

            dynamic oXLS = null;

            try
            {
                oXLS = Interaction.CreateObject("Excel.Application", "");
                oXLS.Workbooks.Open(FileXLS);

                string fileNameTemp = this.TrovaNome(FileXLS);
                // Replaces the last four characters with ".TXT", so "A.XLS" becomes "A.TXT". A
                // name shorter than four characters makes Mid throw, and the catch reports it.
                fileNameTemp = Strings.Mid(fileNameTemp, 1, Strings.Len(fileNameTemp) - 4) + ".TXT";

                oXLS.ActiveWorkbook.SaveAs(PathsUtils.CombineWinPath(MyApp.AvesTempDirPath, fileNameTemp), xlTextWindows);
            }
            catch (Exception ex)
            {
                MyApp.Logs.AppendError(ex);
                this.ShowErrorMessage("Errore " + ex.ToString() + "" + Environment.NewLine + "Impossibile importare i dati.");
            }
            finally
            {
                // Once Excel has been created, the workbook is closed without saving and Excel is
                // quit, whether or not the steps above succeeded.
                if (!(oXLS == null))
                {
                    if (oXLS.ActiveWorkbook != null)
                    {
                        oXLS.ActiveWorkbook.Close(false);
                    }
                    oXLS.Quit();
                }
                oXLS = null;
            }
        }

        /// <summary>
        /// Builds the zip password from the first 15 characters of the name. Each non-blank
        /// character is upper-cased and its code shifted by an offset chosen by its position;
        /// blanks are skipped. For "AB", 'A' is 65+34, giving 'c', and 'B' is 66+15, giving 'Q', so
        /// the password is "cQ".
        /// </summary>
        private string passwordKEY(string @file)
        {
            string pass = "";

            for (int k = 1; k <= 15; k++)
            {
                // Every position from 1 to 15 is listed in one of the cases below, so the initial
                // 5 is always replaced.
                int i = 5;
                switch (k)
                {
                    case 3:
                    case 4:
                    case 8:
                    case 11:
                        i = -4;
                        break;

                    case 2:
                    case 5:
                    case 10:
                    case 12:
                    case 13:
                        i = 15;
                        break;

                    case 1:
                    case 6:
                    case 7:
                    case 9:
                    case 14:
                    case 15:
                        i = 34;
                        break;
                }

                // A name shorter than 15 characters gives a shorter password.
                if (k <= @file.Length)
                {
                    string tmpFileNameChar = @file.Substring(k - 1, 1);
                    if (!string.IsNullOrEmpty(tmpFileNameChar.Trim()))
                        pass = pass + Strings.Chr(Strings.Asc(tmpFileNameChar.ToUpper()) + i).ToString();
                }
            }

            return pass;
        }

        #endregion

        #region CHECK IF CLIENT HAS BEEN CLOSED TIMER MANAGEMENT

        /// <summary>
        /// Created by EseguiArchiviazioneInTerminal before the timer starts; it is null until then.
        /// </summary>
        private TerminalDataCheckDataInfo terminalDataCheckData;

        /// <summary>
        /// Runs every 500 ms after the terminal send. It ends the check on a user cancel, on
        /// timeout, on the peer's success or cancel marker, or on an exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private void TerminalDataCheckTimer_Tick(object sender, EventArgs e)
        {
            // While a check is running, or after one has finished and left the flag set, further
            // ticks return at once.
            if (this.terminalDataCheckData.CheckInProgress) return;

            try
            {
                this.terminalDataCheckData.CheckInProgress = true;

                //verifico se l'utente a premuto il pulsante di annulla
                if (MyApp.CloseApplicationAsSoonAsPossible)
                {
                    this.ManageTerminalDataCheckCompletion(TerminalDataCheckResultInfo.GetAbortedByUser("Operazione annullata dall'utente"));
                    return;
                }

                //Verifico il timeout massimo di tentativi possibili
                var now = DateTime.Now;
                var diffTime = now.Subtract(this.terminalDataCheckData.StartTime);
                if (diffTime.TotalMinutes > terminalDataCheckData.TERMINAL_DATA_CHECK_TIMEOUT)
                {
                    MyApp.Logs.AppendAlert("Verifica della tramissione dei dati in terminal annullata. Timeout raggiunto");
                    this.ManageTerminalDataCheckCompletion(TerminalDataCheckResultInfo.GetAborted("Il client non risponde, operazione annullata"));
                    return;
                }

                // GetText returns an empty string when the clipboard holds no text, so an empty
                // clipboard simply waits for the next tick.
                var reportedData = Clipboard.GetText();
                if (reportedData.StartsWith("@AVES=", StringComparison.CurrentCultureIgnoreCase))
                {
                    // A text that starts with "@AVES=" but has fewer than 14 characters makes
                    // Substring throw, and the catch then ends the check as failed.
                    string checkData = reportedData.Substring(0, 14);
                    // "@AVES=ARCHIVIA" is what executeStandardLocalArchiviation writes after a
                    // successful zip; the input file is then removed, since Dir returns an empty
                    // string only when the file is not found.
                    if (checkData == "@AVES=ARCHIVIA")
                    {
                        if (Microsoft.VisualBasic.FileSystem.Dir(this.nomeFile, Microsoft.VisualBasic.FileAttribute.Normal) != "")
                        {
                            Microsoft.VisualBasic.FileSystem.Kill(this.nomeFile);
                        }

                        this.ManageTerminalDataCheckCompletion(TerminalDataCheckResultInfo.GetCompleted());
                        return;
                    }
                    else if (checkData == "@AVES=ANNULLAT")
                    {
                        this.ManageTerminalDataCheckCompletion(TerminalDataCheckResultInfo.GetAborted("Il client ha annullato l'operazione"));
                        return;
                    }
                }

                // Se è arrivato qui vuol dire che il client non ha ancora restituito i dati richiesti o l'operazione non è terminata correttamente
                this.terminalDataCheckData.CheckInProgress = false;
            }
            catch (Exception ex)
            {
                this.ManageTerminalDataCheckCompletion(TerminalDataCheckResultInfo.GetFailed(ex));
            }
        }

        /// <summary>
        /// Stops the timer and reports the outcome in the progress dialog, the log and a message
        /// box, depending on which fields of resInfo are set. It then closes the form in the
        /// finally block, which ends the application.
        /// </summary>
        private void ManageTerminalDataCheckCompletion(TerminalDataCheckResultInfo resInfo)
        {
            try
            {
                this.TerminalDataCheckTimer.Enabled = false;

                // Failures always land here, because GetFailed sets no warning message.
                if (resInfo.HasFailed && resInfo.WarningMessage.IsEmpty())
                {
                    MyApp.ProgressDialog.ReportProgress("Archiviazione", "Tramissione fallita", "");

                    MyApp.Logs.AppendInfo("Archiviazione fallita a causa dei seguenti errori: (vedi log successivi)");

                    var sb = new StringBuilder();
                    sb.AppendLine("Durante l'invio delle mail si sono verificati i seguenti errori:").AppendLine();

                    MyApp.Logs.AppendError(resInfo.RaisedException);
                    sb.AppendFormat("- {0}", resInfo.RaisedException.Message).AppendLine();

                    sb.AppendLine("L'applicazione verrà terminata.");

                    MyApp.ProgressDialog.Hide();

                    this.ShowWarningMessage(sb.ToString());
                }
                else if (resInfo.HasAborted && !resInfo.WarningMessage.IsEmpty())
                {
                    MyApp.ProgressDialog.ReportProgress("Archiviazione", "Tramissione annullata", "");

                    MyApp.Logs.AppendInfo("Archiviazione annullata a causa dei seguenti problemi: (vedi log successivi)");

                    //chiudo il dialog in modo che possano vedere eventuali messaggi successivi
                    MyApp.ProgressDialog.Hide();

                    Application.DoEvents();

                    var sb = new StringBuilder();
                    sb.AppendLine("Archiviazione anullata a causa dei seguenti problemi:");
                    sb.AppendLine();

                    sb.AppendFormat("- {0}", resInfo.WarningMessage).AppendLine();
                    sb.AppendLine();
                    sb.AppendLine("L'applicazione verrà terminata.");

                    MyApp.ProgressDialog.Hide();

                    this.ShowWarningMessage(sb.ToString());
                }
                else if (resInfo.HasAborted && !resInfo.InfoMessage.IsEmpty())
                {
                    MyApp.ProgressDialog.ReportProgress("Archiviazione", "Tramissione annullata", "");

                    MyApp.Logs.AppendInfo("Archiviazione annullata a causa della seguente motivazione: " + resInfo.InfoMessage);

                    //chiudo il dialog in modo che possano vedere eventuali messaggi successivi
                    MyApp.ProgressDialog.Hide();

                    Application.DoEvents();

                    var sb = new StringBuilder();
                    sb.AppendLine(resInfo.InfoMessage);

                    MyApp.ProgressDialog.Hide();

                    this.ShowMessage(sb.ToString());
                }
                else
                {
                    //succesfull operation
                    MyApp.ProgressDialog.ReportProgress("Archiviazione", "Trasmissione completata", string.Empty, 2);
                    MyApp.Logs.AppendInfo("Dati correttamente trasmessi");
                }

                MyApp.ProgressDialog.CloseDialogButtonVisible = true;

                Application.DoEvents();
            }
            catch (Exception ex)
            {
                MyApp.Logs.AppendError(ex);
                this.ShowErrorMessage("Si è verificato un errore imprevisto e l'applicazione verrà terminata " + Environment.NewLine + ex.ToString());
            }
            finally
            {
                this.Close();
            }
        }

        #endregion

        /// <summary>
        /// Shown fires after Load, and hiding the form again keeps it invisible.
        /// </summary>
        private void MainHiddenForm_Shown(object sender, EventArgs e)
        {
            this.Hide();
        }
    }
}
