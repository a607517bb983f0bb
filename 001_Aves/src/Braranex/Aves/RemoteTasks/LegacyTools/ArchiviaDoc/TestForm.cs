/*
 * Test-mode dialog that lists running Aves processes and lets the user pick the one Main will
 * treat as the parent, and choose whether to simulate an Abal request. Main reads SelectedProcess
 * and SimulateAbalRequest only after ShowDialog returns OK.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

using Braranex.SDK;

namespace Braranex.Aves.RemoteTasks.LegacyTools.ArchiviaDoc
{
    public partial class TestForm : Form
    {
        Process _SelectedProcess = null;
        bool _simulateAbalRequest;

        public TestForm()
        {
            InitializeComponent();
        }

        public Process SelectedProcess { get { return _SelectedProcess; } }
        public bool SimulateAbalRequest { get { return _simulateAbalRequest; } }

        /// <summary>
        /// Rebuilds the list from scratch and keeps only processes whose lower-cased name is
        /// avesnet or avesnet.vshost. Each item shows the PID and carries its Process in Tag. The
        /// first item is preselected, so a single running instance takes one click to confirm.
        /// </summary>
        private void LoadProcessesList()
        {
            this.ProcsList.Items.Clear();

            Process[] processes = Process.GetProcesses();
            foreach (Process process in processes)
            {
                if (process.ProcessName.ToLower() == "avesnet")
                {
                    ListViewItem item = this.ProcsList.Items.Add(process.Id.ToString());
                    item.Tag = process;
                }
                else if (process.ProcessName.ToLower() == "avesnet.vshost")
                {
                    ListViewItem item = this.ProcsList.Items.Add(process.Id.ToString() + " (Debug su Visual Studio)");
                    item.Tag = process;
                }
            }

            if (this.ProcsList.Items.Count > 0)
            {
                this.ProcsList.Items[0].Selected = true;
                this.ProcsList.Focus();
            }
        }


        private void TestForm_Load(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.None;
            this.LoadProcessesList();
        }

        /// <summary>
        /// With no selection it shows a message and the dialog stays open; otherwise setting
        /// DialogResult to OK closes the modal dialog.
        /// </summary>
        private void UseSelectedAvesBtn_Click(object sender, EventArgs e)
        {
            if (this.ProcsList.SelectedItems.Count == 0)
            {
                BasicMyApp.ShowInfoMessage("Selezionare un processo per continuare");
                return;
            }

            Process p = (Process)this.ProcsList.SelectedItems[0].Tag;

            _SelectedProcess = p;
            _simulateAbalRequest = SimulateAbalReqCheck.Checked;
            this.DialogResult = DialogResult.OK;
        }

        private void UpdateProcsListLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LoadProcessesList();
        }


    }
}
