/*
 * Reads path.ini from the given folder for a reader name and a list of IniCommand entries sent to
 * initialise the card before an update. Reader-name lines use key "rdn" or "name", and the first
 * one that yields a non-empty name is kept, with a trailing " ICC", " SAM" or " PICC" stripped.
 * "cmd" lines follow the same rules as in CheckConfigIni, and a malformed one marks the file
 * invalid and ends parsing. ClearIniLines runs after parsing whatever the outcome.
 */
using System;
using System.Collections.Generic;
using Utilities;

namespace Firmware
{
    /// <summary>
    /// Updateを実行する前に、PICCのファイルを初期化するコマンドリストを取得する。
	/// Before performing the Update, it gets a list of commands that initialize the files on the PICC.
    /// </summary>
    internal class ConfigIni : Ini
    {
        private readonly string _readerNameKeyCIR315 = "rdn";
        private readonly string _readerNameKeyOthers = "name";
        private readonly string _commandKey = "cmd";
        /// <summary>
        /// Stays empty when no usable name line exists, which FirmwarePackage treats as a failed
        /// package.
        /// </summary>
        private string _readerName = "";
        private readonly List<IniCommand> _commandList = new List<IniCommand>();


        public ConfigIni(string iniPath) : base(iniPath, "path.ini")
        {
            if (FilePresent && FileValid)
            {
                ParseIniContents();
            }

            ClearIniLines();
        }

        /// <summary>
        /// Reader name field from the ini file.
        /// </summary>
        public string ReaderName
        {
            get { return _readerName; }
        }

        public List<IniCommand> Commands
        {
            get { return _commandList; }
        }
        
        private void ParseIniContents()
        {
            foreach (string[] line in IniLines)
            {
                if (line[0].Equals(_readerNameKeyCIR315, StringComparison.OrdinalIgnoreCase) ||
                    line[0].Equals(_readerNameKeyOthers, StringComparison.OrdinalIgnoreCase))
                {
                    // A later name line is used only while the name is still empty, so a "name"
                    // line after a valued "rdn" line is ignored; a name line with no value field
                    // is skipped without marking the file invalid.
                    if (string.IsNullOrEmpty(_readerName) && (line.Length >= 2))
                    {
                        GetReaderName(line[1]);
                    }
                }
                else if (line[0].Equals(_commandKey, StringComparison.OrdinalIgnoreCase))
                {
                    if (line.Length >= 3)
                    {
                        string hexString = Helper.RemoveWhiteSpace(line[1]);
                        string response = Helper.RemoveWhiteSpace(line[2]);
                        byte[] command = Helper.HexStringToByteArray(hexString);

                        if ((command != null) && Helper.IsValidHexString(response, true))
                        {
                            // cmd impl used to specify a message for cases when the command fails. Also
                            // used to skip it sending it, but this has been removed.
                            if (line.Length == 4)
                            {
                                _commandList.Add(new IniCommand(command, response, line[3]));
                            }
                            else
                            {
                                _commandList.Add(new IniCommand(command, response));
                            }
                        }
                        else
                        {
                            FileValid = false;
                            break;
                        }
                    }
                    else
                    {
                        FileValid = false;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// "CIR315 PICC" does not end in " ICC" because of the P, so it reaches the five-character
        /// branch and becomes "CIR315"; "CIR315 SAM" loses four characters and also becomes
        /// "CIR315".
        /// </summary>
        private void GetReaderName(string iniReaderName)
        {
            if (iniReaderName.EndsWith(" ICC") || iniReaderName.EndsWith(" SAM"))
            {
                _readerName = iniReaderName.Substring(0, iniReaderName.Length - 4);
            }
            else if (iniReaderName.EndsWith(" PICC"))
            {
                _readerName = iniReaderName.Substring(0, iniReaderName.Length - 5);
            }
            else
            {
                _readerName = iniReaderName;
            }
        }

    }
}
