/*
 * Tests S3 uploads in two ways: by running FTPManager.exe with -s3 against the bucket named by
 * S3_BUCKET and reading the result code from the .output file, and in process through UploadRun,
 * which parses, connects and works an S3Upload while answering its error events. Job tests read
 * the stored objects back through Here.S3() to compare bytes, storage class and encryption.
 * Settings tests read private fields by reflection after parsing. Tests that move
 * AWS_ENDPOINT_URL_S3 restore it in finally, because tests run one at a time and share the process
 * environment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Amazon.S3.Model;
using FTPManager.FTPHandler;
using Xunit;

namespace FTPManager.Tests
{
    public class S3Tests
    {
        private static string Bucket { get { return Here.Env("S3_BUCKET"); } }

        /// <summary>
        /// Given to the program as -u and -p through Login, and to Parse and Connect in the
        /// in-process runs.
        /// </summary>
        private const string AccessKey = "ACCESSKEY", SecretKey = "SECRETKEY";

        private static string[] Login(params string[] action)
        {
            return Here.Switches(AccessKey, SecretKey, action);
        }

        #region Jobs

        [Fact]
        public void UploadStoresEveryFileUnderInitialDirectoryWithTheAskedStorage()
        {
            // The prefix is the test folder's random name, so each test stores its keys apart from
            // the others in the shared bucket.
            string folder = Here.NewFolder(), prefix = Path.GetFileName(folder);
            string a = Here.NewFile(folder, "a.bin", 70000), b = Here.NewFile(folder, "sub/b.txt", 900), c = Here.NewFile(folder, "c.dat", 20000);
            // InitialDirectory ends in a backslash and the remote path uses one too, yet the keys
            // read back are prefix/sub/b.txt: backslashes become slashes and no slash is doubled.
            // RRD and ServerAES set to 1 show up as REDUCED_REDUNDANCY and AES256.
            string settings = Here.Settings(folder, "<BucketName>" + Bucket + "</BucketName><InitialDirectory>" + prefix + @"\</InitialDirectory><RRD>1</RRD><ServerAES>1</ServerAES>" +
                Here.Item(a, "a.bin") + Here.Item(b, @"sub\b.txt") + Here.Item(c, "c.dat"));

            Assert.Equal(0, Here.RunToEnd(settings, Login("-s3")));

            foreach (var stored in new[] { Tuple.Create(a, "a.bin"), Tuple.Create(b, "sub/b.txt"), Tuple.Create(c, "c.dat") })
            {
                string key = prefix + "/" + stored.Item2;
                Assert.Equal(File.ReadAllBytes(stored.Item1), Here.S3Object(Bucket, key));
                GetObjectMetadataResponse metadata = Here.S3().GetObjectMetadata(Bucket, key);
                Assert.Equal("REDUCED_REDUNDANCY", metadata.StorageClass.Value);
                Assert.Equal("AES256", metadata.ServerSideEncryptionMethod.Value);
            }
        }

        [Fact]
        public void AFolderItemIsListedAsSkippedAndTheFilesAreStored()
        {
            string folder = Here.NewFolder(), prefix = Path.GetFileName(folder);
            string a = Here.NewFile(folder, "a.bin", 3000), sub = Path.Combine(folder, "sub");
            Directory.CreateDirectory(sub);
            string settings = Here.Settings(folder, "<BucketName>" + Bucket + "</BucketName><InitialDirectory>" + prefix + "</InitialDirectory>" +
                Here.Item(sub, "sub", "folder") + Here.Item(a, "a.bin"));

            // Result 1 still counts as an ended job: the folder item goes to the skipped list
            // while the file item is stored.
            Assert.Equal(1, Here.RunToEnd(settings, Login("-s3")));

            Assert.Equal(new[] { sub }, Here.Skipped(settings));
            Assert.Equal(File.ReadAllBytes(a), Here.S3Object(Bucket, prefix + "/a.bin"));
        }

        [Fact]
        public void AMissingLocalFileWritesSettingsErrorAndEnds()
        {
            string folder = Here.NewFolder();
            string settings = Here.Settings(folder, "<BucketName>" + Bucket + "</BucketName>" + Here.Item(Path.Combine(folder, "missing.bin"), "missing.bin"));

            // Result 2 comes from parsing the settings, so the missing file is found before any
            // upload.
            Assert.Equal(2, Here.RunToEnd(settings, Login("-s3")));
        }

        [Fact]
        public void CheckWithAnExistingBucketStaysOpenWithoutAResult()
        {
            string folder = Here.NewFolder();
            // With -check and a bucket that exists, the window stays up and no .output is written.
            Here.AssertStaysOpen(Here.Settings(folder, "<BucketName>" + Bucket + "</BucketName>"), Login("-check", "-s3"));
        }

        [Fact]
        public void CheckWithAMissingBucketWritesConnectionFailure()
        {
            string settings = Here.Settings(Here.NewFolder(), "<BucketName>no-such-bucket</BucketName>");

            // RunUntilResult is used because the window may stay open after writing its result; 3
            // is the connection failure.
            Assert.Equal(3, Here.RunUntilResult(settings, Login("-check", "-s3")));
        }

        #endregion

        #region Settings

        [Fact]
        public void InitialDirectoryLosesItsTrailingSlashes()
        {
            string folder = Here.NewFolder();
            string a = Here.NewFile(folder, "a.bin", 10);
            S3Upload upload = new S3Upload();

            // Trailing slashes are dropped before joining, so daily\week\ and x\a.bin give
            // daily/week/x/a.bin.
            new UploadRun(upload).Parse(Here.Settings(folder, @"<InitialDirectory>daily\week\</InitialDirectory>" + Here.Item(a, @"x\a.bin")), "k", "s");

            Assert.Equal("daily/week/x/a.bin", Here.Field<Dictionary<string, string>>(upload, "DicFilesTobeUploaded")[a]);
        }

        [Theory]
        [InlineData("1", true)]
        [InlineData("true", false)]
        public void OnlyOneTurnsAFlagOn(string value, bool on)
        {
            S3Upload upload = new S3Upload();

            new UploadRun(upload).Parse(Here.Settings(Here.NewFolder(), "<SSL>" + value + "</SSL><RRD>" + value + "</RRD><ServerAES>" + value + "</ServerAES>"), "k", "s");

            // Only the value "1" turns the flags on; "true" leaves all three off.
            Assert.Equal(new[] { on, on, on }, new[] { Here.Field<bool>(upload, "bUseSSL"), Here.Field<bool>(upload, "bRRD"), Here.Field<bool>(upload, "bAES") });
        }

        #endregion

        #region Errors

        /// <summary>Uploads a file that is gone after the settings are read, then a.bin, with the test's answer to the error.</summary>
        private static UploadRun RunWithAFileGone(int answer, out string gone, out string a, out string prefix)
        {
            string folder = Here.NewFolder();
            prefix = Path.GetFileName(folder);
            gone = Here.NewFile(folder, "gone.bin", 100);
            a = Here.NewFile(folder, "a.bin", 5000);
            string settings = Here.Settings(folder, "<BucketName>" + Bucket + "</BucketName><InitialDirectory>" + prefix + "</InitialDirectory>" + Here.Item(gone, "gone.bin") + Here.Item(a, "a.bin"));
            UploadRun run = new UploadRun(new S3Upload()) { Answer = file => answer };

            // The file is deleted after Parse and before Connect, so parsing finds it and the
            // failure comes up during Work as error code 1, which gets the test's answer.
            run.Parse(settings, AccessKey, SecretKey);
            File.Delete(gone);
            run.Connect(AccessKey, SecretKey);
            run.Work();
            return run;
        }

        [Fact]
        public void SkipReportsTheFailedItemAndStoresTheRest()
        {
            string gone, a, prefix;
            UploadRun run = RunWithAFileGone(1, out gone, out a, out prefix);

            // Answer 1 skips: the lost file is reported with code -99, and a.bin is still stored
            // with 0.
            Assert.Equal(-99, run.Completed[gone]);
            Assert.Equal(0, run.Completed[a]);
            Assert.Equal(File.ReadAllBytes(a), Here.S3Object(Bucket, prefix + "/a.bin"));
        }

        [Fact]
        public void AbortEndsTheRunWithTheAbortReport()
        {
            string gone, a, prefix;
            UploadRun run = RunWithAFileGone(2, out gone, out a, out prefix);

            // Answer 2 aborts: a second error with code 2 follows, UploadRun stops waiting on it,
            // and nothing is reported or stored under the prefix.
            Assert.Equal(new[] { 1, 2 }, run.ErrorCodes);
            Assert.Empty(run.Completed);
            Assert.Empty(Here.S3().ListObjectsV2(new ListObjectsV2Request { BucketName = Bucket, Prefix = prefix }).S3Objects);
        }

        [Fact]
        public void RetryStoresTheFileWholeAfterTheServerComesBack()
        {
            string folder = Here.NewFolder();
            string a = Here.NewFile(folder, "a.bin", 400000);
            string endpoint = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_S3");
            // A server of the test's own, on a free port, so it can be stopped in the middle of a
            // transfer.
            using (OwnServer server = new OwnServer("python3", "-m moto.server -H 127.0.0.1 -p {port}"))
            {
                // Both S3Upload and Here.S3() read this variable, so they both reach the test's
                // own server.
                Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", "http://127.0.0.1:" + server.Port);
                try
                {
                    Here.S3().PutBucket("own");
                    // The speed limit keeps the file on the way while the server stops.
                    string settings = Here.Settings(folder, "<BucketName>own</BucketName><speedlimit>100</speedlimit>" + Here.Item(a, "a.bin"));
                    int stopped = 0;
                    // On the error, the server is started again and the bucket made again before
                    // answering 3, which retries.
                    UploadRun run = new UploadRun(new S3Upload()) { Answer = file => { server.Start(); Here.S3().PutBucket("own"); return 3; } };
                    // The first report above 0 percent stops the server; Interlocked.Exchange
                    // makes later reports leave it alone.
                    run.Progress = percentage => { if (percentage > 0 && Interlocked.Exchange(ref stopped, 1) == 0) server.Stop(); };

                    run.Parse(settings, AccessKey, SecretKey);
                    run.Connect(AccessKey, SecretKey);
                    run.Work();

                    // A single error and the whole file's bytes under a.bin show that the retry
                    // sent the file complete after the server came back.
                    Assert.Equal(new[] { 1 }, run.ErrorCodes);
                    Assert.Equal(0, run.Completed[a]);
                    Assert.Equal(File.ReadAllBytes(a), Here.S3Object("own", "a.bin"));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", endpoint);
                }
            }
        }

        [Fact]
        public void ClosingTheRetryDialogOfAFailedConnectionWritesConnectionFailure()
        {
            string folder = Here.NewFolder();
            string settings = Here.Settings(folder, "<BucketName>" + Bucket + "</BucketName>" + Here.Item(Here.NewFile(folder, "a.bin", 10), "a.bin"));
            string endpoint = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_S3");
            // Nothing listens on a free port, so the connection fails and the retry dialog comes
            // up; closing it gives result 3.
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", "http://127.0.0.1:" + Here.FreePort());
            try
            {
                Assert.Equal(3, Here.RunClosingTheRetryDialog(settings, Login("-s3")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", endpoint);
            }
        }

        #endregion
    }
}
