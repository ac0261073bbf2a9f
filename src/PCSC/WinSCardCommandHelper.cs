/*
 * Wraps the WinSCard calls around a single shared context and a single card handle held in static
 * fields, so the whole process has at most one connection at a time. A context must be established
 * before listing readers or connecting, and a connection must exist before escape commands are
 * sent. Each function returns the raw PC/SC result, with 0 meaning success. When a call reports
 * that the smart card service has stopped, the context is re-established with the remembered scope
 * and the call is retried once. Establishing a context in that case also tries to start the
 * service.
 */
using System;
using System.ServiceProcess;
using System.Threading;

namespace PCSC
{
    internal static class WinSCardCommandHelper
    {
        /// <summary>
        /// Standard PC/SC result for a stopped smart card service; it triggers the
        /// restart-and-retry paths below.
        /// </summary>
        private const int SCARD_E_SERVICE_STOPPED = unchecked((int)0x8010001E);
        /// <summary>
        /// Passed unchanged as the control code of every SCardControl escape call.
        /// </summary>
        private const uint EscapeCommandControlCode = 3225264u;

        /// <summary>
        /// Remembered so that automatic re-establishment after a service stop reuses the caller's
        /// original scope.
        /// </summary>
        private static int _scope = 0;
        private static IntPtr _context = IntPtr.Zero;
        private static IntPtr _cardHandle = IntPtr.Zero;
        private static int _activeProtocol = 0;

        #region Public Properties

        public static bool ContextEstablished => _context != IntPtr.Zero;

        public static bool CardConnected => _cardHandle != IntPtr.Zero;

        #endregion

        #region Public Functions

        public static int EstablishContext(int scope)
        {
            // Releasing first stops an existing context from being overwritten by the new one
            // without ever being released.
            if (_context != IntPtr.Zero)
                ReleaseContext();

            _scope = scope;

            int lastError = WinSCardHelper.SCardEstablishContext(scope, 0, 0, ref _context);

            // If the smart card service is stopped then try starting it
            // and try again.
            if (lastError == SCARD_E_SERVICE_STOPPED)
            {
                // Try starting the service.
                lastError = StartSmartCardService();

                // If the service started we will try to establish context again.
                if (lastError != SCARD_E_SERVICE_STOPPED)
                    lastError = WinSCardHelper.SCardEstablishContext(scope, 0, 0, ref _context);
            }

            return lastError;
        }

        public static int ReleaseContext()
        {
            int lastError = 0;

            if (ContextEstablished)
            {
                lastError = WinSCardHelper.SCardReleaseContext(_context);

                // Cleared whatever the release result, so ContextEstablished is false afterwards
                // even if the release failed.
                _context = IntPtr.Zero;
            }

            return lastError;
        }

        public static int ListReaders(byte[] groups, byte[] readers, ref uint readerSize)
        {
            int lastError = WinSCardHelper.SCardListReaders(_context, groups, readers, ref readerSize);

            // If the smart card service has stopped, we need to reestablish context.
            if (lastError == SCARD_E_SERVICE_STOPPED)
            {
                // Only one retry is made; if it fails again, that error is what gets returned.
                lastError = EstablishContext(_scope);
                if (lastError == 0)
                    lastError = WinSCardHelper.SCardListReaders(_context, groups, readers, ref readerSize);
            }

            return lastError;
        }

        public static int Connect(string readerName, int shareMode, int preferredProtocol)
        {
            // The handle is written straight into _cardHandle, and CardConnected reads that field.
            int lastError = WinSCardHelper.SCardConnect(_context, readerName, shareMode, preferredProtocol, out _cardHandle, out _activeProtocol);

            // If the smart card service has stopped, we need to reestablish context.
            if (lastError == SCARD_E_SERVICE_STOPPED)
            {
                lastError = EstablishContext(_scope);
                if (lastError == 0)
                    lastError = WinSCardHelper.SCardConnect(_context, readerName, shareMode, preferredProtocol, out _cardHandle, out _activeProtocol);
            }

            return lastError;
        }

        public static int Disconnect(int disposition)
        {
            int lastError = 0;

            if (_cardHandle != IntPtr.Zero)
            {
                lastError = WinSCardHelper.SCardDisconnect(_cardHandle, disposition);

                // The handle is cleared even if SCardDisconnect fails, so CardConnected becomes
                // false either way.
                _cardHandle = IntPtr.Zero;
            }

            return lastError;
        }

        public static int SendEscapeCommand(byte[] command, byte[] recvBuff, out int bytesReturned)
        {
            // Callers must connect first, because the current _cardHandle is passed as is.
            return WinSCardHelper.SCardControl(_cardHandle, EscapeCommandControlCode,
                                                  command, command.Length,
                                                  recvBuff, recvBuff.Length, out bytesReturned);
        }
        #endregion

        #region Private Functions

        private static int StartSmartCardService()
        {
            const int maxRetryCount = 4;
            int lastError = 0;
            using ServiceController serviceController = new("SCardSvr");

            // A service that is in any other state is left alone and 0 is returned, which lets
            // EstablishContext try again.
            if (serviceController.Status.Equals(ServiceControllerStatus.Stopped) || serviceController.Status.Equals(ServiceControllerStatus.StopPending))
            {
                int retryCount = 0;
                try
                {
                    // Issue the start command
                    serviceController.Start();

                    // Wait for the service to enter Running state or for the retry count to reach max
                    while (!serviceController.Status.Equals(ServiceControllerStatus.Running) && retryCount < maxRetryCount)
                    {
                        // The worst-case wait is 4 polls of 250 ms, which is about one second.
                        Thread.Sleep(250);
                        // Status is read once and kept until refreshed.
                        serviceController.Refresh();
                        retryCount++;
                    }

                    // If the retryCount reached maxRetryCount return smart card service error
                    if (retryCount == maxRetryCount)
                        lastError = SCARD_E_SERVICE_STOPPED;
                }
                catch
                {
                    // Any exception from starting or polling the service is turned into the same
                    // stopped-service result.
                    lastError = SCARD_E_SERVICE_STOPPED;
                }
            }

            return lastError;
        }
        #endregion
    }
}
