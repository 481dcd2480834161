using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace VeldeFen.Library.Localization
{
    /// <summary>
    /// Holds the strings of the current language. A language file has one "key=value" per line;
    /// "\n" in a value is a line break, and empty lines and lines starting with '#' are skipped.
    /// </summary>
    public class LocalizationManager
    {
        private static LocalizationManager instance;

        public static LocalizationManager Instance => instance ??= new LocalizationManager();

        public event Action OnLanguageChange;

        public SystemLanguage currentLanguage = SystemLanguage.English;

        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        private LocalizationSettings settings;

        /// <summary>
        /// Loads the current language (English until ChangeLanguage picks another) from the given settings.
        /// </summary>
        public void InitializeLocalization(LocalizationSettings localizationSettings)
        {
            settings = localizationSettings;
            Load(currentLanguage);
        }

        public void ChangeLanguage(SystemLanguage language)
        {
            Load(language);
            OnLanguageChange?.Invoke();
        }

        /// <summary>
        /// Returns the key itself when the current language has no string for it.
        /// </summary>
        public string GetString(string key)
        {
            return key != null && strings.TryGetValue(key, out var value) ? value : key;
        }

        /// <summary>
        /// A language missing from the settings falls back to the first one listed; a language
        /// without a file reads the file of its name shipped with the game (Languages/English.txt).
        /// </summary>
        private void Load(SystemLanguage language)
        {
            currentLanguage = language;
            if (settings == null || settings.languageList.Count == 0)
            {
                return;
            }

            var entry = settings.languageList.Find(l => l.languageID == language) ?? settings.languageList[0];
            currentLanguage = entry.languageID;
            strings.Clear();
            var text = entry.languageFile != null ? entry.languageFile.text : ReadShippedFile(entry.languageID);
            foreach (var line in text.Split('\n'))
            {
                var row = line.TrimEnd('\r');
                var separator = row.IndexOf('=');
                if (separator > 0 && !row.StartsWith("#"))
                {
                    strings[row.Substring(0, separator).Trim()] = row.Substring(separator + 1).Replace("\\n", "\n");
                }
            }
        }

        private static string ReadShippedFile(SystemLanguage language)
        {
            var assembly = typeof(LocalizationManager).Assembly;
            var name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(".Languages." + language + ".txt"));
            if (name == null)
            {
                return "";
            }

            using var reader = new StreamReader(assembly.GetManifestResourceStream(name));
            return reader.ReadToEnd();
        }
    }
}
