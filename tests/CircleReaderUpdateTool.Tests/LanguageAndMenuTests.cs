/*
 * Drives the whole program and its main window through language choice at start, the language
 * menu, the Clear and About items, and closing. Private controls are read by reflection through
 * TestHelper. The program keeps its language, settings and reader context in static state, so
 * tests that switch language set it back to English in a finally block. They also read the
 * settings once before changing them, as the program does at start. Modal dialogs are answered by
 * a DialogAnswerer timer, which records their texts for the assertions.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Firmware;
using PCSC;
using Utilities;
using Xunit;
using static CircleReaderUpdateTool.Tests.TestHelper;

namespace CircleReaderUpdateTool.Tests
{
    public class LanguageAndMenuTests
    {
        /// <summary>
        /// Neutral Japanese culture, used both to read resources and as the expected culture of the
        /// window.
        /// </summary>
        private static readonly CultureInfo Japanese = new CultureInfo("ja");

        /// <summary>
        /// Invokes the program's non-public static Main on this thread and returns when its message
        /// loop ends. If the launch warning is cancelled, no window opens and the timer has nothing
        /// to close.
        /// </summary>
        private static void RunProgram()
        {
            // Closes the update window as soon as it is shown, which ends Application.Run.
            using (var closer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                // The ?. lets ticks that find no visible window pass harmlessly, such as ticks
                // while the launch warning is still open.
                closer.Tick += (sender, e) => Application.OpenForms.OfType<CircleReaderUpdateToolForm>().FirstOrDefault(f => f.Visible)?.Close();
                closer.Start();
                // Main is looked up by name with NonPublic only, so renaming it or making it
                // public makes this lookup return null.
                typeof(CircleReaderUpdateToolForm).Assembly.GetType("CircleReaderUpdateTool.Program")
                    .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            }
        }

        [Fact]
        public void StartPicksTheOsLanguageOnceSavesItAndOnlyOkOpensTheWindow()
        {
            // One connected reader is listed, so the window has something to show if it opens.
            Environment.SetEnvironmentVariable("WINSCARD_STUB_READERS", Cir315Reader);
            // The settings file lives in the current directory. The assertions below expect it to
            // hold only the language line.
            string settingsFile = Path.Combine(Environment.CurrentDirectory, "CircleReaderUpdateTool.ini");
            try
            {
                // As at a first start: the settings are read, and no language is stored yet.
                _ = Settings.CurrentUILanguage;
                // -1 stands for no stored language, so start-up must choose one from the thread's
                // UI culture, here ja-JP.
                Settings.CurrentUILanguage = -1;
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("ja-JP");
                // Cancelling the launch warning ends start-up without the main window, but by then
                // the chosen language has already been saved as Language=1.
                using (var answerer = new DialogAnswerer(dialog => DialogResult.Cancel))
                {
                    RunProgram();
                    Assert.Equal(LanguageHelper.Language.Japanese, LanguageHelper.CurrentLanguage);
                    Assert.Equal(new[] { "Language=1" }, File.ReadAllLines(settingsFile));
                    // Assert.Single proves exactly one dialog appeared, and its message is already
                    // in Japanese.
                    Assert.Contains(Strings("LaunchWarningText", Japanese), Assert.Single(answerer.Dialogs));
                }
                Assert.Empty(Application.OpenForms.OfType<CircleReaderUpdateToolForm>());

                // The next start keeps the stored language whatever the OS says.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                // The log file also holds lines from earlier runs, so ProgramStart lines are
                // counted first. One more line afterwards marks the window that opened.
                int windowsOpened = LogLines().Count(line => line == Strings("ProgramStart", Japanese));
                // OK accepts the warning, so this time the window opens and the timer in
                // RunProgram closes it.
                using (var answerer = new DialogAnswerer(dialog => DialogResult.OK))
                {
                    RunProgram();
                    // Although the OS culture is now English, the warning still comes in the
                    // stored Japanese.
                    Assert.Contains(Strings("LaunchWarningText", Japanese), Assert.Single(answerer.Dialogs));
                }
                Assert.Equal(LanguageHelper.Language.Japanese, LanguageHelper.CurrentLanguage);
                Assert.Equal(windowsOpened + 1, LogLines().Count(line => line == Strings("ProgramStart", Japanese)));
            }
            finally
            {
                // The language state is static and outlives this test, so it is set back to
                // English for the tests that follow.
                LanguageHelper.SetLanguage(LanguageHelper.Language.English);
            }
        }

        private static string Strings(string name, CultureInfo culture)
        {
            // Reads one string straight from the program's Strings resource in the given culture.
            // Expectations therefore do not depend on the language state under test.
            return new ResourceManager("CircleReaderUpdateTool.Resources.Strings", typeof(CircleReaderUpdateToolForm).Assembly).GetString(name, culture);
        }

        /// <summary>
        /// Every text of the window's view, but the reader values, is the one of the culture.
        /// </summary>
        private static void AssertWindowTexts(Form form, CultureInfo culture)
        {
            // Only the form's designer resources for the invariant culture are scanned. Keys
            // ending in .Text name a control field. Keys starting with $ are left out, and the
            // form title is checked separately at the end. Keys starting with value are the reader
            // detail labels filled at run time.
            var resources = new ComponentResourceManager(typeof(CircleReaderUpdateToolForm));
            var textKeys = resources.GetResourceSet(CultureInfo.InvariantCulture, true, false).Cast<DictionaryEntry>()
                .Select(entry => (string)entry.Key).Where(key => key.EndsWith(".Text") && !key.StartsWith("$") && !key.StartsWith("value"));

            foreach (string key in textKeys)
            {
                // The field name is the key without .Text. Menu items are ToolStripItems rather
                // than Controls, hence the fallback cast.
                object item = Control<object>(form, key.Substring(0, key.Length - ".Text".Length));
                string text = (item as Control)?.Text ?? ((ToolStripItem)item).Text;
                // The non-empty check comes first, so a text missing both in the window and in the
                // resources cannot pass as two equal nulls.
                Assert.False(string.IsNullOrEmpty(text), key);
                Assert.Equal(resources.GetString(key, culture), text);
            }
            Assert.Equal(Helper.GetApplicationTitle(), form.Text);
        }

        [Fact]
        public void LanguageMenuRebuildsTheWholeWindowInTheChosenLanguage()
        {
            // Both languages hold every string and every text of the window.
            foreach (string baseName in new[] { "CircleReaderUpdateTool.Resources.Strings", "CircleReaderUpdateTool.CircleReaderUpdateToolForm" })
            {
                var manager = new ResourceManager(baseName, typeof(CircleReaderUpdateToolForm).Assembly);
                // Passing false for tryParents stops fallback to the invariant set, so a key
                // missing in Japanese yields null here.
                var japanese = manager.GetResourceSet(Japanese, true, false);
                foreach (DictionaryEntry entry in manager.GetResourceSet(CultureInfo.InvariantCulture, true, false))
                {
                    // Only string entries must have a Japanese value. Non-string entries such as
                    // sizes or images pass through the first half of the condition.
                    Assert.True(!(entry.Value is string) || japanese.GetString((string)entry.Key) != null, (string)entry.Key);
                }
            }

            // The program reads the stored language at start, before anything may set it.
            _ = Settings.CurrentUILanguage;
            try
            {
                // Switching language rebuilds the window. The checks after each click confirm that
                // the reader list, status and version survive the rebuild.
                using (var form = OpenForm(Cir315Reader))
                {
                    Control<ToolStripMenuItem>(form, "japaneseToolStripMenuItem").PerformClick();

                    AssertWindowTexts(form, Japanese);
                    Assert.True(Control<ToolStripMenuItem>(form, "japaneseToolStripMenuItem").Checked);
                    Assert.False(Control<ToolStripMenuItem>(form, "englishToolStripMenuItem").Checked);
                    Assert.Equal((int)LanguageHelper.Language.Japanese, Settings.CurrentUILanguage);
                    Assert.Equal(new[] { "CIR315 PICC 0" }, Items(form, "comboReaders"));
                    Assert.Equal(Strings("NewerFirmwareAvailable", Japanese), Text(form, "valueReaderStatus"));

                    // Progress lines are written with the language's dot and width.
                    var listener = (IFWUpdateProgressListener)form;
                    // A start, a finished initialise step at 100 and a failed completion are sent
                    // straight through the progress interface. The expected text holds only the
                    // initialise line.
                    listener.OnFirmwareUpdateProgressChanged(FirmwareUpdateStep.FWUpdateStart, 0, ErrorCode.NoError);
                    listener.OnFirmwareUpdateProgressChanged(FirmwareUpdateStep.FWUpdateInitialise, 100, ErrorCode.NoError);
                    listener.OnFirmwareUpdateProgressChanged(FirmwareUpdateStep.FWUpdateCompleted, 100, ErrorCode.FirmwareUpdateFailed);
                    string initialising = Strings("FWUpdateInitializing", Japanese);
                    // The initialise text is padded with full-width dots to 36 characters and then
                    // followed by the completion word. For example, a 10-character text gets 26
                    // dots.
                    Assert.Equal(initialising + new string('．', 36 - initialising.Length) + "完了\n", Text(form, "progressRichTextBox"));

                    Control<ToolStripMenuItem>(form, "englishToolStripMenuItem").PerformClick();

                    AssertWindowTexts(form, CultureInfo.InvariantCulture);
                    Assert.True(Control<ToolStripMenuItem>(form, "englishToolStripMenuItem").Checked);
                    Assert.False(Control<ToolStripMenuItem>(form, "japaneseToolStripMenuItem").Checked);
                    Assert.Equal((int)LanguageHelper.Language.English, Settings.CurrentUILanguage);
                    // The firmware version is a reader value, so it is unchanged by the language
                    // switches.
                    Assert.Equal("2.50", Text(form, "valueFirmwareVersion"));
                }
            }
            finally
            {
                LanguageHelper.SetLanguage(LanguageHelper.Language.English);
            }
        }

        [Fact]
        public void ClearEmptiesTheOutputPane()
        {
            using (var form = OpenForm(Cir315Reader))
            {
                // AddLine writes into the same pane that Clear must empty.
                Utilities.Output.AddLine("some output");
                Assert.NotEqual("", Text(form, "progressRichTextBox"));

                Control<ToolStripMenuItem>(form, "clearToolStripMenuItem").PerformClick();

                Assert.Equal("", Text(form, "progressRichTextBox"));
            }
        }

        [Fact]
        public void AboutShowsTitleAndVersionAndClosesWithItsButton()
        {
            // The answer clicks the About box's only button and returns the result that click set,
            // so the dialog closes through its own button.
            using (var answerer = new DialogAnswerer(dialog =>
            {
                dialog.Controls.OfType<Button>().Single().PerformClick();
                return dialog.DialogResult;
            }))
            using (var form = OpenForm(Cir315Reader))
            {
                Control<ToolStripMenuItem>(form, "AboutToolStripMenuItem").PerformClick();

                // Describe joins type, title, the message field (empty here, since the About box
                // has none) and each control text with |.
                Assert.Equal($"AboutBox|About||Circle Reader Update Tool v2.2.2|Close", Assert.Single(answerer.Dialogs));
                // No About box stays open once its button has closed it.
                Assert.Empty(Application.OpenForms.OfType<AboutBox>());
            }
        }

        [Fact]
        public void ClosingReleasesTheReadersAndLogsTheExitOnceAlsoAfterALanguageSwitch()
        {
            // The form is not in a using block, because closing it is what is checked. The two
            // language switches come first, to check that the rebuilt window still releases the
            // readers and logs exactly one exit.
            var form = OpenForm(Cir315Reader);
            Control<ToolStripMenuItem>(form, "japaneseToolStripMenuItem").PerformClick();
            Control<ToolStripMenuItem>(form, "englishToolStripMenuItem").PerformClick();
            int exits = LogLines().Count(line => line == "Program exit");

            form.Close();

            Assert.True(form.IsDisposed);
            // Closing ends the shared card-reader context held by WinSCardCommandHelper.
            Assert.False(WinSCardCommandHelper.ContextEstablished);
            Assert.Equal(exits + 1, LogLines().Count(line => line == "Program exit"));
        }
    }
}
