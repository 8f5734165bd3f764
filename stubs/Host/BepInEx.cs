// Stand-in for the BepInEx mod loader (BepInEx, .Configuration, .Logging, .Bootstrap): the game
// folder's paths, plug-in attributes, settings files, logging and the loader that starts plug-ins.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public static class Paths
    {
        // host: the game's folder
        public static string GameRootPath { get; set; } = Directory.GetCurrentDirectory();
        public static string PluginPath => Path.Combine(GameRootPath, "BepInEx", "plugins");
        public static string ConfigPath => Path.Combine(GameRootPath, "BepInEx", "config");
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public string DependencyGUID { get; }
        /// <summary>
        /// Flags is dropped, and the loader below starts a plug-in even when a dependency is
        /// missing. BepInEx instead keeps the flag and skips a plug-in whose hard dependency is
        /// absent.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { this.DependencyGUID = DependencyGUID; }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"));
            Logger = new ManualLogSource(metadata.Name);
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    public class ConfigFile
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        // reads the "key = value" lines of each [section]; a missing file sets nothing
        public ConfigFile(string path)
        {
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains("="))
                    values[section + "/" + line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        /// <summary>
        /// The description is ignored, nothing is written to the file, and each call makes a new
        /// entry. BepInEx instead returns the entry already bound for that key and saves new
        /// entries to the .cfg file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entry = new ConfigEntry<T> { Value = defaultValue };
            if (values.TryGetValue(section + "/" + key, out string text))
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            return entry;
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{SourceName}] {data}");
    }
}

namespace BepInEx.Bootstrap
{
    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        // host: a boot of the game: the stand-in game's state is made anew, then every plug-in under
        // PluginPath starts, each after the plug-ins that it names as dependencies
        public static void Start()
        {
            PluginInfos.Clear();
            GameObject.live.Clear();
            DiskCardGame.CardLoader.Boot();
            InscryptionAPI.Card.CardManager.Boot();

            var found = new List<Type>();
            foreach (string path in Directory.GetFiles(Paths.PluginPath, "*.dll", SearchOption.AllDirectories))
            {
                Assembly assembly;
                try
                {
                    AssemblyName name = AssemblyName.GetAssemblyName(path);
                    // an assembly already loaded is used as it is, so each has one copy
                    assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name.Name) ?? Assembly.LoadFrom(path);
                }
                catch (BadImageFormatException) { continue; }
                foreach (Type type in assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(BaseUnityPlugin)) && t.GetCustomAttribute<BepInPlugin>() != null))
                    found.Add(type);
            }
            var started = new HashSet<Type>();
            foreach (Type plugin in found) StartPlugin(plugin, found, started);
        }

        static void StartPlugin(Type plugin, List<Type> found, HashSet<Type> started)
        {
            if (!started.Add(plugin)) return;
            foreach (BepInDependency dependency in plugin.GetCustomAttributes<BepInDependency>())
                foreach (Type other in found.Where(f => f.GetCustomAttribute<BepInPlugin>().GUID == dependency.DependencyGUID))
                    StartPlugin(other, found, started);
            BepInPlugin metadata = plugin.GetCustomAttribute<BepInPlugin>();
            PluginInfo info = new PluginInfo { Metadata = metadata };
            PluginInfos[metadata.GUID] = info;
            info.Instance = (BaseUnityPlugin)new GameObject(metadata.Name).AddComponent(plugin);
        }
    }
}
