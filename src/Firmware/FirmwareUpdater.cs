/*
 * Runs a reader firmware update on a background thread as a fixed chain of steps: checks, switch
 * to DFU mode, mutual authentication, upload, verify, switch back to application mode, configure,
 * and an optional configuration check. Each step returns a bool, and the chain stops at the first
 * false. Each step reports its own error through UpdateProgress, which records it as the last
 * error and passes it to every registered listener. UpdateFirmware stores the reader serial
 * number, DFU variant and package in fields that the worker reads. The reader is found again by
 * name after each mode switch because it leaves and reappears in the reader list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using System.Threading;
using System.Collections.Concurrent;

using PCSC;
using Utilities;

namespace Firmware
{
  internal class FirmwareUpdater : Error  
  {
    #region Public Methods

    public FirmwareUpdater(Form owner, SmartCardHandler smartCardHandler)
    {
      _owner = owner;
      _smartCardHandler = smartCardHandler;
    }


    /// <summary>
    /// Listeners can be added from any thread because the ConcurrentBag allows concurrent adds.
    /// Enumerating it in UpdateProgress works on a snapshot, so a listener added mid-update may
    /// miss earlier events, and the call order is unspecified.
    /// </summary>
    public void AddFWUpdateProgressListener(IFWUpdateProgressListener firmwareUpdateProgressListener)
    {
      _firmwareUpdateProgressListeners.Add(firmwareUpdateProgressListener);
    }


    /// <summary>
    /// Gets a Boolean value that indicates if the firmware update is currently running.
    /// </summary>
    public bool IsFirmwareUpdateRunning
    {
      // Set to true and false on the worker thread, so callers polling from the UI thread see it
      // change only after the thread has started.
      get
      {
        return _isFirmwareUpdateRunning;
      }
    }


    /// <summary>
    /// Returns at once; the outcome arrives only through listener callbacks, ending with
    /// FWUpdateCompleted. The serial number is captured here so that FindSmartCardReader can pick
    /// the same physical reader once it is back in application mode.
    /// </summary>
    public void UpdateFirmware(SmartCardReader selectedReader, bool useDFU2,
      FirmwarePackage firmwarePackage)
    {
      _useDFU2 = useDFU2;
      _readerSerialNumber = selectedReader.SerialNumber;
      _currentFirmwarePackage = firmwarePackage;

      StartFirmwareUpdate();
    }
    #endregion  // Public Methods


    #region Private Methods
    private void StartFirmwareUpdate()
    {
      Thread firmwareUpdateThread = new Thread(FirmwareUpdaterProc);
      // The thread is STA and a background thread, so it does not keep the process alive if the
      // application exits mid-update.
      firmwareUpdateThread.SetApartmentState(ApartmentState.STA);
      firmwareUpdateThread.IsBackground = true;
      firmwareUpdateThread.Start();
    }


    private void FirmwareUpdaterProc()
    {
      bool updateResult = true;
      _isFirmwareUpdateRunning = true;

      ClearLastError();

      UpdateProgress(FirmwareUpdateStep.FWUpdateStart, 0);

      // The else-if chain runs the steps in order and stops at the first one that returns false.
      // Later steps rely on the reader that earlier steps selected and connected.
      if (!AllOk())
        updateResult = false;
      else if (!ReaderToDFUMode())
        updateResult = false;
      else if (!Authenticate())
        updateResult = false;
      else if (!UploadFirmware())
        updateResult = false;
      else if (!VerifyFirmware())
        updateResult = false;
      else if (!ReaderToAppMode())
        updateResult = false;
      else if (!ConfigureReader())
        updateResult = false;
      else if (!CheckReaderConfiguration())
        updateResult = false;

      // Runs on both success and failure, so the connection left by whichever step ran last is
      // always released.
      _smartCardHandler.Disconnect();

      if (updateResult)
      {
        UpdateProgress(FirmwareUpdateStep.FWUpdateCompleted, 100);
      }
      else
      {
        // The failed completion is sent with progress 100 and a general failure code; the specific
        // cause was already reported by the failing step.
        UpdateProgress(FirmwareUpdateStep.FWUpdateCompleted, 100, ErrorCode.FirmwareUpdateFailed);
      }

      _isFirmwareUpdateRunning = false;
    }


    /// <summary>
    /// The checks run in order and stop at the first failure: no reader selected, then a null
    /// package, then a package not marked PackageOK. Only the first problem found is reported.
    /// </summary>
    private bool AllOk()
    {
      bool result = true;

      UpdateProgress(FirmwareUpdateStep.FWUpdateInitialise, 0);

      if (!_smartCardHandler.ReaderSelected)
      {
        result = false;
        UpdateProgress(FirmwareUpdateStep.FWUpdateInitialise, ErrorCode.SmartCardNoReaderSelected);
      }
      else if (_currentFirmwarePackage == null)
      {
        result = false;
        UpdateProgress(FirmwareUpdateStep.FWUpdateInitialise, ErrorCode.InvalidNullParameter);
      }
      else if (!_currentFirmwarePackage.PackageOK)
      {
        result = false;
        UpdateProgress(FirmwareUpdateStep.FWUpdateInitialise, ErrorCode.FirmwarePackageCorrupt);
      }
      else
      {
        UpdateProgress(FirmwareUpdateStep.FWUpdateInitialise, 100);
      }


      return result;
    }


    private bool ReaderToDFUMode()
    {
      bool result = false;

      UpdateProgress(FirmwareUpdateStep.FWUpdateReaderDFUMode, 0);

      // If the mode change fails, its error has been reported and the update stops here.
      if (ChangeReaderModeToDFU())
      {
          // Reports 10 again because ChangeReaderModeToDFU already reported 10;
          // FindSmartCardReader then reports from 10 upward as it polls.
          UpdateProgress(FirmwareUpdateStep.FWUpdateReaderDFUMode, 10);

          // Runs even when the reader was already in DFU mode, because the DFU reader must still
          // be selected by name before connecting.
          result = FindDFUReader();
          if (result && _smartCardHandler.SelectedReader.HasProblem)
          {
              result = false;
              UpdateProgress(FirmwareUpdateStep.FWUpdateReaderDFUMode, ErrorCode.SmartCardReaderHasProblem);
          }
      }

      if (result)
      {
          if (ConnectReader(FirmwareUpdateStep.FWUpdateReaderDFUMode))
          {
              UpdateProgress(FirmwareUpdateStep.FWUpdateReaderDFUMode, 100);
          }
          else
          {
              result = false;
          }
      }

      return result;
    }


    /// <summary>
    /// Returns true without sending anything when the selected reader already reports DFU mode.
    /// Otherwise it sends the escape command for the DFU or DFU2 variant chosen by _useDFU2. It
    /// then disconnects and waits 500 ms before the caller starts polling the reader list.
    /// </summary>
    private bool ChangeReaderModeToDFU()
    {
      bool result = false;

      UpdateProgress(FirmwareUpdateStep.FWUpdateReaderDFUMode, 10);

      if (!IsReaderInDFUMode())
      {
        if (ConnectReader(FirmwareUpdateStep.FWUpdateReaderDFUMode))
        {
          byte[] sendBytes;

          if (_useDFU2)
            sendBytes = new byte[] { 0xFF, 0x00, 0xA2, 0x00, 0x00 };
          else
            sendBytes = new byte[] { 0xFF, 0x00, 0xA0, 0x00, 0x00 };

          result = SendEscapeCommand(FirmwareUpdateStep.FWUpdateReaderDFUMode, sendBytes);
          _smartCardHandler.Disconnect();
          Thread.Sleep(500);
        }
      }
      else
      {
        result = true;
      }

      return result;
    }


    private bool IsReaderInDFUMode()
    {
      bool result;

      if (_smartCardHandler.ReaderSelected)
        result = _smartCardHandler.SelectedReader.IsInDFUMode;
      else
        result = false;

      return result;      
    }


    private bool FindDFUReader()
    {
        // The two names cannot be confused: "DFU2 " has no "DFU " substring because "2" follows
        // "DFU", so a DFU search never matches a DFU2 reader.
        bool result = FindSmartCardReader(FirmwareUpdateStep.FWUpdateReaderDFUMode, _useDFU2 ? _dfu2NameString : _dfuNameString);
        if (!result)
        {
            UpdateProgress(FirmwareUpdateStep.FWUpdateReaderDFUMode, ErrorCode.ReaderModeDFUReaderNotFound);
        }

      return result;
    }


    /// <summary>
    /// Authentication goes both ways: the reader proves itself first, then the PC does. A failure
    /// in the first half skips the second.
    /// </summary>
    private bool Authenticate()
    {
      bool result;

      UpdateProgress(FirmwareUpdateStep.FWUpdateAuthenticate, 0);

      result = AuthenticateReader();
      if (result)
      {
        UpdateProgress(FirmwareUpdateStep.FWUpdateAuthenticate, 50);
        result = AuthenticatePC();
      }
      if (result)
      {
        UpdateProgress(FirmwareUpdateStep.FWUpdateAuthenticate, 100);
      }

      return result;
    }


    private bool AuthenticateReader()
    {
      bool result = true;
      // The same 16 random bytes go to step 1 and are used again in step 2 to check the reader's
      // answer, so both steps must see the same array.
      byte[] random = CryptoHelper.GetRandomBytes(16);

      if (!AuthenticateReaderStep1(random))
      {
        result = false;
      }
      else if (!AuthenticateReaderStep2(random))
      {
        result = false;
      }

      return result;
    }


    private bool AuthenticateReaderStep1(byte[] random)
    {
      byte[] sendBytes = { 0xFF, 0x88, 0x02, 0x00, 0x10 };

      return SendEscapeCommandWithPayload(FirmwareUpdateStep.FWUpdateAuthenticate, sendBytes, random);
    }


    private bool AuthenticateReaderStep2(byte[] random)
    {
      bool result = false;

      byte[] sendBytes = { 0xFF, 0x20, 0x00, 0x00, 0x10 };
      byte[] response = SendEscapeCommand(FirmwareUpdateStep.FWUpdateAuthenticate, sendBytes, _authOKString);

      if (response != null)
      {
        byte[] statusOK = { 0x90, 0x00 };
        byte[] encryptedRandom;

        if (_useDFU2)
        {
          // The key is chosen by the same _useDFU2 flag that chose the mode command, so the key
          // must match the bootloader variant the reader entered.
          encryptedRandom = CryptoHelper.AESEncrypt(random, _readerDFU2AESKey);
        }
        else
        {
          encryptedRandom = CryptoHelper.AESEncrypt(random, _readerDFUAESKey);
        }

        // The expected answer is the encrypted random followed by the two statusOK bytes. The
        // comparison runs over the combined length, so the status bytes are checked as well.
        encryptedRandom = Helper.CombineByteArrays(encryptedRandom, statusOK);
        result = Helper.ByteArraysEqual(response, encryptedRandom, encryptedRandom.Length);
      }

      if (!result)
      {
        UpdateProgress(FirmwareUpdateStep.FWUpdateAuthenticate, ErrorCode.AuthenticateInvalidResponse);
      }

      return result;
    }


    private bool AuthenticatePC()
    {
      bool result;
      // The 16-byte buffer is filled by step 1 and then encrypted and sent back by step 2.
      byte[] step1Result = new byte[16];

      result = AuthenticatePCStep1(step1Result);
      if (result)
        result = AuthenticatePCStep2(step1Result);

      return result;
    }


    private bool AuthenticatePCStep1(byte[] step1Response)
    {
      bool result = false;

      byte[] sendBytes = { 0xFF, 0x84, 0x02, 0x00, 0x10 };
      byte[] response = SendEscapeCommand(FirmwareUpdateStep.FWUpdateAuthenticate, sendBytes, _authOKString);
      // An 18-byte response is required. Only its first 16 bytes are copied, so the last two bytes
      // of the response are not part of what step 2 encrypts.
      if ((response != null) && (response.Length == 18) )
      {
        result = true;
        Array.Copy(response, step1Response, 16);
      }
      else
      {
        UpdateProgress(FirmwareUpdateStep.FWUpdateAuthenticate, ErrorCode.AuthenticateInvalidResponse);
      }

      return result;
    }


    private bool AuthenticatePCStep2(byte[] step1Result)
    {
      byte[] sendBytes = { 0xFF, 0x82, 0x02, 0x00, 0x10 };
      byte[] encryptedStep1Result = CryptoHelper.AESEncrypt(step1Result, _pcAESKey);

      bool result = SendEscapeCommandWithPayload(FirmwareUpdateStep.FWUpdateAuthenticate, sendBytes, encryptedStep1Result);
      if (!result)
      {
        UpdateProgress(FirmwareUpdateStep.FWUpdateAuthenticate, ErrorCode.AuthenticateInvalidResponse);
      }

      return result;
    }


    /// <summary>
    /// Upload and verify read the same hex file lines and differ only in the command header passed
    /// to SendCommandUsingHexFile.
    /// </summary>
    private bool UploadFirmware()
    {
      byte[] sendBytes = { 0xFF, 0xD4, 0x00, 0x00 };

      return SendCommandUsingHexFile(FirmwareUpdateStep.FWUpdateUpdatingFirmware,
        sendBytes, _currentFirmwarePackage.FirmwareHexFile);
    }


    private bool VerifyFirmware()
    {
      byte[] sendBytes = { 0xFF, 0x21, 0x00, 0x00 };

      return SendCommandUsingHexFile(FirmwareUpdateStep.FWUpdateVerifyingFirmware,
        sendBytes, _currentFirmwarePackage.FirmwareHexFile);
    }


    private bool ReaderToAppMode()
    {
      bool result = true;

      UpdateProgress(FirmwareUpdateStep.FWUpdateReaderAppMode, 0);

      // Mirrors ReaderToDFUMode: switch mode, find the reader by name, reject a reader flagged
      // HasProblem, then connect.
      result = ChangeReaderModeToApp();
      if (result)
      {
        UpdateProgress(FirmwareUpdateStep.FWUpdateReaderAppMode, 10);

        result = FindUpdatedReader(_currentFirmwarePackage.ReaderName);
        if (result && _smartCardHandler.SelectedReader.HasProblem)
        {
            result = false;
            UpdateProgress(FirmwareUpdateStep.FWUpdateReaderAppMode, ErrorCode.SmartCardReaderHasProblem);
        }
      }

      if (result)
      {
        if (ConnectReader(FirmwareUpdateStep.FWUpdateReaderAppMode))
        {
          UpdateProgress(FirmwareUpdateStep.FWUpdateReaderAppMode, 100);
        }
        else
        {
          result = false;
        }
      }

      return result;
    }


    private bool ChangeReaderModeToApp()
    {
      byte[] sendBytes = { 0xFF, 0x86, 0x00, 0x00, 0x01, 0x01 };
      UpdateProgress(FirmwareUpdateStep.FWUpdateReaderAppMode, 10);

      bool result = SendEscapeCommand(FirmwareUpdateStep.FWUpdateReaderAppMode, sendBytes);
      _smartCardHandler.Disconnect();
      // Waits 1000 ms after disconnecting, twice the DFU switch delay, before the reader list is
      // polled for the updated reader.
      Thread.Sleep(1000);

      return result;
    }


    private bool FindUpdatedReader(string firmwareReaderName)
    {
      bool result = FindSmartCardReader(FirmwareUpdateStep.FWUpdateReaderAppMode, firmwareReaderName);

      if (!result)
      {
        UpdateProgress(FirmwareUpdateStep.FWUpdateReaderAppMode, ErrorCode.ReaderModeAppReaderNotFound);
      }

      return result;
    }


    private bool ConfigureReader()
    {
      return SendCommands(FirmwareUpdateStep.FWUpdateConfigReader, _currentFirmwarePackage.ConfigIni.Commands);
    }

    /// <summary>
    /// The check is optional: a package without the check file passes. A present file with no
    /// commands fails through SendCommands' empty-list rule.
    /// </summary>
    private bool CheckReaderConfiguration()
    {
      bool result = true;

      CheckConfigIni checkConfigIni = _currentFirmwarePackage.CheckConfigIni;

      if (checkConfigIni.FilePresent)
      {
        result = SendCommands(FirmwareUpdateStep.FWUpdateCheckConfigReader, checkConfigIni.Commands);
      }

      return result;
    }


    /// <summary>
    /// Polls the reader list up to 9 times at 1 second intervals, with reported progress rising 10,
    /// 20, up to 90. After the ninth miss the user is asked whether to continue: OK restarts the
    /// count and progress at 10, while Cancel leaves attemptCount at 9, which ends the loop with
    /// false.
    /// </summary>
    private bool FindSmartCardReader(FirmwareUpdateStep step, string readerNameToFind)
    {
      List<string> readerList = new List<string>();
      bool result = false;
      int attemptCount = 0;
      int progress = 10;

      while(!result && attemptCount < 9)
      {
        UpdateProgress(step, progress);

        if(_smartCardHandler.GetReaderList(ref readerList))
        {
          foreach (String reader in readerList)
          {
            if (reader.Contains(readerNameToFind))
            {
              // In application mode a name match is not enough: DFU-named readers are skipped, and
              // when a serial number was captured the selected reader must have it. The loop then
              // continues with the next matching name. In DFU mode the first name match is taken
              // with no serial check.
              if (step == FirmwareUpdateStep.FWUpdateReaderAppMode)
              {
                // In app mode a name still holding "DFU " or "DFU2 " is the reader that has not left
                // update mode yet, so it is skipped even if it matches the model name.
                if (reader.Contains(_dfuNameString) || reader.Contains(_dfu2NameString))
                    continue;

                // The reader must be selected before its serial number can be read, so a rejected
                // candidate stays selected until the next one replaces it.
                _smartCardHandler.SetSelectedReader(reader, false);
                if (_smartCardHandler.ReaderSelected)
                {
                  if (!String.IsNullOrEmpty(_readerSerialNumber))
                  {
                    result = _smartCardHandler.SelectedReader.SerialNumber.Equals(_readerSerialNumber);
                  }
                  else
                  {
                    result = true;
                  }
                }

                if(!result)
                  continue;

                break;
              }

              result = true;
              _smartCardHandler.SetSelectedReader(reader, false);
              break;
            }
          }
        }

        if (!result)
        {
          attemptCount++;
          progress += 10;

          Thread.Sleep(1000);
          if (attemptCount == 9)
          {
            if (DoWeContinueFirmwareUpdate(step) == DialogResult.OK)
            {
              attemptCount = 0;
              progress = 10;
            }
          }
        }
      }

      return result;
    }


    private DialogResult DoWeContinueFirmwareUpdate(FirmwareUpdateStep step)
    {
      string title = Helper.GetApplicationTitle();
      string message;

      switch (step)
      {
        case FirmwareUpdateStep.FWUpdateReaderDFUMode:
          message = LanguageHelper.GetString("DFUReaderNotFound");
          break;

        case FirmwareUpdateStep.FWUpdateReaderAppMode:
          message = LanguageHelper.GetString("UpdatedReaderNotFound");
          break;

        default:
          message = LanguageHelper.GetString("ContinueFirmwareUpdate");
          break;
      }

      // Runs on the update thread. Any answer other than OK ends the search in
      // FindSmartCardReader.
      DialogResult result = ControlHelper.BackgroundThreadMessageBox(_owner, message, title,
        MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

      return result;
    }


    /// <summary>
    /// Returns false when the line list is empty, reporting FirmwarePackageCorrupt. When verifying,
    /// only 32-byte lines are sent, so other lines just advance the progress.
    /// </summary>
    private bool SendCommandUsingHexFile(FirmwareUpdateStep step, byte[] command, FirmwareHexFile firmwareHexFile)
    {
      bool result = false;
      List<byte[]> lines = firmwareHexFile.FirmwareLines;
      float totalLines;
      float lineCount;

      totalLines = lines.Count;
      if(totalLines == 0)
      {
        UpdateProgress(step, ErrorCode.FirmwarePackageCorrupt);
      }
      else
      {
        UpdateProgress(step, 0);

        lineCount = 1;
        foreach (byte[] data in lines)
        {
          // lineCount is incremented after use, so the values run from 1/total to total/total of
          // 99. With 4 lines that gives ceil(24.75)=25, ceil(49.5)=50, ceil(74.25)=75 and 99,
          // leaving 100 for the final success report.
          int progress = (int)Math.Ceiling(lineCount++ / totalLines * 99d);

          UpdateProgress(step, progress);

          if ((step == FirmwareUpdateStep.FWUpdateUpdatingFirmware) || 
              ((step == FirmwareUpdateStep.FWUpdateVerifyingFirmware) && (data.Length == 32)))
          {

            // Each line is sent with a leading length byte. A 32-byte line becomes a 33-byte
            // payload whose first byte is 32.
            byte[] payload = new byte[data.Length + 1];
            payload[0] = (byte)data.Length;
            Array.Copy(data, 0, payload, 1, data.Length);

            result = SendEscapeCommandWithPayload(step, command, payload);
            if (!result)
              break;
          }
        }
      }

      if(result)
        UpdateProgress(step, 100);

      return result;
    }


    /// <summary>
    /// Runs the commands in list order, comparing each response to the command's own expected
    /// Response. It stops at the first mismatch or transport error, and an empty list is reported
    /// as a corrupt package.
    /// </summary>
    private bool SendCommands(FirmwareUpdateStep step, List<IniCommand> commands)
    {
      bool result = false;
      float totalLines;
      float count;

      totalLines = commands.Count;
      if (totalLines == 0)
      {
        UpdateProgress(step, ErrorCode.FirmwarePackageCorrupt);
      }
      else
      {
        UpdateProgress(step, 0);

        count = 1;
        foreach (IniCommand command in commands)
        {
          int progress = (int)Math.Ceiling(count++ / totalLines * 99d);

          UpdateProgress(step, progress);

          // Also checks LastErrorSuccess because a non-null response alone is taken as success
          // here, while a failure path sets the last error.
          result = (SendEscapeCommand(step, command.Command, command.Response) != null) && LastErrorSuccess;
          if (!result)
            break;
        }
      }

      if (result)
        UpdateProgress(step, 100);

      return result;
    }


    /// <summary>
    /// Makes up to 5 connection attempts, waiting 500 ms between them but not after the last. Only
    /// the fifth failure is reported, using the handler's own LastError.
    /// </summary>
    private bool ConnectReader(FirmwareUpdateStep step)
    {
        bool result = false;
        int attempts = 0;
        
        do
        {
            result = _smartCardHandler.ConnectToSelectedReader();
            if (result == false)
            {
                attempts++;
                if (attempts == 5)
                {
                    UpdateProgress(step, _smartCardHandler.LastError);
                }
                else
                {
                    Thread.Sleep(500);
                }
            }
        } while ((attempts < 5) && (result == false));

        return result;
    }


    private bool SendEscapeCommandWithPayload(FirmwareUpdateStep step, byte[] command, byte[] payload)
    {
      byte[] sendBytes = Helper.CombineByteArrays(command, payload);

      return SendEscapeCommand(step, sendBytes);
    }


    /// <summary>
    /// The result comes from the last error recorded via SetLastError, which the inner overload
    /// changes only on failure. A success therefore reads the NoError that a preceding
    /// UpdateProgress call left in place.
    /// </summary>
    private bool SendEscapeCommand(FirmwareUpdateStep step, byte[] command)
    {
      SendEscapeCommand(step, command, "9000");

      return LastErrorSuccess;
    }


    /// <summary>
    /// Returns the raw response on success and null otherwise. A transport failure is reported with
    /// the handler's error code. A response that differs from expectedResponse is reported with an
    /// error code chosen by step, and the mode-switch steps fall to SmartCardInvalidResponse.
    /// </summary>
    private byte[] SendEscapeCommand(FirmwareUpdateStep step, byte[] command, String expectedResponse)
    {
      byte[] response = _smartCardHandler.SendEscapeCommand(command);

      if (_smartCardHandler.LastErrorSuccess)
      {
        if (!ResponseOK(response, expectedResponse))
        {
          ErrorCode errorCode;

          switch (step)
          {
            case FirmwareUpdateStep.FWUpdateAuthenticate:
              errorCode = ErrorCode.AuthenticateInvalidResponse;
              break;

            case FirmwareUpdateStep.FWUpdateUpdatingFirmware:
              errorCode = ErrorCode.FirmwareUpdateInvalidResponse;
              break;

            case FirmwareUpdateStep.FWUpdateVerifyingFirmware:
              errorCode = ErrorCode.FirmwareVerificationInvalidResponse;
              break;

            case FirmwareUpdateStep.FWUpdateConfigReader:
              errorCode = ErrorCode.ReaderConfigurationInvalidResponse;
              break;

            case FirmwareUpdateStep.FWUpdateCheckConfigReader:
              errorCode = ErrorCode.ReaderConfigVerificationInvalidResponse;
              break;
			
            default:
              errorCode = ErrorCode.SmartCardInvalidResponse;
              break;
          }
          UpdateProgress(step, errorCode);
          response = null;
        }
      }
      else
      {
        UpdateProgress(step, _smartCardHandler.LastError);
      }

      return response;
    }


    private bool ResponseOK(byte[] response, string expectedResponse)
    {
      bool result = false;

      if (response != null)
      {
        result = Helper.IsHexStringEqual(expectedResponse, response);
      }

      return result;
    }


    /// <summary>
    /// An error report always carries progress 100, so listeners see the failing step as finished.
    /// </summary>
    private void UpdateProgress(FirmwareUpdateStep step, ErrorCode result)
    {
      UpdateProgress(step, 100, result);
    }


    private void UpdateProgress(FirmwareUpdateStep step, int progress)
    {
      UpdateProgress(step, progress, ErrorCode.NoError);
    }


    /// <summary>
    /// The error is recorded before the listeners run, so LastErrorSuccess already reflects this
    /// report when a listener or a later step reads it. Every progress-only report resets the error
    /// to NoError.
    /// </summary>
    private void UpdateProgress(FirmwareUpdateStep step, int progress, ErrorCode result)
    {
      SetLastError(result);

      foreach (IFWUpdateProgressListener listener in _firmwareUpdateProgressListeners)
      {
        listener.OnFirmwareUpdateProgressChanged(step, progress, result);
      }
    }
    #endregion  // Private Methods

    #region Private data members
    private bool _isFirmwareUpdateRunning = false;
    private const string _dfuNameString = "DFU ";
    private const string _dfu2NameString = "DFU2 ";
    private bool _useDFU2 = false;
    /// <summary>
    /// Empty means "no serial to match", which makes FindSmartCardReader accept the first suitable
    /// reader in application mode.
    /// </summary>
    private String _readerSerialNumber = String.Empty;

    private FirmwarePackage _currentFirmwarePackage = null;

    private readonly Form _owner;
    private readonly SmartCardHandler _smartCardHandler;
    private readonly ConcurrentBag<IFWUpdateProgressListener> _firmwareUpdateProgressListeners = new ConcurrentBag<IFWUpdateProgressListener>();

    readonly byte[] _readerDFUAESKey = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
    readonly byte[] _readerDFU2AESKey = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
    readonly byte[] _pcAESKey = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

    private const string _authOKString = "XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX9000";
    #endregion  // Private data members
  }
}
