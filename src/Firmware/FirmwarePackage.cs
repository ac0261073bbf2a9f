/*
 * Validates one firmware folder and derives its identity. The folder must hold exactly one .hex
 * file that parses. After that, path.ini (ConfigIni) must be valid, and cs.ini (CheckConfigIni)
 * must be valid if it is present. The reader name comes from path.ini, while the model name and
 * firmware version are cut from the hex file name, and PackageOK becomes true only when both the
 * reader name and the version are non-empty. Each failure is written to the log.
 */
using System;
using System.IO;
using Utilities;

namespace Firmware
{
    internal class FirmwarePackage
    {
        private readonly ConfigIni _configIni;
        private readonly CheckConfigIni _checkConfigIni;
        private readonly FirmwareHexFile _firmwareHexFile;
        private readonly bool _packageOK;
        private readonly string _readerName = "";
        private readonly string _readerModelName = "";
        private readonly string _firmwareVersion = "";
        private readonly string _packageName = "";

        public FirmwarePackage(string firmwarePackagePath)
        {
            // find firmware hex file i.e. CIR315_CHN-K_V2.56_.hex
            string firmwareHexFileName = FindFirmwareHexFile(firmwarePackagePath);

            Logger.AddLine("Initialising firmware package at [{0}]", firmwarePackagePath);

            // Every failure branch below leaves this false; only the final branch can set it true.
            _packageOK = false;

            if (!string.IsNullOrEmpty(firmwareHexFileName))
            {
                _firmwareHexFile = new FirmwareHexFile(firmwarePackagePath, firmwareHexFileName);                      

                if (_firmwareHexFile.FileValid)
                {                    
                    _configIni = new ConfigIni(firmwarePackagePath);
                    _checkConfigIni = new CheckConfigIni(firmwarePackagePath);

                    // A missing cs.ini is allowed, but path.ini must pass its own validity check.
                    if (!ConfigIni.FileValid)
                    {
                        Logger.AddLine("Failed - Firmware config file invalid!");
                    }
                    else if (_checkConfigIni.FilePresent && !_checkConfigIni.FileValid)
                    {
                        Logger.AddLine("Failed - Firmware check config file invalid!");
                    }
                    else
                    {
                        _readerName = _configIni.ReaderName;
                        _readerModelName = GetReaderModelName(firmwareHexFileName);
                        _firmwareVersion = GetFirmwareVersion(firmwareHexFileName);
                        _packageName = CreateFirmwarePackageName(_readerName, _firmwareVersion);
                        // The model name takes no part in this test, so a package can be OK with
                        // an empty ReaderModelName.
                        _packageOK = (!string.IsNullOrEmpty(_readerName) && !string.IsNullOrEmpty(_firmwareVersion));

                        if (!_packageOK)
                        {
                            Logger.AddLine("Failed - Firmware package reader name or firmware version invalid!");
                        }
                    }
                }
                else
                {
                    Logger.AddLine("Failed - Firmware hex file invalid!");
                }

            }
            else
            {
                Logger.AddLine("Failed - Firmware hex file not found!");
            }

            if (_packageOK)
            {
                Logger.AddLine("Success; package name = [{0}]!", _packageName);
            }
        }

        public bool PackageOK
        {
            get { return _packageOK; }
        }

        public string PackageName
        {
            get { return _packageName; }
        }

        public string ReaderName
        {
            get { return _readerName; }
        }

        public string ReaderModelName
        {
            get { return _readerModelName; }
        }

        public string FirmwareVersion
        {
            get { return _firmwareVersion; }
        }

        public string ReaderModelAndFirmwareVersion
        {
            // Built from the fields as they stand, so an empty model name gives a string such as
            // "_2.56".
            get { return _readerModelName + "_" + _firmwareVersion; }
        }

        public FirmwareHexFile FirmwareHexFile
        {
            get { return _firmwareHexFile; }
        }

        public ConfigIni ConfigIni
        {
            get { return _configIni; }
        }

        public CheckConfigIni CheckConfigIni
        {
            get { return _checkConfigIni; }
        }


        public string CreateFirmwarePackageName(string readerName, string firmwareVersion)
        {
            // Example: reader name " CIR315 " and version "2.56" give "CIR315_FW2.56";
            // FirmwarePackages looks packages up by this name.
            return readerName.Trim() + "_FW" + firmwareVersion.Trim();
        }

        private string FindFirmwareHexFile(string firmwarePackagePath)
        {
            string hexFile = string.Empty;
            string[] files = Directory.GetFiles(firmwarePackagePath, "*.hex");

            // Zero or several .hex files both yield an empty name, which the constructor logs as
            // not found.
            if ((files != null) && (files.Length == 1))
            {
                hexFile = Path.GetFileName(files[0]);
            }

            return hexFile;
        }

        /// <summary>
        /// Takes the text from "CIR" up to the next underscore, stepping back over any letters just
        /// before that underscore. For "CIR315CHN_V1.00_.hex" the underscore is at 9; the loop
        /// backs over N, H and C to 6, giving "CIR315". "CIR315_CHN-K_V2.56_.hex" gives "CIR315"
        /// directly, and a name without "CIR" gives an empty string.
        /// </summary>
        private string GetReaderModelName(string firmwareHexFileName)
        {
            string modelName = string.Empty;

            int indexCIR = firmwareHexFileName.IndexOf("CIR");

            // find the index of the underscore that comes after the reader name
            int indexUnderscore = firmwareHexFileName.IndexOf("_", indexCIR + 1);

            // move back over the CHN or CID part of the string
            while ((indexUnderscore > 0) && (Char.IsLetter(firmwareHexFileName[indexUnderscore - 1])))
            {
                --indexUnderscore;
            }

            if ((indexCIR > -1) && (indexUnderscore > indexCIR))
            {
                modelName = firmwareHexFileName.Substring(indexCIR, indexUnderscore - indexCIR);
            }

            return modelName;
        }

        /// <summary>
        /// Takes the text between "_V" and the next underscore. In "CIR315_CHN-K_V2.56_.hex", "_V"
        /// is at 12, so the version starts at 14; the next underscore is at 18, and the result is
        /// "2.56". "CIR315_V2.56.hex" has no closing underscore, so its version is empty and the
        /// package fails.
        /// </summary>
        private string GetFirmwareVersion(string firmwareHexFileName)
        {
            string firmwareVersion = string.Empty;

            int indexV = firmwareHexFileName.IndexOf("_V");

            if (indexV > -1)
            {
                indexV += 2; // skip pass _V
            }

            // find the index of the underscore that comes after the version number
            int indexUnderscore = firmwareHexFileName.IndexOf("_", indexV + 1);

            if ((indexV > -1) && (indexUnderscore > indexV))
            {
                firmwareVersion = firmwareHexFileName.Substring(indexV, indexUnderscore - indexV);
            }

            return firmwareVersion;
        }
    }
}
