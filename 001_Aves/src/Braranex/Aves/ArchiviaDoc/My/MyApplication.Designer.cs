using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.VisualBasic.ApplicationServices;

namespace BraraNex.Aves.ArchiviaDoc.My
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [GeneratedCode("MyTemplate", "8.0.0.0")]
    internal class MyApplication : WindowsFormsApplicationBase
    {
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [DebuggerHidden]
        [STAThread]
        internal static void Main(string[] Args)
        {
            try
            {
                System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(WindowsFormsApplicationBase.UseCompatibleTextRendering);
            }
            finally
            {
            }
            MyProject.Application.Run(Args);
        }

        [DebuggerStepThrough]
        public MyApplication() : base(AuthenticationMode.Windows)
        {
            this.Shutdown += new ShutdownEventHandler(MyApplication_Shutdown);
            this.Startup += new StartupEventHandler(MyApplication_Startup);
            this.UnhandledException += new Microsoft.VisualBasic.ApplicationServices.UnhandledExceptionEventHandler(MyApplication_UnhandledException);
            this.IsSingleInstance = false;
            this.EnableVisualStyles = true;
            this.SaveMySettingsOnExit = false;
            this.ShutdownStyle = ShutdownMode.AfterMainFormCloses;
        }

        [DebuggerStepThrough]
        protected override void OnCreateMainForm()
        {
            this.MainForm = (Form)MyProject.Forms.MainHiddenForm;
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private void MyApplication_Startup(object sender, StartupEventArgs e)
        {
            MyApp.Initialize();
            if (!MyApp.Initialized)
            {
                MessageBox.Show("Errore imprevisto durante l'inizializzazione del programma. Consultare i file di log per maggiori informazioni", MyProject.Application.Info.Title, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                e.Cancel = true;
            }
            else
            {
                MyApp.Logs.AppendInfo(string.Format("{0} DBG 1 avviato con la seguente linea di comando: {1}", MyApp.FullAppTitle, Environment.CommandLine));
            }
        }

        private void MyApplication_Shutdown(object sender, EventArgs e)
        {
            if (MyApp.Initialized)
            {
                MyApp.Logs.AppendInfo("Applicazione terminata");
            }
            MyApp.Dispose();
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private void MyApplication_UnhandledException(object sender, Microsoft.VisualBasic.ApplicationServices.UnhandledExceptionEventArgs e)
        {
            // Gestione degli errori non gestiti di applicazione
            if (MyApp.Initialized)
            {
                MyApp.Logs.AppendError(e.Exception);
            }
            MessageBox.Show("Si è verificato un errore imprevisto e l'applicazione verrà terminata.\r\n" + e.Exception.Message, MyProject.Application.Info.Title, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            e.ExitApplication = true;
        }
    }
}
