/*
 * Appends lines to a log file in a "Logs" folder beside the executable. The first call creates
 * that folder and a time-stamped file name. Every AddLine call goes through
 * InitialiseFilePathName, which does work only while the path is still empty.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Utilities
{
    internal static class Logger
    {
        private static readonly FileHelper _fileHelper = new FileHelper();
        private static string _logFilePathName = string.Empty;

        public static void OpenLogPath()
        {
            InitialiseFilePathName();

            Process.Start(new ProcessStartInfo(Path.GetDirectoryName(_logFilePathName)) { UseShellExecute = true });
        }

        /// <summary>
        /// Runs string.Format, so literal braces in format must be doubled; the one-argument
        /// overload below writes its text unformatted.
        /// </summary>
        public static void AddLine(string format, params object[] arguments)
        {
            AddLine(string.Format(format, arguments));
        }

        public static void AddLine(string line)
        {
            InitialiseFilePathName();
            _fileHelper.AppendLineToFile(line);
        }

        private static void InitialiseFilePathName()
        {
            if (string.IsNullOrEmpty(_logFilePathName))
            {
                DateTime currentTime = DateTime.Now;

                _logFilePathName = Helper.GetApplicationPath("Logs");
                FileHelper.FileStatus status = _fileHelper.CreateDirectory(_logFilePathName);

                // If the folder cannot be created, the path keeps the folder name, so later calls
                // do not retry.
                if (status == FileHelper.FileStatus.StatusOK)
                {
                    _logFilePathName = Path.Combine(_logFilePathName, $"CircleReaderFirmwareTool_{currentTime.ToString("ddMMMyyyy_HHHmmss")}.log");
                    _fileHelper.SetPathFileName(_logFilePathName);
                }
            }
        }
    }
}
