using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Firmware;
using PCSC;
using Utilities;
using Xunit;
using static CircleReaderUpdateTool.Tests.TestHelper;

namespace CircleReaderUpdateTool.Tests
{
    public class FirmwareUpdateTests
    {
        private static readonly string[] StepNames =
        {
            "FWUpdateInitializing", "FWUpdateReaderDFUMode", "FWUpdateAuthenticate", "FWUpdateUpdatingFirmware",
            "FWUpdateVerifyingFirmware", "FWUpdateReaderAppMode", "FWUpdateConfigReader", "FWUpdateCheckConfigReader",
        };

        /// <summary>
        /// Keeps the name of the reader the updater works with at each step.
        /// </summary>
        private class ReaderNameListener : IFWUpdateProgressListener
        {
            private readonly SmartCardHandler _handler;
            public readonly Dictionary<FirmwareUpdateStep, string> ReaderNames = new Dictionary<FirmwareUpdateStep, string>();

            public ReaderNameListener(SmartCardHandler handler)
            {
                _handler = handler;
            }

            public void OnFirmwareUpdateProgressChanged(FirmwareUpdateStep step, int progress, ErrorCode result)
            {
                ReaderNames[step] = _handler.SelectedReader?.ReaderName;
            }
        }

        private static string Output(Form form) => Text(form, "progressRichTextBox");

        /// <summary>
        /// Waits until the output shows the text and the update thread, which refreshes the readers
        /// at the end, has finished.
        /// </summary>
        private static void WaitForUpdate(Form form, string lastOutput)
        {
            PumpUntil(() => Output(form).Contains(lastOutput) && !Control<FirmwareUpdater>(form, "_firmwareUpdater").IsFirmwareUpdateRunning);
        }

        private static void ClickUpdateAndWait(Form form, string lastOutput)
        {
            Control<Button>(form, "buttonUpdate").PerformClick();
            WaitForUpdate(form, lastOutput);
        }

        [Fact]
        public void UpdateRunsEveryStepAndTheReaderComesBackWithTheNewFirmware()
        {
            using (var answerer = new DialogAnswerer(dialog => DialogResult.OK))
            using (var form = OpenForm(Cir315Reader))
            {
                int logStart = LogLines().Length;
                Control<Button>(form, "buttonUpdate").PerformClick();

                // Closing is refused while the update runs.
                PumpUntil(() => Control<FirmwareUpdater>(form, "_firmwareUpdater").IsFirmwareUpdateRunning);
                form.Close();
                Assert.False(form.IsDisposed);

                WaitForUpdate(form, LanguageHelper.GetString("FWUpdateCompleted"));

                Assert.StartsWith("Disclaimer|", answerer.Dialogs[0]);
                Assert.Contains(LanguageHelper.GetString("YouShallNotPass"), answerer.Dialogs[1]);
                string[] output = Output(form).Split('\n');
                string[] log = LogLines().Skip(logStart).ToArray();
                foreach (string step in StepNames.Select(LanguageHelper.GetString))
                {
                    Assert.Single(output, line => line.StartsWith(step + ".") && line.EndsWith(LanguageHelper.GetString("Done")));
                    Assert.Single(log, line => line.StartsWith(step + ".") && line.EndsWith("Ok"));
                }
                Assert.Contains("Updating to firmware package CIR315_FW2.56", output);
                Assert.Equal("2.56", Text(form, "valueFirmwareVersion"));
                Assert.Equal(LanguageHelper.GetString("Ok"), Text(form, "valueReaderStatus"));
            }
        }

