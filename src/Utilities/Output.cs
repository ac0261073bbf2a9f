/*
 * Writes progress text into the one RichTextBox passed to Initialise; until then every call does
 * nothing. AddLine appends at the end of the box, in Yu Gothic for Japanese and Consolas
 * otherwise, chosen from LanguageHelper.CurrentLanguage unless a language is passed.
 * ReplaceLastLine overwrites the final line in place. All control access goes through
 * ControlHelper.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Utilities
{
    internal static class Output
    {
        private static RichTextBox _output = null;
        private static readonly Font _jpFont = new Font("Yu Gothic Medium", 7.75f, FontStyle.Regular);
        private static readonly Font _enFont = new Font("Consolas", 8.25f, FontStyle.Regular);


        public static void Initialise(RichTextBox output)
        {
            _output = output;
            _output.ScrollBars = RichTextBoxScrollBars.None;
            _output.Refresh();
        }

        public static void Clear()
        {
            if (_output != null)
            {
                ControlHelper.Clear(_output);
            }
        }

        public static void AddNewLine()
        {
            AddLine("");
        }

        public static void AddLine(string line)
        {
            // The line is passed as an argument to "{0}\n", so braces in it print as they are and
            // a newline is added; the format overloads add no newline of their own.
            AddLine("{0}\n", line);
        }

        public static void AddLine(string format, params object[] args)
        {
            AddLine(LanguageHelper.CurrentLanguage, format, args);            
        }

        public static void AddLine(LanguageHelper.Language language, string format, params object[] args)
        {
            // Only Japanese picks the Japanese font; English and Other both use Consolas.
            if (language == LanguageHelper.Language.Japanese)
            {
                AddLine(_jpFont, format, args);
            }
            else
            {
                AddLine(_enFont, format, args);
            }
        }

        public static void ReplaceLastLine(string format, params object[] args)
        {
            ReplaceLastLine(string.Format(format, args));
        }

        public static void ReplaceLastLine(string newContent)
        {
            ReplaceLastLine(newContent, Color.Black);
        }
        
        public static void ReplaceLastLine(string newContent, Color fontColour)
        {
            if (_output != null)
            {
                int numberOfLines = 0;
                int lineStartChar = 0;
                int lineLength = 0;

                numberOfLines = ControlHelper.GetNumberOfLines(_output);

                // With no lines the selection stays at start 0 with length 0, so the new text is
                // inserted at the beginning.
                if (numberOfLines > 0)
                {         
                    lineStartChar = ControlHelper.GetFirstCharIndexFromLine(_output, numberOfLines - 1);
                    lineLength = ControlHelper.GetLineLength(_output, numberOfLines - 1);
                }

                ControlHelper.SetSelectionStart(_output, lineStartChar);
                ControlHelper.SetSelectionLength(_output, lineLength);

                if (LanguageHelper.CurrentLanguage == LanguageHelper.Language.Japanese)
                {
                    ControlHelper.SetSelectionFont(_output, _jpFont);
                }
                else
                {
                    ControlHelper.SetSelectionFont(_output, _enFont);
                }

                ControlHelper.SetSelectedText(_output, newContent, fontColour);
            }
        }
        
        private static void AddLine(Font font, string format, params object[] args)
        {
            if (_output != null)
            {
                string message = string.Format(format, args);

                // Putting the caret at the end with an empty selection makes SetSelectedText
                // insert the message rather than replace existing text.
                ControlHelper.SetSelectionStart(_output, ControlHelper.GetTextLength(_output));
                ControlHelper.SetSelectionLength(_output, 0);
                ControlHelper.SetSelectionFont(_output, font);
                ControlHelper.SetSelectedText(_output, message, Color.Black);
            }
        }
    }
}
