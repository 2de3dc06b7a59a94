/*
 * Uploads a list of local files to an Amazon S3 bucket on a BackgroundWorker, and reports
 * progress, time left, transfer rate, errors and completion through the base class events. The
 * caller must run nParseSetings first, because it reads the bucket, initial directory, SSL, RRD,
 * server AES and speed limit settings and the source-to-destination map from XML, and sums the
 * file sizes. Then bConnect builds the AmazonManager from those settings, and then DoAction starts
 * the worker. The worker takes each file in turn and gets an AmazonUploader for it. On I/O, web or
 * socket errors it asks the error event whether to skip, abort or retry by resuming. Progress
 * callbacks update shared byte counters and a static stopwatch, sleep if a speed limit is set, and
 * pass a ProgressInfo through ReportProgress to ActionProgressEvent.
 */
namespace FTPManager.FTPHandler
{
    using AmazonS3;
    using FTPS.Client;
    using GenieLog;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.ComponentModel;
    using StringsResourceFile;
    using System.Xml;
    using System.Diagnostics;

    class S3Upload : OnlineBackupManagerBase
    {
        /// <summary>
        /// Static, so every S3Upload instance shares it. It is restarted when a progress callback
        /// reports exactly 8192 bytes transferred, and stopped on completion; the speed calculation
        /// divides by its elapsed time.
        /// </summary>
        private static Stopwatch watch = new Stopwatch();

        /// <summary>
        /// Set only when the user picks Abort in vDoWork; RunWorkerCompleted reads it to raise the
        /// cancellation error.
        /// </summary>
        private bool bAbortedByUser = false;
        public string _sUserName = string.Empty;
        public string _sPassWord = string.Empty;
        /// <summary>
        /// Speed limit in bytes per second, taken from the "speedlimit" element as a KB value times
        /// 1024; 0 means no throttling.
        /// </summary>
        int nThrottleSpeed = 0;

        #region Events

        public override event ActionComplete ActionCompleteEvent;

        public override event ActionProgress ActionProgressEvent;

        public override event ErrorOcurred ErrorOccuredEvent;

        public override event ReportTimeLeft ReportTimeLeftEvent;

        #endregion

        #region Class Variables
        /// <summary>
        /// Sum of the sizes of all source files, used as the denominator for overall progress and
        /// the time-left estimate.
        /// </summary>
        Int64 lTotalSizes = 0;
        /// <summary>
        /// Bytes sent across all files so far, grown by the per-callback difference from
        /// lLastTransferred.
        /// </summary>
        Int64 lTotalTransmitted = 0;
        int nTotalProgress = 0;
        /// <summary>
        /// Transferred count of the last progress callback for the current file. It is reset to 0
        /// on completion so the next file's deltas start from zero.
        /// </summary>
        Int64 lLastTransferred = 0;

        /// <summary>
        /// Keyed by local source path; the value is the remote key under sInitialDir. Keys are
        /// enumerated in vDoWork and in the size sum.
        /// </summary>
        Dictionary<string, string> DicFilesTobeUploaded = new Dictionary<string, string>();
        /// <summary>
        /// Same keys as DicFilesTobeUploaded; only File entries are uploaded, and Directory entries
        /// are reported as failed.
        /// </summary>
        Dictionary<string, BackupItemType> DicFilesTobeUploadedTypes = new Dictionary<string, BackupItemType>();

        AmazonManager oAmazonManager;
        /// <summary>
        /// Holds the uploader of the file vDoWork is working on; CancelAction acts on it.
        /// </summary>
        AmazonUploader oFileUploader;

        string sInitialDir;
        string sBucketName;
        bool bUseSSL;
        bool bRRD;
        bool bAES;

        #endregion

        #region Constructor

        public S3Upload(): base()
        {
        }

        #endregion

