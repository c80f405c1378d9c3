/*
 * Keeps values by key in memory and writes them all on Flush, as JSON, to a file in the engine's
 * persistent data path; the file is read on first use (and again when that path changes).
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MelriLor.Core.Storage
{
    public static class KeyValueStorage
    {
        private const string FileName = "KeyValueStorage.json";

        private static Dictionary<string, object> s_values;
        /// <summary>
        /// Holds the path the cached values were read from, which is also the file Flush writes. It
        /// is null until Values is first read.
        /// </summary>
        private static string s_path;

        private static Dictionary<string, object> Values
        {
            get
            {
                string path = Path.Combine(UnityEngine.Application.persistentDataPath, FileName);
                // The file is read again whenever persistentDataPath yields a different path, and
                // unflushed changes made under the old path are dropped.
                if (s_values == null || s_path != path)
                {
                    s_path = path;
                    // If the file's content does not deserialise to a Dictionary<string, object>,
                    // the result is null and the store starts empty. The next Flush then
                    // overwrites that file.
                    s_values = File.Exists(path) ? JSON.Deserialise(File.ReadAllText(path)) as Dictionary<string, object> : null;
                    if (s_values == null)
                    {
                        s_values = new Dictionary<string, object>();
                    }
                }
                return s_values;
            }
        }

        public static bool Contains(string key)
        {
            return Values.ContainsKey(key);
        }

        public static Value GetValue(string key, Value defaultValue)
        {
            object data;
            // Only wraps the raw stored object. Conversion to the wanted kind happens later, when
            // the Value is cast.
            return Values.TryGetValue(key, out data) ? new Value(data) : defaultValue;
        }

        public static bool TryGetValue<T>(string key, out T value)
        {
            object data;
            value = default(T);
            if (!Values.TryGetValue(key, out data))
            {
                return false;
            }
            try
            {
                // Convert.ChangeType throws a SystemException subtype (format, cast or overflow)
                // for data that does not fit T, e.g. the string "abc" read as int. That is logged
                // and reported as false, with value left at its default.
                value = new Value(data).To<T>();
                return true;
            }
            catch (SystemException e)
            {
                Log.Warning("KeyValueStorage: " + key + " is not a " + typeof(T).Name + ": " + e.Message);
                return false;
            }
        }

        public static bool TryGetKeyValue(string key, out DictionaryValue value)
        {
            object data;
            value = null;
            // A key holding something other than a dictionary reads as absent here.
            Dictionary<string, object> dict = Values.TryGetValue(key, out data) ? data as Dictionary<string, object> : null;
            if (dict == null)
            {
                return false;
            }
            value = new DictionaryValue();
            foreach (KeyValuePair<string, object> pair in dict)
            {
                // Each entry becomes a new Value in a separate dictionary. Adding or removing its
                // keys changes nothing stored until it is passed to SetDictionary.
                value[pair.Key] = new Value(pair.Value);
            }
            return true;
        }

        public static void SetValue(string key, Value value)
        {
            // Changes stay in memory only; nothing reaches the file until Flush.
            Values[key] = value.Data;
        }

        public static void SetDictionary(string key, Dictionary<string, Value> dict)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            foreach (KeyValuePair<string, Value> pair in dict)
            {
                data[pair.Key] = pair.Value.Data;
            }
            Values[key] = data;
        }

        public static void Remove(string key)
        {
            Values.Remove(key);
        }

        public static void Flush()
        {
            // Reading Values first sets s_path, so a Flush made before any other call still has a
            // path to write to.
            string json = JSON.Serialise(Values);
            // Creates the folder if it is missing. WriteAllText then replaces the whole file each
            // time.
            Directory.CreateDirectory(Path.GetDirectoryName(s_path));
            File.WriteAllText(s_path, json);
        }
    }
}
