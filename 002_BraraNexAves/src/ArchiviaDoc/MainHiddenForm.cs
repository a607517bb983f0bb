/*
 * Runs as an invisible form that archives a document described by an input file of @-prefixed
 * directive lines, and exchanges data with a peer process through the clipboard. Start reads the
 * command line to find the input file and password, then takes one of two paths. On the terminal
 * path it puts the rewritten directives on the clipboard and a timer polls for the peer's reply.
 * On the local path it reads the directives itself, waits for a file, text or image on the
 * clipboard, and zips it into the destination folder. Fields such as nomeFile, destFile, password
 * and originalFileName are written by Start, the drop handler and the directive parser and read
 * later by the archiving steps, so the order of these steps matters. A copy-only mode writes a
 * dropped file to a requested path and can send its contents back as an @AVES=ARBKDATA message,
 * which WaitForReturnedData parses.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Aves.Net.Tools.SDK.Core;
using BraraNex.Aves.ArchiviaDoc.My;

namespace BraraNex.Aves.ArchiviaDoc
{
    /// <summary>
    /// The form only owns dialogs and hosts the polling timer. It has no border, icon or taskbar
    /// entry, and it is hidden both on Load and on Shown.
    /// </summary>
    public class MainHiddenForm : Form
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Polls every 500 ms during a terminal transfer. EseguiArchiviazioneInTerminal is the only
        /// code that enables it, and ManageTerminalDataCheckCompletion disables it.
        /// </summary>
        internal System.Windows.Forms.Timer TerminalDataCheckTimer;
        /// <summary>
        /// State of the current terminal transfer. EseguiArchiviazioneInTerminal creates it fresh
        /// before enabling the timer, and the tick handler reads it without a null check.
        /// </summary>
        private TerminalDataCheckDataInfo terminalDataCheckData;
        private string nomeFile;
        private string password;
        private bool execLocally;
        private string destFile;
        /// <summary>
        /// Name of the first dropped file. The drop handler accepts a drop only while this is
        /// empty, so later drops in the same run are ignored.
        /// </summary>
        private string originalFileName;
        private string m_soloCopia;
        /// <summary>
        /// Set when Start has already asked the user to copy the file, so the wait loop in
        /// EseguiArchiviazioneLocale does not ask a second time.
        /// </summary>
        private bool copyFileAlreadyRequested;
        private bool requestMustReturnBack;
        /// <summary>
        /// Clipboard helper. A GetClipboard result of 1 is treated as a file being available, and
        /// its DroppedByteArrayAvailable event delivers the file's name and bytes.
        /// </summary>
        private AvesClipboard.Manager clipManager;

        public MainHiddenForm()
        {
            // Event handlers and the clipboard manager are wired before InitializeComponent, so
            // the drop event is connected before Start runs from Load.
            Load += Form_Load;
            FormClosing += MainHiddenForm_FormClosing;
            Shown += MainHiddenForm_Shown;
            nomeFile = "";
            password = "";
            execLocally = false;
            destFile = "";
            originalFileName = "";
            m_soloCopia = "";
            copyFileAlreadyRequested = false;
            requestMustReturnBack = false;
            clipManager = new AvesClipboard.Manager();
            clipManager.DroppedByteArrayAvailable += clipManager_DroppedByteArrayAvailable;
            InitializeComponent();
        }

        /// <summary>
        /// Disposes the component container, which owns the timer. The finally block still calls
        /// base.Dispose if that disposal throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// The timer is created inside the components container, so disposing the form also
        /// disposes it. Its 500 ms interval sets how often TerminalDataCheckTimer_Tick checks for a
        /// reply.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            TerminalDataCheckTimer = new System.Windows.Forms.Timer(components);
            this.SuspendLayout();
            //
            // TerminalDataCheckTimer
            //
            TerminalDataCheckTimer.Interval = 500;
            TerminalDataCheckTimer.Tick += TerminalDataCheckTimer_Tick;
            //
            // MainHiddenForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(121, 38);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "MainHiddenForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "MainForm";
            this.ResumeLayout(false);
        }

        private void Form_Load(object sender, EventArgs e)
        {
            // Start runs synchronously inside Load. A false result exits the application, and the
            // copy-only wait path also ends that way after WaitForReturnedData.
            this.Hide();
            if (!Start())
            {
                Application.Exit();
            }
        }

        private void clipManager_DroppedByteArrayAvailable(object sender, string filename, byte[] bytes)
        {
            try
            {
                MyApp.Logs.AppendDebug("Dati disponibili in clipboard, nomefile: " + StringExtensions.GetNotNull(filename));
                // Only the first drop in a run is handled. Once originalFileName holds a name,
                // later events leave every field unchanged.
                if (StringExtensions.IsEmpty(originalFileName))
                {
                    originalFileName = filename;
                    nomeFile = nomeFile.Trim();
                    // A copy-only request writes directly to the @COPI destination. Otherwise the
                    // file goes into the temporary folder, which is created if it is missing.
                    if (!StringExtensions.IsEmpty(m_soloCopia))
                    {
                        destFile = m_soloCopia;
                    }
                    else
                    {
                        if (!Directory.Exists(MyApp.AvesTempDirPath))
                        {
                            Directory.CreateDirectory(MyApp.AvesTempDirPath);
                        }
                        string name = Path.GetFileNameWithoutExtension(originalFileName);
                        string extension = Path.GetExtension(originalFileName);
                        // The base name is cut to 80 characters and the extension is kept. For
                        // example, a 100-character name ending in .pdf becomes its first 80
                        // characters plus .pdf.
                        if (name.Length > 80)
                        {
                            name = name.Substring(0, 80);
                        }
                        destFile = PathsUtils.CombineWinPath(new string[] { MyApp.AvesTempDirPath, name + extension });
                    }
                    FileInfo destInfo = new FileInfo(destFile);
                    // An existing target is deleted first. If that delete fails, an unused name is
                    // chosen by index in the temporary folder, again with the base name cut to 80
                    // characters. This also applies to an @COPI destination, whose replacement
                    // then lands in the temporary folder.
                    if (destInfo.Exists && !FilesUtils.TryToDelete(destInfo.FullName, true))
                    {
                        string destName = Path.GetFileNameWithoutExtension(destFile);
                        string destExtension = Path.GetExtension(destFile);
                        if (destName.Length > 80)
                        {
                            destName = destName.Substring(0, 80);
                        }
                        destFile = FilesUtils.GetNotExistentFileName(MyApp.AvesTempDirPath, destName + destExtension, "", destInfo.Extension, FilesUtils.NotExistentFileNameIdentifiers.ByIndex);
                    }
                    // Append is false, so any earlier content at destFile is replaced by the
                    // dropped bytes.
                    My.MyProject.Computer.FileSystem.WriteAllBytes(destFile, bytes, false);
                }
            }
            catch (Exception ex)
            {
                MyApp.Logs.AppendError(ex);
                StringBuilder message = new StringBuilder();
                message.AppendLine("Errore durante il salvataggio del file temporaneo:");
                message.AppendFormat("'{0}'", destFile).AppendLine();
                message.AppendLine("Impossibile proseguire con l'operazione di copia");
                ShowErrorMessage(message.ToString());
                // Clearing destFile makes executeStandardLocalArchiviation see an empty path and
                // return without zipping anything.
                destFile = "";
            }
        }

        private void MainHiddenForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Application.Exit closes this form again; without this return Mono recurses until
            // the stack overflows.
            if (e.CloseReason == CloseReason.ApplicationExitCall)
            {
                return;
            }
            // Any other close, such as Close from the local archiving path or from the timer
            // completion, hides the progress dialog and ends the message loop and the application.
            MyApp.ProgressDialog.Hide();
            Application.ExitThread();
            Application.Exit();
        }

        /// <summary>
        /// Chooses the mode and runs it. It returns true only when archiving started or finished
        /// without failure, and a false result makes Form_Load exit the application.
        /// </summary>
        public bool Start()
        {
            bool waitForReturnedData = false;
            string destPath = string.Empty;
            try
            {
                // With no command-line argument there is no input file, so the run stops here
                // after logging and a dialog.
                if (My.MyProject.Application.CommandLineArgs == null || My.MyProject.Application.CommandLineArgs.Count == 0)
                {
                    MyApp.Logs.AppendAlert("Percorso del file di input non specificato. L'applicazione verrà terminata");
                    ShowErrorMessage("Percorso del file di input non specificato. Operazione annullata");
                    return false;
                }

                // When the full command line contains no space, it is treated as a single file
                // path and scanned for an @COPI line. A non-empty value turns on waiting for data
                // returned by the other side.
                string[] commandLineParts = ApplicationsUtils.GetFullCommandLine().Split(' ');
                if (commandLineParts.Length == 1)
                {
                    if (!caricaParametroSoloCopia(commandLineParts[0], ref m_soloCopia))
                    {
                        return false;
                    }
                    if (!StringExtensions.IsEmpty(m_soloCopia))
                    {
                        waitForReturnedData = true;
                    }
                }

                string arguments = string.Empty;
                string[] commandLineArgs = Environment.GetCommandLineArgs();
                // Index 0 is the executable, so arguments start at 1. A -c or /c switch in any
                // case enables console mode and is dropped. The rest are joined with single spaces
                // and uppercased, so c:\in.ave key -c becomes C:\IN.AVE KEY.
                for (int k = 1; k <= commandLineArgs.GetUpperBound(0); k++)
                {
                    string argument = commandLineArgs[k];
                    string lowerArgument = StringExtensions.GetNotNull(argument).ToLower();
                    if (lowerArgument == "-c" || lowerArgument == "/c")
                    {
                        MyApp.EnableConsoleMode();
                    }
                    else
                    {
                        arguments = arguments + argument + " ";
                    }
                }
                arguments = arguments.Trim().ToUpper();

                // The input file must have a .ave, .tmp or .txt extension, searched for in that
                // order anywhere in the joined arguments. Without one the run ends with a warning.
                int extensionIndex = arguments.IndexOf(".ave", 0, StringComparison.CurrentCultureIgnoreCase);
                if (extensionIndex < 0)
                {
                    extensionIndex = arguments.IndexOf(".tmp", 0, StringComparison.CurrentCultureIgnoreCase);
                }
                if (extensionIndex < 0)
                {
                    extensionIndex = arguments.IndexOf(".txt", 0, StringComparison.CurrentCultureIgnoreCase);
                }
                if (extensionIndex < 0)
                {
                    MyApp.Logs.AppendAlert("Il file di input specificato non ha un estensione valida.");
                    ShowWarningMessage("Il file di input specificato non è valido. Operazione annullata");
                    return false;
                }

                // This looks for the uppercase ".AVE" with a case-sensitive search, which finds it
                // because the arguments were uppercased just above. When ".AVE" is absent, the
                // index is taken from ".TMP", else from ".TXT".
                if (Strings.InStr(arguments, ".AVE", CompareMethod.Binary) != 0)
                {
                    extensionIndex = arguments.IndexOf(".AVE");
                }
                else
                {
                    extensionIndex = arguments.IndexOf(".TMP");
                    if (extensionIndex < 0)
                    {
                        extensionIndex = arguments.IndexOf(".TXT");
                    }
                }

                // This branch runs only when @LOCALE appears after position 0. It takes the input
                // path from the text before the token, sets the reply flag, and always leaves
                // execLocally true.
                if (arguments.IndexOf("@LOCALE") > 0)
                {
                    MyApp.Logs.AppendDebug("Esecuzione dell'operazione in terminal service");
                    execLocally = false;
                    requestMustReturnBack = true;
                    // InStr is 1-based, so Mid with a length of that position minus 2 drops both
                    // the token and the space before it. In C:\A.AVE @LOCALE the token starts at
                    // 10, which yields the 8 characters C:\A.AVE.
                    nomeFile = Strings.Mid(arguments, 1, Strings.InStr(arguments, "@LOCALE", CompareMethod.Binary) - 2);
                    string assemblyName = Utils.GetAssemblyName();
                    // If the executable's assembly name occurs in the extracted text, only what
                    // follows it is kept, with surrounding quotes and spaces removed.
                    int assemblyIndex = nomeFile.IndexOf(assemblyName, StringComparison.CurrentCultureIgnoreCase);
                    if (assemblyIndex >= 0)
                    {
                        nomeFile = nomeFile.Substring(assemblyIndex + assemblyName.Length, nomeFile.Length - (assemblyIndex + assemblyName.Length)).Trim('"').Trim();
                    }
                    using (StreamReader reader = My.MyProject.Computer.FileSystem.OpenTextFileReader(nomeFile))
                    {
                        while (!reader.EndOfStream)
                        {
                            string line = reader.ReadLine();
                            // An @TESTO line in any case, or a line starting with @AUTO in exact
                            // case, means the data is already named in the file, so the user is
                            // not asked to copy anything.
                            if (line.ToUpper() == "@TESTO" | line.StartsWith("@AUTO"))
                            {
                                execLocally = true;
                                break;
                            }
                        }
                    }
                    // Otherwise the clipboard is emptied and the user is asked to copy the file
                    // now. The flag stops the wait loop from asking again.
                    if (!execLocally)
                    {
                        ClipboardError.Clear();
                        ShowWarningMessage("Copia il file che vuoi archiviare");
                        copyFileAlreadyRequested = true;
                    }
                    execLocally = true;
                }
                else
                {
                    MyApp.Logs.AppendDebug("Esecuzione dell'operazione in locale");
                    // extensionIndex is 0-based and Mid is 1-based. The path runs through the four
                    // extension characters, and the password starts after one space. For C:\A.AVE
                    // KEY the index is 4, so the path is Mid(1, 8) = C:\A.AVE and the password is
                    // Mid(10) = KEY.
                    if (extensionIndex > 0)
                    {
                        password = Strings.Mid(arguments, extensionIndex + 6);
                        nomeFile = Strings.Mid(arguments, 1, extensionIndex + 4);
                    }
                    else
                    {
                        // An index of 0 means the arguments begin with the extension. nomeFile
                        // stays empty, and the existence check below ends the run.
                        execLocally = true;
                    }
                }

                // Both branches meet here, and the resolved input file must exist. The warning is
                // also logged because appendLog is true.
                if (StringExtensions.IsEmpty(nomeFile) || !File.Exists(nomeFile))
                {
                    ShowWarningMessage(string.Format("Il percorso del file specificato in input ({0}) non è valido o non esiste.{1}{1}L'applicazione verrà terminata", nomeFile, "\r\n"), true);
                    return false;
                }

                // The input path is copied now because @NOME= directives read later can replace
                // nomeFile, and the failure report below must name the original input file.
                string inputFilePath = StringExtensions.GetNotNull(nomeFile);
                bool result;
                // An input file containing @AVES=LOCALE or @AVES=LOCALENC goes to the terminal
                // path, which only starts the transfer and returns; the timer finishes it later.
                // Any other file is archived right here, and waiting for returned data is switched
                // off.
                if (checkIfRequestIsForTerminal(nomeFile))
                {
                    execLocally = false;
                    AppInputParameters inputParams = new AppInputParameters();
                    inputParams.InputFilePath = nomeFile;
                    result = EseguiArchiviazioneInTerminal(inputParams);
                }
                else
                {
                    execLocally = true;
                    result = EseguiArchiviazioneLocale(destPath);
                    waitForReturnedData = false;
                }

                // Copy-only with a reply expected: block until the peer's data arrives or the wait
                // ends, then return false so Form_Load exits whatever the wait produced.
                if (waitForReturnedData && result)
                {
                    WaitForReturnedData();
                    return false;
                }

                // On failure the log gets the input file's full text when that file still exists,
                // to help trace the cause.
                if (!result)
                {
                    StringBuilder debugData = new StringBuilder();
                    if (StringExtensions.IsEmpty(inputFilePath) || !File.Exists(inputFilePath))
                    {
                        debugData.AppendFormat("Il file di input '{0}' non è stato trovato", inputFilePath);
                    }
                    else
                    {
                        debugData.AppendFormat("## INIZIO CONTENUTO DEL FILE .AVE '{0}' ##", inputFilePath).AppendLine();
                        debugData.AppendLine(AvesUtils.File.ReadAllTerminalFile(inputFilePath));
                        debugData.AppendLine("## FINE CONTENUTO DEL FILE .AVE ##");
                    }
                    MyApp.Logs.AppendFormatError("L'archiviazione è fallita, verificare la presenza di errori, di seguito vengono riportati alcuni dati utili al debug del problema:{0}{1}", new string[] { "\r\n", debugData.ToString() });
                }
                return result;
            }
            catch (Exception ex)
            {
                MyApp.Logs.AppendError(ex);
                ShowErrorMessage("Errore imprevisto durante l'avvio. Operazione annullata");
                return false;
            }
        }

        private bool caricaParametroSoloCopia(string inputFilePath, ref string soloCopiaParam)
        {
            if (StringExtensions.IsEmpty(inputFilePath))
            {
                return false;
            }
            try
            {
                using (StreamReader reader = My.MyProject.Computer.FileSystem.OpenTextFileReader(inputFilePath))
                {
                    while (!reader.EndOfStream)
                    {
                        string line = reader.ReadLine();
                        if (line.StartsWith("@COPI", StringComparison.CurrentCultureIgnoreCase))
                        {
                            int equalIndex = line.IndexOf("=");
                            if (equalIndex >= 0)
                            {
                                soloCopiaParam = line.Substring(equalIndex + 1).Trim();
                            }
                        }
                    }
                }
                // A GetClipboard result of 1 is followed by a 200 ms pause and a DoEvents call, so
                // queued window messages are handled before Start continues. The result itself is
                // not kept.
                if (clipManager.GetClipboard() == 1)
                {
                    Thread.Sleep(200);
                    Application.DoEvents();
                }
                return true;
            }
            catch (Exception ex)
            {
                MyApp.Logs.AppendError(ex);
                ShowErrorMessage(string.Format("Si è verificato un errore durante la copia del file '{0}', consultare i log per maggiori informazioni", soloCopiaParam));
                return false;
            }
        }

        /// <summary>
        /// Rewrites the input directives, puts them on the clipboard for the other side and starts
        /// the polling timer. Returning true means only that the transfer has started.
        /// </summary>
        private bool EseguiArchiviazioneInTerminal(AppInputParameters inputParams)
        {
            int lineNumber = 0;
            StringBuilder data = new StringBuilder();
            try
            {
                MyApp.Logs.AppendDebug("Archiviazione in T.S. => Initializzazione...");
                terminalDataCheckData = new TerminalDataCheckDataInfo();
                if (!MyApp.ConsoleMode)
                {
                    MyApp.ProgressDialog.Show(this, true, true);
                    MyApp.ProgressDialog.ReportProgress("Archiviazione", "Inizializzazione tramissione in corso...", string.Empty);
                }
                MyApp.Logs.AppendDebug("Archiviazione in T.S. => Elaborazione del file di input...");
                using (StreamReader reader = My.MyProject.Computer.FileSystem.OpenTextFileReader(inputParams.InputFilePath))
                {
                    while (reader.Peek() >= 0)
                    {
                        string line = reader.ReadLine();
                        lineNumber++;
                        // Two header lines are inserted before the second input line: @AVES=ARCHIV
                        // and @VERSIONE with this application's format version. Input lines A, B,
                        // C therefore become A, @AVES=ARCHIV, @VERSIONE=..., B, C.
                        if (lineNumber == 2)
                        {
                            data.AppendLine("@AVES=ARCHIV");
                            data.AppendLine(string.Format("@VERSIONE={0}", AvesUtils.App.GetAvesTerminalFormatVersion(My.MyProject.Application.Info.Version, true)));
                            data.AppendLine(line.TrimEnd());
                        }
                        else
                        {
                            // A placeholder @AVES=? line becomes @AVES=LOCALENC, which
                            // checkIfRequestIsForTerminal recognises. Every line is trimmed on the
                            // right before it is appended.
                            if (line.TrimEnd() == "@AVES=?")
                            {
                                line = "@AVES=LOCALENC";
                            }
                            data.AppendLine(line.TrimEnd());
                        }
                    }
                }
                // Every @NOME in the text becomes @NOMD, matched case-sensitively.
                // EseguiArchiviazioneLocale treats both keys alike.
                terminalDataCheckData.DataToSend = data.ToString().Replace("@NOME", "@NOMD");
                // This drops the trailing line break left by the last AppendLine (CR/LF on Windows,
                // LF under Mono), so the data sent has no final line break.
                terminalDataCheckData.DataToSend = Strings.Mid(terminalDataCheckData.DataToSend, 1, terminalDataCheckData.DataToSend.Length - Environment.NewLine.Length);
                MyApp.Logs.AppendDebug("Archiviazione in T.S. => Scrittura dei dati in clipboard...");
                ClipboardError.SetDataObject(terminalDataCheckData.DataToSend, false, 14, 149);
                MyApp.ProgressDialog.CloseDialogButtonVisible = true;
                Application.DoEvents();
                MyApp.ProgressDialog.ReportProgress("Archiviazione", "Trasmissione in corso...", string.Empty);
                // StartTime is recorded just before the timer is enabled, so the timeout in the
                // tick handler counts from when the data is on the clipboard.
                terminalDataCheckData.StartTime = DateTime.Now;
                TerminalDataCheckTimer.Enabled = true;
                return true;
            }
            catch (Exception ex)
            {
                MyApp.Logs.AppendError(ex);
                ShowErrorMessage("Errore imprevisto durante l'archiviazione locale. Operazione annullata");
                return false;
            }
            finally
            {
                MyApp.Logs.AppendDebug("Archiviazione in T.S. => Terminata");
            }
        }

        private bool EseguiArchiviazioneLocale(string destPath)
        {
            bool flagAuto = false;
            bool flagTesto = false;
            bool flagSoloCopia = false;
            bool flagImporta = false;
            // These counters only ever become 0 or 1, and they feed only the summary and log in
            // executeStandardLocalArchiviation.
            int filesFound = 0;
            int textSectionsFound = 0;
            int imagesFound = 0;
            bool result = false;
            string line = string.Empty;
            string textContent = string.Empty;
            string soloCopiaDest = string.Empty;
            try
            {
                MyApp.Logs.AppendDebug("Archiviazione in locale => Initializzazione...");
                if (!string.IsNullOrEmpty(nomeFile))
                {
                    MyApp.Logs.AppendDebug("Archiviazione in locale => Lettura dei file di input in corso...");
                    using (StreamReader reader = My.MyProject.Computer.FileSystem.OpenTextFileReader(nomeFile))
                    {
                        while (!reader.EndOfStream)
                        {
                            line = reader.ReadLine();
                            // A directive is chosen by its first six characters. A line shorter
                            // than six characters is compared whole, matches no key, and goes to
                            // the default branch.
                            string key = line.Length >= 6 ? line.Substring(0, 6) : line;
                            switch (key)
                            {
                                // @PERC= sets the base destination folder, adds a trailing
                                // backslash and creates the folder. It replaces any folder built
                                // so far, so it must come before @DATA=.
                                case "@PERC=":
                                    destPath = line.Substring(6);
                                    if (!destPath.EndsWith("\\"))
                                    {
                                        destPath = destPath + "\\";
                                    }
                                    if (!Directory.Exists(destPath))
                                    {
                                        Directory.CreateDirectory(destPath);
                                    }
                                    break;
                                // @NOME= and @NOMD= replace nomeFile with the archive name and
                                // derive the zip password from it, overriding any password given
                                // on the command line.
                                case "@NOMD=":
                                case "@NOME=":
                                    nomeFile = line.Substring(6);
                                    password = passwordKEY(nomeFile);
                                    break;
                                // @AUTO= names the file to archive directly. This skips the
                                // clipboard wait, hides the summary dialog and keeps the file
                                // after zipping.
                                case "@AUTO=":
                                    destFile = line.Substring(6);
                                    ClipboardError.Clear();
                                    flagAuto = true;
                                    break;
                                // After @TESTO, every following line that matches no key is
                                // collected as text, and each is ended with a newline character.
                                case "@TESTO":
                                    flagTesto = true;
                                    break;
                                // @DATA= appends a subfolder to the current destination, so
                                // @PERC=C:\Arc followed by @DATA=X gives C:\Arc\X\. A failure to
                                // create the folder is reported, but reading continues.
                                case "@DATA=":
                                    destPath = destPath + line.Substring(6) + "\\";
                                    if (!Directory.Exists(destPath))
                                    {
                                        try
                                        {
                                            Directory.CreateDirectory(destPath);
                                        }
                                        catch (Exception ex)
                                        {
                                            MyApp.Logs.AppendError("Errore nella creazione della cartella: " + destPath, ex);
                                            StringBuilder message = new StringBuilder();
                                            message.AppendLine("Errore in creazione cartella:");
                                            message.AppendLine(destPath);
                                            message.AppendLine(ex.Message);
                                            ShowErrorMessage(message.ToString());
                                        }
                                    }
                                    break;
                                // @COPI= switches to copy-only mode and keeps the rest of the line
                                // as the return path.
                                case "@COPI=":
                                    flagSoloCopia = true;
                                    soloCopiaDest = line.Substring(6, line.Length - 6);
                                    break;
                                // @IMPOR makes the archived file go through importaXLS after
                                // zipping.
                                case "@IMPOR":
                                    flagImporta = true;
                                    break;
                                default:
                                    if (flagTesto)
                                    {
                                        textContent = textContent + line + "\n";
                                    }
                                    break;
                            }
                        }
                    }

                    // Collected text is saved as <nomeFile>.TXT in the temporary folder and
                    // becomes the file to archive.
                    if (flagTesto)
                    {
                        destFile = PathsUtils.CombineWinPath(new string[] { MyApp.AvesTempDirPath, string.Format("{0}.TXT", nomeFile) });
                        using (StreamWriter writer = My.MyProject.Computer.FileSystem.OpenTextFileWriter(destFile, false))
                        {
                            writer.Write(textContent);
                        }
                    }

                    // Normal archiving needs both a destination folder and a name. Copy-only mode
                    // needs neither.
                    if (!flagSoloCopia)
                    {
                        if (destPath == "" || nomeFile == "")
                        {
                            MyApp.Logs.AppendError("Destinazione o percoso del file da archiviare non disponibile");
                            return false;
                        }
                    }

                    line = "";
                    int attempts;
                    // At Start's call execLocally is true, which allows up to 60000 polling
                    // rounds. Each round that finds nothing sleeps 50 ms, so the wait can last
                    // about 50 minutes. With execLocally false only one round is made.
                    if (execLocally)
                    {
                        attempts = 60000;
                    }
                    else
                    {
                        attempts = 1;
                    }

                    if (!flagAuto)
                    {
                        MyApp.Logs.AppendDebug("Archiviazione in locale => In attesa dei dati da archiviare...");
                        if (!MyApp.ConsoleMode)
                        {
                            MyApp.ProgressDialog.Show(this, true, true);
                            MyApp.ProgressDialog.ReportProgress("Archiviazione", "In attesa dei dati da archiviare...", "");
                            // In copy-only mode the clipboard is emptied and the user is asked to
                            // copy the file, unless Start already asked.
                            if (flagSoloCopia && !copyFileAlreadyRequested)
                            {
                                Clipboard.Clear();
                                ShowWarningMessage("Copia il file che vuoi archiviare");
                            }
                        }
                        for (int attempt = 1; attempt <= attempts; attempt++)
                        {
                            int clipboardResult;
                            try
                            {
                                // A result of 1 counts as a file on the clipboard. The pause and
                                // DoEvents let queued messages be handled before the loop is left.
                                clipboardResult = clipManager.GetClipboard();
                                if (clipboardResult == 1)
                                {
                                    filesFound = 1;
                                    Thread.Sleep(200);
                                    Application.DoEvents();
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failing clipboard read is logged and treated as nothing found,
                                // so polling continues.
                                MyApp.Logs.AppendError(ex);
                                clipboardResult = 0;
                                filesFound = 0;
                            }

                            // A close request during the wait asks for confirmation. When dialogs
                            // are suppressed, ShowRequestMessage returns Abort, which is not Yes,
                            // so the wait goes on and the request is cleared.
                            if (MyApp.CloseApplicationAsSoonAsPossible)
                            {
                                if (ShowRequestMessage("Annullare l'archiviazione del documento?", MessageBoxButtons.YesNo, DialogResult.Cancel) == DialogResult.Yes)
                                {
                                    MyApp.Logs.AppendDebug("Archiviazione in locale => Archiviazione annullata dall'utente");
                                    return false;
                                }
                                MyApp.CloseApplicationAsSoonAsPossible = false;
                            }

                            if (clipboardResult == 0)
                            {
                                // Text is checked before images. Text starting with @AVES= is a
                                // protocol message rather than content, so it is cleared and
                                // polling continues. Any other text is saved as <nomeFile>.TXT and
                                // ends the wait.
                                if (Clipboard.ContainsText())
                                {
                                    line = Clipboard.GetText();
                                    if (line.StartsWith("@AVES="))
                                    {
                                        ClipboardError.Clear();
                                    }
                                    else
                                    {
                                        destFile = PathsUtils.CombineWinPath(new string[] { MyApp.AvesTempDirPath, string.Format("{0}.TXT", nomeFile) });
                                        if (File.Exists(destFile))
                                        {
                                            File.Delete(destFile);
                                        }
                                        using (StreamWriter writer = My.MyProject.Computer.FileSystem.OpenTextFileWriter(destFile, false))
                                        {
                                            writer.Write(line);
                                        }
                                        textSectionsFound = 1;
                                        break;
                                    }
                                }
                                // An image is saved as <nomeFile>.BMP in the temporary folder,
                                // replacing any earlier file, then disposed, and the saved file
                                // becomes the one to archive.
                                if (Clipboard.ContainsImage())
                                {
                                    System.Drawing.Image image = Clipboard.GetImage();
                                    string imagePath = PathsUtils.CombineWinPath(new string[] { MyApp.AvesTempDirPath, string.Format("{0}.BMP", nomeFile) });
                                    if (File.Exists(imagePath))
                                    {
                                        File.Delete(imagePath);
                                    }
                                    image.Save(imagePath);
                                    image.Dispose();
                                    imagesFound = 1;
                                    destFile = imagePath;
                                    break;
                                }
                            }
                            Thread.Sleep(50);
                            Application.DoEvents();
                        }
                    }

                    if (flagSoloCopia)
                    {
                        result = executeFilesContentCopyArchiviation(soloCopiaDest, requestMustReturnBack);
                    }
                    else
                    {
                        result = executeStandardLocalArchiviation(destPath, flagAuto, flagImporta, filesFound, imagesFound, textSectionsFound);
                    }
                }

                MyApp.Logs.AppendFormatDebug("Archiviazione in locale => Operazione completata con il seguente risultato: {0}", new string[] { result ? "SUCCESSO" : "FALLITA" });
                // Closing the form raises FormClosing, which exits the application. The result is
                // still returned to Start.
                Close();
                return result;
            }
            catch (Exception ex)
            {
                MyApp.Logs.AppendError(ex);
                ShowErrorMessage("Errore imprevisto durante l'archiviazione locale. Operazione annullata");
                return false;
            }
            finally
            {
                MyApp.Logs.AppendDebug("Archiviazione in locale => Terminata");
            }
        }

        private bool executeFilesContentCopyArchiviation(string returnCopiedFilesDest, bool requestMustReturnBack)
        {
            if (!requestMustReturnBack)
            {
                return true;
            }
            StringBuilder data = new StringBuilder();
            data.AppendLine("@AVES=ARBKDATA");
            data.AppendFormat("@IMDF={0}", returnCopiedFilesDest).AppendLine();
            data.AppendLine();
            FileInfo copiedFile = new FileInfo(destFile);
            if (copiedFile.Exists)
            {
                string content = AvesUtils.File.ReadAllTerminalFile(copiedFile.FullName);
                data.AppendLine(content);
            }
            Clipboard.SetText(data.ToString());
            return true;
        }

        /// <summary>
        /// Zips destFile into nomeFile.zip under destPath using the password, reports a summary,
        /// signals completion on the clipboard and removes the temporary source. An empty destFile,
        /// as left by a failed drop save, returns true without archiving.
        /// </summary>
        private bool executeStandardLocalArchiviation(string destPath, bool flagAuto, bool flagImporta, int filesFound, int imagesFound, int textSectionsFound)
        {
            try
            {
                MyApp.Logs.AppendDebug(">>>> [ARCHIVIAZIONE IN LOCALE AVVIATA] >>>>");
                if (StringExtensions.IsEmpty(destFile))
                {
                    MyApp.Logs.AppendDebug("Il percorso del file da archiviare è vuoto, operazione annullata");
                    return true;
                }
                MyApp.ProgressDialog.ReportProgress((string)null, "Archiviazione in corso...", string.Empty);
                MyApp.ProgressDialog.CloseDialogButtonVisible = false;

                string zipPath = PathsUtils.CombineWinPath(new string[] { destPath, nomeFile + ".zip" });
                MyApp.Logs.AppendDebug("L'archivio compresso verrà creato in: " + zipPath);
                // An old archive at the same path is removed first. A failed delete is only
                // reported, and zipping still runs.
                if (File.Exists(zipPath))
                {
                    try
                    {
                        File.Delete(zipPath);
                    }
                    catch (Exception ex)
                    {
                        MyApp.Logs.AppendError(string.Format("Errore cancellazione file: '{0}'", zipPath), ex);
                        ShowErrorMessage("Errore nella cancellazione del file:" + Environment.NewLine + zipPath + Environment.NewLine + Environment.NewLine + ex.Message);
                    }
                }

                // A missing source raises ManagedAppException, which the catch below reports
                // without a stack trace.
                if (StringExtensions.IsEmpty(destFile) || !File.Exists(destFile))
                {
                    throw new ManagedAppException(string.Format("Il file da comprimere'{0}' non esiste. Archiviazione annullata.", destFile));
                }

                try
                {
                    MyApp.Logs.AppendFormatDebug("Compressione del file '{0}' in '{1}' in corso...", new string[] { destFile, zipPath });
                    ZipManager.ZipFile(destFile, zipPath, password.Trim());
                }
                catch (Exception ex)
                {
                    MyApp.Logs.AppendError(string.Format("Errore compressione file: '{0}' => '{1}'", destFile, zipPath), ex);
                    ShowErrorMessage("Errore compressione file:" + Environment.NewLine + destFile + Environment.NewLine + "in" + Environment.NewLine + zipPath + Environment.NewLine + Environment.NewLine + ex.Message);
                    return false;
                }

                MyApp.ProgressDialog.ReportProgress((string)null, "Archiviazione completata", string.Empty);

                StringBuilder message = new StringBuilder();
                message.AppendLine("Documento archiviato:");
                // The summary lists FILE with the dropped name, IMMAGINE or TESTO according to the
                // counters, and then the destination folder.
                if (filesFound > 0)
                {
                    message.AppendFormat("FILE: {0}", originalFileName).AppendLine();
                }
                if (imagesFound > 0)
                {
                    message.AppendLine("IMMAGINE");
                }
                if (textSectionsFound > 0)
                {
                    message.AppendLine("TESTO");
                }
                message.AppendFormat("in {0}", destPath);
                // Automatic runs show no summary dialog, but the log below is written either way.
                if (!flagAuto)
                {
                    ShowMessage(message.ToString());
                }

                StringBuilder logMessage = new StringBuilder();
                logMessage.AppendLine("L'archiviazione è stata completata con successo:");
                logMessage.AppendLine("[DATI ARCHIVIAZIONE]");
                logMessage.AppendFormat("{0} file, {1} immagini, {2} sezioni di testo", filesFound.ToString(), imagesFound.ToString(), textSectionsFound.ToString()).AppendLine();
                if (filesFound > 0)
                {
                    logMessage.AppendFormat("Files archiviati: '{0}'", originalFileName);
                }
                logMessage.AppendFormat("Dati archiviati in: {0}", destPath).AppendLine();
                MyApp.Logs.AppendFormatDebug(logMessage.ToString(), new string[0]);

                // The clipboard is cleared and, when this process did the archiving, set to
                // @AVES=ARCHIVIA, which is the reply TerminalDataCheckTimer_Tick waits for.
                ClipboardError.Clear();
                if (execLocally)
                {
                    ClipboardError.SetText("@AVES=ARCHIVIA");
                }
                if (flagImporta)
                {
                    importaXLS(destFile);
                }
                // The temporary source is deleted afterwards, except in @AUTO runs, where destFile
                // is the file named in the directives and is kept.
                if (!flagAuto && File.Exists(destFile))
                {
                    File.Delete(destFile);
                }
                return true;
            }
            catch (Exception ex)
            {
                StringBuilder errorMessage = new StringBuilder();
                errorMessage.AppendLine("Si è verificato un errore imprevisto durante la procedura di archiviazione.");
                errorMessage.AppendLine("[ERRORE]");
                errorMessage.AppendLine(ex.Message);
                // ManagedAppException carries a message meant to be logged as is, so its stack is
                // left out. Any other exception adds its full text.
                if (!(ex is ManagedAppException))
                {
                    errorMessage.AppendLine("[STACK ERRORE]");
                    errorMessage.AppendLine(ex.ToString());
                }
                errorMessage.AppendLine("[PARAMETRI ARCHIVIAZIONE]");
                errorMessage.AppendFormat("c -> destFile: {0}", StringExtensions.GetNotNull(destFile)).AppendLine();
                errorMessage.AppendFormat("c -> nomeFile: {0}", StringExtensions.GetNotNull(nomeFile)).AppendLine();
                errorMessage.AppendFormat("c -> originalFileName: {0}", StringExtensions.GetNotNull(originalFileName)).AppendLine();
                errorMessage.AppendFormat("f -> destPath: {0}", StringExtensions.GetNotNull(destPath)).AppendLine();
                errorMessage.AppendFormat("f -> flagAuto: {0}", flagAuto.ToString()).AppendLine();
                errorMessage.AppendFormat("f -> flagImporta: {0}", flagImporta.ToString()).AppendLine();
                errorMessage.AppendFormat("f -> filesFound: {0}", filesFound.ToString()).AppendLine();
                errorMessage.AppendFormat("f -> imagesFound: {0}", imagesFound.ToString()).AppendLine();
                errorMessage.AppendFormat("f -> textSectionsFound: {0}", textSectionsFound.ToString()).AppendLine();
                MyApp.Logs.AppendError(errorMessage.ToString());
                ShowErrorMessage("Errore imprevisto durante la procedura di archiviazione, operazione annullata");
                return false;
            }
            finally
            {
                MyApp.Logs.AppendDebug("<<<< [ARCHIVIAZIONE IN LOCALE TERMINATA] <<<<");
            }
        }

        private bool checkIfRequestIsForTerminal(string filePath)
        {
            using (StreamReader reader = My.MyProject.Computer.FileSystem.OpenTextFileReader(nomeFile))
            {
                while (!reader.EndOfStream)
                {
                    string line = reader.ReadLine();
                    if (!StringExtensions.IsEmpty(line) && line.Length <= 20)
                    {
                        line = line.Trim();
                        if (line.Equals("@AVES=LOCALE", StringComparison.CurrentCultureIgnoreCase) || line.Equals("@AVES=LOCALENC", StringComparison.CurrentCultureIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Each message helper does nothing in console mode or when the matching Hide setting is
        /// on.
        /// </summary>
        private void ShowMessage(string msg)
        {
            if (!MyApp.ConsoleMode && !MyApp.Settings.Messages.HideInfoMessages)
            {
                MessageBox.Show(msg, MyApp.FullAppTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void ShowErrorMessage(string msg)
        {
            if (!MyApp.ConsoleMode && !MyApp.Settings.Messages.HideErrorMessages)
            {
                MessageBox.Show(msg, MyApp.FullAppTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void ShowWarningMessage(string msg)
        {
            ShowWarningMessage(msg, false);
        }

        /// <summary>
        /// With appendLog set, the text is logged as an alert even when the dialog is suppressed.
        /// </summary>
        private void ShowWarningMessage(string msg, bool appendLog)
        {
            if (appendLog)
            {
                MyApp.Logs.AppendAlert(msg);
            }
            if (!MyApp.ConsoleMode && !MyApp.Settings.Messages.HideAlertMessages)
            {
                MessageBox.Show(msg, MyApp.FullAppTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Returns Abort when dialogs are suppressed, so a caller testing for Yes treats that as
        /// no.
        /// </summary>
        private DialogResult ShowRequestMessage(string msg, MessageBoxButtons buttons, DialogResult defaultResult)
        {
            if (MyApp.ConsoleMode || MyApp.Settings.Messages.HideRequestMessages)
            {
                return DialogResult.Abort;
            }
            return MessageBox.Show(msg, MyApp.FullAppTitle, buttons, MessageBoxIcon.Question);
        }

        private bool WaitForReturnedData()
        {
            bool timedOut = false;
            try
            {
                DateTime startTime = DateTime.Now;
                while (!timedOut)
                {
                    Application.DoEvents();
                    string clipboardData = GetClipboardData();
                    if (clipboardData != null)
                    {
                        if (clipboardData.StartsWith("@AVES=ANNULLAT"))
                        {
                            break;
                        }
                        if (clipboardData.StartsWith("@AVES=ARBKDATA"))
                        {
                            // Lines are split on LF, so the reply is read whether its lines end with
                            // CR/LF or LF alone; a CR left at the end of a line goes with the Trim below.
                            string[] lines = clipboardData.Split('\n');
                            string command = null;
                            string commandParameter = null;
                            StringBuilder returnedData = new StringBuilder();
                            for (int j = 0; j <= lines.GetUpperBound(0); j++)
                            {
                                string line = lines[j].Trim();
                                if (!StringExtensions.IsEmpty(line) && line.Length >= 5)
                                {
                                    // The first five characters of each line are uppercased and
                                    // compared. The @AVES=ARBKDATA header itself yields @AVES and
                                    // is passed over.
                                    string key = line.Substring(0, 5).ToUpper();
                                    if (key == "@IMDF")
                                    {
                                        command = "COPY_DATA_ON_FILE";
                                        int equalIndex = line.IndexOf("=");
                                        if (equalIndex >= 0)
                                        {
                                            commandParameter = line.Substring(equalIndex + 1, line.Length - equalIndex - 1);
                                        }
                                    }
                                    if (command != null)
                                    {
                                        // Data starts two lines after @IMDF, which skips the empty
                                        // separator line written by
                                        // executeFilesContentCopyArchiviation. Each data line is
                                        // trimmed and re-ended with Environment.NewLine, so its
                                        // leading and trailing spaces are lost.
                                        for (int p = j + 2; p <= lines.GetUpperBound(0); p++)
                                        {
                                            returnedData.AppendLine(lines[p].Trim());
                                        }
                                        break;
                                    }
                                }
                            }
                            if (command != null)
                            {
                                bool executed = execOperationOnReturnedData(command, commandParameter, returnedData.ToString());
                                if (executed)
                                {
                                    // The clipboard is cleared only after the data has been
                                    // written.
                                    AvesClipboard.Manager.Clear();
                                }
                                return executed;
                            }
                        }
                    }
                    // Anche con la clipboard illeggibile (null) si attende e si controlla il timeout.
                    TimeSpan elapsed = DateTime.Now.Subtract(startTime);
                    // The timeout is checked after each poll, and each step sleeps one second, so
                    // the wait ends at the first check past five minutes.
                    timedOut = elapsed.TotalMinutes >= 5d;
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

        /// <summary>
        /// Only COPY_DATA_ON_FILE is known. The target must match m_soloCopia, compared trimmed and
        /// ignoring case, so data is written only to the path this process requested. The old file
        /// is deleted and the data appended to the now empty path.
        /// </summary>
        private bool execOperationOnReturnedData(string command, string commandParameter, string data)
        {
            switch (command)
            {
                case "COPY_DATA_ON_FILE":
                    if (StringExtensions.IsEmpty(commandParameter) || StringExtensions.IsEmpty(m_soloCopia) || !string.Equals(commandParameter.Trim(), m_soloCopia.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        MyApp.Logs.AppendAlert("Il percorso di destinazione dei dati ricevuti non corrisponde a quello richiesto: " + StringExtensions.GetNotNull(commandParameter));
                        return false;
                    }
                    FilesUtils.TryToDelete(commandParameter);
                    AvesUtils.File.AppendAllTextOnTerminalFile(commandParameter, data);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns null only when reading the clipboard throws, and WaitForReturnedData then waits
        /// for the next round.
        /// </summary>
        private static string GetClipboardData()
        {
            try
            {
                if (!Clipboard.ContainsText())
                {
                    return true.ToString();
                }
                return Clipboard.GetText();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Walks back from the last character to the first / or \ and returns what follows it, so
        /// C:\T\A.XLS gives A.XLS. A string with no separator comes back whole, and an empty one
        /// comes back empty.
        /// </summary>
        private string TrovaNome(string Nome)
        {
            string result = "";
            for (int i = Strings.Len(Nome); i >= 1; i--)
            {
                string character = Strings.Mid(Nome, i, 1);
                if (character == "/" | character == "\\")
                {
                    break;
                }
                result = character + result;
            }
            return result;
        }

        /// <summary>
        /// Drives Excel through late binding: it opens the file and saves the active workbook into
        /// the temporary folder under a .TXT name. Errors are logged and shown rather than thrown.
        /// The finally block closes the workbook unsaved and quits Excel whenever Excel was
        /// created.
        /// </summary>
        private void importaXLS(string FileXLS)
        {
            object excelApp = null;
            try
            {
                excelApp = Interaction.CreateObject("Excel.Application", "");
                object workbooks = Microsoft.VisualBasic.CompilerServices.NewLateBinding.LateGet(excelApp, null, "Workbooks", new object[0], null, null, null);
                Microsoft.VisualBasic.CompilerServices.NewLateBinding.LateCall(workbooks, null, "Open", new object[] { FileXLS }, null, null, null, true);
                string fileName = TrovaNome(FileXLS);
                // The last four characters of the name are replaced with .TXT, so A.XLS becomes
                // A.TXT.
                fileName = Strings.Mid(fileName, 1, Strings.Len(fileName) - 4) + ".TXT";
                object activeWorkbook = Microsoft.VisualBasic.CompilerServices.NewLateBinding.LateGet(excelApp, null, "ActiveWorkbook", new object[0], null, null, null);
                Microsoft.VisualBasic.CompilerServices.NewLateBinding.LateCall(activeWorkbook, null, "SaveAs", new object[] { PathsUtils.CombineWinPath(new string[] { MyApp.AvesTempDirPath, fileName }), 20 }, null, null, null, true);
            }
            catch (Exception ex)
            {
                MyApp.Logs.AppendError(ex);
                ShowErrorMessage("Errore " + ex.ToString() + "\r\nImpossibile importare i dati.");
            }
            finally
            {
                if (excelApp != null)
                {
                    object activeWorkbook = Microsoft.VisualBasic.CompilerServices.NewLateBinding.LateGet(excelApp, null, "ActiveWorkbook", new object[0], null, null, null);
                    if (activeWorkbook != null)
                    {
                        Microsoft.VisualBasic.CompilerServices.NewLateBinding.LateCall(activeWorkbook, null, "Close", new object[] { false }, null, null, null, true);
                    }
                    Microsoft.VisualBasic.CompilerServices.NewLateBinding.LateCall(excelApp, null, "Quit", new object[0], null, null, null, true);
                }
                excelApp = null;
            }
        }

        /// <summary>
        /// Builds a key from the first 15 characters of the name. Each non-blank character is
        /// uppercased and its character code shifted by an amount chosen by its 1-based position,
        /// and blank characters add nothing. A name shorter than 15 characters gives a shorter key,
        /// and characters past the 15th are ignored.
        /// </summary>
        private string passwordKEY(string file)
        {
            string result = "";
            for (int position = 1; position <= 15; position++)
            {
                int offset = 5;
                switch (position)
                {
                    case 3:
                    case 4:
                    case 8:
                    case 11:
                        offset = -4;
                        break;
                    case 2:
                    case 5:
                    case 10:
                    case 12:
                    case 13:
                        offset = 15;
                        break;
                    case 1:
                    case 6:
                    case 7:
                    case 9:
                    case 14:
                    case 15:
                        offset = 34;
                        break;
                }
                if (position <= file.Length)
                {
                    string character = file.Substring(position - 1, 1);
                    if (!string.IsNullOrEmpty(character.Trim()))
                    {
                        result = result + Strings.Chr(Strings.Asc(character.ToUpper()) + offset).ToString();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Runs every 500 ms during a terminal transfer and ends it on a user cancel, on timeout,
        /// or on the peer's reply.
        /// </summary>
        private void TerminalDataCheckTimer_Tick(object sender, EventArgs e)
        {
            // Stops a tick that arrives while an earlier one is still busy, for example inside a
            // dialog or DoEvents. The flag is cleared only when a tick finds nothing; each
            // completion path leaves it set, by which time the timer is off.
            if (terminalDataCheckData.CheckInProgress)
            {
                return;
            }
            try
            {
                terminalDataCheckData.CheckInProgress = true;
                if (MyApp.CloseApplicationAsSoonAsPossible)
                {
                    ManageTerminalDataCheckCompletion(TerminalDataCheckResultInfo.GetAbortedByUser("Operazione annullata dall'utente"));
                    return;
                }
                TimeSpan elapsed = DateTime.Now.Subtract(terminalDataCheckData.StartTime);
                // TERMINAL_DATA_CHECK_TIMEOUT is in minutes, so with 5 the first tick more than
                // five minutes after StartTime aborts the transfer.
                if (elapsed.TotalMinutes > terminalDataCheckData.TERMINAL_DATA_CHECK_TIMEOUT)
                {
                    MyApp.Logs.AppendAlert("Verifica della tramissione dei dati in terminal annullata. Timeout raggiunto");
                    ManageTerminalDataCheckCompletion(TerminalDataCheckResultInfo.GetAborted("Il client non risponde, operazione annullata"));
                    return;
                }
                string clipboardText = Clipboard.GetText();
                if (clipboardText.StartsWith("@AVES=", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Both known replies are exactly 14 characters long. Text starting with @AVES=
                    // that is shorter makes Substring throw, and the catch turns that into a
                    // failed result.
                    string command = clipboardText.Substring(0, 14);
                    if (command == "@AVES=ARCHIVIA")
                    {
                        // On @AVES=ARCHIVIA the file at nomeFile is deleted and the transfer
                        // counts as complete.
                        FilesUtils.TryToDelete(nomeFile, true);
                        ManageTerminalDataCheckCompletion(TerminalDataCheckResultInfo.GetCompleted());
                        return;
                    }
                    if (command == "@AVES=ANNULLAT")
                    {
                        ManageTerminalDataCheckCompletion(TerminalDataCheckResultInfo.GetAborted("Il client ha annullato l'operazione"));
                        return;
                    }
                }
                terminalDataCheckData.CheckInProgress = false;
            }
            catch (Exception ex)
            {
                // Any error during a check ends the transfer as failed.
                ManageTerminalDataCheckCompletion(TerminalDataCheckResultInfo.GetFailed(ex));
            }
        }

        /// <summary>
        /// Stops the timer first so no further tick runs, then reports the outcome by kind and
        /// always closes the form, which exits the application. A failure has an exception and no
        /// warning. A timeout or a client cancel has a warning, and a user cancel has an info
        /// message. A completed result has none of these, so it takes the last branch.
        /// </summary>
        private void ManageTerminalDataCheckCompletion(TerminalDataCheckResultInfo resInfo)
        {
            try
            {
                TerminalDataCheckTimer.Enabled = false;
                if (resInfo.HasFailed && StringExtensions.IsEmpty(resInfo.WarningMessage))
                {
                    MyApp.ProgressDialog.ReportProgress("Archiviazione", "Tramissione fallita", "");
                    MyApp.Logs.AppendInfo("Archiviazione fallita a causa dei seguenti errori: (vedi log successivi)");
                    StringBuilder message = new StringBuilder();
                    message.AppendLine("Archiviazione annullata a causa dei seguenti problemi:").AppendLine();
                    MyApp.Logs.AppendError(resInfo.RaisedException);
                    message.AppendFormat("- {0}", resInfo.RaisedException.Message).AppendLine();
                    message.AppendLine("L'applicazione verrà terminata.");
                    MyApp.ProgressDialog.Hide();
                    ShowWarningMessage(message.ToString());
                }
                else if (resInfo.HasAborted && !StringExtensions.IsEmpty(resInfo.WarningMessage))
                {
                    MyApp.ProgressDialog.ReportProgress("Archiviazione", "Tramissione annullata", "");
                    MyApp.Logs.AppendInfo("Archiviazione annullata a causa dei seguenti problemi: (vedi log successivi)");
                    MyApp.ProgressDialog.Hide();
                    Application.DoEvents();
                    StringBuilder message = new StringBuilder();
                    message.AppendLine("Archiviazione anullata a causa dei seguenti problemi:");
                    message.AppendLine();
                    message.AppendFormat("- {0}", resInfo.WarningMessage).AppendLine();
                    message.AppendLine();
                    message.AppendLine("L'applicazione verrà terminata.");
                    MyApp.ProgressDialog.Hide();
                    ShowWarningMessage(message.ToString());
                }
                else if (resInfo.HasAborted && !StringExtensions.IsEmpty(resInfo.InfoMessage))
                {
                    MyApp.ProgressDialog.ReportProgress("Archiviazione", "Tramissione annullata", "");
                    MyApp.Logs.AppendInfo("Archiviazione annullata a causa della seguente motivazione: " + resInfo.InfoMessage);
                    MyApp.ProgressDialog.Hide();
                    Application.DoEvents();
                    StringBuilder message = new StringBuilder();
                    message.AppendLine(resInfo.InfoMessage);
                    MyApp.ProgressDialog.Hide();
                    ShowMessage(message.ToString());
                }
                else
                {
                    MyApp.ProgressDialog.ReportProgress("Archiviazione", "Trasmissione completata", string.Empty, 2);
                    MyApp.Logs.AppendInfo("Dati correttamente trasmessi");
                }
                MyApp.ProgressDialog.CloseDialogButtonVisible = true;
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                MyApp.Logs.AppendError(ex);
                ShowErrorMessage("Si è verificato un errore imprevisto e l'applicazione verrà terminata \r\n" + ex.ToString());
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Hides the form again when it is first displayed, so it stays invisible after Load.
        /// </summary>
        private void MainHiddenForm_Shown(object sender, EventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// Per-transfer state shared by EseguiArchiviazioneInTerminal and the tick handler.
        /// </summary>
        private class TerminalDataCheckDataInfo
        {
            /// <summary>
            /// Timeout in minutes, compared with the elapsed TotalMinutes.
            /// </summary>
            public int TERMINAL_DATA_CHECK_TIMEOUT = 5;
            public bool CheckInProgress = false;
            public DateTime StartTime;
            public string DataToSend;
        }

        /// <summary>
        /// Outcome of a terminal transfer, built only through the four factory methods.
        /// ManageTerminalDataCheckCompletion picks its branch from which fields are set.
        /// </summary>
        private class TerminalDataCheckResultInfo
        {
            private bool _HasAborted;
            private string _InfoMessage;
            private string _WarningMessage;
            private Exception _RaisedException;

            public bool HasFailed
            {
                // A result counts as failed exactly when an exception is stored.
                get { return _RaisedException != null; }
            }

            public bool HasAborted
            {
                get { return _HasAborted; }
            }

            public string WarningMessage
            {
                get { return _WarningMessage; }
            }

            public string InfoMessage
            {
                get { return _InfoMessage; }
            }

            public Exception RaisedException
            {
                get { return _RaisedException; }
            }

            public static TerminalDataCheckResultInfo GetCompleted()
            {
                return new TerminalDataCheckResultInfo();
            }

            public static TerminalDataCheckResultInfo GetAborted(string warningMessage)
            {
                TerminalDataCheckResultInfo info = new TerminalDataCheckResultInfo();
                info._HasAborted = true;
                info._WarningMessage = warningMessage;
                return info;
            }

            public static TerminalDataCheckResultInfo GetAbortedByUser(string infoMessage)
            {
                TerminalDataCheckResultInfo info = new TerminalDataCheckResultInfo();
                info._HasAborted = true;
                info._InfoMessage = infoMessage;
                return info;
            }

            public static TerminalDataCheckResultInfo GetFailed(Exception ex)
            {
                TerminalDataCheckResultInfo info = new TerminalDataCheckResultInfo();
                info._RaisedException = ex;
                return info;
            }
        }
    }
}