        #region Connect
        /// <summary>
        /// Method to connect to Amazon 
        /// </summary>
        /// <param name="sAccessKey">Amazon Access Key</param>
        /// <param name="sSecretKey">Amazon Secret Key</param>
        /// <param name="sErrorMessage">Error for out parameter</param>
        /// <param name="bIsConnectionError">Error for out parameter</param>
        /// <returns>true if connection is success full else false</returns>
        public override bool bConnect(string sAccessKey, string sSecretKey, out string sErrorMessage, out bool bIsConnectionError)
        {
            // Connecting here only builds an AmazonManager. It uses sBucketName and bUseSSL, so
            // nParseSetings must have run first, or the bucket is null and SSL is off.
            try
            {
                Program.ologger.LogToFile("S3Upload --- bConnect sAccessKey ::: " + sAccessKey, LogActionStatus.Information, LogActionType.Insert);
                Program.ologger.LogToFile("S3Upload --- bConnect sSecretKey ::: " + (string.IsNullOrEmpty(sSecretKey) ? string.Empty : "********"), LogActionStatus.Information, LogActionType.Insert);

                oAmazonManager = new AmazonManager(sAccessKey,sSecretKey, sBucketName, bUseSSL);

                sErrorMessage = string.Empty;
                bIsConnectionError = false;

                return true;

            }
            catch (SocketException soEx)
            {
                Program.ologger.LogToFile("S3Upload--- bConnect  Ex Message :::  " + soEx.Message, LogActionStatus.Information, LogActionType.Error);
                bIsConnectionError = true;
                sErrorMessage = soEx.Message;
                return false;
            }
            catch (WebException webEx)
            {
                Program.ologger.LogToFile("S3Upload--- bConnect  Ex Message :::  " + webEx.Message, LogActionStatus.Information, LogActionType.Error);
                bIsConnectionError = true;
                sErrorMessage = webEx.Message;
                return false;
            }
            catch (IOException ioEx)
            {
                Program.ologger.LogToFile("S3Upload--- bConnect  Ex Message :::  " + ioEx.Message, LogActionStatus.Information, LogActionType.Error);
                bIsConnectionError = true;
                sErrorMessage = ioEx.Message;
                return false;
            }
            catch (Exception ex)
            {
                Program.ologger.LogToFile("S3Upload--- bConnect  Ex Message :::  " + ex.Message, LogActionStatus.Information, LogActionType.Error);
                // Unlike the socket, web and I/O cases, any other exception is not reported as a
                // connection error.
                bIsConnectionError = false;
                sErrorMessage = ex.Message;
                return false;
            }
        }
        #endregion

