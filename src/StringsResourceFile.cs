/*
 * Holds the fixed texts that the FTP and Amazon S3 windows and the S3 upload show: captions,
 * labels, button texts and error messages. Most constants ending in _1 hold the Amazon S3 wording
 * of the FTP text with the same base name. IDS_CANCEL_1, though, repeats IDS_CANCEL, and
 * IDS_READFILE_INTRRUPTION1_1 is the advice that goes with the IDS_READFILE_INTRRUPTION1 heading.
 * The namespace and the class share one name, so code outside the namespace writes
 * StringsResourceFile.StringsResourceFile.Name. Because these are const, C# copies each value into
 * every assembly that uses it when that assembly is compiled. Changing a text therefore needs
 * those callers rebuilt.
 */
namespace StringsResourceFile
{
    /// <summary>
    /// The texts that the windows and the S3 upload show.
    /// </summary>
    public static class StringsResourceFile
    {
        public const string ChckConnection_S3ConnectionLbl = "Amazon S3";
        public const string IDC_STATIC_RATE = "Transfer rate";
        public const string IDC_STATIC_UPLOAD = "Total progress";
        public const string IDC_TESTCONNECTION = "Test Connection";
        public const string IDD_DLG_FTP_RETRY_DIALOGEX_CAPTION = "FTP Transfer";
        public const string IDD_DLG_FTP_RETRY_DIALOGEX_CAPTION_1 = "Amazon S3 Transfer";
        public const string IDD_FTP_CHECKCON_DIALOG_CAPTION = "Connecting to the server";
        public const string IDD_FTP_TRANSFER_DIALOGEX_CAPTION = "FTP Upload";
        public const string IDD_FTP_TRANSFER_DIALOGEX_CAPTION_1 = "Amazon S3 Upload";
        public const string IDD_FTP_TRANSFER_DIALOGEX_IDC_EDIT_LOG = "File progress";
        public const string IDD_FTP_TRANSFER_DIALOGEX_IDC_STATIC = "Estimated time left";
        public const string IDS_AUTORETRY = "Auto Retry";
        public const string IDS_BTN_ABORT = "Abort";
        public const string IDS_CANCEL = "Cancel";
        /// <summary>
        /// The same text as IDS_CANCEL. Both names are kept so that either can be referenced, and a
        /// caller can change one without the other.
        /// </summary>
        public const string IDS_CANCEL_1 = "Cancel";
        public const string IDS_COL_AVAILABILITY = "Status";
        public const string IDS_FTPTRANSFER_CONNECTING = "Connecting to";
        public const string IDS_FTPTRANSFER_ERROR_WRITEFILE = "An error occurred while uploading";
        public const string IDS_FTPTRANSFER_FAIL_CONNECT_SERVER = "Failed to connect to the FTP server.";
        public const string IDS_FTPTRANSFER_FAIL_CONNECT_SERVER_1 = "Failed to connect to Amazon S3.";
        public const string IDS_FTPTRANSFER_GENERIC_ERROR = "The upload of this file failed";
        public const string IDS_FTP_TEST_ERR = "Connection to the FTP server failed";
        public const string IDS_FTP_TEST_ERR_1 = "Connection to Amazon S3 failed";
        public const string IDS_FTP_TEST_SUCCESSFUL = "Connected to the FTP server successfully.";
        public const string IDS_FTP_TEST_SUCCESSFUL_1 = "Connected to Amazon S3 successfully.";
        public const string IDS_IGNORE = "Skip";
        public const string IDS_OK_BTN = "OK";
        /// <summary>
        /// The short heading of the interrupted-upload message, paired with the longer advice in
        /// the next constant.
        /// </summary>
        public const string IDS_READFILE_INTRRUPTION1 = "Upload interrupted";
        /// <summary>
        /// Its three choices match ErrorOption's Retry, Skip_File and Abort_Upload, and the
        /// IDS_AUTORETRY, IDS_IGNORE and IDS_BTN_ABORT button texts.
        /// </summary>
        public const string IDS_READFILE_INTRRUPTION1_1 = "Check the connection and the file, then retry, skip this file or abort the upload.";
        public const string IDS_UPLOADING_FILE = "Uploading";
        public const string UploadDialog_ErrorWhileUploadingMsgBox_Caption = "Upload Error";
    }
}
