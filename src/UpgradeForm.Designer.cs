namespace BeaconConfig
{
    partial class UpgradeForm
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpgradeForm));
            this.buttonClose = new System.Windows.Forms.Button();
            this.buttonOpenUpgradeFile = new System.Windows.Forms.Button();
            this.buttonUpload = new System.Windows.Forms.Button();
            this.progressBarUpload = new System.Windows.Forms.ProgressBar();
            this.label1 = new System.Windows.Forms.Label();
            this.labelUpgradeVersion = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.labelCurrentVersion = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.labelUpgradeFile = new System.Windows.Forms.Label();
            this.labelUploadStatus = new System.Windows.Forms.Label();
            this.panelUploadInfo = new System.Windows.Forms.Panel();
            this.panelUploadAction = new System.Windows.Forms.Panel();
            this.labelNotLoaded = new System.Windows.Forms.Label();
            this.panelUploadInfo.SuspendLayout();
            this.panelUploadAction.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonClose
            // 
            this.buttonClose.Location = new System.Drawing.Point(400, 199);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(61, 27);
            this.buttonClose.TabIndex = 0;
            this.buttonClose.Text = "Exit";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // buttonOpenUpgradeFile
            // 
            this.buttonOpenUpgradeFile.Location = new System.Drawing.Point(394, 19);
            this.buttonOpenUpgradeFile.Name = "buttonOpenUpgradeFile";
            this.buttonOpenUpgradeFile.Size = new System.Drawing.Size(67, 27);
            this.buttonOpenUpgradeFile.TabIndex = 1;
            this.buttonOpenUpgradeFile.Text = "Open File";
            this.buttonOpenUpgradeFile.UseVisualStyleBackColor = true;
            this.buttonOpenUpgradeFile.Click += new System.EventHandler(this.buttonOpenUpgradeFile_Click);
            // 
            // buttonUpload
            // 
            this.buttonUpload.Location = new System.Drawing.Point(355, 12);
            this.buttonUpload.Name = "buttonUpload";
            this.buttonUpload.Size = new System.Drawing.Size(98, 27);
            this.buttonUpload.TabIndex = 2;
            this.buttonUpload.Text = "Upgrade EPIRB";
            this.buttonUpload.UseVisualStyleBackColor = true;
            this.buttonUpload.Visible = false;
            this.buttonUpload.Click += new System.EventHandler(this.buttonUpload_Click);
            // 
            // progressBarUpload
            // 
            this.progressBarUpload.Location = new System.Drawing.Point(8, 55);
            this.progressBarUpload.Name = "progressBarUpload";
            this.progressBarUpload.Size = new System.Drawing.Size(445, 13);
            this.progressBarUpload.Step = 1;
            this.progressBarUpload.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBarUpload.TabIndex = 3;
            this.progressBarUpload.Visible = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(89, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Upgrade Version:";
            // 
            // labelUpgradeVersion
            // 
            this.labelUpgradeVersion.AutoSize = true;
            this.labelUpgradeVersion.Location = new System.Drawing.Point(108, 8);
            this.labelUpgradeVersion.Name = "labelUpgradeVersion";
            this.labelUpgradeVersion.Size = new System.Drawing.Size(34, 13);
            this.labelUpgradeVersion.TabIndex = 5;
            this.labelUpgradeVersion.Text = "01.00";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(28, 19);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(82, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Current Version:";
            // 
            // labelCurrentVersion
            // 
            this.labelCurrentVersion.AutoSize = true;
            this.labelCurrentVersion.Location = new System.Drawing.Point(116, 19);
            this.labelCurrentVersion.Name = "labelCurrentVersion";
            this.labelCurrentVersion.Size = new System.Drawing.Size(34, 13);
            this.labelCurrentVersion.TabIndex = 7;
            this.labelCurrentVersion.Text = "01.00";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(3, 32);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(98, 13);
            this.label3.TabIndex = 8;
            this.label3.Text = "Upgrade FileName:";
            // 
            // labelUpgradeFile
            // 
            this.labelUpgradeFile.AutoSize = true;
            this.labelUpgradeFile.Location = new System.Drawing.Point(107, 32);
            this.labelUpgradeFile.Name = "labelUpgradeFile";
            this.labelUpgradeFile.Size = new System.Drawing.Size(49, 13);
            this.labelUpgradeFile.TabIndex = 9;
            this.labelUpgradeFile.Text = "Filename";
            // 
            // labelUploadStatus
            // 
            this.labelUploadStatus.AutoSize = true;
            this.labelUploadStatus.ForeColor = System.Drawing.Color.Blue;
            this.labelUploadStatus.Location = new System.Drawing.Point(6, 26);
            this.labelUploadStatus.Name = "labelUploadStatus";
            this.labelUploadStatus.Size = new System.Drawing.Size(168, 13);
            this.labelUploadStatus.TabIndex = 10;
            this.labelUploadStatus.Text = "Click [Upgrade EPIRB] to start . . .";
            this.labelUploadStatus.Visible = false;
            // 
            // panelUploadInfo
            // 
            this.panelUploadInfo.Controls.Add(this.labelUpgradeFile);
            this.panelUploadInfo.Controls.Add(this.label3);
            this.panelUploadInfo.Controls.Add(this.labelUpgradeVersion);
            this.panelUploadInfo.Controls.Add(this.label1);
            this.panelUploadInfo.Location = new System.Drawing.Point(8, 35);
            this.panelUploadInfo.Name = "panelUploadInfo";
            this.panelUploadInfo.Size = new System.Drawing.Size(357, 49);
            this.panelUploadInfo.TabIndex = 11;
            this.panelUploadInfo.Visible = false;
            // 
            // panelUploadAction
            // 
            this.panelUploadAction.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelUploadAction.Controls.Add(this.labelNotLoaded);
            this.panelUploadAction.Controls.Add(this.labelUploadStatus);
            this.panelUploadAction.Controls.Add(this.progressBarUpload);
            this.panelUploadAction.Controls.Add(this.buttonUpload);
            this.panelUploadAction.Location = new System.Drawing.Point(8, 103);
            this.panelUploadAction.Name = "panelUploadAction";
            this.panelUploadAction.Size = new System.Drawing.Size(465, 81);
            this.panelUploadAction.TabIndex = 12;
            // 
            // labelNotLoaded
            // 
            this.labelNotLoaded.AutoSize = true;
            this.labelNotLoaded.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelNotLoaded.ForeColor = System.Drawing.Color.Red;
            this.labelNotLoaded.Location = new System.Drawing.Point(69, 26);
            this.labelNotLoaded.Name = "labelNotLoaded";
            this.labelNotLoaded.Size = new System.Drawing.Size(324, 20);
            this.labelNotLoaded.TabIndex = 13;
            this.labelNotLoaded.Text = "File not loaded - Please use [Open File]";
            this.labelNotLoaded.Visible = false;
            // 
            // UpgradeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(478, 238);
            this.Controls.Add(this.panelUploadAction);
            this.Controls.Add(this.panelUploadInfo);
            this.Controls.Add(this.labelCurrentVersion);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.buttonOpenUpgradeFile);
            this.Controls.Add(this.buttonClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpgradeForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Firmware Upgrade";
            this.Shown += new System.EventHandler(this.UpgradeForm_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UpgradeForm_FormClosing);
            this.panelUploadInfo.ResumeLayout(false);
            this.panelUploadInfo.PerformLayout();
            this.panelUploadAction.ResumeLayout(false);
            this.panelUploadAction.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.Button buttonOpenUpgradeFile;
        private System.Windows.Forms.Button buttonUpload;
        private System.Windows.Forms.ProgressBar progressBarUpload;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelUpgradeVersion;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label labelCurrentVersion;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label labelUpgradeFile;
        private System.Windows.Forms.Label labelUploadStatus;
        private System.Windows.Forms.Panel panelUploadInfo;
        private System.Windows.Forms.Panel panelUploadAction;
        private System.Windows.Forms.Label labelNotLoaded;
    }
}
