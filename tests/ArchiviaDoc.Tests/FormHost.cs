using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Aves.Tests;
using BraraNex.Aves.ArchiviaDoc.My;

namespace BraraNex.Aves.ArchiviaDoc.Tests
{
    /// <summary>
    /// Esegue il form del vecchio ArchiviaDoc in questo processo, come fa MyApplication, su un unico
    /// thread dell'interfaccia: così il testo che lascia sulla clipboard resta leggibile.
    /// </summary>
    internal static class FormHost
    {
        [DllImport("__Internal")]
        private static extern int mono_runtime_set_main_args(int argc, string[] argv);

        private static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        static FormHost()
        {
            BlockingCollection<Action> actions = queue;
            Thread ui = new Thread(() => { foreach (Action action in actions.GetConsumingEnumerable()) action(); }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            OnUi(() => { MyApp.Initialize(); return MyApp.Initialized; });
        }

        public static T OnUi<T>(Func<T> function)
        {
            T result = default(T);
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                queue.Add(() =>
                {
                    try { result = function(); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
            {
                throw new InvalidOperationException("Errore nel thread dell'interfaccia", error);
            }
            return result;
        }

        /// <summary>
        /// Nasconde i messaggi indicati, come il file delle impostazioni.
        /// </summary>
        public static void Messages(bool hideInfo = true, bool hideAlert = true, bool hideError = true, bool hideRequest = true)
        {
            OnUi(() =>
            {
                MyApp.Settings.Messages.HideInfoMessages = hideInfo;
                MyApp.Settings.Messages.HideAlertMessages = hideAlert;
                MyApp.Settings.Messages.HideErrorMessages = hideError;
                MyApp.Settings.Messages.HideRequestMessages = hideRequest;
                return 0;
            });
        }

        /// <summary>
        /// Il programma avviato con questa linea di comando nella cartella data: il form fino alla
        /// sua chiusura. Prima del form si possono preparare azioni nel thread dell'interfaccia.
        /// Restituisce il testo lasciato sulla clipboard, poi la svuota: un processo che non
        /// elabora i messaggi non deve restarne proprietario.
        /// </summary>
        public static string RunForm(string workDir, string[] args, Action<MainHiddenForm> beforeRun = null)
        {
            return OnUi(() =>
            {
                string[] argv = new[] { Programs.OldArchiviaDoc }.Concat(args).ToArray();
                mono_runtime_set_main_args(argv.Length, argv);
                Environment.CurrentDirectory = workDir;
                MyApp.CloseApplicationAsSoonAsPossible = false;
                MainHiddenForm form = My.MyProject.Forms.MainHiddenForm;
                if (beforeRun != null)
                {
                    beforeRun(form);
                }
                Application.Run(form);
                // Come MyApplication alla chiusura
                MyApp.Dispose();
                string left = null;
                try
                {
                    left = Clipboard.ContainsText() ? Clipboard.GetText() : null;
                }
                catch (Exception)
                {
                    // Mono non legge ogni testo offerto da un altro programma: qui non serve.
                }
                AvesClipboard.Manager.Clear();
                Clipboard.ContainsText();
                return left;
            });
        }

        /// <summary>
        /// Svuota la clipboard; Mono applica lo svuotamento fatto in questo processo solo al
        /// successivo accesso, che si fa subito perché non la tolga a chi la offrirà dopo.
        /// </summary>
        public static bool ReleaseClipboard()
        {
            return OnUi(() =>
            {
                AvesClipboard.Manager.Clear();
                return Clipboard.ContainsText();
            });
        }

        public static readonly string Log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "ArchiviaDoc.log");
    }
}
