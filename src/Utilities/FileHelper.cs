using System;
using System.Collections.Generic;
using System.IO;

namespace Utilities
{
    /// <summary>
    /// Reads a text file into lines, creates folders and appends lines to one file.
    /// </summary>
    internal class FileHelper
    {
        public enum FileStatus { StatusOK, ReadSuccess, FileNotFound, StatusFailed };

        private List<string> _lines = new List<string>();
        private string _pathFileName = string.Empty;

        /// <summary>
        /// The lines of the last file read.
        /// </summary>
        public List<string> Lines
        {
            get { return _lines; }
        }

        public FileStatus ReadFile(string pathFileName)
        {
            FileStatus status = FileStatus.ReadSuccess;
            _lines = new List<string>();

            try
            {
                _lines.AddRange(File.ReadAllLines(pathFileName));
            }
            catch (FileNotFoundException)
            {
                status = FileStatus.FileNotFound;
            }
            catch (DirectoryNotFoundException)
            {
                status = FileStatus.FileNotFound;
            }
            catch (Exception)
            {
                status = FileStatus.StatusFailed;
            }

            return status;
        }

        public FileStatus CreateDirectory(string path)
        {
            FileStatus status = FileStatus.StatusOK;

            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception)
            {
                status = FileStatus.StatusFailed;
            }

            return status;
        }

        /// <summary>
        /// Sets the file that AppendLineToFile writes to.
        /// </summary>
        public void SetPathFileName(string pathFileName)
        {
            _pathFileName = pathFileName;
        }

        /// <summary>
        /// Appends the line to the file set by SetPathFileName; does nothing when none is set.
        /// </summary>
        public void AppendLineToFile(string line)
        {
            if (!string.IsNullOrEmpty(_pathFileName))
            {
                try
                {
                    File.AppendAllText(_pathFileName, line + Environment.NewLine);
                }
                catch (Exception)
                {
                    // A log line that cannot be written is dropped.
                }
            }
        }
    }
}
