/*
 * Starts the update tool: it sets the WinForms rendering defaults and picks the UI language from
 * the saved setting or the OS. It then opens the main form only after the user confirms the launch
 * warning.
 */
using System;
using System.Windows.Forms;
using System.Security.Principal;
using Firmware;
using Utilities;
using Main;

namespace CircleReaderUpdateTool
{
    /// <summary>
    /// Reader Update Tool Program
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Main Program
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // -1 means no language has been saved yet; a Japanese OS UI selects Japanese and any
            // other falls back to English.
            if (Settings.CurrentUILanguage == -1)
            {
                if (LanguageHelper.CurrentOSUILanguage == LanguageHelper.Language.Japanese)
                {
                    LanguageHelper.SetLanguage(LanguageHelper.Language.Japanese);
                }
                else
                {
                    LanguageHelper.SetLanguage(LanguageHelper.Language.English);
                }
                // Saving the choice sends later launches through the else branch.
                Settings.CurrentUILanguage = (int)LanguageHelper.CurrentLanguage;
            }
            else
            {
                LanguageHelper.SetLanguage((LanguageHelper.Language)Settings.CurrentUILanguage);
            }

            using (LaunchWarning w = new LaunchWarning())
            {
                // Any other result ends the program without opening the main form.
                if (w.ShowDialog() == DialogResult.OK)
                {
                    Application.Run(new CircleReaderUpdateToolForm());
                }
            }
        }
    }
}
