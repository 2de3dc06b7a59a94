// Stand-in for the AmazonS3 upload library, which can't be had: only the members that FTPManager
// calls. It hands the work on to AWSSDK.S3; the SDK's own settings (AWS_ENDPOINT_URL_S3) say
// which server it talks to.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;

namespace AmazonS3
{
    public class AmazonManager
    {
        private AmazonS3Client client;
        private string bucketName;

        /// <summary>Connects and asks the server for the bucket, which must exist.</summary>
        public AmazonManager(string accessKey, string secretKey, string bucketName, bool useSSL)
        {
            this.bucketName = bucketName;
            client = new AmazonS3Client(accessKey, secretKey, new AmazonS3Config
            {
                RegionEndpoint = RegionEndpoint.USEast1,
                UseHttp = !useSSL,
                // S3Upload asks the user whether to retry a network fault, so the SDK doesn't.
                MaxErrorRetry = 0
            });
            AmazonUploader.Run(() => client.GetBucketLocation(bucketName));
        }

        public AmazonUploader GetAmazonUploader(string localFile, string key)
        {
            return new AmazonUploader(client, bucketName, localFile, key);
        }
    }

    public class AmazonUploader
    {
        private const int ProgressStep = 8192;

        public delegate void UploadProgressDelegate(string sourceFile, long transferred, long totalSize);
        public delegate void UploadCompletedDelegate(string sourceFile);
        public delegate void UploadFailedDelegate(string sourceFile, ExceptionType exType, Exception ex);

        /// <summary>Why an upload failed; a network fault is thrown instead.</summary>
        public enum ExceptionType { ServiceRefused = 2 }

        public event UploadProgressDelegate UploadProgress;
        public event UploadCompletedDelegate UploadCompleted;
        public event UploadFailedDelegate UploadFailed;

        /// <summary>Store the object with reduced redundancy.</summary>
        public bool IsRD;
        /// <summary>Have the server encrypt the object with AES-256.</summary>
        public bool UseEncryption;

        private AmazonS3Client client;
        private string bucketName;
        private string localFile;
        private string key;
        private CancellationTokenSource cancellation = new CancellationTokenSource();

        internal AmazonUploader(AmazonS3Client client, string bucketName, string localFile, string key)
        {
            this.client = client;
            this.bucketName = bucketName;
            this.localFile = localFile;
            this.key = key;
        }

        /// <summary>
        /// Uploads the file, raising UploadProgress every 8192 bytes and UploadCompleted once it
        /// is stored; a refusal by the service raises UploadFailed.
        /// </summary>
        public void Start()
        {
            using (ProgressStream body = new ProgressStream(localFile, this))
            {
                PutObjectRequest request = new PutObjectRequest
                {
                    BucketName = bucketName,
                    Key = key,
                    InputStream = body,
                    StorageClass = IsRD ? S3StorageClass.ReducedRedundancy : S3StorageClass.Standard,
                    ServerSideEncryptionMethod = UseEncryption ? ServerSideEncryptionMethod.AES256 : ServerSideEncryptionMethod.None
                };
                try
                {
                    Run(() => client.PutObjectAsync(request, cancellation.Token).GetAwaiter().GetResult());
                }
                catch (AmazonServiceException ex)
                {
                    if (UploadFailed != null) UploadFailed(localFile, ExceptionType.ServiceRefused, ex);
                    return;
                }
            }
            if (UploadCompleted != null) UploadCompleted(localFile);
        }

        /// <summary>Goes on after a Start that failed: S3 stores an object whole, so it is sent again.</summary>
        public void Resume()
        {
            cancellation = new CancellationTokenSource();
            Start();
        }

        /// <summary>Stops the upload in progress.</summary>
        public void Cancel()
        {
            cancellation.Cancel();
        }

        /// <summary>
        /// The file as the SDK reads it to send it: raises UploadProgress each time another 8192
        /// bytes, or the last of the file, have been read, so a slow handler slows the upload.
        /// </summary>
        private class ProgressStream : FileStream
        {
            private AmazonUploader uploader;
            private long reported;

            public ProgressStream(string path, AmazonUploader uploader) : base(path, FileMode.Open, FileAccess.Read, FileShare.Read)
            {
                this.uploader = uploader;
            }

            public override int Read(byte[] array, int offset, int count)
            {
                int read = base.Read(array, offset, count);
                if (Position < reported)
                    reported = 0;
                while (reported < Position && (reported + ProgressStep <= Position || Position == Length))
                {
                    reported = Math.Min(reported + ProgressStep, Length);
                    if (uploader.UploadProgress != null) uploader.UploadProgress(uploader.localFile, reported, Length);
                }
                return read;
            }
        }

        /// <summary>
        /// Throws a network or local file fault that the SDK wrapped as itself, and a connection
        /// dropped while the body is sent as an IOException; a server's error reply stays an
        /// AmazonServiceException with the server's message.
        /// </summary>
        internal static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (ObjectDisposedException ex) when (ex.ObjectName == typeof(NetworkStream).FullName)
            {
                // Mono disposes the connection's stream when the server drops it.
                throw new IOException(ex.Message, ex);
            }
            catch (Exception ex)
            {
                for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                    if ((inner is WebException && ((WebException)inner).Status != WebExceptionStatus.ProtocolError) || inner is IOException || inner is SocketException)
                        throw inner;
                throw;
            }
        }
    }
}
