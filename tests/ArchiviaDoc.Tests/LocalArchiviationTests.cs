/*
 * Runs the old ArchiviaDoc on request files written into a fresh folder and checks the
 * password-protected zip it produces. The program is started either in this process through
 * FormHost.RunForm or as a mono process through Programs.Run, and Extract reopens the archive with
 * DotNetZip to read one entry back. The cases are @AUTO files, @TESTO lines, text or a file
 * offered by xclip, cancelling the wait for the clipboard, and @IMPOR.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Aves.Tests;
using BraraNex.Aves.ArchiviaDoc.My;
using Ionic.Zip;
using Xunit;

namespace BraraNex.Aves.ArchiviaDoc.Tests
{
    public class LocalArchiviationTests : IClassFixture<OldSettingsRestorer>
    {
        internal static string Request(string dir, string fileName, params string[] lines)
        {
            // Every line ends with CRLF, the last included; the name is returned so it can be
            // passed straight as the argument.
            File.WriteAllText(Path.Combine(dir, fileName), string.Join("\r\n", lines) + "\r\n");
            return fileName;
        }

        /// <summary>
        /// Il contenuto della voce dell'archivio, aperta con la password data.
        /// </summary>
        internal static string Extract(string zipPath, string entryName, string password)
        {
            using (ZipFile zip = ZipFile.Read(zipPath))
            using (MemoryStream content = new MemoryStream())
            {
                ZipEntry entry = zip[entryName];
                // Fails before trying the password if the entry was stored unencrypted.
                Assert.True(entry.UsesEncryption);
                entry.ExtractWithPassword(content, password);
                // Extraction leaves the buffer at its end, so it is rewound before reading.
                content.Position = 0;
                return new StreamReader(content).ReadToEnd();
            }
        }

        [Fact]
        public void AutoRequestArchivesTheFileWithTheNamePasswordKeepsItAndLeavesArchiviaOnTheClipboard()
        {
            string dir = Programs.NewWorkDir();
            string document = Path.Combine(dir, "doc.pdf");
            File.WriteAllText(document, "contenuto del documento");
            Request(dir, "REQ.AVE", "@PERC=" + dir + "/arch", "@DATA=sub", "@NOME=PROVA", "@AUTO=" + document);
            FormHost.Messages();

            // Run in this process so the text the form leaves on the clipboard can be read back;
            // all four kinds of message were hidden just above.
            string left = FormHost.RunForm(dir, new[] { "REQ.AVE" });

            // passwordKEY("PROVA"): P+34, R+15, O-4, V-4, A+15
            Assert.Equal("contenuto del documento", Extract(Path.Combine(dir, "arch", "sub", "PROVA.zip"), "doc.pdf", "raKRP"));
            // Archiving with @AUTO leaves the original document in place.
            Assert.True(File.Exists(document));
            Assert.Equal("@AVES=ARCHIVIA", left);
        }

        [Fact]
        public void TextRequestArchivesItsPlainLinesAsNameTxt()
        {
            string dir = Programs.NewWorkDir();
            Request(dir, "TESTO.AVE", "@PERC=" + dir, "@NOME=NOTE", "@AUTO=", "@TESTO", "prima riga", "seconda riga");

            // Run returns -1 if the program is still open after 60 seconds.
            Assert.Equal(0, Programs.Run(Programs.OldArchiviaDoc, dir, 60, "TESTO.AVE", "/c"));

            // The CRLF lines of the request come back joined by LF, each ending with one.
            Assert.Equal("prima riga\nseconda riga\n", Extract(Path.Combine(dir, "NOTE.zip"), "NOTE.TXT", "p^PA"));

            // Anche una richiesta .TXT è valida.
            Request(dir, "TESTO.TXT", "@PERC=" + dir + "/txt", "@NOME=NOTE", "@AUTO=", "@TESTO", "riga");
            Assert.Equal(0, Programs.Run(Programs.OldArchiviaDoc, dir, 60, "TESTO.TXT", "/c"));
            Assert.Equal("riga\n", Extract(Path.Combine(dir, "txt", "NOTE.zip"), "NOTE.TXT", "p^PA"));
        }

        [Fact]
        public void TextCopiedByAnotherProgramIsArchivedAsNameTxt()
        {
            string dir = Programs.NewWorkDir();
            Request(dir, "COPIA.AVE", "@PERC=" + dir, "@NOME=NOTE");
            using (Programs.Offer("testo copiato da un altro programma"))
            {
                Assert.Equal(0, Programs.Run(Programs.OldArchiviaDoc, dir, 60, "COPIA.AVE", "/c"));
            }
            Assert.Equal("testo copiato da un altro programma", Extract(Path.Combine(dir, "NOTE.zip"), "NOTE.TXT", "p^PA"));

            // Se la compressione fallisce (NOTE.zip è una cartella) il testo copiato resta nella cartella temporanea.
            Directory.CreateDirectory(Path.Combine(dir, "fallita", "NOTE.zip"));
            Request(dir, "COPIA.AVE", "@PERC=" + dir + "/fallita", "@NOME=NOTE");
            // This path in the temp folder is the same on every run, so the file is deleted after
            // the check.
            string copied = Path.Combine(Path.GetTempPath(), "Aves", "NOTE.TXT");
            using (Programs.Offer("testo da non perdere"))
            {
                Assert.Equal(0, Programs.Run(Programs.OldArchiviaDoc, dir, 60, "COPIA.AVE", "/c"));
            }
            Assert.Equal("testo da non perdere", File.ReadAllText(copied));
            File.Delete(copied);
        }

        [Fact]
        public void FileCopiedByAFileManagerIsArchivedUnderItsOwnName()
        {
            string dir = Programs.NewWorkDir();
            string copied = Path.Combine(dir, "fattura marzo.pdf");
            File.WriteAllText(copied, "dati della fattura");
            Request(dir, "COPIA.AVE", "@PERC=" + dir, "@NOME=NOTE");
            // No /c here, so the settings file hides all four kinds of message instead.
            Programs.WriteOldSettings(true, true, true, true);
            using (Programs.Offer("file://" + copied.Replace(" ", "%20") + "\r\n", "text/uri-list"))
            {
                Assert.Equal(0, Programs.Run(Programs.OldArchiviaDoc, dir, 60, "COPIA.AVE"));
            }
            // The entry keeps the file's own name, with %20 back as a space, instead of NOTE.TXT.
            Assert.Equal("dati della fattura", Extract(Path.Combine(dir, "NOTE.zip"), "fattura marzo.pdf", "p^PA"));
        }

        /// <summary>
        /// Durante l'attesa preme il pulsante di chiusura della finestra di avanzamento, poi
        /// risponde alla domanda con il pulsante indicato.
        /// </summary>
        private static void CloseWaitAndAnswer(string answer, Action afterAnswer)
        {
            // Created on the interface thread before Application.Run, so its ticks run inside the
            // form's message loop every 300 ms.
            Timer timer = new Timer { Interval = 300 };
            int step = 0;
            timer.Tick += (sender, e) =>
            {
                // Any visible form other than the progress dialog and the hidden main form is
                // taken as the question.
                Form question = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f != MyApp.ProgressDialog && !(f is MainHiddenForm));
                if (step == 0 && MyApp.ProgressDialog.Visible)
                {
                    ((Button)MyApp.ProgressDialog.Controls["CloseDialogButton"]).PerformClick();
                    // The question is looked for from the next tick on, since this tick searched
                    // before the click.
                    step = 1;
                }
                else if (step == 1 && question != null)
                {
                    // Mnemonic ampersands are removed, so "&Yes" matches "Yes"; First throws if no
                    // button has that text.
                    question.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == answer).PerformClick();
                    step = 2;
                    timer.Stop();
                    afterAnswer?.Invoke();
                }
            };
            timer.Start();
        }

        [Fact]
        public void ClosingTheWaitAsksToCancelYesArchivesNothingNoKeepsWaiting()
        {
            string dir = Programs.NewWorkDir();
            Request(dir, "COPIA.AVE", "@PERC=" + dir, "@NOME=NOTE");
            // Only request messages are shown, so the cancel question appears.
            FormHost.Messages(hideRequest: false);
            // Emptying the clipboard leaves nothing to archive, so the program waits with the
            // progress dialog that the timer looks for.
            FormHost.ReleaseClipboard();

            FormHost.RunForm(dir, new[] { "COPIA.AVE" }, form => CloseWaitAndAnswer("Yes", null));
            Assert.False(File.Exists(Path.Combine(dir, "NOTE.zip")));

            // After No, the test puts text on the clipboard from this process, and the program,
            // still waiting, archives it as NOTE.TXT.
            FormHost.RunForm(dir, new[] { "COPIA.AVE" }, form => CloseWaitAndAnswer("No", () => Clipboard.SetText("copiato dopo il no")));
            Assert.Equal("copiato dopo il no", Extract(Path.Combine(dir, "NOTE.zip"), "NOTE.TXT", "p^PA"));
        }
    
        [Fact]
        public void ImportRequestArchivesAndSavesTheSheetAsTextInTheTempFolder()
        {
            string dir = Programs.NewWorkDir();
            // Upper case because the program upper-cases its command line; random so the .TXT
            // checked in the shared temp folder cannot come from an earlier run.
            string name = "D" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
            File.WriteAllText(Path.Combine(dir, name + ".XLS"), "codice\timporto\n1\t20\n");
            Request(dir, "IMP.AVE", "@PERC=" + dir, "@NOME=NOTE", "@AUTO=" + Path.Combine(dir, name + ".XLS"), "@IMPOR");

            Assert.Equal(0, Programs.Run(Programs.OldArchiviaDoc, dir, 60, "IMP.AVE", "/c"));

            Assert.True(File.Exists(Path.Combine(dir, "NOTE.zip")));
            // The Excel.Application in this program's Excel namespace reads the sheet as text, and
            // SaveAs in format 20 writes it back unchanged.
            Assert.Equal("codice\timporto\n1\t20\n", File.ReadAllText(Path.Combine(Path.GetTempPath(), "Aves", name + ".TXT")));
        }
    }
}
