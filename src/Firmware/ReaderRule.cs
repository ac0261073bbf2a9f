using System;
using System.Collections.Generic;

using Utilities;

namespace Firmware
{
  // This is the base class which all reader rules are derfived from
  internal class ReaderBaseRule
  {
    public enum ReaderRuleType
    {
      ReaderRuleReaderModelNameOnly,
      ReaderRuleBootloader,
      ReaderRuleExcludedSN,
      ReaderRuleSerialNumber,
      ReaderRuleDFUVersion,
      ReaderRuleBootLoaderFirmwares,
      ReaderRuleFirmwares
    };


    public ReaderBaseRule(ReaderRuleType readerRuleType)
    {
      _readerRuleType = readerRuleType;
    }


    public ReaderRuleType Type
    {
      get
      {
        return _readerRuleType;
      }
    }
    
    private readonly ReaderRuleType _readerRuleType;
  }


  // This class stores the Serial Number(s) that this
  // firmware should be applied to.
  //
  // If more that one serial number exists :
  // 1) The 'SerialNumbers' must start with the "RULESERIALNUMBER" on a line on its own
  // 2) Followed by a serial number per line
  // 3) Serial numbers can contain wildcards * and ?
  //
  // Example
  // SerialNumbers="RULESERIALNUMBER
  // SN1
  // SN2*
  // SN3?"
  //
  // Note: If the rule uses a Serial number does not necesserily mean that the 
  // serial exists in the section above as its usefull to exclude serial numbers
  // instead of trying to include every SN
  internal class SerialNumberReaderRule : ReaderBaseRule
  {
    public SerialNumberReaderRule(string[] serialNumbers)
      : this(serialNumbers, ReaderRuleType.ReaderRuleSerialNumber)
    {
    }

    /// <summary>
    /// Patterns are checked in order and the first wildcard match wins; an empty list matches
    /// nothing.
    /// </summary>
    public bool IsSerialNumberValid(string serialNumber)
    {
      bool result = false;

      foreach (string sn in _serialNumbers)
      {
        if (sn.WildCardIsEqual(serialNumber))
        {
          result = true;
          break;
        }
      }

      return result;
    }


    protected SerialNumberReaderRule(string[] serialNumbers, ReaderRuleType readerRuleType) : base(readerRuleType)
    {
      _serialNumbers = serialNumbers;
    }

    private readonly string[] _serialNumbers;
  }


  // This class stores the Serial Number(s) that this firmware
  // should NOT be applied to.
  //
  // Same rules for Serial Numbers as per SerialNumberReaderRule class above
  // ##RULEEXCLUDESERIALNUMBER
  //
  // Example
  //
  // ExcludeSerialNumbers="RULEEXCLUDESERIALNUMBER
  // SN1
  // SN2*
  // SN3?"
  internal class ExcludedSNReaderRule : SerialNumberReaderRule
  {
    public ExcludedSNReaderRule(string[] serialNumbers)
      : base(serialNumbers, ReaderRuleType.ReaderRuleExcludedSN)
    {
    }

    /// <summary>
    /// Uses the same wildcard match as the include rule, so a match here means the serial number is
    /// excluded.
    /// </summary>
    public bool IsSerialNumberExcluded(string serialNumber)
    {
      return IsSerialNumberValid(serialNumber);
    }
  }


  // Following classes define Bootloader version rules
  // There are 3 instances of bootloader version rules
  // 
  // 1] Just Bootloader version by itsef to discover if the
  //    bootloader is a DFU version
  // 2] Bootloader version plus the firmware versions that the
  //    bootlader version can store (version B3 bootloader) can
  //    store B3 firmware
  // 3] Bootloader version to determine which DFU version this 
  //    bootloader uses
  //
  // These classes are all derived from BootloaderReaderRule 
  // which stores the bootloader version
  internal class BootloaderReaderRule : ReaderBaseRule
  {
    protected bool IsBootloaderVersionValid(string bootloaderVersion)
    {
      // Exact, case-sensitive compare with no wildcards.
      return _bootloaderVersion.Equals(bootloaderVersion);
    }


    public BootloaderReaderRule(string bootloaderVersion, ReaderRuleType readerRuleType)
      : base(readerRuleType)
    {
      _bootloaderVersion = bootloaderVersion;
    }


    private readonly string _bootloaderVersion = String.Empty;
  }


