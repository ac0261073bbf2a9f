using System;
using System.Collections.Generic;
using System.Text;
using Utilities;

namespace PCSC
{
    /// <summary>
    /// Wraps the static helper and records each failure through the Error base class, so callers
    /// check LastErrorSuccess after each call.
    /// </summary>
    internal class SmartCardHandler : Utilities.Error
    {
        #region Private Data

        private const int SCARD_SHARE_DIRECT = 3;
        private const int SCARD_PROTOCOL_T0 = 1;
        private const int SCARD_PROTOCOL_T1 = 2;
        private const int SCARD_UNPOWER_CARD = 2;

        private SmartCardReader _selectedReader = null;
        /// <summary>
        /// Holds every reader reported by PC/SC, unfiltered; SetSelectedReader only accepts names
        /// found here.
        /// </summary>
        private readonly List<string> _readerList = new();   // list of all connected readers on PC
        /// <summary>
        /// Empty buffer passed for the groups argument and for the first size query.
        /// </summary>
        private readonly byte[] _msNull = new byte[0];
        /// <summary>
        /// Always true, so callers only see reader names that contain CIR, USBNFC4 or DFU.
        /// </summary>
        private readonly bool _filterReaders = true;
        #endregion

        #region Public Functions

        public SmartCardHandler()
        {
        }

        public bool EstablishContext(int scope)
        {
            ClearLastError();
            int lastError = WinSCardCommandHelper.EstablishContext(scope);
            if (lastError != 0)
                SetLastSmartCardError(lastError);

            return LastErrorSuccess;
        }

        public bool ReleaseContext()
        {
            ClearLastError();
            int lastError = WinSCardCommandHelper.ReleaseContext();
            if (lastError != 0)
                SetLastSmartCardError(lastError);

            return LastErrorSuccess;
        }

        public bool GetReaderList(ref List<string> readerList)
        {
            ClearLastError();
            // Both lists are cleared first, so a failed listing leaves them empty instead of
            // stale.
            _readerList.Clear();
            readerList.Clear();

            byte[] msReaders = ListReaders();
            if (msReaders != null)
            {
                ASCIIEncoding ascii = new();
                string readerString = ascii.GetString(msReaders);
                // The reader list is a multi-string ending in two NULs, so splitting also yields
                // empty entries, which are added to the internal list.
                string[] readers = readerString.Split('\x00');

                foreach (string readerName in readers)
                {
                    // always add all the cards to a internal list
                    _readerList.Add(readerName);

                    // check for filter, if used and if name contains the 
                    // DFU, CIR or USBNFC4 string, the add it to the list
                    if (_filterReaders)
                    {
                        // Matching is case-sensitive, so a name containing "cir" is filtered out.
                        if (readerName.Contains("CIR") || readerName.Contains("USBNFC4") || readerName.Contains("DFU"))
                            readerList.Add(readerName);
                    }
                    else
                    {
                        readerList.Add(readerName);
                    }
                }
            }

            return LastErrorSuccess;
        }

        /// <summary>
        /// Returns a list of reader names from pcsc
        /// </summary>
        /// <returns></returns>
        private byte[] ListReaders()
        {
            byte[] msReaders = null;
            uint msSize = 0;

            // First call with an empty buffer only asks for the required size in msSize.
            int lastError = WinSCardCommandHelper.ListReaders(_msNull, _msNull, ref msSize);
            if (lastError != 0)
                SetLastSmartCardError(lastError);
            else
            {
                // Second call fills the buffer with the multi-string; if it fails, the partly
                // filled buffer is still returned with the error set.
                msReaders = new byte[msSize];
                lastError = WinSCardCommandHelper.ListReaders(_msNull, msReaders, ref msSize);
                if (lastError != 0)
                    SetLastSmartCardError(lastError);
            }

            return msReaders;
        }

        public bool ReaderSelected => _selectedReader != null;

        public SmartCardReader SelectedReader => _selectedReader;

        public bool SetSelectedReader(string readerName)
        {
            return SetSelectedReader(readerName, false);
        }

        public bool SetSelectedReader(string readerName, bool doNotGetReaderInformation)
        {
            bool readerSet = false;
            ClearLastError();
            _selectedReader = null;

            // Exact, case-sensitive match against the last GetReaderList result; a name not listed
            // then fails here.
            foreach (string reader in _readerList)
            {
                if (reader.Equals(readerName))
                {
                    readerSet = true;
                    SelectReader(reader, doNotGetReaderInformation);
                    break;
                }
            }

            if (!readerSet)
                SetLastError(Utilities.ErrorCode.SmartCardReaderNotFound);

            return readerSet;
        }

