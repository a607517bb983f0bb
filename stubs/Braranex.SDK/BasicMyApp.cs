// Stand-in: sostituisce Braranex.SDK (BasicMyApp, estensioni delle stringhe) dell'SDK del produttore,
// non disponibile in alcun registro. Solo i membri chiamati dallo strumento legacy ArchiviaDoc.
using System;
using System.IO;
using System.Windows.Forms;

namespace Braranex.SDK
{
    /// <summary>
    /// Applicazione di base: titolo, log su file nella cartella "Logs" del programma, messaggi e
    /// cartella del programma Aves.
    /// </summary>
    public class BasicMyApp
    {
        protected BasicMyApp() { }

        public static string Title { get; private set; }
        public static AppLogs Logs { get; private set; }

        /// <summary>
        /// Lo strumento è installato nella sottocartella "LegacyTools" del programma Aves: la
        /// cartella di Aves è quella che la contiene.
        /// </summary>
        public static string AvesProgDirectoryPath
        {
            get { return Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, '\\', '/')); }
        }

        public static void Initialize(string title)
        {
            Title = title;
            string exeName = Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly()?.Location ?? "App");
            Logs = new AppLogs(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", exeName + ".log"));
        }

        public static void ShowAlertMessage(string message)
        {
            MessageBox.Show(message, Title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        public static void ShowInfoMessage(string message)
        {
            MessageBox.Show(message, Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void Dispose()
        {
            Logs?.AppendDebug("Applicazione terminata");
        }
    }

    /// <summary>
    /// Log su file, una riga per voce: data, livello e testo.
    /// </summary>
    public class AppLogs
    {
        private readonly string filePath;

        public AppLogs(string filePath)
        {
            this.filePath = filePath;
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
        }

        public void AppendInfo(string format, params object[] args) { Append("INFO", format, args); }
        public void AppendDebug(string format, params object[] args) { Append("DEBUG", format, args); }
        public void AppendAlert(string format, params object[] args) { Append("ALERT", format, args); }
        public void AppendError(Exception ex) { Append("ERROR", ex.ToString()); }
        public void AppendError(string message, Exception ex) { Append("ERROR", message + Environment.NewLine + ex); }

        private void Append(string level, string format, params object[] args)
        {
            string text = args == null || args.Length == 0 ? format : string.Format(format, args);
            lock (this)
            {
                File.AppendAllText(filePath, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, level, text, Environment.NewLine));
            }
        }
    }

    public static class StringExtensions
    {
        public static bool IsEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static string NotNull(this string value)
        {
            return value ?? string.Empty;
        }
    }
}
