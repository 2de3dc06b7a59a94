/*
 * Runs an FTP or S3 upload, or only a connection check, as chosen by command-line flags, shows its
 * progress, and writes the outcome as XML next to the settings file before the app ends. The
 * constructor reads the arguments. Load starts a worker thread that parses settings, connects with
 * retries, and then starts the transfer on a further thread. The uploader raises its progress,
 * completion and error events off the UI thread, so every control change goes through Invoke.
 * Result codes are 0 for done, 1 for done with skipped files, 2 for bad settings, 3 for a failed
 * or abandoned connection, and 4 for a cancel or a transfer error.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using StringsResourceFile;


namespace FTPManager
{
    public partial class frmUploadDialog : Form
    {
        private string sUserName = string.Empty;
        private string sPWD = string.Empty;
        private string sSettingsFilePath = string.Empty;
        private string sMessagesLogFilePath = string.Empty;

        /// <summary>
        /// Stays FTPCheckConnection unless a flag changes it, so an empty argument list gives an
        /// FTP connection check.
        /// </summary>
        private ActionType enumActionType = ActionType.FTPCheckConnection;
        /// <summary>
        /// Starts as the count returned by nParseSetings, or -99 when parsing failed. Each
        /// completion event lowers it by one, and the app finishes when it reaches zero.
        /// </summary>
        private int nTotalNumberOfFiles = 0;
        /// <summary>
        /// Time of the last progress repaint. Starting at tick zero lets the first progress event
        /// through the 500 ms throttle.
        /// </summary>
        private DateTime dtiLastModified = new DateTime(0);
        private OnlineBackupManagerBase oUploadS3;
        private OnlineBackupManagerBase oUploadFTP;

        /// <summary>
        /// Set before every close the code starts itself, so FormClosing neither writes result 4
        /// over the code already written nor ends the process early.
        /// </summary>
        private bool bFormClosedbyCode = false;

        /// <summary>
        /// Maps each finished file name to the error code from its completion event. Entries with
        /// -99 are reported as skipped.
        /// </summary>
        private Dictionary<string,int> dicFiles = new Dictionary<string,int>();

        /// <summary>
        /// Records that "-check" came before "-s3", which then turns the S3 action into a
        /// connection check.
        /// </summary>
        private bool bIsActionCheckConnection = false;

        /// <summary>
        /// Read by the error handler when it builds the retry dialog. It is set to false only while
        /// a failed connection is being retried, so the skip choice is hidden then.
        /// </summary>
        private bool bShowSkipFileButton = true;
        

        public frmUploadDialog(string [] args)
        {
            InitializeComponent();
            // Must run before Load, which reads enumActionType to pick the worker.
            vLoadCommandLineSettings(args);
        }

        private void frmUploadDialog_Load(object sender, EventArgs e)
        {
            // Each action runs on its own thread so the dialog keeps painting. The worker's Invoke
            // calls then block it while the UI thread runs them.
            switch (enumActionType)
            {
                case ActionType.FTPUpload:
                    new Thread(() =>vHandleFTPRemoteBackup(true)).Start();
                    break;
                case ActionType.FTPCheckConnection:
                    new Thread(() => vHandleFTPRemoteBackup(false)).Start();
                    break;
                case ActionType.S3Upload:
                    new Thread(() => vHandleS3RemoteBackup(true)).Start();
                    break;
                case ActionType.S3CheckConnection:
                    new Thread(() => vHandleS3RemoteBackup(false)).Start();
                    break;
            }

        }

        private void vHandleS3RemoteBackup(bool bUpload)
        {
            // The S3 path replaces the designer caption. The FTP path keeps it.
            this.Invoke((MethodInvoker)(() =>
            {
                this.Text = StringsResourceFile.StringsResourceFile.IDD_FTP_TRANSFER_DIALOGEX_CAPTION_1;
            }));

            lblFileProgressStatus.Invoke((MethodInvoker)(() =>
            {
                lblFileProgressStatus.Text = StringsResourceFile.StringsResourceFile.IDD_FTP_CHECKCON_DIALOG_CAPTION;
            }));


            oUploadS3 = new FTPManager.FTPHandler.S3Upload();
            // S3 reports through the same handlers as FTP, so the skip tracking, result file and
            // exit behave the same for both.
            oUploadS3.ActionCompleteEvent += new OnlineBackupManagerBase.ActionComplete(oUploadFTP_ActionCompleteEvent);
            oUploadS3.ActionProgressEvent += new OnlineBackupManagerBase.ActionProgress(oUploadFTP_ActionProgressEvent);
            oUploadS3.ErrorOccuredEvent += new OnlineBackupManagerBase.ErrorOcurred(oUploadFTP_ErrorOccuredEvent);

            string sConnectionErrorMessage = string.Empty;

            string sHostName = string.Empty;

            nTotalNumberOfFiles = oUploadS3.nParseSetings(sSettingsFilePath, sUserName, sPWD, out sHostName);
            // -99 from nParseSetings means the settings could not be used. Result 2 is written and
            // nothing connects.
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

            while (true)
            {
                bool bIsConnectionError = false;
                // bIsConnectionError tells apart a failure worth retrying (true) from one that
                // ends the run with a message box and result 3 (false).
                bool bConnected = oUploadS3.bConnect(sUserName, sPWD, out sConnectionErrorMessage, out bIsConnectionError);
                if (!bConnected)
                {
                    if (!bIsConnectionError)
                    {
                        bShowSkipFileButton = true;
                        this.Invoke((MethodInvoker)(() =>
                        {
                            System.Windows.Forms.MessageBox.Show(StringsResourceFile.StringsResourceFile.IDS_FTPTRANSFER_FAIL_CONNECT_SERVER_1 + " \n" + sConnectionErrorMessage, StringsResourceFile.StringsResourceFile.IDD_DLG_FTP_RETRY_DIALOGEX_CAPTION_1);
                        }));
                        vGenerateOutputXMLFile(3, null);
                        bFormClosedbyCode = true;
                        this.Invoke((MethodInvoker)(() =>
                        {
                            this.Close();
                        }));
                        return;
                    }
                    else
                    {
                        bShowSkipFileButton = false;
                        // Code 1 opens the retry dialog without a skip button. 3 retries; 2, or
                        // a dialog closed without an answer, aborts with result 3.
                        int nResponse = oUploadFTP_ErrorOccuredEvent(1, sConnectionErrorMessage, "Connection Error");
                        if (nResponse != (int)ErrorOption.Retry)
                        {
                            vGenerateOutputXMLFile(3, null);
                            bFormClosedbyCode = true;
                            this.Invoke((MethodInvoker)(() =>
                            {
                                this.Close();
                            }));
                            return;
                        }
                        else
                        {
                            // Waits two seconds before reconnecting. Each retry shows the dialog
                            // again, so this loop ends only on a connection or a non-retry answer.
                            Thread.Sleep(2000);
                            continue;
                        }
                    }
                }

                // Restores the skip button for errors raised during the transfer itself.
                bShowSkipFileButton = true;

                // DoAction runs on a separate thread, so this worker returns at once. All later
                // progress comes through the event handlers.
                new Thread(() => { oUploadS3.DoAction(); }).Start();

                break;
            }
        }

        private void vHandleFTPRemoteBackup(bool bUpload)
        {

            // Unlike the S3 path, the window caption is left as set in the designer.
            lblFileProgressStatus.Invoke((MethodInvoker)(() =>
            {
                lblFileProgressStatus.Text = StringsResourceFile.StringsResourceFile.IDD_FTP_CHECKCON_DIALOG_CAPTION;
            }));

            oUploadFTP = new FTPManager.FTPHandler.FTPUpload();
            oUploadFTP.ActionCompleteEvent += new OnlineBackupManagerBase.ActionComplete(oUploadFTP_ActionCompleteEvent);
            oUploadFTP.ActionProgressEvent += new OnlineBackupManagerBase.ActionProgress(oUploadFTP_ActionProgressEvent);
            oUploadFTP.ErrorOccuredEvent += new OnlineBackupManagerBase.ErrorOcurred(oUploadFTP_ErrorOccuredEvent);

            string sConnectionErrorMessage = string.Empty;

            string sHostName = string.Empty;

            // Same settings and retry flow as the S3 handler, on the FTP uploader.
            nTotalNumberOfFiles = oUploadFTP.nParseSetings(sSettingsFilePath, sUserName, sPWD, out sHostName);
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
            

            while (true)
            {
                bool bIsConnectionError = false;
                bool bConnected = oUploadFTP.bConnect(sUserName, sPWD, out sConnectionErrorMessage, out bIsConnectionError);
                if (!bConnected)
                {
                    if (!bIsConnectionError)
                    {
                        bShowSkipFileButton = true;
                        this.Invoke((MethodInvoker)(() =>
                        {
                            System.Windows.Forms.MessageBox.Show(StringsResourceFile.StringsResourceFile.IDS_FTPTRANSFER_FAIL_CONNECT_SERVER + " \n" + sConnectionErrorMessage, StringsResourceFile.StringsResourceFile.IDD_DLG_FTP_RETRY_DIALOGEX_CAPTION);
                        }));
                        vGenerateOutputXMLFile(3, null);
                        bFormClosedbyCode = true;
                        this.Invoke((MethodInvoker)(() =>
                        {
                            this.Close();
                        }));
                        return;
                    }
                    else
                    {
                        bShowSkipFileButton = false;
                        // Shows the retry dialog with the skip button hidden, because
                        // bShowSkipFileButton was just cleared.
                        int nResponse = oUploadFTP_ErrorOccuredEvent(1, sConnectionErrorMessage, "Connection Error");
                        if (nResponse != (int)ErrorOption.Retry)
                        {
                            vGenerateOutputXMLFile(3, null);
                            bFormClosedbyCode = true;
                            this.Invoke((MethodInvoker)(() =>
                            {
                                this.Close();
                            }));
                            return;
                        }
                        else
                        {
                            Thread.Sleep(2000);
                            continue;
                        }
                    }
                }
                
                bShowSkipFileButton = true;
                
                new Thread(() => { oUploadFTP.DoAction(); }).Start();

                break;
            }
        }

        private void vLoadCommandLineSettings(string [] args)
        {

            // Value flags read the next argument and advance i past it, so a value equal to a flag
            // name is not parsed as a flag. Later flags override earlier ones. With "-check -s3"
            // the action is S3CheckConnection, with "-s3 -check" it is FTPCheckConnection, and
            // with "-s3 -tu" it is FTPUpload.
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
                    case "-tu":
                        enumActionType = ActionType.FTPUpload;
                        break;
                    case "-check":
                        bIsActionCheckConnection = true;
                        enumActionType = ActionType.FTPCheckConnection;
                        break;
                    // Depends on argument order: only a "-check" seen earlier turns this into an
                    // S3 check.
                    case "-s3":
                        if (!bIsActionCheckConnection)
                        {
                            enumActionType = ActionType.S3Upload;
                            break;
                        }
                        else
                        {
                            enumActionType = ActionType.S3CheckConnection;
                            break;
                        }
                    default:
                        break;
                }
            }
        }

        

        /// <summary>
        /// Called by the uploader threads and by the connect loops. Code 1 asks the user and
        /// returns an ErrorOption as an int. Any other code ends the process with result 4.
        /// </summary>
        private int oUploadFTP_ErrorOccuredEvent(int nErrorCode, string sErrorMessage, string sUploadedFileName)
        {
            


            Program.ologger.LogToFile("FTPManager ---oUploadFTP_ErrorOccuredEvent ... Error Message " + sErrorMessage, GenieLog.LogActionStatus.WARNING, GenieLog.LogActionType.FILE);

            if (nErrorCode == 1)
            {
                // Built on the calling thread but shown modally through Invoke, so this method
                // waits until the user closes it before reading DialogResult.
                UploadError formUploadError = new UploadError(sUploadedFileName,bShowSkipFileButton);
                this.Invoke((MethodInvoker)(() =>
                {
                    formUploadError.ShowDialog();
                }));
                // A DialogResult other than Abort, Ignore or Retry falls through and returns 0.
                if (formUploadError.DialogResult == DialogResult.Abort)
                {
                    return (int)ErrorOption.Abort_Upload;
                }
                else if (formUploadError.DialogResult == DialogResult.Ignore)
                {
                    return (int)ErrorOption.Skip_File;
                }
                else if (formUploadError.DialogResult == DialogResult.Retry)
                {
                    return (int)ErrorOption.Retry;
                }
            }
            else
            {
                this.Invoke((MethodInvoker)(() =>
                {
                    // A cancel by the user reaches here as this exact message. It is not shown as
                    // an error, but result 4 is still written.
                    if (sErrorMessage != "Aborted Operation (User Cancelation)")
                        System.Windows.Forms.MessageBox.Show(StringsResourceFile.StringsResourceFile.IDS_FTPTRANSFER_ERROR_WRITEFILE + " : \n" + sErrorMessage, StringsResourceFile.StringsResourceFile.UploadDialog_ErrorWhileUploadingMsgBox_Caption);
                }));
                vGenerateOutputXMLFile(4, null);
                // Ends the whole process at once, including the transfer thread, so this result is
                // the final one.
                Environment.Exit(0);
            }
            return 0;
        }

        private void oUploadFTP_ActionProgressEvent(string localObjectName, string remoteObjectName, int nPercentage, int nTotalPercentage, string sTimeLeft, string sTransferRate)
        {
            // Drops events that come within 500 ms of the last one shown. Events at 0 ms, 300 ms
            // and 600 ms repaint only at 0 and 600, so a final 100% event can be dropped.
            if ((DateTime.Now - dtiLastModified) < new TimeSpan(0, 0, 0, 0, 500)) return;
            dtiLastModified = DateTime.Now;

            progressFileUpload.Invoke((MethodInvoker)(() =>
            {
                progressFileUpload.Value = nPercentage;
                lblFileProgressStatus.Text = StringsResourceFile.StringsResourceFile.IDS_UPLOADING_FILE + " : " + Path.GetFileName(localObjectName);
                // A rate of "0" leaves the last time-left and rate text in place instead of
                // blanking them.
                if (sTransferRate != "0")
                {
                    lblEstimatedTimeStatus.Text = sTimeLeft;
                    lblTransferRateStatus.Text = sTransferRate;
                }
                // At 0% the bar becomes a marquee to show activity before any bytes are counted,
                // and it turns back to continuous once a percentage arrives.
                if (nPercentage == 0) progressFileUpload.Style = ProgressBarStyle.Marquee; else progressFileUpload.Style = ProgressBarStyle.Continuous;
            }));

            progressTotalUpload.Invoke((MethodInvoker)(() =>
            {
                progressTotalUpload.Value = nTotalPercentage;
                if (nTotalPercentage == 0) progressTotalUpload.Style = ProgressBarStyle.Marquee; else progressTotalUpload.Style = ProgressBarStyle.Continuous;
            }));
        }

        /// <summary>
        /// Runs once per finished file on the uploader's thread and touches only plain fields, not
        /// controls.
        /// </summary>
        private void oUploadFTP_ActionCompleteEvent(string sCompletedFileName, UInt64 fileTransmittedBytes, Nullable<UInt64> fileTransferSize, int nErrorCode, string sErrorMessage)
        {
            // Each file name can be recorded once. Dictionary.Add throws on a repeated key.
            dicFiles.Add(sCompletedFileName, nErrorCode);

            nTotalNumberOfFiles--;
            // Only the event that brings the count down to zero writes the final result and exits.
            if (nTotalNumberOfFiles == 0)
            {
                    Dictionary<string, int> DicSkippedFiles = new Dictionary<string, int>();
                    int nReturnValue = 0;
                    foreach (string sKey in dicFiles.Keys)
                    {

                        if (dicFiles[sKey] == -99)
                        {
                            DicSkippedFiles.Add(sKey, dicFiles[sKey]);
                        }
                    }
                    // Any skipped file makes the result 1. For example, three files with one at
                    // -99 give result 1 with one file listed.
                    if (DicSkippedFiles.Count > 0)
                        nReturnValue = 1;

                    bFormClosedbyCode = true;
                    vGenerateOutputXMLFile(nReturnValue, DicSkippedFiles);
                    Environment.Exit(0);
            }
        }

        

        /// <summary>
        /// Writes settings path plus ".output", for example "job.xml" gives "job.xml.output". The
        /// root holds skipped (a count, then one file element per skipped name), then result, then
        /// logs with one empty log element. A null dictionary counts as zero skipped.
        /// </summary>
        private void vGenerateOutputXMLFile(int  nResultCode, Dictionary<string, int> DicSkippedFiles)
        {
            string sOutputFilePath = sSettingsFilePath + ".output";
            try
            {
                XmlDocument XmlDoc = new XmlDocument();
                XmlDeclaration dcl = XmlDoc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
                XmlDoc.AppendChild(dcl);

                //Root
                XmlElement ElmtRoot = XmlDoc.CreateElement("root");

                //Operation Result
                XmlElement ElmtOperationResult = XmlDoc.CreateElement("result");
                // The code always goes out as plain decimal text, for example "3".
                ElmtOperationResult.InnerText = nResultCode.ToString();
                Program.ologger.LogToFile("FTPUpload --- vGenerateOutputXMLFile Operation Result  ::: " + nResultCode.ToString(), GenieLog.LogActionStatus.WARNING, GenieLog.LogActionType.PROCESS);

                XmlElement ElmtSkippedFiles = XmlDoc.CreateElement("skipped");

                XmlElement ElmtCountSkippedFiles = XmlDoc.CreateElement("count");
                ElmtCountSkippedFiles.InnerText = (DicSkippedFiles == null ? "0" : DicSkippedFiles.Count.ToString());
                ElmtSkippedFiles.AppendChild(ElmtCountSkippedFiles);

                if (DicSkippedFiles != null && DicSkippedFiles.Count > 0)
                {
                    foreach (string sFileName in DicSkippedFiles.Keys)
                    {
                        XmlElement ElmtSkippedFile = XmlDoc.CreateElement("file");
                        ElmtSkippedFile.InnerText = sFileName;
                        ElmtSkippedFiles.AppendChild(ElmtSkippedFile);
                        Program.ologger.LogToFile("FTPUpload --- vGenerateOutputXMLFile Adding Skipped File  ::: " + sFileName, GenieLog.LogActionStatus.WARNING, GenieLog.LogActionType.PROCESS);
                    }
                }
                if (ElmtSkippedFiles != null)
                    ElmtRoot.AppendChild(ElmtSkippedFiles);

                //Logs
                ElmtRoot.AppendChild(ElmtOperationResult);
                XmlElement ElmtLogs = XmlDoc.CreateElement("logs");
                ElmtRoot.AppendChild(ElmtLogs);

                //Each log message
                XmlElement ElmtLog = XmlDoc.CreateElement("log");
                ElmtLog.InnerText = string.Empty;
                ElmtLogs.AppendChild(ElmtLog);

                XmlDoc.AppendChild(ElmtRoot);

                // InnerXml includes the declaration, and WriteAllText replaces any earlier output
                // file, so only the last call's result remains.
                System.IO.File.WriteAllText(sOutputFilePath,XmlDoc.InnerXml); 
            }
            catch (Exception exc)
            {
                // Write failures are logged and swallowed, so callers go on to close or exit with
                // no result file.
                Program.ologger.LogToFile("FTPManager ---vGenerateOutputXMLFile ... Error Message " + exc.Message, GenieLog.LogActionStatus.WARNING, GenieLog.LogActionType.FILE);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {

            // Both uploaders are cancelled because only one of them is set for a given run.
            if (oUploadFTP != null) oUploadFTP.CancelAction();
            if (oUploadS3 != null) oUploadS3.CancelAction();
            // Cancel always reports result 4 and ends the process without waiting for the uploader
            // threads.
            vGenerateOutputXMLFile(4, null);
            Environment.Exit(0);
        }

        private void frmUploadDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if(oUploadFTP != null) oUploadFTP.CancelAction();
            if(oUploadS3 != null) oUploadS3.CancelAction();
            // A close started by the user, such as the title-bar button, counts as a cancel. A
            // close started by code keeps the result already written.
            if (!bFormClosedbyCode)
            {
                vGenerateOutputXMLFile(4, null);
                // Ends at once as Cancel does: on the way out Mono aborts the transfer thread, whose
                // error path would replace this result.
                Environment.Exit(0);
            }
            // Mono raises FormClosing again from Application.Exit; unhooked first so it runs once.
            this.FormClosing -= this.frmUploadDialog_FormClosing;
            Application.Exit();
        }
    }
}
