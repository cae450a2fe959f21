/*
 * Writes timestamped lines to info.log and error.log in a per-plugin folder under the temp
 * directory. Info filters by verbosity before writing. Each Error overload draws a random ID, logs
 * a pointer line with it through Info, then writes the full detail under that ID to error.log.
 * Every write goes through Write, which ensures the folder exists, picks the file and appends one
 * formatted line.
 */
using System;
using System.IO;
using Shared.Core.Logging;

namespace Shared.Core
{
    public class ApplicationLogger
    {
        private enum LoggerType
        {
            Error,
            Info
        }

        public ApplicationLogger(string folderName)
        {
            FolderName = folderName;
        }

        private Verbosity _currentVerbosity;
        private readonly Random _rnd = new Random();

        public string FolderName { get; set; }

        public string RootFolderPath
        {
            get
            {
                // GetTempPath ends in a directory separator, so plain concatenation yields a
                // subfolder of the temp directory.
                return Path.GetTempPath() + "LabTech Plugins/";
            }
        }

        public void Info(string message, Verbosity verb = Verbosity.All)
        {
            // The enum values are compared by their underlying numbers, and _currentVerbosity
            // holds the zero value unless assigned.
            if (_currentVerbosity <= verb)
            {
                Write(message, LoggerType.Info);
            }
        }

        public void Error(Exception exception, Verbosity verb = Verbosity.All)
        {
            // Next's upper bound is exclusive, so the ID runs from 0 to 10287951 and ties the
            // info.log pointer to its error.log entry.
            var errorId = _rnd.Next(10287952);
            Info("*** ERROR - Check Error log for ID " + errorId);
            Write(string.Format("{0}{1}{2}{3}{4}{5}", Environment.NewLine, errorId, Environment.NewLine,
                exception.Message, Environment.NewLine, exception.StackTrace), LoggerType.Error);
        }

        public void Error(Exception exception, string customMessage)
        {
            var errorId = _rnd.Next(10287952);
            Info("*** ERROR - Check Error log for ID " + errorId);
            Write(
                string.Format("{0}{1}{2}{3}{4}{5}{6}{7}", Environment.NewLine, errorId, Environment.NewLine,
                    customMessage, Environment.NewLine, exception.Message, Environment.NewLine, exception.StackTrace),
                LoggerType.Error);
        }

        public void Error(string message)
        {
            var errorId = _rnd.Next(10287952);
            Info("*** ERROR - Check Error log for ID " + errorId);
            // With no exception to draw from, Environment.StackTrace records the caller's stack at
            // logging time.
            Write(string.Format("{0}{1}{2}{3}{4}{5}", Environment.NewLine, errorId, Environment.NewLine,
                message,
                Environment.NewLine, Environment.StackTrace), LoggerType.Error);
        }

        private void Write(string message, LoggerType loggerType)
        {
            // If the folder can't be confirmed, the message is dropped silently.
            if (!EnsureFolderExists())
            {
                return;
            }

            var path = RootFolderPath + FolderName + "/";

            switch (loggerType)
            {
                case LoggerType.Error:
                    File.AppendAllText(path + "error.log", FormatMessage(message, "ERROR"));
                    break;
                case LoggerType.Info:
                    File.AppendAllText(path + "info.log", FormatMessage(message, "INFO"));
                    break;
                default:
                    throw new ArgumentOutOfRangeException("loggerType", loggerType, null);
            }
        }

        private string FormatMessage(string message, string type)
        {
            // The date and time text follows the current culture, and the trailing newline keeps
            // one entry per line.
            return DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " [" + type + "] :: " +
                   message + Environment.NewLine;
        }

        private bool EnsureFolderExists()
        {
            var pluginDir = RootFolderPath + "/" + FolderName;
            // CreateDirectory also creates missing parent folders, and it leaves an existing
            // folder unchanged.
            return Directory.CreateDirectory(pluginDir).Exists;
        }
    }
}
