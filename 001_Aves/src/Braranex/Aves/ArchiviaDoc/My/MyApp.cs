using System;
using System.IO;

namespace BraraNex.Aves.ArchiviaDoc.My
{
    /// <summary>
    /// Stato dell'applicazione: log, impostazioni, finestra di avanzamento, cartella temporanea,
    /// modalità console e richiesta di chiusura.
    /// </summary>
    internal static class MyApp
    {
        private static ProgressDialog m_ProgressDialog;

        public static bool Initialized { get; private set; }
        public static AppLogs Logs { get; private set; }
        public static SettingsService Settings { get; private set; }
        public static string AvesTempDirPath { get; private set; }
        public static bool ConsoleMode { get; private set; }

        /// <summary>
        /// Impostato dal pulsante di chiusura della finestra di avanzamento; letto dall'attesa dei
        /// dati e dal controllo della trasmissione in terminal.
        /// </summary>
        public static bool CloseApplicationAsSoonAsPossible { get; set; }

        /// <summary>
        /// Il file XML delle impostazioni, nella cartella del programma.
        /// </summary>
        public static string SettingsFilePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ArchiviaDoc.Settings.xml"); }
        }

        public static string FullAppTitle
        {
            get { return "Aves - ArchiviaDoc v." + typeof(MyApp).Assembly.GetName().Version.ToString(); }
        }

        public static ProgressDialog ProgressDialog
        {
            get
            {
                if (m_ProgressDialog == null || m_ProgressDialog.IsDisposed)
                {
                    m_ProgressDialog = new ProgressDialog();
                }
                return m_ProgressDialog;
            }
        }

        /// <summary>
        /// Apre il log, legge le impostazioni (il file viene scritto con i valori predefiniti al
        /// primo avvio) e prepara la cartella temporanea.
        /// </summary>
        public static void Initialize()
        {
            try
            {
                Logs = new AppLogs(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "ArchiviaDoc.log"));
                Settings = new SettingsService();
                if (!Settings.Load(SettingsFilePath))
                {
                    Logs.AppendAlert("Impossibile leggere le impostazioni dal file " + SettingsFilePath + ", verranno usate quelle predefinite");
                }
                AvesTempDirPath = Path.Combine(Path.GetTempPath(), "Aves");
                Directory.CreateDirectory(AvesTempDirPath);
                Initialized = true;
            }
            catch (Exception ex)
            {
                Initialized = false;
                if (Logs != null)
                {
                    Logs.AppendError(ex);
                }
            }
        }

        public static void EnableConsoleMode()
        {
            ConsoleMode = true;
        }

        public static void Dispose()
        {
            if (m_ProgressDialog != null)
            {
                m_ProgressDialog.Dispose();
                m_ProgressDialog = null;
            }
        }
    }

    /// <summary>
    /// Log su file, una riga per voce: data, livello e testo.
    /// </summary>
    internal class AppLogs
    {
        private readonly string filePath;

        public AppLogs(string filePath)
        {
            this.filePath = filePath;
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
        }

        public void AppendInfo(string message) { Append("INFO", message); }
        public void AppendDebug(string message) { Append("DEBUG", message); }
        public void AppendAlert(string message) { Append("ALERT", message); }
        public void AppendError(string message) { Append("ERROR", message); }
        public void AppendError(Exception ex) { Append("ERROR", ex.ToString()); }
        public void AppendError(string message, Exception ex) { Append("ERROR", message + Environment.NewLine + ex.ToString()); }
        public void AppendFormatError(string format, params string[] args) { Append("ERROR", Format(format, args)); }
        public void AppendFormatDebug(string format, params string[] args) { Append("DEBUG", Format(format, args)); }

        private static string Format(string format, string[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }

        private void Append(string level, string message)
        {
            lock (this)
            {
                File.AppendAllText(filePath, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, level, message, Environment.NewLine));
            }
        }
    }
}
