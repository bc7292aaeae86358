// Stand-in for BepInEx, the mod loader: the plugin attributes, BaseUnityPlugin and its config file,
// with only the members that the plugin calls. ConfigFile reads and writes the real file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// Name and Version are dropped here; BepInEx keeps them as properties too.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; }

        public string GUID { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        /// <summary>
        /// The GUID is ignored here; BepInEx stores it for its loader to check.
        /// </summary>
        public BepInDependency(string DependencyGUID) { }
    }

    public static class Paths
    {
        /// <summary>
        /// Settable here; in BepInEx plugins can only read it.
        /// </summary>
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var plugin = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, plugin.GUID + ".cfg"));
        }

        protected ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string path;
        private readonly List<string> lines;

        public ConfigFile(string path)
        {
            this.path = path;
            lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
        }

        public ConfigWrapper<T> Wrap<T>(string section, string key, string description, T defaultValue)
        {
            if (Find(section, key, out int end) < 0)
            {
                if (end < 0)
                {
                    lines.Add("[" + section + "]");
                    end = lines.Count;
                }
                var entry = description.TrimEnd('\n').Split('\n').Select(line => "# " + line).ToList();
                entry.Add(key + " = " + defaultValue);
                entry.Add("");
                lines.InsertRange(end, entry);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                File.WriteAllLines(path, lines);
            }
            return new ConfigWrapper<T>(() =>
            {
                string line = lines[Find(section, key, out _)];
                return line.Substring(line.IndexOf('=') + 1).Trim();
            });
        }

        // The index of the key's line in the section, or -1; end is past the section's last line, or -1 without the section.
        private int Find(string section, string key, out int end)
        {
            string current = null;
            end = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("["))
                    current = line.Trim('[', ']');
                else if (current == section && line.Contains("=") && line.Split('=')[0].Trim() == key)
                    return i;
                if (current == section)
                    end = i + 1;
            }
            return -1;
        }
    }

    public class ConfigWrapper<T>
    {
        private readonly Func<string> read;

        internal ConfigWrapper(Func<string> read) { this.read = read; }

        /// <summary>
        /// No setter here; BepInEx's ConfigWrapper lets a plugin set Value as well.
        /// </summary>
        public T Value => (T)Convert.ChangeType(read(), typeof(T), CultureInfo.InvariantCulture);
    }
}
