using System.Collections.Generic;
using Utilities;
using System.IO;

namespace Firmware
{
    /// <summary>
    /// This class handles the opening and reading of a Intel hex file
    /// containing our reader's firmware. The hex file may be either
    /// 16-Bit or 32-Bit (Extended-Linear-Address PICCs)
    /// 
    /// The hex file is read by the object constructor and parsed into 
    /// array of bytes objects, each element representing a hex string
    /// line as an integer value array.
    /// </summary>
    internal class FirmwareHexFile
    {
        private bool _filePresent;
        private bool _fileValid;
        /// <summary>
        /// Each element is one record after the colon, i.e. length, address, type, data and
        /// checksum bytes; checksums and record types are not checked.
        /// </summary>
        private List<byte[]> _firmwareLines = new List<byte[]>();

        /// <summary>
        /// The class constructor reads the hex file and parses it's contents.
        /// </summary>
        /// <param name="hexFilePath"></param>
        /// <param name="hexFileName"></param>
        public FirmwareHexFile(string hexFilePath, string hexFileName)
        {
            string hexFilePathName;

            if (hexFilePath.Length == 0)
            {
                // An empty folder means the current working directory.
                hexFilePathName = Path.Combine(@".", hexFileName);
            }
            else
            {
                hexFilePathName = Path.Combine(hexFilePath, hexFileName);
            }

            ReadHexFile(hexFilePathName);
        }

        /// <summary>
        /// Property to get the validity of the opened hex file.
        /// </summary>
        public bool FileValid
        {
            get { return _fileValid; }
        }

        /// <summary>
        /// Property to check if the hex file is present.
        /// </summary>
        public bool FilePresent
        {
            get { return _filePresent; }
        }

        /// <summary>
        /// The lines of the parsed hex file as a byte array.
        /// </summary>
        public List<byte[]> FirmwareLines
        {
            get { return _firmwareLines; }
        }


        /// <summary>
        /// Attempts to read the hex file and parse the contents.
        /// </summary>
        private void ReadHexFile(string hexFilePathName)
        {
            FileHelper fileHelper = new FileHelper();
            FileHelper.FileStatus status = fileHelper.ReadFile(hexFilePathName);

            // Other read failures leave FilePresent false as well, the same as not found.
            if (status == FileHelper.FileStatus.ReadSuccess)
            {
                _filePresent = true;

                // file opened successfully - read and parse lines
                foreach (string line in fileHelper.Lines)
                {
                    // A file with no lines leaves FileValid false.
                    _fileValid = ParseLine(line);

                    if (!_fileValid)
                    {
                        break;
                    }
                }
            }
            else
            {
                _fileValid = false;

                if (status == FileHelper.FileStatus.FileNotFound)
                {
                    _filePresent = false;
                }
            }
        }

        /// <summary>
        /// Function handles the parsing of a single ASCII/hex line from the
        /// input hex file.
        /// </summary>
        /// <param name="line">Single line of text from hex file.</param>
        /// <returns>True if line is valid, false otherwise.</returns>
        private bool ParseLine(string line)
        {
            bool ok = true;
            string firstChar = ":";

            // check and start parsing if the first character is a colon.
            if (line.StartsWith(firstChar))
            {                
                byte[] byteArray = Helper.HexStringToByteArray(line.Substring(1));

                ok = (byteArray != null);

                if (ok)
                {
                    _firmwareLines.Add(byteArray);
                }
            }

            return ok;
        }
    }
}
