/*
 * Exercises the terminal relay of the old ArchiviaDoc, both as a separate process and inside the
 * test process. As a requester, the relay puts the request with a header on the clipboard and
 * waits for the client's reply, which another program offers on the clipboard. The outcome is read
 * from the log lines written since the test began. As the client, started with @LOCALE, the relay
 * takes a file copied as a URI list, archives it or sends it back, and leaves its reply.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Aves.Tests;
using BraraNex.Aves.ArchiviaDoc.My;
using Xunit;

namespace BraraNex.Aves.ArchiviaDoc.Tests
{
    public class TerminalRelayTests : IClassFixture<OldSettingsRestorer>
    {
        private const string RelayedText = "@PERC=/srv/archivio\n@AVES=ARCHIV\n@VERSIONE=1.0.0\n@NOMD=RELAY\n@AVES=LOCALENC\n@AVES=LOCALE";

        /// <summary>
        /// Avvia il relay, controlla il testo che mette sulla clipboard, poi un altro programma vi
        /// mette la risposta del client. Restituisce le righe nuove del log.
        /// </summary>
        private static string RelayWithReply(string dir, string reply)
        {
            LocalArchiviationTests.Request(dir, "REL.AVE", "@PERC=/srv/archivio", "@NOME=RELAY", "@AVES=?", "@AVES=LOCALE");
            // The log length is taken before the start, so only lines added by this run are
            // returned.
            long log = Programs.Length(Programs.OldLog);
            using (Process relay = Programs.Start(Programs.OldArchiviaDoc, dir, "REL.AVE", "/c"))
            {
                // The reply is offered only after the relay has placed its own text, because the
                // relay's write would otherwise replace the offered reply.
                Assert.True(Programs.WaitFor(() => Programs.ReadClipboard() == RelayedText, 30));
                // The using block holds the offer open for as long as the relay is given to exit,
                // 15000 ms.
                using (Programs.Offer(reply))
                {
                    Assert.True(relay.WaitForExit(15000));
                }
            }
            return Programs.ReadFrom(Programs.OldLog, log);
        }

        [Fact]
        public void RelayPutsTheRequestWithItsHeaderOnTheClipboardAndEndsWhenTheClientArchives()
        {
            string dir = Programs.NewWorkDir();
            Assert.Contains("Dati correttamente trasmessi", RelayWithReply(dir, "@AVES=ARCHIVIA"));
            // A successful archive removes the request file, while a cancelled one, in the next
            // test, keeps it.
            Assert.False(File.Exists(Path.Combine(dir, "REL.AVE")));
        }

        [Fact]
        public void RelayEndsAsCancelledWhenTheClientCancelsAndKeepsTheRequest()
        {
            string dir = Programs.NewWorkDir();
            Assert.Contains("Archiviazione annullata a causa dei seguenti problemi", RelayWithReply(dir, "@AVES=ANNULLAT"));
            Assert.True(File.Exists(Path.Combine(dir, "REL.AVE")));
        }

        /// <summary>
        /// Il relay nel processo: dopo l'avvio l'azione data agisce sul form (una volta sola).
        /// </summary>
        private static string RunRelayInProcess(Action<MainHiddenForm> act)
        {
            string dir = Programs.NewWorkDir();
            LocalArchiviationTests.Request(dir, "REL.AVE", "@PERC=/srv/archivio", "@NOME=RELAY", "@AVES=LOCALE");
            FormHost.Messages();
            long log = Programs.Length(FormHost.Log);
            FormHost.RunForm(dir, new[] { "REL.AVE" }, form =>
            {
                // The Windows Forms timer ticks on the form's thread 700 ms after start and stops
                // itself before calling act, so act runs once while the relay is waiting.
                Timer timer = new Timer { Interval = 700 };
                timer.Tick += (sender, e) => { timer.Stop(); act(form); };
                timer.Start();
            });
            return Programs.ReadFrom(FormHost.Log, log);
        }

        [Fact]
        public void RelayGivesUpAfterFiveMinutesOrWhenTheUserClosesTheDialog()
        {
            string timedOut = RunRelayInProcess(form =>
            {
                object data = typeof(MainHiddenForm).GetField("terminalDataCheckData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                // Moving StartTime back 5.1 minutes makes the five-minute limit count as passed
                // without the test waiting that long.
                data.GetType().GetField("StartTime").SetValue(data, DateTime.Now.AddMinutes(-5.1));
            });
            Assert.Contains("Timeout raggiunto", timedOut);

            // Clicking CloseDialogButton on the progress dialog simulates the user closing it.
            string closed = RunRelayInProcess(form => ((Button)MyApp.ProgressDialog.Controls["CloseDialogButton"]).PerformClick());
            Assert.Contains("Operazione annullata dall'utente", closed);
        }

        /// <summary>
        /// Il lato client: avviato con @LOCALE, chiede di copiare il file (un altro programma lo
        /// offre), lo archivia qui e lascia la risposta sulla clipboard.
        /// </summary>
        private static string RunClient(string dir, string request, string offeredFile)
        {
            Process offering = null;
            FormHost.Messages();
            // The form gets the request and "@LOCALE" as arguments, and the string RunForm returns
            // is what the tests compare with the expected reply.
            string left = FormHost.RunForm(dir, new[] { request, "@LOCALE" }, form =>
            {
                Timer timer = new Timer { Interval = 700 };
                timer.Tick += (sender, e) => { timer.Stop(); offering = Programs.Offer("file://" + offeredFile + "\r\n", "text/uri-list"); };
                timer.Start();
            });
            offering.Dispose();
            return left;
        }

        [Fact]
        public void ClientArchivesTheCopiedFileAndRepliesArchivia()
        {
            string dir = Programs.NewWorkDir();
            string copied = Path.Combine(dir, "scheda.pdf");
            File.WriteAllText(copied, "scheda cliente");
            LocalArchiviationTests.Request(dir, "CLI.AVE", "@PERC=" + dir, "@NOMD=NOTE");

            Assert.Equal("@AVES=ARCHIVIA", RunClient(dir, "CLI.AVE", copied));
            // The archive takes its name from @NOMD, NOTE.zip in the @PERC folder, and its entry
            // keeps the copied file's name.
            Assert.Equal("scheda cliente", LocalArchiviationTests.Extract(Path.Combine(dir, "NOTE.zip"), "scheda.pdf", "p^PA"));
        }

        [Fact]
        public void CopyOnlyClientSendsTheCopiedFileBack()
        {
            string dir = Programs.NewWorkDir();
            string copied = Path.Combine(dir, "dati.txt");
            File.WriteAllText(copied, "riga copiata");
            LocalArchiviationTests.Request(dir, "CLI.AVE", "@PERC=" + dir, "@NOMD=NOTE", "@COPI=/srv/dest.txt");

            // With @COPI, the reply carries ARBKDATA, the @COPI destination in @IMDF, a blank line
            // and then the copied content, and nothing is archived.
            Assert.Equal("@AVES=ARBKDATA\n@IMDF=/srv/dest.txt\n\nriga copiata\n", RunClient(dir, "CLI.AVE", copied));
            Assert.False(File.Exists(Path.Combine(dir, "NOTE.zip")));
        }

        [Fact]
        public void CopyOnlyRequestWritesTheReturnedDataOnlyToItsOwnDestination()
        {
            string dir = Programs.NewWorkDir();
            string destination = Path.Combine(dir, "dest.txt");
            LocalArchiviationTests.Request(dir, "COP.AVE", "@PERC=/srv/archivio", "@COPI=" + destination, "@AVES=LOCALE");
            Programs.WriteOldSettings(true, true, true, true);
            long log = Programs.Length(Programs.OldLog);

            // The same request runs twice, first with a reply naming a different file and then
            // with one naming the @COPI destination. A single log range therefore covers both the
            // rejection and the write.
            foreach (string returnedTo in new[] { Path.Combine(dir, "altro.txt"), destination })
            {
                using (Process requester = Programs.Start(Programs.OldArchiviaDoc, dir, "COP.AVE"))
                {
                    // The empty-string fallback keeps StartsWith from failing when ReadClipboard
                    // returns null.
                    Assert.True(Programs.WaitFor(() => (Programs.ReadClipboard() ?? "").StartsWith("@PERC=/srv/archivio"), 30));
                    // The empty element after @IMDF gives the blank line before the content, and
                    // the trailing empty element ends the data with a newline.
                    using (Programs.Offer(string.Join(Environment.NewLine, "@AVES=ARBKDATA", "@IMDF=" + returnedTo, "", "contenuto restituito", "")))
                    {
                        Assert.True(requester.WaitForExit(15000));
                    }
                }
            }
            Assert.Contains("non corrisponde a quello richiesto: " + Path.Combine(dir, "altro.txt"), Programs.ReadFrom(Programs.OldLog, log));
            Assert.False(File.Exists(Path.Combine(dir, "altro.txt")));
            // Only the start is compared, so line endings added after the content do not matter.
            Assert.StartsWith("contenuto restituito", File.ReadAllText(destination));
        }
    }
}
