using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Utilities
{
    /// <summary>
    /// Reads an ini file made of "key=value" or "key=value1,value2,..." lines into one array of
    /// trimmed fields a line. Blank lines and lines starting with ';' are skipped.
    /// </summary>
    internal class Ini
    {
        private readonly string _iniPathFileName;
        private bool _filePresent;
        private bool _fileValid;
        private readonly List<string[]> _iniLines = new List<string[]>();

        /// <summary>
        /// Reads the file at once; an empty path means the working folder.
        /// </summary>
        public Ini(string iniPath, string iniFileName)
        {
            _iniPathFileName = Path.Combine(string.IsNullOrEmpty(iniPath) ? "." : iniPath, iniFileName);

            ReadIniFile();
        }

        public bool FilePresent
        {
            get { return _filePresent; }
        }

        public bool FileValid
        {
            get { return _fileValid; }
            protected set { _fileValid = value; }
        }

        public List<string[]> IniLines
        {
            get { return _iniLines; }
        }

        public void ClearIniLines()
        {
            _iniLines.Clear();
        }

        /// <summary>
        /// Writes the lines in the same format: the first field is the key, the others its values.
        /// </summary>
        public void WriteIniFile(List<string[]> iniLines)
        {
            File.WriteAllLines(_iniPathFileName, iniLines.Select(line => line[0] + "=" + string.Join(",", line.Skip(1))));
            _filePresent = true;
            _fileValid = true;
        }

        private void ReadIniFile()
        {
            FileHelper fileHelper = new FileHelper();
            FileHelper.FileStatus status = fileHelper.ReadFile(_iniPathFileName);

            _filePresent = (status != FileHelper.FileStatus.FileNotFound);
            _fileValid = (status == FileHelper.FileStatus.ReadSuccess);

            if (_fileValid)
            {
                foreach (string fileLine in fileHelper.Lines)
                {
                    string line = fileLine.Trim();

                    if ((line.Length > 0) && !line.StartsWith(";"))
                    {
                        // The key ends at the first '='; the rest holds the comma separated values.
                        int equals = line.IndexOf('=');
                        List<string> fields = new List<string>();

                        if (equals < 0)
                        {
                            fields.Add(line);
                        }
                        else
                        {
                            fields.Add(line.Substring(0, equals));
                            fields.AddRange(line.Substring(equals + 1).Split(','));
                        }

                        _iniLines.Add(fields.Select(field => field.Trim()).ToArray());
                    }
                }
            }
        }
    }
}
