// Stand-in for the BepInEx mod loader: it loads the plug-ins of BepInEx/plugins onto one manager
// object, gives each its settings file and log source, and writes the log. Only what the plug-in
// and the host call.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public Version Version { get; } = new Version(Version);
    }

    public static class Paths
    {
        public static string GameRootPath { get; internal set; } = Directory.GetCurrentDirectory();
        public static string BepInExRootPath => Path.Combine(GameRootPath, "BepInEx");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
        public static string PluginPath => Path.Combine(BepInExRootPath, "plugins");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
            Logger = BepInEx.Logging.Logger.CreateLogSource(info.Name);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static GameObject ManagerObject { get; private set; }

        /// <summary>
        /// Loads every DLL of the game folder's BepInEx/plugins and adds each plug-in class in it
        /// to the manager object, which runs its Awake.
        /// </summary>
        public static void Start(string gameRoot)
        {
            Paths.GameRootPath = Path.GetFullPath(gameRoot);
            Directory.CreateDirectory(Paths.PluginPath);
            var log = Logger.CreateLogSource("BepInEx");
            log.LogMessage("Chainloader started");
            ManagerObject = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
            // Only DLLs directly in plugins load here, in name order. BepInEx itself also searches
            // subfolders and orders plug-ins by their declared dependencies.
            foreach (string dll in Directory.GetFiles(Paths.PluginPath, "*.dll").OrderBy(f => f))
                foreach (Type type in Assembly.LoadFrom(dll).GetTypes()
                             .Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null))
                {
                    var info = type.GetCustomAttribute<BepInPlugin>();
                    log.LogInfo($"Loading [{info.Name} {info.Version}]");
                    ManagerObject.AddComponent(type);
                }
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// There are only four levels here; the BepInEx enum is a flags enum that also has Fatal and
    /// Debug, among others.
    /// </summary>
    public enum LogLevel { Error, Warning, Message, Info }

    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }

    /// <summary>Writes "[Level:Source] message" lines to the console and to BepInEx/LogOutput.log.</summary>
    public sealed class ManualLogSource(string sourceName)
    {
        public string SourceName { get; } = sourceName;

        public void Log(LogLevel level, object data)
        {
            string line = $"[{level}:{SourceName}] {data}";
            System.Console.WriteLine(line);
            Directory.CreateDirectory(Paths.BepInExRootPath);
            File.AppendAllText(Path.Combine(Paths.BepInExRootPath, "LogOutput.log"), line + Environment.NewLine);
        }

        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
    }
}
