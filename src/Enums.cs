namespace FTPManager
{
    /// <summary>
    /// The action chosen by the command line switches.
    /// </summary>
    public enum ActionType
    {
        FTPCheckConnection,
        FTPUpload,
        S3Upload,
        S3CheckConnection
    }

    /// <summary>
    /// Kind of an item listed in the settings file. FTPUpload names a folder Folder and S3Upload
    /// names it Directory.
    /// </summary>
    public enum BackupItemType
    {
        File,
        Folder,
        Directory = Folder
    }

    /// <summary>
    /// The answers of the upload error dialog, as frmUploadDialog.oUploadFTP_ErrorOccuredEvent
    /// returns them.
    /// </summary>
    public enum ErrorOption
    {
        Skip_File = 1,
        Abort_Upload = 2,
        Retry = 3
    }
}
