namespace BraraNex.Aves.ArchiviaDoc
{
    partial class MainHiddenForm
    {
        private System.ComponentModel.IContainer components;
        internal System.Windows.Forms.Timer TerminalDataCheckTimer;

        [System.Diagnostics.DebuggerNonUserCode]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.TerminalDataCheckTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            //
            // TerminalDataCheckTimer
            //
            this.TerminalDataCheckTimer.Interval = 500;
            this.TerminalDataCheckTimer.Tick += new System.EventHandler(this.TerminalDataCheckTimer_Tick);
            //
            // MainHiddenForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(121, 38);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "MainHiddenForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "MainForm";
            this.ResumeLayout(false);
        }
    }
}
