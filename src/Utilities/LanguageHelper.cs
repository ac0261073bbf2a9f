/*
 * Switches the tool between English and Japanese text and culture. Strings and characters are
 * looked up by name in the embedded "CircleReaderUpdateTool.Resources.Strings" resources.
 * SetLanguage changes the current thread's cultures and stores the choice through Settings. Until
 * SetLanguage runs, CurrentLanguage holds English, the enum's default value.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Reflection;
using System.Threading;

namespace Utilities
{
    internal static class LanguageHelper
    {
        public enum Language { English, Japanese, Other };

        private static readonly ResourceManager _resourceManager;
        private static Language _currentLanguage;

        static LanguageHelper()
        {
            _resourceManager = new ResourceManager("CircleReaderUpdateTool.Resources.Strings", Assembly.GetExecutingAssembly());
        }

        public static Language CurrentOSUILanguage
        {
            get 
            { 
                Language language = Language.Other;
                string osLanguage = CurrentOSUILanguageName;

                // Matches the bare code or a regional form: "en-GB" gives English, "ja-JP" gives
                // Japanese, and "fr-FR" or the invariant culture's empty name gives Other.
                if ((osLanguage == "en") || (osLanguage.StartsWith("en-")) )
                {
                    language = Language.English;
                }                
                else if ((osLanguage == "ja") || (osLanguage.StartsWith("ja-")))
                {
                    language = Language.Japanese;
                }

                return language;
            }
        }

        public static string CurrentOSUILanguageName
        {
            get { return CultureInfo.CurrentUICulture.Name; }
        }

        public static Language CurrentLanguage
        {
            get { return _currentLanguage; }
        }

        public static void SetLanguage(Language language)
        {
            // Stored before the switch, so Output picks its font from this value for every later
            // line even when the culture stays unchanged.
            _currentLanguage = language;

            switch (language)
            {
                case Language.English:
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
                    break;
                case Language.Japanese:
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("ja-JP");
                    break;
                // For Other the UI culture is left as it is, yet the formatting culture below is
                // still copied from it and the choice is still saved.
                default:
                    break;
            }

            // Only the calling thread changes; other threads keep their own cultures.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture;

            // save setting
            Settings.CurrentUILanguage = (int)language;
        }

        //=====================================================================
        //                         Language Text Methods
        //=====================================================================

        public static string GetString(string stringName)
        {
            string localisedString = string.Empty;

            if (_resourceManager != null)
            {
                localisedString = _resourceManager.GetString(stringName);

                // Missing names give an empty string rather than null, so callers such as
                // Logger.AddLine can pass the result straight to string.Format.
                if (localisedString == null)
                {
                    localisedString = string.Empty;
                }
            }

            return localisedString;
        }

        public static char GetCharacter(string characterName)
        {
            char ch = '\x0000';

            if (_resourceManager != null)
            {
                string localisedString = _resourceManager.GetString(characterName);

                if (localisedString != null)
                {
                    ch = localisedString[0];
                }
            }

            return ch;
        }
    }
}
