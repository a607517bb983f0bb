using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Braranex.Aves.RemoteTasks.LegacyTools.Utils
{
    public static class CompatibilityModeUtils
    {
        /// <summary>
        /// Esegue il vecchio ArchiviaDoc della cartella del programma Aves con gli argomenti dati e
        /// ne attende la fine.
        /// </summary>
        public static void ExecArchiviaDoc(string avesProgDirectoryPath, string[] args)
        {
            string exePath = Path.Combine(avesProgDirectoryPath, "ArchiviaDoc.exe");
            if (!File.Exists(exePath))
            {
                throw new FileNotFoundException("Il vecchio ArchiviaDoc non è stato trovato", exePath);
            }
            string arguments = string.Join(" ", args.Select(a => a.Contains(" ") ? "\"" + a + "\"" : a));
            ProcessStartInfo startInfo = new ProcessStartInfo(exePath, arguments) { UseShellExecute = false };
            using (Process process = Process.Start(startInfo))
            {
                process.WaitForExit();
            }
        }
    }
}
