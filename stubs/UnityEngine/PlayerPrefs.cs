// Stand-in for Unity (UnityEngine): PlayerPrefs kept in a JSON file that survives the program.
// The file is PLAYERPREFS_PATH when that variable is set (tests use a temporary one), else
// ~/.config/golem-game/playerprefs.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_Values;

        static string FilePath =>
            Environment.GetEnvironmentVariable("PLAYERPREFS_PATH") is { Length: > 0 } path
                ? path
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "golem-game", "playerprefs.json");

        /// <summary>Read from the file on first use, as a new program would.</summary>
        static Dictionary<string, string> Values =>
            s_Values ??= File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();

        public static void SetInt(string key, int value) => Values[key] = value.ToString(CultureInfo.InvariantCulture);
        public static void SetFloat(string key, float value) => Values[key] = value.ToString("R", CultureInfo.InvariantCulture);
        public static void SetString(string key, string value) => Values[key] = value;

        public static int GetInt(string key, int defaultValue) =>
            Values.TryGetValue(key, out string s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : defaultValue;

        public static float GetFloat(string key, float defaultValue) =>
            Values.TryGetValue(key, out string s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : defaultValue;

        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out string s) ? s : defaultValue;

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        /// <summary>Play start forgets what was read, so the file is read again as by a new program.</summary>
        internal static void Reload() => s_Values = null;
    }
}
