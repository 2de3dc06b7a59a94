// Stand-in for the GenieLog logging library, which can't be had: only the members that
// FTPManager calls. It appends one line a call to the log file that LogSettings names.
using System;
using System.IO;

namespace GenieLog
{
    public enum LogActionStatus { TR_Information, Information, WARNING, SUCCESS }

    public enum LogActionType { Insert, General, NotSet, Error, FILE, PROCESS, INFORMATION, ERROR }

    public class LogSettings
    {
        public string FilePath;

        public LogSettings(bool enabled, LogActionType actionType, string filePath, bool a, bool b, bool c)
        {
            FilePath = filePath;
        }
    }

    public class Logger
    {
        private static readonly object fileLock = new object();
        private readonly LogSettings settings;

        public Logger(string name, LogSettings settings)
        {
            this.settings = settings;
        }

        /// <summary>Appends "time status type message" as one line; safe from several threads.</summary>
        public void LogToFile(string message, LogActionStatus status, LogActionType type)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}\t{3}{4}", DateTime.Now, status, type, message, Environment.NewLine);
            lock (fileLock)
                File.AppendAllText(settings.FilePath, line);
        }
    }
}
