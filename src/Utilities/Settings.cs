using System;
using System.Collections.Generic;

namespace Utilities
{
    /// <summary>
    /// Key/value settings cached from an ini file named after the application; the file is loaded
    /// on first access.
    /// </summary>
    internal static class Settings
    {
        /// <summary>
        /// The file name comes from a resource, so LanguageHelper must be able to load the
        /// resources before Settings is first used.
        /// </summary>
        private static readonly Ini _ini = new Ini("", $"{LanguageHelper.GetString("ApplicationName")}.ini");
        private static bool _iniRead = false;
        private static readonly SortedDictionary<string, string> _settings = new SortedDictionary<string, string>();

        public static int CurrentUILanguage
        {
            // -1 means no language chosen.
            get { return GetSetting("Language", -1); }
            set { SetSetting("Language", value); }
        }

        //=====================================================================
        //                          Private Methods
        //=====================================================================

        /// <summary> 
        /// Returns the setting value by the key.
        /// </summary> 
        /// <param name="key">The setting key.</param> 
        /// <param name="defaultValue">The default setting value.</param> 
        /// <returns>The setting value if found, otherwise the default value.</returns> 
        private static int GetSetting(string key, int defaultValue)
        {
            int value = defaultValue;
            string valueAsString = GetSetting(key, "");

            if (!string.IsNullOrEmpty(valueAsString))
            {
                // Int32.Parse throws on a non-numeric value stored in the file.
                value = Int32.Parse(valueAsString);
            }

            return value;
        }

        /// <summary> 
        /// Returns the setting value by the key.
        /// </summary> 
        /// <param name="key">The setting key.</param> 
        /// <param name="defaultValue">The default setting value.</param> 
        /// <returns>The setting value if found, otherwise the default value.</returns> 
        private static string GetSetting(string key, string defaultValue)
        {
            string value = string.Empty;

            ReadSettings();

            if (!_settings.TryGetValue(key, out value))
            {
                value = defaultValue;
            }

            return value;
        }

        /// <summary> 
        /// Sets the setting value valued by the key.
        /// </summary> 
        /// <param name="key">The setting key.</param> 
        /// <param name="value">The setting value.</param> 
        private static void SetSetting(string key, int value)
        {
            SetSetting(key, value.ToString());
        }

        /// <summary> 
        /// Sets the setting value valued by the key.
        /// </summary> 
        /// <param name="key">The setting key.</param> 
        /// <param name="value">The setting value.</param> 
        private static void SetSetting(string key, string value)
        {
            // Only keys that already exist are updated; unknown keys are ignored and nothing is
            // saved. The key must therefore come from the file or from the defaults.
            if (_settings.ContainsKey(key))
            {
                _settings[key] = value;
                SaveSettings();
            }
        }

        /// <summary> 
        /// Reads the settings from disk.
        /// </summary> 
        private static void ReadSettings()
        {
            if (!_iniRead)
            {
                // A missing or invalid file is replaced with defaults; the invalid file is
                // overwritten.
                if (_ini.FilePresent && _ini.FileValid)
                {
                    foreach (string[] line in _ini.IniLines)
                    {
                        // Lines with fewer than two fields are skipped; for a duplicate key the
                        // last value wins.
                        if(line.Length >= 2)
                        {
                            if (_settings.ContainsKey(line[0]))
                            {
                                _settings[line[0]] = line[1];
                            }
                            else
                            {
                                _settings.Add(line[0], line[1]);
                            }
                        }
                    }
                }
                else
                {
                    CreateDefaultSettings();
                }

                _iniRead = true;
            }
        }

        /// <summary> 
        /// Creates the default settings.
        /// </summary> 
        private static void CreateDefaultSettings()
        {
            _settings.Add("Language", "-1");
            SaveSettings();
        }

        /// <summary> 
        /// Saves the settings in a file.
        /// </summary> 
        private static void SaveSettings()
        {
            // SortedDictionary gives the file a stable, key-ordered layout.
            List<string[]> settingsList = new List<string[]>();

            foreach (KeyValuePair<string, string> item in _settings)
            {
                string[] pair = new string[] { item.Key, item.Value };
                settingsList.Add(pair);
            }

            _ini.WriteIniFile(settingsList);
        }
    }
}