        #region Parse Settings
        /// <summary>
        /// Method parses the XML recived from the backup application
        /// and create list of files to be uploaded
        /// </summary>
        /// <param name="sSettingsXMLFilePath">XML containing list of files and other informations</param>
        /// <param name="sUserName">Any user name for connection other than Access Key</param>
        /// <param name="sPassWord">Any password for connection other than Secret Key</param>
        /// <param name="sHostName">Host name</param>
        /// <returns>number of items to be uploaded, 0 if no settings file is given, -99 in case of any error</returns>
        public override int nParseSetings(string sSettingsXMLFilePath, string sUserName, string sPassWord,out string sHostName)
        {
            _sUserName = sUserName;
            _sPassWord = sPassWord;

            // An empty path returns 0 without touching the dictionaries or the totals.
            if (sSettingsXMLFilePath == string.Empty)
            {
                sHostName = string.Empty;
                return 0;
            }

            try
            {
                XmlDocument oXmlDocument = new XmlDocument();
                oXmlDocument.Load(sSettingsXMLFilePath);

                sBucketName = oXmlDocument.GetElementsByTagName("BucketName").Count == 0 ? "" : oXmlDocument.GetElementsByTagName("BucketName").Item(0).InnerText;
                Program.ologger.LogToFile("S3Upload --- nParseSetings sBucketName ::: " + sBucketName, LogActionStatus.Information, LogActionType.Insert);

                sInitialDir = (oXmlDocument.GetElementsByTagName("InitialDirectory").Count == 0 ? "" : oXmlDocument.GetElementsByTagName("InitialDirectory").Item(0).InnerText);
                // Backslashes become slashes and trailing slashes are trimmed, e.g.
                // "backup\daily\" becomes "backup/daily", so that joining with "/" below gives a
                // single separator.
                sInitialDir = sNormalizeRemotePath(sInitialDir).TrimEnd('/');
                Program.ologger.LogToFile("S3Upload --- nParseSetings sInitialDir (Normalized) ::: " + sInitialDir, LogActionStatus.Information, LogActionType.Insert);

                // Each flag is true only when its element exists and its text is exactly "1"; a
                // missing element or any other text gives false.
                bUseSSL = oXmlDocument.GetElementsByTagName("SSL").Count != 0 && oXmlDocument.GetElementsByTagName("SSL")[0].InnerText.ToLower() == "1";
                Program.ologger.LogToFile("S3Upload --- nParseSetings bUseSSL ::: " + bUseSSL, LogActionStatus.Information, LogActionType.Insert);

                bRRD = oXmlDocument.GetElementsByTagName("RRD").Count != 0 && oXmlDocument.GetElementsByTagName("RRD")[0].InnerText.ToLower() == "1";
                Program.ologger.LogToFile("S3Upload --- nParseSetings RRD ::: " + bRRD, LogActionStatus.Information, LogActionType.Insert);

                bAES = oXmlDocument.GetElementsByTagName("ServerAES").Count != 0 && oXmlDocument.GetElementsByTagName("ServerAES")[0].InnerText.ToLower() == "1";
                Program.ologger.LogToFile("S3Upload --- nParseSetings ServerAES ::: " + bAES, LogActionStatus.Information, LogActionType.Insert);


                XmlNodeList oSpeedLimiterNode = oXmlDocument.GetElementsByTagName("speedlimit");
                if (oSpeedLimiterNode.Count != 0)
                {
                    string sSpeedLimit = oSpeedLimiterNode.Item(0).InnerText;
                    if (Int32.TryParse(sSpeedLimit, out nThrottleSpeed))
                    {
                        // The value is read as KB/s, and any nonzero result below 10 KB/s is
                        // raised to 10240. For example "5" gives 5120, which becomes 10240, while
                        // "0" stays 0 and non-numeric text gives 0.
                        nThrottleSpeed = nThrottleSpeed * 1024;

                        if (nThrottleSpeed < 10240 && nThrottleSpeed != 0)
                            nThrottleSpeed = 10240;
                    }
                    else
                        nThrottleSpeed = 0;
                }
                Program.ologger.LogToFile("FTPUpload --- nParseSetings speedlimit ::: " + nThrottleSpeed, LogActionStatus.Information, LogActionType.Insert);

                XmlNodeList oNodeList = oXmlDocument.GetElementsByTagName("item");
                foreach (XmlNode oNode in oNodeList)
                {
                    // Each item must have the source path as its first child, carrying a "type"
                    // attribute, and the destination as its second child. A missing child or
                    // attribute throws and makes the method return -99.
                    string sName = oNode.ChildNodes[0].InnerText;
                    string sDestination = oNode.ChildNodes[1].InnerText;
                    string sType = oNode.ChildNodes[0].Attributes["type"].Value;

                    try
                    {
                        // Example: InitialDirectory "backup/daily" with destination "docs\a.txt"
                        // gives "backup/daily/docs/a.txt". An empty InitialDirectory gives
                        // "/docs/a.txt". A duplicate source path makes Add throw, which is
                        // rethrown and ends in -99, with the items added before it kept.
                        DicFilesTobeUploaded.Add(sName, sInitialDir + @"/" + sNormalizeRemotePath(sDestination));
                        // Any type text other than "file" is treated as a directory.
                        DicFilesTobeUploadedTypes.Add(sName, sType == "file" ? BackupItemType.File : BackupItemType.Directory);

                        Program.ologger.LogToFile("S3Upload --- nParseSetings (as recived form GMM) Adding ... Source : " + sName +
                            " Destination : " + sDestination + "  Type :::" + sType, LogActionStatus.Information, LogActionType.Insert);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }

                //calculate total size to be uploaded
                foreach (string filename in DicFilesTobeUploaded.Keys)
                {
                    // Each source is opened only to read its size. The total is added to, not
                    // reset, so calling this method twice counts the sizes again.
                    UnManagedFileStream oFileStream = new UnManagedFileStream(filename);
                    oFileStream.oCreateFileStream();
                    lTotalSizes += oFileStream.lGetFileSize();
                    oFileStream.vCloseFileStream();
                }
            }
            catch (Exception oException)
            {
                Program.ologger.LogToFile("S3Upload--- nParseSetings Settings Parsing Error Ex Message :::  " + oException.Message, LogActionStatus.Information, LogActionType.Error);
                sHostName = string.Empty;
                return -99;
            }

            sHostName = string.Empty;
            return DicFilesTobeUploaded.Count;
        }
        #endregion

        #region DoAction

        /// <summary>
        /// Created in DoAction; the progress callback and the Abort path in vDoWork use it.
        /// </summary>
        BackgroundWorker UploadbackgroundWorker;
        public override void DoAction()
        {
            // Blocks the calling thread for two seconds before the worker is created and started.
            Thread.Sleep(2000);
            UploadbackgroundWorker = new BackgroundWorker();

            UploadbackgroundWorker.WorkerReportsProgress = true;
            UploadbackgroundWorker.WorkerSupportsCancellation = true;

            UploadbackgroundWorker.DoWork += new DoWorkEventHandler(vDoWork);
            UploadbackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(UploadbackgroundWorker_RunWorkerCompleted);
            UploadbackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(UploadbackgroundWorker_ProgressChanged);
            UploadbackgroundWorker.RunWorkerAsync();

        }

        /// <summary>
        /// Runs on the worker thread. For each file it wires a fresh uploader's events, tries Start
        /// (or Resume after a retry), and loops until success, a skip, or a general error. Abort
        /// leaves the whole method.
        /// </summary>
        private void vDoWork(object sender, DoWorkEventArgs e)
        {
            bool isExit = false;
            bool bIsConnectionError = false;
            bool bIsRemountRequired = false;

            foreach (string filename in DicFilesTobeUploaded.Keys)
            {
                // Raised directly on the worker thread, not through ReportProgress, to show the
                // file at 0% with the current overall percentage.
                this.ActionProgressEvent(filename, DicFilesTobeUploaded[filename], 0, nTotalProgress, "0", "0");

                // A new uploader per file, so the handlers attached below must be detached at the
                // end of the iteration.
                oFileUploader = oAmazonManager.GetAmazonUploader(filename, DicFilesTobeUploaded[filename]);
                oFileUploader.IsRD = bRRD;
                oFileUploader.UseEncryption = bAES;
                oFileUploader.UploadProgress +=new AmazonUploader.UploadProgressDelegate(oFileUploader_UploadProgress);
                oFileUploader.UploadCompleted +=new AmazonUploader.UploadCompletedDelegate(oFileUploader_UploadCompleted);
                oFileUploader.UploadFailed += new AmazonUploader.UploadFailedDelegate(oFileUploader_UploadFailed);

                // Reset for each file; only Skip sets it, after reporting the file with -99, and
                // success and general errors leave through break. A file starts with Start, not
                // Resume, even after a retried file was skipped.
                isExit = false;
                bIsRemountRequired = false;

                while (!isExit)
                {
                    try
                    {
                        if (!bIsRemountRequired)
                        {
                            // Directory items are not uploaded; they get a completion with status
                            // -99 and the loop ends through the break below.
                            if (DicFilesTobeUploadedTypes[filename] == BackupItemType.File)
                                oFileUploader.Start();
                            else
                                ActionCompleteEvent(filename, 0, new Nullable<UInt64>(0), -99, "Failed .. beacuase we cannot create directory on Amazon S3");
                        }
                        else
                            oFileUploader.Resume();

                        bIsRemountRequired = false;
                        break;
                    }
                    catch (IOException ioExp)
                    {
                        Program.ologger.LogToFile("S3Upload--- DoWork IO Exeption Ex Message :::  " + ioExp.Message, LogActionStatus.Information, LogActionType.Error);

                        bIsConnectionError = true;

                        // Error code 1 is passed with the message. The handler's return value
                        // chooses the option; any value other than Skip, Abort or Retry leaves the
                        // flags unchanged, so the loop repeats the same step at once.
                        int usrOption = this.ErrorOccuredEvent(1, ioExp.Message, filename);

                        if (usrOption == (int)ErrorOption.Skip_File)
                        {
                            ActionCompleteEvent(filename, 0, new Nullable<UInt64>(0), -99, ioExp.Message);
                            isExit = true;
                            continue;
                        }
                        else if (usrOption == (int)ErrorOption.Abort_Upload)
                        {
                            // Returning ends the worker; RunWorkerCompleted then sees
                            // bAbortedByUser and raises the cancellation error. Remaining files
                            // are not attempted.
                            UploadbackgroundWorker.CancelAsync();
                            bAbortedByUser = true;
                                return;
                        }
                        else if (usrOption == (int)ErrorOption.Retry)
                        {
                            // The next pass calls Resume instead of Start, after a two-second
                            // pause.
                            bIsRemountRequired = true;
                            Thread.Sleep(2000);
                            continue;
                        }
                    }
                    catch (WebException webExp)
                    {
                        Program.ologger.LogToFile("S3Upload--- DoWork WebException Ex Message :::  " + webExp.Message, LogActionStatus.Information, LogActionType.Error);

                        bIsConnectionError = true;

                        int usrOption = this.ErrorOccuredEvent(1, webExp.Message, filename);

                        if (usrOption == (int)ErrorOption.Skip_File)
                        {
                            ActionCompleteEvent(filename, 0, new Nullable<UInt64>(0), -99, webExp.Message);
                            isExit = true;
                            continue;
                        }
                        else if (usrOption == (int)ErrorOption.Abort_Upload)
                        {
                            UploadbackgroundWorker.CancelAsync();
                            bAbortedByUser = true;
                            return;
                        }
                        else if (usrOption == (int)ErrorOption.Retry)
                        {
                            bIsRemountRequired = true;
                            Thread.Sleep(2000);
                            continue;
                        }
                    }
                    catch (SocketException SocExp)
                    {
                        Program.ologger.LogToFile("S3Upload--- DoWork SocketException Ex Message :::  " + SocExp.Message, LogActionStatus.Information, LogActionType.Error);

                        bIsConnectionError = true;

                        int usrOption = this.ErrorOccuredEvent(1, SocExp.Message, filename);

                        if (usrOption == (int)ErrorOption.Skip_File)
                        {
                            ActionCompleteEvent(filename, 0, new Nullable<UInt64>(0), -99, SocExp.Message);
                            isExit = true;
                            continue;
                        }
                        else if (usrOption == (int)ErrorOption.Abort_Upload)
                        {
                            UploadbackgroundWorker.CancelAsync();
                            bAbortedByUser = true;
                            return;
                        }
                        else if (usrOption == (int)ErrorOption.Retry)
                        {
                            bIsRemountRequired = true;
                            Thread.Sleep(2000);
                            continue;
                        }
                    }
                    catch (Exception ex)
                    {
                        Program.ologger.LogToFile("S3Upload--- DoWork General Exception Ex Message :::  " + ex.Message, LogActionStatus.Information, LogActionType.Error);

                        // Other exceptions are not offered to the user; the file is reported with
                        // status -99 and the worker moves to the next file.
                        ActionCompleteEvent(filename, 0, new Nullable<UInt64>(0), -99, ex.Message);
                        break;
                    }
                }

                // Removal matches by target and method, so these new delegate instances detach the
                // ones added above.
                oFileUploader.UploadFailed -= new AmazonUploader.UploadFailedDelegate(oFileUploader_UploadFailed);
                oFileUploader.UploadCompleted -= new AmazonUploader.UploadCompletedDelegate(oFileUploader_UploadCompleted);
                oFileUploader.UploadProgress -= new AmazonUploader.UploadProgressDelegate(oFileUploader_UploadProgress);
            }
        }

        /// <summary>
        /// Forwards the uploader's exception type as the error code; the option the handler returns
        /// is not used here.
        /// </summary>
        void oFileUploader_UploadFailed(string sourceFile, AmazonUploader.ExceptionType exType, Exception ex)
        {
            ErrorOccuredEvent((int)exType, ex.Message,sourceFile);
        }

        /// <summary>
        /// Resetting lLastTransferred here keeps the next file's first delta from being reduced by
        /// this file's final count.
        /// </summary>
        void oFileUploader_UploadCompleted(string sourceFile)
        {
            lLastTransferred = 0;
            watch.Stop();
            ActionCompleteEvent(sourceFile, 0, new Nullable<UInt64>(0), 0, "Success");
        }

        void oFileUploader_UploadProgress(string sourceFile, long transferred, long totalSize)
        {
            // The stopwatch restarts when a file reports exactly 8192 bytes, so speed is measured
            // from that report onward. If no report equals 8192, elapsed time stays at whatever
            // the last run left.
            if (transferred == 8192)
            {
                watch.Reset();
                watch.Start();
            }

            ProgressInfo oProgressInfo = new ProgressInfo();
            oProgressInfo.enumTransferAction = ETransferActions.Upload;
            oProgressInfo.sLocalFileName = sourceFile;
            oProgressInfo.sRemoteFileName = sourceFile;
            // Example: 524288 of a 2097152-byte file gives 25.
            oProgressInfo.nFilePercentage = (int)(((double)transferred / totalSize) * 100);
            // If the previous report was 262144 and this one is 524288, 262144 is added to the
            // total.
            lTotalTransmitted += transferred - lLastTransferred;
            lLastTransferred = transferred;

            nTotalProgress = (int)(((double)lTotalTransmitted / lTotalSizes) * 100);
            oProgressInfo.sProgressMessage =  string.Format(global::StringsResourceFile.StringsResourceFile.IDS_UPLOADING_FILE + "...{0}", oProgressInfo.nFilePercentage);

            double _currentSpeed = 0;

            // transferred / 1.024 / ms equals KB per second. For example 1048576 bytes in 1000 ms
            // gives 1024 KB/s; the result stays 0 while no time has elapsed.
            if (watch.ElapsedMilliseconds > 0)
                _currentSpeed = (transferred / 1.024) / watch.ElapsedMilliseconds;

            if (_currentSpeed != 0)
            {
                // Remaining bytes divided by bytes per second. For example 10485760 bytes left at
                // 1048576 B/s gives 10 seconds, shown as 00:00:10.
                TimeSpan ts = TimeSpan.FromSeconds((lTotalSizes - lTotalTransmitted) / (_currentSpeed * 1024));

                oProgressInfo.sTimeLeft = FormatTimeSpan(ts);

                oProgressInfo.sTransferRate = sConvertSpeedForDisplay(_currentSpeed * 1024);

                // Throttling sleeps inside this callback, so it delays the thread that raised the
                // progress report.
                if (nThrottleSpeed != 0)
                    vThrottle((int)(_currentSpeed * 1024));
                
            }

            // ReportProgress hands oProgressInfo to UploadbackgroundWorker_ProgressChanged on the
            // context captured by RunWorkerAsync.
            UploadbackgroundWorker.ReportProgress(nTotalProgress, oProgressInfo);
        }

        /// <summary>
        /// Sleep per progress callback in milliseconds, carried between calls by vThrottle and kept
        /// between 0 and 1000.
        /// </summary>
        private int _uploadSleepTime = 0;

        void UploadbackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Both checks raise error code 2 with the same message. e.Error is set when vDoWork
            // throws from outside its inner try blocks.
            if (bAbortedByUser)
            {
                Program.ologger.LogToFile("S3Upload--- DoWork UploadbackgroundWorker_RunWorkerCompleted", LogActionStatus.Information, LogActionType.Error);
                ErrorOccuredEvent(2, "Aborted Operation (User Cancelation)", "");
            }

            if (e.Error != null)
            {
                Program.ologger.LogToFile("S3Upload--- DoWork UploadbackgroundWorker_RunWorkerCompleted", LogActionStatus.Information, LogActionType.Error);
                ErrorOccuredEvent(2, "Aborted Operation (User Cancelation)", "");
            }
        }

