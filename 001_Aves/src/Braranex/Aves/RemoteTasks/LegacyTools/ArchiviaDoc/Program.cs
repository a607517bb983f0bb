/*
 * Command-line tool that hands a document-archiving request to a running Aves process over WCF and
 * blocks until Aves calls back. Main parses arguments into AppParameters, finds the parent process
 * and opens a duplex channel whose callback sets the shared resetEvent.
 * ExecuteArchiviationOnAvesAndWait then builds the request with ParseInputFile, sends it and waits
 * on that event. When the parent process, the channel, the file to archive or the endpoint is
 * missing, the work goes to ExecOperationInCompatibilityMode, which launches the older program
 * with the same arguments. An alert appears only if that launch also fails and ConsoleMode is off.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Braranex.Aves.RemoteTasks.LegacyTools.DTOs.Requests;
using Braranex.Aves.RemoteTasks.LegacyTools.Utils;
using Braranex.Aves.RemoteTasks.LegacyTools.WCF;
using Braranex.Aves.RemoteTasks.LegacyTools.WCF.Contracts;
using Braranex.SDK;

namespace Braranex.Aves.RemoteTasks.LegacyTools.ArchiviaDoc
{
    static class Program
    {
        /// <summary>
        /// Manual-reset handle shared by ExecuteArchiviationOnAvesAndWait, which waits on it, and
        /// OnAvesHaveProcessedRequest, which sets it from the WCF callback.
        /// </summary>
        static EventWaitHandle resetEvent;
        /// <summary>
        /// Static so that the finally block in Main can dispose it whichever path Main took.
        /// </summary>
        static ClientHostFactoryService wcfClientHosFactoryService;

        /// <summary>
        /// Punto di ingresso principale dell'applicazione.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Runs before the try block so that the logging and alerts in every branch, including
            // the catch blocks, have an initialized BasicMyApp.
            BasicMyApp.Initialize("Aves - Archiviazione");
            AppParameters appParams = new AppParameters();


            try
            {
                BasicMyApp.Logs.AppendInfo("ArchiviaDoc v.{0} avviato con la seguente linea di comando: {1}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), Environment.CommandLine);

                #region Parametri del programma
                // Each argument is split at its first '='. For example "/pid=1234" gives the key
                // "/PID" and the value "1234", while "-c" has no '=' and gets an empty value. Only
                // the name is trimmed and upper-cased, so keys match in any case.
                foreach (string arg in args)
                {
                    string name = string.Empty;
                    string value = string.Empty;

                    int offset = arg.IndexOf("=");
                    if (offset >= 0)
                    {
                        name = arg.Substring(0, offset).Trim();
                        value = arg.Substring(offset + 1, arg.Length - offset - 1);
                    }
                    else
                    {
                        name = arg.Trim();
                        value = string.Empty;
                    }

                    string key = name.ToUpper();
                    switch(key)
                    {
                        case "-PID":
                        case "/PID":
                            int pid = 0;
                            // A PID that does not parse as an integer is skipped and leaves
                            // ParentProcessID null.
                            if (!int.TryParse(value, out pid)) continue;

                            appParams.ParentProcessID = pid;
                            break;

                        case "-TEST":
                        case "/TEST":
                            appParams.TestMode = true;
                            break;

                        case "-C":
                        case "/C":
                            appParams.ConsoleMode = true;
                            break;

                        case "@LOCALE":
                            appParams.ExecOnTerminalClient = true;
                            break;

                        default:
                            // Any other argument is tested whole and untrimmed. The first one that
                            // IsValidInputFilePath accepts becomes the input file, stored as an
                            // absolute path, and later candidates are ignored.
                            if (appParams.InputFilePath.IsEmpty() && Utils.IsValidInputFilePath(arg))
                            {
                                FileInfo fInfo = new FileInfo(arg);
                                appParams.InputFilePath = fInfo.FullName;
                            }
                            break;
                    }
                }

                // Nothing can be archived without an input file, so this throws to the dedicated
                // catch block, which logs the error and shows an alert even in ConsoleMode.
                if (appParams.InputFilePath.IsEmpty())
                {
                    throw new LegacyToolInputFileNotFoundException();
                }

                // In test mode the dialog picks the target Aves process and overrides any /PID
                // argument; closing the dialog without OK exits with code 0.
                if (appParams.TestMode)
                {
                    TestForm form = new TestForm();
                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        appParams.ParentProcessID = form.SelectedProcess.Id;
                        appParams.SimulateAbalRequest = form.SimulateAbalRequest;
                    }
                    else
                    {
                        Environment.Exit(0);
                    }
                }
                #endregion


                #region Ricerca del parent process
                LegacyToolParentProcessInfo parentProcessInfo;
                // An explicit PID takes priority; otherwise LegacyToolsUtils derives the parent
                // from this process's own ID.
                if (appParams.ParentProcessID != null)
                {
                    parentProcessInfo = LegacyToolsUtils.GetProcessInfo(appParams.ParentProcessID.Value);
                }
                else
                {
                    int currentProcessId = Process.GetCurrentProcess().Id;
                    parentProcessInfo = LegacyToolsUtils.GetParentProcessInfoFromParentProcess(currentProcessId);
                }

                // ProcessIsAvailable is false when no Process object was found, and the request
                // then goes to the older program.
                if (!parentProcessInfo.ProcessIsAvailable)
                {
                    if (!ExecOperationInCompatibilityMode() && !appParams.ConsoleMode)
                        BasicMyApp.ShowAlertMessage("Impossibile procedere all'archiviazione a causa di un errore imprevisto. Operazione annullata");
                    return;
                }
                #endregion

                // Created before the callback is registered, so OnAvesHaveProcessedRequest has a
                // handle to set. ManualReset keeps it signaled once set, so a callback that
                // arrives before WaitOne is not lost.
                resetEvent = new EventWaitHandle(false, EventResetMode.ManualReset);

                #region WCF: callback da Aves
                InstanceContext instanceContext = new InstanceContext(new LegacyToolsServiceCallback(OnAvesHaveProcessedRequest));
                wcfClientHosFactoryService = new ClientHostFactoryService();
                #endregion

                #region WCF: client dei LegacyTools
                // The parent process's name and ID tell the factory which Aves instance to connect
                // to.
                ILegacyToolsService clientChannel = wcfClientHosFactoryService.CreateLegacyToolsClient(instanceContext, parentProcessInfo.ProcessInfo.ProcessName, parentProcessInfo.ProcessInfo.Id);

                if (clientChannel == null)
                {
                    if (!ExecOperationInCompatibilityMode() && !appParams.ConsoleMode)
                        BasicMyApp.ShowAlertMessage("Impossibile procedere all'archiviazione a causa di un errore imprevisto. Operazione annullata");
                    return;
                }

                // The parent's process type decides whether the request counts as coming from
                // Abal; the test checkbox can force this to true but never to false.
                bool requestComesFromAbal = parentProcessInfo.ProcessType == LegacyToolParentProcessInfo.ProcessTypes.Abal;
                if (appParams.SimulateAbalRequest) requestComesFromAbal = true;

                // This call blocks until Aves calls back, so Main's finally block runs only after
                // the request has been processed or has failed.
                ExecuteArchiviationOnAvesAndWait(clientChannel, requestComesFromAbal, appParams);
                #endregion
            }
            catch (LegacyToolInputFileNotFoundException iex)
            {
                BasicMyApp.Logs.AppendError(iex);
                BasicMyApp.ShowAlertMessage(
                    "Il file di input specificato non esiste");
            }
            catch (System.Exception ex)
            {
                BasicMyApp.Logs.AppendError(ex);
                if (!appParams.ConsoleMode)
                {
                    BasicMyApp.ShowAlertMessage(
                        "Impossibile procedere all'archiviazione a causa di un errore imprevisto. Operazione annullata");
                }
            }
            finally
            {
                // Disposed and cleared here so the WCF host is torn down on every exit from the
                // try block, including the early returns.
                if (wcfClientHosFactoryService != null)
                {
                    wcfClientHosFactoryService.Dispose();
                    wcfClientHosFactoryService = null;
                }

                BasicMyApp.Dispose();
            }
        }

        /// <summary>
        /// Returns true when the older program was launched and false when launching threw; callers
        /// show the failure alert only on false outside ConsoleMode.
        /// </summary>
        public static bool ExecOperationInCompatibilityMode()
        {
            try
            {
                BasicMyApp.Logs.AppendDebug("Esecuzione in modalità compatibile avviata...");

                // Rebuilds the argument list from the process command line and skips element 0,
                // the program path. For example "ArchiviaDoc.exe /c in.txt" forwards ["/c",
                // "in.txt"].
                List<string> args = new List<string>();
                string[] myArgs = Environment.GetCommandLineArgs();
                if (myArgs != null && myArgs.Length > 1)
                {
                    for (int i = 1; i < myArgs.Length; i++)
                    {
                        args.Add(myArgs[i]);
                    }
                }

                Clipboard.Clear();
                CompatibilityModeUtils.ExecArchiviaDoc(BasicMyApp.AvesProgDirectoryPath, args.ToArray());
                return true;
            }
            catch (System.Exception ex)
            {
                BasicMyApp.Logs.AppendError("Esecuzione dell'operazione in modalità compatibile fallita", ex);
                return false;
            }
        }


        /// <summary>
        /// Builds the request from the input file, sends it to Aves, then waits on resetEvent until
        /// OnAvesHaveProcessedRequest sets it.
        /// </summary>
        public static void ExecuteArchiviationOnAvesAndWait(ILegacyToolsService client, bool RequestComesFromAbal, AppParameters appParams)
        {
            StringBuilder log = new StringBuilder();

            try
            {
                log.AppendLine("Esecuzione in modalità Aves avviata con i seguenti parametri:");
                log.AppendFormat("ConsoleMode: {0}", appParams.ConsoleMode.ToString()).AppendLine();
                log.AppendFormat("ExecOnTerminalClient: {0}", appParams.ExecOnTerminalClient.ToString()).AppendLine();
                log.AppendFormat("InputFilePath: {0}", appParams.InputFilePath.NotNull().ToString()).AppendLine();
                log.AppendFormat("ParentProcessID: {0}", appParams.ParentProcessID.ToString());
                log.AppendFormat("RequestComesFromAbal: {0}", RequestComesFromAbal.ToString());

                ArchiviationRequestDTO request = ParseInputFile(appParams.InputFilePath);
                if (request == null)
                {
                    throw new System.Exception("Input file content  invalid");
                }

                // An @AUTO path is checked before Aves is contacted; if that file does not exist,
                // the whole operation goes to the older program and nothing is sent to Aves.
                if (!request.FilePathToArchive.IsEmpty())
                {
                    if (!File.Exists(request.FilePathToArchive))
                    {
                        BasicMyApp.Logs.AppendAlert("Il percorso del file da archiviare ({0}) non è stato trovato, le operazioni verranno redirezionate sul veccchio ArchiviaDoc", request.FilePathToArchive);
                        if (!ExecOperationInCompatibilityMode() && !appParams.ConsoleMode)
                            BasicMyApp.ShowAlertMessage("Impossibile procedere all'archiviazione a causa di un errore imprevisto. Operazione annullata");
                        return;
                    }
                }

                // Set here rather than in ParseInputFile because the origin comes from the parent
                // process and the test options, not from the file.
                request.RequestComesFromAbal = RequestComesFromAbal;
                client.ArchiveDocument(request);

                BasicMyApp.Logs.AppendDebug(log.ToString());
                resetEvent.WaitOne();
            }
            catch(EndpointNotFoundException)
            {
                BasicMyApp.Logs.AppendAlert("Endpoint non disponibile. Operazione ridirezionata al vecchio programma");
                if (!ExecOperationInCompatibilityMode() && !appParams.ConsoleMode)
                    BasicMyApp.ShowAlertMessage("Impossibile procedere all'archiviazione a causa di un errore imprevisto. Operazione annullata");
            }
            catch (System.Exception ex)
            {
                // Any other failure is logged with the parameter dump and rethrown to Main, whose
                // general catch shows the generic alert unless ConsoleMode is on.
                BasicMyApp.Logs.AppendDebug(log.ToString());
                BasicMyApp.Logs.AppendError(ex);
                throw ex;
            }
        }

        static ArchiviationRequestDTO ParseInputFile(string filePath)
        {
            try
            {
                ArchiviationRequestDTO request = new ArchiviationRequestDTO();
                StringBuilder sbuilder = new StringBuilder();
                bool textFileFound = false;
                foreach (string line in File.ReadAllLines(filePath))
                {
                    #region Lettura istruzioni
                    bool isAnInstruction = false;
                    if (line.StartsWith("@"))
                    {
                        int offset = line.IndexOf("=");
                        string name, value;
                        if (offset >= 0)
                        {
                            name = line.Substring(0, offset).Trim();
                            value = line.Substring(offset + 1, line.Length - offset - 1).Trim();
                        }
                        else
                        {
                            name = line.Trim();
                            value = string.Empty;
                        }

                        isAnInstruction = true;

                        string key = name.ToUpper();
                        switch (key)
                        {
                            // Recognised and ignored, so these lines are neither applied nor added
                            // to the text.
                            case "@COPI":
                            case "@IMPOR":
                                break;

                            case "@AVES":
                                string opType = value; 
                                // Compared in any case: LOCALE or LOCALENC sets execution on the
                                // terminal-server client, and any other value, including an empty
                                // one, clears it.
                                if (opType.ToUpper() == "LOCALE" || opType.ToUpper() == "LOCALENC")
                                {
                                    request.ExecOnTerminalServerClient = true;
                                }
                                else
                                {
                                    request.ExecOnTerminalServerClient = false;
                                }
                                break;

                            case "@PERC":
                                request.BaseArchiviationPath = value;
                                break;

                            case "@NOME":
                            case "@NOMD":
                                request.ArchiveName = value;
                                break;

                            case "@DATA":
                                request.SubFolderName = value;
                                break;

                            case "@TESTO":
                                // @TESTO only enables the text; the text itself is every non-'@'
                                // line, before or after this one.
                                textFileFound = true;
                                break;

                            case "@AUTO":
                                request.FilePathToArchive = value.NotNull().Trim();
                                break;

                            // An unknown '@' line is dropped: it is not applied, and because it
                            // took the instruction branch it is not added to the text.
                            default:
                                isAnInstruction = false;
                                break;
                        }
                    }
                    #endregion

                    #region Limite del testo (inizio/fine)
                    else
                    {
                        if (isAnInstruction)
                        {
                            sbuilder = new StringBuilder();
                        }
                        sbuilder.AppendLine(line);
                        isAnInstruction = false;
                    }
                    #endregion
                }
                // Text is attached only when @TESTO was present and at least one non-'@' line was
                // read.
                if (textFileFound && sbuilder.Length > 0)
                {
                    request.TextFileContentToArchive = sbuilder.ToString();
                }

                return request;
            }
            catch (System.Exception ex)
            {
                BasicMyApp.Logs.AppendError(ex);
                throw ex;
            }
        }


        /// <summary>
        /// The WCF callback calls this when Aves has finished. Setting the event releases the
        /// WaitOne in ExecuteArchiviationOnAvesAndWait whatever the arguments hold.
        /// </summary>
        public static void OnAvesHaveProcessedRequest(object sender, LegacyToolsServiceCallback.OnAvesHaveProcessedRequestArgs args)
        {
            resetEvent.Set();
        }
    }
}