        public bool ConnectToSelectedReader()
        {
            ClearLastError();
            
            // Direct share mode allows escape commands to reach the reader even with no card in
            // the field.
            if (ReaderSelected)
                Connect(_selectedReader.ReaderName, SCARD_SHARE_DIRECT);
            else
                SetLastError(Utilities.ErrorCode.SmartCardNoReaderSelected);

            return LastErrorSuccess;
        }

        public byte[] SendEscapeCommand(byte[] command)
        {
            byte[] responseData = null;
            // Note that the UEMI escape command must reserve 2 extra bytes on the return buffer for
            // some reason.  So passing in a byte array size of 100 will result in an actual return byte 
            // buffer size of 98 from the driver even though the buffer has not yet been reduced to the 
            // actual return size.  The actual return size is the second part of the 4 byte return value.
            byte[] recvBuff = new byte[65535];
            int bytesReturned = 0;

            ClearLastError();

            int lastError = WinSCardCommandHelper.SendEscapeCommand(command, recvBuff, out bytesReturned);

            if (lastError == 0)
            {
                // A successful call with no data returns null and leaves no error set.
                if (bytesReturned > 0)
                {
                    responseData = new byte[bytesReturned];
                    Array.Copy(recvBuff, responseData, bytesReturned);
                }
            }
            else
            {
                SetLastSmartCardError(lastError);
            }

            return responseData;
        }

        public void Disconnect()
        {
            ClearLastError();
            // The disconnect result is ignored, so this never sets an error.
            WinSCardCommandHelper.Disconnect(SCARD_UNPOWER_CARD);
        }

        #endregion

        #region Private Functions

        private void SelectReader(string readerName, bool doNotGetReaderInformation)
        {
            if (doNotGetReaderInformation)
            {
                _selectedReader = new SmartCardReader(readerName, false);
            }
            else
            {
                bool hasProblem = false;
                SmartCardReader reader;

                reader = GetReaderInformation(readerName);
                // A null result means the connection or the firmware request failed; the escape
                // command is enabled and the read is tried once more.
                if (reader == null)
                {
                    // let's try executing the command again and see if we get the error code
                    Helper.EnableEscapeCommand();

                    // try again to get the reader information
                    reader = GetReaderInformation(readerName);
                    // If the second attempt also fails, the reader is still selected but marked as
                    // having a problem, with empty version fields.
                    hasProblem = reader == null;
                }

                if (hasProblem)
                    _selectedReader = new SmartCardReader(readerName, true);
                else
                    _selectedReader = reader;
            }
        }

        /// <summary>
        /// This function will connect to the reader, get the firmware, serial number and
        /// bootloader version and then disconnect.  
        /// </summary>
        /// <param name="readerName"></param>
        /// <returns>Reader or null</returns>
        private SmartCardReader GetReaderInformation(string readerName)
        {
            SmartCardReader reader = null;
            string firmwareVersion = "";
            string serialNumber = "";
            string cir415BootLoaderVersion = "";
            bool connectFailure = true;

            // Connect returns true without reconnecting when a handle already exists, even one for
            // a different reader.
            if (Connect(readerName, SCARD_SHARE_DIRECT))
            {
                firmwareVersion = GetFirmwareVersion(readerName);
                // Only a failed firmware request counts as a failure; serial number and bootloader
                // errors still give a reader with empty fields.
                connectFailure = !LastErrorSuccess;
                if (!connectFailure)
                {
                    // if no firmware or no connection, then no need to check the SerialNumber and Bootloader... either will fail also
                    serialNumber = GetSerialNumber(readerName);
                    if (readerName.Contains("CIR415"))
                    {
                        // only get the Version number of the Bootloader if reader name contains CIR415 (in DFU mode or not)
                        cir415BootLoaderVersion = GetCIR415BootLoaderVersion(readerName);
                    }
                }
                // Closes the connection this method opened, so the helpers below never disconnect
                // by themselves.
                Disconnect();
            }

            // A failed Connect leaves connectFailure true, so null is returned.
            if (!connectFailure)
                reader = new SmartCardReader(readerName, firmwareVersion, serialNumber, cir415BootLoaderVersion);

            // returns null if connect fails
            return reader;
        }

