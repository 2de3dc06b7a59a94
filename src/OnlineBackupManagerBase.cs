/*
 * Declares the abstract contract that each backup transfer manager implements: settings are read
 * from an XML file, a connection is attempted, and the transfer is then driven by start, cancel,
 * pause and resume calls. Completion, progress, remaining time and errors are reported back
 * through events. The connection-test form calls nParseSetings before bConnect on a new instance.
 */
namespace FTPManager
{
    abstract class OnlineBackupManagerBase
    {
        #region Methods

        /// <summary>
        /// The connection-test form treats a return of -99 as a settings failure.
        /// </summary>
        public abstract int nParseSetings(string sSettingsXMLFilePath, string sUserName, string sPassWord, out string sHostName);
       
        public abstract void DoAction();

        public  abstract void CancelAction();
        
        public abstract void PauseAction();
        
        public abstract void ResumeAction();
        
        /// <summary>
        /// On a false return, the connection-test form shows sErrorMessage to the user.
        /// </summary>
        public abstract bool bConnect(string sUserName, string sPassWord, out string sErrorMessage, out bool bIsConnectionError);

        #endregion Methods


        #region Events

        public delegate void ActionComplete(string sCompletedFileName, ulong fileTransmittedBytes, ulong? fileTransferSize,  int nErrorCode, string sErrorMessage);
        public abstract event ActionComplete ActionCompleteEvent;



        public delegate void ActionProgress(string localObjectName, string remoteObjectName, int nFilePercentage, int nTotalPercentage, string sTimeLeft, string sTransferRate);
        public abstract event ActionProgress ActionProgressEvent;


        public delegate void ReportTimeLeft(string TimeLeft);
        public abstract event ReportTimeLeft ReportTimeLeftEvent;

        public delegate int ErrorOcurred(int nErrorCode, string sErrorMessage, string sUploadedFileName);
        public virtual event ErrorOcurred ErrorOccuredEvent;


        #endregion Events


    }
}
