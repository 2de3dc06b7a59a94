/*
 * Runs a one-shot connection test against either an S3 or an FTP backup target, chosen by
 * command-line flags parsed in the constructor. When the form loads, a worker thread parses the
 * settings file, attempts the connection and updates the dialog through Invoke. A settings failure
 * writes result code 2 to an XML file next to the settings file and closes the form. A failed
 * connection writes code 3 and shows the error. A successful test writes no file here.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using FTPManager.FTPHandler;
using GenieLog;
using System.Runtime.InteropServices;
using System.Xml;
using StringsResourceFile;



namespace FTPManager
{
    public partial class frmCheckConnection : Form
    {
        /// <summary>
        /// Only one of these two managers is created per run, on the worker thread, by the matching
        /// handler.
        /// </summary>
        private OnlineBackupManagerBase oUploadS3;
        private OnlineBackupManagerBase oUploadFTP;

        [DllImport("user32.dll", EntryPoint = "SetParent", SetLastError = true)]
        private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        /// <summary>
        /// Set to true just before the worker thread closes the form after a settings failure.
        /// </summary>
        private bool bFormClosedbyCode = false;
        private string sUserName = string.Empty;
        private string sPWD = string.Empty;
        private string sSettingsFilePath = string.Empty;
        private string sMessagesLogFilePath = string.Empty;
        /// <summary>
        /// Only S3CheckConnection takes the S3 path in the Load handler; every other value,
        /// including FTPUpload and S3Upload, runs the FTP check.
        /// </summary>
        private ActionType enumActionType = ActionType.FTPCheckConnection;

        /// <summary>
        /// Makes the result of -s3 depend on flag order: "-check -s3" gives S3CheckConnection,
        /// while "-s3 -check" ends as FTPCheckConnection because -check overwrites the action.
        /// </summary>
        private bool bIsActionCheckConnection = false;
        /// <summary>
        /// Holds the raw nParseSetings result, where -99 marks a settings failure.
        /// </summary>
        private int nTotalNumberOfFiles = 0;

        public frmCheckConnection(string[] args)
        {
            // Argument parsing only sets fields and touches no controls, so running it after
            // control creation is not required by the controls.
            InitializeComponent();
            vLoadCommandLineSettings(args);
        }

        #region Methods

        // S3 TestConnection
        private void vHandleS3CheckConnection()
        {
            string sHostName;
            bool bIsConnectionError;
            bool bSuccess = false;

            oUploadS3 = new S3Upload();
            string sConnectionErrorMessage = string.Empty;
            sHostName = string.Empty;

            // This runs on the worker thread, so every control access below goes through Invoke,
            // which blocks until the UI thread has run the delegate.
            nTotalNumberOfFiles = oUploadS3.nParseSetings(sSettingsFilePath, sUserName, sPWD, out sHostName);
            lblRemoteAddress.Invoke(new MethodInvoker(delegate
            {
                lblRemoteAddress.Text = StringsResourceFile.StringsResourceFile.ChckConnection_S3ConnectionLbl;
            }));

            // A settings failure skips the connection attempt entirely, records code 2 and closes
            // the form from the UI thread.
            if (nTotalNumberOfFiles == -99)
            {
                vGenerateOutputXMLFile(2, null);
                bFormClosedbyCode = true;
                this.Invoke((MethodInvoker)(() =>
                {
                    this.Close();
                }));
                return;
            }

            bIsConnectionError = false;
            bSuccess = oUploadS3.bConnect(sUserName, sPWD, out sConnectionErrorMessage, out bIsConnectionError);
            if (!bSuccess)
            {
                lblConnectionResult.Invoke(new MethodInvoker(delegate

                {
                    // Clearing MaximumSize lets the auto-sized error label grow the form. The
                    // button is then centred below it. With the 399x122 client area, a 75x23
                    // button and a 13-pixel label, it lands at x = 199 - 37 = 162 and y = 61 + 13
                    // - 11 = 63. The size limit is then locked again.
                    this.MaximumSize = new Size(0, 0);
                    lblConnectionResult.Text = StringsResourceFile.StringsResourceFile.IDS_FTP_TEST_ERR_1 +" : \n" + sConnectionErrorMessage;
                    lblConnectionResult.MaximumSize = Size;
                    btnOK.Location = new Point(this.ClientSize.Width / 2 - btnOK.Size.Width / 2, this.ClientSize.Height / 2 + lblConnectionResult.Height - btnOK.Size.Height / 2);
                    btnOK.Anchor = System.Windows.Forms.AnchorStyles.None;
                    this.MaximumSize = Size;
                    pictureBoxLoader.Visible = false;
                    pictureBoxNoConnection.Visible = true;
                    btnOK.Visible = true;
                    btnCancel.Visible = false;
                }));

                // Written after the dialog has been updated, so the user sees the error even if
                // writing the file fails.
                vGenerateOutputXMLFile(3, null);
            }
            else
            {
                lblConnectionResult.Invoke(new MethodInvoker(delegate
                {
                    lblConnectionResult.Text = StringsResourceFile.StringsResourceFile.IDS_FTP_TEST_SUCCESSFUL_1;
                    pictureBoxLoader.Visible = false;
                    pictureBoxDone.Visible = true;
                    btnOK.Visible = true;
                    btnCancel.Visible = false;
                }));
            }

        }

        // FTP TestConnection
        private void vHandleFTPCheckConnection()
        {
            string sHostName;
            bool bIsConnectionError;
            bool bSuccess = false;

            oUploadFTP = new FTPUpload();
            string sConnectionErrorMessage = string.Empty;
            sHostName = string.Empty;

            // Unlike the S3 path, which shows a fixed resource label, this shows the host name
            // returned by the settings parser.
            nTotalNumberOfFiles = oUploadFTP.nParseSetings(sSettingsFilePath, sUserName, sPWD, out sHostName);
            lblRemoteAddress.Invoke(new MethodInvoker(delegate()
            {
                lblRemoteAddress.Text = sHostName;
            }));

            if (nTotalNumberOfFiles == -99)
            {
                vGenerateOutputXMLFile(2, null);
                bFormClosedbyCode = true;
                this.Invoke((MethodInvoker)(() =>
                {
                    this.Close();
                }));
                return;
            }

            bIsConnectionError = false;
            bSuccess = oUploadFTP.bConnect(sUserName, sPWD, out sConnectionErrorMessage, out bIsConnectionError);
            if (!bSuccess)
            {
                lblConnectionResult.Invoke(new MethodInvoker(delegate

                {
                   this.MaximumSize = new Size(0, 0);
                    // Uses a different error resource string from the S3 path, and the separator
                    // has no leading space.
                    lblConnectionResult.Text = StringsResourceFile.StringsResourceFile.IDS_FTP_TEST_ERR+ ": \n" + sConnectionErrorMessage;
                    lblConnectionResult.MaximumSize = Size;
                    btnOK.Location = new Point(this.ClientSize.Width / 2 - btnOK.Size.Width / 2, this.ClientSize.Height / 2 + lblConnectionResult.Height - btnOK.Size.Height / 2);
                    btnOK.Anchor = System.Windows.Forms.AnchorStyles.None;                    
                    this.MaximumSize = Size;
                    pictureBoxLoader.Visible = false;
                    pictureBoxNoConnection.Visible = true;
                    btnOK.Visible = true;
                    btnCancel.Visible = false;
                }));

                vGenerateOutputXMLFile(3, null);
            }
            else
            {
                lblConnectionResult.Invoke(new MethodInvoker(delegate
                {
                    lblConnectionResult.Text = StringsResourceFile.StringsResourceFile.IDS_FTP_TEST_SUCCESSFUL;
                    pictureBoxLoader.Visible = false;
                    pictureBoxDone.Visible = true;
                    btnOK.Visible = true;
                    btnCancel.Visible = false;
                }));
            }
           
        }


        // Write only XML
        private void vGenerateOutputXMLFile(int nResultCode, Dictionary<string,int> DicSkippedFiles)
        {
            // For example, "job.xml" produces "job.xml.output" in the same folder.
            string sXMLOutputFileName = sSettingsFilePath + ".output";
            try
            {
                XmlDocument doc = new XmlDocument();
                XmlDeclaration decl = doc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
                doc.AppendChild(decl);

                XmlElement root = doc.CreateElement("root");

                XmlElement result = doc.CreateElement("result");
                result.InnerText = nResultCode.ToString();

                Program.ologger.LogToFile("FTPUpload --- vGenerateOutputXMLFile Operation Result  ::: " + nResultCode.ToString(), LogActionStatus.SUCCESS, LogActionType.INFORMATION);

                XmlElement skippedFiles = null;

                // The skipped element is added only for a non-null, non-empty dictionary. Only its
                // keys are written, and the int values are ignored. Both calls in this form pass
                // null.
                if ((DicSkippedFiles != null && DicSkippedFiles.Count > 0))
                {
                    skippedFiles = doc.CreateElement("skipped");
                    
                    foreach (string sSkippedFile in DicSkippedFiles.Keys)
                    {
                        XmlElement file = doc.CreateElement("file");
                        file.InnerText = sSkippedFile;

                        skippedFiles.AppendChild(file);
                        Program.ologger.LogToFile("FTPUpload --- vGenerateOutputXMLFile Adding Skipped File  ::: " + sSkippedFile, LogActionStatus.SUCCESS, LogActionType.INFORMATION);

                    }
                }



                root.AppendChild(result);

                if (skippedFiles != null)
                    root.AppendChild(skippedFiles);

                // The declaration is appended before root, so it leads the document.
                doc.AppendChild(root);

                // InnerXml gives the declaration and root without indentation. WriteAllText
                // replaces any existing file and writes UTF-8 without a byte order mark.
                File.WriteAllText(sXMLOutputFileName, doc.InnerXml);
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the caller goes on as if the file had been written.
                Program.ologger.LogToFile("FTPManager ---vGenerateOutputXMLFile ... Error Message " + ex.Message, LogActionStatus.SUCCESS, LogActionType.ERROR);
            }
        }


        /// <summary>
        /// Flags that take a value read the next argument through ++i. A value flag given as the
        /// last argument throws IndexOutOfRangeException inside the constructor. Unrecognised
        /// arguments are ignored.
        /// </summary>
        private void vLoadCommandLineSettings(string[] args)
        {
           
            for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "-u":
                            sUserName = args[++i];
                            break;

                        case "-p":
                            sPWD = args[++i];
                            break;

                         case "-L":
                            sMessagesLogFilePath = args[++i];
                            break;

                        case "-a":
                            sSettingsFilePath = args[++i];
                            break;

                        // The Load handler treats FTPUpload like an FTP connection check.
                        case "-tu":
                            enumActionType = ActionType.FTPUpload;
                            break;

                        case "-check":
                            bIsActionCheckConnection = true;
                            enumActionType = ActionType.FTPCheckConnection;
                            break;

                        case "-s3":
                            if (!bIsActionCheckConnection)
                            { enumActionType = ActionType.S3Upload; }
                            else
                                enumActionType = ActionType.S3CheckConnection;

                            break;

                        default:                            
                            break;
                    }
                }
        }
       

        #endregion Methods 
        private void frmCheckConnection_Load(object sender, EventArgs e)
        {
   
            // Locks the dialog at its initial size. The failure branches lift this limit briefly
            // to fit the error text.
            this.MaximumSize = this.Size;

            // The check runs off the UI thread so the dialog stays responsive. A new Thread is a
            // foreground thread by default, so it keeps the process alive until it finishes.
            if (enumActionType == ActionType.S3CheckConnection)
                new Thread(() => { vHandleS3CheckConnection(); }).Start();
            else
                new Thread(() => { vHandleFTPCheckConnection(); }).Start();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            Close();
            
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Ends the whole process immediately with exit code 0, including any running check
            // thread, so no output file is written by the check.
            Environment.Exit(0);
        }
}
}
