using System.IO;
using System.Text;

namespace DorreTor.Module
{
    /// <summary>
    /// Values kept across runs: each key is one JSON file (key.json) in the settings folder.
    /// </summary>
    public static class Settings
    {
        private static readonly object Sync = new object();

        private static string GetPath(string key)
        {
            return Path.Combine(Folder.SettingsFolder, key + ".json");
        }

        /// <summary>
        /// The stored value, or def when the key was never set or its file can't be read (for a
        /// value type, an unreadable file gives default(T)).
        /// </summary>
        public static T Get<T>(string key, T def)
        {
            lock (Sync)
            {
                try
                {
                    var path = GetPath(key);
                    if (File.Exists(path))
                    {
                        var json = File.ReadAllText(path, Encoding.UTF8);
                        var value = JsonParser.Parse<T>(json);
                        if (value != null)
                        {
                            return value;
                        }
                    }
                }
                catch { }
            }
            return def;
        }

        public static T Get<T>(string key)
        {
            return Get<T>(key, default(T));
        }

        public static void Set<T>(string key, T value)
        {
            lock (Sync)
            {
                try
                {
                    File.WriteAllText(GetPath(key), JsonParser.Encode<T>(value), Encoding.UTF8);
                }
                catch { }
            }
        }

        public static void Clear(string key)
        {
            lock (Sync)
            {
                try
                {
                    File.Delete(GetPath(key));
                }
                catch { }
            }
        }
    }
}
