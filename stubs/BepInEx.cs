// Stand-in for BepInEx, the plug-in loader: the plug-in attribute and base class, a log source that
// prints to standard output, and a config file kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin() => Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; } = new();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string sourceName)
    {
        public string SourceName { get; } = sourceName;

        public void LogInfo(object data) => Log("Info", data);

        public void LogWarning(object data) => Log("Warning", data);

        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) => System.Console.WriteLine($"[{level}: {SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<(string, string), object> entries = new();

        // The entry already bound under this section and key, if any, keeps its value.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (!entries.TryGetValue((section, key), out object entry))
                entries[(section, key)] = entry = new ConfigEntry<T>(defaultValue);
            return (ConfigEntry<T>)entry;
        }
    }

    public class ConfigEntry<T>(T defaultValue)
    {
        private T current = defaultValue;

        public event EventHandler SettingChanged;

        public T Value
        {
            get => current;
            set
            {
                if (Equals(current, value)) return;
                current = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    // Down in the frame its key is pressed while its modifiers are held; Empty never is.
    public readonly struct KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
    {
        public static readonly KeyboardShortcut Empty = new(KeyCode.None);

        public KeyCode MainKey { get; } = mainKey;
        public KeyCode[] Modifiers { get; } = modifiers;

        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && Modifiers.All(Input.GetKey);
    }
}
