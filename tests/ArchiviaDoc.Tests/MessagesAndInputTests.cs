/*
 * Runs the old ArchiviaDoc as a separate mono process to check its settings file, its four
 * message-hiding flags and how it handles bad input. Expected messages are looked for in the
 * program's log, reading only what was appended after the length recorded before the run. A
 * message left on screen keeps the program open, so a run that ends with 0 within its timeout
 * shows that the message was hidden.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using Aves.Tests;
using Xunit;

namespace BraraNex.Aves.ArchiviaDoc.Tests
{
    public class MessagesAndInputTests : IClassFixture<OldSettingsRestorer>
    {
        [Fact]
        public void FirstRunWritesDefaultSettingsAndNoArgumentShowsItsError()
        {
            File.Delete(Programs.OldSettings);
            // Remembers where the log ends now, so only this run's lines are searched.
            long log = Programs.Length(Programs.OldLog);
            using (Process program = Programs.Start(Programs.OldArchiviaDoc, Programs.AvesDir))
            {
                Assert.True(Programs.WaitFor(() => Programs.ReadFrom(Programs.OldLog, log).Contains("Percorso del file di input non specificato"), 30));
                // Gives the program time to exit if no message were waiting on screen.
                Thread.Sleep(1500);
                // Il messaggio d'errore è a video: il programma attende che l'utente lo chiuda.
                Assert.False(program.HasExited);
                program.Kill();
            }
            XElement messages = XDocument.Load(Programs.OldSettings).Root.Element("Messages");
            foreach (string flag in new[] { "HideInfoMessages", "HideAlertMessages", "HideErrorMessages", "HideRequestMessages" })
            {
                Assert.Equal("false", messages.Element(flag).Value);
            }
        }

        [Fact]
        public void EachHideFlagHidesItsKindOfMessageAndConsoleModeHidesAll()
        {
            string dir = Programs.NewWorkDir();
            LocalArchiviationTests.Request(dir, "REQ.DOC", "@PERC=" + dir, "@NOME=NOTE");
            LocalArchiviationTests.Request(dir, "COPIA.AVE", "@PERC=" + dir, "@NOME=NOTE");

            // With only errors hidden, a run with no argument must end on its own.
            Programs.WriteOldSettings(false, false, true, false);
            Assert.Equal(0, Programs.Run(Programs.OldArchiviaDoc, dir, 30));

            Programs.WriteOldSettings(false, true, false, false);
            // Only alerts hidden: the wrong-extension message for REQ.DOC is expected to be of the
            // alert kind.
            Assert.Equal(0, Programs.Run(Programs.OldArchiviaDoc, dir, 30, "REQ.DOC"));

            // Only info hidden: archiving the offered text must end without a visible message, and
            // NOTE.zip shows it ran.
            Programs.WriteOldSettings(true, false, false, false);
            using (Programs.Offer("testo"))
            {
                Assert.Equal(0, Programs.Run(Programs.OldArchiviaDoc, dir, 30, "COPIA.AVE"));
            }
            Assert.True(File.Exists(Path.Combine(dir, "NOTE.zip")));

            Programs.WriteOldSettings(false, false, false, false);
            // With nothing hidden in the settings, /c alone must keep every message off screen.
            Assert.Equal(0, Programs.Run(Programs.OldArchiviaDoc, dir, 30, "REQ.DOC", "/c"));
        }

        [Fact]
        public void WrongExtensionOrMissingFileIsLoggedAndNothingIsArchived()
        {
            string dir = Programs.NewWorkDir();
            string document = Path.Combine(dir, "doc.pdf");
            File.WriteAllText(document, "dati");
            LocalArchiviationTests.Request(dir, "REQ.DOC", "@PERC=" + dir, "@NOME=NOTE", "@AUTO=" + document);
            Programs.WriteOldSettings(true, true, true, true);
            long log = Programs.Length(Programs.OldLog);

            Assert.Equal(0, Programs.Run(Programs.OldArchiviaDoc, dir, 30, "REQ.DOC"));
            Assert.Contains("Il file di input specificato non ha un estensione valida.", Programs.ReadFrom(Programs.OldLog, log));

            // Reads from the same offset, so this check covers the lines of both runs.
            Assert.Equal(0, Programs.Run(Programs.OldArchiviaDoc, dir, 30, "MANCA.AVE", "/c"));
            Assert.Contains("Il percorso del file specificato in input (MANCA.AVE) non è valido o non esiste.", Programs.ReadFrom(Programs.OldLog, log));

            Assert.False(File.Exists(Path.Combine(dir, "NOTE.zip")));
        }
    }
}
