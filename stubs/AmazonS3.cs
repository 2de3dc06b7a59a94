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
                ProgressUpdateInterval = AmazonUploader.ProgressStep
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
        internal const int ProgressStep = 8192;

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
            PutObjectRequest request = new PutObjectRequest
            {
                BucketName = bucketName,
                Key = key,
                FilePath = localFile,
                StorageClass = IsRD ? S3StorageClass.ReducedRedundancy : S3StorageClass.Standard,
                ServerSideEncryptionMethod = UseEncryption ? ServerSideEncryptionMethod.AES256 : ServerSideEncryptionMethod.None
            };
            long reported = 0;
            request.StreamTransferProgress = (sender, e) =>
            {
                while (reported < e.TransferredBytes && (reported + ProgressStep <= e.TransferredBytes || e.TransferredBytes == e.TotalBytes))
                {
                    reported = Math.Min(reported + ProgressStep, e.TotalBytes);
                    if (UploadProgress != null) UploadProgress(localFile, reported, e.TotalBytes);
                }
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
        /// Throws a network or local file fault that the SDK wrapped as itself; a server's error
        /// reply stays an AmazonServiceException with the server's message.
        /// </summary>
        internal static void Run(Action action)
        {
            try
            {
                action();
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
