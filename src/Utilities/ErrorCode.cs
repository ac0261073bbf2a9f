namespace Utilities
{
    /// <summary>
    /// Error codes returned by the tool's operations
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// Values are fixed explicitly so codes reported to users stay stable; NoError is zero, the
        /// enum's default value.
        /// </summary>
        NoError = 0,
        InvalidParameter = 1,
        InvalidNullParameter = 2,
        ExceptionOccured = 3,
        FileCannotCreateFile = 4,
        SmartCardReaderNotFound = 5,
        SmartCardNoReaderSelected = 6,
        SmartCardReaderHasProblem = 7,
        SmartCardInvalidResponseLength = 8,
        SmartCardInvalidResponse = 9,
        SmartCardTimeoutOccured = 10,
        FirmwarePackageCorrupt = 11,
        ReaderModeDFUInvalidResponse = 12,
        ReaderModeDFUReaderNotFound = 13,
        AuthenticateInvalidResponse = 14,
        FirmwareUpdateInvalidResponse = 15,
        FirmwareVerificationInvalidResponse = 16,
        ReaderModeAppInvalidResponse = 17,
        ReaderModeAppReaderNotFound = 18,
        ReaderConfigurationInvalidResponse = 19,
        ReaderConfigVerificationInvalidResponse = 20,
        /// <summary>
        /// New codes should be appended with the next number rather than renumbering existing ones.
        /// </summary>
        FirmwareUpdateFailed = 21,
    }

    public static class ErrorCodeExtensions
    {
        /// <summary>
        /// Returns the message for the error code in the current language, from the string named
        /// "Error" followed by the code's name, e.g. "ErrorSmartCardReaderNotFound".
        /// </summary>
        public static string ToFriendlyMessage(this ErrorCode errorCode)
        {
            return LanguageHelper.GetString("Error" + errorCode);
        }
    }
}
