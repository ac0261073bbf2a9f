using System;
using System.Runtime.InteropServices;

namespace PCSC
{
    /// <summary>
    /// The PC/SC functions of winscard.dll, declared in the forms WinSCardCommandHelper passes.
    /// Each returns 0 on success or a PC/SC error code.
    /// </summary>
    internal static class WinSCardHelper
    {
        [DllImport("winscard.dll")]
        public static extern int SCardEstablishContext(int scope, int reserved1, int reserved2, ref IntPtr context);

        [DllImport("winscard.dll")]
        public static extern int SCardReleaseContext(IntPtr context);

        /// <summary>
        /// Fills readers with the ANSI multi-string of reader names; with a size of 0 only the size
        /// needed is returned in readerSize.
        /// </summary>
        [DllImport("winscard.dll", EntryPoint = "SCardListReadersA", CharSet = CharSet.Ansi)]
        public static extern int SCardListReaders(IntPtr context, byte[] groups, byte[] readers, ref uint readerSize);

        [DllImport("winscard.dll", EntryPoint = "SCardConnectA", CharSet = CharSet.Ansi)]
        public static extern int SCardConnect(IntPtr context, string readerName, int shareMode, int preferredProtocols,
            out IntPtr cardHandle, out int activeProtocol);

        [DllImport("winscard.dll")]
        public static extern int SCardDisconnect(IntPtr cardHandle, int disposition);

        [DllImport("winscard.dll")]
        public static extern int SCardControl(IntPtr cardHandle, uint controlCode, byte[] inBuffer, int inBufferSize,
            byte[] outBuffer, int outBufferSize, out int bytesReturned);
    }
}