        [Fact]
        public void Cir415WithBootloaderRuleForDfu2UpdatesThroughDfu2()
        {
            string rules = Path.Combine(AppFolder, ".config");
            string package = WritePackage(Path.Combine(AppFolder, "Firmware"), "CIR415_CHN-K_V2.20_.hex", "2.20",
                "rdn=CIR415 PICC\ncmd=FF 00 B0 00 00,9000\n");
            Directory.CreateDirectory(rules);
            File.WriteAllText(Path.Combine(rules, "fwrules.ini"), "key=CIR415\nbl_dfu=A3,2\nbl_fws=A3,2.2*\n");
            try
            {
                using (new DialogAnswerer(dialog => DialogResult.OK))
                using (var form = OpenForm("CIR415 PICC 0,2.10,MX00054321,A3"))
                {
                    var listener = new ReaderNameListener(Control<SmartCardHandler>(form, "_smartCardHandler"));
                    Control<FirmwareUpdater>(form, "_firmwareUpdater").AddFWUpdateProgressListener(listener);
                    Assert.Equal(new[] { "CIR415_FW2.20" }, Items(form, "comboFirmware"));

                    ClickUpdateAndWait(form, LanguageHelper.GetString("FWUpdateCompleted"));

                    Assert.Equal("CIR415 DFU2 0", listener.ReaderNames[FirmwareUpdateStep.FWUpdateAuthenticate]);
                    Assert.Equal("2.20", Text(form, "valueFirmwareVersion"));
                }
            }
            finally
            {
                Directory.Delete(package, true);
                Directory.Delete(rules, true);
            }
        }

        [Fact]
        public void AReaderFoundInDfuModeIsUpdatedWithoutAModeSwitch()
        {
            using (new DialogAnswerer(dialog => DialogResult.OK))
            using (var form = OpenForm("CIR315 DFU 0,2.50,MX00012345"))
            {
                var listener = new ReaderNameListener(Control<SmartCardHandler>(form, "_smartCardHandler"));
                Control<FirmwareUpdater>(form, "_firmwareUpdater").AddFWUpdateProgressListener(listener);
                Assert.Equal("-", Text(form, "valueFirmwareVersion"));
                Assert.Equal(new[] { "CIR315_FW2.56" }, Items(form, "comboFirmware"));

                // The stand-in refuses a mode switch sent in DFU mode, so only an update without one
                // completes.
                ClickUpdateAndWait(form, LanguageHelper.GetString("FWUpdateCompleted"));

                Assert.Equal("CIR315 DFU 0", listener.ReaderNames[FirmwareUpdateStep.FWUpdateAuthenticate]);
                Assert.Equal("CIR315 PICC 0", Control<ComboBox>(form, "comboReaders").SelectedItem);
                Assert.Equal("2.56", Text(form, "valueFirmwareVersion"));
            }
        }

        [Fact]
        public void UpdateStopsAtTheStepWhoseReplyIsWrongAndTheWindowIsUsableAgain()
        {
            string package = WritePackage(Path.Combine(AppFolder, "Firmware"), "CIR315_CHN-K_V2.57_.hex", "2.57",
                "rdn=CIR315 PICC\ncmd=FF 00 B0 00 00,9001,reply the reader does not give\n");
            try
            {
                using (new DialogAnswerer(dialog => DialogResult.OK))
                using (var form = OpenForm(Cir315Reader))
                {
                    Control<ComboBox>(form, "comboFirmware").SelectedItem = "CIR315_FW2.57";

                    ClickUpdateAndWait(form, ErrorCode.ReaderConfigurationInvalidResponse.ToFriendlyMessage());

                    string configuring = LanguageHelper.GetString("FWUpdateConfigReader");
                    Assert.Contains($"{configuring} {LanguageHelper.GetString("Failed")}!", Output(form).Split('\n'));
                    Assert.DoesNotContain(LanguageHelper.GetString("FWUpdateCompleted"), Output(form));
                    Assert.True(Control<Button>(form, "buttonUpdate").Enabled);
                    Assert.True(Control<ComboBox>(form, "comboReaders").Enabled);
                }
            }
            finally
            {
                Directory.Delete(package, true);
            }
        }

        [Fact]
        public void TwoNeighbouringReadersOfOneModelGetTheWarningAndNoUpdate()
        {
            using (var answerer = new DialogAnswerer(dialog => DialogResult.OK))
            using (var form = OpenForm(Cir315Reader + ";CIR315 PICC 1,2.50,MX00012346"))
            {
                Control<Button>(form, "buttonUpdate").PerformClick();
                Application.DoEvents();

                Assert.Single(answerer.Dialogs);
                Assert.Contains(LanguageHelper.GetString("TwoIsTooMuch"), answerer.Dialogs[0]);
                Assert.Equal("", Output(form));
            }
        }
    }
}
