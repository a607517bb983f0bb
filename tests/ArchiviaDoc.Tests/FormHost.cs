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
        /// </summary>
        public static void RunForm(string workDir, string[] args, Action<MainHiddenForm> beforeRun = null)
        {
            OnUi(() =>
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
                return 0;
            });
            Settle();
        }

        /// <summary>
        /// Mono applica lo svuotamento della clipboard fatto in questo processo solo al successivo
        /// accesso: lo si fa subito, perché non tolga la clipboard al programma che la offrirà dopo.
        /// </summary>
        public static void Settle()
        {
            OnUi(() => Clipboard.ContainsText());
        }

        public static string ClipboardText()
        {
            return OnUi(() => Clipboard.ContainsText() ? Clipboard.GetText() : null);
        }

        public static readonly string Log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "ArchiviaDoc.log");
    }
}
