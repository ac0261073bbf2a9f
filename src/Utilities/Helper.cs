using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Utilities
{
    /// <summary>
    /// Static helpers for hex/byte conversion, reader model names, application paths and launching
    /// the escape-command enabler.
    /// </summary>
    internal static class Helper
    {
        /// <summary>
        /// Both paths are resolved once, at first use of the class, relative to the executable
        /// folder.
        /// </summary>
        private static readonly string _enableEscapeAppPathX64 = GetApplicationPath(@"NorverixEnableEscapeCommand\x64\");
        private static readonly string _enableEscapeAppPathX86 = GetApplicationPath(@"NorverixEnableEscapeCommand\x86\");

        /// <summary>
        /// Converts the specified hex string into a byte array.
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns>The stored byte array value, null if the hex string length is odd.</returns>
        public static byte[] HexStringToByteArray(string hexString)
        {        
            // Null is returned for an odd-length input; a null or whitespace-only input trims to
            // empty and yields an empty array, not null.
            byte[] byteArray = null;
            string tempString = hexString == null ? string.Empty : hexString.Trim();

            // Only an even length is accepted, so every byte has two digits; e.g. "0A1" returns
            // null.
            if ((tempString.Length % 2) == 0)
            {
                byteArray = new Byte[tempString.Length / 2];

                for (int i = 0; i < byteArray.Length; i++)
                {
                    string byteValue = tempString.Substring(i * 2, 2);
                    // Convert.ToByte throws FormatException on a non-hex pair such as "0G", so
                    // validate with IsValidHexString first when input is untrusted.
                    byteArray[i] = Convert.ToByte(byteValue, 16);
                }
            }

            return byteArray;
        }

        /// <summary>
        /// Converts the byte array to a hex string.
        /// </summary>
        /// <param name="hexArray"></param>
        /// <param name="insertSpaces"></param>
        /// <returns></returns>
        public static string ByteArrayToHexString(byte[] hexArray, bool insertSpaces)
        {
            string strHexString = string.Empty;
            // The trailing space after the last byte is removed by TrimEnd below, e.g. {0x0A,0xFF}
            // gives "0A FF".
            string spacingFormat = insertSpaces ? "{0:X2} " : "{0:X2}";

            foreach (byte b in hexArray)
            {
                // Repeated string concatenation; the cost grows with the square of the array
                // length.
                strHexString += string.Format(spacingFormat, b);
            }

            strHexString = strHexString.TrimEnd();

            return strHexString;
        }

        /// <summary>
        /// Decodes the first numberOfBytes bytes as UTF-8 despite the name; a count larger than the
        /// array returns an empty string.
        /// </summary>
        public static string ByteArrayToAsciiString(byte[] array, int numberOfBytes)
        {
            string str = string.Empty;

            if (numberOfBytes == array.Length)
            {
                str = Encoding.UTF8.GetString(array);
            }
            else if (numberOfBytes < array.Length)
            {
                byte[] subArray = new byte[numberOfBytes];
                Array.Copy(array, subArray, numberOfBytes);
                str = Encoding.UTF8.GetString(subArray);
            }

            return str;
        }

        /// <summary>
        /// Removes all spaces from the input string.
        /// </summary>
        /// <param name="original"></param>
        /// <returns>The input string with all space chars removed.</returns>
        public static string RemoveWhiteSpace(string original)
        {
            // Removes all whitespace (tabs and newlines too), not only spaces; throws on a null
            // input.
            return System.Text.RegularExpressions.Regex.Replace(original, @"\s+", "").Trim();
        }

        /// <summary>
        /// Checks if the input string is a valid hex string (i.e. only contains 0-9, a-f and A-F).
        /// </summary>
        /// <param name="input"></param>
        /// <returns>True if the string is a valid hex string, false otherwise.</returns>
        public static bool IsValidHexString(string input, bool wildcardsAllowed = false)
        {
            string hexRegex = "^[0-9a-fA-F]+$";
            // Only uppercase 'X' is a wildcard; a lowercase 'x' fails.
            string hexRegexWithWildcards = "^[0-9a-fA-FX]+$";
            if (wildcardsAllowed == false)
            {
                return System.Text.RegularExpressions.Regex.IsMatch(input, hexRegex);
            }
            else
            {
                return System.Text.RegularExpressions.Regex.IsMatch(input, hexRegexWithWildcards);
            }
        }

        /// <summary>
        /// Checks if a hex string and byte array are equal. Can contain an 'X' in the hex string to represent a 
        /// wildcard value.
        /// </summary>
        /// <param name="hexString"></param>
        /// <param name="hexArray"></param>
        /// <returns></returns>
        public static bool IsHexStringEqual(string hexString, byte[] hexArray)
        {
            bool equal = false;
            // The array is rendered as uppercase hex without spaces, so the comparison is
            // case-sensitive: lowercase digits in hexString never match.
            string arrayString = ByteArrayToHexString(hexArray, false);
            string ws = RemoveWhiteSpace(hexString);

            // Lengths must match exactly, e.g. "0A X1" matches {0x0A,0x31} but not {0x0A}.
            if (arrayString.Length == ws.Length)
            {
                equal = true;

                // Each 'X' stands for a single hex digit (one nibble), not a whole byte.
                for (int i = 0; i < ws.Length && equal; ++i)
                {
                    // wildcard char?
                    if (ws[i] != 'X')
                    {
                        equal = ws[i] == arrayString[i];
                    }
                }
            }

            return equal;
        }

        /// <summary>
        /// Compares length bytes from each offset; a range running past either array gives false
        /// instead of throwing.
        /// </summary>
        public static bool ByteArraysEqual(byte[] array1, byte[] array2, int offset1, int offset2, int length)
        {
            bool same = true;

            // Negative offsets or lengths are not checked and can throw IndexOutOfRangeException.
            if ((array1.Length < offset1 + length) || (array2.Length < offset2 + length))
            {
                same = false;
            }
            else
            {
                for (int i = 0; i < length && same; ++i)
                {
                    same = (array1[offset1 + i] == array2[offset2 + i]);
                }
            }

            return same;
        }

        public static bool ByteArraysEqual(byte[] array1, byte[] array2, int length)
        {
            return ByteArraysEqual(array1, array2, 0, 0, length);
        }

        public static byte[] CombineByteArrays(byte[] array1, byte[] array2)
        {
            byte[] combinedArray = new byte[array1.Length + array2.Length];
            Array.Copy(array1, combinedArray, array1.Length);
            Array.Copy(array2, 0, combinedArray, array1.Length, array2.Length);

            return combinedArray;
        }

        /// <summary>
        /// Returns the model name (i.e. CIR315) of the specified reader
        /// </summary>
        /// <param name="readerName">The PC/SC reader name</param>
        /// <param name="keepSlotSuffix">Instructs if SAM or ICC should be kept in the model name</param>
        /// <returns>The model name if found, otherwise an empty string</returns>
        public static string GetPCSCReaderModelName(string readerName, bool keepSlotSuffix = false)
        {
            // A name with no trailing digits keeps numberEnd at its full length, so the whole name
            // becomes the model.
            int numberStart = 0;
            int numberEnd = readerName.Length;
            string modelName = string.Empty;

            // find the number at the end of the reader name (i.e. 0 in CIR315 ICC 0)
            while ((numberEnd > 0) && (char.IsDigit(readerName[numberEnd - 1])))
            {
                --numberEnd;
            }

            // extract the model name
            if (numberEnd > numberStart)
            {
                // The start is 0, so the second argument equals the length to take, e.g. "CIR315
                // ICC 0" becomes "CIR315 ICC" once trimmed.
                modelName = readerName.Substring(numberStart, numberEnd).Trim();
            }

            // remove suffix (i.e. " ICC" or " SAM" or " PICC")
            if (keepSlotSuffix == false)
            {
                // Each suffix is matched with its leading space, so " ICC" and " SAM" remove 4
                // characters and " PICC" removes 5.
                if (modelName.EndsWith(" ICC") || modelName.EndsWith(" SAM"))
                {
                    modelName = modelName.Substring(0, modelName.Length - 4);
                }
                else if (modelName.EndsWith(" PICC"))
                {
                    modelName = modelName.Substring(0, modelName.Length - 5);
                }
            }

            return modelName;
        }

        public static string GetApplicationPath(string subPath)
        {
            // The path is based on the executable's folder, not the working directory.
            string appPath = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), subPath);

            return appPath;
        }

        public static string GetApplicationTitle()
        {
            string appTitle = LanguageHelper.GetString("ApplicationTitle");
            string appVersion = LanguageHelper.GetString("ApplicationVersion");

            // The built-in title and version are used only when the resources lack these strings.
            if (string.IsNullOrEmpty(appTitle))
            {
                appTitle = "Circle Reader Update Tool";
            }

            if (string.IsNullOrEmpty(appVersion))
            {
                appTitle += " v2.2.2";
            }
            else
            {
                appTitle += " v" + appVersion;
            }

            return appTitle;
        }

        /// <summary>
        /// Runs the enabler matching the OS bitness and returns its exit code. The result is 0 when
        /// the executable is absent, fails to start, throws, or is still running after 10 seconds.
        /// </summary>
        public static int CallEnableEscapeCommand(bool runStealthy)
        {
            string appPathAndName;
            int exitCode = 0;

            if (Environment.Is64BitOperatingSystem)
            {
                appPathAndName = Path.Combine(_enableEscapeAppPathX64, "NorverixEnableEscapeCommandx64.exe");
            }
            else
            {
                appPathAndName = Path.Combine(_enableEscapeAppPathX86, "NorverixEnableEscapeCommandx86.exe");
            }

            if (File.Exists(appPathAndName))
            {
                string enableEscapeAppArguments = string.Empty;
                Logger.AddLine("Enabling escape commands...");

                if (runStealthy)
                {
                    // Suppresses the enabler's own UI and logging.
                    enableEscapeAppArguments = @"-silent -nolog";
                }

                try
                {
                    using Process p = Process.Start(appPathAndName, enableEscapeAppArguments);

                    if (p != null)
                    {
                        // A process that times out is left running, and 0 is returned.
                        if (p.WaitForExit(10000))
                        {
                            exitCode = p.ExitCode;
                        }
                    }
                }
                catch (Exception ex)
                {
                    string exMessage = $"CallEnableEscapeCommand - Exception: {ex.Message}";

                    if (ex.InnerException != null)
                    {
                        exMessage += $" (原因: {ex.InnerException.Message})";
                    }

                    Logger.AddLine(exMessage);
                }
            }

            return exitCode;
        }

        public static void EnableEscapeCommand()
        {
            CallEnableEscapeCommand(true);
        }
    }
}
