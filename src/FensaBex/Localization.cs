using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace FensaBex
{
    /// <summary>
    /// Strings by id for the current language, read from StreamingAssets/Localization.json, which
    /// maps each language to its strings: { "English": { "ok": "OK" }, "French": { "ok": "OK" } }.
    /// </summary>
    public static class Localization
    {
        private const string FileName = "Localization.json";

        /// <summary>
        /// Raised after Language changes, so texts can look their strings up again.
        /// </summary>
        public static event Action LanguageChanged;

        private static string language = "English";
        private static Dictionary<string, Dictionary<string, string>> strings;
        private static string loadedPath;

        /// <summary>
        /// The language strings are served in, as named in the data file.
        /// </summary>
        public static string Language
        {
            get
            {
                return language;
            }
            set
            {
                if (language == value)
                {
                    return;
                }
                language = value;
                if (LanguageChanged != null)
                {
                    LanguageChanged();
                }
            }
        }

        /// <summary>
        /// The string with this id in the current language, or the id itself when there is none.
        /// </summary>
        public static string Get(string id)
        {
            if (id == null)
            {
                return string.Empty;
            }

            Dictionary<string, string> languageStrings;
            string text;
            if (language != null && Load().TryGetValue(language, out languageStrings) && languageStrings != null &&
                languageStrings.TryGetValue(id, out text) && text != null)
            {
                return text;
            }
            return id;
        }

        // Read once per data folder; a missing or unreadable file leaves no strings, so ids are shown.
        private static Dictionary<string, Dictionary<string, string>> Load()
        {
            string path = Path.Combine(Application.streamingAssetsPath, FileName);
            if (strings != null && path == loadedPath)
            {
                return strings;
            }

            loadedPath = path;
            strings = null;
            try
            {
                if (File.Exists(path))
                {
                    strings = JsonFx.Json.JsonReader.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path));
                }
                else
                {
                    Debug.LogWarning("Localization file not found: " + path);
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("Couldn't read the localization file " + path + ": " + e.Message);
            }

            if (strings == null)
            {
                strings = new Dictionary<string, Dictionary<string, string>>();
            }
            return strings;
        }
    }
}