        void UploadbackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressInfo oProgressInfo = (ProgressInfo)e.UserState;

            ActionProgressEvent(oProgressInfo.sLocalFileName, oProgressInfo.sRemoteFileName,
                                    oProgressInfo.nFilePercentage, e.ProgressPercentage,
                                    oProgressInfo.sTimeLeft,
                                    oProgressInfo.sTransferRate);
        }

        /// <summary>
        /// Adjusts the carried sleep time by the gap to the limit, weighted by the squared ceiling
        /// of the speed ratio. Example with limit 10240 and speed 51200: 40960 / 1000 = 40 in
        /// integer division, times 5 squared gives 1000, which is capped at 1000. With speed 5120:
        /// -5120 / 1000 = -5, times 2 squared gives -20.
        /// </summary>
        private void vThrottle(int currentUploadSpeed)
        {
            int sleepFactor = currentUploadSpeed - nThrottleSpeed;
            double displacementFactor = (double)currentUploadSpeed / nThrottleSpeed;

            if (nThrottleSpeed > currentUploadSpeed)
                displacementFactor = (double)nThrottleSpeed / currentUploadSpeed;

            _uploadSleepTime = _uploadSleepTime + (sleepFactor / 1000 * (int)Math.Pow(Math.Ceiling(displacementFactor), 2));

            // When the sum drops below zero it is reset to 0 and no sleep happens on this call.
            if (_uploadSleepTime > 1000)
                _uploadSleepTime = 1000;
            else if (_uploadSleepTime < 0)
            {
                _uploadSleepTime = 0;
                return;
            }

            Thread.Sleep(_uploadSleepTime);
        }
        #endregion

