/*
 * Tests ReaderRules against fwrules.ini files. A key row starts a reader model's block. The
 * serialnr, excl_sn, firmwares, bl_fws and bl_dfu rows after it decide which serial numbers,
 * firmware versions and bootloader DFU versions that model accepts. A malformed or misplaced row
 * discards every rule, not only the rules of its own block.
 */
using System.IO;
using Firmware;
using Xunit;
using DFUVersion = Firmware.DFUVersionReaderRule.DFUVersion;

namespace CircleReaderUpdateTool.Tests
{
    public class ReaderRulesTests
    {
        private static ReaderRules Rules(params string[] lines)
        {
            // Each call writes to a new random folder, so rule files from different tests never
            // mix.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            File.WriteAllLines(Path.Combine(folder, "fwrules.ini"), lines);
            return new ReaderRules(folder);
        }

        [Fact]
        public void SerialNumberRulesIncludeAndExcludedRulesWin()
        {
            // Serial number patterns are ;-separated wildcards, and an exclusion beats a matching
            // inclusion.
            var rules = Rules("key=CIR315", "serialnr=MX0001*;MX0002*", "excl_sn=MX00015*", "firmwares=2.5*");

            Assert.True(rules.ReaderModelHasRules("CIR315"));
            // MX000123 matches MX0001* and no exclusion, and 2.56 matches 2.5*, so it is valid.
            // 2.60 fails the version pattern, MX000150 hits MX00015*, and MX000300 matches no
            // inclusion. The target model in the last firmware check differs from the key.
            Assert.True(rules.IsFirmwareValid("CIR315", "MX000123", "CIR315", "2.56"));
            Assert.False(rules.IsFirmwareValid("CIR315", "MX000123", "CIR315", "2.60"));
            Assert.False(rules.IsFirmwareValid("CIR315", "MX000150", "CIR315", "2.56"));
            Assert.False(rules.IsFirmwareValid("CIR315", "MX000300", "CIR315", "2.56"));
            Assert.False(rules.IsFirmwareValid("CIR315", "MX000123", "CIR415", "2.56"));
            Assert.True(rules.IsSerialNumberExcluded("CIR315", "MX000150"));
            Assert.False(rules.IsSerialNumberValid("CIR315", "MX000300"));
        }

        [Fact]
        public void FirmwareRulesForABootloaderApplyOnlyToThatBootloader()
        {
            // bl_fws takes a bootloader and then a version pattern, and only the overload with a
            // bootloader reads it.
            var rules = Rules("key=CIR415", "bl_fws=A3,2.2*", "firmwares=2.1*");

            Assert.True(rules.IsFirmwareValid("CIR415", "MX1", "A3", "CIR415", "2.20"));
            Assert.False(rules.IsFirmwareValid("CIR415", "MX1", "B3", "CIR415", "2.20"));
            // Without a bootloader, 2.20 is checked against firmwares=2.1* and fails.
            Assert.False(rules.IsFirmwareValid("CIR415", "MX1", "CIR415", "2.20"));
            Assert.True(rules.IsFirmwareValid("CIR415", "MX1", "CIR415", "2.10"));
        }

        [Fact]
        public void BootloaderDfuVersionComesFromItsRuleElseDfu1()
        {
            // bl_dfu maps a bootloader to DFU version 1 or 2. A bootloader without a row, or a
            // model without one, gets DFU1.
            var rules = Rules("key=CIR415", "bl_dfu=A3,2", "bl_dfu=B3,1");

            Assert.Equal(DFUVersion.DFU2, rules.GetBootloaderDFUVersion("CIR415", "MX1", "A3"));
            Assert.Equal(DFUVersion.DFU1, rules.GetBootloaderDFUVersion("CIR415", "MX1", "B3"));
            Assert.Equal(DFUVersion.DFU1, rules.GetBootloaderDFUVersion("CIR415", "MX1", "C3"));
            Assert.Equal(DFUVersion.DFU1, rules.GetBootloaderDFUVersion("CIR315", "MX1", "A3"));
        }

        /// <summary>
        /// The bad rows are an unknown DFU number, bl_fws without its version, serial lists with no
        /// entries, and a row without =.
        /// </summary>
        [Theory]
        [InlineData("bl_dfu=A3,3")]
        [InlineData("bl_fws=A3")]
        [InlineData("serialnr=;")]
        [InlineData("serialnr=")]
        [InlineData("novalue")]
        public void ABadRowClearsEveryRule(string badRow)
        {
            var rules = Rules("key=CIR315", "firmwares=2.5*", "key=CIR415", badRow, "firmwares=2.1*");

            // The bad row sits in the second block, yet the earlier block is lost too.
            Assert.False(rules.ReaderModelHasRules("CIR315"));
            Assert.False(rules.ReaderModelHasRules("CIR415"));
            Assert.False(rules.IsFirmwareValid("CIR315", "MX1", "CIR315", "2.56"));
        }

        [Theory]
        [InlineData("serialnr=MX1", "")]
        [InlineData("excl_sn=MX1", "")]
        [InlineData("bl_dfu=A3,2", "")]
        [InlineData("firmwares=2.5*", "")]
        [InlineData("", "novalue")]
        public void ARowBeforeTheFirstKeyOrAShortLastRowClearsEveryRule(string firstRow, string lastRow)
        {
            // A rule row before any key row, or a trailing row without a value, clears every rule.
            // The empty strings are blank lines, which the Ini reader skips.
            var rules = Rules(firstRow, "key=CIR315", "firmwares=2.5*", "key=CIR415", "firmwares=2.1*", lastRow);

            Assert.False(rules.ReaderModelHasRules("CIR315"));
        }
    }
}
