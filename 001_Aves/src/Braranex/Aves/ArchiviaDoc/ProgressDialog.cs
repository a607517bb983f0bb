/*
 * Progress window for long operations. The caller opens it with Show and updates its three labels
 * with ReportProgress. The Annulla button and the title-bar close only set
 * MyApp.CloseApplicationAsSoonAsPossible, so the running code has to check that flag between
 * steps. Painting and clicks are handled only while Show or ReportProgress pump messages with
 * Application.DoEvents.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using BraraNex.Aves.ArchiviaDoc.My;

namespace BraraNex.Aves.ArchiviaDoc
{
    /// <summary>
    /// Finestra di avanzamento: titolo, messaggio, dettaglio e pulsante di chiusura, che chiede
    /// di interrompere l'operazione in corso.
    /// </summary>
    public class ProgressDialog : Form
    {
        private Label TitleLabel;
        private Label MessageLabel;
        private Label DetailLabel;
        private ProgressBar Progress;
        private Button CloseDialogButton;

        public ProgressDialog()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            TitleLabel = new Label { Location = new System.Drawing.Point(12, 9), Size = new System.Drawing.Size(336, 20), Font = new System.Drawing.Font(Font, System.Drawing.FontStyle.Bold) };
            MessageLabel = new Label { Location = new System.Drawing.Point(12, 32), Size = new System.Drawing.Size(336, 20) };
            DetailLabel = new Label { Location = new System.Drawing.Point(12, 55), Size = new System.Drawing.Size(336, 20) };
            Progress = new ProgressBar { Location = new System.Drawing.Point(12, 78), Size = new System.Drawing.Size(336, 18) };
            CloseDialogButton = new Button { Location = new System.Drawing.Point(273, 104), Size = new System.Drawing.Size(75, 23), Text = "Annulla", Name = "CloseDialogButton" };
            CloseDialogButton.Click += CloseDialogButton_Click;
            this.ClientSize = new System.Drawing.Size(360, 136);
            this.Controls.AddRange(new Control[] { TitleLabel, MessageLabel, DetailLabel, Progress, CloseDialogButton });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = MyApp.FullAppTitle;
            this.FormClosing += ProgressDialog_FormClosing;
        }

        /// <summary>
        /// Hiding the button still leaves the title-bar close, which sets the same stop flag
        /// through FormClosing.
        /// </summary>
        public bool CloseDialogButtonVisible
        {
            get { return CloseDialogButton.Visible; }
            set { CloseDialogButton.Visible = value; }
        }

        /// <summary>
        /// If the window is already visible, only TopMost and the bar style change. DoEvents lets
        /// it paint before the caller goes back to blocking work.
        /// </summary>
        public void Show(IWin32Window owner, bool topMost, bool marquee)
        {
            this.TopMost = topMost;
            Progress.Style = marquee ? ProgressBarStyle.Marquee : ProgressBarStyle.Blocks;
            if (!Visible)
            {
                base.Show(owner);
            }
            Application.DoEvents();
        }

        public void ReportProgress(string title, string message, string detail)
        {
            ReportProgress(title, message, detail, 0);
        }

        /// <summary>
        /// Un titolo nullo lascia quello attuale; il messaggio resta a video per i secondi indicati.
        /// </summary>
        public void ReportProgress(string title, string message, string detail, int waitSeconds)
        {
            if (title != null)
            {
                TitleLabel.Text = title;
            }
            MessageLabel.Text = message;
            DetailLabel.Text = detail;
            Application.DoEvents();
            // With waitSeconds 0 the deadline is already reached and the loop is skipped. With 3
            // it polls about every 50 ms, roughly 60 times, and stops early once the window is
            // hidden.
            DateTime end = DateTime.Now.AddSeconds(waitSeconds);
            while (Visible && DateTime.Now < end)
            {
                Thread.Sleep(50);
                Application.DoEvents();
            }
        }

        private void CloseDialogButton_Click(object sender, EventArgs e)
        {
            MyApp.CloseApplicationAsSoonAsPossible = true;
        }

        /// <summary>
        /// La chiusura da parte dell'utente vale come il pulsante: la finestra resta aperta finché
        /// l'operazione non termina.
        /// </summary>
        private void ProgressDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Other close reasons, such as Windows shutting down, are not cancelled.
                e.Cancel = true;
                MyApp.CloseApplicationAsSoonAsPossible = true;
            }
        }
    }
}
