/*
 * Reads cs.ini from the given folder and turns each "cmd" entry into an IniCommand that holds the
 * command bytes, an expected response pattern and an optional message. The base Ini constructor
 * supplies FilePresent, FileValid and IniLines. Parsing runs only when the file is present and
 * valid, and ClearIniLines runs afterwards in every case, so Commands is what callers read once
 * construction ends.
 */
using System;
using System.Collections.Generic;
using Utilities;

namespace Firmware
{
    /// <summary>
    /// cs.iniファイルのesys.security_auth.data[0]状態を確認するコマンドリストを取得する。
	/// The esys.security_auth.data[0] state of the cs.ini file confirms the command list to get.
    /// </summary>
    internal class CheckConfigIni : Ini
    {
        private readonly string _commandKey = "cmd";
        /// <summary>
        /// Filled in file order; when parsing stops at a bad line, the commands read before it stay
        /// in the list.
        /// </summary>
        private readonly List<IniCommand> _commandList = new List<IniCommand>();

        public CheckConfigIni(string iniPath) : base (iniPath, "cs.ini")
        {
            if (FilePresent && FileValid)
            {
                ParseIniContents();
            }

            ClearIniLines();
        }

        public List<IniCommand> Commands
        {
            get { return _commandList; }
        }

        private void ParseIniContents()
        {
            foreach (string[] line in IniLines)
            {
                // Keys match case-insensitively, so "CMD" counts too; lines with any other key are
                // ignored.
                if (line[0].Equals(_commandKey, StringComparison.OrdinalIgnoreCase))
                {
                    if (line.Length >= 3)
                    {
                        string hexString = Helper.RemoveWhiteSpace(line[1]);
                        string response = Helper.RemoveWhiteSpace(line[2]);
                        byte[] command = Helper.HexStringToByteArray(hexString);
                        
                        // An odd-length command such as "FFC" (after whitespace removal) gives
                        // null, and the response may hold only hex digits and uppercase X, so an
                        // empty response or a lowercase x also marks the file invalid.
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

    }
}
