/*
 * Holds one PC/SC reader's name and any firmware, serial number and bootloader strings read from
 * it, and derives the DFU flag, CIR415 flag and model names from the name alone. Each constructor
 * copies its arguments into fields and then runs the same three checks in the same order, so the
 * derived values never change after construction.
 */
using System;
using Utilities;

namespace PCSC
{
    internal class SmartCardReader
    {
        #region Private Data
        private readonly bool _hasProblem;
        private readonly string _readerName = string.Empty;
        private string _readerModelName = string.Empty;
        private bool _isInDFUMode = false;
        private bool _isCIR415 = false;
        private string _dfuReaderModelName = string.Empty;
        private readonly string _firmwareVersion = string.Empty;
        private readonly string _serialNumber = string.Empty;
        private readonly string _cir415BootLoaderVersion = string.Empty;
        #endregion

        /// <summary>
        /// The bootloader version is left empty here; only the four-argument overload stores one.
        /// </summary>
        public SmartCardReader(string readerName, string firmwareVersion, string serialNumber)
        {
            _readerName = readerName;
            _firmwareVersion = firmwareVersion;
            _serialNumber = serialNumber;
            _cir415BootLoaderVersion = "";
            _hasProblem = false;            // to let user know that there is a potential problem getting information

            CheckIsInDFUMode();
            CheckIsCIR415();
            GetReaderModelName();
        }

        public SmartCardReader(string readerName, string firmwareVersion, string serialNumber, string cir415BootLoaderVersion)
        {
            _readerName = readerName;
            _firmwareVersion = firmwareVersion;
            _serialNumber = serialNumber;
            _cir415BootLoaderVersion = cir415BootLoaderVersion;
            _hasProblem = false;            // to let user know that there is a potential problem getting information

            CheckIsInDFUMode();
            CheckIsCIR415();
            GetReaderModelName();
        }

        /// <summary>
        /// With this overload the firmware, serial number and bootloader strings are all empty, and
        /// hasProblem records whether reading them failed.
        /// </summary>
        public SmartCardReader(string readerName, bool hasProblem)
        {
            _readerName = readerName;
            _firmwareVersion = "";
            _serialNumber = "";
            _cir415BootLoaderVersion = "";
            _hasProblem = hasProblem;       // to let user know that there is a potential problem getting information

            // CheckIsInDFUMode must run before GetReaderModelName, because the latter reads
            // IsInDFUMode to decide whether to fill the DFU model name; reversing them would leave
            // DFUReaderModelName empty.
            CheckIsInDFUMode();
            CheckIsCIR415();
            GetReaderModelName();
        }

        #region Public Properties

        public string ReaderName => _readerName;

        public string ReaderModelName => _readerModelName;

        public string DFUReaderModelName => _dfuReaderModelName;

        public string FirmwareVersion => _firmwareVersion;

        public string SerialNumber => _serialNumber;

        public string Cir415BootLoaderVersion => _cir415BootLoaderVersion;

        public bool IsInDFUMode => _isInDFUMode;

        public bool IsCIR415 => _isCIR415;

        public bool HasProblem => _hasProblem;

        #endregion

        #region Private Functions

        private void CheckIsInDFUMode()
        {
            _isInDFUMode = _readerName.Contains("DFU");
        }

        private void CheckIsCIR415()
        {
            _isCIR415 = _readerName.Contains("CIR415");
        }

        private void GetReaderModelName()
        {
            // The model name is always looked up from the name, with false as the second argument,
            // whatever the DFU state.
            _readerModelName = Helper.GetPCSCReaderModelName(_readerName, false);

            if (IsInDFUMode)
                GetDFUReaderModelName();
        }

        private void GetDFUReaderModelName()
        {
            // For a name such as "ABC CIR415 DFU", "CIR" starts at index 4 and "DFU" at 11, giving
            // Substring(4, 7) = "CIR415 ", trimmed to "CIR415". If "CIR" is absent, or "DFU" only
            // appears before it, the name stays empty.
            int startIndex = _readerName.IndexOf("CIR");
            int endIndex = _readerName.IndexOf("DFU", startIndex + 1);
            if ((startIndex > -1) && (endIndex > startIndex))
            {
                _dfuReaderModelName = _readerName.Substring(startIndex, endIndex - startIndex).Trim();
            }
        }

        #endregion
    }
}
