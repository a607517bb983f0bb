/*
 * Tests the LegacyTools ArchiviaDoc, which reads a .AVE request file and hands it to Aves through
 * ILegacyToolsService. AvesDouble plays Aves in process: it records the request and later calls
 * back through LegacyToolsServiceCallback, which ends the wait in
 * ExecuteArchiviationOnAvesAndWait. Other tests check the client factory's argument rules and how
 * processes are typed by name, using a copy of sleep named AvesNet. They also run the tool as a
 * separate process when Aves is absent, where it archives in compatibility mode through the old
 * ArchiviaDoc.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Aves.Tests;
using Braranex.Aves.RemoteTasks.LegacyTools.DTOs.Requests;
using Braranex.Aves.RemoteTasks.LegacyTools.DTOs.Results;
using Braranex.Aves.RemoteTasks.LegacyTools.Utils;
using Braranex.Aves.RemoteTasks.LegacyTools.WCF;
using Braranex.Aves.RemoteTasks.LegacyTools.WCF.Contracts;
using Braranex.SDK;
using Xunit;

namespace Braranex.Aves.RemoteTasks.LegacyTools.ArchiviaDoc.Tests
{
    public class LegacyToolTests
    {
        static LegacyToolTests()
        {
            // The static constructor sets the app title once, before any test in the class runs.
            BasicMyApp.Initialize("Aves - Archiviazione");
        }

        /// <summary>
        /// Fa la parte di Aves: riceve la richiesta e, poco dopo, richiama il client.
        /// </summary>
        private class AvesDouble : ILegacyToolsService
        {
            /// <summary>
            /// Received stays null when the request never reaches the double, which is how the
            /// fallback tests tell that nothing was sent.
            /// </summary>
            public ArchiviationRequestDTO Received;
            public bool CalledBack;
            /// <summary>
            /// When Unreachable is set, ArchiveDocument throws EndpointNotFoundException, the WCF
            /// exception for an endpoint that does not answer, before recording anything.
            /// </summary>
            public bool Unreachable;

            public LegacyRequestResultDTO ArchiveDocument(ArchiviationRequestDTO request)
            {
                if (Unreachable)
                {
                    throw new EndpointNotFoundException("Aves non raggiungibile");
                }
                Received = request;
                // The callback comes from another thread after 500 ms, so ArchiveDocument returns
                // first and the tool is already waiting. CalledBack is set before the callback, so
                // the test sees it true once the wait ends.
                new Thread(() =>
                {
                    Thread.Sleep(500);
                    CalledBack = true;
                    new LegacyToolsServiceCallback(Program.OnAvesHaveProcessedRequest).OnAvesHaveProcessedRequest(new OnAvesHaveProcessedRequestResultDTO());
                }).Start();
                return new LegacyRequestResultDTO();
            }

            /// <summary>
            /// The tests only archive, so the other operations throw NotSupportedException.
            /// </summary>
            public LegacyRequestResultDTO PrintDocument(PrintDocumentRequestDTO request) { throw new NotSupportedException(); }
            public LegacyRequestResultDTO TransferFiles(TransferFileRequestDTO request) { throw new NotSupportedException(); }
            public LegacyRequestResultDTO SendMail(MailToRequestDTO request) { throw new NotSupportedException(); }
        }

        private static AvesDouble SendToAves(params string[] requestLines)
        {
            return SendToAves(new AvesDouble(), requestLines);
        }

        private static AvesDouble SendToAves(AvesDouble aves, params string[] requestLines)
        {
            string request = Path.Combine(Programs.NewWorkDir(), "REQ.AVE");
            File.WriteAllLines(request, requestLines);
            // The private static resetEvent is replaced with a fresh unsignalled manual-reset
            // handle before each send. A handle left signalled by an earlier test would otherwise
            // end this wait at once.
            typeof(Program).GetField("resetEvent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, new EventWaitHandle(false, EventResetMode.ManualReset));
            // Qui il vecchio ArchiviaDoc non c'è: /C evita il messaggio che la modalità compatibile è fallita.
            Program.ExecuteArchiviationOnAvesAndWait(aves, true, new AppParameters { InputFilePath = request, ConsoleMode = true });
            return aves;
        }

        [Fact]
        public void RequestParsedFromTheFileGoesToAvesAndTheToolWaitsForItsCallback()
        {
            string document = Path.Combine(Programs.NewWorkDir(), "doc.pdf");
            File.WriteAllText(document, "dati");

            // These lines test the parsing: spaces around "=" and after the @PERC value, the
            // mixed-case "LocaleNC", both @NOME and @NOMD, and a @TESTO block whose lines follow
            // it.
            AvesDouble aves = SendToAves("@PERC = /srv/archivio ", "@DATA=2026", "@NOME=PRIMO", "@NOMD=FATTURA", "@AUTO=" + document, "@AVES=LocaleNC", "@TESTO", "riga uno", "  riga due");

            Assert.True(aves.CalledBack);
            ArchiviationRequestDTO request = aves.Received;
            // The padded @PERC line yields the path with its surrounding spaces removed.
            Assert.Equal("/srv/archivio", request.BaseArchiviationPath);
            Assert.Equal("2026", request.SubFolderName);
            // ArchiveName comes from @NOMD, not from @NOME=PRIMO.
            Assert.Equal("FATTURA", request.ArchiveName);
            Assert.Equal(document, request.FilePathToArchive);
            // "@AVES=LocaleNC" sets the terminal-server client flag despite its mixed case.
            Assert.True(request.ExecOnTerminalServerClient);
            Assert.True(request.RequestComesFromAbal);
            // Each @TESTO line keeps its leading spaces and is followed by Environment.NewLine,
            // the last line included.
            Assert.Equal("riga uno" + Environment.NewLine + "  riga due" + Environment.NewLine, request.TextFileContentToArchive);
        }

        [Fact]
        public void AMissingAutoFileOrAnUnreachableAvesGoesToTheOldArchiviaDocWithoutError()
        {
            // Received stays null in both cases: with a missing @AUTO file nothing is sent, and
            // with an unreachable Aves the exception does not escape to the test.
            Assert.Null(SendToAves("@PERC=/srv/archivio", "@NOME=FATTURA", "@AUTO=/non/esiste.pdf").Received);
            Assert.Null(SendToAves(new AvesDouble { Unreachable = true }, "@PERC=/srv/archivio", "@NOME=FATTURA").Received);
        }

        [Fact]
        public void ClientFactoryChecksItsArgumentsAndServesOnlyAbalAndAves()
        {
            using (ClientHostFactoryService factory = new ClientHostFactoryService())
            {
                InstanceContext context = new InstanceContext(new LegacyToolsServiceCallback(null));
                // A null name and a zero value each throw ArgumentException. A process name other
                // than the served ones, such as "bash", yields null rather than a client.
                Assert.Throws<ArgumentException>(() => factory.CreateLegacyToolsClient(context, null, 10));
                Assert.Throws<ArgumentException>(() => factory.CreateLegacyToolsClient(context, "AvesNet", 0));
                Assert.Null(factory.CreateLegacyToolsClient(context, "bash", 10));
            }
        }

        /// <summary>
        /// Un processo di nome AvesNet, figlio di questo: sotto Mono il nome è quello dell'eseguibile,
        /// per cui si usa una copia di sleep.
        /// </summary>
        internal static Process StartAvesNet()
        {
            string avesNet = Path.Combine(Programs.NewWorkDir(), "AvesNet");
            // cp copies /bin/sleep under the name AvesNet, and the argument 120 keeps it alive
            // long enough for the callers, which kill it when done.
            Process.Start(new ProcessStartInfo("cp", "/bin/sleep " + avesNet) { UseShellExecute = false }).WaitForExit();
            Process aves = Process.Start(new ProcessStartInfo(avesNet, "120") { UseShellExecute = false });
            // Subito dopo l'avvio il processo può non avere ancora il suo eseguibile
            Programs.WaitFor(() => Process.GetProcessById(aves.Id).ProcessName == "AvesNet", 10);
            return aves;
        }

        [Fact]
        public void ProcessesAreTypedByNameAndTheParentIsFound()
        {
            using (Process aves = StartAvesNet())
            {
                try
                {
                    LegacyToolParentProcessInfo info = LegacyToolsUtils.GetProcessInfo(aves.Id);
                    Assert.Equal(LegacyToolParentProcessInfo.ProcessTypes.AvesNet, info.ProcessType);
                    // The test process is typed Others, and int.MaxValue is used as an id that no
                    // process holds, so it is reported unavailable.
                    Assert.Equal(LegacyToolParentProcessInfo.ProcessTypes.Others, LegacyToolsUtils.GetProcessInfo(Process.GetCurrentProcess().Id).ProcessType);
                    Assert.False(LegacyToolsUtils.GetProcessInfo(int.MaxValue).ProcessIsAvailable);

                    // The parent found for the started copy is this test process, which started
                    // it.
                    Assert.Equal(Process.GetCurrentProcess().Id, LegacyToolsUtils.GetParentProcessInfoFromParentProcess(aves.Id).ProcessInfo.Id);
                }
                finally
                {
                    // Killing in finally ends the sleep copy even when an assertion fails.
                    aves.Kill();
                }
            }
        }
    
        [Fact]
        public void WithoutAvesTheOldArchiviaDocArchivesInCompatibilityMode()
        {
            string dir = Programs.NewWorkDir();
            string document = Path.Combine(dir, "doc.pdf");
            File.WriteAllText(document, "dati");
            File.WriteAllLines(Path.Combine(dir, "REQ.AVE"), new[] { "@PERC=" + dir, "@NOME=NOTE", "@AUTO=" + document });

            // With /C and no Aves, the tool exits with 0 and the compatibility run writes NOTE.zip
            // in the request folder.
            Assert.Equal(0, Programs.Run(Programs.LegacyArchiviaDoc, dir, 60, "REQ.AVE", "/C"));
            Assert.True(File.Exists(Path.Combine(dir, "NOTE.zip")));

            // The archive is deleted so the next check proves the second run wrote it again, this
            // time with the test process, which is not named AvesNet, passed as /PID.
            File.Delete(Path.Combine(dir, "NOTE.zip"));
            Assert.Equal(0, Programs.Run(Programs.LegacyArchiviaDoc, dir, 60, "REQ.AVE", "/C", "/PID=" + Process.GetCurrentProcess().Id));
            Assert.True(File.Exists(Path.Combine(dir, "NOTE.zip")));
        }

        [Fact]
        public void NoValidInputFileIsReportedAndLogged()
        {
            string dir = Programs.NewWorkDir();
            // This is the tool's log under the Aves folder, and its length before the run limits
            // the search to new lines.
            string log = Path.Combine(Programs.AvesDir, "LegacyTools", "Logs", "ArchiviaDoc.log");
            long start = Programs.Length(log);
            using (Process tool = Programs.Start(Programs.LegacyArchiviaDoc, dir, "MANCA.AVE"))
            {
                Assert.True(Programs.WaitFor(() => Programs.ReadFrom(log, start).Contains("Il file di input specificato non esiste"), 30));
                // The pause gives the tool time to exit on its own, so the next check shows that
                // the notice is holding it open.
                Thread.Sleep(1500);
                // L'avviso è a video
                Assert.False(tool.HasExited);
                // The tool is killed because the open notice would keep it running.
                tool.Kill();
            }
        }
    }
}
