using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using Amazon;
using Amazon.S3;
using FTPManager;
using GenieLog;
using Xunit;

// The jobs share one display and the servers that stubs/servers.sh starts.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FTPManager.Tests
{
    /// <summary>The servers started by stubs/servers.sh, and files and settings for the tests.</summary>
    static class Here
    {
        static Here()
        {
            Program.ologger = new Logger("FTPManager.Tests", new LogSettings(true, LogActionType.Insert, Path.GetTempFileName(), true, true, true));
        }

        public static string Env(string name)
        {
            string value = Environment.GetEnvironmentVariable(name);
            if (string.IsNullOrEmpty(value))
                throw new InvalidOperationException(name + " is not set: run the tests through stubs/servers.sh (see README)");
            return value;
        }

        public static string FtpUser { get { return Env("FTP_USER"); } }
        public static string FtpPassword { get { return Env("FTP_PASSWORD"); } }

        /// <summary>A new folder for one test.</summary>
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ftpmanager-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>A file of random bytes.</summary>
        public static string NewFile(string folder, string name, int size)
        {
            byte[] bytes = new byte[size];
            new Random().NextBytes(bytes);
            string path = Path.Combine(folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            return path;
        }

        public static string Item(string local, string remote, string type = "file")
        {
            return "<item><local type=\"" + type + "\">" + local + "</local><remote>" + remote + "</remote></item>";
        }

        /// <summary>FTP settings for the server on ftpPort, or the one servers.sh started.</summary>
        public static string FtpSettings(string folder, string elements, int ftpPort = 0)
        {
            return Settings(folder, "<server>127.0.0.1</server><port>" + (ftpPort != 0 ? ftpPort.ToString() : Env("FTP_PORT")) +
                "</port><preconfig>false</preconfig><connectiontimeout>30</connectiontimeout>" + elements);
        }

        public static string Settings(string folder, string elements)
        {
            string path = Path.Combine(folder, "settings.xml");
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><settings>" + elements + "</settings>");
            return path;
        }

        /// <summary>The action's switches followed by -u and -p.</summary>
        public static string[] Switches(string user, string password, params string[] action)
        {
            return action.Concat(new[] { "-u", user, "-p", password }).ToArray();
        }

        /// <summary>Runs FTPManager.exe as the backup program does and waits for it to end by itself.</summary>
        public static int RunToEnd(string settings, params string[] switches)
        {
            using (Process process = Start(settings, switches))
                Assert.True(process.WaitForExit(90000), "FTPManager did not end by itself");
            return Result(settings);
        }

        /// <summary>Runs FTPManager.exe until it has written a result, for a window that stays open.</summary>
        public static int RunUntilResult(string settings, params string[] switches)
        {
            using (Process process = Start(settings, switches))
            {
                for (int i = 0; i < 150 && Result(settings) == -1; i++)
                    Thread.Sleep(200);
                if (!process.HasExited) process.Kill();
            }
            return Result(settings);
        }

        public static Process Start(string settings, params string[] switches)
        {
            string arguments = "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FTPManager.exe") + "\" " + string.Join(" ", switches) + " -a \"" + settings + "\"";
            return Process.Start(new ProcessStartInfo("mono", arguments) { UseShellExecute = false });
        }

        /// <summary>The result code in the .output file beside the settings, or -1 where there is none.</summary>
        public static int Result(string settings)
        {
            if (!File.Exists(settings + ".output"))
                return -1;
            XmlDocument output = new XmlDocument();
            output.Load(settings + ".output");
            return int.Parse(output.GetElementsByTagName("result")[0].InnerText);
        }

        public static string[] Skipped(string settings)
        {
            XmlDocument output = new XmlDocument();
            output.Load(settings + ".output");
            return output.SelectNodes("/root/skipped/file").Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        }

        /// <summary>A window that stays open: it has written no result after a while.</summary>
        public static void AssertStaysOpen(string settings, params string[] switches)
        {
            using (Process process = Start(settings, switches))
            {
                Assert.False(process.WaitForExit(10000), "FTPManager ended");
                Assert.Equal(-1, Result(settings));
                process.Kill();
            }
        }

        /// <summary>
        /// Runs FTPManager.exe until the retry dialog is up, closes it as a window manager's close
        /// button does, and waits for the program to end by itself.
        /// </summary>
        public static int RunClosingTheRetryDialog(string settings, params string[] switches)
        {
            using (Process process = Start(settings, switches))
            {
                try
                {
                    X11.Close(StringsResourceFile.StringsResourceFile.IDS_READFILE_INTRRUPTION1);
                    Assert.True(process.WaitForExit(30000), "FTPManager did not end by itself");
                }
                finally
                {
                    if (!process.HasExited) process.Kill();
                }
            }
            return Result(settings);
        }

        /// <summary>A port on this machine where nothing listens.</summary>
        public static int FreePort()
        {
            TcpListener free = new TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        public static T Field<T>(object instance, string name)
        {
            return (T)instance.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(instance);
        }

        public static AmazonS3Client S3()
        {
            return new AmazonS3Client("test", "test", new AmazonS3Config { RegionEndpoint = RegionEndpoint.USEast1, UseHttp = true });
        }

        public static byte[] S3Object(string bucket, string key)
        {
            using (var response = S3().GetObject(bucket, key))
            using (MemoryStream bytes = new MemoryStream())
            {
                response.ResponseStream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        /// <summary>Waits until something listens on the port.</summary>
        public static void WaitForPort(int port)
        {
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) return; }
                catch (SocketException) { Thread.Sleep(200); }
            }
            throw new TimeoutException("nothing listens on port " + port);
        }
    }

    /// <summary>
    /// Joins an FTPUpload or S3Upload as frmUploadDialog does: the settings are parsed, the
    /// connection made and the work started on its own thread, with the test's answers in place
    /// of the error dialog.
    /// </summary>
    class UploadRun
    {
        public readonly Dictionary<string, int> Completed = new Dictionary<string, int>();
        public readonly List<int> ErrorCodes = new List<int>();
        public Func<string, int> Answer = file => 2;
        /// <summary>Called with the file's percentage each time its progress is reported.</summary>
        public Action<int> Progress = percentage => { };
        private readonly OnlineBackupManagerBase upload;
        private readonly ManualResetEventSlim ended = new ManualResetEventSlim();
        private int expected;

        public UploadRun(OnlineBackupManagerBase upload)
        {
            this.upload = upload;
            upload.ActionCompleteEvent += (file, sent, size, code, message) =>
            {
                lock (Completed)
                {
                    Completed.Add(file, code);
                    if (Completed.Count == expected) ended.Set();
                }
            };
            upload.ActionProgressEvent += (local, remote, percentage, total, elapsed, rate) => Progress(percentage);
            upload.ErrorOccuredEvent += (code, message, file) =>
            {
                ErrorCodes.Add(code);
                if (code == 1)
                    return Answer(file);
                ended.Set();
                return 0;
            };
        }

        public int Parse(string settings, string user, string password)
        {
            string host;
            expected = upload.nParseSetings(settings, user, password, out host);
            return expected;
        }

        public void Connect(string user, string password)
        {
            string error;
            bool isConnectionError;
            Assert.True(upload.bConnect(user, password, out error, out isConnectionError), error);
        }

        /// <summary>Starts the work and waits until every item is reported or the run ends.</summary>
        public void Work()
        {
            new Thread(() => upload.DoAction()).Start();
            Assert.True(ended.Wait(120000), "the upload did not end");
        }
    }

    /// <summary>A server of the tests' own, to stop and start again.</summary>
    class OwnServer : IDisposable
    {
        public readonly int Port;
        private readonly string program;
        private readonly string arguments;
        private Process process;

        public OwnServer(string program, string arguments)
        {
            Port = Here.FreePort();
            this.program = program;
            this.arguments = arguments.Replace("{port}", Port.ToString());
            Start();
        }

        public void Start()
        {
            process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            process.BeginErrorReadLine();
            process.BeginOutputReadLine();
            Here.WaitForPort(Port);
        }

        public void Stop()
        {
            process.Kill();
            process.WaitForExit();
        }

        public void Dispose()
        {
            if (!process.HasExited) Stop();
        }
    }

    /// <summary>Sends a window the WM_DELETE_WINDOW message that a window manager's close button sends.</summary>
    static class X11
    {
        [StructLayout(LayoutKind.Sequential)]
        struct XClientMessageEvent
        {
            public int type;
            public IntPtr serial;
            public bool send_event;
            public IntPtr display;
            public IntPtr window;
            public IntPtr message_type;
            public int format;
            // The five longs of data, then the rest of the XEvent union.
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            public IntPtr[] data;
        }

        [DllImport("libX11.so.6")]
        static extern IntPtr XOpenDisplay(string name);
        [DllImport("libX11.so.6")]
        static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport("libX11.so.6")]
        static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr eventMask, ref XClientMessageEvent message);
        [DllImport("libX11.so.6")]
        static extern int XCloseDisplay(IntPtr display);

        /// <summary>Waits up to a minute for the window with this title (xdotool finds it) and asks it to close.</summary>
        public static void Close(string title)
        {
            Process search = Process.Start(new ProcessStartInfo("xdotool", "search --sync --name \"^" + title + "$\"") { UseShellExecute = false, RedirectStandardOutput = true });
            if (!search.WaitForExit(60000)) search.Kill();
            string window = search.StandardOutput.ReadLine();
            Assert.True(window != null, "no window is titled " + title);
            IntPtr display = XOpenDisplay(null);
            XClientMessageEvent message = new XClientMessageEvent { type = 33, display = display, window = new IntPtr(long.Parse(window)), format = 32, data = new IntPtr[17] };
            message.message_type = XInternAtom(display, "WM_PROTOCOLS", false);
            message.data[0] = XInternAtom(display, "WM_DELETE_WINDOW", false);
            XSendEvent(display, message.window, false, IntPtr.Zero, ref message);
            XCloseDisplay(display);
        }
    }
}
