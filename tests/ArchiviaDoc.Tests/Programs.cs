using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Aves.Tests
{
    /// <summary>
    /// Rimette il file delle impostazioni del vecchio ArchiviaDoc com'era prima dei test della classe
    /// (o lo toglie, se non c'era), anche quando un test fallisce.
    /// </summary>
    public sealed class OldSettingsRestorer : IDisposable
    {
        private readonly byte[] found = File.Exists(Programs.OldSettings) ? File.ReadAllBytes(Programs.OldSettings) : null;

        public void Dispose()
        {
            if (found == null)
            {
                File.Delete(Programs.OldSettings);
            }
            else
            {
                File.WriteAllBytes(Programs.OldSettings, found);
            }
        }
    }

    /// <summary>
    /// Avvia i programmi come li avvia un utente (mono, MONO_IOMAP=all) e usa xclip come "altro
    /// programma" sulla clipboard di X11.
    /// </summary>
    internal static class Programs
    {
        public static readonly string AvesDir = Path.Combine(FindRepoRoot(), "out", "Aves");
        public static readonly string OldArchiviaDoc = Path.Combine(AvesDir, "ArchiviaDoc.exe");
        public static readonly string LegacyArchiviaDoc = Path.Combine(AvesDir, "LegacyTools", "ArchiviaDoc.exe");

        public static readonly string OldLog = Path.Combine(AvesDir, "Logs", "ArchiviaDoc.log");
        public static readonly string OldSettings = Path.Combine(AvesDir, "ArchiviaDoc.Settings.xml");

        /// <summary>
        /// Scrive il file delle impostazioni del vecchio ArchiviaDoc con i quattro Hide...Messages.
        /// </summary>
        public static void WriteOldSettings(bool hideInfo, bool hideAlert, bool hideError, bool hideRequest)
        {
            File.WriteAllText(OldSettings, string.Format(
                "<SettingsService Version=\"1\"><Messages><HideInfoMessages>{0}</HideInfoMessages><HideAlertMessages>{1}</HideAlertMessages>" +
                "<HideErrorMessages>{2}</HideErrorMessages><HideRequestMessages>{3}</HideRequestMessages></Messages></SettingsService>",
                hideInfo.ToString().ToLower(), hideAlert.ToString().ToLower(), hideError.ToString().ToLower(), hideRequest.ToString().ToLower()));
        }

        public static long Length(string path)
        {
            return File.Exists(path) ? new FileInfo(path).Length : 0;
        }

        /// <summary>
        /// Quanto è stato scritto nel file dalla posizione data in poi (le righe nuove di un log);
        /// niente finché il programma non ha creato il file.
        /// </summary>
        public static string ReadFrom(string path, long offset)
        {
            if (!File.Exists(path))
            {
                return "";
            }
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(offset, SeekOrigin.Begin);
                return new StreamReader(stream).ReadToEnd();
            }
        }

        private static string FindRepoRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Aves.slnx")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return dir;
        }

        /// <summary>
        /// Una cartella nuova dove scrivere le richieste (i nomi in maiuscolo: il programma
        /// converte in maiuscolo la linea di comando).
        /// </summary>
        public static string NewWorkDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "avestests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static Process Start(string exe, string workDir, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => a.Contains(" ") ? "\"" + a + "\"" : a)))
            {
                WorkingDirectory = workDir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process process = Process.Start(info);
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        /// <summary>
        /// Esegue il programma fino alla fine; -1 se non termina entro il tempo dato.
        /// </summary>
        public static int Run(string exe, string workDir, int timeoutSeconds, params string[] args)
        {
            using (Process process = Start(exe, workDir, args))
            {
                if (!process.WaitForExit(timeoutSeconds * 1000))
                {
                    process.Kill();
                    return -1;
                }
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Un altro programma (xclip) offre il testo sulla clipboard finché qualcuno non la prende.
        /// </summary>
        public static Process Offer(string data, string target = null)
        {
            ProcessStartInfo info = new ProcessStartInfo("xclip", "-quiet -selection clipboard" + (target == null ? "" : " -t " + target))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            Process xclip = Process.Start(info);
            xclip.BeginOutputReadLine();
            xclip.StandardInput.Write(data);
            xclip.StandardInput.Close();
            new Thread(() => xclip.StandardError.ReadToEnd()) { IsBackground = true }.Start();
            WaitFor(() => ReadClipboard() != null, 10);
            return xclip;
        }

        /// <summary>
        /// Il testo della clipboard letto da un altro programma (xclip).
        /// </summary>
        public static string ReadClipboard()
        {
            ProcessStartInfo info = new ProcessStartInfo("xclip", "-o -selection clipboard") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process xclip = Process.Start(info))
            {
                // Chi possiede la clipboard può non rispondere (un form di questo processo fermo).
                var text = xclip.StandardOutput.ReadToEndAsync();
                if (!xclip.WaitForExit(3000))
                {
                    xclip.Kill();
                    return null;
                }
                return xclip.ExitCode == 0 ? text.Result : null;
            }
        }

        /// <summary>
        /// Attende che la condizione sia vera, al più per i secondi dati.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int timeoutSeconds)
        {
            DateTime end = DateTime.Now.AddSeconds(timeoutSeconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }
    }
}
