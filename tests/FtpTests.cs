/*
 * Tests the FTP side of FTPManager against a live FTP server. Some tests run the whole program
 * with command line switches and check the number it ends with. Others drive FTPUpload step by
 * step through UploadRun: Parse, then Connect, then Work, in that order. Uploads are checked by
 * reading the server's files straight from disk under FTP_ROOT. The error tests answer the upload
 * error dialog with ErrorOption numbers (1 skip, 2 abort, 3 retry) through UploadRun.Answer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using FTPManager.FTPHandler;
using FTPS.Client;
using Xunit;

namespace FTPManager.Tests
{
    public class FtpTests
    {
        /// <summary>
        /// Maps a path on the server to the local file the server stores it in, so the test can
        /// compare bytes directly.
        /// </summary>
        private static string Remote(string dir, string path)
        {
            return Path.Combine(Here.Env("FTP_ROOT"), dir, path);
        }

        /// <summary>
        /// Puts the test FTP user and password ahead of the action switches, such as "-tu" or
        /// "-check".
        /// </summary>
        private static string[] Login(params string[] action)
        {
            return Here.Switches(Here.FtpUser, Here.FtpPassword, action);
        }

        #region Jobs

        /// <summary>
        /// The remote paths in the settings use backslashes, but they must arrive under dir with
        /// forward slashes. For example, x\y\b.txt becomes dir/x/y/b.txt. The folder item "sub" is
        /// listed too, yet only the three files are compared.
        /// </summary>
        [Fact]
        public void UploadPutsEveryFileAtDirAndRemotePath()
        {
            string folder = Here.NewFolder(), dir = Path.GetFileName(folder);
            string a = Here.NewFile(folder, "a.bin", 70000), b = Here.NewFile(folder, "sub/b.txt", 900), c = Here.NewFile(folder, "c.dat", 20000);
            string settings = Here.FtpSettings(folder, "<passive>false</passive><dir>" + dir + "</dir>" + Here.Item(a, "a.bin") +
                Here.Item(b, @"x\y\b.txt") + Here.Item(c, @"x\c.dat") + Here.Item(Path.Combine(folder, "sub"), "sub", "folder"));

            Assert.Equal(0, Here.RunToEnd(settings, Login("-tu")));

            Assert.Equal(File.ReadAllBytes(a), File.ReadAllBytes(Remote(dir, "a.bin")));
            Assert.Equal(File.ReadAllBytes(b), File.ReadAllBytes(Remote(dir, "x/y/b.txt")));
            Assert.Equal(File.ReadAllBytes(c), File.ReadAllBytes(Remote(dir, "x/c.dat")));
        }

        [Fact]
        public void UploadWithASpeedLimitIsSlowedButCompletes()
        {
            string folder = Here.NewFolder(), dir = Path.GetFileName(folder);
            string a = Here.NewFile(folder, "a.bin", 200000);
            // A speedlimit of 50 means 51200 bytes a second, as
            // SpeedLimitIsInKilobytesWithAFloorOfTen shows.
            string settings = Here.FtpSettings(folder, "<passive>true</passive><speedlimit>50</speedlimit><dir>" + dir + "</dir>" + Here.Item(a, "a.bin"));

            Stopwatch watch = Stopwatch.StartNew();
            Assert.Equal(0, Here.RunToEnd(settings, Login("-tu")));

            Assert.Equal(File.ReadAllBytes(a), File.ReadAllBytes(Remote(dir, "a.bin")));
            Assert.True(watch.Elapsed > TimeSpan.FromSeconds(5.5), "not slowed: " + watch.Elapsed);
        }

        [Fact]
        public void CheckWithTheRightPasswordStaysOpenWithoutAResult()
        {
            string folder = Here.NewFolder();
            // The check must stay open and write no result when the right password is given.
            Here.AssertStaysOpen(Here.FtpSettings(folder, "<passive>true</passive><dir></dir>"), Login("-check"));
        }

        [Fact]
        public void CheckWithAWrongPasswordWritesConnectionFailure()
        {
            string settings = Here.FtpSettings(Here.NewFolder(), "<passive>true</passive><dir></dir>");

            // A wrong password must end with 3, the same number as closing the retry dialog of a
            // failed connection further down.
            Assert.Equal(3, Here.RunUntilResult(settings, "-check", "-u", Here.FtpUser, "-p", "wrong" + Here.FtpPassword));
        }

        [Theory]
        [InlineData("-check")]
        [InlineData("-tu")]
        public void SettingsWithoutServerWriteSettingsErrorAndEnd(string action)
        {
            string folder = Here.NewFolder();
            // Every required element is present except server, so both actions must end with 2.
            string settings = Here.Settings(folder, "<port>21</port><dir></dir><passive>true</passive><preconfig>false</preconfig><connectiontimeout>30</connectiontimeout>");

            Assert.Equal(2, Here.RunToEnd(settings, Login(action)));
        }

        #endregion

        #region Settings

        [Fact]
        public void ParseCountsItemsAndJoinsDirWithTheRemotePath()
        {
            string folder = Here.NewFolder();
            string a = Here.NewFile(folder, "a.bin", 10);
            string items = Here.Item(a, @"x\y\a.bin") + Here.Item(folder, "all", "folder");

            FTPUpload upload = new FTPUpload();
            // Parse returns the number of items, here 2: one file and one folder. The file's
            // remote path is dir, then "/", then the remote path with its backslashes turned to
            // slashes: backup/x/y/a.bin.
            Assert.Equal(2, new UploadRun(upload).Parse(Here.FtpSettings(folder, "<passive>true</passive><dir>backup</dir>" + items), "u", "p"));
            Assert.Equal("backup/x/y/a.bin", Here.Field<Dictionary<string, string>>(upload, "DicFilesTobeUploaded")[a]);

            upload = new FTPUpload();
            new UploadRun(upload).Parse(Here.FtpSettings(folder, "<passive>true</passive><dir></dir>" + items), "u", "p");
            // With an empty dir, no leading slash is added.
            Assert.Equal("x/y/a.bin", Here.Field<Dictionary<string, string>>(upload, "DicFilesTobeUploaded")[a]);
        }

        [Fact]
        public void ParseFailsWithoutARequiredElement()
        {
            string folder = Here.NewFolder();
            // The port is left out here, and Parse reports that with -99.
            string settings = Here.Settings(folder, "<server>127.0.0.1</server><dir></dir><passive>true</passive><preconfig>false</preconfig><connectiontimeout>30</connectiontimeout>");

            Assert.Equal(-99, new UploadRun(new FTPUpload()).Parse(settings, "u", "p"));
        }

        /// <summary>
        /// The limit is given in kilobytes with a floor of ten. So 4 is raised to 10 × 1024 =
        /// 10240, and 50 gives 50 × 1024 = 51200. 0 stays 0 instead of being raised to the floor.
        /// </summary>
        [Theory]
        [InlineData("4", 10240)]
        [InlineData("50", 51200)]
        [InlineData("0", 0)]
        public void SpeedLimitIsInKilobytesWithAFloorOfTen(string limit, int bytesPerSecond)
        {
            string folder = Here.NewFolder();
            FTPUpload upload = new FTPUpload();
            new UploadRun(upload).Parse(Here.FtpSettings(folder, "<passive>true</passive><dir></dir><speedlimit>" + limit + "</speedlimit>"), "u", "p");

            Assert.Equal(bytesPerSecond, Here.Field<int>(upload, "nThrottleSpeed"));
        }

        #endregion

        #region Errors

        /// <summary>Uploads a listed file that does not exist, then a.bin, with the test's answer to the error.</summary>
        private static UploadRun RunWithAMissingFile(Func<string, int> answer, out string missing, out string a, out string dir)
        {
            string folder = Here.NewFolder();
            dir = Path.GetFileName(folder);
            missing = Path.Combine(folder, "missing.bin");
            a = Here.NewFile(folder, "a.bin", 5000);
            // The missing file is listed first, so its error is answered before a.bin is sent.
            string settings = Here.FtpSettings(folder, "<passive>false</passive><dir>" + dir + "</dir>" + Here.Item(missing, "missing.bin") + Here.Item(a, "a.bin"));
            UploadRun run = new UploadRun(new FTPUpload()) { Answer = answer };

            run.Parse(settings, Here.FtpUser, Here.FtpPassword);
            run.Connect(Here.FtpUser, Here.FtpPassword);
            run.Work();
            return run;
        }

        [Fact]
        public void SkipReportsTheFailedItemAndUploadsTheRest()
        {
            string missing, a, dir;
            // Always answers 1, Skip_File. The missing file must be reported with -99 and a.bin
            // with 0.
            UploadRun run = RunWithAMissingFile(file => 1, out missing, out a, out dir);

            Assert.Equal(-99, run.Completed[missing]);
            Assert.Equal(0, run.Completed[a]);
            Assert.Equal(File.ReadAllBytes(a), File.ReadAllBytes(Remote(dir, "a.bin")));
        }

        [Fact]
        public void SkipAfterARetrySendsTheNextFileWholeOnAClientWithTheSettings()
        {
            int answers = 0;
            string missing, a, dir;
            // The retry finds an older a.bin on the server, which the next file must replace.
            UploadRun run = RunWithAMissingFile(file =>
            {
                // The first answer is 3, Retry, and every later answer is 1, Skip_File. The older
                // file goes into the remote folder named after the local folder, which is the dir
                // used in the settings.
                if (++answers > 1) return 1;
                string older = Remote(Path.GetFileName(Path.GetDirectoryName(file)), "a.bin");
                Directory.CreateDirectory(Path.GetDirectoryName(older));
                File.WriteAllBytes(older, new byte[3000]);
                return 3;
            }, out missing, out a, out dir);

            Assert.Equal(-99, run.Completed[missing]);
            Assert.Equal(File.ReadAllBytes(a), File.ReadAllBytes(Remote(dir, "a.bin")));
            // After the retry, the client must still be built from the settings: passive false
            // gives Active mode, and the timeout must be 30000 milliseconds.
            FTPSClient client = Here.Field<FTPSClient>(Here.Field<FTPUpload>(run, "upload"), "oFTPClient");
            Assert.Equal(EDataConnectionMode.Active, client.dataConnectionMode);
            Assert.Equal(30000, client.timeout);
        }

        [Fact]
        public void AReplyOtherThan550AsksTheUser()
        {
            string folder = Here.NewFolder();
            string a = Here.NewFile(folder, "a.bin", 5000);
            // A server that stores ASCII names only refuses the name with 501.
            using (OwnServer server = new OwnServer("/usr/bin/env", "LC_ALL=C PYTHONUTF8=0 PYTHONCOERCECLOCALE=0 /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p {port} -w -d " + folder + " -u u -P p"))
            {
                UploadRun run = new UploadRun(new FTPUpload()) { Answer = file => 1 };

                run.Parse(Here.FtpSettings(folder, "<passive>true</passive><dir></dir>" + Here.Item(a, "\u00fc.bin"), server.Port), "u", "p");
                run.Connect("u", "p");
                run.Work();

                // Exactly one error code, 1, must be reported, and the file must be reported with
                // -99.
                Assert.Equal(new[] { 1 }, run.ErrorCodes);
                Assert.Equal(-99, run.Completed[a]);
            }
        }

        [Fact]
        public void AbortEndsTheRunWithTheAbortReport()
        {
            string missing, a, dir;
            UploadRun run = RunWithAMissingFile(file => 2, out missing, out a, out dir);

            // Answering 2 at the first error must report the codes 1 and then 2 and no item at
            // all. a.bin must never reach the server.
            Assert.Equal(new[] { 1, 2 }, run.ErrorCodes);
            Assert.Empty(run.Completed);
            Assert.False(File.Exists(Remote(dir, "a.bin")));
        }

        [Fact]
        public void RetryResumesTheFileAfterTheServerComesBack()
        {
            string folder = Here.NewFolder();
            string a = Here.NewFile(folder, "a.bin", 100000);
            using (OwnServer server = new OwnServer("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p {port} -w -d " + folder + " -u u -P p"))
            {
                string settings = Here.FtpSettings(folder, "<passive>true</passive><dir>up</dir>" + Here.Item(a, "a.bin"), server.Port);
                // The answer restarts the server before choosing 3, Retry, so the retried transfer
                // can reach it.
                UploadRun run = new UploadRun(new FTPUpload()) { Answer = file => { server.Start(); return 3; } };

                run.Parse(settings, "u", "p");
                run.Connect("u", "p");
                // What a transfer that broke off left on the server.
                Directory.CreateDirectory(Path.Combine(folder, "up"));
                // Leaves the first 30000 of a.bin's 100000 bytes on the server. The server is then
                // stopped after Connect, so the first transfer fails.
                File.WriteAllBytes(Path.Combine(folder, "up", "a.bin"), File.ReadAllBytes(a).Take(30000).ToArray());
                server.Stop();
                run.Work();

                Assert.Equal(new[] { 1 }, run.ErrorCodes);
                Assert.Equal(0, run.Completed[a]);
                // The file on the server must end up equal to the whole local file.
                Assert.Equal(File.ReadAllBytes(a), File.ReadAllBytes(Path.Combine(folder, "up", "a.bin")));
            }
        }

        [Fact]
        public void ClosingTheRetryDialogOfAFailedConnectionWritesConnectionFailure()
        {
            string folder = Here.NewFolder();
            // FreePort gives a port where no server listens, so the connection fails and the retry
            // dialog appears.
            string settings = Here.FtpSettings(folder, "<passive>true</passive><dir></dir>" + Here.Item(Here.NewFile(folder, "a.bin", 10), "a.bin"), Here.FreePort());

            Assert.Equal(3, Here.RunClosingTheRetryDialog(settings, Login("-tu")));
        }

        #endregion
    }
}
