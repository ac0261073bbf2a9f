namespace Utilities
{
    /// <summary>
    /// Base class that keeps the error of the last operation; callers check LastErrorSuccess after
    /// each call.
    /// </summary>
    internal class Error
    {
        private const int SCARD_E_INVALID_PARAMETER = unchecked((int)0x80100004);
        private const int SCARD_E_INSUFFICIENT_BUFFER = unchecked((int)0x80100008);
        private const int SCARD_E_UNKNOWN_READER = unchecked((int)0x80100009);
        private const int SCARD_E_TIMEOUT = unchecked((int)0x8010000A);
        private const int SCARD_E_READER_UNAVAILABLE = unchecked((int)0x80100017);
        private const int SCARD_E_NO_READERS_AVAILABLE = unchecked((int)0x8010002E);

        private ErrorCode _lastError = ErrorCode.NoError;

        public ErrorCode LastError
        {
            get { return _lastError; }
        }

        public bool LastErrorSuccess
        {
            get { return _lastError == ErrorCode.NoError; }
        }

        protected void ClearLastError()
        {
            _lastError = ErrorCode.NoError;
        }

        protected void SetLastError(ErrorCode errorCode)
        {
            _lastError = errorCode;
        }

        /// <summary>
        /// Maps a PC/SC return code to the error code that names it; any other code means the
        /// reader has a problem.
        /// </summary>
        protected void SetLastSmartCardError(int pcscError)
        {
            switch (pcscError)
            {
                case SCARD_E_INVALID_PARAMETER:
                    _lastError = ErrorCode.InvalidParameter;
                    break;
                case SCARD_E_INSUFFICIENT_BUFFER:
                    _lastError = ErrorCode.SmartCardInvalidResponseLength;
                    break;
                case SCARD_E_TIMEOUT:
                    _lastError = ErrorCode.SmartCardTimeoutOccured;
                    break;
                case SCARD_E_UNKNOWN_READER:
                case SCARD_E_READER_UNAVAILABLE:
                case SCARD_E_NO_READERS_AVAILABLE:
                    _lastError = ErrorCode.SmartCardReaderNotFound;
                    break;
                default:
                    _lastError = ErrorCode.SmartCardReaderHasProblem;
                    break;
            }
        }
    }
}
