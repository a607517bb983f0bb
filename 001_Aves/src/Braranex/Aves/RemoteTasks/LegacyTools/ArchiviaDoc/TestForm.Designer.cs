namespace Braranex.Aves.RemoteTasks.LegacyTools.ArchiviaDoc
{
    partial class TestForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Codice generato da Progettazione Windows Form

        private void InitializeComponent()
        {
            this.UseSelectedAvesBtn = new System.Windows.Forms.Button();
            this.ProcsList = new System.Windows.Forms.ListView();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.UpdateProcsListLink = new System.Windows.Forms.LinkLabel();
            this.SimulateAbalReqCheck = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // UseSelectedAvesBtn
            // 
            this.UseSelectedAvesBtn.BackColor = System.Drawing.Color.Gold;
            this.UseSelectedAvesBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.UseSelectedAvesBtn.Location = new System.Drawing.Point(12, 184);
            this.UseSelectedAvesBtn.Name = "UseSelectedAvesBtn";
            this.UseSelectedAvesBtn.Size = new System.Drawing.Size(348, 35);
            this.UseSelectedAvesBtn.TabIndex = 1;
            this.UseSelectedAvesBtn.Text = "Usa l'Aves selezionato";
            this.UseSelectedAvesBtn.UseVisualStyleBackColor = false;
            this.UseSelectedAvesBtn.Click += new System.EventHandler(this.UseSelectedAvesBtn_Click);
            // 
            // ProcsList
            // 
            this.ProcsList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ProcsList.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ProcsList.FullRowSelect = true;
            this.ProcsList.Location = new System.Drawing.Point(6, 19);
            this.ProcsList.Name = "ProcsList";
            this.ProcsList.Size = new System.Drawing.Size(335, 105);
            this.ProcsList.TabIndex = 0;
            this.ProcsList.UseCompatibleStateImageBehavior = false;
            this.ProcsList.View = System.Windows.Forms.View.List;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.UpdateProcsListLink);
            this.groupBox1.Controls.Add(this.ProcsList);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(347, 142);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Processes";
            // 
            // UpdateProcsListLink
            // 
            this.UpdateProcsListLink.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.UpdateProcsListLink.AutoSize = true;
            this.UpdateProcsListLink.Location = new System.Drawing.Point(6, 125);
            this.UpdateProcsListLink.Name = "UpdateProcsListLink";
            this.UpdateProcsListLink.Size = new System.Drawing.Size(49, 13);
            this.UpdateProcsListLink.TabIndex = 1;
            this.UpdateProcsListLink.TabStop = true;
            this.UpdateProcsListLink.Text = "Aggiorna";
            this.UpdateProcsListLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.UpdateProcsListLink_LinkClicked);
            // 
            // SimulateAbalReqCheck
            // 
            this.SimulateAbalReqCheck.AutoSize = true;
            this.SimulateAbalReqCheck.Checked = true;
            this.SimulateAbalReqCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.SimulateAbalReqCheck.Location = new System.Drawing.Point(12, 160);
            this.SimulateAbalReqCheck.Name = "SimulateAbalReqCheck";
            this.SimulateAbalReqCheck.Size = new System.Drawing.Size(128, 17);
            this.SimulateAbalReqCheck.TabIndex = 2;
            this.SimulateAbalReqCheck.Text = "Simulate Abal request";
            this.SimulateAbalReqCheck.UseVisualStyleBackColor = true;
            // 
            // TestForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(372, 230);
            this.Controls.Add(this.SimulateAbalReqCheck);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.UseSelectedAvesBtn);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TestForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ArchiviaDoc - Test mode";
            this.Load += new System.EventHandler(this.TestForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button UseSelectedAvesBtn;
        private System.Windows.Forms.ListView ProcsList;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.LinkLabel UpdateProcsListLink;
        private System.Windows.Forms.CheckBox SimulateAbalReqCheck;
    }
}
