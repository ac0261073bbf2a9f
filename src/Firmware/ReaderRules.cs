/*
 * Loads reader rules from fwrules.ini under the given path through the Ini base class, and answers
 * firmware-update queries from those rules. The constructor parses the base class's IniLines into
 * a list of ReaderRule objects, logs whether reading succeeded, then clears the lines. Each query
 * walks the rules in file order and stops at the first match. When the file is missing or invalid
 * the list stays empty. In that case model and firmware checks return false, exclusion returns
 * false, serial validity returns true, and the DFU version is DFU1.
 */
using Utilities;
using System.Collections.Generic;

namespace Firmware
{
    class ReaderRules : Ini
    {
        /// <summary>
        /// Keys are compared with string.Equals, so the first field of a row must match exactly and
        /// case-sensitively.
        /// </summary>
        private readonly string _readerKey = "key";
        private readonly string _serialNumberKey = "serialnr";
        private readonly string _excludedSNKey = "excl_sn";
        private readonly string _bootloaderDFUKey = "bl_dfu";
        private readonly string _bootloaderFirmwaresKey = "bl_fws";
        private readonly string _firmwaresKey = "firmwares";

        /// <summary>
        /// Filled only by ParseIniContents and emptied again if any line is invalid, so a partly
        /// valid file yields no rules at all.
        /// </summary>
        private readonly List<ReaderRule> _readerRules = new List<ReaderRule>();

        public ReaderRules(string iniPath) : base(iniPath, "fwrules.ini")
        {
            // Parsing is attempted only when the base class reports the file as both present and
            // valid.
            if (FilePresent && FileValid)
            {
                Logger.AddLine(LanguageHelper.GetString("ReaderRulesFound"));

                ParseIniContents();

                // Checked again because ParseIniContents and its helpers clear FileValid on any
                // bad line.
                if (FileValid)
                {
                    Logger.AddLine(LanguageHelper.GetString("ReaderRuleReadSuccess"));
                }
                else
                {
                    Logger.AddLine(LanguageHelper.GetString("ReaderRulesReadFailed"));
                }
            }
            else
            {
                Logger.AddLine(LanguageHelper.GetString("ReaderRulesNotFound"));
            }

            // Called on every path, after parsing has finished with IniLines.
            ClearIniLines();
        }

        /// <summary>
        /// Returns true as soon as one rule accepts the model name, and false when no rules are
        /// loaded.
        /// </summary>
        public bool ReaderModelHasRules(string readerModelName)
        {
            bool readerModelHasRule = false;

            foreach (ReaderRule rr in _readerRules)
            {
                if (rr.IsReaderModelValid(readerModelName))
                {
                    readerModelHasRule = true;
                    break;
                }
            }

            return readerModelHasRule;
        }

        /// <summary>
        /// Only rules that carry a serial-number list take part, and if any do, one of them must
        /// accept the serial. For example, with two rules where only one lists serials and that one
        /// rejects, the result is false.
        /// </summary>
        public bool IsSerialNumberValid(string readerModelName, string serialNumber)
        {
            bool serialNumberValid = false;
            bool serialNumberRulePresent = false;

            foreach (ReaderRule rr in _readerRules)
            {
                if (rr.HasSerialNumberRule)
                {
                    serialNumberRulePresent = true;

                    if (rr.IsSerialNumberValid(readerModelName, serialNumber))
                    {
                        serialNumberValid = true;
                        break;
                    }
                }
            }

            // No rule restricts serial numbers, so every serial passes.
            if (!serialNumberRulePresent)
            {
                serialNumberValid = true;
            }

            return serialNumberValid;
        }

