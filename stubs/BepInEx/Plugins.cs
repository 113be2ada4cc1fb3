// Stand-in for BepInEx (the Unity mod loader): plug-in base class and attributes, the console log,
// and the Chainloader that finds plug-ins in a folder's dlls and starts each on its own GameObject.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }
    }

    /// <summary>Ignored: the stand-in loads plug-ins in the order it finds them.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        /// <summary>BepInEx/config/GUID.cfg under the working folder.</summary>
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", meta.GUID + ".cfg"), true);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName) { this.sourceName = sourceName; }

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);

        private void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{sourceName,10}] {data}");
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>Every loaded plug-in by GUID.</summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        private static readonly ManualLogSource log = new ManualLogSource("BepInEx");

        /// <summary>
        /// Loads every managed dll in the folder, registers every plug-in found, then starts each
        /// on its own GameObject (Awake runs then, seeing them all in PluginInfos).
        /// </summary>
        public static void LoadPlugins(string folder)
        {
            var found = new List<(Type type, PluginInfo info)>();
            foreach (string path in Directory.GetFiles(folder, "*.dll").OrderBy(p => p, StringComparer.Ordinal))
            {
                Assembly asm;
                try
                {
                    string name = AssemblyName.GetAssemblyName(path).Name;
                    asm = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.LoadFrom(path);
                }
                catch (Exception e) when (e is BadImageFormatException || e is FileLoadException || e is FileNotFoundException)
                {
                    continue;
                }
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types)
                {
                    // Only plug-in classes have their attributes read: other types' attributes may need assemblies not beside them.
                    if (type.IsAbstract || !type.IsSubclassOf(typeof(BaseUnityPlugin))) continue;
                    var meta = type.GetCustomAttribute<BepInPlugin>();
                    if (meta == null || PluginInfos.ContainsKey(meta.GUID)) continue;
                    var info = new PluginInfo { Metadata = meta };
                    PluginInfos[meta.GUID] = info;
                    found.Add((type, info));
                }
            }
            foreach (var (type, info) in found)
            {
                log.LogInfo($"Loading [{info.Metadata.Name} {info.Metadata.Version}]");
                try { new GameObject(info.Metadata.Name).AddComponent(type); }
                catch (Exception e) { log.LogError($"Error loading [{info.Metadata.Name}]: {e}"); }
            }
        }
    }
}
