/*
 * Opens the main window for a configured reader list and checks the reader combo box and the
 * detail labels, both for one reader and for none.
 */
using Utilities;
using Xunit;
using static CircleReaderUpdateTool.Tests.TestHelper;

namespace CircleReaderUpdateTool.Tests
{
    public class ReaderListTests
    {
        [Fact]
        public void WindowListsTheConnectedReaderWithItsDetails()
        {
            // The version and serial number shown come from the second and third fields of the
            // reader entry.
            using (var form = OpenForm(Cir315Reader))
            {
                Assert.Equal(new[] { "CIR315 PICC 0" }, Items(form, "comboReaders"));
                Assert.Equal("CIR315 PICC 0", Text(form, "valueReaderConnected"));
                Assert.Equal("2.50", Text(form, "valueFirmwareVersion"));
                Assert.Equal("MX00012345", Text(form, "valueSerialNumber"));

                // Refresh lists the readers again and leaves the same reader selected.
                Control<System.Windows.Forms.Button>(form, "buttonRefresh").PerformClick();
                Assert.Equal(new[] { "CIR315 PICC 0" }, Items(form, "comboReaders"));
                Assert.Equal("CIR315 PICC 0", Text(form, "valueReaderConnected"));
            }
        }

        [Fact]
        public void WindowShowsNoReadersConnectedWhenThereAreNone()
        {
            // With no readers the combo box still gets one placeholder item, which also ends
            // OpenForm's wait. The labels show - and a no-selection status.
            using (var form = OpenForm(""))
            {
                Assert.Equal(new[] { LanguageHelper.GetString("NoReadersConnected") }, Items(form, "comboReaders"));
                Assert.Equal("-", Text(form, "valueReaderConnected"));
                Assert.Equal(LanguageHelper.GetString("NoReaderSelected"), Text(form, "valueReaderStatus"));
            }
        }
    }
}