  // This class defines a reader rule that stores what firmware versions that this 
  // bootloader can accept. This is right format for version B3 bootloaders
  //
  // Firmwares string is in the format :
  // BOOTLOADERB3="RULEBOOTLOADERAPPLICATIONS
  // B3 <- is firmware version B3.xx
  internal class BootloaderFirmwaresReaderRule : BootloaderReaderRule
  {
    public bool IsFirmwareValid(string firmwareVersion)
    {
      // Passes an empty bootloader version, so this matches only rules built with an empty
      // bootloader version.
      return IsFirmwareValid("", firmwareVersion);
    }


    public bool IsFirmwareValid(string bootloaderVersion, string firmwareVersion)
    {
      bool result = false;

      if (IsBootloaderVersionValid(bootloaderVersion))
      {
        result = IsFirmwareEqual(firmwareVersion);
      }

      return result;
    }


    public BootloaderFirmwaresReaderRule(string bootloaderVersion, string[] firmwares)
      : base(bootloaderVersion, ReaderRuleType.ReaderRuleBootLoaderFirmwares)
    {
      _firmwares = firmwares;
    }


    private bool IsFirmwareEqual(string firmwareVersion)
    {
      bool result = false;

      foreach (string firmware in _firmwares)
      {
        if (firmware.WildCardIsEqual(firmwareVersion))
        {
          result = true;
          break;
        }
      }

      return result;
    }


    private readonly string[] _firmwares;
  }


  // This class defines which DFU version this bootloader uses.
  // This is needed as version B3 uses DFU but version A3 uses DFU2
  //
  // The rule is stored as a number:
  // 0 = Unknown, 1 = DFU 1 and 2 = DFU 2
  // 
  // Rule is in the format :
  // BOOTLOADERUSEDFUVERSION="RULEBOOTLOADERDFUVERSION
  // A3
  internal class DFUVersionReaderRule : BootloaderReaderRule
  {
    public enum DFUVersion
    {
      DFUUnknown, // default
      DFU1,
      DFU2
    }


    public DFUVersion GetDFUVersion(string bootloaderVersion)
    {
      DFUVersion result = DFUVersion.DFUUnknown;

      // A different bootloader gives DFUUnknown, so callers can move on to the next rule.
      if (IsBootloaderVersionValid(bootloaderVersion))
      {
        result = _dfuVersion;
      }

      return result;
    }


    public DFUVersionReaderRule(string bootloaderVersion, DFUVersion dfuVersion) :
      base(bootloaderVersion, ReaderRuleType.ReaderRuleDFUVersion)
    {
      _dfuVersion = dfuVersion;
    }


    private readonly DFUVersion _dfuVersion = DFUVersion.DFU1;
  }


  // This class stores a whole rules set. There is only ever ONE reader model rule, but there
  // can be multiple other rules that need to be obeyed
  internal class ReaderRule
  {
    // Reader model name functions
    public bool IsReaderModelValid(string readerModelName)
    {
      // Exact, case-sensitive compare, so the model name must match the package text exactly.
      return _readerModelName.Equals(readerModelName);
    }


    // Serial number rule functions
    public bool HasSerialNumberRule
    {
      get
      {
        return (FindFirstReaderRule(ReaderBaseRule.ReaderRuleType.ReaderRuleSerialNumber) != null);
      }
    }


    public bool IsSerialNumberValid(string readerModelName, string serialNumber)
    {
      bool result = false;

      if (IsReaderModelValid(readerModelName))
      {
        // Only the first serial number rule is used; later ones added through AddSerialNumberRule
        // are ignored. With none, any serial number of the model is accepted.
        ReaderBaseRule readerBaseRule = FindFirstReaderRule(ReaderBaseRule.ReaderRuleType.ReaderRuleSerialNumber);
        if(readerBaseRule != null)
        {
          result = (readerBaseRule as SerialNumberReaderRule).IsSerialNumberValid(serialNumber);
        }
        else
        {
          result = true;
        }
      }

      return result;
    }


    // Excluded serial number functions
    public bool HasExcludedSerialNumberRule
    {
      get
      {
        return (FindFirstReaderRule(ReaderBaseRule.ReaderRuleType.ReaderRuleExcludedSN) != null);
      }
    }


    public bool IsSerialNumberExcluded(string readerModelName, string serialNumber)
    {
      bool result = false;

      if (IsReaderModelValid(readerModelName))
      {
        // Only the first exclusion rule is used; with none, nothing is excluded.
        ReaderBaseRule readerBaseRule = FindFirstReaderRule(ReaderBaseRule.ReaderRuleType.ReaderRuleExcludedSN);
        if(readerBaseRule != null)
        {
          result = (readerBaseRule as ExcludedSNReaderRule).IsSerialNumberValid(serialNumber);
        }
        else
        {
          result = false;
        }
      }

      return result;
    }


