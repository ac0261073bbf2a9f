/*
 * Lists the PC/SC smart card readers, shows the selected reader's firmware version, serial number
 * and status, offers the firmware packages that suit that reader, and starts a firmware update.
 * Refreshing rebuilds the reader combo, then SelectReader passes the chosen name to the smart card
 * handler, and RefreshSelectedReader fills the firmware combo before the information panel,
 * because the "newer firmware" status is read back from that combo's items. Packages are filtered
 * by the configuration reader rules when the model has any, and otherwise by model-name matching
 * and a serial-number prefix. Update progress comes back through the IFWUpdateProgressListener
 * callback, which locks the controls, draws one dotted line per step and refreshes the readers
 * when done. Switching language rebuilds every control and then refreshes the readers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CircleReaderUpdateTool.Properties;
using Firmware;
using PCSC;
using Utilities;
using SystemInformation = Utilities.SystemInformation;

namespace CircleReaderUpdateTool
{
    /// <summary>
    /// The form implements the progress listener interface itself, so the updater built in the
    /// constructor can report each update step straight back into this form's output pane and log.
    /// </summary>
    public class CircleReaderUpdateToolForm : Form, IFWUpdateProgressListener
    {
        #region Private data

        /// <summary>
        /// Outcomes that SetReaderStatusText turns into the status label text, tooltip and icon.
        /// StatusOK is 0 and the rest follow in declaration order.
        /// </summary>
        private enum ReaderStatus
        {
            StatusOK = 0,
            StatusNotOK,
            StatusNoReaderSelected,
            StatusNewerFirmwareAvailable,
            StatusCIR415TooOld,
            StatusSerialNumberNotSupported
        }

        /// <summary>
        /// Model-name and serial-number fragments matched with Contains and StartsWith when
        /// filtering firmware by reader model and checking whether a reader is supported.
        /// </summary>
        private const string _norverixValidCIR315Reader = "CIR315";
        private const string _norverixValidCIR415Reader = "CIR415";
        private const string _norverixValidSerialNumber = "MX";

        /// <summary>
        /// Created once in the constructor and kept for the life of the form; a language switch
        /// rebuilds only the controls, so the selected reader and the loaded packages and rules
        /// survive it.
        /// </summary>
        private readonly SmartCardHandler     _smartCardHandler;
        private readonly FirmwareUpdater      _firmwareUpdater;
        private readonly FirmwarePackages     _firmwarePackages;
        private readonly ReaderRules          _readerRules;
        /// <summary>
        /// Last reader name that SelectReader(false) acted on. RefreshReaders empties it, so the
        /// next user pick of any reader counts as a change and reloads its details.
        /// </summary>
        private string                        _originalSelectedReader = string.Empty;
        /// <summary>
        /// True only while RefreshReaders rebuilds the reader combo; SelectReader returns at once
        /// while it is set.
        /// </summary>
        private bool                          _refreshingReaders;
        /// <summary>
        /// Set by RefreshReaders when two consecutive entries in the reader list have the same
        /// model name; UpdateFirmware refuses to start while it is true.
        /// </summary>
        private bool                          _moreThanOneReaderIsTooMuch;

        // Keep track of each firmware package update step completed and the
        // overall percentage completion of the whole firmware package update.
        private string                        _dotsString = string.Empty;
        /// <summary>
        /// Fixed width of the step text plus its dot padding on each progress line, set at the
        /// start of every update from the current language.
        /// </summary>
        private int                           _dots;
        /// <summary>
        /// Percentage last drawn for the current step, or -1 when nothing has been drawn for it
        /// yet, so the first report of a step, even 0%, is always shown.
        /// </summary>
        private int                           _lastProgress;

        #endregion

        #region Constructor

        /// <summary>
        /// Startup order matters: logging starts before anything else, the helpers are built before
        /// the controls, and the menu checks and the output pane binding need the controls that
        /// InitializeComponent creates.
        /// </summary>
        public CircleReaderUpdateToolForm()
        {
            Logger.AddLine(LanguageHelper.GetString("ProgramStart"));
            LogSystemInformation();

            _smartCardHandler     = new SmartCardHandler();
            // The updater gets both this form and the shared smart card handler, so the update
            // talks to the same context and selected reader that the form shows.
            _firmwareUpdater      = new FirmwareUpdater(this, _smartCardHandler);
            _firmwarePackages     = new FirmwarePackages(Helper.GetApplicationPath("Firmware"));
            _readerRules          = new ReaderRules(Helper.GetApplicationPath(".config"));

            // The designer leaves the Japanese item checked, so the branch below sets both check
            // marks to match the language actually in use.
            InitializeComponent();
            Text = Helper.GetApplicationTitle();

            if (LanguageHelper.CurrentLanguage == LanguageHelper.Language.Japanese)
            {
                japaneseToolStripMenuItem.Checked = true;
                englishToolStripMenuItem.Checked = false;
            }
            else
            {
                japaneseToolStripMenuItem.Checked = false;
                englishToolStripMenuItem.Checked = true;
            }

            _smartCardHandler.EstablishContext(0);   // SCARD_SCOPE_USER
            _firmwareUpdater.AddFWUpdateProgressListener(this);
            // The output pane must be bound after InitializeComponent has created the rich text
            // box; SetLanguage binds it again because it recreates that box.
            Output.Initialise(progressRichTextBox);
        }

        #endregion

        #region IFWUpdateProgressListener

        /// <summary>
        /// Called by the updater for each step. FWUpdateStart resets the progress state and locks
        /// the controls, each working step draws or replaces a progress line, and FWUpdateCompleted
        /// unlocks the controls. Only steps that set a description write anything, so FWUpdateStart
        /// and a failed FWUpdateCompleted write no text here.
        /// </summary>
        void IFWUpdateProgressListener.OnFirmwareUpdateProgressChanged(FirmwareUpdateStep step, int progress, ErrorCode result)
        {
            string description = "";

            switch (step)
            {
                case FirmwareUpdateStep.FWUpdateStart:
                    // Total width of "description + dots" on each line; with 60, a 14-character
                    // description is followed by 46 dots and then the percentage.
                    _dots = LanguageHelper.CurrentLanguage == LanguageHelper.Language.Japanese ? 36 : 60;
                    _dotsString = new string(LanguageHelper.GetCharacter("Dot"), _dots);
                    // -1 makes sure the first report of the next step is drawn even if it carries
                    // the same number as the last one shown.
                    _lastProgress = -1;
                    // Disabling the reader and firmware combos also makes RefreshReaders and
                    // RefreshFirmwareList do nothing while the update runs, since both check that
                    // their combo is enabled.
                    EnableControls(false);
                    break;

                case FirmwareUpdateStep.FWUpdateInitialise:
                    description = LanguageHelper.GetString("FWUpdateInitializing");
                    break;

                case FirmwareUpdateStep.FWUpdateReaderDFUMode:
                    description = LanguageHelper.GetString("FWUpdateReaderDFUMode");
                    break;

                case FirmwareUpdateStep.FWUpdateAuthenticate:
                    description = LanguageHelper.GetString("FWUpdateAuthenticate");
                    break;

                case FirmwareUpdateStep.FWUpdateUpdatingFirmware:
                    description = LanguageHelper.GetString("FWUpdateUpdatingFirmware");
                    break;

                case FirmwareUpdateStep.FWUpdateVerifyingFirmware:
                    description = LanguageHelper.GetString("FWUpdateVerifyingFirmware");
                    break;

                case FirmwareUpdateStep.FWUpdateReaderAppMode:
                    description = LanguageHelper.GetString("FWUpdateReaderAppMode");
                    break;

                case FirmwareUpdateStep.FWUpdateConfigReader:
                    description = LanguageHelper.GetString("FWUpdateConfigReader");
                    break;

                case FirmwareUpdateStep.FWUpdateCheckConfigReader:
                    description = LanguageHelper.GetString("FWUpdateCheckConfigReader");
                    break;

                case FirmwareUpdateStep.FWUpdateCompleted:
                    // Controls are re-enabled before RefreshReaders runs further down, otherwise
                    // the disabled reader combo would make that refresh a no-op.
                    EnableControls(true);
                    if (result == ErrorCode.NoError)
                    {
                        description = LanguageHelper.GetString("FWUpdateCompleted");
                    }
                    break;
            }

            // A failing step replaces its progress line with a failure line and adds the error's
            // friendly message beneath it.
            if (!string.IsNullOrEmpty(description))
            {
                if (result != ErrorCode.NoError)
                {
                    // A failure below 100% shows the percentage reached, for example "... failed
                    // at 40%!"; at 100% the localized "Failed" word is used instead.
                    if (progress < 100)
                    {
                        Output.ReplaceLastLine("{0} failed at {1}%!\n", description, progress);
                    }
                    else
                    {
                        Output.ReplaceLastLine("{0} {1}!\n", description, LanguageHelper.GetString("Failed"));
                    }
                    Output.AddLine(result.ToFriendlyMessage());
                }
                else
                {
                    // A successful completion prints its message on a new line rather than
                    // replacing the previous step's line.
                    if (step == FirmwareUpdateStep.FWUpdateCompleted)
                    {
                        Output.AddLine(description);
                        Logger.AddLine(description);

                        // If we've successfully completed the firmware update, then refresh the readers
                        // back to the original reader list and selection. This will mimic the user
                        // clicking the refresh readers and selecting the original reader.
                        RefreshReaders();
                    }
                    else
                    {
                        // The dot string is exactly _dots long, so the joined string is never
                        // shorter than _dots and Substring cannot throw; a description longer than
                        // _dots is cut off at that width.
                        string progressString = description + _dotsString;
                        progressString = progressString.Substring(0, _dots);
                        // The log gets one line for the step when 0% is reported, then one "Ok"
                        // line at 100%; the percentages in between only go to the output pane.
                        if (progress == 0)
                        {
                            // Log this the first time.
                            Logger.AddLine("{0}>", progressString);
                        }
                        if (progress < 100)
                        {
                            // Repeated reports with the same percentage are skipped so the same
                            // line is not redrawn again.
                            if (_lastProgress != progress)
                            {
                                Output.ReplaceLastLine("{0}{1}%", progressString, progress);
                                _lastProgress = progress;
                            }
                        }
                        else
                        {
                            Output.ReplaceLastLine("{0}{1}\n", progressString, LanguageHelper.GetString("Done"));
                            Logger.AddLine("{0}Ok", progressString);
                            // At 100% the line is finished with the localized "Done" and a
                            // newline, so the next step starts a fresh line; the reset lets the
                            // next step's first report be drawn.
                            _lastProgress = -1;
                        }
                    }
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Writes one tab-aligned line per operating system and memory figure to the log at
        /// startup; memory is shown in gigabytes with two decimals.
        /// </summary>
        private void LogSystemInformation()
        {
            var systemInformation = new SystemInformation();
            var osVersionString = systemInformation.OSVersion;
            // The build number is added in brackets only when one is reported, for example
            // "<version> (Build n)".
            if (!string.IsNullOrEmpty(systemInformation.OSBuildNumber))
            {
                osVersionString = osVersionString + " (Build " + systemInformation.OSBuildNumber + ")";
            }

            Logger.AddLine("OS Name:\t\t\t{0}", systemInformation.OSName);
            Logger.AddLine("OS Version:\t\t\t{0}", osVersionString);
            Logger.AddLine("Architecture:\t\t\t{0}", systemInformation.OSArchitecture);
            Logger.AddLine("Processor:\t\t\t{0}", systemInformation.ProcessorName);
            Logger.AddLine("Total system memory:\t\t{0:0.00} GB", systemInformation.TotalVisibleMemory(SystemInformation.Metrics.GigaBytes));
            Logger.AddLine("Available system memory:\t{0:0.00} GB", systemInformation.FreePhysicalMemory(SystemInformation.Metrics.GigaBytes));
            Logger.AddLine("Total virtual memory:\t\t{0:0.00} GB", systemInformation.TotalVirtualMemory(SystemInformation.Metrics.GigaBytes));
            Logger.AddLine("Available virtual memory:\t{0:0.00} GB", systemInformation.FreeVirtualMemory(SystemInformation.Metrics.GigaBytes));
        }

        /// <summary>
        /// The first reader scan runs once the window is shown rather than in the constructor.
        /// </summary>
        private void CircleReaderUpdateTool_Shown(object sender, EventArgs e)
        {
            RefreshReaders();
        }

        /// <summary>
        /// The check-mark test makes a click on the language already in use do nothing; otherwise
        /// the controls are rebuilt and, because the rebuilt combos start empty, the readers are
        /// scanned again.
        /// </summary>
        private void englishToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (japaneseToolStripMenuItem.Checked)
            {
                SetLanguage(LanguageHelper.Language.English);
                japaneseToolStripMenuItem.Checked = false;
                englishToolStripMenuItem.Checked = true;
                RefreshReaders();
            }
        }

        private void japaneseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (englishToolStripMenuItem.Checked)
            {
                SetLanguage(LanguageHelper.Language.Japanese);
                japaneseToolStripMenuItem.Checked = true;
                englishToolStripMenuItem.Checked = false;
                RefreshReaders();
            }
        }

        private void clearToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Output.Clear();
        }

        private void openLogLocationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Logger.OpenLogPath();
        }

        private void AboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var aboutBox = new AboutBox())
            {
                aboutBox.ShowDialog(this);
            }
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            RefreshReaders();
        }

        private void comboReaders_SelectedIndexChanged(object sender, EventArgs e)
        {
            SelectReader(false);
        }

        private void buttonUpdate_Click(object sender, EventArgs e)
        {
            UpdateFirmware();
        }

        /// <summary>
        /// While an update is running the close is cancelled with a warning; otherwise the smart
        /// card context is released before the form goes away.
        /// </summary>
        private void CircleReaderUpdateToolForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_firmwareUpdater.IsFirmwareUpdateRunning)
            {
                e.Cancel = true;
                MessageBox.Show(LanguageHelper.GetString("YouShallNotPass"), Helper.GetApplicationTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            _smartCardHandler.ReleaseContext();
            Logger.AddLine(LanguageHelper.GetString("ProgramExit"));
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Rebuilds every control so the resources of the new language are applied; the old controls
        /// and components are disposed. The reader and firmware combos come back empty, so callers
        /// refresh the readers afterwards.
        /// </summary>
        private void SetLanguage(LanguageHelper.Language language)
        {
            // The old controls are copied to an array first, because Controls.Clear empties the
            // collection that would otherwise be walked to dispose them.
            LanguageHelper.SetLanguage(language);
            Control[] oldControls = new Control[Controls.Count];
            Controls.CopyTo(oldControls, 0);
            Controls.Clear();
            foreach (Control control in oldControls)
                control.Dispose();
            // Disposing the old container also disposes the old tooltip; InitializeComponent then
            // creates a new container and tooltip.
            components.Dispose();
            InitializeComponent();
            Text = Helper.GetApplicationTitle();

            // InitializeComponent subscribes the closing handler again on every call, so one
            // subscription is removed to leave exactly one after a rebuild.
            FormClosing -= CircleReaderUpdateToolForm_FormClosing;

            Output.Initialise(progressRichTextBox);
        }

        /// <summary>
        /// Locks or unlocks every input that could start a refresh, a new selection, a language
        /// change or another update.
        /// </summary>
        private void EnableControls(bool enabled)
        {
            ControlHelper.SetEnabled(comboReaders, enabled);
            ControlHelper.SetEnabled(comboFirmware, enabled);
            ControlHelper.SetEnabled(buttonRefresh, enabled);
            ControlHelper.SetEnabled(buttonUpdate, enabled);
            ControlHelper.SetEnabled(languageToolStripMenuItem, enabled);
        }

        /// <summary>
        /// alwaysRefresh true, used by RefreshReaders, always hands the selected name to the smart
        /// card handler and reloads the details. False, used by the combo's selection event,
        /// reloads the details only when the name differs from _originalSelectedReader, and changes
        /// the handler's reader only if it has none or a different one.
        /// </summary>
        private void SelectReader(bool alwaysRefresh)
        {
            // Don't re-select the reader if we are in the process of refreshing the readers because
            // then we get a double refresh of the selected reader.
            if (_refreshingReaders)
            {
                return;
            }

            var readerChanged = false;

            // Fetch the currently selected item from the readers list box control.
            var selectedReaderString = ControlHelper.GetSelectedItemString(comboReaders);
            if (!string.IsNullOrEmpty(selectedReaderString))
            {
                // Handle change of reader requests.
                if (alwaysRefresh)
                {
                    _smartCardHandler.SetSelectedReader(selectedReaderString);
                }
                else
                {
                    // Only a change of name sets readerChanged; choosing the same reader again
                    // leaves the shown details as they are.
                    if (!_originalSelectedReader.Equals(selectedReaderString))
                    {
                        readerChanged = true;
                        _originalSelectedReader = selectedReaderString;
                    }

                    if (!_smartCardHandler.ReaderSelected)
                    {
                        _smartCardHandler.SetSelectedReader(selectedReaderString);
                    }
                    else
                    {
                        if (!selectedReaderString.Equals(_smartCardHandler.SelectedReader.ReaderName))
                        {
                            _smartCardHandler.SetSelectedReader(selectedReaderString);
                        }
                    }
                }

                // Fetch the readers details.
                if (readerChanged || alwaysRefresh)
                {
                    RefreshSelectedReader();
                }
            }
        }

        /// <summary>
        /// Remembers the handler's current reader name, rebuilds the combo from the PC/SC reader
        /// list, reselects that name if it is still present or item 0 otherwise, and then runs
        /// SelectReader(true) once. Nothing happens while the reader combo is disabled, as during
        /// an update. A failed or empty reader list leaves a single "no readers connected" entry
        /// selected.
        /// </summary>
        private void RefreshReaders()
        {
            if (comboReaders.Enabled)
            {
                var availableReaders = new List<string>();
                var originalSelectedReader = string.Empty;

                _refreshingReaders = true;
                _originalSelectedReader = string.Empty;

                if (_smartCardHandler.ReaderSelected)
                {
                    originalSelectedReader = _smartCardHandler.SelectedReader.ReaderName;
                }

                ControlHelper.Clear(comboReaders);

                if (_smartCardHandler.GetReaderList(ref availableReaders))
                {
                    if (availableReaders.Count == 0)
                    {
                        ControlHelper.AddItem(comboReaders, LanguageHelper.GetString("NoReadersConnected"));
                        ControlHelper.SelectedIndex(comboReaders, 0);
                    }
                    else
                    {
                        var currentModelName = string.Empty;
                        var previousModelName = string.Empty;
                        // Only neighbours in the returned order are compared, so two readers with
                        // the same model name set the flag when they are listed next to each
                        // other.
                        _moreThanOneReaderIsTooMuch = false;

                        // Add readers to the combo box control.
                        foreach (var smartCardReader in availableReaders)
                        {
                            ControlHelper.AddItem(comboReaders, smartCardReader);

                            // Set duplicated readers flag for use later.
                            currentModelName = Helper.GetPCSCReaderModelName(smartCardReader, true);
                            if (currentModelName.Equals(previousModelName))
                            {
                                _moreThanOneReaderIsTooMuch = true;
                            }
                            previousModelName = currentModelName;
                        }

                        if (!string.IsNullOrEmpty(originalSelectedReader))
                        {
                            // There was an original selected reader - try and re-select that reader.
                            ControlHelper.SetSelectedItem(comboReaders, originalSelectedReader);
                            if (String.IsNullOrEmpty(ControlHelper.GetSelectedItemString(comboReaders)))
                            {
                                // The original reader isn't available any longer at the moment - select item 0.
                                ControlHelper.SelectedIndex(comboReaders, 0);
                            }
                        }
                        else
                        {
                            // No reader originally selected. Select item 0.
                            ControlHelper.SelectedIndex(comboReaders, 0);
                        }
                    }
                }
                else
                {
                    ControlHelper.AddItem(comboReaders, LanguageHelper.GetString("NoReadersConnected"));
                    ControlHelper.SelectedIndex(comboReaders, 0);
                }
                // The guard is lifted before the single explicit SelectReader(true), which stands
                // in for the selection events suppressed during the rebuild.
                _refreshingReaders = false;

                // Refresh itself the first time.
                SelectReader(true);
            }
        }

        /// <summary>
        /// The firmware list must be filled first, because the status shown by
        /// RefreshReaderInformation searches that list for a newer package.
        /// </summary>
        private void RefreshSelectedReader()
        {
            // Refresh the firmware list and reader information
            RefreshFirmwareList();
            RefreshReaderInformation();
        }

        /// <summary>
        /// Fills the information labels from the selected reader and picks its status. A reader in
        /// DFU mode shows "-" for firmware and serial and keeps StatusOK; a reader that failed to
        /// report shows the "could not get" texts and StatusNotOK; otherwise a newer package in the
        /// firmware combo gives StatusNewerFirmwareAvailable.
        /// </summary>
        private void RefreshReaderInformation()
        {
            // Refresh the reader information.
            if (_smartCardHandler.ReaderSelected)
            {
                var smartCardReader           = _smartCardHandler.SelectedReader;
                var readerName                = smartCardReader.ReaderName;
                var firmwareVersion           = smartCardReader.FirmwareVersion;
                var serialNumber              = smartCardReader.SerialNumber;
                var readerStatus              = ReaderStatus.StatusOK;

                ControlHelper.SetText(valueReaderConnected, readerName);
                if (smartCardReader.IsInDFUMode)
                {
                    ControlHelper.SetText(valueFirmwareVersion, "-");
                    ControlHelper.SetText(valueSerialNumber, "-");
                }
                else
                {
                    if (smartCardReader.HasProblem)
                    {
                        // The reader has failed to give us all the information.
                        readerStatus = ReaderStatus.StatusNotOK;

                        // Show that the reader firmware and serial number are unknown.
                        ControlHelper.SetText(valueFirmwareVersion, LanguageHelper.GetString("CouldNotGetFirmwareVersion"));
                        ControlHelper.SetText(valueSerialNumber, LanguageHelper.GetString("CouldNotGetSerialNumber"));
                    }
                    else
                    {
                        // Push reader firmware and serial number.
                        ControlHelper.SetText(valueFirmwareVersion, firmwareVersion);
                        if (!string.IsNullOrEmpty(serialNumber))
                        {
                            ControlHelper.SetText(valueSerialNumber, serialNumber);
                        }
                        else
                        {
                            ControlHelper.SetText(valueSerialNumber, "-");
                        }

                        // See if this reader has newer firmware available.
                        if (ReaderHasNewerFirmware(smartCardReader.ReaderModelName, firmwareVersion))
                        {
                            readerStatus = ReaderStatus.StatusNewerFirmwareAvailable;
                        }
                    }
                }
                // The log gets the raw values, so an empty firmware version or serial number is
                // logged empty rather than as "-".
                Logger.AddLine("{0}:\t{1}", LanguageHelper.GetString("ReaderSelected"), readerName);
                Logger.AddLine("{0}:\t{1}", LanguageHelper.GetString("FirmwareVersion"), firmwareVersion);
                // Readers flagged on this model property also log their bootloader version.
                if (smartCardReader.IsCIR415)
                {
                    Logger.AddLine("{0}:\t{1}", LanguageHelper.GetString("BootloaderVersion"), smartCardReader.Cir415BootLoaderVersion);
                }
                Logger.AddLine("{0}:\t\t{1}", LanguageHelper.GetString("SerialNumber"), serialNumber);
                SetReaderStatusText(readerStatus);
            }
            else
            {
                // No reader selected.
                ControlHelper.SetText(valueReaderConnected, "-");
                ControlHelper.SetText(valueFirmwareVersion, "-");
                ControlHelper.SetText(valueSerialNumber, "-");
                SetReaderStatusText(ReaderStatus.StatusNoReaderSelected);
            }
        }

        /// <summary>
        /// Returns the index of the first firmware combo item whose package name matches the reader
        /// and carries a higher version, or -1. A name like "ABC_FW1.10" splits on "_FW" into "ABC"
        /// and "1.10"; "ABC" must occur in readerName, and "1.10" is compared ordinally with the
        /// last four characters of the reader's version. For a version of "1.05" the third
        /// characters '1' &gt; '0' give a positive result, so that index is returned. The first
        /// match in combo order wins, not the highest version.
        /// </summary>
        private int GetNewerFirmwareComboIndex(string readerName, string firmwareVersion)
        {
            var result = -1;
            if (!string.IsNullOrEmpty(readerName))
            {
                if (!string.IsNullOrEmpty(firmwareVersion))
                {
                    var firmwareComboItemCount = ControlHelper.ItemCount(comboFirmware);
                    // With an empty combo result stays -1, and the end-of-list check below leaves
                    // it unchanged because -1 is below the item count of 0.
                    if (firmwareComboItemCount >= 1)
                    {
                        result = 0;
                        for (; result < firmwareComboItemCount; result++)
                        {
                            // Split the package name into the reader model name and the firmware version.
                            var firmwarePackageNameParts = ((string)ControlHelper.GetItem(comboFirmware, result)).Split(new [] { "_FW" }, StringSplitOptions.RemoveEmptyEntries);
                            // Items without "_FW", such as the "no firmware found" placeholder if
                            // it holds no such text, split into a single part and are skipped.
                            if (firmwarePackageNameParts.Length > 1)
                            {
                                // Math.Max keeps the start at 0 when the reader's version is
                                // shorter than the package version, so the comparison then covers
                                // the whole reader version.
                                var firmwareVersionLength = firmwarePackageNameParts[1].Length;

                                // Only consider firmware packages made for this reader whose version is newer than
                                // the end of the reader's firmware version, or all of it when that is shorter.
                                if (readerName.Contains(firmwarePackageNameParts[0]) && (string.CompareOrdinal(firmwarePackageNameParts[1], 0, firmwareVersion, Math.Max(0, firmwareVersion.Length - firmwareVersionLength), firmwareVersionLength) > 0))
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // Don't go off the end if we've been through the whole list.
                    if (result >= firmwareComboItemCount)
                    {
                        // The loop ran past the last item without a match, so no newer package
                        // exists.
                        result = -1;
                    }
                }
            }
            return result;
        }

        private bool ReaderHasNewerFirmware(string readerName, string firmwareVersion)
        {
            return GetNewerFirmwareComboIndex(readerName, firmwareVersion) >= 0;
        }

        /// <summary>
        /// Maps a status to its text, tooltip and icon; StatusCIR415TooOld shows the same "Ok" text
        /// and icon as StatusOK, and StatusNoReaderSelected clears the icon by passing a null
        /// image.
        /// </summary>
        private void SetReaderStatusText(ReaderStatus status)
        {
            var resultText = string.Empty;
            Image resultImage = null;

            switch (status)
            {
                case ReaderStatus.StatusOK:
                case ReaderStatus.StatusCIR415TooOld:
                    resultText = LanguageHelper.GetString("Ok");
                    resultImage = Resources.ok_icon;
                    break;

                case ReaderStatus.StatusNotOK:
                    resultText = LanguageHelper.GetString("CouldNotGetReaderDetails");
                    resultImage = Resources.error_icon;
                    break;

                case ReaderStatus.StatusNoReaderSelected:
                    resultText = LanguageHelper.GetString("NoReaderSelected");
                    break;

                case ReaderStatus.StatusNewerFirmwareAvailable:
                    resultText = LanguageHelper.GetString("NewerFirmwareAvailable");
                    resultImage = Resources.information_icon;
                    break;

                case ReaderStatus.StatusSerialNumberNotSupported:
                    resultText = LanguageHelper.GetString("ReaderIncompatible");
                    resultImage = Resources.warning_icon;
                    break;

                default:
                    break;
            }
            // The same text goes to the tooltip as well as the label.
            ControlHelper.SetToolTipText(valueReaderStatus, toolTip, resultText);
            ControlHelper.SetText(valueReaderStatus, resultText);

            ControlHelper.SetImage(iconReaderStatus, resultImage);

            // Only log the status of the reader if a reader is selected.
            if (status != ReaderStatus.StatusNoReaderSelected)
            {
                Logger.AddLine("{0}:\t\t\t{1}", LanguageHelper.GetString("Status"), resultText);
            }
        }

        /// <summary>
        /// Rebuilds the firmware combo for the selected reader and selects its first entry. Readers
        /// that reported a problem get no packages. When nothing is added, or no reader is
        /// selected, a single "no firmware found" entry is shown and the update button is disabled;
        /// otherwise the button is enabled.
        /// </summary>
        private void RefreshFirmwareList()
        {
            // Skipped entirely while the combo is disabled, so the package list cannot change
            // under a running update.
            if (comboFirmware.Enabled)
            {
                ControlHelper.Clear(comboFirmware);
                if (_smartCardHandler.ReaderSelected)
                {
                    var smartCardReader = _smartCardHandler.SelectedReader;
                    var readerName = smartCardReader.ReaderModelName;

                    // Only try and fill up the firmware combo box if we didn't run into any problems with
                    // the selected reader.
                    if (!smartCardReader.HasProblem)
                    {
                        // A model with entries in the rules configuration is filtered only by
                        // those rules; model-name matching is used only for models without rules.
                        if (_readerRules.ReaderModelHasRules(readerName))
                        {
                            FillFirmwareListUsingReaderRules(smartCardReader);
                        }
                        else
                        {
                            FillFirmwareListUsingReaderModel(smartCardReader);
                        }
                    }
                    if (ControlHelper.ItemCount(comboFirmware) > 0)
                    {
                        // Select first item.
                        ControlHelper.SelectedIndex(comboFirmware, 0);
                        ControlHelper.SetEnabled(buttonUpdate, true);
                    }
                }

                if (ControlHelper.ItemCount(comboFirmware) == 0)
                {
                    ControlHelper.AddItem(comboFirmware, LanguageHelper.GetString("NoFirmwareFound"));
                    ControlHelper.SelectedIndex(comboFirmware, 0);
                    ControlHelper.SetEnabled(buttonUpdate, false);
                }
            }
        }

        /// <summary>
        /// Asks the reader rules about each package in turn, passing the reader's model and serial
        /// number and the package's model and version; readers flagged with the bootloader-version
        /// property also pass that version to the other rules overload.
        /// </summary>
        private void FillFirmwareListUsingReaderRules(SmartCardReader smartCardReader)
        {
            var firmwareValid = false;

            foreach (var firmwarePackage in _firmwarePackages.GetAllFirmwarePackages)
            {
                if (smartCardReader.IsCIR415)
                {
                    firmwareValid = _readerRules.IsFirmwareValid(smartCardReader.ReaderModelName, smartCardReader.SerialNumber, smartCardReader.Cir415BootLoaderVersion, firmwarePackage.ReaderModelName, firmwarePackage.FirmwareVersion);
                }
                else
                {
                    firmwareValid = _readerRules.IsFirmwareValid(smartCardReader.ReaderModelName, smartCardReader.SerialNumber, firmwarePackage.ReaderModelName, firmwarePackage.FirmwareVersion);
                }

                if (firmwareValid)
                {
                    // Add firmware packages that are acceptable to this reader.
                    ControlHelper.AddItem(comboFirmware, firmwarePackage.PackageName);
                }
            }
        }

        /// <summary>
        /// Filters packages by model name when no rules exist. In DFU mode every package whose
        /// model name contains the DFU model name is listed. Otherwise the reader must pass
        /// SelectedReaderAndSerialNumberValid, or the list stays empty.
        /// </summary>
        private void FillFirmwareListUsingReaderModel(SmartCardReader smartCardReader)
        {
            var firmwareValid = false;
            var readerModelName = string.Empty;

            if (smartCardReader.IsInDFUMode)
            {
                // The actual reader information is missing in DFU mode, so every firmware package for the
                // DFU reader model is shown. This is ok because we assume the user knows what they are doing
                // if they've got a reader in DFU mode.
                readerModelName = smartCardReader.DFUReaderModelName;
                foreach (var firmwarePackage in _firmwarePackages.GetAllFirmwarePackages)
                {
                    if (firmwarePackage.ReaderModelName.Contains(readerModelName))
                    {
                        ControlHelper.AddItem(comboFirmware, firmwarePackage.PackageName);
                    }
                }
            }
            else
            {
                if (SelectedReaderAndSerialNumberValid(smartCardReader))
                {
                    readerModelName = smartCardReader.ReaderModelName;
                    foreach (var firmwarePackage in _firmwarePackages.GetAllFirmwarePackages)
                    {
                        // For the first model constant an exact name match is required; for any
                        // other model, a package reader name that is a substring of the reader
                        // model name is enough.
                        if (readerModelName.Contains(_norverixValidCIR315Reader))
                        {
                            // CIR315 readers need a firmware package made for exactly this reader model.
                            firmwareValid = readerModelName.Equals(firmwarePackage.ReaderName);
                        }
                        else
                        {
                            // Other readers accept any firmware package whose reader name is part of the
                            // reader model name.
                            firmwareValid = readerModelName.Contains(firmwarePackage.ReaderName);
                        }
                        if (firmwareValid)
                        {
                            ControlHelper.AddItem(comboFirmware, firmwarePackage.PackageName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only for a non-null reader whose model name contains one of the two model
        /// constants and whose serial number starts with the prefix constant; every other model
        /// returns false.
        /// </summary>
        private bool SelectedReaderAndSerialNumberValid(SmartCardReader selectedSmartCardReader)
        {
            var result = false;
            if (selectedSmartCardReader != null)
            {
                var readerName = selectedSmartCardReader.ReaderModelName;
                var readerSerialNumber = selectedSmartCardReader.SerialNumber;
                if (readerName.Contains(_norverixValidCIR315Reader) || readerName.Contains(_norverixValidCIR415Reader))
                {
                    // For these readers the serial number has to begin with "MX".
                    result = readerSerialNumber.StartsWith(_norverixValidSerialNumber);
                }
            }

            return result;
        }

        /// <summary>
        /// Looks up a newer package for the selected reader and, if the user confirms the question
        /// box, selects that package in the firmware combo; cancelling leaves the current
        /// selection.
        /// </summary>
        private void CheckForNewerFirmware()
        {
            if (_smartCardHandler.ReaderSelected)
            {
                var smartCardReader = _smartCardHandler.SelectedReader;
                var readerName = smartCardReader.ReaderModelName;
                var firmwareVersion = smartCardReader.FirmwareVersion;

                // Uses the same search as the status check, so it depends on the firmware combo
                // having been filled for the selected reader.
                var index = GetNewerFirmwareComboIndex(readerName, firmwareVersion);
                if (index >= 0)
                {
                    if (ControlHelper.BackgroundThreadMessageBox(this, LanguageHelper.GetString("NewerFirmwareFound"), Helper.GetApplicationTitle(), MessageBoxButtons.OKCancel) == DialogResult.OK)
                    {
                        var firmwarePackage = ControlHelper.GetItem(comboFirmware, index);
                        ControlHelper.SetSelectedItem(comboFirmware, firmwarePackage);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the warning box every time the flag is set and returns the flag, so callers can
        /// stop with a single call.
        /// </summary>
        private bool DuplicateReadersConnected()
        {
            if (_moreThanOneReaderIsTooMuch)
            {
                ControlHelper.BackgroundThreadMessageBox(this, LanguageHelper.GetString("TwoIsTooMuch"), Helper.GetApplicationTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            return _moreThanOneReaderIsTooMuch;
        }

        // Update firmware section ------------------------------------------------------------------
        private void UpdateFirmware()
        {
            // The update needs, in this order: no duplicate model names, a selected reader, and an
            // accepted disclaimer. Any refusal ends the click without output.
            if (!DuplicateReadersConnected())
            {
                if (_smartCardHandler.ReaderSelected)
                {
                    using (var disclaimer = new Disclaimer())
                    {
                        if (disclaimer.ShowDialog() == DialogResult.OK)
                        {
                            // The package is looked up by the text selected in the firmware combo,
                            // so the combo entries must be package names as listed by the fill
                            // methods.
                            var firmwarePackageName = ControlHelper.GetSelectedItemString(comboFirmware);
                            var firmwarePackage = _firmwarePackages.GetFirmwarePackage(firmwarePackageName);

                            var smartCardReader = _smartCardHandler.SelectedReader;
                            // The rules decide which DFU protocol version the bootloader uses; the
                            // updater only gets a flag telling whether it is DFU2.
                            var dfuVersion = _readerRules.GetBootloaderDFUVersion(smartCardReader.ReaderModelName, smartCardReader.SerialNumber, smartCardReader.Cir415BootLoaderVersion);
                            // The reader summary is written before the update starts, so progress
                            // lines appear below it in a freshly cleared pane.
                            OutputReaderInformation(_smartCardHandler.SelectedReader, firmwarePackage.PackageName);
                            _firmwareUpdater.UpdateFirmware(_smartCardHandler.SelectedReader, dfuVersion == DFUVersionReaderRule.DFUVersion.DFU2, firmwarePackage);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the output pane and writes a summary of the reader and the chosen package, then
        /// logs the same facts. Empty firmware or serial values are shown as "-".
        /// </summary>
        private void OutputReaderInformation(SmartCardReader smartCardReader, string firmwarePackageName)
        {
            var readerConnected = smartCardReader.ReaderName;
            var firmwareVersion = smartCardReader.FirmwareVersion;
            var serialNumber = smartCardReader.SerialNumber;

            if (string.IsNullOrEmpty(firmwareVersion))
            {
                firmwareVersion = "-";
            }

            if (string.IsNullOrEmpty(serialNumber))
            {
                serialNumber = "-";
            }

            // Clear the output pane.
            Output.Clear();

            // Labels are written in the current language, while reader, version, serial and
            // package values go through the overload given LanguageHelper.Language.English.
            Output.AddLine(LanguageHelper.GetString("UpdatingFirmware"));
            Output.AddLine("{0}:\t", LanguageHelper.GetString("ReaderConnected"));
            Output.AddLine(LanguageHelper.Language.English, "{0}\n", readerConnected);
            Output.AddLine("{0}:\t", LanguageHelper.GetString("FirmwareVersion"));
            Output.AddLine(LanguageHelper.Language.English, "{0}\n", firmwareVersion);
            // For Japanese the package sentence is split into two resource strings placed around
            // the package name; English uses a single string followed by the name.
            if (LanguageHelper.CurrentLanguage == LanguageHelper.Language.Japanese)
            {
                Output.AddLine("{0}:\t\t", LanguageHelper.GetString("SerialNumber"));
                Output.AddLine(LanguageHelper.Language.English, "{0}\n", serialNumber);
                Output.AddLine("{0} ", LanguageHelper.GetString("UpdateToFirmwarePackage1"));
                Output.AddLine(LanguageHelper.Language.English, "{0}", firmwarePackageName);
                Output.AddLine(" {0}\n", LanguageHelper.GetString("UpdateToFirmwarePackage2"));
            }
            else
            {
                Output.AddLine("{0}:\t\t{1}\n", LanguageHelper.GetString("SerialNumber"), serialNumber);
                Output.AddLine(LanguageHelper.GetString("UpdateToFirmwarePackage1") + " {0}\n", firmwarePackageName);
            }

            // The log gets one tab-separated line per value, in the same order as the pane.
            Logger.AddLine(LanguageHelper.GetString("UpdatingFirmware"));
            Logger.AddLine("{0}:\t{1}", LanguageHelper.GetString("ReaderConnected"), readerConnected);
            Logger.AddLine("{0}:\t{1}", LanguageHelper.GetString("FirmwareVersion"), firmwareVersion);
            if (smartCardReader.IsCIR415)
            {
                Logger.AddLine("{0}:\t{1}", LanguageHelper.GetString("BootloaderVersion"), smartCardReader.Cir415BootLoaderVersion);
            }
            Logger.AddLine("{0}:\t\t{1}", LanguageHelper.GetString("SerialNumber"), serialNumber);
            if (LanguageHelper.CurrentLanguage == LanguageHelper.Language.Japanese)
            {
                Logger.AddLine(LanguageHelper.GetString("UpdateToFirmwarePackage1") + " {0} " + LanguageHelper.GetString("UpdateToFirmwarePackage2"), firmwarePackageName);
            }
            else
            {
                Logger.AddLine(LanguageHelper.GetString("UpdateToFirmwarePackage1") + " {0}", firmwarePackageName);
            }
        }

        #endregion

        #region Designer

        /// <summary>
        /// Owns the tooltip; it is disposed both in Dispose and in SetLanguage before
        /// InitializeComponent replaces it.
        /// </summary>
        private IContainer                    components;
        private MenuStrip                     mainMenu;
        private Label                         selectReaderLab;
        private ComboBox                      comboReaders;
        private Button                        buttonRefresh;
        private GroupBox                      progressGroupBox;
        private MyRichTextBox                 progressRichTextBox;
        private GroupBox                      informationGroupBox;
        private Label                         labelReaderConnected;
        private Label                         labelReaderStatus;
        private Label                         labelSerialNumber;
        private Label                         labelFirmware;
        private Label                         valueReaderConnected;
        private Label                         valueFirmwareVersion;
        private Label                         valueReaderStatus;
        private Label                         valueSerialNumber;
        private GroupBox                      firmwareUpdateGroupBox;
        private ToolTip                       toolTip;
        private Label                         iconReaderStatus;
        private Label                         labelFirmwareUpdate;
        private ComboBox                      comboFirmware;
        private ToolStripMenuItem             outputToolStripMenuItem;
        private ToolStripMenuItem             loggingToolStripMenuItem;
        private ToolStripMenuItem             outputToLogFileToolStripMenuItem;
        private ToolStripMenuItem             openLogLocationToolStripMenuItem;
        private ToolStripMenuItem             clearToolStripMenuItem;
        private PictureBox                    logoPB;
        private Button                        buttonUpdate;
        private ToolStripMenuItem             languageToolStripMenuItem;
        private ToolStripMenuItem             japaneseToolStripMenuItem;
        private ToolStripMenuItem             englishToolStripMenuItem;
        private ToolStripMenuItem             AboutToolStripMenuItem;

        /// <summary>
        /// Disposes the components container, and with it the tooltip, before the base form
        /// disposes the controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every control, applies the localized texts, sizes and tooltips through
        /// ComponentResourceManager, and hooks up the event handlers. It runs from the constructor
        /// and again from SetLanguage, and each run creates a new components container and
        /// subscribes the form's FormClosing and Shown handlers once more.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(CircleReaderUpdateToolForm));
            mainMenu = new MenuStrip();
            languageToolStripMenuItem = new ToolStripMenuItem();
            japaneseToolStripMenuItem = new ToolStripMenuItem();
            englishToolStripMenuItem = new ToolStripMenuItem();
            outputToolStripMenuItem = new ToolStripMenuItem();
            loggingToolStripMenuItem = new ToolStripMenuItem();
            outputToLogFileToolStripMenuItem = new ToolStripMenuItem();
            openLogLocationToolStripMenuItem = new ToolStripMenuItem();
            clearToolStripMenuItem = new ToolStripMenuItem();
            AboutToolStripMenuItem = new ToolStripMenuItem();
            selectReaderLab = new Label();
            comboReaders = new ComboBox();
            buttonRefresh = new Button();
            progressGroupBox = new GroupBox();
            progressRichTextBox = new MyRichTextBox();
            informationGroupBox = new GroupBox();
            logoPB = new PictureBox();
            iconReaderStatus = new Label();
            valueReaderStatus = new Label();
            valueSerialNumber = new Label();
            valueFirmwareVersion = new Label();
            valueReaderConnected = new Label();
            labelReaderStatus = new Label();
            labelSerialNumber = new Label();
            labelFirmware = new Label();
            labelReaderConnected = new Label();
            firmwareUpdateGroupBox = new GroupBox();
            buttonUpdate = new Button();
            comboFirmware = new ComboBox();
            labelFirmwareUpdate = new Label();
            toolTip = new ToolTip(components);
            mainMenu.SuspendLayout();
            progressGroupBox.SuspendLayout();
            informationGroupBox.SuspendLayout();
            ((ISupportInitialize)logoPB).BeginInit();
            firmwareUpdateGroupBox.SuspendLayout();
            SuspendLayout();

            // mainMenu
            resources.ApplyResources(mainMenu, "mainMenu");
            mainMenu.ImageScalingSize = new Size(20, 20);
            mainMenu.Items.AddRange(new ToolStripItem[] { languageToolStripMenuItem, outputToolStripMenuItem, AboutToolStripMenuItem });
            mainMenu.Name = "mainMenu";
            toolTip.SetToolTip(mainMenu, resources.GetString("mainMenu.ToolTip"));

            // languageToolStripMenuItem
            resources.ApplyResources(languageToolStripMenuItem, "languageToolStripMenuItem");
            languageToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { japaneseToolStripMenuItem, englishToolStripMenuItem });
            languageToolStripMenuItem.Name = "languageToolStripMenuItem";

            // japaneseToolStripMenuItem
            resources.ApplyResources(japaneseToolStripMenuItem, "japaneseToolStripMenuItem");
            japaneseToolStripMenuItem.Checked = true;
            japaneseToolStripMenuItem.CheckState = CheckState.Checked;
            japaneseToolStripMenuItem.Name = "japaneseToolStripMenuItem";
            japaneseToolStripMenuItem.Click += japaneseToolStripMenuItem_Click;

            // englishToolStripMenuItem
            resources.ApplyResources(englishToolStripMenuItem, "englishToolStripMenuItem");
            englishToolStripMenuItem.Name = "englishToolStripMenuItem";
            englishToolStripMenuItem.Click += englishToolStripMenuItem_Click;

            // outputToolStripMenuItem
            resources.ApplyResources(outputToolStripMenuItem, "outputToolStripMenuItem");
            outputToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { loggingToolStripMenuItem, clearToolStripMenuItem });
            outputToolStripMenuItem.Name = "outputToolStripMenuItem";

            // loggingToolStripMenuItem
            resources.ApplyResources(loggingToolStripMenuItem, "loggingToolStripMenuItem");
            loggingToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { outputToLogFileToolStripMenuItem, openLogLocationToolStripMenuItem });
            loggingToolStripMenuItem.Name = "loggingToolStripMenuItem";

            // outputToLogFileToolStripMenuItem
            resources.ApplyResources(outputToLogFileToolStripMenuItem, "outputToLogFileToolStripMenuItem");
            outputToLogFileToolStripMenuItem.Checked = true;
            outputToLogFileToolStripMenuItem.CheckState = CheckState.Checked;
            outputToLogFileToolStripMenuItem.Name = "outputToLogFileToolStripMenuItem";

            // openLogLocationToolStripMenuItem
            resources.ApplyResources(openLogLocationToolStripMenuItem, "openLogLocationToolStripMenuItem");
            openLogLocationToolStripMenuItem.Name = "openLogLocationToolStripMenuItem";
            openLogLocationToolStripMenuItem.Click += openLogLocationToolStripMenuItem_Click;

            // clearToolStripMenuItem
            resources.ApplyResources(clearToolStripMenuItem, "clearToolStripMenuItem");
            clearToolStripMenuItem.Name = "clearToolStripMenuItem";
            clearToolStripMenuItem.Click += clearToolStripMenuItem_Click;

            // AboutToolStripMenuItem
            resources.ApplyResources(AboutToolStripMenuItem, "AboutToolStripMenuItem");
            AboutToolStripMenuItem.Name = "AboutToolStripMenuItem";
            AboutToolStripMenuItem.Click += AboutToolStripMenuItem_Click;

            // selectReaderLab
            resources.ApplyResources(selectReaderLab, "selectReaderLab");
            selectReaderLab.Name = "selectReaderLab";
            toolTip.SetToolTip(selectReaderLab, resources.GetString("selectReaderLab.ToolTip"));

            // comboReaders
            resources.ApplyResources(comboReaders, "comboReaders");
            comboReaders.DropDownStyle = ComboBoxStyle.DropDownList;
            comboReaders.FormattingEnabled = true;
            comboReaders.Name = "comboReaders";
            toolTip.SetToolTip(comboReaders, resources.GetString("comboReaders.ToolTip"));
            comboReaders.SelectedIndexChanged += comboReaders_SelectedIndexChanged;

            // buttonRefresh
            resources.ApplyResources(buttonRefresh, "buttonRefresh");
            buttonRefresh.Name = "buttonRefresh";
            toolTip.SetToolTip(buttonRefresh, resources.GetString("buttonRefresh.ToolTip"));
            buttonRefresh.UseVisualStyleBackColor = true;
            buttonRefresh.Click += buttonRefresh_Click;

            // progressGroupBox
            resources.ApplyResources(progressGroupBox, "progressGroupBox");
            progressGroupBox.Controls.Add(progressRichTextBox);
            progressGroupBox.ForeColor = Color.Black;
            progressGroupBox.Name = "progressGroupBox";
            progressGroupBox.TabStop = false;
            toolTip.SetToolTip(progressGroupBox, resources.GetString("progressGroupBox.ToolTip"));

            // progressRichTextBox
            resources.ApplyResources(progressRichTextBox, "progressRichTextBox");
            progressRichTextBox.BorderStyle = BorderStyle.None;
            progressRichTextBox.Cursor = Cursors.Default;
            progressRichTextBox.Name = "progressRichTextBox";
            progressRichTextBox.ReadOnly = true;
            progressRichTextBox.TabStop = false;
            toolTip.SetToolTip(progressRichTextBox, resources.GetString("progressRichTextBox.ToolTip"));

            // informationGroupBox
            resources.ApplyResources(informationGroupBox, "informationGroupBox");
            informationGroupBox.Controls.Add(logoPB);
            informationGroupBox.Controls.Add(iconReaderStatus);
            informationGroupBox.Controls.Add(valueReaderStatus);
            informationGroupBox.Controls.Add(valueSerialNumber);
            informationGroupBox.Controls.Add(valueFirmwareVersion);
            informationGroupBox.Controls.Add(valueReaderConnected);
            informationGroupBox.Controls.Add(labelReaderStatus);
            informationGroupBox.Controls.Add(labelSerialNumber);
            informationGroupBox.Controls.Add(labelFirmware);
            informationGroupBox.Controls.Add(labelReaderConnected);
            informationGroupBox.ForeColor = Color.Black;
            informationGroupBox.Name = "informationGroupBox";
            informationGroupBox.TabStop = false;
            toolTip.SetToolTip(informationGroupBox, resources.GetString("informationGroupBox.ToolTip"));

            // logoPB
            resources.ApplyResources(logoPB, "logoPB");
            logoPB.Image = Resources.Norverix_logo;
            logoPB.Name = "logoPB";
            logoPB.TabStop = false;
            toolTip.SetToolTip(logoPB, resources.GetString("logoPB.ToolTip"));

            // iconReaderStatus
            resources.ApplyResources(iconReaderStatus, "iconReaderStatus");
            iconReaderStatus.Image = Resources.ok_icon;
            iconReaderStatus.Name = "iconReaderStatus";
            toolTip.SetToolTip(iconReaderStatus, resources.GetString("iconReaderStatus.ToolTip"));

            // valueReaderStatus
            resources.ApplyResources(valueReaderStatus, "valueReaderStatus");
            valueReaderStatus.Name = "valueReaderStatus";
            toolTip.SetToolTip(valueReaderStatus, resources.GetString("valueReaderStatus.ToolTip"));
            valueReaderStatus.UseMnemonic = false;

            // valueSerialNumber
            resources.ApplyResources(valueSerialNumber, "valueSerialNumber");
            valueSerialNumber.Name = "valueSerialNumber";
            toolTip.SetToolTip(valueSerialNumber, resources.GetString("valueSerialNumber.ToolTip"));
            valueSerialNumber.UseMnemonic = false;

            // valueFirmwareVersion
            resources.ApplyResources(valueFirmwareVersion, "valueFirmwareVersion");
            valueFirmwareVersion.Name = "valueFirmwareVersion";
            toolTip.SetToolTip(valueFirmwareVersion, resources.GetString("valueFirmwareVersion.ToolTip"));
            valueFirmwareVersion.UseMnemonic = false;

            // valueReaderConnected
            resources.ApplyResources(valueReaderConnected, "valueReaderConnected");
            valueReaderConnected.Name = "valueReaderConnected";
            toolTip.SetToolTip(valueReaderConnected, resources.GetString("valueReaderConnected.ToolTip"));
            valueReaderConnected.UseMnemonic = false;

            // labelReaderStatus
            resources.ApplyResources(labelReaderStatus, "labelReaderStatus");
            labelReaderStatus.Name = "labelReaderStatus";
            toolTip.SetToolTip(labelReaderStatus, resources.GetString("labelReaderStatus.ToolTip"));

            // labelSerialNumber
            resources.ApplyResources(labelSerialNumber, "labelSerialNumber");
            labelSerialNumber.Name = "labelSerialNumber";
            toolTip.SetToolTip(labelSerialNumber, resources.GetString("labelSerialNumber.ToolTip"));

            // labelFirmware
            resources.ApplyResources(labelFirmware, "labelFirmware");
            labelFirmware.Name = "labelFirmware";
            toolTip.SetToolTip(labelFirmware, resources.GetString("labelFirmware.ToolTip"));

            // labelReaderConnected
            resources.ApplyResources(labelReaderConnected, "labelReaderConnected");
            labelReaderConnected.Name = "labelReaderConnected";
            toolTip.SetToolTip(labelReaderConnected, resources.GetString("labelReaderConnected.ToolTip"));

            // firmwareUpdateGroupBox
            resources.ApplyResources(firmwareUpdateGroupBox, "firmwareUpdateGroupBox");
            firmwareUpdateGroupBox.Controls.Add(buttonUpdate);
            firmwareUpdateGroupBox.Controls.Add(comboFirmware);
            firmwareUpdateGroupBox.Controls.Add(labelFirmwareUpdate);
            firmwareUpdateGroupBox.ForeColor = Color.Black;
            firmwareUpdateGroupBox.Name = "firmwareUpdateGroupBox";
            firmwareUpdateGroupBox.TabStop = false;
            toolTip.SetToolTip(firmwareUpdateGroupBox, resources.GetString("firmwareUpdateGroupBox.ToolTip"));

            // buttonUpdate
            resources.ApplyResources(buttonUpdate, "buttonUpdate");
            buttonUpdate.Name = "buttonUpdate";
            toolTip.SetToolTip(buttonUpdate, resources.GetString("buttonUpdate.ToolTip"));
            buttonUpdate.UseVisualStyleBackColor = true;
            buttonUpdate.Click += buttonUpdate_Click;

            // comboFirmware
            resources.ApplyResources(comboFirmware, "comboFirmware");
            comboFirmware.DropDownStyle = ComboBoxStyle.DropDownList;
            comboFirmware.FormattingEnabled = true;
            comboFirmware.Name = "comboFirmware";
            toolTip.SetToolTip(comboFirmware, resources.GetString("comboFirmware.ToolTip"));

            // labelFirmwareUpdate
            resources.ApplyResources(labelFirmwareUpdate, "labelFirmwareUpdate");
            labelFirmwareUpdate.Name = "labelFirmwareUpdate";
            toolTip.SetToolTip(labelFirmwareUpdate, resources.GetString("labelFirmwareUpdate.ToolTip"));

            // CircleReaderUpdateToolForm
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(firmwareUpdateGroupBox);
            Controls.Add(progressGroupBox);
            Controls.Add(buttonRefresh);
            Controls.Add(comboReaders);
            Controls.Add(selectReaderLab);
            Controls.Add(mainMenu);
            Controls.Add(informationGroupBox);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MainMenuStrip = mainMenu;
            MaximizeBox = false;
            Name = "CircleReaderUpdateToolForm";
            toolTip.SetToolTip(this, resources.GetString("$this.ToolTip"));
            FormClosing += CircleReaderUpdateToolForm_FormClosing;
            Shown += CircleReaderUpdateTool_Shown;
            mainMenu.ResumeLayout(false);
            mainMenu.PerformLayout();
            progressGroupBox.ResumeLayout(false);
            informationGroupBox.ResumeLayout(false);
            informationGroupBox.PerformLayout();
            ((ISupportInitialize)logoPB).EndInit();
            firmwareUpdateGroupBox.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
