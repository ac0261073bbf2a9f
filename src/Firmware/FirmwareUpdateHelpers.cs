using Utilities;

namespace Firmware
{
    #region Firmware Update Helper Classes
    //***********************************************************
    //
    // Interface
    //
    //***********************************************************

    /// <summary>
    /// Firmware update step types
    /// </summary>
    internal enum FirmwareUpdateStep
    {
        /// <summary>
        /// Members are listed in the order an update runs, from start to completion.
        /// </summary>
        FWUpdateStart,
        FWUpdateInitialise,
        FWUpdateReaderDFUMode,
        FWUpdateAuthenticate,
        FWUpdateUpdatingFirmware,
        FWUpdateVerifyingFirmware,
        FWUpdateReaderAppMode,
        FWUpdateConfigReader,
        FWUpdateCheckConfigReader,
        FWUpdateCompleted,
    };

    //***********************************************************

    /// <summary>
    /// Interface used in app containing the firmware tool
    /// to receive progress information from the
    /// firmware updater class
    /// </summary>
    internal interface IFWUpdateProgressListener
    {
        /// <summary>
        /// Called once per step change or progress update; result carries NoError unless the step
        /// failed.
        /// </summary>
        void OnFirmwareUpdateProgressChanged(FirmwareUpdateStep step, int progress, ErrorCode result);
    }
    #endregion Firmware Update Helper Classes
}
