/*
 * Changes the selected reader in the main window and checks its details, the offered firmware
 * packages, the status text and the Update button. Reader entries in the environment variable are
 * ;-separated, each holding a name, version, serial number and an optional bootloader. The status
 * compares the reader's version with that of the package offered for it.
 */
using System;
using System.Windows.Forms;
using Utilities;
using Xunit;
using static CircleReaderUpdateTool.Tests.TestHelper;

namespace CircleReaderUpdateTool.Tests
{
    public class ReaderSelectionTests
    {
        /// <summary>
        /// Setting SelectedIndex raises the selection change. DoEvents then runs any work the
        /// handler queued before the assertions read the window.
        /// </summary>
        private static void Select(Form form, int index)
        {
            Control<ComboBox>(form, "comboReaders").SelectedIndex = index;
            Application.DoEvents();
        }

        [Fact]
        public void SelectingAReaderShowsItsDetailsAndThePackagesMeantForIt()
        {
            // The first reader is selected on open. Its 2.50 is older than the 2.56 package, so
            // the status offers an update and Update is enabled.
            using (var form = OpenForm(Cir315Reader + ";CIR415 PICC 0,2.10,MX00054321,A3"))
            {
                Assert.Equal(new[] { "CIR315_FW2.56" }, Items(form, "comboFirmware"));
                Assert.Equal(LanguageHelper.GetString("NewerFirmwareAvailable"), Text(form, "valueReaderStatus"));
                Assert.True(Control<Button>(form, "buttonUpdate").Enabled);

                Select(form, 1);

                Assert.Equal("CIR415 PICC 0", Text(form, "valueReaderConnected"));
                Assert.Equal("2.10", Text(form, "valueFirmwareVersion"));
                Assert.Equal("MX00054321", Text(form, "valueSerialNumber"));
                // No package fits the second reader, so the list holds a placeholder and Update is
                // disabled. The status is Ok rather than a problem.
                Assert.Equal(new[] { LanguageHelper.GetString("NoFirmwareFound") }, Items(form, "comboFirmware"));
                Assert.False(Control<Button>(form, "buttonUpdate").Enabled);
                Assert.Equal(LanguageHelper.GetString("Ok"), Text(form, "valueReaderStatus"));
            }
        }

        [Fact]
        public void DfuModeSilentReaderAndForeignSerialNumberEachChangeWhatIsShown()
        {
            // The three readers are a DFU-mode name, one with an empty version field, and one
            // whose serial number does not start with MX.
            using (var form = OpenForm("CIR315 DFU 0,2.50,MX00012345;CIR315 ICC 0,,MX00012345;CIR315 SAM 0,2.50,AB00012345"))
            {
                // In DFU mode every package for the DFU model name is offered.
                Assert.Equal("-", Text(form, "valueFirmwareVersion"));
                Assert.Equal("-", Text(form, "valueSerialNumber"));
                // In DFU mode no version or serial number is shown, so the package is picked by
                // the DFU model name.
                Assert.Equal(new[] { "CIR315_FW2.56" }, Items(form, "comboFirmware"));

                // A reader that refuses escape commands has a problem and gets no package.
                Select(form, 1);
                // An empty version field stands for a reader that answers no escape command. It
                // shows as an unreadable version and a details problem.
                Assert.Equal(LanguageHelper.GetString("CouldNotGetFirmwareVersion"), Text(form, "valueFirmwareVersion"));
                Assert.Equal(LanguageHelper.GetString("CouldNotGetReaderDetails"), Text(form, "valueReaderStatus"));
                Assert.Equal(new[] { LanguageHelper.GetString("NoFirmwareFound") }, Items(form, "comboFirmware"));

                // Only serial numbers starting with MX get packages.
                Select(form, 2);
                Assert.Equal("AB00012345", Text(form, "valueSerialNumber"));
                // The foreign serial number is read and shown, but no package is offered for it.
                Assert.Equal(new[] { LanguageHelper.GetString("NoFirmwareFound") }, Items(form, "comboFirmware"));
            }
        }

        [Fact]
        public void OnlyAPackageNewerThanTheEndOfTheReadersVersionCounts()
        {
            using (var form = OpenForm("CIR315 PICC 0,2.56,MX00012345;CIR315 ICC 0,2.60,MX00012345;CIR315 SAM 0,V2.50,MX00012345;CIR315 PICC 1,2.5,MX00012345"))
            {
                // 2.56 equals the package version, so nothing newer exists. The 2.60 reader
                // selected next is newer than the package and also shows Ok.
                Assert.Equal(LanguageHelper.GetString("Ok"), Text(form, "valueReaderStatus"));
                Select(form, 1);
                Assert.Equal(LanguageHelper.GetString("Ok"), Text(form, "valueReaderStatus"));
                Select(form, 2);
                // Only as many trailing characters as the package version has are compared, four
                // here, so V2.50 is read as 2.50, which is older than 2.56.
                Assert.Equal(LanguageHelper.GetString("NewerFirmwareAvailable"), Text(form, "valueReaderStatus"));
                // A version shorter than the package's is compared whole.
                Select(form, 3);
                // 2.5 has only three characters, so it is compared whole against 2.56, and the
                // package is newer.
                Assert.Equal(LanguageHelper.GetString("NewerFirmwareAvailable"), Text(form, "valueReaderStatus"));
            }
        }

        [Fact]
        public void AReaderUnpluggedAfterTheListingIsShownWithAProblem()
        {
            using (var form = OpenForm(Cir315Reader + ";CIR415 PICC 0,2.10,MX00054321,A3"))
            {
                // The stand-in reads its readers again with the new context: the CIR415 is gone.
                Environment.SetEnvironmentVariable("WINSCARD_STUB_READERS", Cir315Reader);
                // A new context reads the reader list from the variable again, so the second
                // reader, still listed in the window, is gone when it is selected.
                PCSC.WinSCardCommandHelper.EstablishContext(0);

                Select(form, 1);

                // Selecting a reader that is gone gives the same problem texts as a reader that
                // does not answer.
                Assert.Equal(LanguageHelper.GetString("CouldNotGetFirmwareVersion"), Text(form, "valueFirmwareVersion"));
                Assert.Equal(LanguageHelper.GetString("CouldNotGetReaderDetails"), Text(form, "valueReaderStatus"));
            }
        }
    }
}
