// Stand-in for Unity's PlayerPrefs: int/float/string values kept in <persistentDataPath>/PlayerPrefs.json, read on first use, written by Save (and by Application.Quit when changed).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public class PlayerPrefs
    {
        static Dictionary<string, object> s_Prefs;
        static string s_LoadedFrom;
        static bool s_Dirty;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Prefs
        {
            get
            {
                var path = FilePath;
                if (s_Prefs == null || s_LoadedFrom != path) Load(path);
                return s_Prefs;
            }
        }

        internal static void Unload() { s_Prefs = null; s_LoadedFrom = null; s_Dirty = false; }

        // On Application.Quit: write only if something changed.
        internal static void SaveIfChanged() { if (s_Dirty && s_Prefs != null) Save(); }

        static void Load(string path)
        {
            s_Prefs = new Dictionary<string, object>();
            s_LoadedFrom = path;
            s_Dirty = false;
            if (!File.Exists(path)) return;
            try
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(path));
                foreach (var p in doc.RootElement.EnumerateObject())
                {
                    var v = p.Value.GetProperty("value");
                    switch (p.Value.GetProperty("type").GetString())
                    {
                        case "int": s_Prefs[p.Name] = v.GetInt32(); break;
                        case "float": s_Prefs[p.Name] = v.GetSingle(); break;
                        default: s_Prefs[p.Name] = v.GetString(); break;
                    }
                }
            }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message); }
        }

        public static void Save()
        {
            var prefs = Prefs;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(s_LoadedFrom));
                using var stream = File.Create(s_LoadedFrom);
                using var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true });
                w.WriteStartObject();
                foreach (var kv in prefs)
                {
                    w.WriteStartObject(kv.Key);
                    switch (kv.Value)
                    {
                        case int i: w.WriteString("type", "int"); w.WriteNumber("value", i); break;
                        case float f: w.WriteString("type", "float"); w.WriteNumber("value", f); break;
                        default: w.WriteString("type", "string"); w.WriteString("value", (string)kv.Value); break;
                    }
                    w.WriteEndObject();
                }
                w.WriteEndObject();
                s_Dirty = false;
            }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not write " + s_LoadedFrom + ": " + e.Message); }
        }

        static void Set(string key, object value) { Prefs[key] = value; s_Dirty = true; }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");

        public static int GetInt(string key, int defaultValue) => Prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static int GetInt(string key) => GetInt(key, 0);
        public static float GetFloat(string key, float defaultValue) => Prefs.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static string GetString(string key, string defaultValue) => Prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static string GetString(string key) => GetString(key, "");

        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void DeleteKey(string key) { if (Prefs.Remove(key)) s_Dirty = true; }
        public static void DeleteAll() { Prefs.Clear(); s_Dirty = true; }
    }
}
