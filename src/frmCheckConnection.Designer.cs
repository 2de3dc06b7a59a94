namespace FTPManager
{
    partial class frmCheckConnection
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmCheckConnection));
            this.lblConnectionTo = new System.Windows.Forms.Label();
            this.lblConnectionResult = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.lblRemoteAddress = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.pictureBoxNoConnection = new System.Windows.Forms.PictureBox();
            this.pictureBoxDone = new System.Windows.Forms.PictureBox();
            this.pictureBoxLoader = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxNoConnection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxDone)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLoader)).BeginInit();
            this.SuspendLayout();
            // 
            // lblConnectionTo
            // 
            this.lblConnectionTo.Location = new System.Drawing.Point(12, 9);
            this.lblConnectionTo.Name = "lblConnectionTo";
            this.lblConnectionTo.Size = new System.Drawing.Size(110, 30);
            this.lblConnectionTo.TabIndex = 1;
            this.lblConnectionTo.Text = StringsResourceFile.StringsResourceFile.IDS_FTPTRANSFER_CONNECTING + " :";
            // 
            // lblConnectionResult
            // 
            this.lblConnectionResult.AutoSize = true;
            this.lblConnectionResult.Location = new System.Drawing.Point(82, 44);
            this.lblConnectionResult.MaximumSize = new System.Drawing.Size(420, 175);
            this.lblConnectionResult.Name = "lblConnectionResult";
            this.lblConnectionResult.Size = new System.Drawing.Size(0, 13);
            this.lblConnectionResult.TabIndex = 2;
            this.lblConnectionResult.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(163, 85);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 5;
            this.btnOK.Text = StringsResourceFile.StringsResourceFile.IDS_OK_BTN;
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Visible = false;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // lblRemoteAddress
            // 
            this.lblRemoteAddress.AutoSize = true;
            this.lblRemoteAddress.Location = new System.Drawing.Point(140, 9);
            this.lblRemoteAddress.Name = "lblRemoteAddress";
            this.lblRemoteAddress.Size = new System.Drawing.Size(0, 0);
            this.lblRemoteAddress.TabIndex = 6;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(163, 85);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = StringsResourceFile.StringsResourceFile.IDS_CANCEL;
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // pictureBoxNoConnection
            // 
            this.pictureBoxNoConnection.Image = global::FTPManager.Properties.Resources.no_connection;
            this.pictureBoxNoConnection.Location = new System.Drawing.Point(32, 38);
            this.pictureBoxNoConnection.Name = "pictureBoxNoConnection";
            this.pictureBoxNoConnection.Size = new System.Drawing.Size(32, 32);
            this.pictureBoxNoConnection.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBoxNoConnection.TabIndex = 4;
            this.pictureBoxNoConnection.TabStop = false;
            this.pictureBoxNoConnection.Visible = false;
            // 
            // pictureBoxDone
            // 
            this.pictureBoxDone.Image = global::FTPManager.Properties.Resources.Done;
            this.pictureBoxDone.Location = new System.Drawing.Point(32, 38);
            this.pictureBoxDone.Name = "pictureBoxDone";
            this.pictureBoxDone.Size = new System.Drawing.Size(32, 32);
            this.pictureBoxDone.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBoxDone.TabIndex = 3;
            this.pictureBoxDone.TabStop = false;
            this.pictureBoxDone.Visible = false;
            // 
            // pictureBoxLoader
            // 
            this.pictureBoxLoader.Image = global::FTPManager.Properties.Resources.loader2;
            this.pictureBoxLoader.InitialImage = global::FTPManager.Properties.Resources.loader;
            this.pictureBoxLoader.Location = new System.Drawing.Point(1, 44);
            this.pictureBoxLoader.Name = "pictureBoxLoader";
            this.pictureBoxLoader.Size = new System.Drawing.Size(392, 19);
            this.pictureBoxLoader.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBoxLoader.TabIndex = 0;
            this.pictureBoxLoader.TabStop = false;
            // 
            // frmCheckConnection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(399, 122);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblRemoteAddress);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.pictureBoxNoConnection);
            this.Controls.Add(this.pictureBoxDone);
            this.Controls.Add(this.lblConnectionResult);
            this.Controls.Add(this.lblConnectionTo);
            this.Controls.Add(this.pictureBoxLoader);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(415, 160);
            this.Name = "frmCheckConnection";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = StringsResourceFile.StringsResourceFile.IDC_TESTCONNECTION;
            this.Load += new System.EventHandler(this.frmCheckConnection_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxNoConnection)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxDone)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLoader)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox pictureBoxLoader;
        private System.Windows.Forms.Label lblConnectionTo;
        private System.Windows.Forms.Label lblConnectionResult;
        private System.Windows.Forms.PictureBox pictureBoxDone;
        private System.Windows.Forms.PictureBox pictureBoxNoConnection;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Label lblRemoteAddress;
        private System.Windows.Forms.Button btnCancel;
    }
}
