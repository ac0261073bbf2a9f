using System;
using System.Drawing;
using System.Windows.Forms;

namespace Utilities
{
    /// <summary>
    /// Thread-safe access to controls: every call is invoked on the control's own thread when it
    /// comes from another one, such as the firmware update thread.
    /// </summary>
    internal static class ControlHelper
    {
        public static void Clear(RichTextBox richTextBox)
        {
            Invoke(richTextBox, () => richTextBox.Clear());
        }

        public static void Clear(ComboBox comboBox)
        {
            Invoke(comboBox, () => comboBox.Items.Clear());
        }

        public static int GetNumberOfLines(RichTextBox richTextBox)
        {
            return Invoke(richTextBox, () => richTextBox.Lines.Length);
        }

        public static int GetFirstCharIndexFromLine(RichTextBox richTextBox, int line)
        {
            return Invoke(richTextBox, () => richTextBox.GetFirstCharIndexFromLine(line));
        }

        public static int GetLineLength(RichTextBox richTextBox, int line)
        {
            return Invoke(richTextBox, () => richTextBox.Lines[line].Length);
        }

        public static int GetTextLength(RichTextBox richTextBox)
        {
            return Invoke(richTextBox, () => richTextBox.TextLength);
        }

        public static void SetSelectionStart(RichTextBox richTextBox, int start)
        {
            Invoke(richTextBox, () => richTextBox.SelectionStart = start);
        }

        public static void SetSelectionLength(RichTextBox richTextBox, int length)
        {
            Invoke(richTextBox, () => richTextBox.SelectionLength = length);
        }

        public static void SetSelectionFont(RichTextBox richTextBox, Font font)
        {
            Invoke(richTextBox, () => richTextBox.SelectionFont = font);
        }

        /// <summary>
        /// Replaces the selection with the text, written in the colour given.
        /// </summary>
        public static void SetSelectedText(RichTextBox richTextBox, string text, Color colour)
        {
            Invoke(richTextBox, () =>
            {
                richTextBox.SelectionColor = colour;
                richTextBox.SelectedText = text;
            });
        }

        public static void SetEnabled(Control control, bool enabled)
        {
            Invoke(control, () => control.Enabled = enabled);
        }

        /// <summary>
        /// A menu item is not a control, so the call goes through the tool strip that owns it.
        /// </summary>
        public static void SetEnabled(ToolStripItem toolStripItem, bool enabled)
        {
            Invoke(toolStripItem.Owner, () => toolStripItem.Enabled = enabled);
        }

        public static void AddItem(ComboBox comboBox, object item)
        {
            Invoke(comboBox, () => comboBox.Items.Add(item));
        }

        public static int ItemCount(ComboBox comboBox)
        {
            return Invoke(comboBox, () => comboBox.Items.Count);
        }

        public static object GetItem(ComboBox comboBox, int index)
        {
            return Invoke(comboBox, () => comboBox.Items[index]);
        }

        public static void SelectedIndex(ComboBox comboBox, int index)
        {
            Invoke(comboBox, () => comboBox.SelectedIndex = index);
        }

        public static void SetSelectedItem(ComboBox comboBox, object item)
        {
            Invoke(comboBox, () => comboBox.SelectedItem = item);
        }

        /// <summary>
        /// Returns the selected item as text, or an empty string when nothing is selected.
        /// </summary>
        public static string GetSelectedItemString(ComboBox comboBox)
        {
            return Invoke(comboBox, () => comboBox.SelectedItem?.ToString() ?? string.Empty);
        }

        public static void SetText(Control control, string text)
        {
            Invoke(control, () => control.Text = text);
        }

        public static void SetToolTipText(Control control, ToolTip toolTip, string text)
        {
            Invoke(control, () => toolTip.SetToolTip(control, text));
        }

        public static void SetImage(Label label, Image image)
        {
            Invoke(label, () => label.Image = image);
        }

        /// <summary>
        /// Shows a message box owned by the window, on the window's thread, and returns the user's
        /// answer to the calling thread.
        /// </summary>
        public static DialogResult BackgroundThreadMessageBox(Form owner, string text, string caption, MessageBoxButtons buttons,
            MessageBoxIcon icon = MessageBoxIcon.None)
        {
            return Invoke(owner, () => MessageBox.Show(owner, text, caption, buttons, icon));
        }

        private static void Invoke(Control control, Action action)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(action);
            }
            else
            {
                action();
            }
        }

        private static T Invoke<T>(Control control, Func<T> function)
        {
            return control.InvokeRequired ? (T)control.Invoke(function) : function();
        }
    }
}