    // Reader validity function
    public bool IsReaderValid(string readerModelName, string serialNumber)
    {
      // The exclusion wins over inclusion, so a serial number matched by both rules is rejected.
      return (IsReaderModelValid(readerModelName) &&
        IsSerialNumberValid(readerModelName, serialNumber) &&
        !IsSerialNumberExcluded(readerModelName, serialNumber));
    }


    // Firmware validity functions
    public bool IsFirmwareValid(string readerModelName, string serialNumber, string firmwareVersion)
    {
      return IsFirmwareValid(readerModelName, serialNumber, "", firmwareVersion);
    }


    public bool IsFirmwareValid(string readerModelName, string serialNumber, string bootLoaderVersion,
      string firmwareVersion)
    {
      bool retVal = false;

      if (IsReaderValid(readerModelName, serialNumber))
      {
        // Any matching bootloader/firmware rule is enough; with no such rule, no firmware is
        // valid.
        foreach (ReaderBaseRule readerBaseRule in _rules)
        {
          if (readerBaseRule.Type == ReaderBaseRule.ReaderRuleType.ReaderRuleBootLoaderFirmwares)
          {
            if ((readerBaseRule as BootloaderFirmwaresReaderRule).IsFirmwareValid(bootLoaderVersion, firmwareVersion))
            {
              retVal = true;
              break;
            }
          }
        }
      }

      return retVal;
    }


    // Return DFU version. Returns DFUVersion.DFUUnknown is there isn't one
    // or we have been passed an invalid reader model, bootloader and/or serial number.
    public DFUVersionReaderRule.DFUVersion GetBootloaderDFUVersion(
      string readerModelName, string serialNumber, string bootloaderVersion)
    {
      DFUVersionReaderRule.DFUVersion retVal = DFUVersionReaderRule.DFUVersion.DFUUnknown;

      if (IsReaderValid(readerModelName, serialNumber))
      {
        foreach (ReaderBaseRule readerBaseRule in _rules)
        {
          if (readerBaseRule.Type == ReaderBaseRule.ReaderRuleType.ReaderRuleDFUVersion)
          {
            retVal = (readerBaseRule as DFUVersionReaderRule).GetDFUVersion(bootloaderVersion);
            // The first rule that recognises the bootloader wins; an unknown result keeps the
            // search going.
            if (retVal != DFUVersionReaderRule.DFUVersion.DFUUnknown)
            {
              break;
            }
          }
        }
      }

      return retVal;
    }


    // Functions to add rules
    public void AddSerialNumberRule(string[] serialNumbers)
    {
      SerialNumberReaderRule readerRule = new SerialNumberReaderRule(serialNumbers);
      _rules.Add(readerRule);
    }
    

    public void AddExcludedSerialNumberRule(string[] serialNumbers)
    {
      ExcludedSNReaderRule readerRule = new ExcludedSNReaderRule(serialNumbers);
      _rules.Add(readerRule);
    }

    
    public void AddBootloaderDFUVersion(string bootloaderVersion, DFUVersionReaderRule.DFUVersion dfuVersion)
    {
      DFUVersionReaderRule readerRule = new DFUVersionReaderRule(bootloaderVersion, dfuVersion);
      _rules.Add(readerRule);
    }


    public void AddBootloaderFirmwaresRule(string bootloaderVersion, string[] firmwares)
    {
      BootloaderFirmwaresReaderRule readerRule = 
        new BootloaderFirmwaresReaderRule(bootloaderVersion, firmwares);
      _rules.Add(readerRule);
    }


    // Private functions
    private ReaderBaseRule FindFirstReaderRule(ReaderBaseRule.ReaderRuleType ruleType)
    {
      ReaderBaseRule retVal = null;

      foreach (ReaderBaseRule readerBaseRule in _rules)
      {
        if (readerBaseRule.Type == ruleType)
        {
          retVal = readerBaseRule;
          break;
        }
      }

      return retVal;
    }


    public ReaderRule(string readerModelName)
    {
      _readerModelName = readerModelName;
    }


    private readonly string _readerModelName = String.Empty;
    /// <summary>
    /// Rules keep insertion order, which decides the first rule found of each type.
    /// </summary>
    private readonly List<ReaderBaseRule> _rules = new List<ReaderBaseRule>();
  }
}
