using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CircleReaderUpdateTool;
using Xunit;

// The program keeps its state in static classes and runs one window at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CircleReaderUpdateTool.Tests
{
    /// <summary>
    /// Opens the program's window against the stand-in reader and reads its private controls.
    /// </summary>
    internal static class TestHelper
    {
        public const string Cir315Reader = "CIR315 PICC 0,2.50,MX00012345";

        /// <summary>
        /// The folder of the running program, where it looks for Firmware, .config and Logs.
        /// </summary>
        public static string AppFolder => Path.GetDirectoryName(Application.ExecutablePath);

        public static CircleReaderUpdateToolForm OpenForm(string readers)
        {
            Environment.SetEnvironmentVariable("WINSCARD_STUB_READERS", readers);
            var form = new CircleReaderUpdateToolForm();
            form.Show();
            PumpUntil(() => Control<ComboBox>(form, "comboReaders").Items.Count > 0);
            return form;
        }

        public static T Control<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        public static string Text(Form form, string name)
        {
            return Control<Control>(form, name).Text;
        }

        public static string[] Items(Form form, string comboName)
        {
            return Control<ComboBox>(form, comboName).Items.Cast<object>().Select(item => item.ToString()).ToArray();
        }

        public static void PumpUntil(Func<bool> condition, int timeoutMilliseconds = 60000)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(stopwatch.ElapsedMilliseconds < timeoutMilliseconds, "timed out");
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// The lines the program has logged in this run.
        /// </summary>
        public static string[] LogLines()
        {
            var logFile = new DirectoryInfo(Path.Combine(AppFolder, "Logs")).GetFiles("*.log").OrderBy(file => file.LastWriteTimeUtc).Last();
            return File.ReadAllLines(logFile.FullName);
        }

        /// <summary>
        /// Writes a firmware package folder; records are the data records of its hex file.
        /// </summary>
        public static string WritePackage(string folder, string hexFileName, string firmwareText, string pathIni, string csIni = null)
        {
            string path = Path.Combine(folder, Path.GetFileNameWithoutExtension(hexFileName));
            Directory.CreateDirectory(path);
            var record = new List<byte> { 0x1B, 0x00, 0x00, 0x00 };
            record.AddRange(System.Text.Encoding.ASCII.GetBytes(firmwareText.PadRight(27, '\0')));
            record.Add((byte)(-record.Sum(b => b) & 0xFF));
            File.WriteAllLines(Path.Combine(path, hexFileName), new[] { ":" + BitConverter.ToString(record.ToArray()).Replace("-", ""), ":00000001FF" });
            File.WriteAllText(Path.Combine(path, "path.ini"), pathIni);
            if (csIni != null)
            {
                File.WriteAllText(Path.Combine(path, "cs.ini"), csIni);
            }
            return path;
        }
    }

    /// <summary>
    /// Answers every modal dialog the program opens while it is alive, and keeps what each said.
    /// </summary>
    internal sealed class DialogAnswerer : IDisposable
    {
        private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 50 };
        private readonly List<Form> _answered = new List<Form>();

        public List<string> Dialogs { get; } = new List<string>();

        public DialogAnswerer(Func<Form, DialogResult> answer)
        {
            _timer.Tick += (sender, e) =>
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && !_answered.Contains(f)).ToList())
                {
                    _answered.Add(dialog);
                    Dialogs.Add(Describe(dialog));
                    dialog.DialogResult = answer(dialog);
                }
            };
            _timer.Start();
        }

        /// <summary>
        /// The dialog's type, title and texts, the message of a message box included.
        /// </summary>
        private static string Describe(Form dialog)
        {
            var message = dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(dialog);
            var texts = dialog.Controls.Cast<Control>().Select(control => control.Text);
            return string.Join("|", new[] { dialog.GetType().Name, dialog.Text, (string)message }.Concat(texts));
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
