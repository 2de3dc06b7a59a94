namespace FTPManager
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Timers;
    using System.Windows.Forms;
    using System.Threading;
    using AmazonS3;

    public partial class UploadError : Form
    {

        private System.Windows.Forms.Button btnAutoRetry;
        private System.Windows.Forms.Button btnAbort;
        private System.Windows.Forms.Label lblGenericError;
        private System.Windows.Forms.Button btnSkipFile;
        private System.Windows.Forms.Label lblInterruptedFile;
        private System.Windows.Forms.Label lblHint;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.btnAutoRetry = new System.Windows.Forms.Button();
            this.btnAbort = new System.Windows.Forms.Button();
            this.lblGenericError = new System.Windows.Forms.Label();
            this.btnSkipFile = new System.Windows.Forms.Button();
            this.lblInterruptedFile = new System.Windows.Forms.Label();
            this.lblHint = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnAutoRetry
            // 
            this.btnAutoRetry.DialogResult = System.Windows.Forms.DialogResult.Retry;
            this.btnAutoRetry.Location = new System.Drawing.Point(87, 99);
            this.btnAutoRetry.Name = "btnAutoRetry";
            this.btnAutoRetry.Size = new System.Drawing.Size(127, 23);
            this.btnAutoRetry.TabIndex = 0;
            this.btnAutoRetry.Text = StringsResourceFile.StringsResourceFile.IDS_AUTORETRY;
            this.btnAutoRetry.UseVisualStyleBackColor = true;
            this.btnAutoRetry.Click += new System.EventHandler(this.btnAutoRetry_Click);
            // 
            // btnAbort
            // 
            this.btnAbort.DialogResult = System.Windows.Forms.DialogResult.Abort;
            this.btnAbort.Location = new System.Drawing.Point(12, 99);
            this.btnAbort.Name = "btnAbort";
            this.btnAbort.Size = new System.Drawing.Size(56, 23);
            this.btnAbort.TabIndex = 0;
            this.btnAbort.Text = StringsResourceFile.StringsResourceFile.IDS_BTN_ABORT;
            this.btnAbort.UseVisualStyleBackColor = true;
            // 
            // lblGenericError
            // 
            this.lblGenericError.Location = new System.Drawing.Point(9, 9);
            this.lblGenericError.Name = "lblGenericError";
            this.lblGenericError.Size = new System.Drawing.Size(182, 17);
            this.lblGenericError.TabIndex = 1;
            this.lblGenericError.Text = StringsResourceFile.StringsResourceFile.IDS_FTPTRANSFER_GENERIC_ERROR + ":";
            this.lblGenericError.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnSkipFile
            // 
            this.btnSkipFile.DialogResult = System.Windows.Forms.DialogResult.Ignore;
            this.btnSkipFile.Location = new System.Drawing.Point(232, 99);
            this.btnSkipFile.Name = "btnSkipFile";
            this.btnSkipFile.Size = new System.Drawing.Size(66, 23);
            this.btnSkipFile.TabIndex = 2;
            this.btnSkipFile.Text = StringsResourceFile.StringsResourceFile.IDS_IGNORE;
            this.btnSkipFile.UseVisualStyleBackColor = true;
            // 
            // lblInterruptedFile
            // 
            this.lblInterruptedFile.AutoSize = true;
            this.lblInterruptedFile.Location = new System.Drawing.Point(12, 26);
            this.lblInterruptedFile.Name = "lblInterruptedFile";
            this.lblInterruptedFile.Size = new System.Drawing.Size(0, 13);
            this.lblInterruptedFile.TabIndex = 3;
            this.lblInterruptedFile.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblHint
            // 
            this.lblHint.Location = new System.Drawing.Point(9, 48);
            this.lblHint.Name = "lblHint";
            this.lblHint.Size = new System.Drawing.Size(320, 50);
            this.lblHint.TabIndex = 4;
            this.lblHint.Text = StringsResourceFile.StringsResourceFile.IDS_READFILE_INTRRUPTION1_1;
            this.lblHint.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;         
            // 
            // UploadError
            // 
            this.AcceptButton = this.btnAutoRetry;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnAbort;
            this.ClientSize = new System.Drawing.Size(330, 136);
            this.ControlBox = false;
            this.Controls.Add(this.lblHint);
            this.Controls.Add(this.lblInterruptedFile);
            this.Controls.Add(this.btnSkipFile);
            this.Controls.Add(this.lblGenericError);
            this.Controls.Add(this.btnAbort);
            this.Controls.Add(this.btnAutoRetry);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "UploadError";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = StringsResourceFile.StringsResourceFile.IDS_READFILE_INTRRUPTION1;
            this.Load += new System.EventHandler(this.UploadError_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.btnAutoRetry_Click);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components = null;

        string sFileName = string.Empty;

        System.Timers.Timer oAutoRetryTimer = new System.Timers.Timer();
        int nAutoRetryInitialValue = 120;

        public UploadError(string sInterruptedFileName, bool bShowSkipFileButton)
        {
            InitializeComponent();
            this.sFileName = sInterruptedFileName;            
            this.btnSkipFile.Enabled = bShowSkipFileButton;
        }

        private void UploadError_Load(object sender, EventArgs e)
        {
            this.lblInterruptedFile.Text = System.IO.Path.GetFileName(this.sFileName);
            
            this.btnAutoRetry.Text = StringsResourceFile.StringsResourceFile.IDS_AUTORETRY + "(" + nAutoRetryInitialValue + ")";
            oAutoRetryTimer.Interval = 1000;
            oAutoRetryTimer.Elapsed += new ElapsedEventHandler(oAutoRetryTimer_Elapsed);
            oAutoRetryTimer.Enabled = true;
        }

        void oAutoRetryTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (nAutoRetryInitialValue == 0)
            {
                this.Invoke((MethodInvoker)(() => this.DialogResult = System.Windows.Forms.DialogResult.Retry));
            }
            else
            {
                if (btnAbort.InvokeRequired)
                    btnAutoRetry.Invoke((MethodInvoker)(() => btnAutoRetry.Text = StringsResourceFile.StringsResourceFile.IDS_AUTORETRY + "(" + (nAutoRetryInitialValue -= 1) + ")"));
            }
        }

        private void btnAutoRetry_Click(object sender, EventArgs e)
        {
            oAutoRetryTimer.Enabled = false;
            oAutoRetryTimer.Dispose();
        }
    }
}
