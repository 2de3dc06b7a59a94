namespace FTPManager
{
    partial class frmUploadDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmUploadDialog));
            this.progressFileUpload = new System.Windows.Forms.ProgressBar();
            this.lblFileProgressStatus = new System.Windows.Forms.Label();
            this.lblProgressStatus = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.lbTotalProgress = new System.Windows.Forms.Label();
            this.progressTotalUpload = new System.Windows.Forms.ProgressBar();
            this.lblFileProgress = new System.Windows.Forms.Label();
            this.lblTransferRate = new System.Windows.Forms.Label();
            this.lblEstimatedTime = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblEstimatedTimeStatus = new System.Windows.Forms.Label();
            this.lblTransferRateStatus = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // progressFileUpload
            // 
            this.progressFileUpload.Location = new System.Drawing.Point(12, 61);
            this.progressFileUpload.Name = "progressFileUpload";
            this.progressFileUpload.Size = new System.Drawing.Size(369, 20);
            this.progressFileUpload.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressFileUpload.TabIndex = 0;
            // 
            // lblFileProgressStatus
            // 
            this.lblFileProgressStatus.AutoSize = true;
            this.lblFileProgressStatus.Location = new System.Drawing.Point(9, 19);
            this.lblFileProgressStatus.Name = "lblFileProgressStatus";
            this.lblFileProgressStatus.Size = new System.Drawing.Size(43, 13);
            this.lblFileProgressStatus.TabIndex = 1;
            this.lblFileProgressStatus.Text = StringsResourceFile.StringsResourceFile.IDS_COL_AVAILABILITY + " :";
            // 
            // lblProgressStatus
            // 
            this.lblProgressStatus.AutoSize = true;
            this.lblProgressStatus.Location = new System.Drawing.Point(61, 61);
            this.lblProgressStatus.Name = "lblProgressStatus";
            this.lblProgressStatus.Size = new System.Drawing.Size(0, 13);
            this.lblProgressStatus.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(61, 131);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0, 13);
            this.label1.TabIndex = 5;
            // 
            // lbTotalProgress
            // 
            this.lbTotalProgress.AutoSize = true;
            this.lbTotalProgress.Location = new System.Drawing.Point(9, 105);
            this.lbTotalProgress.Name = "lbTotalProgress";
            this.lbTotalProgress.Size = new System.Drawing.Size(81, 13);
            this.lbTotalProgress.TabIndex = 4;
            this.lbTotalProgress.Text = StringsResourceFile.StringsResourceFile.IDC_STATIC_UPLOAD + " :";
            // 
            // progressTotalUpload
            // 
            this.progressTotalUpload.Location = new System.Drawing.Point(12, 121);
            this.progressTotalUpload.Name = "progressTotalUpload";
            this.progressTotalUpload.Size = new System.Drawing.Size(369, 20);
            this.progressTotalUpload.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressTotalUpload.TabIndex = 3;
            // 
            // lblFileProgress
            // 
            this.lblFileProgress.AutoSize = true;
            this.lblFileProgress.Location = new System.Drawing.Point(9, 45);
            this.lblFileProgress.Name = "lblFileProgress";
            this.lblFileProgress.Size = new System.Drawing.Size(73, 13);
            this.lblFileProgress.TabIndex = 6;
            this.lblFileProgress.Text = StringsResourceFile.StringsResourceFile.IDD_FTP_TRANSFER_DIALOGEX_IDC_EDIT_LOG + " :";
            // 
            // lblTransferRate
            // 
            this.lblTransferRate.AutoSize = true;
            this.lblTransferRate.Location = new System.Drawing.Point(12, 190);
            this.lblTransferRate.Name = "lblTransferRate";
            this.lblTransferRate.Size = new System.Drawing.Size(0, 0);
            this.lblTransferRate.TabIndex = 7;
            this.lblTransferRate.Text = StringsResourceFile.StringsResourceFile.IDC_STATIC_RATE + " :";
            // 
            // lblEstimatedTime
            // 
            this.lblEstimatedTime.AutoSize = true;
            this.lblEstimatedTime.Location = new System.Drawing.Point(12, 165);
            this.lblEstimatedTime.Name = "lblEstimatedTime";
            this.lblEstimatedTime.Size = new System.Drawing.Size(98, 13);
            this.lblEstimatedTime.TabIndex = 8;
            this.lblEstimatedTime.Text = StringsResourceFile.StringsResourceFile.IDD_FTP_TRANSFER_DIALOGEX_IDC_STATIC + " :";
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(284, 206);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(97, 23);
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = StringsResourceFile.StringsResourceFile.IDS_CANCEL_1;
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblEstimatedTimeStatus
            // 
            this.lblEstimatedTimeStatus.AutoSize = true;
            this.lblEstimatedTimeStatus.Location = new System.Drawing.Point(170, 165);
            this.lblEstimatedTimeStatus.Name = "lblEstimatedTimeStatus";
            this.lblEstimatedTimeStatus.Size = new System.Drawing.Size(0, 13);
            this.lblEstimatedTimeStatus.TabIndex = 10;
            // 
            // lblTransferRateStatus
            // 
            this.lblTransferRateStatus.AutoSize = true;
            this.lblTransferRateStatus.Location = new System.Drawing.Point(170, 190);
            this.lblTransferRateStatus.Name = "lblTransferRateStatus";
            this.lblTransferRateStatus.Size = new System.Drawing.Size(0, 13);
            this.lblTransferRateStatus.TabIndex = 11;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(281, 165);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(0, 13);
            this.label2.TabIndex = 12;
            // 
            // frmUploadDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(393, 241);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lblTransferRateStatus);
            this.Controls.Add(this.lblEstimatedTimeStatus);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblEstimatedTime);
            this.Controls.Add(this.lblTransferRate);
            this.Controls.Add(this.lblFileProgress);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lbTotalProgress);
            this.Controls.Add(this.progressTotalUpload);
            this.Controls.Add(this.lblProgressStatus);
            this.Controls.Add(this.lblFileProgressStatus);
            this.Controls.Add(this.progressFileUpload);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(409, 279);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(409, 279);
            this.Name = "frmUploadDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = StringsResourceFile.StringsResourceFile.IDD_FTP_TRANSFER_DIALOGEX_CAPTION;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmUploadDialog_FormClosing);
            this.Load += new System.EventHandler(this.frmUploadDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.ProgressBar progressFileUpload;
        private System.Windows.Forms.Label lblFileProgressStatus;
        private System.Windows.Forms.Label lblProgressStatus;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lbTotalProgress;
        private System.Windows.Forms.ProgressBar progressTotalUpload;
        private System.Windows.Forms.Label lblFileProgress;
        private System.Windows.Forms.Label lblTransferRate;
        private System.Windows.Forms.Label lblEstimatedTime;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblEstimatedTimeStatus;
        private System.Windows.Forms.Label lblTransferRateStatus;
        private System.Windows.Forms.Label label2;
    }
}
