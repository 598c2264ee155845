/*
 * Wraps Unity PlayerPrefs so that each PlayerSaveKey maps to a prefixed string key. Every setter
 * writes and then flushes immediately with PlayerPrefs.Save. Getters return the caller's default
 * when the key is absent.
 */
using UnityEngine;

namespace Project.Source.Persistence
{
    /// <summary>Низкоуровневый слой поверх PlayerPrefs для <see cref="PlayerSaveKey"/>.</summary>
    public static class PlayerPrefsStorage
    {
        private const string KeyPrefix = "player_save_";

        public static void SetInt(PlayerSaveKey key, int value)
        {
            PlayerPrefs.SetInt(ToPrefsKey(key), value);
            PlayerPrefs.Save();
        }

        public static int GetInt(PlayerSaveKey key, int defaultValue = 0)
        {
            return PlayerPrefs.GetInt(ToPrefsKey(key), defaultValue);
        }

        public static void SetFloat(PlayerSaveKey key, float value)
        {
            PlayerPrefs.SetFloat(ToPrefsKey(key), value);
            PlayerPrefs.Save();
        }

        public static float GetFloat(PlayerSaveKey key, float defaultValue = 0f)
        {
            return PlayerPrefs.GetFloat(ToPrefsKey(key), defaultValue);
        }

        public static void SetString(PlayerSaveKey key, string value)
        {
            PlayerPrefs.SetString(ToPrefsKey(key), value);
            PlayerPrefs.Save();
        }

        public static string GetString(PlayerSaveKey key, string defaultValue = "")
        {
            return PlayerPrefs.GetString(ToPrefsKey(key), defaultValue);
        }

        /// <summary>
        /// Bools are stored as ints, 1 for true and 0 for false, so they share the int storage path
        /// and its Save call.
        /// </summary>
        public static void SetBool(PlayerSaveKey key, bool value)
        {
            SetInt(key, value ? 1 : 0);
        }

        /// <summary>
        /// Any nonzero stored int reads as true. The default is converted to 1 or 0 so that an
        /// absent key yields defaultValue.
        /// </summary>
        public static bool GetBool(PlayerSaveKey key, bool defaultValue = false)
        {
            return GetInt(key, defaultValue ? 1 : 0) != 0;
        }

        private static string ToPrefsKey(PlayerSaveKey key)
        {
            // The key's string form is appended to the prefix, so changing how a key renders as
            // text changes which stored entry it reads.
            return KeyPrefix + key;
        }
    
    }
}