        /// <summary>
        /// True only when some rule with an excluded-serial list excludes this serial; rules
        /// without such a list are skipped.
        /// </summary>
        public bool IsSerialNumberExcluded(string readerModelName, string serialNumber)
        {
            bool result = false;
            bool anyRulesPresent = false;

            foreach (ReaderRule rr in _readerRules)
            {
                if (rr.HasExcludedSerialNumberRule)
                {
                    anyRulesPresent = true;

                    if (rr.IsSerialNumberExcluded(readerModelName, serialNumber))
                    {
                        result = true;
                        break;
                    }
                }
            }

            if (!anyRulesPresent)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Overload for callers that have no bootloader version; an empty string is passed in its
        /// place.
        /// </summary>
        public bool IsFirmwareValid(string readerModelName, string serialNumber, string firmwareReaderModelName, string firmwareVersion)
        {
            return IsFirmwareValid(readerModelName, serialNumber, "", firmwareReaderModelName, firmwareVersion);
        }

        public bool IsFirmwareValid(string readerModelName, string serialNumber, string bootloaderVersion, string firmwareReaderModelName, 
            string firmwareVersion)
        {
            bool validFirmware = false;

            // This is a case-sensitive substring test: a reader named "XR-200B" passes for
            // firmware model "XR-200", and an empty firmware model name always passes. If the test
            // fails, no rule is consulted and the result is false.
            if (readerModelName.Contains(firmwareReaderModelName))
            {
                foreach (ReaderRule rr in _readerRules)
                {
                    if (rr.IsFirmwareValid(readerModelName, serialNumber, bootloaderVersion, firmwareVersion))
                    {
                        validFirmware = true;
                        break;
                    }
                }
            }

            return validFirmware;
        }

        /// <summary>
        /// The first rule that returns a known DFU version decides the result, and later rules are
        /// not asked.
        /// </summary>
        public DFUVersionReaderRule.DFUVersion GetBootloaderDFUVersion(string readerModelName, string serialNumber, string bootloaderVersion)
        {
            DFUVersionReaderRule.DFUVersion dfuVersion = DFUVersionReaderRule.DFUVersion.DFUUnknown;
            foreach (ReaderRule rr in _readerRules)
            {
                dfuVersion = rr.GetBootloaderDFUVersion(readerModelName, serialNumber, bootloaderVersion);

                if (dfuVersion != DFUVersionReaderRule.DFUVersion.DFUUnknown)
                {
                    break;
                }
            }

            if (dfuVersion == DFUVersionReaderRule.DFUVersion.DFUUnknown)
            {
                // If there is no rule, take the default value DFU1
                dfuVersion = DFUVersionReaderRule.DFUVersion.DFU1;
            }

            return dfuVersion;
        }

        /// <summary>
        /// A "key" line opens a new rule and the previous one is stored then; the last rule is
        /// stored after the loop. Other keys apply to the most recent "key" line (before the first
        /// one they make the file invalid), and lines with unrecognised keys are skipped.
        /// </summary>
        private void ParseIniContents()
        {
            // Stays null until the first "key" line, which lets the Set helpers detect a setting
            // that has no rule to attach to.
            ReaderRule readerRule = null;

            foreach (string[] row in IniLines)
            {
                // Any row with fewer than two fields invalidates the file, whether its key is
                // recognised or not.
                if (row.Length < 2)
                {
                    FileValid = false;
                }
                else
                {
                    if (row[0].Equals(_readerKey))
                    {
                        if (readerRule != null)
                        {
                            _readerRules.Add(readerRule);
                        }

                        // An empty model name makes AddNewReaderRule return null and clear
                        // FileValid, and the check below then stops parsing.
                        readerRule = AddNewReaderRule(row[1]);
                    }
                    else if (row[0].Equals(_serialNumberKey))
                    {
                        SetSerialNumber(readerRule, row[1]);
                    }
                    else if (row[0].Equals(_excludedSNKey))
                    {
                        SetExcludedSerialNumber(readerRule, row[1]);
                    }
                    else if (row[0].Equals(_bootloaderDFUKey))
                    {
                        // bl_dfu rows need exactly three fields, the bootloader version followed
                        // by the DFU version; extra fields invalidate the file rather than being
                        // ignored.
                        if (row.Length == 3)
                        {
                            SetBootloaderDFUVersion(readerRule, row[1], row[2]);
                        }
                        else
                        {
                            FileValid = false;
                        }
                    }
                    else if (row[0].Equals(_bootloaderFirmwaresKey))
                    {
                        // bl_fws rows likewise need exactly three fields: the bootloader version,
                        // then a ';'-separated firmware list.
                        if (row.Length == 3)
                        {
                            SetBootloaderFirmwares(readerRule, row[1], row[2]);
                        }
                        else
                        {
                            FileValid = false;
                        }
                    }
                    else if(row[0].Equals(_firmwaresKey))
                    {
                        // A plain firmwares row is stored as a bootloader-firmwares rule with an
                        // empty bootloader version, and any fields beyond the second are ignored.
                        SetBootloaderFirmwares(readerRule, "", row[1]);
                    }
                }

                // Checked after every row, so a failure raised inside any helper also stops
                // parsing, and all rules gathered so far are discarded.
                if (!FileValid)
                {
                    _readerRules.Clear();
                    break;
                }
            }

            // No "key" line follows the last rule, so it is added here, and only if the whole file
            // parsed cleanly.
            if (FileValid && readerRule != null)
            {
                _readerRules.Add(readerRule);
            }
        }

        /// <summary>
        /// Builds the rule for a "key" line; the caller stores the previous rule before this one
        /// replaces it.
        /// </summary>
        private ReaderRule AddNewReaderRule(string iniReaderModel)
        {
            ReaderRule readerRule = null;

            if (!string.IsNullOrEmpty(iniReaderModel))
            {
                readerRule = new ReaderRule(iniReaderModel);
            }
            else
            {
                FileValid = false;
            }

            return readerRule;
        }

        private void SetReaderModel(string iniReaderModel, ref string readerModel)
        {
            if (!string.IsNullOrEmpty(iniReaderModel))
            {
                readerModel = iniReaderModel;
            }
            else
            {
                FileValid = false;
            }
        }

        /// <summary>
        /// Fails the file when the line comes before any "key" line or when its value list is empty
        /// after splitting.
        /// </summary>
        private void SetSerialNumber(ReaderRule readerRule, string iniSerialNumbers)
        {
            string[] serialNumbers = GetValuesFromIniLine(iniSerialNumbers);

            if ((readerRule == null) || (serialNumbers.Length == 0))
            {
                FileValid = false;
            }
            else
            {
                readerRule.AddSerialNumberRule(serialNumbers);
            }
        }

        /// <summary>
        /// Applies the same checks as SetSerialNumber but fills the rule's excluded-serial list
        /// instead.
        /// </summary>
        private void SetExcludedSerialNumber(ReaderRule readerRule, string iniSerialNumbers)
        {
            string[] serialNumbers = GetValuesFromIniLine(iniSerialNumbers);

            if ((readerRule == null) || (serialNumbers.Length == 0))
            {
                FileValid = false;
            }
            else
            {
                readerRule.AddExcludedSerialNumberRule(serialNumbers);
            }
        }

        private void SetBootloaderDFUVersion(ReaderRule readerRule, string iniBootloaderVersion, string iniDFUVersion)
        {
            DFUVersionReaderRule.DFUVersion dfuVersion = DFUVersionReaderRule.DFUVersion.DFUUnknown;

            // Only the exact strings "1" and "2" map to a version; values such as "3" or " 1"
            // leave DFUUnknown and invalidate the file.
            if (iniDFUVersion == "1")
            {
                dfuVersion = DFUVersionReaderRule.DFUVersion.DFU1;
            }
            else if (iniDFUVersion == "2")
            {
                dfuVersion = DFUVersionReaderRule.DFUVersion.DFU2;
            }

            if ((readerRule != null) && (dfuVersion != DFUVersionReaderRule.DFUVersion.DFUUnknown))
            {
                readerRule.AddBootloaderDFUVersion(iniBootloaderVersion, dfuVersion);
            }
            else
            {
                FileValid = false;
            }
        }

        /// <summary>
        /// Shared by bl_fws and firmwares rows; firmwares rows arrive with an empty bootloader
        /// version.
        /// </summary>
        private void SetBootloaderFirmwares(ReaderRule readerRule, string iniBootloaderVersion, string iniFirmwares)
        {
            string[] firmwares = GetValuesFromIniLine(iniFirmwares);

            if ((readerRule == null) || (firmwares.Length == 0))
            {
                FileValid = false;
            }
            else
            {
                readerRule.AddBootloaderFirmwaresRule(iniBootloaderVersion, firmwares);
            }
        }

        /// <summary>
        /// Splits on ';' and drops empty entries, so "A;;B;" gives {"A","B"}. Returns an empty
        /// array for an empty input or input made only of separators; both invalidate the file.
        /// </summary>
        private string[] GetValuesFromIniLine(string iniValues)
        {
            string[] values = new string[0];
            string valueDelimiter = ";";

            if (string.IsNullOrEmpty(iniValues))
            {
                FileValid = false;
            }
            else
            {
                // The delimiter becomes a one-element char array, which is the form String.Split
                // takes together with the options argument.
                values = iniValues.Split(valueDelimiter.ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);

                if (values.Length == 0)
                {
                    FileValid = false;
                }
            }

            return values;
        }
    }
}
