/*
 * Uploads a list of local files and folders to an FTP or FTPS server on a BackgroundWorker and
 * reports progress, completion and errors through events. nParseSetings runs first: it reads the
 * host, port, protocol, timeout, passive mode, speed limit and item list from an XML file, fills
 * the two dictionaries keyed by local path, and totals the file sizes. bConnect then connects the
 * shared client, which vDoWork uses as it is unless a reconnection is pending. DoAction starts
 * vDoWork, which puts each item in turn and asks the error handler whether to skip, abort or
 * retry, rebuilding the client after a caught failure. The client's TransferCallback turns byte
 * counts into per-file and overall percentages, speed and time left, throttles by sleeping, and
 * passes a ProgressInfo to ReportProgress.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using System.Threading;
using FTPS.Client;
using FTPS.Common;

namespace FTPManager.FTPHandler
{
    class FTPUpload: OnlineBackupManagerBase
    {
        /// <summary>
        /// Static, so all instances share one stopwatch; it restarts whenever a progress callback
        /// reports zero bytes, so it times only the current file.
        /// </summary>
        private static Stopwatch watch = new Stopwatch();
        public override event ActionComplete ActionCompleteEvent;
        public override event ActionProgress ActionProgressEvent;
        public override event ErrorOcurred ErrorOccuredEvent;
        public override event ReportTimeLeft ReportTimeLeftEvent;

        /// <summary>
        /// Replaced by a new client after each transfer error other than the general case; vDoWork
        /// reconnects it with the credentials stored by nParseSetings.
        /// </summary>
        FTPSClient oFTPClient;
        public String sHostName;
        bool bAbortedByUser = false;
        int nPortNo;
        /// <summary>
        /// 1 means clear text, 2 explicit SSL and 3 implicit SSL; any other value connects with
        /// ESSLSupportMode.None.
        /// </summary>
        int nProtocolType;
        public string _sUserName = string.Empty;
        public string _sPassWord = string.Empty;
        string sInitialDir;
        bool bPassive;
        bool bPreConfig;
        int nConnectionTimeOut;
        /// <summary>
        /// Limit in bytes per second; 0 turns throttling off.
        /// </summary>
        int nThrottleSpeed = 0;
        /// <summary>
        /// Sum of the sizes of the items whose stream opened during parsing; it is the denominator
        /// of the overall percentage and of the time-left estimate.
        /// </summary>
        long lTotalSizes = 0;
        /// <summary>
        /// Bytes sent across all files so far, grown by the difference between each progress count
        /// and lLastTransferred.
        /// </summary>
        long lTotalTransmitted = 0;
        int nTotalProgress = 0;
        /// <summary>
        /// Byte count of the current file that has already been added to lTotalTransmitted.
        /// </summary>
        ulong lLastTransferred = 0;

        /// <summary>
        /// Maps each local path to its full remote path. Because local paths are keys, a repeated
        /// path in the settings makes Add throw, and parsing returns -99.
        /// </summary>
        Dictionary<string, string> DicFilesTobeUploaded = new Dictionary<string, string>();
        Dictionary<string, BackupItemType> DicFilesTobeUploadedTypes = new Dictionary<string, BackupItemType>();
        System.ComponentModel.BackgroundWorker UploadbackgroundWorker;
        /// <summary>
        /// Kept between throttle calls, so each call adjusts the previous delay instead of starting
        /// from zero.
        /// </summary>
        private int _uploadSleepTime = 0;
        public FTPUpload()
        {
            // Only created here; nParseSetings sets its connection mode and timeout, and bConnect
            // connects it.
            oFTPClient = new FTPSClient();
        }


        /// <summary>
        /// Connects with the credentials passed in, while reconnections in vDoWork use the ones
        /// stored by nParseSetings. Host, port and protocol must already have been set by
        /// nParseSetings.
        /// </summary>
        public override bool bConnect(String sUserName, string sPassWord, out String sErrorMessage, out bool bIsConnectionError)
        {
            NetworkCredential credentials = new NetworkCredential(sUserName, sPassWord);

            // Uses the same mapping as vDoWork; for example, a protocol type of 2 gives explicit
            // SSL.
            ESSLSupportMode enumProtocol = ESSLSupportMode.None;
            if (nProtocolType == 1)
            {
                enumProtocol = ESSLSupportMode.ClearText;
            }
            else if (nProtocolType == 2)
            {
                enumProtocol = ESSLSupportMode.UseExplicitSSL;
            }
            else if (nProtocolType == 3)
                enumProtocol = ESSLSupportMode.UseImplicitSSL;

            try
            {
                oFTPClient.Connect(sHostName, credentials, enumProtocol, null, nPortNo);
                sErrorMessage = string.Empty;
                bIsConnectionError = false;
                return true;
            }
            catch (SocketException oSocketException)
            {
                Program.ologger.LogToFile("FTPUpload --- bConnect  Ex Message :::  " + oSocketException.Message, GenieLog.LogActionStatus.TR_Information, GenieLog.LogActionType.General);
                // An unreachable network or unknown host gets a fixed message; every other socket
                // error passes its own text.
                if (oSocketException.SocketErrorCode == SocketError.NetworkUnreachable || oSocketException.SocketErrorCode == SocketError.HostNotFound)
                    sErrorMessage = "Cannot connect to remote server";
                else sErrorMessage = oSocketException.Message;
                bIsConnectionError = true;
                return false;

            }
            catch (WebException oWebException)
            {
                Program.ologger.LogToFile("FTPUpload--- bConnect  Ex Message :::  " + oWebException.Message, GenieLog.LogActionStatus.TR_Information, GenieLog.LogActionType.General);
                bIsConnectionError = true;
                sErrorMessage = oWebException.Message;
                return false;

            }
            catch (IOException oIOException)
            {
                Program.ologger.LogToFile("FTPUpload--- bConnect  Ex Message :::  " + oIOException.Message, GenieLog.LogActionStatus.TR_Information, GenieLog.LogActionType.General);
                bIsConnectionError = true;
                sErrorMessage = oIOException.Message;
                return false;

            }
            catch (Exception oException)
            {
                Program.ologger.LogToFile("FTPUpload --- bConnect  Ex Message :::  " + oException.Message, GenieLog.LogActionStatus.TR_Information, GenieLog.LogActionType.General);
                // Only this general case reports the failure as not being a connection error.
                bIsConnectionError = false;
                sErrorMessage = oException.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns the number of items, or -99 if anything in the block throws, such as a missing
        /// server, port, dir, passive, preconfig or connectiontimeout element, a non-numeric port,
        /// or a duplicate item. The host out value is set in both cases.
        /// </summary>
        public override int nParseSetings(String sSettingsXMLFilePath, String sUserName, String sPassWord, out String sHostName)
        {
            _sUserName = sUserName;
            _sPassWord = sPassWord;
            try
            {
                XmlDocument oConfigDoc = new XmlDocument();
                oConfigDoc.Load(sSettingsXMLFilePath);

                this.sHostName = oConfigDoc.GetElementsByTagName("server").Item(0).InnerText;

                XmlNode oNodeProtocolType = oConfigDoc.GetElementsByTagName("protocoltype").Item(0);
                if (oNodeProtocolType != null)
                {
                    // If the element is missing, the protocol type is 1, which is clear text.
                    nProtocolType = Convert.ToInt32(oNodeProtocolType.InnerText);
                }
                else nProtocolType = 1;

                Program.ologger.LogToFile("FTPUpload --- nParseSetings nProtocolType ::: " + nProtocolType, GenieLog.LogActionStatus.TR_Information, GenieLog.LogActionType.NotSet);

                nPortNo = Convert.ToInt32(oConfigDoc.GetElementsByTagName("port").Item(0).InnerText);
                Program.ologger.LogToFile("FTPUpload --- nParseSetings nPortNo ::: " + nPortNo, GenieLog.LogActionStatus.TR_Information, GenieLog.LogActionType.NotSet);


                sInitialDir = oConfigDoc.GetElementsByTagName("dir").Item(0).InnerText;
                Program.ologger.LogToFile("FTPUpload --- nParseSetings sInitialDir ::: " + sInitialDir, GenieLog.LogActionStatus.TR_Information, GenieLog.LogActionType.NotSet);


                // Any text other than "true", in any letter case, selects active mode.
                bPassive = oConfigDoc.GetElementsByTagName("passive")[0].InnerText.ToLower() == "true";
                Program.ologger.LogToFile("FTPUpload --- nParseSetings bPassive ::: " + bPassive, GenieLog.LogActionStatus.TR_Information, GenieLog.LogActionType.NotSet);

                bPreConfig = oConfigDoc.GetElementsByTagName("preconfig")[0].InnerText.ToLower() == "true";
                Program.ologger.LogToFile("FTPUpload --- nParseSetings bPreConfig ::: " + bPreConfig, GenieLog.LogActionStatus.TR_Information, GenieLog.LogActionType.NotSet);

                String sTimeOut= oConfigDoc.GetElementsByTagName("connectiontimeout").Item(0).InnerText;
                // A timeout that is not a number, or is below 30000, becomes 30000 (milliseconds,
                // as the client takes it).
                if (!Int32.TryParse(sTimeOut, out nConnectionTimeOut))
                {
                    nConnectionTimeOut=30000;
                }

                if (nConnectionTimeOut < 30000)
                    nConnectionTimeOut = 30000;

                Program.ologger.LogToFile("FTPUpload --- nParseSetings nConnectionTimeOut ::: " + nConnectionTimeOut, GenieLog.LogActionStatus.TR_Information, GenieLog.LogActionType.NotSet);


                // The limit is read in KB/s and kept in bytes per second. For example, 5 becomes
                // 5120 and is raised to the 10240 floor. A value of 0 or a non-number disables
                // throttling, and a missing element leaves the limit at 0.
                XmlNodeList oListSpeedLimit = oConfigDoc.GetElementsByTagName("speedlimit");
                if (oListSpeedLimit.Count != 0)
                {
                    string sSpeedLimit = oListSpeedLimit.Item(0).InnerText;
                    if (Int32.TryParse(sSpeedLimit, out nThrottleSpeed))
                    {
                        nThrottleSpeed = nThrottleSpeed * 1024;
                        if (nThrottleSpeed < 1024 * 10 && nThrottleSpeed != 0)
                            nThrottleSpeed = 1024 * 10;
                    }
                    else
                        nThrottleSpeed = 0;
                }
                Program.ologger.LogToFile("FTPUpload --- nParseSetings speedlimit ::: " + nThrottleSpeed, GenieLog.LogActionStatus.TR_Information, GenieLog.LogActionType.NotSet);


                XmlNodeList oFilesNodeList = oConfigDoc.GetElementsByTagName("item");
                foreach (XmlNode oNode in oFilesNodeList)
                {
                    // The first child of each item holds the local path and a type attribute, and
                    // the second holds the remote name. Any type other than "file" is treated as a
                    // folder.
                    string sFileName = oNode.ChildNodes[0].InnerText;
                    string sFileRemoteName = oNode.ChildNodes[1].InnerText;


                    string sFileType = oNode.ChildNodes[0].Attributes["type"].Value.ToLower();

                    try
                    {
                        // For example, dir "backup" and remote name "a\b.txt" give
                        // "backup/a/b.txt"; an empty dir leaves just the normalized name.
                        DicFilesTobeUploaded.Add(sFileName, sInitialDir != String.Empty ? (sInitialDir + "/" + sNormalizeRemotePath(sFileRemoteName)) : sNormalizeRemotePath(sFileRemoteName));
                        DicFilesTobeUploadedTypes.Add(sFileName, (sFileType == "file") ? BackupItemType.File : BackupItemType.Folder);

                    }
                    catch (Exception)
                    {

                        throw;
                    }
                }

                // Only items whose stream opens add to lTotalSizes; the stream is closed either
                // way.
                foreach (String sFileName in DicFilesTobeUploaded.Keys)
                {
                    UnManagedFileStream oFileStream = new UnManagedFileStream(sFileName);
                    System.Runtime.InteropServices.ComTypes.IStream oIstream = oFileStream.oCreateFileStream();
                    if (oIstream != null)
                    {
                        Program.ologger.LogToFile("FTPUpload --- nParseSetings (as recived form GBM) Adding ... Source : " + sFileName + " FileSize : " + oFileStream.lGetFileSize(), GenieLog.LogActionStatus.TR_Information, GenieLog.LogActionType.NotSet);
                        lTotalSizes = lTotalSizes + oFileStream.lGetFileSize();
                    }
                    oFileStream.vCloseFileStream();
                }


            }
            catch (Exception oException)
            {

                Program.ologger.LogToFile("FTPUpload --- nParseSetings Settings Parsing Error Ex Message :::  " + oException.Message, GenieLog.LogActionStatus.TR_Information, GenieLog.LogActionType.General);
                sHostName = this.sHostName;
                return -99;
            }

            // Applied only when parsing succeeds. The connection mode and timeout are set on the
            // client created in the constructor, and again on a client rebuilt after an error.
            oFTPClient.dataConnectionMode = bPassive ? EDataConnectionMode.Passive : EDataConnectionMode.Active;
            oFTPClient.timeout = nConnectionTimeOut;
            sHostName = this.sHostName;
            return DicFilesTobeUploaded.Count;
        }

        public override void DoAction()
        {
            // Blocks the caller for two seconds before the worker is created.
            Thread.Sleep(2000);

            // A new worker is made on each call. vDoWork and TransferCallback use the one stored
            // here for ReportProgress and CancelAsync.
            UploadbackgroundWorker = new System.ComponentModel.BackgroundWorker();
            UploadbackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.vDoWork);
            UploadbackgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.UploadbackgroundWorker_RunWorkerCompleted);
            UploadbackgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.UploadbackgroundWorker_ProgressChanged);
            // Needed by ReportProgress in TransferCallback, which throws InvalidOperationException
            // without it.
            UploadbackgroundWorker.WorkerReportsProgress = true;
            UploadbackgroundWorker.WorkerSupportsCancellation = true;



            UploadbackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the worker thread. Every failure asks the user what to do, where 1 means skip
        /// the item and report it with -99, 2 means abort everything and 3 means retry after 2
        /// seconds. Any other answer loops and tries again immediately.
        /// </summary>
        private void vDoWork(object sender, DoWorkEventArgs e)
        {

            bool bFileUploaded = false;
            bool bNeedReconnection = false;
            bool bRetryUpload = false;

            // Items are sent one at a time in dictionary enumeration order. The inner loop repeats
            // the same item until it succeeds, is skipped or the run aborts.
            foreach (String s in DicFilesTobeUploaded.Keys)
            {

                // Reports 0 for the file, along with the overall percentage reached so far.
                ActionProgressEvent(s, DicFilesTobeUploaded[s], 0, nTotalProgress, "0", "0");

                bFileUploaded = false;
                bRetryUpload = false;
                while (!bFileUploaded)
                {
                    try
                    {
                        // Set by every handler except the general one. The new client gets the
                        // same mode, timeout, protocol, port and stored credentials as the first
                        // connection.
                        if (bNeedReconnection)
                        {
                            oFTPClient = new FTPSClient();
                            oFTPClient.dataConnectionMode = bPassive ? EDataConnectionMode.Passive : EDataConnectionMode.Active;
                            oFTPClient.timeout = nConnectionTimeOut;

                            ESSLSupportMode enumProtocol = ESSLSupportMode.None;
                            if (nProtocolType == 1)
                            {
                                enumProtocol = ESSLSupportMode.ClearText;
                            }
                            else if (nProtocolType == 2)
                            {
                                enumProtocol = ESSLSupportMode.UseExplicitSSL;
                            }
                            else if (nProtocolType == 3)
                                enumProtocol = ESSLSupportMode.UseImplicitSSL;

                            oFTPClient.Connect(sHostName, new NetworkCredential(_sUserName, _sPassWord), enumProtocol, null, nPortNo);

                            bNeedReconnection = false;
                        }
                        string sDir = string.Empty;
                        // For example, "backup/a/b.txt" gives sDir "backup/a" and the folders
                        // "backup" and "a". A path with no '/', or with one only at index 0, gets
                        // no folder list, so a 550 retry creates nothing.
                        if (DicFilesTobeUploaded[s].LastIndexOf('/') > 0)
                            sDir = DicFilesTobeUploaded[s].Substring(0, DicFilesTobeUploaded[s].LastIndexOf('/'));
                        else sDir = DicFilesTobeUploaded[s];

                        string[] oFileLocations = new string[0];
                        if (DicFilesTobeUploaded[s].LastIndexOf('/') > 0)
                            oFileLocations = sDir.Split(new Char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

                        string sDirCreate = string.Empty;

                        // Sent again on each attempt, so a retry resets the shown file progress to
                        // 0.
                        ActionProgressEvent(s, DicFilesTobeUploaded[s], 0, nTotalProgress, "0", "0");


                        if (DicFilesTobeUploadedTypes[s] == BackupItemType.File)
                        {
                            try
                            {
                                // bRetryUpload is true only on an attempt that follows a Retry
                                // answer, and it is passed on to PutFile.
                                oFTPClient.PutFile(s, sNormalizeRemotePath(DicFilesTobeUploaded[s]), TransferCallback, bRetryUpload);
                            }
                            catch (FTPCommandException oFTPCommandException)
                            {
                                // Reply 550 is treated as a missing remote folder. Each path level
                                // is created from the top down, for example "a", then "a/b", then
                                // "a/b/c", and the upload is tried once more. Failures while
                                // creating folders are ignored, and any other command error goes on
                                // to the FTPException handler below.
                                if (oFTPCommandException.ErrorCode == 550)
                                {

                                    foreach (String sDirectory in oFileLocations)
                                    {
                                        string sDirToCreate = sDirCreate != string.Empty ? sDirCreate + sDirectory : sDirectory;
                                        sDirCreate = sDirCreate + sDirectory + "/";
                                        try
                                        {
                                            oFTPClient.EnsureDir(sDirToCreate, TransferCallback);
                                        }
                                        catch
                                        {
                                        }


                                    }
                                    oFTPClient.PutFile(s, sNormalizeRemotePath(DicFilesTobeUploaded[s]), TransferCallback, bRetryUpload);
                                }
                                else throw;

                            }
                        }
                        else
                        {
                            // Folder items are not sent; they are reported as succeeded at once
                            // with zero bytes.
                            ActionCompleteEvent(s, 0, 0, 0, "Success");

                        }

                        bRetryUpload = false;

                        // Leaves the retry loop after success; bFileUploaded stays false, so this
                        // break is the only exit on that path.
                        break;

                    }
                    catch (IOException oIOException)
                    {
                        Program.ologger.LogToFile("FTPUpload --- DoWork IO Exeption Ex Message :::  " + oIOException.Message, GenieLog.LogActionStatus.TR_Information, GenieLog.LogActionType.General);
                        bNeedReconnection = true;
                        // The client is disposed before the user is asked, so every answer,
                        // including retry, goes through reconnection on the next pass.
                        oFTPClient.Dispose();
                        // bRetryUpload stays as it is; each file starts with it cleared.
                        int nResponse = this.ErrorOccuredEvent(1, oIOException.Message, s);
                        if (nResponse == (int)ErrorOption.Skip_File)
                        {
                            // -99 in the fourth argument marks the item as failed, where a
                            // successful completion passes 0.
                            ActionCompleteEvent(s, 0, 0, -99, oIOException.Message);
                            bFileUploaded = true; //so that we dont need to come up with some strange swich statements

                        }
                        else if (nResponse == (int)ErrorOption.Abort_Upload)
                        {
                            // The return skips CloseDataConnection, and RunWorkerCompleted later
                            // reports the abort through bAbortedByUser.
                            UploadbackgroundWorker.CancelAsync();
                            bAbortedByUser = true;
                            return;
                        }
                        else if (nResponse == (int)ErrorOption.Retry)
                        {
                            bRetryUpload = true;
                            Thread.Sleep(2000);
                            continue;
                        }
                        

                    }
                    catch (WebException oWebException)
                    {
                        Program.ologger.LogToFile("FTPUpload --- DoWork WebException Ex Message :::  " + oWebException.Message, GenieLog.LogActionStatus.TR_Information, GenieLog.LogActionType.General);
                        bNeedReconnection = true;
                        oFTPClient.Dispose();
                        int nResponse = this.ErrorOccuredEvent(1, oWebException.Message, s);
                        if (nResponse == (int)ErrorOption.Skip_File)
                        {
                            ActionCompleteEvent(s, 0, 0, -99, oWebException.Message);
                            bFileUploaded = true; //so that we dont need to come up with some strange swich statements

                        }
                        else if (nResponse == (int)ErrorOption.Abort_Upload)
                        {
                            UploadbackgroundWorker.CancelAsync();
                            bAbortedByUser = true;
                            return;
                        }
                        else if (nResponse == (int)ErrorOption.Retry)
                        {
                            bRetryUpload = true; //so that we dont need to come up with some strange swich statements
                            Thread.Sleep(2000);
                            continue;
                        }

                    }
                    catch (SocketException oSocketException)
                    {
                        Program.ologger.LogToFile("FTPUpload --- DoWork SocketException Ex Message :::  " + oSocketException.Message, GenieLog.LogActionStatus.TR_Information, GenieLog.LogActionType.General);
                        bNeedReconnection = true;
                        oFTPClient.Dispose();
                        int nResponse = this.ErrorOccuredEvent(1, oSocketException.Message, s);
                        if (nResponse == (int)ErrorOption.Skip_File)
                        {
                            ActionCompleteEvent(s, 0, 0, -99, oSocketException.Message);
                            bFileUploaded = true; //so that we dont need to come up with some strange swich statements

                        }
                        else if (nResponse == (int)ErrorOption.Abort_Upload)
                        {
                            UploadbackgroundWorker.CancelAsync();
                            bAbortedByUser = true;
                            return;
                        }
                        else if (nResponse == (int)ErrorOption.Retry)
                        {
                            bRetryUpload = true; //so that we dont need to come up with some strange swich statements
                            Thread.Sleep(2000);
                            continue;
                        }
                    }
                    catch (FTPException oFTPException)
                    {
                        Program.ologger.LogToFile("FTPUpload --- DoWork FTPException Ex Message :::  " + oFTPException.Message, GenieLog.LogActionStatus.TR_Information, GenieLog.LogActionType.General);
                        bNeedReconnection = true;
                        oFTPClient.Dispose();
                        int nResponse = this.ErrorOccuredEvent(1, oFTPException.Message, s);
                        if (nResponse == (int)ErrorOption.Skip_File)
                        {
                            ActionCompleteEvent(s, 0, 0, -99, oFTPException.Message);
                            bFileUploaded = true; //so that we dont need to come up with some strange swich statements

                        }
                        else if (nResponse == (int)ErrorOption.Abort_Upload)
                        {
                            UploadbackgroundWorker.CancelAsync();
                            bAbortedByUser = true;
                            return;
                        }
                        else if (nResponse == (int)ErrorOption.Retry)
                        {
                            bRetryUpload = true; //so that we dont need to come up with some strange swich statements
                            Thread.Sleep(2000);
                            continue;
                        }
                    }
                    catch (Exception oException)
                    {
                        // Any other exception reports the item as failed and moves to the next
                        // item without asking the user and without reconnecting.
                        Program.ologger.LogToFile("FTPUpload --- DoWork General Exception Ex Message :::  " + oException.Message, GenieLog.LogActionStatus.TR_Information, GenieLog.LogActionType.General);
                        ActionCompleteEvent(s, 0, 0, -99, oException.Message);
                        break;

                    }

                }
            }

            // After a skip of the last item the client is already disposed.
            if (!bNeedReconnection)
                oFTPClient.CloseDataConnection();


        }

        /// <summary>
        /// Runs after vDoWork returns. An abort and an exception thrown out of vDoWork each raise
        /// error code 2, and both can fire in the same run.
        /// </summary>
        private void UploadbackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (bAbortedByUser)
            {
                Program.ologger.LogToFile("S3Upload--- DoWork UploadbackgroundWorker_RunWorkerCompleted", GenieLog.LogActionStatus.TR_Information, GenieLog.LogActionType.General);
                this.ErrorOccuredEvent(2, "Aborted Operation (User Cancelation)", "");
   
            }
            if (e.Error != null)
            {
                Program.ologger.LogToFile("FTPUpload --- DoWork UploadbackgroundWorker_RunWorkerCompleted", GenieLog.LogActionStatus.TR_Information, GenieLog.LogActionType.General);
                this.ErrorOccuredEvent(2, "Aborted Operation (User Cancelation)", e.Error.Message);
            }

        }

        private void UploadbackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The ProgressInfo built in TransferCallback arrives as UserState, and the overall
            // percentage arrives as ProgressPercentage.
            ProgressInfo oProgressInfo = (ProgressInfo)e.UserState;

            ActionProgressEvent(oProgressInfo.sLocalFileName, oProgressInfo.sRemoteFileName, oProgressInfo.nFilePercentage, e.ProgressPercentage, oProgressInfo.sTimeLeft, oProgressInfo.sTransferRate);
        }


        /// <summary>
        /// Invoked by the client during PutFile and EnsureDir. Only the complete and progress
        /// actions are handled; all others are ignored.
        /// </summary>
        private void TransferCallback(FTPSClient sender, ETransferActions action, string localObjectName, string remoteObjectName, ulong fileTransmittedBytes, ulong? fileTransferSize, ref bool cancel)
        {


            switch (action)
            {

                case ETransferActions.DownloadFileComplete:
                case ETransferActions.UploadFileComplete:
                    // Resetting to 0 keeps this file's byte count from being subtracted from the
                    // next file's first progress count.
                    lLastTransferred = 0;
                    watch.Stop();
                    ActionCompleteEvent(localObjectName , fileTransmittedBytes, fileTransferSize, 0, "Success");
                    break;
                case ETransferActions.DownloadProgress:
                case ETransferActions.UploadProgress:


                    if (fileTransmittedBytes == 0)
                    {
                        // A zero count marks the start of a file, so speed and time left are
                        // measured per file.
                        watch.Reset();
                        watch.Start();
                    }
                    ProgressInfo oProgressInfo = new ProgressInfo();
                    oProgressInfo.enumTransferAction = action;
                    oProgressInfo.sLocalFileName = localObjectName;
                    oProgressInfo.sRemoteFileName = remoteObjectName;
                    // For example, 512 of 2048 bytes gives 25.
                    oProgressInfo.nFilePercentage = (int)((double)fileTransmittedBytes / fileTransferSize.Value * 100);


                    // For example, a previous count of 512 and a new count of 1536 add 1024 bytes
                    // to the overall total.
                    lTotalTransmitted = lTotalTransmitted + (long)(fileTransmittedBytes - lLastTransferred);
                    lLastTransferred = fileTransmittedBytes;
                    nTotalProgress = (int)((double)lTotalTransmitted / lTotalSizes * 100);


                    oProgressInfo.sProgressMessage = string.Format("Uploading ...{0}", oProgressInfo.nFilePercentage);
                    double dSpeed = 0;
                    if (watch.ElapsedMilliseconds > 0)
                        dSpeed = (fileTransmittedBytes / 1.024) / watch.ElapsedMilliseconds;
                    if (dSpeed != 0)
                    {
                        // Remaining bytes divided by bytes per second: 2,048,000 bytes left at
                        // 1000 KB/s (1,024,000 B/s) gives 2 seconds. The current file's speed is
                        // used for all the bytes still to send.
                        TimeSpan t = TimeSpan.FromSeconds((lTotalSizes - lTotalTransmitted) / (dSpeed * 1024));

                        oProgressInfo.sTimeLeft = FormatTimeSpan(t);
                        oProgressInfo.sTransferRate = sConvertSpeedForDisplay(dSpeed * 1024);
                        
                        if (nThrottleSpeed != 0)
                            vThrottle((int)(dSpeed * 1024));
                      
                    }
                    // BackgroundWorker raises ProgressChanged through the synchronization context
                    // captured at RunWorkerAsync, or on a pool thread if there was none.
                    UploadbackgroundWorker.ReportProgress(nTotalProgress, oProgressInfo);
                    break;

            }



        }
        /// <summary>
        /// Adds (speed − limit) / 1000, using integer division, times the square of the ceiling of
        /// the larger-over-smaller speed ratio to the running delay, then sleeps. Example: with a
        /// limit of 10240 and a speed of 30720 the delay grows by 20 × 9 = 180 ms, while a speed of
        /// 5120 gives −5 × 4 = −20. A difference under 1000 bytes/s leaves the delay unchanged.
        /// </summary>
        private void vThrottle(int currentUploadSpeed)
        {
            int nDif =  currentUploadSpeed - nThrottleSpeed;// Increment if positive
            double dValue = currentUploadSpeed / (double)nThrottleSpeed;
            if (nThrottleSpeed > currentUploadSpeed)
                dValue = nThrottleSpeed / (double)currentUploadSpeed;

            
            _uploadSleepTime = _uploadSleepTime + (nDif / 1000) * (int)Math.Pow(Math.Ceiling(dValue), 2);


            // Clamped to 0–1000 ms; a negative total resets to 0 and skips the sleep.
            if (_uploadSleepTime > 1000)
                _uploadSleepTime = 1000;
            else if (_uploadSleepTime < 0)
            {
                _uploadSleepTime = 0;
                return;
            }

            Thread.Sleep(_uploadSleepTime);
        }

        public string FormatTimeSpan(TimeSpan ts)
        {
            // Whole hours include the days, so 26 hours show as 26:00:00.
            return String.Format("{0:00}:{1:00}:{2:00}", (int)ts.TotalHours, ts.Minutes, ts.Seconds);
        }

        /// <summary>
        /// Takes bytes per second. Everything up to one MB, including zero, shows as KB/s: 512
        /// gives "0.50 KB/s", and 1,572,864 gives "1.50 MB/s". Only a value that no branch matches,
        /// such as NaN, returns an empty string.
        /// </summary>
        private string sConvertSpeedForDisplay(double dSpeed)
        {

            double KB = 1024.0;
            double MB = 1024 * 1024.0;
            double GB = 1024 * 1024.0 * 1024.0;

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

            return string.Empty;
        }



        /// <summary>
        /// Turns backslashes into forward slashes, e.g. "a\b" becomes "a/b".
        /// </summary>
        private String sNormalizeRemotePath(String sInputString)
        {
            return sInputString.Replace("\\", "/");
        }






        public override void CancelAction()
        {
        }

        public override void PauseAction()
        {
        }

        public override void ResumeAction()
        {
        }


    }
}
