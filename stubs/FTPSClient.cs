// Stand-in for the FTPS client library (namespaces FTPS.Client and FTPS.Common), which can't be
// had: only the members that FTPManager calls. It hands the work on to FluentFTP.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using FluentFTP;
using FluentFTP.Exceptions;
using FTPS.Common;

namespace FTPS.Client
{
    public enum ESSLSupportMode { None, ClearText, UseExplicitSSL, UseImplicitSSL }

    public enum EDataConnectionMode { Passive, Active }

    public enum ETransferActions { UploadProgress, UploadFileComplete, DownloadProgress, DownloadFileComplete, Upload }

    /// <summary>Told of a transfer's progress; setting cancel to true stops it.</summary>
    public delegate void FileTransferCallback(FTPSClient sender, ETransferActions action, string localObjectName, string remoteObjectName, ulong fileTransmittedBytes, ulong? fileTransferSize, ref bool cancel);

    public class FTPSClient : IDisposable
    {
        private FtpClient client;

        public EDataConnectionMode dataConnectionMode = EDataConnectionMode.Passive;

        /// <summary>Connect and read timeout in milliseconds.</summary>
        public int timeout = 120000;

        public void Connect(string hostname, NetworkCredential credential, ESSLSupportMode sslSupportMode, RemoteCertificateValidationCallback userValidateServerCertificateCallback, int port)
        {
            client = new FtpClient(hostname, credential, port);
            client.Config.EncryptionMode = sslSupportMode == ESSLSupportMode.UseExplicitSSL ? FtpEncryptionMode.Explicit
                : sslSupportMode == ESSLSupportMode.UseImplicitSSL ? FtpEncryptionMode.Implicit : FtpEncryptionMode.None;
            client.Config.DataConnectionType = dataConnectionMode == EDataConnectionMode.Active ? FtpDataConnectionType.AutoActive : FtpDataConnectionType.AutoPassive;
            client.Config.ConnectTimeout = client.Config.ReadTimeout = client.Config.DataConnectionConnectTimeout = client.Config.DataConnectionReadTimeout = timeout;
            if (userValidateServerCertificateCallback != null)
                client.ValidateCertificate += (c, e) => e.Accept = userValidateServerCertificateCallback(c, e.Certificate, e.Chain, e.PolicyErrors);
            Run(() => client.Connect());
        }

        /// <summary>
        /// Uploads a local file, reporting UploadProgress from 0 up to the file's size and then,
        /// once the server has confirmed it, UploadFileComplete. With resume, the upload goes on
        /// from the remote file's length.
        /// </summary>
        public void PutFile(string localFilename, string remoteFilename, FileTransferCallback transferCallback, bool resume)
        {
            Run(() =>
            {
                using (FileStream local = File.OpenRead(localFilename))
                {
                    ulong size = (ulong)local.Length;
                    long sent = resume ? Math.Max(client.GetFileSize(remoteFilename), 0) : 0;
                    bool cancel = false;
                    local.Seek(sent, SeekOrigin.Begin);
                    using (Stream remote = sent > 0 ? client.OpenAppend(remoteFilename) : client.OpenWrite(remoteFilename))
                    {
                        transferCallback(this, ETransferActions.UploadProgress, localFilename, remoteFilename, 0, size, ref cancel);
                        byte[] buffer = new byte[8192];
                        int read;
                        while (!cancel && (read = local.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            remote.Write(buffer, 0, read);
                            sent += read;
                            transferCallback(this, ETransferActions.UploadProgress, localFilename, remoteFilename, (ulong)sent, size, ref cancel);
                        }
                    }
                    // The server's reply to the transfer: the file is stored once it says so.
                    FtpReply reply = client.GetReply();
                    if (!reply.Success)
                        throw new FtpCommandException(reply);
                    if (!cancel)
                        transferCallback(this, ETransferActions.UploadFileComplete, localFilename, remoteFilename, (ulong)sent, size, ref cancel);
                }
            });
        }

        /// <summary>Makes the remote folder where it is missing.</summary>
        public void EnsureDir(string remoteDir, FileTransferCallback transferCallback)
        {
            Run(() =>
            {
                if (!client.DirectoryExists(remoteDir))
                    client.CreateDirectory(remoteDir);
            });
        }

        /// <summary>Ends the session once the transfers are done.</summary>
        public void CloseDataConnection()
        {
            if (client != null && client.IsConnected)
                Run(() => client.Disconnect());
        }

        /// <summary>Drops the connection without a QUIT, which a broken one would not answer.</summary>
        public void Dispose()
        {
            if (client == null)
                return;
            client.Config.DisconnectWithQuit = false;
            client.Dispose();
        }

        /// <summary>
        /// Turns FluentFTP's exceptions into the ones FTPManager catches: a server reply into
        /// FTPCommandException, a wrapped local or network fault into itself, a server that can't
        /// be reached (FluentFTP's TimeoutException) into IOException, the rest into FTPException.
        /// </summary>
        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Exception translated = Translate(ex);
                if (translated == ex)
                    throw;
                throw translated;
            }
        }

        private static Exception Translate(Exception ex)
        {
            FtpCommandException commandException = ex as FtpCommandException;
            if (commandException != null)
                return new FTPCommandException(commandException.Message, Convert.ToInt32(commandException.CompletionCode));
            if (ex is FtpException)
                return ex.InnerException != null ? Translate(ex.InnerException) : new FTPException(ex.Message);
            if (ex is TimeoutException)
                return new IOException(ex.Message, ex);
            return ex;
        }
    }
}

namespace FTPS.Common
{
    public class FTPException : Exception
    {
        public FTPException(string message) : base(message) { }
    }

    public class FTPCommandException : FTPException
    {
        /// <summary>The server's reply code, for example 550.</summary>
        public int ErrorCode;

        public FTPCommandException(string message, int errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}
