// Stand-in for Unity's UnityEngine: PlayerPrefs, kept in one file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public sealed class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.txt";
        static Dictionary<string, object> s_prefs;

        internal static void DropCache()
        {
            s_prefs = null;
        }

        static string FilePath()
        {
            return Engine.DataPath == null ? null : Path.Combine(Engine.DataPath, FileName);
        }

        static Dictionary<string, object> Prefs()
        {
            if (s_prefs != null)
                return s_prefs;
            s_prefs = new Dictionary<string, object>();
            string file = FilePath();
            if (file == null || !File.Exists(file))
                return s_prefs;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] parts = line.Split(' ');
                if (parts.Length != 3)
                    continue;
                string key = Uri.UnescapeDataString(parts[1]);
                string value = Uri.UnescapeDataString(parts[2]);
                if (parts[0] == "i")
                    s_prefs[key] = int.Parse(value, CultureInfo.InvariantCulture);
                else
                    s_prefs[key] = value;
            }
            return s_prefs;
        }

        /// <summary>
        /// Every Set writes the whole file at once, whereas Unity keeps changes in memory until
        /// Save is called or the application quits.
        /// </summary>
        static void Set(string key, object value)
        {
            Prefs()[key] = value;
            Save();
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            object value;
            return Prefs().TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            object value;
            return Prefs().TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static void SetString(string key, string value)
        {
            Set(key, value ?? "");
        }

        public static void DeleteAll()
        {
            Prefs().Clear();
            Save();
        }

        public static void Save()
        {
            string file = FilePath();
            // With no data path nothing is written, and values last only until DropCache clears
            // the cache.
            if (file == null)
                return;
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in Prefs())
            {
                string type = pair.Value is int ? "i" : "s";
                string value = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                text.Append(type).Append(' ').Append(Uri.EscapeDataString(pair.Key)).Append(' ')
                    .Append(Uri.EscapeDataString(value)).Append('\n');
            }
            Directory.CreateDirectory(Engine.DataPath);
            File.WriteAllText(file, text.ToString());
        }
    }
}