        public string FormatTimeSpan(TimeSpan ts)
        {
            // Whole hours include the days; e.g. 26 hours shows as 26:00:00.
            return string.Format("{0:00}:{1:00}:{2:00}", (int)ts.TotalHours, ts.Minutes, ts.Seconds);
        }

        /// <summary>
        /// Takes bytes per second. Up to and including 1 MB it shows KB/s, up to 1 GB it shows
        /// MB/s, and above that GB/s. For example 1048576 shows as "1024.00 KB/s", not "1.00 MB/s".
        /// </summary>
        private string sConvertSpeedForDisplay(double dSpeed)
        {
            double KB = 1024;
            double MB = KB * KB;
            double GB = KB * KB * KB;

            if (dSpeed <= KB || (dSpeed <= MB && KB < dSpeed))
            {
                return (dSpeed / KB).ToString("#0.00") + " KB/s";
            }
            else if (dSpeed <= GB && MB < dSpeed)
            {
                return (dSpeed / MB).ToString("#0.00") + " MB/s";
            }
            else if (dSpeed > GB)
            {
                return (dSpeed / GB).ToString("#0.00") + " GB/s";
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Method to convert local path into valid Amazon Path. Replaces back slash with
        /// forward slash
        /// </summary>
        /// <param name="sInputString">String to be normalized</param>
        /// <returns>Normalized String</returns>
        private string sNormalizeRemotePath(string sInputString)
        {
            return sInputString.Replace(@"\", @"/");
        }

        #region CancelAction

        /// <summary>
        /// Cancels only the uploader held in oFileUploader; if no file has started yet it is null
        /// and nothing happens.
        /// </summary>
        public override void CancelAction()
        {
            if (oFileUploader != null)
                oFileUploader.Cancel();
        }

        #endregion

        #region Pause Action

        public override void PauseAction()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Resume Action

        public override void ResumeAction()
        {
            throw new NotImplementedException();
        }

        #endregion

    }
}