        private bool Connect(string readerName, int shareMode)
        {
            int lastError = 0;
            ClearLastError();

            if (WinSCardCommandHelper.CardConnected)
                return true;

            int preferredProtocols = 0;

            // Direct mode requests no protocol; the T0|T1 mask is used only for shared or
            // exclusive access.
            if (shareMode == SCARD_SHARE_DIRECT)
                preferredProtocols = 0;
            else
                preferredProtocols = SCARD_PROTOCOL_T0 | SCARD_PROTOCOL_T1;

            lastError = WinSCardCommandHelper.Connect(readerName, shareMode, preferredProtocols);

            if (lastError != 0)
                SetLastSmartCardError(lastError);

            return LastErrorSuccess;
        }

        private string GetFirmwareVersion(string readerName)
        {
            string firmwareVer = string.Empty;

            bool connect = !WinSCardCommandHelper.CardConnected;
            if (connect)
                Connect(readerName, SCARD_SHARE_DIRECT);

            if (WinSCardCommandHelper.CardConnected)
            {
                // build escape command packet
                //  command - byte 0 = 0xFF
                //            byte 1 = 0x00     - high byte
                //            byte 2 = 0x01     - sub command byte (get firmware)
                //            byte 3 = 0x00     - length high byte
                //            byte 4 = 0x00     - length low byte
                byte[] command = { 0xFF, 0x00, 0x01, 0x00, 0x00 };

                byte[] responseData = SendEscapeCommand(command);
                if (LastErrorSuccess)
                {
                    if (responseData != null && responseData.Length > 0)
                        firmwareVer = Helper.ByteArrayToAsciiString(responseData, responseData.Length - 2);
                }

                if (connect)
                    Disconnect();
            }

            return firmwareVer;
        }

        private string GetSerialNumber(string readerName)
        {
            string serialNumber = "";

            bool connect = (WinSCardCommandHelper.CardConnected == false);
            if (connect)
                Connect(readerName, SCARD_SHARE_DIRECT);

            if (WinSCardCommandHelper.CardConnected)
            {
                // build escape command packet
                //  command - byte 0 = 0xFF
                //            byte 1 = 0x00     - high byte
                //            byte 2 = 0x02     - sub command byte (get serial number)
                //            byte 3 = 0x00     - length high byte
                //            byte 4 = 0x00     - length low byte
                byte[] command = { 0xFF, 0x00, 0x02, 0x00, 0x00 };
                byte[] responseData = SendEscapeCommand(command);

                if (LastErrorSuccess)
                {
                    if (responseData != null && responseData.Length > 0)
                        serialNumber = Helper.ByteArrayToAsciiString(responseData, responseData.Length - 2);
                }

                if (connect)
                    Disconnect();
            }

            return serialNumber;
        }

        private string GetCIR415BootLoaderVersion(string readerName)
        {
            string bootloaderVer = "";

            bool connect = (WinSCardCommandHelper.CardConnected == false);
            if (connect)
                Connect(readerName, SCARD_SHARE_DIRECT);

            if (WinSCardCommandHelper.CardConnected)
            {
                // build escape command packet
                //  command - byte 0 = 0xFF
                //            byte 1 = [0x01 if DFU] or [0x00 if CIR]   - high byte
                //            byte 2 = [0x00 if DFU] or [0xA1 if CIR]     - sub command byte (get bootloader version)
                //            byte 3 = 0x00     - length high byte
                //            byte 4 = 0x00     - length low byte
                byte[] command;

                // A DFU-mode reader uses a different command class from a CIR415 running normal
                // firmware.
                if (readerName.Contains("DFU"))
                    command = new byte[] { 0xFF, 0x01, 0x00, 0x00, 0x00 };
                else
                    command = new byte[] { 0xFF, 0x00, 0xA1, 0x00, 0x00 };

                byte[] responseData = SendEscapeCommand(command);
                if (LastErrorSuccess)
                {
                    // At least two bytes are required here, so the trim cannot go negative for the
                    // bootloader read.
                    if (responseData != null && responseData.Length >= 2)
                        bootloaderVer = Helper.ByteArrayToAsciiString(responseData, responseData.Length - 2);
                }

                if (connect)
                    Disconnect();
            }

            return bootloaderVer;
        }

        #endregion
    }
}
